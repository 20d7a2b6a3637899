using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CalvaLix.Models.Settings;
using CalvaLix.Models.Sites;
using CalvaLix.Requests.Notifications.Shell;
using CalvaLix.Requests.Notifications.Sites;
using CalvaLix.Requests.Notifications.Updates;
using CalvaLix.Services.Notifications.Implementation;
using CalvaLix.Services.Updates;
using CalvaLix.Services.Updates.Implementation;
using netDumbster.smtp;
using TelegramBotApi;
using Xunit;

namespace CalvaLix.Tests
{
    public class NotificationTests : IDisposable
    {
        private readonly TempApp _app = new TempApp();
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// The status code the recorder answers, which a test can raise to simulate a failing
        /// endpoint.
        /// </summary>
        private int _status = 200;
        private readonly LocalHttp _http;

        public NotificationTests()
        {
            _http = new LocalHttp(context =>
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Each request is recorded as method, path with query, and body, under a lock
                // because requests arrive on server threads.
                lock (_requests) _requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                context.Response.StatusCode = _status;
            });
        }

        public void Dispose()
        {
            _http.Dispose();
            _app.Dispose();
        }

        private T Settings<T>() where T : CalvaLix.Common.Models.SettingsBase => _app.Settings.GetSettings<T>();

        private void Push(SiteStatus from, SiteStatus to, string name = "Shop")
        {
            // The site always has id s1. Its code is 200 when the new status is Online and 503
            // otherwise.
            var site = new Site { Id = "s1", Name = name, Url = "http://127.0.0.1:1/shop", LastStatus = to, LastStatusCode = to == SiteStatus.Online ? 200 : 503 };
            _app.Triggers.Push(new SiteStatusUpdated(site, from));
        }

        private List<string> Requests()
        {
            lock (_requests) return _requests.ToList();
        }

