using System;

namespace Cysafen.Knight.Core.Common.Utility
{
    /// <summary>
    /// 黑白名单中的一个筛选器
    /// </summary>
    [Serializable]
    public class SecInfo
    {
        /// <summary>源IP</summary>
        public string SrcIp { get; set; }
        /// <summary>目标地址</summary>
        public string DstAddr { get; set; }
        /// <summary>目标端口，0 表示所有端口</summary>
        public string DstPort { get; set; }
        /// <summary>协议</summary>
        public string Protocol { get; set; }
        /// <summary>描述</summary>
        public string Description { get; set; }
    }
}
