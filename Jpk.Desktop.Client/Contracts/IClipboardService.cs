/*
 * Declares a single operation, SetText, for putting a string on the clipboard.
 */
namespace Jpk.Desktop.Client.Contracts
{
  public interface IClipboardService
  {
      void SetText(string text);
  }
}
