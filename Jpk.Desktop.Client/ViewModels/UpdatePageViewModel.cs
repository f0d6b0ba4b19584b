/*
 * Shows the version number of an update that the update service has found, and offers a command
 * that restarts the application through that same service.
 */
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client.ViewModels
{
    public class UpdatePageViewModel : PageViewModelBase
    {
        private readonly IUpdateService updateService;

        private string versionNumber;
        public string VersionNumber
        {
            get { return versionNumber; }
            set { SetProperty(ref versionNumber, value); }
        }

        public RelayCommand RestartCommand { get; }

        public UpdatePageViewModel(
            IDependencyResolver resolver,
            IUpdateService updateService)
            : base(resolver)
        {
            this.updateService = updateService;
            // The command calls the service's restart method directly, so the page keeps no
            // restart logic of its own.
            RestartCommand = new RelayCommand(updateService.RestartApp);
        }

        public override void OnNavigatedTo(FirstFloor.ModernUI.Windows.Navigation.NavigationType navigationType, string parameter)
        {
            base.OnNavigatedTo(navigationType, parameter);

            // The version is read again on each navigation, so the page shows the update found
            // most recently rather than one captured at construction.
            VersionNumber = updateService.FoundUpdateVersion.ToString(3);
        }
    }
}
