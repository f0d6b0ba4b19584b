/*
 * Uploads one local file to a cloud address using the method, URL and headers carried by the
 * upload info. Any response other than 201 Created becomes a CloudException built from the XML
 * error body.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Contracts;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Models.Xml;

namespace Jpk.Desktop.Services
{
    public class CloudService : ICloudService
    {
        private readonly IXmlSerializationService xmlSerializationService;
        private readonly HttpClient client;

        public CloudService(IXmlSerializationService xmlSerializationService)
        {
            this.xmlSerializationService = xmlSerializationService;

            client = new HttpClient();
            // Fifteen minutes replaces HttpClient's default timeout of 100 seconds, so long
            // uploads of whole files can complete.
            client.Timeout = System.TimeSpan.FromMinutes(15);
        }

        public async Task UploadFileAsync(string filePath, FileUploadInfo uploadInfo, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;
            var request = new HttpRequestMessage(new HttpMethod(uploadInfo.Method), uploadInfo.Url);

            using (var file = File.OpenRead(filePath))
            {
                request.Content = new StreamContent(file);

                foreach (var header in uploadInfo.HeaderList)
                {
                    // The request header collection rejects content headers such as Content-Type
                    // or Content-MD5, so those are added to the content headers instead.
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }              

                // The send is awaited inside the using block because the stream content reads from
                // the open file until the request completes.
                response = await client.SendAsync(request, cancellationToken);
            }

            if (response.StatusCode != HttpStatusCode.Created)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                throw new CloudException(xmlSerializationService.Deserialize<CloudErrorInfo>(responseString), response.StatusCode);
            }
        }
    }
}
