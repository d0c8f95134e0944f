/*
 * Holds the SQL Server counterpart of the MySQL connection settings, read from and written to
 * KnightConfig under the MsSql entry with an empty DbName, and builds connection strings from
 * them. It also reads single values from MyConfig.xml in the Config folder, whose path xmlDoc
 * shares. initDb installs backup and restore procedures through MsSql.instance.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// SQL Server 连接配置（保存在 KnightConfig 中）、MyConfig 配置文件与服务器初始化
    /// </summary>
    public static class SqlHelper
    {
        #region 连接配置

        private static DbConfigInfo Saved
        {
            get { return new KnightConfig.KnightConfig().GetDbList().Find(d => d.DbType == DatabaseType.MsSql && d.DbName == string.Empty); }
        }

        /// <summary>
        /// 连接配置，未保存的项取默认值（本机默认实例，sa）
        /// </summary>
        public static MsSqlDBInfo GetDBInfo
        {
            get
            {
                // Unlike MySQL there is no port default: 0 stays 0 and puts no port in the
                // connection string.
                DbConfigInfo info = Saved ?? new DbConfigInfo();
                return new MsSqlDBInfo
                {
                    Server = string.IsNullOrEmpty(info.Server) ? "127.0.0.1" : info.Server,
                    Port = info.Port,
                    User = string.IsNullOrEmpty(info.User) ? "sa" : info.User,
                    Password = info.Pwd ?? string.Empty
                };
            }
        }

        /// <summary>
        /// 保存连接配置
        /// </summary>
        public static bool SetDBInfo(MsSqlDBInfo model)
        {
            DbConfigInfo saved = Saved;
            // This uses the same key as Saved, so a second save replaces the entry, and the
            // NickName is kept from the stored one.
            return new KnightConfig.KnightConfig().UpdateDb(new DbConfigInfo
            {
                DbType = DatabaseType.MsSql,
                DbName = string.Empty,
                NickName = saved == null ? string.Empty : saved.NickName,
                Server = model.Server,
                Port = model.Port,
                User = model.User,
                Pwd = model.Password
            });
        }

        /// <summary>
        /// 连接字符串，dbName 为空时连 master
        /// </summary>
        internal static string ConnStr(string dbName)
        {
            MsSqlDBInfo info = GetDBInfo;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = info.Port == 0 ? info.Server : info.Server + "," + info.Port;
            // Both null and empty names select master.
            builder.InitialCatalog = string.IsNullOrEmpty(dbName) ? "master" : dbName;
            builder.UserID = info.User;
            builder.Password = info.Password;
            builder.ConnectTimeout = 5;
            return builder.ConnectionString;
        }

        #endregion

        #region MyConfig

        /// <summary>
        /// MyConfig.xml 所在的文件夹（程序目录下的 Config）
        /// </summary>
        public static string cfgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

        /// <summary>
        /// MyConfig.xml 中某节点的文本，没有时为空
        /// </summary>
        public static string getAppSetting(string nodeName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(cfgPath, "MyConfig.xml"));
                // GetElementsByTagName searches the whole document, so the first element with that
                // name at any depth is used. When there is no match the indexer gives null and the
                // result is empty.
                XmlNode node = doc.GetElementsByTagName(nodeName)[0];
                return node == null ? string.Empty : node.InnerText;
            }
            catch (Exception ex)
            {
                // A missing or malformed file is logged and read as empty, the same as a missing
                // node.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 在 master 中创建备份和恢复用的存储过程：knight_backup @db, @file 与 knight_restore @db, @file
        /// </summary>
        public static bool initDb()
        {
            // CREATE PROCEDURE must be the only statement in its batch, so there are three
            // batches, and && runs them in order and stops at the first failure. WITH INIT
            // overwrites earlier backup sets in the file, and WITH REPLACE lets a restore
            // overwrite an existing database.
            return MsSql.instance.Exec(null, "IF OBJECT_ID(N'dbo.knight_backup', N'P') IS NOT NULL DROP PROCEDURE dbo.knight_backup; IF OBJECT_ID(N'dbo.knight_restore', N'P') IS NOT NULL DROP PROCEDURE dbo.knight_restore") > -1
                && MsSql.instance.Exec(null, "CREATE PROCEDURE dbo.knight_backup @db sysname, @file nvarchar(260) AS BACKUP DATABASE @db TO DISK = @file WITH INIT") > -1
                && MsSql.instance.Exec(null, "CREATE PROCEDURE dbo.knight_restore @db sysname, @file nvarchar(260) AS RESTORE DATABASE @db FROM DISK = @file WITH REPLACE") > -1;
        }

        #endregion
    }
}
