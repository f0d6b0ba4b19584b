/*
 * Help page code-behind whose two link handlers pass a fixed web address and a mail address to
 * Process.Start, which opens the default browser or mail client.
 */
using System.Diagnostics;
using System.Windows;

namespace Jpk.Desktop.Client.Pages
{
    public partial class HelpPage
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://jpk.mf.gov.pl");
        }

        void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:info.e-deklaracje@mf.gov.pl");
        }
    }
}
