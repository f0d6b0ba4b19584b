/*
 * Tells whether a file is signed and whether its signed content matches the given metadata.
 */
using Jpk.Models.Xml;

namespace Jpk.Desktop.Contracts
{
    public interface ISignatureVerificationService
    {
        bool IsSigned(string filePath);
        bool SignedContentMatches(string filePath, InitUploadRequest metadata);
    }
}
