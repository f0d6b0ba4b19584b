/*
 * Wraps a Verifier for checking JPK files and their metadata files, and checks a file's name
 * against a fixed pattern.
 */
using Jpk.Desktop.Contracts;
using System.Text.RegularExpressions;
using Verification = Jpk.Verification;
using System.IO;

namespace Jpk.Desktop.Services
{
    public class FileVerificationService : IFileVerificationService
    {
        private readonly Verification.Verifier verifier;
        private readonly Regex jpkFileNameRegex;

        public FileVerificationService()
        {
            verifier = new Verification.Verifier();
            // Accepts names of 5 to 55 characters made only of letters, digits, underscore, dot
            // and hyphen. For example, "jpk_vat.xml" matches, while a name containing a space does
            // not.
            jpkFileNameRegex = new Regex("^[a-zA-Z0-9_\\.\\-]{5,55}$");
        }

        public FormType[] GetSupportedFormTypes()
        {
            return verifier.SupportedFormTypes;
        }

        public Verification.VerificationResult Verify(string jpkFilePath)
        {
            return verifier.Verify(jpkFilePath);
        }

        public Verification.VerificationResult VerifyMetadata(string metadataFilePath)
        {
            return verifier.VerifyMetadata(metadataFilePath);
        }

        public bool VerifyFileName(string jpkFilePath)
        {
            // Only the name is tested; the directory part of the path is ignored.
            string fileName = Path.GetFileName(jpkFilePath);
            return jpkFileNameRegex.IsMatch(fileName);
        }
    }
}
