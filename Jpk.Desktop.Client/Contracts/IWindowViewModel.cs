namespace Jpk.Desktop.Client.Contracts
{
    public interface IWindowViewModel
    {
        /// <summary>
        /// Called once the window is shown.
        /// </summary>
        void OnLoaded();
    }
}
