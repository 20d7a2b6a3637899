using System;

namespace CalvaLix.Services.Stats
{
    /// <summary>
    /// 一个「可用性时间块」——某个时间窗口共同状态。
    /// </summary>
    public class HeatmapBucket
    {
        /// <summary>窗口起始时间（UTC）</summary>
        public DateTime StartUtc { get; set; }

        /// <summary>窗口结束时间（UTC）</summary>
        public DateTime EndUtc { get; set; }

        /// <summary>该窗口的状态：Online / Offline / NoData</summary>
        public HeatmapState State { get; set; }

        /// <summary>该窗口内「至少一个站点离线」的总秒数</summary>
        public int OfflineSeconds { get; set; }

        /// <summary>该窗口内「有可用采样」的总秒数（不含无数据）</summary>
        public int TrackedSeconds { get; set; }

        /// <summary>落在该窗口内、留有持久化状态记录的采样总数</summary>
        public int SampleCount { get; set; }

        /// <summary>落在该窗口内的离线站点数</summary>
        public int OfflineSiteCount { get; set; }

        /// <summary>该窗口内最主要的离线站点名</summary>
        public string DominantSiteName { get; set; }
    }
}
