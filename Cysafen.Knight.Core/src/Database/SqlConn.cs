namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// SQL Server 连接检查
    /// </summary>
    public static class SqlConn
    {
        /// <summary>
        /// 能否用保存的连接配置连上 SQL Server
        /// </summary>
        public static bool ConnSql()
        {
            return MsSql.instance.Scalar(null, "SELECT 1") != null;
        }
    }
}
