/*
 * Keeps the MySQL server connection settings in the KnightConfig store and turns them into
 * connection strings for MySql. The server entry is the MySQL record with an empty DbName.
 * GetDBInfo reads it each time it is called and fills unset fields with defaults, while SetDBInfo
 * writes it back under the same key. IniDb installs two stored procedures in the mysql schema
 * through MySql.instance.
 */
using System;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Entity;
using MySqlConnector;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// MySQL 连接配置（保存在 KnightConfig 中）与服务器初始化
    /// </summary>
    public static class MysqlHelper
    {
        #region 连接配置

        private static DbConfigInfo Saved
        {
            // An empty DbName marks the server-wide entry, which keeps it apart from other MySQL
            // records; the result is null when none is saved.
            get { return new KnightConfig.KnightConfig().GetDbList().Find(d => d.DbType == DatabaseType.MySql && d.DbName == string.Empty); }
        }

        /// <summary>
        /// 连接配置，未保存的项取默认值（127.0.0.1:3306，root）
        /// </summary>
        public static MySqlDBInfo GetDBInfo
        {
            get
            {
                // A missing entry behaves like one with every field empty, so all the defaults
                // below apply.
                DbConfigInfo info = Saved ?? new DbConfigInfo();
                return new MySqlDBInfo
                {
                    Server = string.IsNullOrEmpty(info.Server) ? "127.0.0.1" : info.Server,
                    Port = info.Port == 0 ? 3306 : info.Port,
                    User = string.IsNullOrEmpty(info.User) ? "root" : info.User,
                    Password = info.Pwd ?? string.Empty
                };
            }
        }

        /// <summary>
        /// 保存连接配置
        /// </summary>
        public static bool SetDBInfo(MySqlDBInfo model)
        {
            DbConfigInfo saved = Saved;
            // DbType and an empty DbName are the key that Saved looks for, and the stored NickName
            // is carried over because the model has none.
            return new KnightConfig.KnightConfig().UpdateDb(new DbConfigInfo
            {
                DbType = DatabaseType.MySql,
                DbName = string.Empty,
                NickName = saved == null ? string.Empty : saved.NickName,
                Server = model.Server,
                Port = model.Port,
                User = model.User,
                Pwd = model.Password
            });
        }

        /// <summary>
        /// 把新密码保存到连接配置
        /// </summary>
        public static bool ResetPWD(string pwd)
        {
            MySqlDBInfo info = GetDBInfo;
            info.Password = pwd;
            return SetDBInfo(info);
        }

        /// <summary>
        /// 连接字符串，dbName 为空时不指定数据库
        /// </summary>
        internal static string ConnStr(string dbName)
        {
            MySqlDBInfo info = GetDBInfo;
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = info.Server;
            builder.Port = (uint)info.Port;
            builder.UserID = info.User;
            builder.Password = info.Password;
            builder.Database = dbName ?? string.Empty;
            builder.SslMode = MySqlSslMode.None;
            // This lets statements use @knight_sql and other user variables, which MySqlConnector
            // would otherwise treat as missing parameters.
            builder.AllowUserVariables = true;
            // The timeout is in seconds, so an unreachable server fails after five seconds.
            builder.ConnectionTimeout = 5;
            return builder.ConnectionString;
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 创建备份和恢复用的存储过程：mysql.knight_backup(库, 备份库) 把库的表复制到备份库（先删除重建），
        /// mysql.knight_restore(备份库, 库) 反过来复制
        /// </summary>
        public static bool IniDb()
        {
            // Table and database names cannot be parameters, so each statement inside the
            // procedures is built with CONCAT and run through PREPARE and EXECUTE.
            const string exec = "SET @knight_sql = {0}; PREPARE knight_st FROM @knight_sql; EXECUTE knight_st; DEALLOCATE PREPARE knight_st;";
            // knight_backup drops and recreates dst, then walks the base tables of src with a
            // cursor, copying the structure with CREATE TABLE LIKE and the rows with INSERT
            // SELECT. The NOT FOUND handler sets done to end the loop, and views are skipped by
            // the BASE TABLE filter. knight_restore is knight_backup with the arguments swapped,
            // so a restore also drops its target first.
            string sql = "DROP PROCEDURE IF EXISTS mysql.knight_backup;"
                + "CREATE PROCEDURE mysql.knight_backup(IN src VARCHAR(64), IN dst VARCHAR(64)) BEGIN "
                + "DECLARE done INT DEFAULT 0; DECLARE t VARCHAR(64);"
                + "DECLARE cur CURSOR FOR SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = src AND TABLE_TYPE = 'BASE TABLE';"
                + "DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;"
                + string.Format(exec, "CONCAT('DROP DATABASE IF EXISTS `', dst, '`')")
                + string.Format(exec, "CONCAT('CREATE DATABASE `', dst, '`')")
                + "OPEN cur; copy: LOOP FETCH cur INTO t; IF done THEN LEAVE copy; END IF;"
                + string.Format(exec, "CONCAT('CREATE TABLE `', dst, '`.`', t, '` LIKE `', src, '`.`', t, '`')")
                + string.Format(exec, "CONCAT('INSERT INTO `', dst, '`.`', t, '` SELECT * FROM `', src, '`.`', t, '`')")
                + "END LOOP; CLOSE cur; END;"
                + "DROP PROCEDURE IF EXISTS mysql.knight_restore;"
                + "CREATE PROCEDURE mysql.knight_restore(IN bak VARCHAR(64), IN db VARCHAR(64)) BEGIN CALL mysql.knight_backup(bak, db); END";
            // The whole script is sent as one batch, and the method returns true unless Exec
            // reports -1.
            return MySql.instance.Exec(null, sql) > -1;
        }

        #endregion
    }
}
