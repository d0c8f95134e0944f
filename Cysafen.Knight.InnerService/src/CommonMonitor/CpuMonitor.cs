/*
 * Keeps a single process-wide CPU sampler: Instance creates it lazily under a lock, and GetCpuData
 * returns recent samples of total processor time from its counter for charts.
 */
using Cysafen.Knight.Core.Monitor;

namespace Cysafen.Knight.InnerService.CommonMonitor
{
    /// <summary>
    /// CPU 使用率记录（%）（首次使用时开始每秒采样）
    /// </summary>
    public class CpuMonitor
    {
        private static CpuMonitor instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// A factor of 1 keeps the percentage as the counter reports it.
        /// </summary>
        private readonly CounterMonitor _cpu = new CounterMonitor("Processor", "% Processor Time", "_Total", 1);

        public static CpuMonitor Instance
        {
            get
            {
                // The lock makes concurrent first calls create only one instance, so only one
                // counter samples.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new CpuMonitor();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// CPU 使用率（%）的最近样本，图表格式
        /// </summary>
        public string GetCpuData()
        {
            return _cpu.ChartData();
        }
    }
}
