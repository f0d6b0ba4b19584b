/*
 * Binds navigation to a ModernUI ModernFrame through Initialize and can clear that frame's back
 * stack.
 */
using FirstFloor.ModernUI.Windows.Controls;

namespace Jpk.Desktop.Client.Contracts
{
  public interface INavigationService
  {
      void Initialize(ModernFrame frame);

      void ClearBackStack();
  }
}
