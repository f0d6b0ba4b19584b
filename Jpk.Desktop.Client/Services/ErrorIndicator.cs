/*
 * Drives an error overlay on one view model. ShowError fills its ErrorUIModel with title, content,
 * details and optional retry and cancel commands, then makes it visible. ClearError resets every
 * field and hides it. Initialize must supply the view model before either call, since both read
 * viewModel.ErrorInfo directly.
 */
using System;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Messages;
using Jpk.Desktop.Client.Models;

namespace Jpk.Desktop.Client.Services
{
    public class ErrorIndicator : IErrorIndicator
    {
        IViewModelWithErrorOverlay viewModel;

        public void Initialize(IViewModelWithErrorOverlay viewModel)
        {
            this.viewModel = viewModel;
        }

        public void ShowError(string message, Action retryAction, Action cancelAction, string details, string content)
        {
            // Passes a null exception, so the details fallback below yields null unless explicit
            // details were given.
            ShowError(null, message, retryAction, cancelAction, details, content);
        }

        public void ShowError(Exception exception, string message, Action retryAction, Action cancelAction, string details, string content)
        {
            // Explicit details win. Only null, empty or whitespace details fall back to the
            // exception text.
            if (string.IsNullOrWhiteSpace(details))
            {
                details = exception?.ToString();
            }

            ErrorUIModel errorInfo = viewModel.ErrorInfo;
            errorInfo.IsVisible = true;
            errorInfo.Title = message;
            errorInfo.Content = content;
            errorInfo.Details = details;
            // A missing action gives a null command rather than a no-op one, so bindings see no
            // command at all.
            errorInfo.RetryCommand = retryAction != null ? new RelayCommand(retryAction) : null;
            errorInfo.CancelCommand = cancelAction != null ? new RelayCommand(cancelAction) : null;
        }

        public void ClearError()
        {
            var errorInfo = viewModel.ErrorInfo;
            errorInfo.IsVisible = false;
            errorInfo.Title = null;
            errorInfo.Content = null;
            errorInfo.Details = null;
            errorInfo.RetryCommand = null;
            errorInfo.CancelCommand = null;
        }
    }
}
