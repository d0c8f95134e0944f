/*
 * Holds the download settings and the record of downloaded files in one XmlDocument, shared
 * through HashCache under the key xmlDoc and loaded from Config\DownloadSettings.xml on first use.
 * Reads and edits go to that in-memory document. Save writes it back while holding a lock on the
 * document, the same lock AppendFileNode holds while it adds File records.
 */
using System;
using System.IO;
using System.Xml;
using Cysafen.Knight.Core.Common;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.ResourcesCenter.ExtendMethod
{
    /// <summary>
    /// 下载设置：程序目录下 Config\DownloadSettings.xml，运行时在 HashCache "xmlDoc" 中（Common.Init 放入）。
    /// &lt;Setting&gt;&lt;set savepath="" installmode="" delsoftwaremode=""/&gt;...&lt;File id="" path=""/&gt;&lt;/Setting&gt;
    /// </summary>
    public class DownloadConfigSet
    {
        private const string PlainXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Setting><set savepath=\"\" installmode=\"\" delsoftwaremode=\"\"/></Setting>";

        #region 设置文档

        private static string FilePath
        {
            get { return Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), "DownloadSettings.xml"); }
        }

        /// <summary>
        /// HashCache 中的设置文档，没有时读取设置文件（没有文件时为空设置）并放入 HashCache
        /// </summary>
        internal static XmlDocument Document
        {
            get
            {
                // A missing cache entry and an entry that is not an XmlDocument both trigger a
                // reload.
                XmlDocument doc = HashCache.Get("xmlDoc") as XmlDocument;
                if (doc == null)
                {
                    doc = new XmlDocument();
                    if (File.Exists(FilePath))
                        doc.Load(FilePath);
                    else
                        doc.LoadXml(PlainXml);
                    HashCache.Add("xmlDoc", doc);
                }
                return doc;
            }
        }

        /// <summary>
        /// set 节点（下载位置、安装方式、删除方式）
        /// </summary>
        internal static XmlElement Setting
        {
            // Null when the loaded file's root has no set child.
            get { return Document.DocumentElement["set"]; }
        }

        /// <summary>
        /// 把设置文档写回设置文件
        /// </summary>
        internal static bool Save()
        {
            try
            {
                XmlDocument doc = Document;
                // Creates the Config folder, so the first save does not fail.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                lock (doc)
                {
                    doc.Save(FilePath);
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

        #endregion

        /// <summary>
        /// 默认的下载位置
        /// </summary>
        public static string GetDefaultPath()
        {
            // An empty string means no location was chosen, and Downloads then uses SoftDownloads
            // under the program directory.
            return Setting.GetAttribute("savepath");
        }

        /// <summary>
        /// 设置默认的下载位置并保存
        /// </summary>
        public static void SetDefaultPath(string path)
        {
            Setting.SetAttribute("savepath", path);
            Save();
        }
    }
}
