/*
 * Where and how one file is uploaded: blob and file names, target URL, HTTP method and headers to
 * send.
 */
using System.Collections.Generic;

namespace Jpk.Desktop.Models.Dto
{
    public class FileUploadInfo
    {
        public string BlobName { get; set; }

        public string FileName { get; set; }

        public string Url { get; set; }

        public string Method { get; set; }

        public KeyValuePair<string, string>[] HeaderList { get; set; }
    }
}
