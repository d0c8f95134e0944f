using System;

namespace Cysafen.Knight.Core.Ftp
{
    /// <summary>
    /// Ftp用户（Serv-U 守护进程 ini 中的一个 [USER=名称|域] 节）
    /// </summary>
    [Serializable]
    public class FtpUser
    {
        /// <summary>用户名</summary>
        public string UserName { get; set; }
        /// <summary>密码（ini 中保存的散列：两个字母的盐 + MD5）</summary>
        public string Password { get; set; }
        /// <summary>磁盘配额，单位MB，0为不限制</summary>
        public int DiskQuota { get; set; }
        /// <summary>主目录</summary>
        public string DocumentRoot { get; set; }
    }
}
