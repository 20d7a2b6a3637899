using RalroRel.Base;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    public static partial class HttpServer
    {
        /// <summary>
        /// Accepts clients until the listener is stopped or replaced; each is handled on the
        /// worker, at most GetMaxParallelRequests at once.
        /// </summary>
        private static async Task AcceptClients()
        {
            TcpListener listener = _listener;
            ParallelTasksWorker worker = _worker;
            while (listener != null && ReferenceEquals(listener, _listener))
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch
                {
                    return;
                }

                worker.Enqueue(() => HandleClient(client));
            }
        }
    }
}
