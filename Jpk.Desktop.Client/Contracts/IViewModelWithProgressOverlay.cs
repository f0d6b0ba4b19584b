/*
 * Marks a view model that exposes progress state for an overlay.
 */
using Jpk.Desktop.Client.Models;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IViewModelWithProgressOverlay
    {
        ProgressUIModel ProgressInfo { get; }
    }
}
