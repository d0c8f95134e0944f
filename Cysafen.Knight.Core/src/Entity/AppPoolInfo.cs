using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 应用程序池工作进程的 CPU 使用率
    /// </summary>
    [Serializable]
    public class AppPoolInfo
    {
        /// <summary>应用程序池名称（取不到时为空）</summary>
        public string Name { get; set; }
        /// <summary>工作进程 w3wp.exe 的进程号</summary>
        public int PID { get; set; }
        /// <summary>CPU 使用率（%，占全部处理器）</summary>
        public double CpuUsage { get; set; }
    }
}
