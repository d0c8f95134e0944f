using System;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 系统服务信息
    /// </summary>
    [Serializable]
    public class ServiceInfo
    {
        /// <summary>服务名</summary>
        public string ServiceName { get; set; }
        /// <summary>显示名称</summary>
        public string DisplayName { get; set; }
        /// <summary>启动模式：自动 手动 禁用 未知</summary>
        public string StartType { get; set; }
        /// <summary>是否正在运行</summary>
        public bool State { get; set; }
    }
}
