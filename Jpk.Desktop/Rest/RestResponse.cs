using System.Text;
using System.Net;

using Jpk.Desktop.Models.Dto;

namespace Jpk.Desktop.Rest
{
    /// <summary>
    /// Holds an HTTP response: the status code plus either raw bytes or raw error text. The generic
    /// form below adds the typed content and the parsed error payload.
    /// </summary>
    public class RestResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string RawErrorContent { get; set; }

        public byte[] RawContent { get; set; }

        public RestResponse()
        {
        }

        public RestResponse(HttpStatusCode statusCode)
        {
            this.StatusCode = statusCode;
        }

        public string GetStringContent()
        {
            // Decodes the whole byte array as UTF-8. RawContent must be set, or this throws.
            return Encoding.UTF8.GetString(this.RawContent, 0, this.RawContent.Length);
        }
    }

    public class RestResponse<TContent> : RestResponse
    {
        public TContent Content { get; set; }

        public ErrorInfo ErrorContent { get; set; }

        public RestResponse()
        {
        }

        public RestResponse(HttpStatusCode statusCode) : base(statusCode)
        {
        }
    }
}
