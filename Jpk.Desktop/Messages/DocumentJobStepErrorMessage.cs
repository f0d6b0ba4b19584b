using System;
using System.Net;
using Jpk.Desktop.Messaging;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Models.Xml;

namespace Jpk.Desktop.Messages
{
    /// <summary>
    /// Sent when the gateway or the blob storage refuses a step; ErrorInfo comes from the gateway,
    /// CloudErrorInfo from the storage.
    /// </summary>
    public class DocumentJobStepErrorMessage : MessageBase
    {
        public Guid JobId { get; }

        public HttpStatusCode StatusCode { get; set; }

        public ErrorInfo ErrorInfo { get; set; }

        public CloudErrorInfo CloudErrorInfo { get; set; }

        public DocumentJobStepErrorMessage(Guid jobId)
        {
            JobId = jobId;
        }
    }
}
