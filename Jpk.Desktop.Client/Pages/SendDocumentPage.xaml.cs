/*
 * Send-document page code-behind whose handler opens a fixed online signature configuration
 * document through Process.Start.
 */
using System.Diagnostics;
using System.Windows;

namespace Jpk.Desktop.Client.Pages
{
    public partial class SendDocumentPage
    {
        public SendDocumentPage()
        {
            InitializeComponent();
        }

        void SignatureConfigHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.finanse.mf.gov.pl/documents/766655/1209811/Oprogramowanie+do+podpisu+-+konfiguracja_na_WWW.pdf");
        }
    }
}
