/*
 * A settings page for popup notifications. Enabled and PlaySound write through to the
 * SettingsPopupNotifications object that the base class loads, and each raises a change
 * notification. SendTestCommand asks PopupChannel to show a test popup.
 */
namespace CalvaLix.ViewModels.Settings
{
    using NeatView.Controls;
    using NeatView.Misc;
    using System.Windows.Input;
    using CalvaLix.Common.Localization;
    using CalvaLix.Models.Settings;
    using CalvaLix.Services.Notifications.Implementation;
    using CalvaLix.Views.Settings;

    public class PopupNotificationsSettingsVm : SettingsPageDialogViewModel<PopupNotificationsSettingsDlg, SettingsPopupNotifications>
    {
        private PopupNotificationService popupChannel;

        public PopupNotificationsSettingsVm()
        {
        }

        /// <summary>
        /// Nothing in this class assigns it, so it must be set from outside for the test to do
        /// anything.
        /// </summary>
        public PopupNotificationService PopupChannel
        {
            get => popupChannel;
            set => popupChannel = value;
        }

        public override string Title => Loc.Get("PopupNotificationTitle");

        public override object Icon => FlatIcon.Get("BellRing");

        public bool Enabled
        {
            get => Settings.Enabled;
            set
            {
                Settings.Enabled = value;
                this.RaisePropertyChanged(() => Enabled);
            }
        }

        public bool PlaySound
        {
            get => Settings.PlaySound;
            set
            {
                Settings.PlaySound = value;
                this.RaisePropertyChanged(() => PlaySound);
            }
        }

        /// <summary>
        /// If PopupChannel is null, the null-conditional call makes the test a silent no-op, with
        /// no error shown.
        /// </summary>
        public ICommand SendTestCommand => new DelegateCommand(() => PopupChannel?.SendTest(null));
    }
}
