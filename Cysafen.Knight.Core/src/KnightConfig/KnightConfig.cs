/*
 * Keeps the core's own settings in Config\KnightConfig.xml under the program directory, and
 * rereads the whole file on every call rather than caching it. A read walks Environment, then the
 * section element, then the key attribute. An edit creates any missing Environment or section
 * element through Node, sets the attribute and writes the file back. Failures in either direction
 * are logged and become an empty string or false, so callers never see an exception.
 */
using System;
using System.IO;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.KnightConfig
{
    /// <summary>
    /// 核心自己的配置文件：程序目录下 Config\KnightConfig.xml。
    /// 环境配置保存在 &lt;Environment&gt; 下，每节一个元素，每个键一个属性。
    /// </summary>
    public partial class KnightConfig
    {
        private readonly string _path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), "KnightConfig.xml");

        #region 配置文件

        /// <summary>
        /// A missing file yields an in-memory document with only an empty KnightConfig root, so
        /// callers can always use DocumentElement; the file itself is created only by Save.
        /// </summary>
        protected XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(_path))
            {
                doc.Load(_path);
            }
            else
            {
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><KnightConfig />");
            }
            return doc;
        }

        protected void Save(XmlDocument doc)
        {
            // Creates the Config folder first, so the first save on a fresh install does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            doc.Save(_path);
        }

        /// <summary>
        /// 根元素下的子元素，没有时创建
        /// </summary>
        protected XmlElement Node(XmlDocument doc, XmlElement parent, string name)
        {
            // The indexer returns only the first direct child with that name, so any later
            // duplicates are ignored.
            XmlElement node = parent[name];
            if (node == null)
            {
                node = doc.CreateElement(name);
                parent.AppendChild(node);
            }
            return node;
        }

        #endregion

        #region 环境配置

        public string GetEnvironmentConfig(string section, string key)
        {
            try
            {
                XmlElement env = Load().DocumentElement["Environment"];
                XmlElement node = env == null ? null : env[section];
                // GetAttribute gives an empty string for a missing key, so a missing section, a
                // missing key and a key set to empty all read the same.
                return node == null ? string.Empty : node.GetAttribute(key);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 修改环境配置，没有该项时添加
        /// </summary>
        public bool EditEnvironmentConfig(string section, string key, string value)
        {
            try
            {
                XmlDocument doc = Load();
                // Example: ("ResourcesCenter", "Url", "x") on an empty root produces
                // <Environment><ResourcesCenter Url="x"/></Environment>; a second call only
                // replaces the attribute.
                Node(doc, Node(doc, doc.DocumentElement, "Environment"), section).SetAttribute(key, value);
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

        public bool InsertEnvironmentConfig(string section, string key, string value)
        {
            return EditEnvironmentConfig(section, key, value);
        }

        #endregion
    }
}
