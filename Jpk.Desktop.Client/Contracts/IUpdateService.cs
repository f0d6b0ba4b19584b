/*
 * Contract reporting whether an update was found and its version, applying it asynchronously, and
 * restarting the app.
 */
using System;
using System.Threading.Tasks;

namespace Jpk.Desktop.Client.Contracts
{
    public interface IUpdateService
    {
        bool IsUpdateAvailable { get; }
        Version FoundUpdateVersion { get; }
        Task UpdateAppAsync();
        Version GetCurrentVersion();
        void RestartApp();
    }
}
