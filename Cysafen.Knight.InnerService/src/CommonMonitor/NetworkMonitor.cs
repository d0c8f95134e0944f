/*
 * Keeps a single process-wide sampler pair for network bytes sent and received, and returns each
 * as a chart-formatted string. Instance builds the object lazily under a lock. Building it
 * constructs both CounterMonitor fields, so the first call to either getter starts sampling for
 * both directions at once.
 */
using Cysafen.Knight.Core.Monitor;

namespace Cysafen.Knight.InnerService.CommonMonitor
{
    /// <summary>
    /// 网络收发记录（全部网卡之和，KB/s）（首次使用时开始每秒采样）
    /// </summary>
    public class NetworkMonitor
    {
        private static NetworkMonitor instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Network Interface has one counter instance per adapter, and null is given as the
        /// instance name here. The factor 1/1024.0 turns bytes into KB, so 5120 bytes/s is charted
        /// as 5.
        /// </summary>
        private readonly CounterMonitor _sent = new CounterMonitor("Network Interface", "Bytes Sent/sec", null, 1 / 1024.0);
        private readonly CounterMonitor _recv = new CounterMonitor("Network Interface", "Bytes Received/sec", null, 1 / 1024.0);

        public static NetworkMonitor Instance
        {
            get
            {
                // Locking on every access keeps creation single even when several requests reach
                // the getter together. A second instance would start a second, independent pair of
                // samplers.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new NetworkMonitor();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// 网络发送（KB/s）的最近样本，图表格式
        /// </summary>
        public string NetSentData()
        {
            return _sent.ChartData();
        }

        /// <summary>
        /// 网络接收（KB/s）的最近样本，图表格式
        /// </summary>
        public string NetRecvData()
        {
            return _recv.ChartData();
        }
    }
}
