/*
 * Talks to the upload gateway. InitUpload takes the metadata content, FinishUpload takes the
 * reference number and the uploaded blob names, and GetStatus looks up an upload by its reference
 * number. Each call returns a RestResponse.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Rest;

namespace Jpk.Desktop.Contracts
{
    public interface IStorageApiService
    {
        Task<RestResponse<InitUploadResult>> InitUploadAsync(string content, CancellationToken cancellationToken);
        Task<RestResponse<FinishUploadResult>> FinishUploadAsync(string referenceNumber, IEnumerable<string> blobNames, CancellationToken cancellationToken);
        Task<RestResponse<StatusResult>> GetStatusAsync(string referenceNumber, CancellationToken cancellationToken = default(CancellationToken));
    }
}
