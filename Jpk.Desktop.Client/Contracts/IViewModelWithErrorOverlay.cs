/*
 * Marks a view model that exposes error details for an overlay.
 */
using Jpk.Desktop.Client.Models;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IViewModelWithErrorOverlay
    {
        ErrorUIModel ErrorInfo { get; }
    }
}
