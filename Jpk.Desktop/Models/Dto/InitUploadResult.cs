/*
 * Upload start reply: a reference number, a timeout in seconds and the upload targets for the
 * files.
 */
namespace Jpk.Desktop.Models.Dto
{
    public class InitUploadResult
    {
        public string ReferenceNumber { get; set; }

        public int TimeoutInSec { get; set; }

        public FileUploadInfo[] RequestToUploadFileList { get; set; }
    }
}
