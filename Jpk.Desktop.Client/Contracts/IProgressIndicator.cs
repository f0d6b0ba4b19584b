/*
 * Contract for showing and clearing progress, tied through Initialize to a view model exposing
 * ProgressInfo.
 */
using System.Threading;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IProgressIndicator
    {
        void Initialize(IViewModelWithProgressOverlay viewModel);
        void ShowProgress(string message = null, CancellationTokenSource canceller = null);
        void ClearProgress();
    }
}
