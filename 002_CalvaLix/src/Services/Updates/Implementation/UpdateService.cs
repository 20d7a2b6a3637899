/*
 * Checks a Squirrel release feed for a version newer than the running entry assembly, applies it,
 * and reports each step through the trigger service. CheckForUpdates waits five seconds, then
 * queries the feed. It records the newer version and pushes NewUpdateAvailable only when the feed
 * has releases to apply and its future release is above the current version. Update runs the same
 * check itself, downloads and applies with a progress callback, sets IsNewVersionApplied and
 * pushes AppUpdatedNotification. Any exception in either method is swallowed. IsUpdateInProgress
 * is true only while Update is running.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Squirrel;
using CalvaLix.Common.Services;
using CalvaLix.Requests.Notifications.Updates;

// ReSharper disable InconsistentNaming

namespace CalvaLix.Services.Updates.Implementation
{
    public class UpdateService : IUpdateService
    {
        private readonly ITriggerService _triggerService;
        private bool isUpdateInProgress;
        private bool isNewVersionApplied;
        private int progress;
        private string _newUpdateVersion;

        public UpdateService(ITriggerService triggerService)
        {
            _triggerService = triggerService;
        }

        public bool IsUpdateInProgress
        {
            get { return isUpdateInProgress; }
            private set { isUpdateInProgress = value; }
        }

        public bool IsNewVersionApplied
        {
            get { return isNewVersionApplied; }
            private set { isNewVersionApplied = value; }
        }

        public int Progress => progress;
        private void SetProgress(int pProgress)
        {
            progress = pProgress;
        }

        /// <summary>
        /// Holds the new version when an update is available.
        /// </summary>
        public string NewUpdateVersion => _newUpdateVersion;
        private void SetNewUpdateVersion(string pNewVersion)
        {
            _newUpdateVersion = pNewVersion;
        }

        private static NuGet.SemanticVersion GetCurrentVersion()
        {
            Version assemblyVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0,0,0,0);
            return new NuGet.SemanticVersion(
                assemblyVersion.Major,
                assemblyVersion.Minor,
                assemblyVersion.Build,
                string.Empty);
        }

        public async Task CheckForUpdates()
        {
            // Every call takes at least five seconds before the feed is contacted.
            await Task.Delay(5000);

            try
            {
                using (var updateManager = new Squirrel.UpdateManager(
                    GetUpdateUrl()))
                {
                    // Check if there is a new version available
                    var updateInfo = await updateManager.CheckForUpdate(false, null);
                    // The `== true` comparison treats a null result or a null release list the
                    // same as an empty one, meaning no update.
                    if (updateInfo?.ReleasesToApply?.Any() == true)
                    {
                        var newUpdateVersion = updateInfo.FutureReleaseEntry.Version;
                        // A non-empty release list is not enough on its own. A feed at 2.3.1
                        // against a running 2.3.1 produces no notification.
                        if (newUpdateVersion > GetCurrentVersion())
                        {
                            // The version is stored before the push because the notification is
                            // built from the NewUpdateVersion property.
                            SetNewUpdateVersion(newUpdateVersion.ToString());

                            // Fire a notification event. 
                            await _triggerService.Push(new NewUpdateAvailable(NewUpdateVersion));
                        }
                    }
                }
            }
            catch
            {
                // Can not check for update, ignore and go on.
            }
        }

        public async Task Update()
        {
            // The flag is reset in the finally block, so it clears even when the check or the
            // apply throws.
            IsUpdateInProgress = true;
            try
            {

                using (var updateManager = new Squirrel.UpdateManager(
                    GetUpdateUrl()))
                {
                    // Check if there is a new version available
                    var updateInfo = await updateManager.CheckForUpdate(false, null);
                    // Update repeats the feed check instead of relying on an earlier
                    // CheckForUpdates call, so it can be called on its own.
                    if (updateInfo?.ReleasesToApply?.Any() == true &&
                        updateInfo.FutureReleaseEntry.Version > GetCurrentVersion())
                    {
                        // Download and apply the new version
                        await updateManager.UpdateApp(OnUpdateProgress);

                        // This is reached only when UpdateApp returned without throwing.
                        IsNewVersionApplied = true;

                        // Fire a notification event. 
                        await _triggerService.Push(new AppUpdatedNotification(updateInfo.FutureReleaseEntry.Version.ToString()));

                    }
                }
            }
            catch
            {
                // Can not check for update, ignore and go on.
            }
            finally
            {
                IsUpdateInProgress = false;
            }
        }

        /// <summary>
        /// When the environment variable is unset, the fallback feed location is used.
        /// </summary>
        private static string GetUpdateUrl()
        {
            // CALVALIX_UPDATE_URL points the updater at another release location, such as a local folder.
            return Environment.GetEnvironmentVariable("CALVALIX_UPDATE_URL") ?? "https://updates.example/CalvaLix-Releases";
        }

        /// <summary>
        /// Squirrel calls this during UpdateApp with the current percentage. The value is stored
        /// before the push, so Progress is already current when listeners receive the notification.
        /// </summary>
        private async void OnUpdateProgress(int pProgress)
        {
            SetProgress(pProgress);

            await _triggerService.Push(new AppUpdateProgressChangedNotification(pProgress));
        }
    }
}
