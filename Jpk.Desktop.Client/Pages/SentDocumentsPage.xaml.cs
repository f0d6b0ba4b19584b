/*
 * Sent-documents page code-behind that only loads its XAML-defined content.
 */
namespace Jpk.Desktop.Client.Pages
{
    public partial class SentDocumentsPage
    {
        public SentDocumentsPage()
        {
            InitializeComponent();
        }
    }
}
