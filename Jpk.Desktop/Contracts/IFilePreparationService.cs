using System.Threading;
using Jpk.Models.Xml;

namespace Jpk.Desktop.Contracts
{
    public interface IFilePreparationService
    {
        /// <summary>
        /// Zips, splits and encrypts the file; one signature per encrypted part.
        /// </summary>
        FileSignature[] PrepareFile(string filePath, long maximumPartSizeInBytes, byte[] cipherKey, byte[] cipherIv, CancellationToken cancellationToken);
    }
}
