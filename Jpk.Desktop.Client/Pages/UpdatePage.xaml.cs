/*
 * Update page code-behind; its link handler opens a fixed web address in the default browser via
 * Process.Start.
 */
using System.Diagnostics;
using System.Windows;

namespace Jpk.Desktop.Client.Pages
{
    public partial class UpdatePage
    {
        public UpdatePage()
        {
            InitializeComponent();
        }

        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://jpk.mf.gov.pl");
        }
    }
}
