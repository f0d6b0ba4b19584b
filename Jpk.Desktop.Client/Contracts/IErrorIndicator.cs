/*
 * Shows and clears an error on a view model that has an error overlay. Initialize binds the
 * indicator to that view model. ShowError takes a message, a retry action and optional cancel
 * action, details and content, with or without the exception.
 */
using System;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IErrorIndicator
    {
        void Initialize(IViewModelWithErrorOverlay viewModel);
        void ShowError(
          string message,
          Action retryAction,
          Action cancelAction = null,
          string details = null,
          string content = null);
        void ShowError(
        Exception exception,
        string message,
        Action retryAction,
        Action cancelAction = null,
        string details = null,
        string content = null);
        void ClearError();
    }
}
