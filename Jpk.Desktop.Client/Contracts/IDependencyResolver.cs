/*
 * Resolves services by generic or runtime type, and maps window or page types to their view
 * models; Initialize returns the resolver itself.
 */
using System;

namespace Jpk.Desktop.Client.Contracts
{
  public interface IDependencyResolver
  {
      IDependencyResolver Initialize();

      T Resolve<T>();

      object Resolve(Type serviceType);

      IWindowViewModel GetWindowViewModel(Type windowType);

      IPageViewModel GetPageViewModel(Type pageType);
  }
}
