/*
 * Code-behind of the main window. The constructor takes a view model from the resolver as the
 * DataContext, and OnApplyTemplate hands the template's ContentFrame to the navigation service.
 * Window_Loaded then tells the view model that the window is loaded.
 */
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client
{
    public partial class MainWindow : ModernWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = DependencyResolver.Instance.GetWindowViewModel(GetType());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The frame that shows the pages is a part of the window's template.
            DependencyResolver.Instance.Resolve<INavigationService>().Initialize((ModernFrame)GetTemplateChild("ContentFrame"));
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((IWindowViewModel)DataContext).OnLoaded();
        }
    }
}
