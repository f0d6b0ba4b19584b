/*
 * Checks a form file, its metadata file and its file name, and lists the form types it can verify.
 */
using Jpk.Verification;

namespace Jpk.Desktop.Contracts
{
    public interface IFileVerificationService
    {
        FormType[] GetSupportedFormTypes();
        VerificationResult Verify(string jpkFilePath);
        VerificationResult VerifyMetadata(string metadataFilePath);
        bool VerifyFileName(string jpkFilePath);
    }
}
