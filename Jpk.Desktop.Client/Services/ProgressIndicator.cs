/*
 * Shows and hides a progress overlay on one view model. It counts nested operations so the overlay
 * stays up until every ShowProgress has a matching ClearProgress. Each ShowProgress overwrites the
 * message and cancel command, so the latest caller's text and cancellation target are shown.
 */
using Jpk.Desktop.Client.Contracts;
using System.Threading;

namespace Jpk.Desktop.Client.Services
{
    public class ProgressIndicator : IProgressIndicator
    {
        int operationCount;
        IViewModelWithProgressOverlay viewModel;

        public void Initialize(IViewModelWithProgressOverlay viewModel)
        {
            this.viewModel = viewModel;
        }

        public void ShowProgress(string message, CancellationTokenSource canceller)
        {
            var progressInfo = viewModel.ProgressInfo;

            progressInfo.Content = message;
            progressInfo.IsVisible = true;
            if (canceller != null)
            {
                // Cancelling shows a cancelling message and re-queries CanExecute, which turns
                // false once the token source reports cancellation, so the command stops reporting
                // that it can run.
                progressInfo.CancelCommand = new RelayCommand(() =>
                {
                    canceller.Cancel();
                    progressInfo.Content = "Anulowanie...";
                    progressInfo.CancelCommand?.RaiseCanExecuteChanged();
                }, () => !(canceller?.IsCancellationRequested ?? false));
            }
            else
            {
                progressInfo.CancelCommand = null;
            }

            ++operationCount;
        }

        public void ClearProgress()
        {
            // Example: two ShowProgress calls bring the count to 2. The first ClearProgress leaves
            // 1 and the overlay visible, and the second hides it. Extra calls at 0 stay at 0 and
            // still reset the overlay.
            if (operationCount > 0)
            {
                --operationCount;
            }
            if (operationCount == 0)
            {
                var progressInfo = viewModel.ProgressInfo;

                progressInfo.CancelCommand = null;
                progressInfo.IsVisible = false;
                progressInfo.Content = string.Empty;
            }
        }
    }
}
