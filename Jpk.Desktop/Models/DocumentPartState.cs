/*
 * A part file is first encrypted on disk, and then uploaded.
 */
namespace Jpk.Desktop.Models
{
    public enum DocumentPartState
    {
        Encrypted,
        Uploaded
    }
}
