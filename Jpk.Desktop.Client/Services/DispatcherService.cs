using System;
using System.Windows;
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client.Services
{
    /// <summary>
    /// Runs the action on the UI thread and waits for it, so a dialog shown there has closed when
    /// Run returns.
    /// </summary>
    public class DispatcherService : IDispatcher
    {
        public void Run(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
