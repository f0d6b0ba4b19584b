using System.Threading;
using Jpk.Models.Xml;

namespace Jpk.Desktop.Contracts
{
    public interface IMetadataService
    {
        InitUploadRequest GenerateMetadata(string jpkFilePath, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the path of the saved metadata file.
        /// </summary>
        string SaveMetadata(InitUploadRequest metadata, string jpkFilePath, CancellationToken cancellationToken);
    }
}
