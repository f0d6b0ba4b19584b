/*
 * Base for navigable pages. Each instance resolves its view model from DependencyResolver by its
 * own runtime type and uses it as DataContext, except in the designer. ModernUI navigation
 * callbacks are forwarded to that view model, and a false answer from its OnNavigatingFrom cancels
 * leaving the page.
 */
using Jpk.Desktop.Client.Contracts;
using System.ComponentModel;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;

namespace Jpk.Desktop.Client.Pages
{
    public class PageBase : UserControl, IContent
    {
        /// <summary>
        /// A cast of DataContext, so it is null when the designer skipped resolution.
        /// </summary>
        public IPageViewModel ViewModel => (IPageViewModel)DataContext;

        public PageBase()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DataContext = DependencyResolver.Instance.GetPageViewModel(GetType());
            }
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.OnNavigatedFrom(e.NavigationType);
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            ViewModel.OnNavigatedTo(e.NavigationType, e.Source.ToString());
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            e.Cancel = !ViewModel.OnNavigatingFrom(e.NavigationType);
        }
    }
}
