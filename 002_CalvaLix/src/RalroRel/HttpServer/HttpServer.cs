/*
 * Runs a small HTTP server on one TCP listener, dispatching each connection to a registered
 * controller whose name matches the first path segment. Start picks a port once, preferring a
 * fixed list, and keeps it in Port so Restart binds the same one again. HandleClient parses each
 * request, finds the method under SyncRoot, runs its handler to completion and closes the
 * connection. Registration and lookup of controllers are guarded by SyncRoot, as is listener
 * startup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using RalroRel.Base;

namespace RalroRel.HttpServer
{
    public static partial class HttpServer
    {
        private const string ListenAddress = "203.0.113.1";
        private const string UrlFormat = "http://{0}:{1}";
        private const string NoFreePortMessage = "No free port for the HTTP server.";
        private const string StartFailedMessage = "The HTTP server could not start.";

        private static readonly object SyncRoot = new object();
        private static readonly List<HttpController> Controllers = new List<HttpController>();
        private static readonly List<int> PreferredPorts = new List<int>
        {
            3001, 8002, 5001, 3002, 8082, 5002, 3003, 8003, 5003, 8083, 3004, 5004, 3005, 8001, 8081
        };

        private static TcpListener _listener;
        private static ParallelTasksWorker _worker;

        /// <summary>
        /// Set to the local time at the start of every handled connection, whether or not a
        /// controller matches.
        /// </summary>
        public static DateTime LastAccess;

        // CALVALIX_HTTP_ADDRESS points the server at another address of this machine, such as 127.0.0.1.
        private static string Address => Environment.GetEnvironmentVariable("CALVALIX_HTTP_ADDRESS") ?? ListenAddress;

        public static string Url => string.Format(UrlFormat, Address, Port);

        public static int? Port { get; private set; }

        private static int GetMaxParallelRequests()
        {
            return 30;
        }

        public static void AddHandler(IHttpController controller)
        {
            lock (SyncRoot)
            {
                Controllers.Add(new HttpController(controller));
            }
        }

        public static void RemoveHandler(IHttpController controller)
        {
            lock (SyncRoot)
            {
                // Controllers are matched by the id the handler reports, so every controller with
                // that id is removed.
                Controllers.RemoveAll(c => c.Name == controller.HttpRequestHandlerId);
            }
        }

        private static HashSet<int> GetUsedPorts()
        {
            // Collects local ports of open connections and listeners; if the query fails, the set
            // may be partial or empty and IsPortFree becomes the only check.
            var usedPorts = new HashSet<int>();
            try
            {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
                IPEndPoint[] listeners = properties.GetActiveTcpListeners();
                foreach (TcpConnectionInformation connection in connections)
                {
                    usedPorts.Add(connection.LocalEndPoint.Port);
                }

                foreach (IPEndPoint listener in listeners)
                {
                    usedPorts.Add(listener.Port);
                }
            }
            catch (Exception)
            {
            }

            return usedPorts;
        }

        private static int FindFreePort()
        {
            HashSet<int> usedPorts = GetUsedPorts();
            // Preferred ports are tried in list order, so 3001 wins when it is free; after that,
            // ten random ports from 3000 to 65534 are tried before giving up.
            foreach (int port in PreferredPorts.Where(p => !usedPorts.Contains(p)).ToList())
            {
                if (IsPortFree(port))
                {
                    return port;
                }
            }

            var random = new Random();
            for (int attempt = 0; attempt < 10; attempt++)
            {
                int port = random.Next(3000, 65535);
                if (!usedPorts.Contains(port) && IsPortFree(port))
                {
                    return port;
                }
            }

            throw new InvalidOperationException(NoFreePortMessage);
        }

        private static bool IsPortFree(int port)
        {
            TcpListener listener = null;
            try
            {
                listener = new TcpListener(IPAddress.Parse(Address), port);
                // Binding and releasing on Address is the real test; any exception counts as the
                // port being taken.
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                listener?.Stop();
            }
        }

        public static void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        public static void Start()
        {
            // The status page and the MCP API start the one listener from two threads.
            lock (SyncRoot)
            {
                // A second call while listening does nothing, so two callers share one listener.
                if (_listener != null)
                {
                    return;
                }

                // A port kept from an earlier run is tried first; if it is now taken, a new port
                // is searched and Port changes.
                if (Port.HasValue)
                {
                    if (TryListen(Port.Value))
                    {
                        return;
                    }
                }

                int port = FindFreePort();
                if (!TryListen(port))
                {
                    throw new InvalidOperationException(StartFailedMessage);
                }

                Port = port;
            }
        }

        private static bool TryListen(int port)
        {
            try
            {
                // Each listen attempt gets a fresh worker allowing 30 parallel requests.
                _worker = new ParallelTasksWorker(GetMaxParallelRequests());
                var listener = new TcpListener(IPAddress.Parse(Address), port);
                listener.Start();
                _listener = listener;
                // Accepting runs on a background task so Start returns while the listener serves.
                Task.Run(() => AcceptClients());
                return true;
            }
            catch (Exception)
            {
                try
                {
                    _listener?.Stop();
                }
                catch
                {
                }

                _listener = null;
                return false;
            }
        }

        public static void Restart()
        {
            int? port = Port;
            // Stop leaves Port unchanged, so Start tries the old port again before looking for a
            // new one.
            Stop();
            if (port.HasValue)
            {
                Port = port;
            }

            Start();
        }

        private static async void HandleClient(TcpClient client)
        {
            LastAccess = DateTime.Now;
            HttpMethodInfo method = null;
            try
            {
                var request = new HttpRequest(client);
                method = FindMethod(request);
                if (method == null)
                {
                    request.Close();
                    return;
                }

                // The first Range header of the request, if any, is passed on so the response can
                // answer with a partial body.
                Task task = method.Handler.Invoke(new HttpRequestArgs(request, new HttpResponse(request.Stream) { Range = request.Headers.OfType<HttpRangeHeader>().FirstOrDefault() }));
                // Waits synchronously so the connection is not closed before an async handler
                // finishes writing.
                task?.Wait();
                request.Close();
            }
            catch (Exception ex)
            {
                // Errors before a method is found, such as a malformed request line, close the
                // client without logging; later errors go to the controller's log.
                client.Close();
                if (method != null)
                {
                    await method.Controller.LogRequestError(ex);
                }
            }
        }

        private static HttpMethodInfo FindMethod(HttpRequest request)
        {
            HttpMethodInfo method;
            lock (SyncRoot)
            {
                // Controller names are compared exactly; two controllers with the same name make
                // SingleOrDefault throw, which HandleClient catches.
                method = Controllers.SingleOrDefault(c => c.Name == request.Controller)?.GetHttpMethod(request.Verb, request.Path);
            }

            if (method == null)
            {
                return null;
            }

            // BoundVariables is filled from the matched template before the handler runs.
            request.MapTemplateUri(method.Template);
            return method;
        }
    }
}
