using System;
using FirstFloor.ModernUI.Windows;

namespace Jpk.Desktop.Client.Services
{
    /// <summary>
    /// Loads a page whose address carries a query, such as
    /// "/Pages/SentDocumentsPage.xaml?mode=active"; the page's view model reads the query from the
    /// navigation source.
    /// </summary>
    public class QueryContentLoader : DefaultContentLoader
    {
        protected override object LoadContent(Uri uri)
        {
            return base.LoadContent(new Uri(uri.OriginalString.Split('?')[0], UriKind.RelativeOrAbsolute));
        }
    }
}
