/*
 * Turns update events from the trigger service into user notices and, if allowed, an automatic
 * update. The constructor subscribes, so handling starts as soon as an instance exists. For
 * NewUpdateAvailable, AutoUpdates picks the message and decides whether Update starts, and
 * ShowUpdateDetails decides whether a notice appears. For AppUpdatedNotification, a notice is
 * shown only when ShowUpdateDetails is on.
 */
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Requests.Notifications.Updates;
using CalvaLix.Services.Notifications;
using CalvaLix.Models.Notifications;
using CalvaLix.Models.Settings;
using Notification = CalvaLix.Models.Notifications.UserNotification;

namespace CalvaLix.Services.Updates
{
    public class UpdateNotificationHandler
    {
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IUpdateService _updateService;

        public UpdateNotificationHandler(
            ITriggerService triggerService,
            INotificationService notificationService,
            ISettingService settingService,
            IUpdateService updateService)
        {
            _notificationService = notificationService;
            _settingService = settingService;
            _updateService = updateService;

            // This instance is passed as the subscriber, alongside the handler method for each
            // notification type.
            triggerService.Subscribe<NewUpdateAvailable>(this, OnNewUpdateAvailable);
            triggerService.Subscribe<AppUpdatedNotification>(this, OnAppUpdated);
        }

        /// <summary>
        /// A new application version is available. Behaviour follows the
        /// SettingsCommon.AutoUpdates policy:
        ///   - enabled  → download and apply the update immediately
        ///   - disabled → just notify the user; they apply manually via the menu
        /// </summary>
        private void OnNewUpdateAvailable(NewUpdateAvailable pUpdateAvailable)
        {
            // Settings are read on every event, so a changed setting applies from the next
            // notification onward.
            var settings = _settingService.GetSettings<SettingsCommon>();
            var autoUpdates = settings.AutoUpdates;

            var key = autoUpdates
                ? TranslationKeys.Notifications.UpdateAvailableAutoApplyingMessage
                : TranslationKeys.Notifications.UpdateAvailableManualMessage;

            // The in-app notices are the update details that SettingsCommon.ShowUpdateDetails switches.
            if (settings.ShowUpdateDetails)
                _notificationService.Add(
                    NotificationType.Information,
                    Loc.Get(TranslationKeys.Notifications.UpdateAvailableTitle),
                    Loc.Get(key, pUpdateAvailable.Version));

            // The update starts whether or not a notice was shown, because ShowUpdateDetails only
            // gates the notice.
            if (autoUpdates)
            {
                _updateService.Update();
            }
        }

        private void OnAppUpdated()
        {
            if (!_settingService.GetSettings<SettingsCommon>().ShowUpdateDetails)
                return;

            _notificationService.Add(
                NotificationType.Information,
                Loc.Get(TranslationKeys.Notifications.AppUpdatedTitle),
                Loc.Get(TranslationKeys.Notifications.AppUpdatedMessage));
        }

        /// <summary>
        /// This adapter matches the subscription's delegate shape and ignores the payload.
        /// </summary>
        private void OnAppUpdated(AppUpdatedNotification _)
        {
            OnAppUpdated();
        }
    }
}
