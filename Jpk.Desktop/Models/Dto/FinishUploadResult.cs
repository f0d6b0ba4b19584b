/*
 * Result type for a finished upload; it carries no data.
 */
namespace Jpk.Desktop.Models.Dto
{
    public class FinishUploadResult
    {
    }
}
