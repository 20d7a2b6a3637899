/*
 * Launches a user-configured local program for each site status update that is notifiable while
 * this channel is enabled. Its command-line arguments come from a configured template whose
 * placeholders are filled with data from the update. The constructor subscribes Handle to the
 * trigger service, and both Handle and SendTest go through Run. The only difference between them
 * is that event sends drop failures and test sends throw them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Settings;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Notifications.Implementation;

public class LocalAppNotificationService : INotificationChannel
{
    private readonly ISettingService settingService;

    public LocalAppNotificationService(ITriggerService triggerService, ISettingService settingService)
    {
        this.settingService = settingService;
        triggerService.Subscribe<SiteStatusUpdated>(this, Handle);
    }

    private void Handle(SiteStatusUpdated notification)
    {
        if (!notification.IsNotifiable) return;
        var settings = settingService.GetSettings<SettingsLocalAppNotifications>();
        if (!settings.Enabled) return;
        Run(notification, settings, rethrowOnFailure: false);
    }

    /// <summary>
    /// Skips the IsNotifiable and Enabled checks so a disabled channel can still be tried, and uses
    /// a built sample when no sample is given.
    /// </summary>
    public void SendTest(SiteStatusUpdated? sample = null)
    {
        var data = sample ?? SiteStatusUpdated.BuildSample();
        var settings = settingService.GetSettings<SettingsLocalAppNotifications>();
        Run(data, settings, rethrowOnFailure: true);
    }

    private static void Run(SiteStatusUpdated notification, SettingsLocalAppNotifications settings, bool rethrowOnFailure)
    {
        // Both configuration checks sit outside the try. In test mode they throw their own
        // messages, and in event mode a blank path or a missing executable just ends the call.
        if (string.IsNullOrWhiteSpace(settings.Path))
        {
            if (rethrowOnFailure) throw new InvalidOperationException(AppStrings.CommonLocalAppNoPath);
            return;
        }

        if (!File.Exists(settings.Path))
        {
            if (rethrowOnFailure) throw new InvalidOperationException(AppStrings.CommonLocalAppMissing + settings.Path);
            return;
        }

        try
        {
            var arguments = Substitute(settings.Arguments ?? string.Empty, notification, escapeQuotes: true);
            // With UseShellExecute false the file is started directly as an executable, with no
            // window. The working directory is the program's own folder, and a path with no
            // directory part gives an empty string, which leaves the current directory in effect.
            var startInfo = new ProcessStartInfo
            {
                FileName = settings.Path,
                Arguments = arguments,
                WorkingDirectory = Path.GetDirectoryName(settings.Path) ?? string.Empty,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // The process handle is released at once, so the program is not waited on and its exit
            // code is never read.
            Process.Start(startInfo)?.Dispose();
        }
        catch (Exception)
        {
            if (rethrowOnFailure) throw;
        }
    }

    /// <summary>
    /// Text values pass through Value, which turns null into empty and escapes quotes on request,
    /// while numbers and the check time use invariant culture. For example, the template --name
    /// "{siteName}" --code {statusCode} with SiteName A"B and StatusCode 503 gives --name "A\"B"
    /// --code 503. A null StatusCode leaves nothing after --code.
    /// </summary>
    internal static string Substitute(string template, SiteStatusUpdated notification, bool escapeQuotes = false)
    {
        string Value(string text) => escapeQuotes ? EscapeQuotes(text ?? string.Empty) : text ?? string.Empty;

        return template
            .Replace("{siteId}", Value(notification.SiteId))
            .Replace("{siteName}", Value(notification.SiteName))
            .Replace("{url}", Value(notification.Url))
            .Replace("{method}", Value(notification.Method ?? AppStrings.ModelsHttpDefaultMethod))
            .Replace("{status}", notification.NewStatus.ToString())
            .Replace("{previousStatus}", notification.PreviousStatus.ToString())
            .Replace("{statusCode}", notification.StatusCode?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)
            .Replace("{responseTimeMs}", notification.ResponseTimeMs?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)
            .Replace("{error}", Value(notification.Error))
            .Replace("{checkedAt}", notification.CheckedAt.ToString(AppStrings.ModelsUtcIso, CultureInfo.InvariantCulture));
    }

    private static string EscapeQuotes(string text)
    {
        // Backslashes before a quote or at the end are doubled and the quote gets its own
        // backslash, e.g. a\" becomes a\\\" and a\ becomes a\\, so the backslashes stay literal, the
        // quote stays literal and a closing quote after the value still closes the argument.
        return Regex.Replace(text, @"(\\*)(""|\z)", match => match.Groups[1].Value + match.Groups[1].Value + (match.Groups[2].Length > 0 ? "\\\"" : string.Empty));
    }
}
