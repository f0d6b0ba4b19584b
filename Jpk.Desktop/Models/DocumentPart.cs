/*
 * One part of a job: its name, file path, upload state and the upload target assigned to it.
 */
using Jpk.Desktop.Models.Dto;

namespace Jpk.Desktop.Models
{
    public class DocumentPart
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public DocumentPartState State { get; set; }

        public FileUploadInfo UploadInfo { get; set; }
    }
}
