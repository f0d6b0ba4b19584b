/*
 * Calls the storage endpoints of the API: it posts signed XML metadata to initiate an upload,
 * posts a JSON reference number and blob names to finish it, and gets the status for a reference
 * number. Each method builds the address with PrepareUri, sends the request, and reads the body as
 * both text and bytes. On success the typed result is parsed into Content; on failure the raw text
 * and an ErrorInfo are kept instead. Non-success statuses do not throw, so callers check
 * StatusCode on the returned RestResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Rest;

namespace Jpk.Desktop.Services
{
    public class StorageApiService : ApiServiceBase, IStorageApiService
    {
        private readonly IJsonSerializationService serializationService;
        private readonly ITelemetryService telemetryService;
        private readonly HttpClient client;

        public StorageApiService(
            IJsonSerializationService serializationService,
            ITelemetryService telemetryService)
        {
            this.serializationService = serializationService;
            this.telemetryService = telemetryService;
            // A single client is kept for the life of the service and reused by all three calls.
            client = new HttpClient();
            client.Timeout = System.TimeSpan.FromMinutes(15);
        }

        public async Task<RestResponse<InitUploadResult>> InitUploadAsync(string content, CancellationToken cancellationToken)
        {
            var uri = PrepareUri("storage/inituploadsigned");

            // The signed metadata is sent as UTF-8 with an application/xml content type, while the
            // reply is parsed by the JSON serialization service.
            var response = await client.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/xml"), cancellationToken);
            var responseString = await response.Content.ReadAsStringAsync();

            // RawContent keeps the response bytes for both outcomes; Content or ErrorContent is
            // filled below according to the status.
            var result = new RestResponse<InitUploadResult>(response.StatusCode)
            {
                RawContent = await response.Content.ReadAsByteArrayAsync()
            };

            // IsSuccessStatusCode covers the whole 200–299 range, whereas DocumentJobService
            // advances a job only on exactly 200.
            if (!response.IsSuccessStatusCode)
            {
                result.RawErrorContent = responseString;

                try
                {
                    result.ErrorContent = serializationService.Deserialize<ErrorInfo>(responseString);
                }
                catch (Exception ex)
                {
                    telemetryService.TrackException(ex, new KeyValuePair<string, string>("responseString", responseString));
                    // With this fallback, a failed response always carries an ErrorInfo; e.g. a
                    // body that is an HTML error page becomes the message text, and telemetry
                    // records the parse failure.
                    result.ErrorContent = new ErrorInfo { Message = responseString };
                }
            }
            else
            {
                // A success body that fails to parse is not caught here, so that exception reaches
                // the caller.
                result.Content = serializationService.Deserialize<InitUploadResult>(responseString);
            }

            return result;
        }

        public async Task<RestResponse<FinishUploadResult>> FinishUploadAsync(string referenceNumber, IEnumerable<string> blobNames, CancellationToken cancellationToken)
        {
            var uri = PrepareUri("storage/finishupload");

            // The anonymous object's member names, referenceNumber and blobNameList, become the
            // JSON field names under the serializer's naming rules; ToArray enumerates the blob
            // names once.
            var model = new
            {
                referenceNumber,
                blobNameList = blobNames.ToArray(),
            };

            var requestString = serializationService.Serialize(model);

            var response = await client.PostAsync(uri, new StringContent(requestString, Encoding.UTF8, "application/json"), cancellationToken);
            var responseString = await response.Content.ReadAsStringAsync();

            var result = new RestResponse<FinishUploadResult>(response.StatusCode)
            {
                RawContent = await response.Content.ReadAsByteArrayAsync()
            };

            if (!response.IsSuccessStatusCode)
            {
                result.RawErrorContent = responseString;

                try
                {
                    result.ErrorContent = serializationService.Deserialize<ErrorInfo>(responseString);
                }
                catch (Exception ex)
                {
                    telemetryService.TrackException(ex, new KeyValuePair<string, string>("responseString", responseString));
                    result.ErrorContent = new ErrorInfo { Message = responseString };
                }
            }
            else
            {
                result.Content = serializationService.Deserialize<FinishUploadResult>(responseString);
            }

            return result;
        }

        public async Task<RestResponse<StatusResult>> GetStatusAsync(string referenceNumber, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The reference number becomes the last path segment; e.g. ABC123 gives the base
            // address followed by /storage/status/ABC123.
            var uri = PrepareUri($"storage/status/{referenceNumber}");

            var response = await client.GetAsync(uri, cancellationToken);
            var responseString = await response.Content.ReadAsStringAsync();

            var result = new RestResponse<StatusResult>(response.StatusCode)
            {
                RawContent = await response.Content.ReadAsByteArrayAsync()
            };

            if (!response.IsSuccessStatusCode)
            {
                result.RawErrorContent = responseString;

                try
                {
                    result.ErrorContent = serializationService.Deserialize<ErrorInfo>(responseString);
                }
                catch (Exception ex)
                {
                    telemetryService.TrackException(ex, new KeyValuePair<string, string>("responseString", responseString));
                    result.ErrorContent = new ErrorInfo { Message = responseString };
                }
            }
            else
            {
                result.Content = serializationService.Deserialize<StatusResult>(responseString);
            }

            return result;
        }
    }
}
