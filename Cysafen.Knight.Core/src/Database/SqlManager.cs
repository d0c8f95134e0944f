using System.Data;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 在 SQL Server 的某个数据库（DBName）中执行查询和 SQL 文件
    /// </summary>
    public class SqlManager
    {
        /// <summary>
        /// 要操作的数据库（每个线程各自的，设置后在同一线程里使用）
        /// </summary>
        [global::System.ThreadStatic]
        public static string DBName = "master";

        private static readonly SqlManager _instance = new SqlManager();

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static SqlManager Instance
        {
            get { return _instance; }
        }

        private SqlManager() { }

        /// <summary>
        /// 查询，失败返回 null
        /// </summary>
        public DataTable GetDataTable(string safeSql)
        {
            DataSet ds = MsSql.instance.Query(DBName, safeSql);
            return ds == null ? null : ds.Tables[0];
        }

        /// <summary>
        /// 执行 SQL 文件，失败返回 -1
        /// </summary>
        public int ExecSqlStr(string file)
        {
            return MsSql.instance.ExecSqlStr(file, DBName);
        }
    }
}
