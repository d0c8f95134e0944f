/*
 * Keeps one process-wide pair of performance-counter samplers for memory and returns their recent
 * samples to callers as chart strings. The Instance getter creates the single object under a lock.
 * Creating it constructs both CounterMonitor fields, so the first access from anywhere is what
 * starts sampling. After that, the two getters only read from those samplers.
 */
using Cysafen.Knight.Core.Monitor;

namespace Cysafen.Knight.InnerService.CommonMonitor
{
    /// <summary>
    /// 内存使用记录（首次使用时开始每秒采样）
    /// </summary>
    public class MemoryMonitor
    {
        private static MemoryMonitor instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// An empty instance name is passed because the Memory category has a single instance. The
        /// final argument 1 leaves values in the counter's own unit, unlike the 1/1024.0
        /// NetworkMonitor uses.
        /// </summary>
        private readonly CounterMonitor _physic = new CounterMonitor("Memory", "Available MBytes", "", 1);
        private readonly CounterMonitor _virtual = new CounterMonitor("Memory", "% Committed Bytes In Use", "", 1);

        public static MemoryMonitor Instance
        {
            get
            {
                // The lock is taken on every read, not only the first. Two requests racing on
                // first use therefore still produce exactly one instance and one set of samplers.
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new MemoryMonitor();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// 可用物理内存（MB）的最近样本，图表格式
        /// </summary>
        public string GetPhysicMemoryData()
        {
            return _physic.ChartData();
        }

        /// <summary>
        /// 虚拟内存（已提交字节占提交限制的 %）的最近样本，图表格式
        /// </summary>
        public string GetVirtualMemoryData()
        {
            return _virtual.ChartData();
        }
    }
}
