/*
 * A base class for settings pages that pairs a view type with one settings type. Settings is
 * fetched from SettingService on first read and then cached.
 */
namespace CalvaLix.ViewModels.Settings
{
    using NeatView.ViewModels;
    using System.Windows.Controls;
    using CalvaLix.Common.Models;
    using CalvaLix.Common.Services.Settings;

    public abstract class SettingsPageDialogViewModel<TView, TSettings> : DialogViewModel<TView>
        where TView : UserControl
        where TSettings : SettingsBase
    {
        private TSettings settings;
        private ISettingService settingService;

        protected SettingsPageDialogViewModel()
        {
        }

        public ISettingService SettingService
        {
            get => settingService;
            set => settingService = value;
        }

        public TSettings Settings
        {
            get
            {
                if (settings != null) return settings;
                // SettingService must be assigned before the first read, or this throws. A null
                // result is not cached, so it is fetched again on the next read.
                settings = SettingService.GetSettings<TSettings>();
                return settings;
            }
        }
    }
}
