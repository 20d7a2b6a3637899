namespace CalvaLix.ViewModels.Settings
{
    using NeatView.ViewModels;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CalvaLix.Common.Helpers;
    using CalvaLix.Common.Localization;

    public class SettingsDialogViewModel : SettingsPageViewModel
    {
        public SettingsDialogViewModel()
        {
            // The order of this list sets the tab order of the pages.
            this.Items = new ObservableCollection<DialogViewModel>()
            {
                new CommonSettingsVm().BuildUp(),
                new PopupNotificationsSettingsVm().BuildUp(),
                new EmailNotificationsSettingsVm().BuildUp(),
                new WebhookNotificationsSettingsVm().BuildUp(),
                new TelegramNotificationsSettingsVm().BuildUp(),
                new LocalAppNotificationsSettingsVm().BuildUp(),
                new HttpServerSettingsVm().BuildUp(),
                new McpSettingsVm().BuildUp()
            };
#if DEBUG
            // Sample sites and demo history, for debug builds only.
            this.Items.Add(new DebugSettingsVm().BuildUp());
#endif
            RefreshMarginsMap(this.Items, 0);
        }

        public override string Title => Loc.Get("SettingsMenu");

        public void SelectSection(Type settingsPageType)
        {
            if (Dialog.TabControl == null) return;
            // Only the exact runtime type matches; subclasses do not. An unknown type leaves the
            // selection unchanged.
            DialogViewModel item = Dialog.TabControl.Items.OfType<DialogViewModel>().FirstOrDefault(i => i.GetType() == settingsPageType);
            if (item != null) Dialog.TabControl.SelectedIndex = Dialog.TabControl.Items.IndexOf(item);
        }
    }
}
