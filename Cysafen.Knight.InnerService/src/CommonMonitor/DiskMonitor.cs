/*
 * Disk counterpart of the CPU monitor: a single lazily created instance owns two counters for
 * total physical disk read and write bytes per second, and the two getters return their recent
 * samples for charts.
 */
using Cysafen.Knight.Core.Monitor;

namespace Cysafen.Knight.InnerService.CommonMonitor
{
    /// <summary>
    /// 硬盘读写记录（KB/s）（首次使用时开始每秒采样）
    /// </summary>
    public class DiskMonitor
    {
        private static DiskMonitor instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// The factor 1/1024.0 turns bytes per second into KB/s; for example, 2048 B/s becomes 2.
        /// </summary>
        private readonly CounterMonitor _read = new CounterMonitor("PhysicalDisk", "Disk Read Bytes/sec", "_Total", 1 / 1024.0);
        private readonly CounterMonitor _write = new CounterMonitor("PhysicalDisk", "Disk Write Bytes/sec", "_Total", 1 / 1024.0);

        public static DiskMonitor Instance
        {
            get
            {
                // The lock makes concurrent first calls create one instance, so only one pair of
                // counters ever samples.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new DiskMonitor();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// 硬盘读（KB/s）的最近样本，图表格式
        /// </summary>
        public string GetDiskReadData()
        {
            return _read.ChartData();
        }

        /// <summary>
        /// 硬盘写（KB/s）的最近样本，图表格式
        /// </summary>
        public string GetDiskWriteData()
        {
            return _write.ChartData();
        }
    }
}
