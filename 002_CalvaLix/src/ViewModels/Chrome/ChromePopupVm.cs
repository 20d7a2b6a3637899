/*
 * Backs the dropdown menu opened from the window chrome: toggling IsOpen lazily builds a
 * ChromePopup bound to this object, shows or hides it on the shared popup overlay, and on each
 * opening picks a random promoted-app tile. The menu commands close the menu and then push a
 * ShowSettingsPageNotification through TriggerService, show the about dialog, or launch the tile's
 * URL. TriggerService and AppInfoService are assigned through properties after construction; while
 * either is null, the commands that use it push nothing and Version reads just "v".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Views;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Requests.Notifications.Shell;
using CalvaLix.ViewModels.Settings;
using CalvaLix.ViewModels.Shell;
using CalvaLix.Views.Chrome;

namespace CalvaLix.ViewModels.Chrome;

public class ChromePopupVm : ViewModelBase
{
    private bool _isOpen;
    private ChromePopup? _chromePopup;

    private PromotedApp? _currentApp;
    /// <summary>
    /// Shared by every instance and built once per UI language, because the titles are localized at
    /// build time; _promotedAppsLanguage records which language the cached list belongs to.
    /// </summary>
    private static List<PromotedApp>? _promotedApps;
    private static string? _promotedAppsLanguage;
    private static readonly Random Rng = new();
    private readonly PopupOverlay _popupOverlay;
    private readonly SubDialogOverlay _subDialog;
    private ITriggerService? _triggerService;
    private IAppInfoService? _appInfoService;

    public ChromePopupVm(PopupOverlay popupOverlay, SubDialogOverlay subDialogOverlay)
    {
        _popupOverlay = popupOverlay;
        _subDialog = subDialogOverlay;
    }

    public ITriggerService? TriggerService
    {
        get => _triggerService;
        set => _triggerService = value;
    }

    public IAppInfoService? AppInfoService
    {
        get => _appInfoService;
        set => _appInfoService = value;
    }

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            // Ignoring a repeated value keeps CyclePopup from running again, so closing an already
            // closed menu leaves the overlay's closing border alone.
            if (value == _isOpen)
                return;

            _isOpen = value;
            RaisePropertyChanged(nameof(IsOpen));

            CyclePopup();
        }
    }

    public string Version => "v" + (AppInfoService?.Version ?? "");

    /// <summary>
    /// Each read returns a new command object.
    /// </summary>
    public ICommand OpenSettingsCommand => new DelegateCommand(OpenSettings);

    public ICommand OpenAboutCommand => new DelegateCommand(OpenAbout);

    public ICommand ConnectAssistantCommand => new DelegateCommand(ConnectAssistant);

    private void OpenSettings()
    {
        IsOpen = false;

        TriggerService?.Push(new ShowSettingsPageNotification { Page = typeof(SettingsDialogViewModel) });
    }

    private void ConnectAssistant()
    {
        IsOpen = false;

        TriggerService?.Push(new ShowSettingsPageNotification { Page = typeof(McpSettingsVm) });
    }

    private async void OpenAbout()
    {
        // The menu is closed before the dialog is awaited, so it is not left showing behind the
        // about dialog.
        IsOpen = false;

        AboutDialogViewModel aboutVm = new AboutDialogViewModel().BuildUp();

        // Prefers a sub-dialog created from the global dialogs overlay, which the using disposes
        // once the dialog completes; without that overlay it falls back to the one passed to the
        // constructor.
        var dialogsOverlay = OverlayHelper.GetDialogsOverlay();
        if (dialogsOverlay != null)
        {
            using SubDialogOverlay dialog = dialogsOverlay.Create();
            await dialog.ShowDialog(aboutVm.AsTitleDialog(true), false);
        }
        else
            await _subDialog.ShowDialog(aboutVm.AsTitleDialog(true), false);
    }

    /// <summary>
    /// Picks a random tile from the cached list, rebuilding the list first when it is missing or
    /// was built for another language. Example: with two entries Rng.Next(2) yields 0 or 1. An
    /// empty list leaves CurrentApp unchanged.
    /// </summary>
    private void CycleApp()
    {
        string language = Loc.Current.CurrentLanguage;
        if (_promotedApps == null || _promotedAppsLanguage != language)
        {
            _promotedApps = BuildPromotedApps();
            _promotedAppsLanguage = language;
        }

        if (_promotedApps.Count == 0)
            return;

        CurrentApp = _promotedApps[Rng.Next(_promotedApps.Count)];
    }

    private static List<PromotedApp> BuildPromotedApps() => new()
    {
        new PromotedApp(
            title: Loc.Get("BradeToTitle", Loc.Get("BradeToSubtitle")),
            subtitle: Loc.Get("BradeToCaption"),
            url: "https://promo.example/?utm_source=calvalix&utm_medium=chrome-popup&utm_campaign=u2ny4&utm_content=main",
            logoPath: "Assets/Promo/bradeto-mark.ico",
            accent: Color("#1C2A1D")),

        new PromotedApp(
            title: Loc.Get("BradeToTitle", Loc.Get("BradeToAssistSubtitle")),
            subtitle: Loc.Get("BradeToAssistCaption"),
            url: "https://promo.example/?utm_source=calvalix&utm_medium=chrome-popup&utm_campaign=u2ny4&utm_content=assist",
            logoPath: "Assets/Promo/bradetoassist-mark.ico",
            accent: Color("#002226")),
    };

    /// <summary>
    /// ConvertFromString returns object, hence the cast; the input is a "#RRGGBB" style string.
    /// </summary>
    private static Color Color(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    /// <summary>
    /// The popup is created and ClosedAll subscribed only on the first call, so the handler is
    /// attached once per instance.
    /// </summary>
    private void CyclePopup()
    {
        if (_chromePopup == null)
        {
            _chromePopup = new ChromePopup
            {
                Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 15, 160, 0),
                DataContext = this,
            };
            _popupOverlay.Add(_chromePopup);
            _popupOverlay.ClosedAll += OpenClosedAll;
        }

        if (IsOpen)
        {
            // Opening passes this popup to HideAll, then makes it visible and shows the overlay's
            // closing border.
            _popupOverlay.HideAll(_chromePopup);
            _chromePopup.Visibility = Visibility.Visible;
            _popupOverlay.ShowClosingBorder();
        }
        else
        {
            // Closing sets Hidden rather than the initial Collapsed, so after first use the popup
            // keeps its layout space while invisible.
            _chromePopup.Visibility = Visibility.Hidden;
            _popupOverlay.HideClosingBorder();
        }

        // A new tile is drawn only on opening, so the tile stays put while the menu is open.
        if (IsOpen)
            CycleApp();

        // Version is computed from AppInfoService, whose setter raises no notification, so it is
        // re-raised on every toggle to refresh its binding.
        RaisePropertyChanged(() => Version);
    }

    private void OpenClosedAll(object? sender, UIElement e)
    {
        // ClosedAll raised for this popup itself is ignored; for any other element the menu closes
        // through IsOpen.
        if (e == _chromePopup)
            return;

        IsOpen = false;
    }

    public PromotedApp? CurrentApp
    {
        get => _currentApp;
        private set
        {
            // PromotedApp's shown code does not override Equals, so this compares references and
            // drawing the same cached tile twice raises nothing.
            if (Equals(value, _currentApp))
                return;
            _currentApp = value;
            RaisePropertyChanged(nameof(CurrentApp));
        }
    }

    public ICommand OpenPromotedAppCommand => new DelegateCommand(OpenPromotedApp);

    private void OpenPromotedApp()
    {
        // Without a tile the command does nothing, not even closing the menu.
        if (CurrentApp == null)
            return;

        IsOpen = false;
        try
        {
            // UseShellExecute lets the shell open the URL with its default handler; any exception
            // from the launch is discarded.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CurrentApp.Url) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
