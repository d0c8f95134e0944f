/*
 * Reads and changes MySQL server-level facts through one shared instance. The installation folder
 * is derived from the path of the registered MySQL service, and the listen port is read from and
 * written to my.ini in that folder using a single regex. Queries for the version, data folder,
 * tables and users go through MySql.instance. Column turns table and user results into string
 * lists, keeping null for a failed query apart from an empty result. ResetPassword changes the
 * server password and the saved connection settings together.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// MySQL 服务器管理：安装路径、版本、监听端口（my.ini）、密码，库中的表和用户
    /// </summary>
    public class MySqlManager
    {
        private static readonly MySqlManager _instance = new MySqlManager();

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static MySqlManager Instance
        {
            get { return _instance; }
        }

        private MySqlManager() { }

        #region 服务器

        /// <summary>
        /// MySQL 安装路径：MySQL 服务程序（bin\mysqld）的上一级目录，未安装时为空
        /// </summary>
        public string GetRootPath()
        {
            try
            {
                string image = DataBaseUtility.ServiceImagePath(MySql.ServiceName);
                if (string.IsNullOrEmpty(image))
                {
                    return string.Empty;
                }
                // A quoted path ends at the next quote and an unquoted one at the first space, so
                // "C:\mysql\bin\mysqld.exe" --defaults-file=x gives C:\mysql\bin\mysqld.exe. Two
                // GetDirectoryName calls then give C:\mysql.
                string exe = image.StartsWith("\"") ? image.Substring(1, image.IndexOf('"', 1) - 1) : image.Split(' ')[0];
                return Path.GetDirectoryName(Path.GetDirectoryName(exe));
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 服务器版本
        /// </summary>
        public string GetVersion()
        {
            return Convert.ToString(MySql.instance.Scalar(null, "SELECT VERSION()"));
        }

        /// <summary>
        /// Multiline makes ^ match at every line start, so the pattern finds port = N lines
        /// anywhere in the file, in any case, and captures the digits.
        /// </summary>
        private static readonly Regex PortLine = new Regex(@"^\s*port\s*=\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private string IniPath
        {
            // The path is recomputed on every access, and with an empty root path it is just
            // my.ini, relative to the current directory.
            get { return Path.Combine(GetRootPath(), "my.ini"); }
        }

        /// <summary>
        /// 设置 my.ini 中的监听端口（重启 MySQL 后生效）
        /// </summary>
        public bool ResetListenPort(int port)
        {
            try
            {
                string ini = File.ReadAllText(IniPath);
                // Every matching port line is rewritten, and if none exists a port line is
                // inserted right after a [mysqld] header line. If there is neither, the text is
                // written back unchanged and true is still returned.
                ini = PortLine.IsMatch(ini) ? PortLine.Replace(ini, "port=" + port)
                    : Regex.Replace(ini, @"^\[mysqld\]\s*$", "[mysqld]" + Environment.NewLine + "port=" + port, RegexOptions.Multiline);
                File.WriteAllText(IniPath, ini);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// my.ini 中的监听端口，未设置时为默认的 3306，读不到 my.ini 时为 0
        /// </summary>
        public int GetListenPort()
        {
            try
            {
                Match m = PortLine.Match(File.ReadAllText(IniPath));
                // Only the first match counts, and a number too large for int makes Parse throw,
                // which is logged and gives 0.
                return m.Success ? int.Parse(m.Groups[1].Value) : 3306;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 修改连接配置中用户的密码，并保存到连接配置
        /// </summary>
        public bool ResetPassword(string pwd)
        {
            // The server is changed first and the saved setting only if that succeeded, so the
            // saved settings never hold a password the server refused.
            return MySql.instance.ModifyDBPassword(MysqlHelper.GetDBInfo.User, pwd) && MysqlHelper.ResetPWD(pwd);
        }

        #endregion

        #region 数据库

        /// <summary>
        /// 数据库中的表，失败返回 null
        /// </summary>
        public ArrayList getTableList(string dbName)
        {
            DataSet ds = MySql.instance.Query(null, "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @p0 ORDER BY TABLE_NAME", dbName);
            return Column(ds);
        }

        /// <summary>
        /// 数据文件目录
        /// </summary>
        public string getDbPath()
        {
            return Convert.ToString(MySql.instance.Scalar(null, "SELECT @@datadir"));
        }

        /// <summary>
        /// 目录（含子目录）中文件的总大小（字节），目录不存在时为 0
        /// </summary>
        public long GetDirectoryLength(string dirPath)
        {
            long length = 0;
            if (Directory.Exists(dirPath))
            {
                foreach (string file in Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories))
                {
                    // Exceptions such as a folder that cannot be read are not caught here and
                    // reach the caller.
                    length += new FileInfo(file).Length;
                }
            }
            return length;
        }

        /// <summary>
        /// 有该数据库权限的用户，失败返回 null
        /// </summary>
        public ArrayList GetDbUser(string dbName)
        {
            // DISTINCT is needed because mysql.db can hold one row per user and host.
            DataSet ds = MySql.instance.Query(null, "SELECT DISTINCT User FROM mysql.db WHERE Db = @p0 ORDER BY User", dbName);
            return Column(ds);
        }

        private static ArrayList Column(DataSet ds)
        {
            if (ds == null)
            {
                return null;
            }
            ArrayList list = new ArrayList();
            // Only the first column of the first table is read, and zero rows give an empty list,
            // not null.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(Convert.ToString(row[0]));
            }
            return list;
        }

        #endregion
    }
}
