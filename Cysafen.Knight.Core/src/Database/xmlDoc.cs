/*
 * Writes a small XML file with the connection details of one site database. Server and port come
 * from the saved MySQL settings when the type is MySql and from the SQL Server settings for any
 * other type.
 */
using System;
using System.IO;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Database
{
    /// <summary>
    /// 站点数据库的配置文件
    /// </summary>
    public static class xmlDoc
    {
        /// <summary>
        /// 在 MyConfig 文件夹（SqlHelper.cfgPath）下生成 数据库名.xml：数据库类型、服务器、端口、库名、用户名、密码
        /// </summary>
        public static bool CreXmlDoc(DatabaseType type, string dbName, string dbUser, string dbPwd)
        {
            try
            {
                string server;
                int port;
                if (type == DatabaseType.MySql)
                {
                    MySqlDBInfo info = MysqlHelper.GetDBInfo;
                    server = info.Server;
                    port = info.Port;
                }
                else
                {
                    MsSqlDBInfo info = SqlHelper.GetDBInfo;
                    server = info.Server;
                    port = info.Port;
                }
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Database");
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(root);
                // The element order is fixed by this table. A MySQL server without a saved port is
                // written as 3306, and an SQL Server one as 0.
                string[,] items = { { "DbType", type.ToString() }, { "Server", server }, { "Port", port.ToString() }, { "DbName", dbName }, { "DbUser", dbUser }, { "DbPwd", dbPwd } };
                for (int i = 0; i < items.GetLength(0); i++)
                {
                    root.AppendChild(doc.CreateElement(items[i, 0])).InnerText = items[i, 1];
                }
                // The folder is created if missing, and an existing file of the same name is
                // overwritten.
                Directory.CreateDirectory(SqlHelper.cfgPath);
                doc.Save(Path.Combine(SqlHelper.cfgPath, dbName + ".xml"));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives false.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }
    }
}
