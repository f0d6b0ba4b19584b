/*
 * Thrown by TransformBase.GetField when a requested column name is absent from the header.
 */
using System;

namespace Jpk.Conversion.Csv
{
    public class MissingColumnException : Exception
    {
        public MissingColumnException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
