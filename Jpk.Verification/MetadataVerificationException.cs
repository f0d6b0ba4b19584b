/*
 * Exception whose only payload is a VerificationResult, from which a catching caller reads the
 * reason, errors and details.
 */
using System;

namespace Jpk.Verification
{
    public class MetadataVerificationException : Exception
    {
        public VerificationResult VerificationResult { get; }

        public MetadataVerificationException(VerificationResult verificationResult)
        {
            VerificationResult = verificationResult;
        }
    }
}
