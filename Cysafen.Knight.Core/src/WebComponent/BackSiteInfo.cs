/*
 * Keeps a backup of site settings as one XML file per server type. Init creates or empties the
 * file with a WebSites or ApacheSites root element. Back adds or replaces one Site element whose
 * children hold the values in IisFields order. RestoreSiteInfo reads every Site back into a
 * DataTable whose columns are whatever child names it finds. Errors are logged and reported as
 * false or as a partial table.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// 站点信息的备份：path 处的 XML 文件，每个站点一个 Site 元素，每项信息一个子元素；同名站点再备份时替换
    /// </summary>
    public static class BackSiteInfo
    {
        #region 备份

        /// <summary>IIS 站点信息的各项</summary>
        private static readonly string[] IisFields = { "Name", "SiteDir", "SiteLogDir", "Domain", "Port", "SiteStatus", "DefDoc", "BandLimit", "ConnLimit", "isSingleAppPool", "NetVer" };

        /// <summary>
        /// 备份IIS站点信息
        /// </summary>
        public static bool backSiteInfo(string path, string Name, string SiteDir, string SiteLogDir, string Domain, string Port, string SiteStatus
            , string DefDoc, string BandLimit, string ConnLimit, string isSingleAppPool, string NetVer)
        {
            // The values must stay in IisFields order, since Back names each element by its
            // position.
            return Back(path, "WebSites", new string[] { Name, SiteDir, SiteLogDir, Domain, Port, SiteStatus, DefDoc, BandLimit, ConnLimit, isSingleAppPool, NetVer });
        }

        /// <summary>
        /// 备份Apache站点信息（IIS 各项中的前七项）
        /// </summary>
        public static bool backApacheSiteInfo(string path, string Name, string SiteDir, string SiteLogDir, string Domain, string Port, string SiteStatus
            , string DefDoc)
        {
            // The seven Apache values line up with the first seven IisFields names, so both
            // backups share element names and differ only in the root.
            return Back(path, "ApacheSites", new string[] { Name, SiteDir, SiteLogDir, Domain, Port, SiteStatus, DefDoc });
        }

        private static bool Back(string path, string root, string[] values)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // An existing file is loaded with its own root kept, whatever its name. Otherwise
                // a bare root is created, without an XML declaration.
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    doc.AppendChild(doc.CreateElement(root));
                }
                foreach (XmlNode old in doc.DocumentElement.SelectNodes("Site"))
                {
                    // Every earlier Site with the same Name is removed, so that name appears only
                    // once after the call.
                    if (old["Name"] != null && old["Name"].InnerText == values[0])
                    {
                        doc.DocumentElement.RemoveChild(old);
                    }
                }
                XmlElement site = doc.CreateElement("Site");
                for (int i = 0; i < values.Length; i++)
                {
                    // Null values are stored as empty elements, so every field element is present.
                    site.AppendChild(doc.CreateElement(IisFields[i])).InnerText = values[i] ?? string.Empty;
                }
                doc.DocumentElement.AppendChild(site);
                // The whole document is written back on every call.
                doc.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion

        #region 还原

        /// <summary>
        /// 读出备份的站点信息：每个站点一行，每项一列
        /// </summary>
        public static DataTable RestoreSiteInfo(string path)
        {
            DataTable table = new DataTable("Site");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlNode site in doc.DocumentElement.SelectNodes("Site"))
                {
                    DataRow row = table.NewRow();
                    // A column is added the first time a child name is seen. Rows that lack a
                    // field added by another site hold DBNull in that column.
                    foreach (XmlNode item in site.ChildNodes)
                    {
                        if (!table.Columns.Contains(item.Name))
                        {
                            table.Columns.Add(item.Name);
                        }
                        row[item.Name] = item.InnerText;
                    }
                    table.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed file is logged, and the table built so far is returned,
                // possibly with no rows.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return table;
        }

        #endregion

        #region 初始化

        /// <summary>
        /// IIS 备份初始化：新建（清空）备份文件
        /// </summary>
        public static bool InitWebSiteBack(string path)
        {
            return Init(path, "WebSites");
        }

        /// <summary>
        /// Apache 备份初始化
        /// </summary>
        public static bool InitApacheBack(string path)
        {
            return Init(path, "ApacheSites");
        }

        private static bool Init(string path, string root)
        {
            try
            {
                // GetFullPath resolves a relative path first, so GetDirectoryName has a folder to
                // create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement(root));
                // Saving overwrites any existing backup, so all earlier Site entries are lost.
                doc.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
