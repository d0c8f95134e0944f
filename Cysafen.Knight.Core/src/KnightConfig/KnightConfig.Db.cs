/*
 * Keeps database settings as attributes of Database elements under a Databases element, one
 * element per DbType and DbName pair. DbNode finds the matching element or appends a new one, so
 * the update methods add and change entries the same way. GetDbList rebuilds DbConfigInfo objects
 * from the attributes, and GetDBStr turns the MySql server entry into a connection string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.KnightConfig
{
    /// <summary>
    /// 数据库配置：&lt;Databases&gt; 下每条配置一个 &lt;Database&gt; 元素，以 DbType 和 DbName 区分
    /// </summary>
    public partial class KnightConfig
    {
        #region 数据库配置

        /// <summary>
        /// 添加或修改一条数据库配置
        /// </summary>
        public bool UpdateDb(DbConfigInfo info)
        {
            try
            {
                XmlDocument doc = Load();
                XmlElement node = DbNode(doc, info.DbType, info.DbName);
                // DbType and DbName form the key and are set only when DbNode creates the element;
                // null strings are stored as empty attributes.
                node.SetAttribute("Server", info.Server ?? string.Empty);
                node.SetAttribute("Port", info.Port.ToString());
                node.SetAttribute("User", info.User ?? string.Empty);
                node.SetAttribute("Pwd", info.Pwd ?? string.Empty);
                node.SetAttribute("NickName", info.NickName ?? string.Empty);
                Save(doc);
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
        /// 所有数据库配置
        /// </summary>
        public List<DbConfigInfo> GetDbList()
        {
            List<DbConfigInfo> list = new List<DbConfigInfo>();
            // Unlike the update methods, this method does not catch failures, including Enum.Parse
            // on an unknown DbType.
            XmlElement dbs = Load().DocumentElement["Databases"];
            if (dbs == null)
            {
                return list;
            }
            foreach (XmlElement node in dbs.GetElementsByTagName("Database"))
            {
                int port;
                // A missing or non-numeric Port becomes 0, because TryParse sets port to 0 on
                // failure.
                int.TryParse(node.GetAttribute("Port"), out port);
                list.Add(new DbConfigInfo
                {
                    DbType = (DatabaseType)Enum.Parse(typeof(DatabaseType), node.GetAttribute("DbType")),
                    DbName = node.GetAttribute("DbName"),
                    Server = node.GetAttribute("Server"),
                    Port = port,
                    User = node.GetAttribute("User"),
                    Pwd = node.GetAttribute("Pwd"),
                    NickName = node.GetAttribute("NickName")
                });
            }
            return list;
        }

        /// <summary>
        /// 已保存的 MySQL 服务器连接字符串，未配置时为空
        /// </summary>
        public string GetDBStr()
        {
            // An element with no DbName attribute also matches, since GetAttribute returns an
            // empty string for it; the first MySql match is used.
            DbConfigInfo info = GetDbList().Find(d => d.DbType == DatabaseType.MySql && d.DbName == string.Empty);
            if (info == null)
            {
                return string.Empty;
            }
            // For example, server db1, port 3306 and user root give Server=db1;Port=3306;User
            // Id=root;Password= followed by the stored value.
            return string.Format("Server={0};Port={1};User Id={2};Password={3}", info.Server, info.Port, info.User, info.Pwd);
        }

        /// <summary>
        /// 修改数据库服务器连接配置中的用户名和密码
        /// </summary>
        /// <param name="type">数据库类型（MySQL、MSSQL）</param>
        public bool UpdateConfigDBUserName(string type, string user, string pwd)
        {
            try
            {
                XmlDocument doc = Load();
                // The type name is parsed ignoring case, so mysql selects MySql; an unknown name
                // throws, is logged, and the method returns false.
                XmlElement node = DbNode(doc, (DatabaseType)Enum.Parse(typeof(DatabaseType), type, true), string.Empty);
                node.SetAttribute("User", user);
                node.SetAttribute("Pwd", pwd);
                Save(doc);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        private XmlElement DbNode(XmlDocument doc, DatabaseType type, string dbName)
        {
            XmlElement dbs = Node(doc, doc.DocumentElement, "Databases");
            foreach (XmlElement item in dbs.GetElementsByTagName("Database"))
            {
                // DbType is compared case-sensitively with the enum name, and a null dbName is
                // treated as empty, which selects the server entry.
                if (item.GetAttribute("DbType") == type.ToString() && item.GetAttribute("DbName") == (dbName ?? string.Empty))
                {
                    return item;
                }
            }
            XmlElement node = doc.CreateElement("Database");
            node.SetAttribute("DbType", type.ToString());
            node.SetAttribute("DbName", dbName ?? string.Empty);
            dbs.AppendChild(node);
            return node;
        }

        #endregion
    }
}
