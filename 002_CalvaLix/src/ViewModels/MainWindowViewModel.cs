/*
 * Drives the main window. It stores the window's size, position and maximized state in the shared
 * SettingsCommon object and builds the localized main menu lazily. It opens the dashboard,
 * settings and About dialogs in the window's overlays and owns a system-tray icon. On load it
 * wires up the overlays, chrome buttons, promo card, trigger subscriptions, the F1 binding, the
 * tray icon and a registered window message, then shows the dashboard. On close it reverses those
 * hooks. A close is cancelled and the window hidden whenever MinimizeToTray is on, unless Quit or
 * the tray's Exit set m_exitRequested first.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autofac;
using GalaSoft.MvvmLight;
using H.NotifyIcon;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Misc;
using CalvaLix.Models.Settings;
using CalvaLix.Requests.Notifications.Shell;
using CalvaLix.ViewModels.Chrome;
using CalvaLix.ViewModels.Dashboard;
using CalvaLix.ViewModels.Settings;
using CalvaLix.ViewModels.Shell;
using CalvaLix.Views.Chrome;
using MenuItem = NeatView.Misc.MenuItem;

namespace CalvaLix.ViewModels
{
    // Main window view-model — minimises to the tray instead of exiting
    // when Settings.MinimizeToTray is on, by overriding the
    // ShouldCancelClosingAsync hook.
    public class MainWindowViewModel : PlainWindowViewModel
    {
        /// <summary>
        /// The same name is registered with the window procedure on load and compared against in
        /// OnCustomMessage.
        /// </summary>
        private const string ShowMainWindowMessage = App.WndOpenMessage;

        private readonly SettingsCommon m_settings;
        private ObservableCollection<MenuItem> m_mainMenuItems;
        private ChromePopupVm m_chromePopupVm;
        private NotificationsViewModel m_notificationsViewModel;
        private ChromeContentVm m_chromeContentVm;
        private SettingsDialogViewModel m_settingsDialogViewModel;
        private PromoCardVm m_promoCardVm;
        private TaskbarIcon m_taskbarIcon;
        /// <summary>
        /// Set only by ExitExec, so that ShouldCancelClosingAsync lets a deliberate exit through
        /// even when minimize-to-tray is on.
        /// </summary>
        private bool m_exitRequested;

        public MainWindowViewModel()
        {
            // Resolved from the container in the constructor, so the container must be built
            // before this instance is created. The geometry setters write straight into this
            // settings object.
            m_settings = ContainerService.GetContainer().Resolve<ISettingService>().GetSettings<SettingsCommon>();
            // Each new instance replaces Current. OnMainWindowClosed clears it only if it still
            // points at this instance.
            Current = this;
        }

        public ITriggerService TriggerService { get; set; }
        public ISettingService SettingsService { get; set; }
        public IAppInfoService AppInfoService { get; set; }
        internal static MainWindowViewModel Current { get; private set; }

        public override string AppName => "CalvaLix";
        public NotificationsViewModel Notifications => m_notificationsViewModel;

        /// <summary>
        /// The geometry getters fall back to 1024×720 at 0,0, not maximized, when nothing is saved.
        /// The setters store each change back into settings.
        /// </summary>
        public override double Width
        {
            get => m_settings.MainWindowWidth ?? 1024;
            set => m_settings.MainWindowWidth = value;
        }
        public override double Height
        {
            get => m_settings.MainWindowHeight ?? 720;
            set => m_settings.MainWindowHeight = value;
        }
        public override double Left
        {
            get => m_settings.MainWindowLeft ?? 0;
            set => m_settings.MainWindowLeft = value;
        }
        public override double Top
        {
            get => m_settings.MainWindowTop ?? 0;
            set => m_settings.MainWindowTop = value;
        }
        public override bool IsMaximized
        {
            get => m_settings.MainWindowIsMaximized ?? false;
            set => m_settings.MainWindowIsMaximized = value;
        }

        public override IEnumerable MainMenuItems
        {
            // Built on first read and then kept. OnLanguageChanged clears it so the next read
            // rebuilds it with strings in the new language.
            get { return m_mainMenuItems ?? (m_mainMenuItems = BuildMainMenu()); }
            // Assignments are ignored, because only BuildMainMenu supplies the items.
            set { }
        }

        private ObservableCollection<MenuItem> BuildMainMenu()
        {
            var menu = new ObservableCollection<MenuItem>
            {
                MenuItemFactory.Create(
                    Loc.GetUpper("Shell_Nav_Dashboard"),
                    new DelegateCommand(ShowDashboardExec),
                    FlatIcon.Get("Assets/Icons/PageIcons/dashboard.svg")),
                MenuItemFactory.Create(
                    Loc.GetUpper("Shell_Nav_Integrations"),
                    new DelegateCommand(ShowMcpExec),
                    FlatIcon.Get("Assets/Icons/PageIcons/dragndrop.svg")),
                MenuItemFactory.Create(
                    Loc.GetUpper("Shell_Nav_RelaunchWizard"),
                    new DelegateCommand(ShowSettingsExec),
                    FlatIcon.Get("Assets/Icons/PageIcons/iconfinder.svg"))
            };

            // Help — a group of external links.
            var help = MenuItemFactory.Create(
                Loc.GetUpper("Shell_Help"),
                null,
                FlatIcon.Get("Assets/Icons/PageIcons/blog.svg"));
            // Each help entry passes its URL as the command parameter, which OpenUrl receives.
            help.Items.Add(MenuItemFactory.Create(Loc.Get("Shell_Help_OnlineHelp"),
                new DelegateCommand<string>(OpenUrl), BuildImage("Assets/Icons/PageIcons/blog"), "https://calvalix.example/help/"));
            help.Items.Add(MenuItemFactory.Create(Loc.Get("Shell_Help_Documentation"),
                new DelegateCommand<string>(OpenUrl), BuildImage("Assets/Icons/PageIcons/book"), "https://calvalix.example/docs/MCP.md"));
            help.Items.Add(MenuItemFactory.Create(Loc.Get("Shell_Help_ReportIssue"),
                new DelegateCommand<string>(OpenUrl), BuildImage("Assets/Icons/PageIcons/google-plus"), "https://calvalix.example/issues"));
            help.Items.Add(MenuItemFactory.Create(Loc.Get("Shell_Help_Link4"),
                new DelegateCommand<string>(OpenUrl), BuildImage("Assets/Icons/PageIcons/link"), "https://calvalix.example/help/link4"));
            help.Items.Add(MenuItemFactory.Create(Loc.Get("Shell_Help_Link5"),
                new DelegateCommand<string>(OpenUrl), BuildImage("Assets/Icons/PageIcons/link"), "https://calvalix.example/help/link5"));
            help.IsHighlightedItem = true;
            menu.Add(help);
            // The F1 label matches the key binding added in OnMainWindowLoaded.
            menu.Add(MenuItemFactory.Create(Loc.GetUpper("Shell_About") + "  |  F1",
                new DelegateCommand(AboutExec),
                FlatIcon.Get("Assets/Icons/PageIcons/about.svg")));
            menu.Add(MenuItemFactory.Create(Loc.GetUpper("Shell_Quit"),
                new DelegateCommand(ExitExec)));
            return menu;
        }

        private static Image BuildImage(string relativePath)
        {
            try
            {
                // The path is passed without an extension; ".png" is appended to form a pack URI
                // into this assembly's resources.
                var uri = new Uri("pack://application:,,,/CalvaLix;component/" + relativePath + ".png", UriKind.Absolute);
                return new Image { Source = new BitmapImage(uri) };
            }
            catch
            {
                // Any failure gives a null image, so the entry appears without an icon instead of
                // breaking menu construction.
                return null;
            }
        }

        private static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            // UseShellExecute lets the shell open the URL with its default handler. Launch errors
            // are swallowed.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { /* nothing actionable */ }
        }

        private void ShowDashboardExec()
        {
            // Shows a fresh dashboard each time. Dropping the settings reference lets the next
            // ShowSettingsExec create a new dialog, and the chrome's settings flag is cleared to
            // match.
            Window.SubDialogOverlay.ShowStaticDialog(new DashboardViewModel().BuildUp(), true);
            m_settingsDialogViewModel = null;
            if (m_chromeContentVm != null) { m_chromeContentVm.IsSettingsOpen = false; }
        }

        // Surface the integrations hub on the MCP / agents tab.
        private void ShowMcpExec()
        {
            // Does not open anything directly. The notification reaches OnSettingsPageRequested,
            // which is subscribed on load. With no TriggerService nothing happens.
            TriggerService?.Push(new ShowSettingsPageNotification { Page = typeof(McpSettingsVm) });
        }

        private void ShowSettingsExec()
        {
            // Blocks a second settings dialog: if one is still open, that one is kept and nothing
            // new is shown.
            if (m_settingsDialogViewModel != null && !m_settingsDialogViewModel.IsClosed)
            {
                return;
            }

            m_settingsDialogViewModel = new SettingsDialogViewModel().BuildUp();
            if (m_chromeContentVm != null) { m_chromeContentVm.IsSettingsOpen = true; }
            Window.SubDialogOverlay.ShowDialog(m_settingsDialogViewModel, true);
        }

        private async void EnsureSettingsShown(Type page)
        {
            // After this call m_settingsDialogViewModel refers to either the open dialog or a new
            // one, so the await below has a dialog to wait on.
            ShowSettingsExec();

            if (page != null)
            {
                // The section is selected only after the dialog has loaded.
                await m_settingsDialogViewModel.WaitUntilLoaded();
                m_settingsDialogViewModel.SelectSection(page);
            }
        }

        private async void AboutExec()
        {
            var dialog = new AboutDialogViewModel().BuildUp();
            // Each About dialog gets its own overlay, which is disposed in the finally block once
            // the dialog closes, even if showing it throws.
            var overlay = Window.DialogsOverlay.Create();
            try
            {
                await overlay.ShowDialog(dialog.AsTitleDialog(true), false);
            }
            finally
            {
                overlay.Dispose();
            }
        }

        private void ExitExec()
        {
            // The flag must be set before Close, or ShouldCancelClosingAsync would hide the window
            // to the tray instead of exiting.
            m_exitRequested = true;
            Close();
        }

        // --- Tray icon ------------------------------------------------

        private void EnsureTrayIcon()
        {
            // Only one tray icon exists per instance; later calls return early.
            if (m_taskbarIcon != null)
            {
                return;
            }

            m_taskbarIcon = new TaskbarIcon
            {
                ToolTipText = AppName,
                IconSource = LoadTrayIcon(),
                DoubleClickCommand = new DelegateCommand(TrayDoubleClick),
                ContextMenu = BuildTrayContextMenu()
            };
            // H.NotifyIcon shows an icon made outside the visual tree only once it is created.
            // Efficiency mode would lower the whole process's priority, the site checks included.
            m_taskbarIcon.ForceCreate(enablesEfficiencyMode: false);
        }

        private static BitmapImage LoadTrayIcon()
        {
            try
            {
                return new BitmapImage(new Uri("pack://application:,,,/CalvaLix;component/Assets/Icons/logo.ico", UriKind.Absolute));
            }
            catch
            {
                // A null icon is returned when the resource cannot be loaded.
                return null;
            }
        }

        private ContextMenu BuildTrayContextMenu()
        {
            return new ContextMenu
            {
                Items =
                {
                    MenuItemFactory.Create(Loc.Get("Shell_Tray_ShowWindow"),
                        new DelegateCommand(ShowFromTray)),
                    MenuItemFactory.CreateSeparator(),
                    MenuItemFactory.Create(Loc.Get("Shell_Tray_Exit"),
                        new DelegateCommand(ExitExec))
                }
            };
        }

        private void TrayDoubleClick()
        {
            // Double-clicking toggles the window: hide it when visible, otherwise restore it.
            if (Window != null && Window.Visibility == Visibility.Visible)
            {
                HideToTray();
                return;
            }

            ShowFromTray();
        }

        private void HideToTray()
        {
            if (Window == null)
            {
                return;
            }

            // Hide both the taskbar entry and the window itself.
            Window.ShowInTaskbar = false;
            // The window is collapsed rather than minimized and has no taskbar entry. It comes
            // back only through the tray icon or the registered window message.
            Window.Visibility = Visibility.Collapsed;
        }

        internal bool IsSettingsOpen => m_settingsDialogViewModel != null && !m_settingsDialogViewModel.IsClosed;

        internal void ShowDashboard() => ShowDashboardExec();
        internal void ShowFromTray()
        {
            if (Window == null)
            {
                return;
            }
            Window.ShowInTaskbar = true;
            Window.Visibility = Visibility.Visible;
            // A window that was minimized before hiding is restored to normal so that Activate
            // actually brings it forward.
            if (Window.WindowState == WindowState.Minimized)
            {
                Window.WindowState = WindowState.Normal;
            }
            Window.Activate();
        }

        /// <summary>
        /// Returning true cancels the close. For example, with MinimizeToTray on, clicking the
        /// close button hides the window and cancels. After Quit, m_exitRequested is true, false is
        /// returned, and the close goes ahead.
        /// </summary>
        protected override Task<bool> ShouldCancelClosingAsync()
        {
            if (!m_exitRequested && m_settings.MinimizeToTray)
            {
                HideToTray();
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        protected override void OnMainWindowClosed()
        {
            // Cleared only when this instance is still current, so a newer instance keeps its
            // reference.
            if (Current == this)
            {
                Current = null;
            }

            // Best-effort cleanup of the discovery file; failure here is
            // non-fatal.
            try { Misc.McpBridge.DeleteDiscoveryFile(); }
            catch (Exception) { }

            // Removes the handler that OnMainWindowLoaded attached.
            if (Window?.MsgWnd != null)
            {
                Window.MsgWnd.CustomMessage -= OnCustomMessage;
            }
            // Hide the tray icon before disposing it so Windows doesn't
            // leave a stale entry behind after the process exits.
            if (m_taskbarIcon != null)
            {
                m_taskbarIcon.Visibility = Visibility.Collapsed;
                m_taskbarIcon.Dispose();
                m_taskbarIcon = null;
            }
            // The base close handling runs after this class's own cleanup.
            base.OnMainWindowClosed();
        }

        protected override void OnLanguageChanged()
        {
            // Clearing the cached menu and raising the change makes the binding read the property
            // again, which rebuilds the menu with the new strings.
            m_mainMenuItems = null;
            RaisePropertyChanged(() => MainMenuItems);
        }

        protected override void OnMainWindowLoaded(RoutedEventArgs obj)
        {
            // Disable fade animations on dialog swap — instant transitions
            // feel snappier.
            if (Window.SubDialogOverlay != null)
            {
                Window.SubDialogOverlay.IsAnimationEnabled = false;
                Window.SubDialogOverlay.BackgroundResourceKey = "App.StrongBackgroundBrush";
            }

            // The popup and notifications view-models are created first because ChromeContentVm
            // takes both of them.
            m_chromePopupVm = new ChromePopupVm(Window.PopupOverlay, Window.SubDialogOverlay).BuildUp();
            m_notificationsViewModel = new NotificationsViewModel(Window.PopupOverlay).BuildUp();

            // Extra chrome buttons placed in the window's additional
            // buttons container.
            m_chromeContentVm = new ChromeContentVm(m_chromePopupVm, m_notificationsViewModel).BuildUp();
            Window.AdditionalButtonsContainer.Children.Add(new ChromeContent(m_chromeContentVm));

            // The promo card is bound to an empty model.
            m_promoCardVm = new PromoCardVm();
            // The card is attached only when the window is a CustomChromeWindow; otherwise it is
            // created but not shown.
            var promoCard = new PromoCard { DataContext = m_promoCardVm };
            if (Window is CustomChromeWindow customWindow)
            {
                customWindow.PromoContent = promoCard;
            }

            // The footer template is optional. The logo height is set whenever a main menu exists,
            // with or without a template.
            var footerTemplate = Application.Current.TryFindResource("MainMenuFooterTemplate") as DataTemplate;
            if (Window.MainMenu != null)
            {
                if (footerTemplate != null)
                {
                    Window.MainMenu.FooterDataTemplate = footerTemplate;
                }
                Window.MainMenu.LogoHeight = 120;
            }

            // Registered with this instance as subscriber. The handlers forward to
            // EnsureSettingsShown and ShowDashboardExec.
            TriggerService?.Subscribe<ShowSettingsPageNotification>(this, OnSettingsPageRequested);
            TriggerService?.Subscribe<ShowDashboardNotification>(this, OnShowDashboardRequested);

            // The menu offers "About | F1".
            Window.InputBindings.Add(new KeyBinding(new DelegateCommand(AboutExec), Key.F1, ModifierKeys.None));

            // System-tray icon.
            EnsureTrayIcon();

            // Register a named window message so another process can poke
            // this one and bring the window forward.
            WindowProcUtil.RegisterCustomMessages(ShowMainWindowMessage);
            // The handler is attached only when the window has a message window;
            // OnMainWindowClosed detaches it under the same check.
            if (Window?.MsgWnd != null)
            {
                Window.MsgWnd.CustomMessage += OnCustomMessage;
            }

            // Always boot into the dashboard.
            Window.SubDialogOverlay.ShowStaticDialog(new DashboardViewModel().BuildUp(), true);
        }

        // Bring the main window forward when another process sends the
        // registered message.
        private void OnCustomMessage(object sender, CustomMessageArgs e)
        {
            // Other registered messages are ignored.
            if (e.MessageId != ShowMainWindowMessage)
            {
                return;
            }
            // Invoke runs ShowFromTray on the window's dispatcher thread, where the window's
            // properties must be changed.
            Window?.Dispatcher?.Invoke(ShowFromTray);
        }

        private void OnSettingsPageRequested(ShowSettingsPageNotification args)
        {
            // A null page just opens settings without selecting a section.
            EnsureSettingsShown(args.Page);
        }

        private void OnShowDashboardRequested(ShowDashboardNotification args)
        {
            ShowDashboardExec();
        }
    }
}
