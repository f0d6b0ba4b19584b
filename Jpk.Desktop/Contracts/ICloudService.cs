using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Models.Dto;

namespace Jpk.Desktop.Contracts
{
    public interface ICloudService
    {
        /// <summary>
        /// Throws CloudException when the storage does not answer 201 Created.
        /// </summary>
        Task UploadFileAsync(string filePath, FileUploadInfo uploadInfo, CancellationToken cancellationToken);
    }
}
