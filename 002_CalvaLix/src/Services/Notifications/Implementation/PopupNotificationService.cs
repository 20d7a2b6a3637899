/*
 * Shows a desktop toast, and optionally plays a sound file, for site status updates that are
 * notifiable while the popup channel is enabled. The constructor creates one toast manager on the
 * current WPF application's dispatcher and subscribes Handle to the trigger service. Handle and
 * SendTest both go through Show, which builds the text with BuildPopup and BuildMeta. SendTest
 * ignores the Enabled flag but still honours PlaySound.
 */
using System;
using System.IO;
using System.Media;
using System.Reflection;
using System.Text;
using System.Windows;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Sites;
using WpfNotificationManager = Notifications.Wpf.NotificationManager;

namespace CalvaLix.Services.Notifications.Implementation
{
    public class PopupNotificationService : INotificationChannel
    {
        private readonly ISettingService settingService;
        private readonly WpfNotificationManager manager;

        public PopupNotificationService(ITriggerService triggerService, ISettingService settingService)
        {
            this.settingService = settingService;
            // When no WPF application is running, Application.Current is null and a null
            // dispatcher is passed.
            manager = new WpfNotificationManager(Application.Current?.Dispatcher);
            triggerService.Subscribe<SiteStatusUpdated>(this, Handle);
        }

        private void Handle(SiteStatusUpdated notification)
        {
            if (!notification.IsNotifiable) return;
            var settings = settingService.GetSettings<SettingsPopupNotifications>();
            if (!settings.Enabled) return;
            Show(notification, settings.PlaySound);
        }

        public void SendTest(SiteStatusUpdated? sample = null)
        {
            var data = sample ?? SiteStatusUpdated.BuildSample();
            var settings = settingService.GetSettings<SettingsPopupNotifications>();
            Show(data, settings.PlaySound);
        }

        private void Show(SiteStatusUpdated notification, bool playSound)
        {
            var (title, message) = BuildPopup(notification);
            // Only Online counts as up, and every other status gets the error toast style.
            var isUp = notification.NewStatus == SiteStatus.Online;
            try
            {
                manager.Show(new global::Notifications.Wpf.NotificationContent
                {
                    Title = title,
                    Message = message,
                    Type = isUp
                        ? global::Notifications.Wpf.NotificationType.Success
                        : global::Notifications.Wpf.NotificationType.Error
                });
            }
            catch (Exception)
            {
            }

            // A failure to show the toast is swallowed above, so the sound still plays afterwards.
            if (playSound) PlaySelectedSound();
        }

        /// <summary>
        /// The title is a localized up or down text filled with the site name, falling back to the
        /// URL and then to a default name. The body puts the URL first and the metadata after it,
        /// with a newline added only when both are present.
        /// </summary>
        internal static (string Title, string Message) BuildPopup(SiteStatusUpdated n)
        {
            var up = n.NewStatus == SiteStatus.Online;
            var title = Loc.Get(up ? AppStrings.CommonNotifyServiceUp : AppStrings.CommonNotifyServiceDown, n.SiteName ?? n.Url ?? AppStrings.ModelsDefaultSiteName);

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(n.Url))
                sb.Append(n.Url);

            var meta = BuildMeta(n);
            if (!string.IsNullOrEmpty(meta))
            {
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(meta);
            }

            return (title, sb.ToString());
        }

        /// <summary>
        /// An error text replaces the code and timing entirely. Otherwise code and time are joined
        /// by a bullet: StatusCode 503 with ResponseTimeMs 120 gives the code prefix and 503, a
        /// bullet, then 120 and the ms suffix. With neither value the result is empty, so
        /// BuildPopup adds no second line.
        /// </summary>
        private static string BuildMeta(SiteStatusUpdated n)
        {
            if (!string.IsNullOrEmpty(n.Error))
                return n.Error!;

            var sb = new StringBuilder();
            if (n.StatusCode.HasValue)
                sb.Append(AppStrings.CommonNotifyCodePrefix).Append(n.StatusCode!.Value);
            if (n.ResponseTimeMs.HasValue)
            {
                if (sb.Length > 0) sb.Append(" • ");
                sb.Append(n.ResponseTimeMs!.Value).Append(AppStrings.CommonNotifyMsSuffix);
            }
            return sb.ToString();
        }

        private static void PlaySelectedSound()
        {
            try
            {
                // The base directory is tried first, with the executing assembly's folder as the
                // fallback. If there is no folder or the sound file is absent, nothing plays. Any
                // exception is swallowed so a sound problem never reaches Show.
                var baseDir = AppDomain.CurrentDomain.BaseDirectory
                              ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(baseDir)) return;
                var soundPath = Path.Combine(baseDir, AppStrings.ExeAssets, AppStrings.ExeSounds, AppStrings.CommonSoundFile);
                if (!File.Exists(soundPath)) return;

                using var player = new SoundPlayer(soundPath);
                player.Play();
            }
            catch (Exception)
            {
            }
        }
    }
}
