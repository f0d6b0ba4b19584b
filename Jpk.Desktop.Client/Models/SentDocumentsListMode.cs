/*
 * Two modes for listing sent documents: active or processed.
 */
namespace Jpk.Desktop.Client.Models
{
    public enum SentDocumentsListMode
    {
        Active,
        Processed
    }
}
