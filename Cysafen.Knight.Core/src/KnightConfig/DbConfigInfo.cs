/*
 * Carries one database entry between the configuration XML and callers. The DbType and DbName pair
 * identifies the entry, and Port reads back as 0 when it is not stored.
 */
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.KnightConfig
{
    /// <summary>
    /// 配置文件中的一条数据库配置：DbName 为空时是数据库服务器的连接配置，否则是某站点（NickName）的数据库
    /// </summary>
    public class DbConfigInfo
    {
        public string Server { get; set; }
        public string User { get; set; }
        public string Pwd { get; set; }
        public int Port { get; set; }
        public string NickName { get; set; }
        public DatabaseType DbType { get; set; }
        public string DbName { get; set; }
    }
}
