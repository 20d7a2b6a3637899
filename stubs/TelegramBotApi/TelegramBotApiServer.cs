// Local replacement for the Telegram Bot API (the real one cannot be reached from here). It serves
// /bot<token>/sendMessage, /getMe and /getUpdates on 127.0.0.1 with the Bot API's JSON shapes,
// keeps every message sent through it, and gives getUpdates the messages users wrote to the bot
// (UserWrites). A token must look like "<bot id>:<secret>", else 401. Point CalvaLix at it with
// CALVALIX_TELEGRAM_API=<BaseUrl>. Run alone: TelegramBotApi.exe [port].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TelegramBotApi
{
    public class SentMessage
    {
        public string Token { get; set; }
        public string ChatId { get; set; }
        public string Text { get; set; }
        public string ParseMode { get; set; }
    }

    public sealed class TelegramBotApiServer : IDisposable
    {
        private static readonly Regex Route = new Regex(@"^/bot(?<token>[^/]+)/(?<method>\w+)$");
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<SentMessage> _sent = new List<SentMessage>();
        private readonly List<JObject> _updates = new List<JObject>();

        public TelegramBotApiServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            BaseUrl = "http://127.0.0.1:" + port + "/bot";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>What CALVALIX_TELEGRAM_API takes: the token follows it directly.</summary>
        public string BaseUrl { get; }

        public IReadOnlyList<SentMessage> Sent
        {
            get { lock (_sent) return _sent.ToList(); }
        }

        /// <summary>A user writes to the bot; getUpdates returns it from then on.</summary>
        public void UserWrites(long userId, string firstName, string userName, string text)
        {
            lock (_updates)
            {
                var from = new JObject { ["id"] = userId, ["is_bot"] = false, ["first_name"] = firstName };
                if (userName != null) from["username"] = userName;
                _updates.Add(new JObject
                {
                    ["update_id"] = _updates.Count + 1,
                    ["message"] = new JObject
                    {
                        ["message_id"] = _updates.Count + 1,
                        ["from"] = from,
                        ["chat"] = new JObject { ["id"] = userId, ["first_name"] = firstName, ["type"] = "private" },
                        ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ["text"] = text,
                    },
                });
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch { return; }
                try { Answer(context); } catch { }
                try { context.Response.Close(); } catch { }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var route = Route.Match(context.Request.Url.AbsolutePath);
            if (!route.Success)
            {
                Reply(context, 404, Error(404, "Not Found"));
                return;
            }

            var token = route.Groups["token"].Value;
            var separator = token.IndexOf(':');
            // Any token made of digits, a colon and anything else passes here. The real Bot API
            // answers 401 for a token that belongs to no existing bot.
            if (separator <= 0 || !long.TryParse(token.Substring(0, separator), out var botId))
            {
                Reply(context, 401, Error(401, "Unauthorized"));
                return;
            }

            // Parameters are read only from the query string. The Bot API also accepts them in a
            // form or JSON body, but this stub ignores a body, so such a sendMessage gets 400.
            var query = context.Request.QueryString;
            // Method names are matched case-sensitively here. The Bot API treats them as
            // case-insensitive, so "/bot…/SendMessage" gets a 404 only from this stub.
            switch (route.Groups["method"].Value)
            {
                case "getMe":
                    Reply(context, 200, Ok(new JObject { ["id"] = botId, ["is_bot"] = true, ["first_name"] = "Bot " + botId, ["username"] = "bot" + botId + "_bot" }));
                    return;
                case "getUpdates":
                    // offset, limit and timeout are ignored, and every call returns all stored
                    // updates at once. The Bot API drops updates below offset and can hold the
                    // request open to wait for new ones.
                    lock (_updates) Reply(context, 200, Ok(new JArray(_updates)));
                    return;
                case "sendMessage":
                    if (string.IsNullOrEmpty(query["chat_id"]) || string.IsNullOrEmpty(query["text"]))
                    {
                        Reply(context, 400, Error(400, string.IsNullOrEmpty(query["chat_id"]) ? "Bad Request: chat_id is empty" : "Bad Request: message text is empty"));
                        return;
                    }

                    int messageId;
                    lock (_sent)
                    {
                        _sent.Add(new SentMessage { Token = token, ChatId = query["chat_id"], Text = query["text"], ParseMode = query["parse_mode"] });
                        messageId = _sent.Count;
                    }
                    Reply(context, 200, Ok(new JObject
                    {
                        ["message_id"] = messageId,
                        ["chat"] = new JObject { ["id"] = query["chat_id"] },
                        ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ["text"] = query["text"],
                    }));
                    return;
                default:
                    Reply(context, 404, Error(404, "Not Found: method not found"));
                    return;
            }
        }

        private static JObject Ok(JToken result) => new JObject { ["ok"] = true, ["result"] = result };

        private static JObject Error(int code, string description) => new JObject { ["ok"] = false, ["error_code"] = code, ["description"] = description };

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var server = new TelegramBotApiServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("CALVALIX_TELEGRAM_API=" + server.BaseUrl);
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
