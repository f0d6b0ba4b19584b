/*
 * Status reply for a sent document: numeric code, description, details, timestamp and Upo text.
 */
using System;

namespace Jpk.Desktop.Models.Dto
{
    public class StatusResult
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public string Details { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public string Upo { get; set; }
    }
}
