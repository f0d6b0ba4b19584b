/*
 * Hands signature checks for a file to a single SignatureVerifier created with the service. It can
 * ask whether the file is signed and whether the signed content matches the given upload metadata.
 */
using Jpk.Desktop.Contracts;
using Jpk.Models.Xml;
using Jpk.Verification.Utilities;

namespace Jpk.Desktop.Services
{
    public class SignatureVerificationService : ISignatureVerificationService
    {
        private readonly SignatureVerifier signatureVerifier;

        public SignatureVerificationService()
        {
            this.signatureVerifier = new SignatureVerifier();
        }

        public bool IsSigned(string filePath)
        {
            return this.signatureVerifier.IsSigned(filePath);
        }

        public bool SignedContentMatches(string filePath, InitUploadRequest metadata)
        {
            return this.signatureVerifier.ContentMatches(filePath, metadata);
        }
    }
}
