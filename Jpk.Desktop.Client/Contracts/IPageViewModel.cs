/*
 * Declares the navigation callbacks a page view model receives, each given the ModernUI navigation
 * type.
 */
using FirstFloor.ModernUI.Windows.Navigation;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IPageViewModel
    {
        void OnNavigatedTo(NavigationType navigationType, string parameter);
        void OnNavigatedFrom(NavigationType navigationType);
        bool OnNavigatingFrom(NavigationType navigationType);
    }
}
