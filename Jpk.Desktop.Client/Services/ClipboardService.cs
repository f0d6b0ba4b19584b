/*
 * Copies text to the system clipboard through WPF's Clipboard class, which needs an STA thread.
 */
using System.Windows;
using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Client.Services
{
    public class ClipboardService : IClipboardService
    {
        public void SetText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
