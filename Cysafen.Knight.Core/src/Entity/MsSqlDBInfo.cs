namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// SQL Server 的连接配置
    /// </summary>
    public class MsSqlDBInfo
    {
        /// <summary>服务器地址（可带实例名，如 .\SQLEXPRESS）</summary>
        public string Server { get; set; }
        /// <summary>端口，0 表示默认</summary>
        public int Port { get; set; }
        /// <summary>用户名</summary>
        public string User { get; set; }
        /// <summary>密码</summary>
        public string Password { get; set; }
    }
}
