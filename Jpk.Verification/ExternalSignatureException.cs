/*
 * Exception that pairs a readable message with the underlying error that caused it.
 */
using System;

namespace Jpk.Verification
{
    public class ExternalSignatureException : Exception
    {
        public ExternalSignatureException(string message, Exception innerException)
            :base(message, innerException)
        {
        }
    }
}
