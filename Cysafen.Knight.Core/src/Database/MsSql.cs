/*
 * Implements the SQL Server back end on the shared helpers of DataBaseController, connecting with
 * the connection string SqlHelper gives for a named database or the default one. Values reach the
 * server only as parameters. Where T-SQL needs a name or literal in the statement text, ExecBuilt
 * has the server assemble the statement from those parameters with QUOTENAME and run it with EXEC.
 * The static site helpers create a database and login for a new site and record them in
 * KnightConfig under the site's name, which GetDbInfo later looks up.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// SQL Server 数据库操作，使用 SqlHelper 保存的连接配置；名字、路径、密码以参数传入，
    /// 需要拼接的语句在服务器端用 QUOTENAME 拼出再执行
    /// </summary>
    public class MsSql : DataBaseController
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static readonly MsSql instance = new MsSql();

        /// <summary>
        /// The private constructor leaves instance as the only object.
        /// </summary>
        private MsSql() { }

        protected override DbConnection Connect(string dbName)
        {
            SqlConnection conn = new SqlConnection(SqlHelper.ConnStr(dbName));
            // The connection is opened here because Exec and Query use it directly.
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 在服务器端拼出语句再执行：expr 是给 @s 赋值的表达式
        /// </summary>
        private int ExecBuilt(string dbName, string expr, params object[] args)
        {
            // E.g. expr N'CREATE DATABASE ' + QUOTENAME(@p0) with @p0 = shop sets @s to CREATE
            // DATABASE [shop]; QUOTENAME brackets the name and doubles any ] inside it.
            return Exec(dbName, "DECLARE @s nvarchar(max); SET @s = " + expr + "; EXEC (@s)", args);
        }

        #region 站点数据库

        /// <summary>
        /// 创建站点时按建站设置（数据库名、用户名、密码）创建数据库和用户，并记下它属于哪个站点；
        /// 设置不全、数据库已存在或创建失败时返回 false
        /// </summary>
        public static bool AutoDbCrt(DatabaseType dbType, string siteName, string dbName, string dbUser, string dbPwd)
        {
            if (string.IsNullOrEmpty(siteName) || string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(dbUser) || string.IsNullOrEmpty(dbPwd))
            {
                return false;
            }
            DataBaseController db = GetInstance(dbType);
            // Checks run in order and stop at the first failure: an existing database, then
            // creation with default size and location, then the login and user.
            if (db.DataBaseExists(dbName) || !db.DataBaseCrt(dbName, 0, null, 0) || !db.DataBaseUserCrt(dbUser, dbPwd, dbName))
            {
                return false;
            }
            return new KnightConfig.KnightConfig().UpdateDb(new DbConfigInfo
            {
                DbType = dbType,
                DbName = dbName,
                NickName = siteName,
                User = dbUser,
                Pwd = dbPwd
            });
        }

        /// <summary>
        /// 站点是否有建站时创建的数据库（记录存在且数据库仍在）
        /// </summary>
        public static bool GetDbInfo(DatabaseType type, string siteName)
        {
            // Matches the record AutoDbCrt writes through NickName, skipping records with an empty
            // database name.
            DbConfigInfo info = new KnightConfig.KnightConfig().GetDbList().Find(d => d.DbType == type && d.DbName != string.Empty && d.NickName == siteName);
            return info != null && GetInstance(type).DataBaseExists(info.DbName);
        }

        #endregion

        #region 数据库操作

        /// <summary>
        /// 创建数据库；给出路径时数据文件和日志文件放在该路径下，大小单位 MB
        /// </summary>
        public override bool DataBaseCrt(string dbName, int dbSize, string dbPath, int dbLogSize)
        {
            if (string.IsNullOrEmpty(dbPath))
            {
                // Without a path, the server's default file locations and sizes are used.
                return ExecBuilt(null, "N'CREATE DATABASE ' + QUOTENAME(@p0)", dbName) > -1;
            }
            // E.g. shop, path D:\data\ and sizes 100 and 20 build CREATE DATABASE [shop] ON
            // PRIMARY (NAME = [shop_data], FILENAME = N'D:\data\shop_data.mdf', SIZE = 100MB) LOG
            // ON (NAME = [shop_log], FILENAME = N'D:\data\shop_log.ldf', SIZE = 20MB). REPLACE
            // doubles quotes inside the file paths, and TrimEnd avoids a doubled backslash.
            return ExecBuilt(null, "N'CREATE DATABASE ' + QUOTENAME(@p0)"
                + " + N' ON PRIMARY (NAME = ' + QUOTENAME(@p0 + N'_data') + N', FILENAME = N''' + REPLACE(@p1 + N'\\' + @p0 + N'_data.mdf', N'''', N'''''') + N''', SIZE = ' + CAST(@p2 AS nvarchar(10)) + N'MB)'"
                + " + N' LOG ON (NAME = ' + QUOTENAME(@p0 + N'_log') + N', FILENAME = N''' + REPLACE(@p1 + N'\\' + @p0 + N'_log.ldf', N'''', N'''''') + N''', SIZE = ' + CAST(@p3 AS nvarchar(10)) + N'MB)'",
                dbName, dbPath.TrimEnd('\\'), dbSize, dbLogSize) > -1;
        }

        public override bool DataBaseBak(string dbName, string bakPath, bool reName)
        {
            // BakFile's file operations can throw outside Exec's own handler, so they are caught
            // here.
            try
            {
                // WITH INIT overwrites backup sets already in the file instead of appending to it.
                return Exec(null, "BACKUP DATABASE @p0 TO DISK = @p1 WITH INIT", dbName, BakFile(bakPath, ".bak", reName)) > -1;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        public override bool DataBaseDel(string dbName)
        {
            // SINGLE_USER WITH ROLLBACK IMMEDIATE ends other connections so they don't block the
            // drop.
            return ExecBuilt(null, "N'ALTER DATABASE ' + QUOTENAME(@p0) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + QUOTENAME(@p0)", dbName) > -1;
        }

        public override bool DataBaseZip(string dbName)
        {
            // QUOTENAME with a quote character passes the name as a string literal, e.g. O'Brien
            // becomes 'O''Brien'.
            return ExecBuilt(null, "N'DBCC SHRINKDATABASE (' + QUOTENAME(@p0, '''') + N')'", dbName) > -1;
        }

        /// <summary>
        /// 附加数据文件（.mdf），日志文件重新生成
        /// </summary>
        public override bool AttachDatabase(string dbPath, string dbName)
        {
            return Exec(null, "EXEC sp_attach_single_file_db @dbname = @p0, @physname = @p1", dbName, dbPath) > -1;
        }

        public override bool DataBaseRecover(string dbName, string bakPath)
        {
            // The .bak extension matches the file DataBaseBak writes for the same bakPath.
            return Exec(null, "RESTORE DATABASE @p0 FROM DISK = @p1 WITH REPLACE", dbName, bakPath + ".bak") > -1;
        }

        public override bool DataBaseExists(string dbName)
        {
            // A failed query gives null, which Convert.ToInt32 turns into 0, so a failure reads as
            // not existing.
            return Convert.ToInt32(Scalar(null, "SELECT COUNT(*) FROM sys.databases WHERE name = @p0", dbName)) > 0;
        }

        /// <summary>
        /// 创建登录名（已有时沿用），在数据库中建用户并加入 db_owner
        /// </summary>
        public override bool DataBaseUserCrt(string user, string pwd, string dbName)
        {
            // The login is created in the default database only when it doesn't exist yet; the
            // second batch runs inside dbName and only if the first succeeded.
            return Exec(null, "IF SUSER_ID(@p0) IS NULL BEGIN DECLARE @s nvarchar(max); SET @s = N'CREATE LOGIN ' + QUOTENAME(@p0) + N' WITH PASSWORD = ' + QUOTENAME(@p1, '''') + N', DEFAULT_DATABASE = ' + QUOTENAME(@p2); EXEC (@s) END", user, pwd, dbName) > -1
                && ExecBuilt(dbName, "N'CREATE USER ' + QUOTENAME(@p0) + N' FOR LOGIN ' + QUOTENAME(@p0) + N'; EXEC sp_addrolemember N''db_owner'', ' + QUOTENAME(@p0, '''')", user) > -1;
        }

        public override bool DatabaseStatus(bool isRun)
        {
            return DataBaseUtility.SetServiceStatus(DataBaseUtility.MsSqlService, isRun);
        }

        public override DataSet Databases()
        {
            return Query(null, "SELECT name FROM sys.databases");
        }

        /// <summary>
        /// 改名，数据和日志文件大小大于 0 时修改为该大小（MB）；路径不变
        /// </summary>
        public override bool DataBaseEdt(string dbName, string dbOldName, int dbSize, string dbPath, int dbLogSize)
        {
            // @s starts empty; a rename goes first when the names differ, then one MODIFY FILE is
            // appended for each data (type 0) and log (type 1) file whose new size is above 0,
            // using the file's logical name. Files are looked up by the old name because the list
            // is built before anything runs, and are changed under the new name because the rename
            // runs first. E.g. shop to shop2 with sizes 200 and 0 renames, then sets only the data
            // file to 200MB; with nothing to do, an empty statement runs and the result is true.
            return ExecBuilt(null, "N''; "
                + "IF @p0 <> @p1 SET @s = N'ALTER DATABASE ' + QUOTENAME(@p1) + N' MODIFY NAME = ' + QUOTENAME(@p0) + N'; '; "
                + "SELECT @s = @s + N'ALTER DATABASE ' + QUOTENAME(@p0) + N' MODIFY FILE (NAME = ' + QUOTENAME(name) + N', SIZE = ' + CAST(CASE type WHEN 0 THEN @p2 ELSE @p3 END AS nvarchar(10)) + N'MB); ' "
                + "FROM sys.master_files WHERE database_id = DB_ID(@p1) AND type IN (0, 1) AND (CASE type WHEN 0 THEN @p2 ELSE @p3 END) > 0",
                dbName, dbOldName, dbSize, dbLogSize) > -1;
        }

        public override bool ModifyDBPassword(string user, string pwd)
        {
            return ExecBuilt(null, "N'ALTER LOGIN ' + QUOTENAME(@p0) + N' WITH PASSWORD = ' + QUOTENAME(@p1, '''')", user, pwd) > -1;
        }

        /// <summary>
        /// 执行 SQL 文件，按 GO 行分批；返回受影响的行，失败返回 -1
        /// </summary>
        internal int ExecSqlStr(string file, string dbName)
        {
            try
            {
                int rows = 0;
                // GO is a client-side separator the server doesn't accept, so the text is split at
                // lines holding only GO in any case; \s* also takes the \r of Windows line ends.
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0)
                    {
                        continue;
                    }
                    int n = Exec(dbName, batch);
                    // Stops at the first failing batch, and batches already run stay applied.
                    if (n == -1)
                    {
                        return -1;
                    }
                    rows += n;
                }
                return rows;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return -1;
            }
        }

        #endregion
    }
}
