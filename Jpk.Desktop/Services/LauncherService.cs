/*
 * Starts external processes through Process.Start to open a directory or URL, show Explorer with a
 * file selected, or run a named program with arguments.
 */
using Jpk.Desktop.Contracts;
using System.Diagnostics;

namespace Jpk.Desktop.Services
{
    public class LauncherService : ILauncherService
    {
        public void LaunchDirectory(string directoryPath)
        {
            Process.Start(directoryPath);
        }

        public void LaunchDirectoryWithFileSelected(string filePath)
        {
            // The path is wrapped in quotes so that a path with spaces reaches Explorer as a
            // single argument.
            Process.Start("explorer.exe", $"/select,\"{filePath}\"");
        }

        public void LaunchUrl(string url)
        {
            Process.Start(url);
        }

        public void StartProcess(string processName, string arguments)
        {
            Process.Start(processName, arguments);
        }
    }
}
