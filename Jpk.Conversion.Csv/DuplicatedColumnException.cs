/*
 * Thrown by TransformBase when the CSV header repeats a column name.
 */
using System;

namespace Jpk.Conversion.Csv
{
    public class DuplicatedColumnException : Exception
    {
        public DuplicatedColumnException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
