/*
 * Turns site status-change events into HTML email alerts. The constructor subscribes to
 * SiteStatusUpdated, and each event runs on a thread-pool task. That task drops events not marked
 * notifiable, reads the email settings, and skips sending when the channel is disabled or the
 * host, username or recipient is blank. Otherwise it builds a localized subject and the HTML body,
 * sends over SMTP, and swallows any failure. BuildHtmlBody produces a table-based HTML document
 * with a status banner, detail rows and a footer, HTML-encoding every text value. SendTest sends a
 * fixed message with the settings it is given and lets errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using CalvaLix.Common.Localization;
using CalvaLix.Common.Services;
using CalvaLix.Common.Services.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Models.Settings;
using CalvaLix.Requests.Notifications.Sites;

namespace CalvaLix.Services.Notifications.Implementation;

public class EmailNotificationService : INotificationChannel
{
    /// <summary>
    /// Settings are fetched on every event rather than copied here, so edits made later are used by
    /// the next status change without recreating the service.
    /// </summary>
    private readonly ISettingService _settingService;

    public EmailNotificationService(ITriggerService triggerService, ISettingService settingService)
    {
        _settingService = settingService;

        triggerService.Subscribe<SiteStatusUpdated>(this, x => NotifyChange(x));
    }

    private Task NotifyChange(SiteStatusUpdated eventTrigger)
    {
        // Task.Run keeps the blocking SmtpClient.Send off the thread that raised the event. The
        // returned task ends after the send, after a swallowed failure, or after any early return.
        return Task.Run(() =>
        {
            if (!eventTrigger.IsNotifiable)
                return;

            var settings = _settingService.GetSettings<SettingsEmailNotifications>();

            if (!settings.Enabled)
                return;

            // Only the host, username and recipient are required. A blank password becomes an
            // empty string, and a blank sender address falls back to the username below.
            if (string.IsNullOrWhiteSpace(settings.Host) || string.IsNullOrWhiteSpace(settings.Username) || string.IsNullOrWhiteSpace(settings.Recipient))
                return;

            // Any status other than Online, including Unknown, selects the offline subject. The
            // site label falls back from the name to the URL to a dash.
            var subject = Loc.Get(eventTrigger.NewStatus == SiteStatus.Online
                ? "Notification_EmailSubjectOnline"
                : "Notification_EmailSubjectOffline",
                (eventTrigger.SiteName ?? eventTrigger.Url ?? "—"));

            try
            {
                // Both the client and the message are disposed when the lambda returns, whether
                // the send succeeded or threw.
                using var client = new SmtpClient(settings.Host, settings.Port);
                client.Credentials = new NetworkCredential(settings.Username, settings.Password ?? string.Empty);
                client.EnableSsl = settings.EnableSsl;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;

                using var mail = new MailMessage();
                mail.From = new MailAddress(string.IsNullOrWhiteSpace(settings.SenderEmail) ? settings.Username : settings.SenderEmail, "CalvaLix");
                // MailAddressCollection.Add parses the recipient string and accepts a
                // comma-separated list. A malformed address throws FormatException, which the
                // catch below absorbs.
                mail.To.Add(settings.Recipient);
                mail.Subject = subject;
                mail.Body = BuildHtmlBody(eventTrigger, subject);
                mail.IsBodyHtml = true;

                // Send is synchronous. Network, authentication and address errors all land in the
                // empty catch, so a failed email never reaches the monitoring code that pushed the
                // event.
                client.Send(mail);
            }
            catch (Exception)
            {
                // Email notification should not break monitoring.
            }
        });
    }

    /// <summary>
    /// Any value other than Online or Offline gets the Unknown label. This covers the Unknown
    /// previous status a site has before its first completed check.
    /// </summary>
    private static string StatusLabel(SiteStatus status)
    {
        switch (status)
        {
            case SiteStatus.Online:
                return Loc.Get("Label_Online");
            case SiteStatus.Offline:
                return Loc.Get("Label_Offline");
            default:
                return Loc.Get("Label_Unknown");
        }
    }

    /// <summary>
    /// Depends only on the event and the subject, with no settings or network, so it can be called
    /// on its own to produce the body.
    /// </summary>
    internal static string BuildHtmlBody(SiteStatusUpdated eventTrigger, string subject)
    {
        var isOnline = eventTrigger.NewStatus == SiteStatus.Online;

        // Green is used only for Online; Offline and Unknown both get red. The background is the
        // same colour at 14% opacity.
        var accentColor = isOnline ? "#22C55E" : "#EF4444";
        var accentBg = isOnline ? "rgba(34,197,94,0.14)" : "rgba(239,68,68,0.14)";

        // A null URL becomes empty, which drops both the link and the banner line that would hold
        // it.
        var url = eventTrigger.Url ?? string.Empty;

        var currentLabel = StatusLabel(eventTrigger.NewStatus);
        var previousLabel = StatusLabel(eventTrigger.PreviousStatus);

        // ---- HTML body (table-based for mail-client friendliness) ----
        // Each row is (label, value, valueIsHtml); flagged values are shown in a monospace code box.
        var rows = new List<(string Label, string Value, bool ValueIsHtml)>
        {
            (Loc.Get("Notification_RowPreviousStatus"), previousLabel + " → " + currentLabel, false),
            (Loc.Get("Notification_RowHttpMethod"), eventTrigger.Method ?? "GET", true),
        };

        // Status code, response time and error rows appear only when present. Row order stays
        // fixed: transition, method, status, time, error, checked-at.
        if (eventTrigger.StatusCode.HasValue)
            rows.Add((Loc.Get("Notification_RowHttpStatus"), eventTrigger.StatusCode.Value.ToString(CultureInfo.InvariantCulture), false));

        if (eventTrigger.ResponseTimeMs.HasValue)
            rows.Add((Loc.Get("Notification_RowResponseTime"), eventTrigger.ResponseTimeMs.Value + " ms", false));

        if (!string.IsNullOrEmpty(eventTrigger.Error))
            rows.Add((Loc.Get("Notification_RowError"), eventTrigger.Error, true));

        // Invariant culture keeps digits and separators independent of the thread culture. A
        // DateTime of Unspecified kind is treated as local time by ToUniversalTime.
        rows.Add((Loc.Get("Notification_RowCheckedAt"), eventTrigger.CheckedAt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture), false));

        var rowsHtml = new StringBuilder();

        // Despite its name, the flag only selects the monospace code-box wrapper; both branches
        // HTML-encode the value.
        foreach (var (label, value, valueIsHtml) in rows)
        {
            // Localized labels are encoded too, so a translation containing '<' or '&' cannot
            // break the markup.
            var encodedLabel = WebUtility.HtmlEncode(label);
            var valueHtml = valueIsHtml
                ? "<code style=\"font-family:'JetBrains Mono',Consolas,monospace;font-size:12px;color:#DCE2F0;background-color:#1A2037;padding:2px 6px;border-radius:4px;\">" + WebUtility.HtmlEncode(value) + "</code>"
                : WebUtility.HtmlEncode(value);

            rowsHtml.Append("<tr style=\"border-bottom:1px solid #1F2747;\">")
                    .Append("<td style=\"padding:9px 14px 9px 0;font-size:12px;color:#8B93AD;white-space:nowrap;text-align:left;\">").Append(encodedLabel).Append("</td>")
                    .Append("<td style=\"padding:9px 0;font-size:13px;color:#DCE2F0;text-align:left;\">").Append(valueHtml).Append("</td>")
                    .Append("</tr>");
        }

        // The URL is encoded in both the href and the link text. HtmlEncode escapes double quotes,
        // so the URL cannot end the attribute early.
        var urlLineHtml = string.IsNullOrEmpty(url)
            ? string.Empty
            : "<a href=\"" + WebUtility.HtmlEncode(url) + "\" style=\"color:#22D3AE;text-decoration:none;font-size:13px;\">" + WebUtility.HtmlEncode(url) + "</a>";

        // accentColor and accentBg are inserted unencoded because they are always one of the
        // literals chosen above. The subject, status label and footer go through HtmlEncode, and
        // rowsHtml is already encoded row by row.
        return
            "<!DOCTYPE html><html lang=\"en\"><head>" +
            "<meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"></head>" +
            "<body style=\"margin:0;padding:0;background-color:#0B0D17;font-family:'Inter','Segoe UI',Arial,sans-serif;color:#DCE2F0;\">" +
            "<table role=\"presentation\" width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" " +
            "style=\"background-color:#0B0D17;padding:28px 12px;\"><tr><td align=\"center\">" +
            "<table role=\"presentation\" width=\"600\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" " +
            "style=\"width:100%;max-width:600px;background-color:#151A33;border:1px solid #1F2747;border-radius:10px;overflow:hidden;\">" +

            // Brand header
            "<tr><td style=\"padding:18px 26px;background-color:#161B38;border-bottom:1px solid #1F2747;\">" +
            "<div style=\"font-size:17px;font-weight:700;letter-spacing:0.3px;color:#FFFFFF;\">CalvaLix</div>" +
            "</td></tr>" +

            // Status banner (left accent border + status pill)
            "<tr><td style=\"padding:22px 26px 8px;\">" +
            "<div style=\"border-left:3px solid " + accentColor + ";background-color:" + accentBg + ";" +
            "padding:14px 16px;border-radius:0 6px 6px 0;\">" +
            "<span style=\"display:inline-block;padding:4px 11px;border-radius:20px;font-size:11px;font-weight:600;" +
            "text-transform:uppercase;letter-spacing:0.5px;border:1px solid currentColor;color:" + accentColor + ";\">" +
            WebUtility.HtmlEncode(currentLabel) +
            "</span>" +
            "<div style=\"margin-top:10px;font-size:14px;font-weight:600;color:#FFFFFF;\">" + WebUtility.HtmlEncode(subject) + "</div>" +
            (string.IsNullOrEmpty(url) ? string.Empty : "<div style=\"margin-top:6px;word-break:break-all;\">" + urlLineHtml + "</div>") +
            "</div></td></tr>" +

            // Detail cards
            "<tr><td style=\"padding:8px 26px 4px;\">" +
            "<table role=\"presentation\" width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" " +
            "style=\"border-top:1px solid #1F2747;\">" + rowsHtml + "</table>" +
            "</td></tr>" +

            // Footer
            "<tr><td style=\"padding:20px 26px 24px;font-size:11px;color:#5B6482;line-height:1.6;\">" +
            WebUtility.HtmlEncode(Loc.Get("Notification_Footer")) +
            "</td></tr>" +

            "</table></td></tr></table></body></html>";
    }

    /// <summary>
    /// Sends a real test message with the current settings — lets the user verify the SMTP
    /// configuration and inbox placement from Settings before relying on notifications.
    /// </summary>
    public static void SendTest(SettingsEmailNotifications settings)
    {
        // Unlike NotifyChange, this ignores Enabled, runs on the caller's thread and has no catch,
        // so any exception from building or sending the message reaches the caller.
        using var client = new SmtpClient(settings.Host, settings.Port);
        client.Credentials = new NetworkCredential(settings.Username, settings.Password ?? string.Empty);
        client.EnableSsl = settings.EnableSsl;
        client.DeliveryMethod = SmtpDeliveryMethod.Network;

        using var mail = new MailMessage();
        mail.From = new MailAddress(string.IsNullOrWhiteSpace(settings.SenderEmail) ? settings.Username : settings.SenderEmail, "CalvaLix");
        mail.To.Add(settings.Recipient);
        mail.Subject = Loc.Get("Notification_TestSubject");
        // The test body is a fixed English string; only the subject goes through Loc.
        mail.Body = "<p>This is a test message from CalvaLix. Email notifications are configured correctly.</p>";
        mail.IsBodyHtml = true;

        client.Send(mail);
    }
}
