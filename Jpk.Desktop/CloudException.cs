/*
 * Carries a cloud storage error, parsed from the response body, together with the HTTP status; the
 * exception message is that error's code.
 */
using System;
using System.Net;
using Jpk.Desktop.Models.Xml;

namespace Jpk.Desktop
{
    public class CloudException : Exception
    {
        public CloudErrorInfo ErrorInfo { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public CloudException(CloudErrorInfo error, HttpStatusCode statusCode)
            : base(error.Code)
        {
            this.ErrorInfo = error;
            this.StatusCode = statusCode;
        }
    }
}
