/*
 * Checks for and applies updates through Squirrel's UpdateManager, creating a fresh manager per
 * call and disposing it afterwards. UpdateAppAsync records the version of any release it got. It
 * notifies listeners through the messenger only when that version is newer than the installed one.
 * RestartApp then relaunches through Squirrel's Update.exe and shuts the running app down.
 */
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Client.Messages;
using Jpk.Desktop.Contracts;
using Squirrel;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Jpk.Desktop.Client.Services
{
    public class SquirrelUpdateService : IUpdateService
    {
        const string UpdatesSource = "https://updates.example/updates";

        readonly IMessenger messenger;
        readonly ILauncherService launcher;

        /// <summary>
        /// True whenever the last UpdateAppAsync received a release entry, whether or not that
        /// version was newer than the installed one.
        /// </summary>
        public bool IsUpdateAvailable => FoundUpdateVersion != null;

        public Version FoundUpdateVersion { get; private set; }

        public SquirrelUpdateService(IMessenger messenger, ILauncherService launcher)
        {
            this.messenger = messenger;
            this.launcher = launcher;
        }

        public Version GetCurrentVersion()
        {
            using (var updateManager = new UpdateManager(UpdatesSource))
            {
                var currentlyInstalled = updateManager.CurrentlyInstalledVersion();

                // Null when Squirrel reports no installed version.
                return currentlyInstalled?.Version;
            }
        }

        public async Task UpdateAppAsync()
        {
            using (var updateManager = new UpdateManager(UpdatesSource))
            {
                // UpdateApp yields null when no release came back; the type pattern treats that as
                // no update and clears FoundUpdateVersion.
                if (await updateManager.UpdateApp() is ReleaseEntry release)
                {
                    FoundUpdateVersion = release.Version.Version;
                    if (FoundUpdateVersion > GetCurrentVersion())
                    {
                        messenger.Send(new UpdateFoundMessage(FoundUpdateVersion));
                    }
                }
                else
                {
                    FoundUpdateVersion = null;
                }
            }
        }

        public void RestartApp()
        {
            // Update.exe is looked up under LocalApplicationData\JPK, and --processStart asks it
            // to start the named executable. Shutdown follows, so the current instance exits only
            // after the launch has been requested.
            var updatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JPK", "Update.exe");

            launcher.StartProcess(updatePath, "--processStart Jpk.Desktop.Client.exe");
            Application.Current.Shutdown();
        }
    }
}
