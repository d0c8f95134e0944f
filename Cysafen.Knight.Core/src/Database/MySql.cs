/*
 * Carries out MySQL server tasks for the rest of the program through one shared instance. Each
 * operation builds a statement and hands it to the inherited Exec, Query or Scalar, whose
 * connections come from Connect using the settings that MysqlHelper.ConnStr assembles. Database
 * and table names go into the SQL text through Q, while user names, hosts and passwords go in as
 * parameters @p0, @p1 and @p2 in argument order. Statements that MySQL will not take with
 * parameters are built on the server by ExecConcat, and a result of -1 from Exec is treated as
 * failure throughout.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using Cysafen.Knight.Entity;
using MySqlConnector;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// MySQL 数据库操作，使用 MysqlHelper 保存的连接配置
    /// </summary>
    public class MySql : DataBaseController
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static readonly MySql instance = new MySql();

        /// <summary>
        /// The private constructor leaves instance as the only object, so every caller shares it.
        /// </summary>
        private MySql() { }

        /// <summary>MySQL 服务名</summary>
        internal const string ServiceName = "MySQL";

        protected override DbConnection Connect(string dbName)
        {
            // ConnStr leaves the database empty when dbName is null, so a null name opens a
            // connection with no database selected.
            MySqlConnection conn = new MySqlConnection(MysqlHelper.ConnStr(dbName));
            // The connection is returned already open, and the caller owns it and must dispose it,
            // as the backup and restore methods do with using.
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 标识符加反引号
        /// </summary>
        internal static string Q(string name)
        {
            // Embedded backticks are doubled so the name stays one identifier: a`b becomes `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// 在服务器端拼出语句再执行：expr 是 CONCAT 的参数，用 QUOTE(@p0) 等引用参数值（用户名、主机、密码）
        /// </summary>
        private int ExecConcat(string expr, params object[] args)
        {
            // The CONCAT expression runs on the server with the values bound as parameters, and
            // its result is stored in @knight_sql, then prepared, executed and freed. A user
            // variable such as @knight_sql needs AllowUserVariables, which ConnStr turns on.
            return Exec(null, "SET @knight_sql = CONCAT(" + expr + "); PREPARE knight_st FROM @knight_sql; EXECUTE knight_st; DEALLOCATE PREPARE knight_st", args);
        }

        #region 数据库操作

        public override bool DataBaseCrt(string dbName, int dbSize, string dbPath, int dbLogSize)
        {
            // Only the name is used; size, path and log size have no effect for MySQL here.
            return Exec(null, "CREATE DATABASE " + Q(dbName)) > -1;
        }

        public override bool DataBaseBak(string dbName, string bakPath, bool reName)
        {
            try
            {
                string file = BakFile(bakPath, ".sql", reName);
                // Connecting to dbName selects the database that MySqlBackup exports, and both
                // objects are disposed when the export ends, on error too.
                using (MySqlConnection conn = (MySqlConnection)Connect(dbName))
                using (MySqlBackup backup = new MySqlBackup(conn.CreateCommand()))
                {
                    backup.ExportToFile(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether in naming the file, connecting or exporting, is logged and
                // reported as false.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        public override bool DataBaseDel(string dbName)
        {
            return Exec(null, "DROP DATABASE " + Q(dbName)) > -1;
        }

        /// <summary>
        /// 整理（OPTIMIZE）数据库的所有表
        /// </summary>
        public override bool DataBaseZip(string dbName)
        {
            // null means the table query failed and becomes false. An empty list means the
            // database has no tables and counts as success without running OPTIMIZE, whose table
            // list may not be empty.
            ArrayList tables = MySqlManager.Instance.getTableList(dbName);
            if (tables == null)
            {
                return false;
            }
            if (tables.Count == 0)
            {
                return true;
            }
            string[] names = new string[tables.Count];
            for (int i = 0; i < names.Length; i++)
            {
                // Each name is qualified with its database, so the statement does not depend on
                // the connection's current database: for database shop with tables a and b it
                // becomes OPTIMIZE TABLE `shop`.`a`, `shop`.`b`.
                names[i] = Q(dbName) + "." + Q((string)tables[i]);
            }
            return Exec(null, "OPTIMIZE TABLE " + string.Join(", ", names)) > -1;
        }

        /// <summary>
        /// 附加：新建数据库并执行 SQL 文件（dbPath）
        /// </summary>
        public override bool AttachDatabase(string dbPath, string dbName)
        {
            // The short-circuit order matters: the file is checked before anything is created, and
            // the script only runs once creation has succeeded. If the script fails, the new
            // database stays in place.
            return File.Exists(dbPath) && DataBaseCrt(dbName, 0, null, 0) && ExecSqlStr(dbPath, dbName) != -1;
        }

        public override bool DataBaseRecover(string dbName, string bakPath)
        {
            try
            {
                // bakPath is given without an extension, and .sql is appended to find the dump.
                string file = bakPath + ".sql";
                // IF NOT EXISTS lets a restore go over an existing database, and the database must
                // exist before Connect can select it.
                if (!File.Exists(file) || Exec(null, "CREATE DATABASE IF NOT EXISTS " + Q(dbName)) == -1)
                {
                    return false;
                }
                using (MySqlConnection conn = (MySqlConnection)Connect(dbName))
                using (MySqlBackup backup = new MySqlBackup(conn.CreateCommand()))
                {
                    backup.ImportFromFile(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        public override bool DataBaseExists(string dbName)
        {
            return Convert.ToInt32(Scalar(null, "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0", dbName)) > 0;
        }

        public override bool DataBaseUserCrt(string user, string pwd, string dbName)
        {
            // The arguments bind as @p0 user, @p1 the backticked database name and @p2 password,
            // and the doubled quotes are SQL escapes. For user bob and database shop the server
            // builds GRANT ALL PRIVILEGES ON `shop`.* TO 'bob'@'%' IDENTIFIED BY followed by the
            // quoted password, so the grant covers any host.
            return ExecConcat("'GRANT ALL PRIVILEGES ON ', @p1, '.* TO ', QUOTE(@p0), '@''%'' IDENTIFIED BY ', QUOTE(@p2)", user, Q(dbName), pwd) > -1;
        }

        public override bool DatabaseStatus(bool isRun)
        {
            return DataBaseUtility.SetServiceStatus(ServiceName, isRun);
        }

        public override DataSet Databases()
        {
            return Query(null, "SHOW DATABASES");
        }

        /// <summary>
        /// MySQL 只能改名：建新库，把表移过去，删旧库
        /// </summary>
        public override bool DataBaseEdt(string dbName, string dbOldName, int dbSize, string dbPath, int dbLogSize)
        {
            // Only the name can change here, so an unchanged name just reports whether the
            // database exists.
            if (dbName == dbOldName)
            {
                return DataBaseExists(dbName);
            }
            // The table list is read before the new database is created, so a failed lookup leaves
            // nothing behind.
            ArrayList tables = MySqlManager.Instance.getTableList(dbOldName);
            if (tables == null || !DataBaseCrt(dbName, dbSize, dbPath, dbLogSize))
            {
                return false;
            }
            foreach (string table in tables)
            {
                // RENAME TABLE across databases moves each table with its data. On the first
                // failure the method stops, and the tables already moved stay in the new database
                // while the old one is kept.
                if (Exec(null, "RENAME TABLE " + Q(dbOldName) + "." + Q(table) + " TO " + Q(dbName) + "." + Q(table)) == -1)
                {
                    return false;
                }
            }
            // The old database is dropped only after every table has been moved.
            return DataBaseDel(dbOldName);
        }

        /// <summary>
        /// 修改用户在所有主机上的密码
        /// </summary>
        public override bool ModifyDBPassword(string user, string pwd)
        {
            // A user may have one row per host, and each host needs its own SET PASSWORD; a user
            // with no rows gives false.
            DataSet hosts = Query(null, "SELECT Host FROM mysql.user WHERE User = @p0", user);
            if (hosts == null || hosts.Tables[0].Rows.Count == 0)
            {
                return false;
            }
            foreach (DataRow row in hosts.Tables[0].Rows)
            {
                // row[0] is the host, and the loop stops at the first failed change, so the
                // remaining hosts keep the old password.
                if (ExecConcat("'SET PASSWORD FOR ', QUOTE(@p0), '@', QUOTE(@p1), ' = PASSWORD(', QUOTE(@p2), ')'", user, row[0], pwd) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region MySQL

        /// <summary>
        /// 用户是否存在
        /// </summary>
        public bool ExistUser(string user)
        {
            return Convert.ToInt32(Scalar(null, "SELECT COUNT(*) FROM mysql.user WHERE User = @p0", user)) > 0;
        }

        /// <summary>
        /// 在数据库中执行 SQL 文件，返回受影响的行，失败返回 -1
        /// </summary>
        public int ExecSqlStr(string file, string dbName)
        {
            try
            {
                // The whole file goes to Exec as one command text in dbName, and errors such as a
                // missing file are logged and give -1.
                return Exec(dbName, File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 用保存的连接配置登录
        /// </summary>
        public bool MySqlLogin()
        {
            // This serves as the login test: it is true only when the trivial query comes back
            // with a value.
            return Scalar(null, "SELECT 1") != null;
        }

        #endregion
    }
}
