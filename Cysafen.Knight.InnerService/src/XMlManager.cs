/*
 * Keeps a list of created sites as Site elements with Time, SiteName and SiteUrl attributes in
 * SiteManager.xml under the application base directory. Every public method loads the whole file,
 * works on it in memory, and saves it again when it changes. Each method catches every exception,
 * writes only its message to the error log, and does not rethrow, so callers cannot tell whether a
 * write happened.
 */
using System;
using System.IO;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// 新建网站的列表：Web 应用目录下的 SiteManager.xml，每个网站一个 Site 元素（Time、SiteName、SiteUrl）
    /// </summary>
    public static class XMlManager
    {
        private static string XmlPath
        {
            // Recomputed on each access from the AppDomain base directory, so the file sits beside
            // the hosting application.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiteManager.xml"); }
        }

        /// <summary>
        /// A missing file yields an empty SiteManager root, so callers can append or search without
        /// special-casing the first write; the file itself only appears when a caller saves.
        /// </summary>
        private static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(XmlPath))
            {
                doc.Load(XmlPath);
            }
            else
            {
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><SiteManager />");
            }
            return doc;
        }

        /// <summary>
        /// 新建网站信息加入列表
        /// </summary>
        public static void AddSiteManager(string Time, string SiteName, string SiteUrl)
        {
            try
            {
                XmlDocument doc = Load();
                XmlElement site = doc.CreateElement("Site");
                site.SetAttribute("Time", Time);
                site.SetAttribute("SiteName", SiteName);
                site.SetAttribute("SiteUrl", SiteUrl);
                // Appends without checking for an existing SiteName, so the same name can appear
                // more than once.
                doc.DocumentElement.AppendChild(site);
                // Rewrites the whole file, creating it on the first add.
                doc.Save(XmlPath);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        /// <summary>
        /// 列表中名为 UISiteName 的网站改为新的时间、名称和地址
        /// </summary>
        public static void UpdateSiteManager(string Time, string SiteName, string SiteUrl, string UISiteName)
        {
            try
            {
                XmlDocument doc = Load();
                // Only direct Site children of the root are searched, and every one whose SiteName
                // equals UISiteName is changed, so duplicates are all updated.
                foreach (XmlElement site in doc.DocumentElement.SelectNodes("Site"))
                {
                    if (site.GetAttribute("SiteName") == UISiteName)
                    {
                        site.SetAttribute("Time", Time);
                        site.SetAttribute("SiteName", SiteName);
                        site.SetAttribute("SiteUrl", SiteUrl);
                    }
                }
                // Saved even when no site matched, which also creates the file if it was missing.
                doc.Save(XmlPath);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        /// <summary>
        /// 网站列表的 XML 文本
        /// </summary>
        public static string ReadSiteManager()
        {
            try
            {
                // When the file does not exist this returns the empty SiteManager document text
                // rather than an empty string.
                return Load().OuterXml;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                // An empty string means the file could not be read or parsed.
                return string.Empty;
            }
        }
    }
}
