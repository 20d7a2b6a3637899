/*
 * Backs the common settings page: each toggle writes straight through to the shared Settings
 * object and raises its own change notice, with AutoStart also editing the Windows Run registry
 * key and AutoChangeTheme applying the system skin when ticked. Update state is first read from
 * UpdateService in OnLoaded and then kept current by three TriggerService notifications, whose
 * handlers change properties through GuiUtils.Invoke. The subscriptions are dropped in OnClosing.
 * UpdateNowCommand is gated by CanUpdate, and the update-state setters call
 * CommandManager.InvalidateRequerySuggested so the command's enabled state is asked for again.
 */
using GalaSoft.MvvmLight;
using Squirrel;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Models.Settings;
using CalvaLix.Properties;
using CalvaLix.Requests.Notifications.Updates;
using CalvaLix.Services.Updates;
using CalvaLix.Views.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CalvaLix.ViewModels.Settings
{
    public class CommonSettingsVm : SettingsPageDialogViewModel<CommonSettingsDlg, SettingsCommon>
    {
        public CommonSettingsVm()
        {
        }

        public override string Title => Loc.Get("Settings.Common");

        public override object Icon => FlatIcon.Get("Settings.Common");

        /// <summary>
        /// Both services may be null; every use below is null-conditional or guarded, so the page
        /// still loads and the update button just stays disabled.
        /// </summary>
        public IUpdateService UpdateService { get; set; }

        public ITriggerService TriggerService { get; set; }

        public bool MinimizeToTray
        {
            get => Settings.MinimizeToTray;
            set
            {
                Settings.MinimizeToTray = value;
                RaisePropertyChanged(() => MinimizeToTray);
            }
        }

        public bool AutoStart
        {
            get => Settings.AutoStart;
            set
            {
                Settings.AutoStart = value;
                RaisePropertyChanged(() => AutoStart);
                // Runs after the notice; if the registry write fails, ApplyAutoStart flips the
                // setting back and raises again so the checkbox shows the effective state.
                ApplyAutoStart(value);
            }
        }

        public bool AutoUpdates
        {
            get => Settings.AutoUpdates;
            set
            {
                Settings.AutoUpdates = value;
                RaisePropertyChanged(() => AutoUpdates);
            }
        }

        public bool ShowUpdateDetails
        {
            get => Settings.ShowUpdateDetails;
            set
            {
                Settings.ShowUpdateDetails = value;
                RaisePropertyChanged(() => ShowUpdateDetails);
            }
        }

        public bool AutoChangeTheme
        {
            get => Settings.AutoChangeTheme;
            set
            {
                Settings.AutoChangeTheme = value;
                RaisePropertyChanged(() => AutoChangeTheme);
                // Ticked, the skin follows Windows' app theme; unticked, the skin stays as it is.
                if (value) AppSkin.Current.ChangeSkin(App.SystemSkin());
            }
        }

        private string _newAvailableVersion;

        public string NewAvailableVersion
        {
            get => _newAvailableVersion;
            // HasNewVersion and NewVersionText are derived from this field, so they are raised
            // here too or the bindings would keep stale text.
            private set
            {
                _newAvailableVersion = value;
                RaisePropertyChanged(() => NewAvailableVersion);
                RaisePropertyChanged(() => HasNewVersion);
                RaisePropertyChanged(() => NewVersionText);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool HasNewVersion => !string.IsNullOrEmpty(_newAvailableVersion);

        public string NewVersionText => HasNewVersion ? Loc.Get("Settings.Update.New", _newAvailableVersion) : string.Empty;

        private bool _isNewVersionApplied;

        public bool IsNewVersionApplied
        {
            get => _isNewVersionApplied;
            private set
            {
                // OnAppUpdateProgressChanged sets this to true on every progress notice; the guard
                // turns the repeats into no-ops instead of repeated notices and requeries.
                if (value == _isNewVersionApplied)
                    return;

                _isNewVersionApplied = value;
                RaisePropertyChanged(() => IsNewVersionApplied);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool _isUpdateInProgress;

        public bool IsUpdateInProgress
        {
            get => _isUpdateInProgress;
            private set
            {
                if (value == _isUpdateInProgress)
                    return;

                _isUpdateInProgress = value;
                RaisePropertyChanged(() => IsUpdateInProgress);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private string _updateProgressText;

        public string UpdateProgressText
        {
            get => _updateProgressText;
            private set
            {
                _updateProgressText = value;
                RaisePropertyChanged(() => UpdateProgressText);
            }
        }

        public IReadOnlyList<LanguageInfo> AvailableLanguages => Loc.Current.AvailableLanguages;

        public LanguageInfo SelectedLanguage
        {
            // Matches the stored code case-insensitively; an unknown stored code falls back to the
            // first available language, and an empty list yields null.
            get
            {
                string code = Settings.Language;
                foreach (LanguageInfo info in AvailableLanguages)
                {
                    if (string.Equals(info.Code, code, StringComparison.OrdinalIgnoreCase))
                        return info;
                }

                return AvailableLanguages.Count > 0 ? AvailableLanguages[0] : null;
            }
            set
            {
                // Null and an unchanged code are ignored, so "EN" against a stored "en" does not
                // re-switch the language.
                if (value == null)
                    return;
                if (string.Equals(Settings.Language, value.Code, StringComparison.OrdinalIgnoreCase))
                    return;

                Settings.Language = value.Code;
                // The setting is stored first and then the live language is switched, so the
                // choice persists with the change.
                Loc.Current.SetLanguage(value.Code);
                RaisePropertyChanged(() => SelectedLanguage);
            }
        }

        /// <summary>
        /// Each getter creates a new DelegateCommand on every access.
        /// </summary>
        public ICommand ResetSettingsCommand => new DelegateCommand(OnResetSettings);

        public ICommand UpdateNowCommand => new DelegateCommand(OnUpdateNow, CanUpdate);

        public ICommand RestartCommand => new DelegateCommand(OnRestart);

        protected override Task OnLoaded()
        {
            // A null service leaves no pending version and both flags false, which keeps CanUpdate
            // false.
            NewAvailableVersion = UpdateService?.NewUpdateVersion;
            IsNewVersionApplied = UpdateService?.IsNewVersionApplied ?? false;
            IsUpdateInProgress = UpdateService?.IsUpdateInProgress ?? false;

            TriggerService?.Subscribe<NewUpdateAvailable>(this, OnNewUpdateAvailable);
            TriggerService?.Subscribe<AppUpdateProgressChangedNotification>(this, OnAppUpdateProgressChanged);
            TriggerService?.Subscribe<AppUpdatedNotification>(this, OnAppUpdated);

            return base.OnLoaded();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            TriggerService?.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        private void OnNewUpdateAvailable(NewUpdateAvailable notification)
        {
            GuiUtils.Invoke(() =>
            {
                // A new version clears the applied flag so the update can be offered again.
                NewAvailableVersion = notification?.Version;
                IsNewVersionApplied = false;
            }, true);
        }

        private void OnAppUpdateProgressChanged(AppUpdateProgressChangedNotification notification)
        {
            GuiUtils.Invoke(() =>
            {
                IsUpdateInProgress = true;
                // A progress of 42 shows "42%"; a null notification clears the text.
                UpdateProgressText = notification == null ? string.Empty : notification.Progress + "%";
            }, true);
        }

        private void OnAppUpdated(AppUpdatedNotification notification)
        {
            GuiUtils.Invoke(() =>
            {
                // Completion ends the in-progress state and marks the version applied, which makes
                // CanUpdate false until a new version is announced.
                IsUpdateInProgress = false;
                IsNewVersionApplied = true;
                UpdateProgressText = string.Empty;
            }, true);
        }

        private bool CanUpdate()
        {
            // Reads the service live rather than the cached fields; for example, version "2.1"
            // pending with nothing running or applied enables the button, and any of those three
            // changing disables it.
            return UpdateService != null && !string.IsNullOrEmpty(UpdateService.NewUpdateVersion) && !UpdateService.IsUpdateInProgress && !UpdateService.IsNewVersionApplied;
        }

        private void OnUpdateNow()
        {
            if (UpdateService == null)
                return;
            UpdateService.Update();
            // The service state has just changed, so the button's enabled state is asked for
            // again.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// async void, so nothing awaits this; a failure of Squirrel's relaunch request is
        /// swallowed and the app still shuts down.
        /// </summary>
        private async void OnRestart()
        {
            try
            {
                await UpdateManager.RestartAppWhenExited();
            }
            catch
            {
                // Ignored - fall through to a regular shutdown.
            }

            Application.Current?.Shutdown();
        }

        private void OnResetSettings()
        {
            SettingService.ResetSettings();
        }

        private void ApplyAutoStart(bool enabled)
        {
            try
            {
                // Opens the per-user Run key for writing; if it is missing the method returns
                // without reverting the setting.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (key == null)
                        return;

                    if (enabled)
                    {
                        string location = Assembly.GetExecutingAssembly().Location;
                        // The --background-autostart argument is passed on every Windows-start launch; the quotes
                        // keep paths with spaces as one argument.
                        key.SetValue("CalvaLix", "\"" + location + "\" --background-autostart");
                    }
                    else if (key.GetValue("CalvaLix") != null)
                    {
                        // Only removed when present; false stops DeleteValue from throwing on a
                        // missing value.
                        key.DeleteValue("CalvaLix", false);
                    }
                }
            }
            catch
            {
                // Any failure sets the setting to the opposite of the requested value and
                // re-raises, so the UI shows that the change did not take.
                Settings.AutoStart = !enabled;
                RaisePropertyChanged(() => AutoStart);
            }
        }
    }
}
