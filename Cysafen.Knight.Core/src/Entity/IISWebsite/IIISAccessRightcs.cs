using System;

namespace Cysafen.Knight.Entity.IISWebsite
{
    /// <summary>
    /// IIS 根节点的访问权限
    /// </summary>
    [Serializable]
    public class IIISAccessRightcs
    {
        /// <summary>读取</summary>
        public bool AccessRead { get; set; }
        /// <summary>写入</summary>
        public bool AccessWrite { get; set; }
        /// <summary>脚本资源访问</summary>
        public bool AccessScript { get; set; }
        /// <summary>执行</summary>
        public bool AccessExecute { get; set; }
        /// <summary>目录浏览</summary>
        public bool EnableDirBrowsing { get; set; }
    }
}
