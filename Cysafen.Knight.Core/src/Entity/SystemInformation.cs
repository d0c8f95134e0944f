using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 服务器基本信息
    /// </summary>
    [Serializable]
    public class SystemInformation
    {
        /// <summary>操作系统版本</summary>
        public string OSVersion { get; set; }
        /// <summary>计算机名</summary>
        public string MachineName { get; set; }
        /// <summary>处理器个数</summary>
        public int ProcessorCount { get; set; }
        /// <summary>物理内存(MB)</summary>
        public long PhysicalMemory { get; set; }
    }
}
