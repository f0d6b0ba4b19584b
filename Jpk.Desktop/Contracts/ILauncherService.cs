/*
 * Opens a folder with a file selected in it, or starts a process.
 */
namespace Jpk.Desktop.Contracts
{
    public interface ILauncherService
    {
        void LaunchDirectoryWithFileSelected(string filePath);
        void StartProcess(string processName, string arguments);
    }
}
