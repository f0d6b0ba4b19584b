/*
 * Records a document sent under a reference number, together with its latest status and the id of
 * the job it came from. IsProcessed reads the status code to decide whether the document counts as
 * processed.
 */
using System;

namespace Jpk.Desktop.Models
{
    public class SentDocument
    {
        public string ReferenceNumber { get; set; }

        public SentDocumentStatus Status { get; set; }

        public bool IsProcessed
        {
            get
            {
                // A missing status is read as code 0.
                var code = this.Status?.Code ?? 0;

                switch (code)
                {
                    case 200:
                    case 300:
                        return true;
                }

                // Codes 200 and 300, and any code above 400, count as processed. For example, 0,
                // 120 and 400 give false, and 401 gives true.
                return code > 400;
            }
        }

        public Guid JobId { get; set; }

        public SentDocument()
        {
            // A new document starts with a status dated now and code 0, so IsProcessed stays false
            // until a real status is stored.
            this.Status = new SentDocumentStatus
            {
                Date = DateTimeOffset.Now,
            };
        }
    }

    public class SentDocumentStatus
    {
        public int Code { get; set; }

        public DateTimeOffset Date { get; set; }

        public string Description { get; set; }

        public string Details { get; set; }

        public string Upo { get; set; }
    }
}
