/*
 * Keeps a record that the app is running: on construction it prunes heartbeats older than 31 days
 * and records one at once. After that a DispatcherTimer records another every 60 seconds on the
 * dispatcher thread.
 */
using System;
using System.Windows.Threading;

namespace CalvaLix.Services.Stats.Implementation
{
    /// <summary>
    /// 记录与热力图对齐的应用在线心跳。
    /// </summary>
    public class HeartbeatRecorder
    {
        public const int IntervalSeconds = 60;

        private readonly IHeartbeatService _heartbeatService;
        private readonly DispatcherTimer _timer;

        public HeartbeatRecorder(IHeartbeatService heartbeatService)
        {
            _heartbeatService = heartbeatService;

            // A failed prune is ignored so that recording and the timer still start.
            try { _heartbeatService.Prune(DateTime.UtcNow.AddDays(-31)); } catch { }
            _heartbeatService.Record();

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(IntervalSeconds) };
            _timer.Tick += OnTick;
            _timer.Start();
        }

        private void OnTick(object sender, EventArgs args)
        {
            _heartbeatService.Record();
        }
    }
}
