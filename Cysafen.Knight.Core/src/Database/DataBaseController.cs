/*
 * Defines the base for the database back ends: GetInstance picks the MySQL or SQL Server
 * singleton, and the abstract members set the operations each one implements. The shared helpers
 * run SQL through a connection opened by the subclass's Connect. Exec, Query and Scalar bind
 * arguments as @p0, @p1 ... in order, log any exception, and signal failure with -1 or null rather
 * than throwing, so callers test results instead of catching. BakFile prepares the path a backup
 * is written to.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 数据库操作的基类：GetInstance 按类型返回 MySql 或 MsSql 的实例
    /// </summary>
    public abstract class DataBaseController
    {
        #region 实例

        /// <summary>
        /// 获取某类型数据库的操作对象
        /// </summary>
        public static DataBaseController GetInstance(DatabaseType type)
        {
            // Every value other than MySql, including unknown ones, gets the SQL Server instance.
            if (type == DatabaseType.MySql)
            {
                return MySql.instance;
            }
            return MsSql.instance;
        }

        /// <summary>
        /// 数据库文件所在路径
        /// </summary>
        public static string GetDbPath(DatabaseType type)
        {
            if (type == DatabaseType.MySql)
            {
                return MySqlManager.Instance.getDbPath();
            }
            // Convert.ToString turns a failed query's null into an empty string.
            return Convert.ToString(MsSql.instance.Scalar(null, "SELECT CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS nvarchar(260))"));
        }

        #endregion

        #region 数据库操作

        /// <summary>创建数据库（大小、路径单位为 MB，MySQL 不用）</summary>
        public abstract bool DataBaseCrt(string dbName, int dbSize, string dbPath, int dbLogSize);
        /// <summary>备份数据库到 bakPath（不含扩展名）；reName 为 true 时保留已有的同名备份，按其时间改名</summary>
        public abstract bool DataBaseBak(string dbName, string bakPath, bool reName);
        public abstract bool DataBaseDel(string dbName);
        /// <summary>压缩数据库</summary>
        public abstract bool DataBaseZip(string dbName);
        /// <summary>附加数据库文件</summary>
        public abstract bool AttachDatabase(string dbPath, string dbName);
        /// <summary>从 bakPath（不含扩展名）的备份恢复数据库</summary>
        public abstract bool DataBaseRecover(string dbName, string bakPath);
        public abstract bool DataBaseExists(string dbName);
        /// <summary>创建用户并授予该数据库的全部权限</summary>
        public abstract bool DataBaseUserCrt(string user, string pwd, string dbName);
        /// <summary>启动或停止数据库服务</summary>
        public abstract bool DatabaseStatus(bool isRun);
        /// <summary>所有数据库</summary>
        public abstract DataSet Databases();
        /// <summary>修改数据库：改名，SQL Server 还可修改数据和日志文件大小</summary>
        public abstract bool DataBaseEdt(string dbName, string dbOldName, int dbSize, string dbPath, int dbLogSize);
        public abstract bool ModifyDBPassword(string user, string pwd);

        /// <summary>
        /// 执行 SQL 语句，返回受影响的行，失败返回 -1
        /// </summary>
        public int ExecQuery(string sql)
        {
            return Exec(null, sql);
        }

        /// <summary>
        /// 执行 SQL 查询，失败返回 null
        /// </summary>
        public DataSet DoExecSql(string sql)
        {
            return Query(null, sql);
        }

        #endregion

        #region 执行

        /// <summary>
        /// 打开到某数据库（null 为默认数据库）的连接
        /// </summary>
        protected abstract DbConnection Connect(string dbName);

        private DbCommand Command(DbConnection conn, string sql, object[] args)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Arguments are bound by position, e.g. args ("shop", "D:\bak\shop.bak") become @p0 =
            // shop and @p1 = the path; a call with no arguments adds none.
            for (int i = 0; i < args.Length; i++)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = args[i];
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>
        /// 执行语句，参数依次为 @p0、@p1 ...；返回受影响的行，失败返回 -1
        /// </summary>
        internal int Exec(string dbName, string sql, params object[] args)
        {
            try
            {
                using (DbConnection conn = Connect(dbName))
                {
                    // ExecuteNonQuery gives -1 for statements that touch no rows, such as CREATE
                    // DATABASE. Raising it to 0 keeps -1 free to mean failure, which callers test
                    // with > -1.
                    return Math.Max(0, Command(conn, sql, args).ExecuteNonQuery());
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 查询，失败返回 null
        /// </summary>
        internal DataSet Query(string dbName, string sql, params object[] args)
        {
            try
            {
                using (DbConnection conn = Connect(dbName))
                using (DbDataReader reader = Command(conn, sql, args).ExecuteReader())
                {
                    DataSet ds = new DataSet();
                    // The single table is named Table, the name DataAdapter.Fill gives its first
                    // table.
                    DataTable table = new DataTable("Table");
                    ds.Tables.Add(table);
                    table.Load(reader);
                    return ds;
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 查询第一行第一列，失败返回 null
        /// </summary>
        internal object Scalar(string dbName, string sql, params object[] args)
        {
            DataSet ds = Query(dbName, sql, args);
            // A query with no rows and a failed query both give null; a database NULL comes back
            // as DBNull.
            return ds == null || ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows[0][0];
        }

        /// <summary>
        /// 备份文件名；reName 时已有的备份按其修改时间改名保留
        /// </summary>
        protected static string BakFile(string bakPath, string ext, bool reName)
        {
            string file = bakPath + ext;
            // The folder is created first so a backup can go to a path that doesn't exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            if (reName && File.Exists(file))
            {
                // E.g. with bakPath D:\bak\shop and ext .bak, an existing shop.bak is renamed to
                // shop_ plus its last write time as yyyyMMddHHmmss plus .bak. File.Move throws
                // when that name is already taken.
                File.Move(file, bakPath + "_" + File.GetLastWriteTime(file).ToString("yyyyMMddHHmmss") + ext);
            }
            return file;
        }

        #endregion
    }
}
