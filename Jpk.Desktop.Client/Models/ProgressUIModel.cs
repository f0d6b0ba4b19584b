/*
 * Bindable state for a progress overlay: its visibility, message text and optional cancel command,
 * each raising change notification through SetProperty so bound views refresh.
 */
namespace Jpk.Desktop.Client.Models
{
    public class ProgressUIModel : BindableBase
    {
        private bool isVisible;
        private string content;
        private RelayCommand cancelCommand;

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value); }
        }

        public RelayCommand CancelCommand
        {
            get { return cancelCommand; }
            set { SetProperty(ref cancelCommand, value); }
        }
    }
}
