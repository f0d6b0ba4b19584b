/*
 * Backs the main window: ContentSource names the page the window shows, starting at the main page.
 * When the window loads, it subscribes to update notices and runs the update check on a worker
 * thread. A notice switches the window to the update page on the UI thread.
 */
using System;
using System.Threading.Tasks;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Messages;
using Jpk.Desktop.Contracts;

namespace Jpk.Desktop.Client.ViewModels
{
    /// <summary>
    /// Holds the page the main window shows and looks for an update once the window is shown.
    /// </summary>
    public class MainWindowViewModel : BindableBase, IWindowViewModel
    {
        private readonly IUpdateService updateService;
        private readonly IMessenger messenger;
        private readonly IDispatcher dispatcher;
        private readonly INavigationService navigationService;
        private readonly ILogger logger;

        private Uri contentSource = new Uri("/Pages/MainPage.xaml", UriKind.Relative);
        public Uri ContentSource
        {
            get { return contentSource; }
            set { SetProperty(ref contentSource, value); }
        }

        public MainWindowViewModel(IUpdateService updateService, IMessenger messenger, IDispatcher dispatcher,
            INavigationService navigationService, ILogger logger)
        {
            this.updateService = updateService;
            this.messenger = messenger;
            this.dispatcher = dispatcher;
            this.navigationService = navigationService;
            this.logger = logger;
        }

        /// <summary>
        /// This method is async void, so an exception escaping it would reach the dispatcher's
        /// unhandled handler; update failures are logged here instead.
        /// </summary>
        public async void OnLoaded()
        {
            // Registered before the check starts, so a notice sent during the check is not missed.
            messenger.Register<UpdateFoundMessage>(this, OnUpdateFound);

            try
            {
                // Task.Run keeps the update work off the UI thread.
                await Task.Run(() => updateService.UpdateAppAsync());
            }
            catch (Exception e)
            {
                // For example a program not installed by Squirrel has nothing to update.
                logger.LogException(e);
            }
        }

        private void OnUpdateFound(UpdateFoundMessage message)
        {
            // The notice can arrive on the worker thread, so the change is made through the
            // dispatcher.
            dispatcher.Run(() =>
            {
                ContentSource = new Uri("/Pages/UpdatePage.xaml", UriKind.Relative);
                // Clearing the back stack means back navigation cannot return to an earlier page.
                navigationService.ClearBackStack();
            });
        }
    }
}
