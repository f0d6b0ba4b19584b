using System;
using Jpk.Desktop.Messaging;

namespace Jpk.Desktop.Messages
{
    /// <summary>
    /// Sent after every step of the job with this id.
    /// </summary>
    public class DocumentJobStepCompletedMessage : MessageBase
    {
        public Guid JobId { get; }

        public DocumentJobStepCompletedMessage(Guid jobId)
        {
            JobId = jobId;
        }
    }
}
