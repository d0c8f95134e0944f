using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 进程信息
    /// </summary>
    [Serializable]
    public class ProcessInfo
    {
        /// <summary>进程ID</summary>
        public int PID { get; set; }
        /// <summary>进程名（不带 .exe）</summary>
        public string ProcessName { get; set; }
        /// <summary>描述：产品名、版本、说明、公司</summary>
        public string Description { get; set; }
        /// <summary>占用内存(KB)</summary>
        public int MemoryUsed { get; set; }
        /// <summary>启动时间</summary>
        public DateTime StartTime { get; set; }
    }
}
