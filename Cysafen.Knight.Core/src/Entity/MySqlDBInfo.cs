namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// MySQL 的连接配置
    /// </summary>
    public class MySqlDBInfo
    {
        /// <summary>服务器地址</summary>
        public string Server { get; set; }
        /// <summary>端口</summary>
        public int Port { get; set; }
        /// <summary>用户名</summary>
        public string User { get; set; }
        /// <summary>密码</summary>
        public string Password { get; set; }
    }
}
