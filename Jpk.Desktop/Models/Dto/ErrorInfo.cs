/*
 * Error payload from a REST call, with a one-line description built from the request id, code and
 * message.
 */
using System;
using System.Linq;

namespace Jpk.Desktop.Models.Dto
{
    public class ErrorInfo
    {
        public string Message { get; set; }

        public int Code { get; set; }

        public string RequestId { get; set; }

        public bool IsError130 => this.Code == 130;

        public string GetDescription()
        {
            // For example, request id "r1", code 130 and message "m" give "r1 130 m".
            return String.Join(" ", this.RequestId, this.Code, this.Message);
        }
    }
}
