using Autofac;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.Views;
using RalroRel.HttpServer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using CalvaLix.Common.Helpers;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.AppInfo;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using CalvaLix.Services.HttpHandlers;
using CalvaLix.Services.Monitoring;
using CalvaLix.Services.Notifications;
using CalvaLix.Services.StatusServer;
using CalvaLix.Services.Stats.Implementation;
using CalvaLix.Services.Updates;
using CalvaLix.Misc;
using CalvaLix.ViewModels;

namespace CalvaLix
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public const string WndOpenMessage = "WND_CALVALIX_OPEN";

		public App()
		{
            // Single-instance enforcement: if a CalvaLix is already running, ask it
            // to come forward and exit this process. Skipped when CLI args are
            // passed (MCP bridge spawns a short-lived MCP-stdio instance per
            // call, which MUST NOT kill the user's long-running tray).
            if (EnforceSingleInstance())
            {
                // The running instance was asked to come forward, so this process ends before it
                // loads resources or builds the container.
                Environment.Exit(0);
                return;
            }

			// search all assemblies for additional resources and load them into NeatViews resource dictionary
			// this adds additional merged dictionaries of the referenced NeatView* assemblies to the file stateless
			// resource dictionary
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().OrderByDescending(static a => !a.IsDynamic))
			{
				// Dynamic assemblies have no file location, so their version info cannot be read.
				if (assembly.IsDynamic)
				{
					continue;
				}

				// If an assembly's file cannot be read, it is skipped so that startup goes on.
				try
				{
					var info = FileVersionInfo.GetVersionInfo(assembly.Location);
					// Only assemblies whose file CompanyName starts with "CalvaLix" add resources.
					// A null CompanyName counts as no match.
					if (info.CompanyName?.StartsWith("CalvaLix") == true)
					{
						ResourceLoader.LoadAssemblyResources(assembly);
					}
				}
				catch (Exception)
				{
					// ignore
				}
			}

			// The stdio mode relaunches the app with its --data folder, so both use the same data.
			AppInfoProvider.Set(new AppInfoService(CalvaLixStdioMode.DataDirOverride(Environment.GetCommandLineArgs()) ?? GetIsVelopackInstalled()));

			// The container must be built here, because the settings are resolved from it on the
			// next line.
			InitIoc();
			var s = ContainerService.GetContainer().Resolve<ISettingService>().GetSettings<SettingsCommon>();
			// An empty Skin falls back to "dark". Otherwise AutoChangeTheme follows the Windows
			// theme instead of the stored skin.
			if (!String.IsNullOrEmpty(s.Skin))
			{
				AppSkin.Current.ChangeSkin(s.AutoChangeTheme ? SystemSkin() : s.Skin);
			}
			else
			{
				AppSkin.Current.ChangeSkin("dark");
			}

			AppSkin.Current.SkinChanged += (_, _) =>
			{
			};

			var localizationService = new CalvaLix.Common.Localization.LocalizationService();
			localizationService.SetLanguage(s.Language);
			// Loc and NeatLoc share one service instance, so a language change reaches both.
			Loc.Set(localizationService);
			NeatLoc.Set(new NeatViewLocBridge(localizationService));

			// **MUST**: build up all notification channels – if this does not
			// happen, notification channels can not receive system notifications
			foreach (var notificationChannel in ContainerService.GetContainer().Resolve<IEnumerable<INotificationChannel>>()) {}

			// **MUST** build up update services
			ContainerService.GetContainer().Resolve<UpdateNotificationHandler>();

			// **MUST** build up stats recorder, it has to listen to events
			ContainerService.GetContainer().Resolve<StatsRecorder>();
			// These are resolved only so they are created now. The returned instances are
			// discarded.
			ContainerService.GetContainer().Resolve<HeartbeatRecorder>();
			ContainerService.GetContainer().Resolve<ISitesService>();

			// A status server failure is swallowed, so the app still starts without it.
			try { ContainerService.GetContainer().Resolve<IStatusServerService>().StartIfEnabled(); } catch { }

			ContainerService.GetContainer().Resolve<IUpdateService>().CheckForUpdates();

			// StartHttpApi logs its own failures, so a port problem does not stop the window from
			// opening.
			StartHttpApi();
			StartAccesibilityThreadIfNeeded();

			var mainWindow = new PlainWindow
			{
				UseLayoutRounding = true,
				SnapsToDevicePixels = true,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
			};
			// From here on, OverlayHelper resolves to this window's overlays, and that includes
			// during Init.
			Current.MainWindow = mainWindow;
			mainWindow.Init(new MainWindowViewModel().BuildUp());

			// Auto-launch passes "--background-autostart" via StartInfo.Arguments.
			var hasBackgroundFlag = Environment.GetCommandLineArgs()
				.Any(a => string.Equals(a, "--background-autostart", StringComparison.OrdinalIgnoreCase));
			if (hasBackgroundFlag)
			{
				// The state is set before Show, so the window first appears minimized rather than
				// at full size.
				mainWindow.WindowState = WindowState.Minimized;
			}
			mainWindow.Show();

			// After Show() the window is realized, so hiding is now safe.
			// We deliberately do NOT nullify Application.MainWindow – framework
			// invariants require it to reference a valid Window object during
			// shutdown bookkeeping (otherwise EndSession deadlocks waiting for
			// a main thread that no longer exists).
			if (hasBackgroundFlag)
			{
				mainWindow.Visibility = Visibility.Collapsed;
				mainWindow.ShowInTaskbar = false;
				mainWindow.Hide();
			}
		}

		/// <summary>
		/// Returns true only when another process received the open message and this one should
		/// exit. Any argument disables the check.
		/// </summary>
		private static bool EnforceSingleInstance()
		{
			// The first element is the executable path, so a count above 1 means at least one real
			// argument.
			var argsCount = Environment.GetCommandLineArgs().Length;
			// Any CLI args (MCP bridge spawning a stdio-mode instance) => don't touch the tray.
			if (argsCount > 1)
			{
				return false;
			}

			// Notify all windows which are open of other processes that they should
			// bring themselves to the foreground and then exit.
			return WindowProcUtil.SendWndMessageToAllProcesses(WndOpenMessage, string.Empty, null, false);
		}

		/// <summary>
		/// Every exported, concrete IServicesRegistration type is created and registers into one
		/// builder. Types that fail to load or construct are skipped without notice.
		/// </summary>
		private static void InitIoc()
		{
			var builder = new ContainerBuilder();

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}

				Type[] types;
				try
				{
					// This throws when an assembly's dependencies cannot be loaded. That assembly
					// then registers nothing.
					types = assembly.GetExportedTypes();
				}
				catch
				{
					continue;
				}

				foreach (Type type in types)
				{
					if (type.IsInterface || type.IsAbstract)
					{
						continue;
					}

					if (!typeof(IServicesRegistration).IsAssignableFrom(type))
					{
						continue;
					}

					try
					{
						// This needs a public parameterless constructor. A type without one throws
						// and is skipped.
						var instance = Activator.CreateInstance(type) as IServicesRegistration;
						instance?.Register(builder);
					}
					catch
					{
					}
				}
			}

			// GetContainer returns null for anything that asks before this point.
			ContainerService.Set(builder.Build());
		}

		private static string GetIsVelopackInstalled()
		{
			return null;
		}

		private static void StartHttpApi()
		{
			try
			{
				// The handler is added before Start, so the first request can already be routed to
				// it. Advertise runs only if Start did not throw.
				RalroRel.HttpServer.HttpServer.AddHandler(new McpHttpController());
				RalroRel.HttpServer.HttpServer.Start();
				McpBridge.Advertise();
			}
			catch (Exception ex)
			{
				CalvaLixMcpHost.Log("Failed to start HTTP API", ex);
			}
		}

		/// <summary>
		/// The base skin of Windows' app theme (Personalize\AppsUseLightTheme: 0 is dark, else light).
		/// </summary>
		internal static string SystemSkin()
		{
			using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
			{
				// A missing key, a missing value or a non-int value all give the light base. Only
				// 0 gives dark.
				return key?.GetValue("AppsUseLightTheme") is int light && light == 0 ? AppSkin.DarkBase : AppSkin.LightBase;
			}
		}

		private static void StartAccesibilityThreadIfNeeded() { }
	}
}