        [Fact]
        public void WebhookSendsGetQueryAndPostJsonOnlyForNotifiableChangesWhileEnabled()
        {
            new WebhookNotificationService(_app.Triggers, _app.Settings);
            var settings = Settings<SettingsWebhookNotifications>();
            settings.Url = _http.Url + "hook";
            settings.Method = "GET";
            // A calendar other than the Gregorian one must not reach the UTC time that is sent.
            var culture = Thread.CurrentThread.CurrentCulture;
            // th-TH uses a Buddhist-era calendar year, so a time formatted with the culture's
            // calendar would not start with the Gregorian UTC year checked below.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                // The channel is still disabled, so this change sends nothing.
                Push(SiteStatus.Online, SiteStatus.Offline);
                settings.Enabled = true;
                // Unknown→Online is not a change that gets a notification, so even when enabled
                // nothing is sent. The short sleep gives a stray request time to arrive.
                Push(SiteStatus.Unknown, SiteStatus.Online);
                Thread.Sleep(500);
                Assert.Empty(Requests());

                Push(SiteStatus.Online, SiteStatus.Offline);
                Assert.True(TempApp.WaitUntil(() => Requests().Count == 1));
                Assert.StartsWith("GET /hook?siteId=s1&siteName=Shop&", Requests()[0]);
                Assert.Contains("&previousStatus=Online&newStatus=Offline&statusCode=503&", Requests()[0]);
                Assert.Contains("&checkedAt=" + DateTime.UtcNow.Year + "-", Requests()[0]);

                // Switching Method on the live settings object takes effect for the next push,
                // which then goes out as a JSON POST.
                settings.Method = "POST";
                Push(SiteStatus.Offline, SiteStatus.Online);
                Assert.True(TempApp.WaitUntil(() => Requests().Count == 2));
                Assert.StartsWith("POST /hook {\"siteId\":\"s1\",\"siteName\":\"Shop\"", Requests()[1]);
                Assert.Contains("\"previousStatus\":\"Offline\",\"newStatus\":\"Online\",\"statusCode\":200,", Requests()[1]);
                Assert.Contains("\"checkedAt\":\"" + DateTime.UtcNow.Year + "-", Requests()[1]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FailingEndpointsGiveTheChannelsError()
        {
            _status = 500;
            Settings<SettingsWebhookNotifications>().Url = _http.Url + "hook";
            // SendTest fails through Wait as an AggregateException. Inside it is an
            // InvalidOperationException whose message ends with the status, 500.
            var webhook = Assert.Throws<AggregateException>(() => new WebhookNotificationService(_app.Triggers, _app.Settings).SendTest().Wait());
            Assert.IsType<InvalidOperationException>(webhook.InnerException);
            Assert.EndsWith("500", webhook.InnerException.Message);

            using var telegram = new TelegramBotApiServer();
            Environment.SetEnvironmentVariable("CALVALIX_TELEGRAM_API", telegram.BaseUrl);
            var settings = Settings<SettingsTelegramNotifications>();
            // For this token the fake Telegram server answers 401, and the error message is the
            // app's Telegram error text followed by "401".
            settings.BotToken = "no-bot-id";
            settings.UserId = "42";
            var error = Assert.Throws<AggregateException>(() => new TelegramNotificationService(_app.Triggers, _app.Settings).SendTest().Wait());
            Assert.Equal(CalvaLix.AppStrings.CommonTelegramApiError + "401", error.InnerException.Message);
        }

        [Fact]
        public void TelegramSendsTheChangeToTheChat()
        {
            using var telegram = new TelegramBotApiServer();
            Environment.SetEnvironmentVariable("CALVALIX_TELEGRAM_API", telegram.BaseUrl);
            new TelegramNotificationService(_app.Triggers, _app.Settings);
            var settings = Settings<SettingsTelegramNotifications>();
            settings.BotToken = "123:secret";
            settings.UserId = "42";
            settings.Enabled = true;

            Push(SiteStatus.Online, SiteStatus.Offline);

            Assert.True(TempApp.WaitUntil(() => telegram.Sent.Count == 1));
            var sent = telegram.Sent[0];
            Assert.Equal("123:secret", sent.Token);
            Assert.Equal("42", sent.ChatId);
            // The message is sent as HTML and carries the site name and "HTTP 503" from the pushed
            // site.
            Assert.Equal("HTML", sent.ParseMode);
            Assert.Contains("<b>", sent.Text);
            Assert.Contains("Shop", sent.Text);
            Assert.Contains("HTTP 503", sent.Text);
        }

        [Fact]
        public void EmailGoesThroughSmtp()
        {
            // The SMTP test server listens on loopback on a random port, and that port is copied
            // into the settings.
            using var smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
            new EmailNotificationService(_app.Triggers, _app.Settings);
            var settings = Settings<SettingsEmailNotifications>();
            settings.Host = "127.0.0.1";
            settings.Port = smtp.Configuration.Port;
            settings.EnableSsl = false;
            settings.Username = "watcher@calvalix.test";
            settings.Recipient = "admin@calvalix.test";
            settings.Enabled = true;

            Push(SiteStatus.Online, SiteStatus.Offline);

            Assert.True(TempApp.WaitUntil(() => smtp.ReceivedEmailCount == 1));
            var mail = smtp.ReceivedEmail[0];
            Assert.Equal("admin@calvalix.test", mail.ToAddresses[0].Address);
            Assert.Equal("watcher@calvalix.test", mail.FromAddress.Address);
            // The subject is built from the site name and the Offline status.
            Assert.Equal("Shop is down", mail.Subject);
            Assert.Contains("text/html", mail.Data);
        }

        [Fact]
        public void LocalProgramGetsItsArguments()
        {
            var output = Path.Combine(_app.DataDir, "args.txt");
            var script = Path.Combine(_app.DataDir, "notify.sh");
            // The script writes every argument it receives followed by | into args.txt.
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s|' \"$@\" > \"" + output + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            new LocalAppNotificationService(_app.Triggers, _app.Settings);
            var settings = Settings<SettingsLocalAppNotifications>();
            settings.Path = script;
            // Placeholders are filled from the change. The quoted siteName stays one argument, and
            // the output is Shop\|Offline|503|.
            settings.Arguments = "\"{siteName}\" {status} {statusCode}";
            settings.Enabled = true;

            // A trailing backslash stays in its quoted argument.
            Push(SiteStatus.Online, SiteStatus.Offline, "Shop\\");

            Assert.True(TempApp.WaitUntil(() => File.Exists(output) && File.ReadAllText(output).Length > 0));
            Assert.Equal("Shop\\|Offline|503|", File.ReadAllText(output));
        }

        [Fact]
        public void NewerReleaseIsAnnouncedInTheNotificationList()
        {
            var releases = Path.Combine(_app.DataDir, "releases");
            Directory.CreateDirectory(releases);
            // A local releases folder whose RELEASES file lists a full package for version 99.1.0
            // is used as the update source.
            File.WriteAllText(Path.Combine(releases, "RELEASES"), "94689fede03fed7ab59c24337673a27837f0c3ec CalvaLix-99.1.0-full.nupkg 1004502\n");
            Environment.SetEnvironmentVariable("CALVALIX_UPDATE_URL", releases);
            try
            {
                var added = new List<NotificationAdded>();
                _app.Triggers.Subscribe<NotificationAdded>(this, n => { lock (added) added.Add(n); });
                Settings<SettingsCommon>().AutoUpdates = false;
                var updates = new UpdateService(_app.Triggers);
                var handler = new UpdateNotificationHandler(_app.Triggers, new NotificationService(_app.Triggers), _app.Settings, updates);

                // The check finds 99.1.0 and the handler adds one notification that names it.
                updates.CheckForUpdates().Wait();

                Assert.True(TempApp.WaitUntil(() => added.Count == 1));
                Assert.Equal("99.1.0", updates.NewUpdateVersion);
                Assert.Contains("99.1.0", added[0].Notification.Content);
                GC.KeepAlive(handler);
            }
            finally
            {
                // The update source variable is cleared so that later tests do not use this
                // folder.
                Environment.SetEnvironmentVariable("CALVALIX_UPDATE_URL", null);
            }
        }

        [Fact]
        public void UpdateNoticesFollowShowUpdateDetails()
        {
            var added = new List<NotificationAdded>();
            _app.Triggers.Subscribe<NotificationAdded>(this, n => added.Add(n));
            Settings<SettingsCommon>().AutoUpdates = false;
            // With ShowUpdateDetails off, neither the available-update push nor the updated-app
            // push adds a notification.
            Settings<SettingsCommon>().ShowUpdateDetails = false;
            var handler = new UpdateNotificationHandler(_app.Triggers, new NotificationService(_app.Triggers), _app.Settings, new UpdateService(_app.Triggers));

            _app.Triggers.Push(new NewUpdateAvailable("99.1.0"));
            _app.Triggers.Push(new AppUpdatedNotification("99.1.0"));

            Assert.Empty(added);
            GC.KeepAlive(handler);
        }
    }
}
