/*
 * Stores scheduled backup tasks as serialized Backup elements under a Backups element of the
 * configuration document. Reads deserialize every Backup element and filter in memory. Every
 * change goes through EditBackup, which finds the element whose Id child matches, inserts the
 * newly serialized task in its place or at the end, removes the old one and saves. Updates
 * therefore work on deserialized copies that are written back whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.KnightConfig
{
    /// <summary>
    /// 定时备份任务列表：&lt;Backups&gt; 下每个任务一个 &lt;Backup&gt; 元素
    /// </summary>
    public partial class KnightConfig
    {
        #region 备份列表

        /// <summary>
        /// Built once and reused; the XmlRootAttribute names the element Backup instead of the type
        /// name, matching the tag searched for below.
        /// </summary>
        private static readonly XmlSerializer BackupXml = new XmlSerializer(typeof(TimingBackupInfo), new XmlRootAttribute("Backup"));

        /// <summary>
        /// 所有备份任务
        /// </summary>
        public List<TimingBackupInfo> GetBackUpList()
        {
            return GetBackUpList(-1, -1, -1, -1);
        }

        /// <summary>
        /// 按编号、IsBackup、State、Type 筛选备份任务，-1 表示不限
        /// </summary>
        public List<TimingBackupInfo> GetBackUpList(int id, int isBackup, int state, int type)
        {
            List<TimingBackupInfo> list = new List<TimingBackupInfo>();
            try
            {
                XmlElement backups = Load().DocumentElement["Backups"];
                if (backups == null)
                {
                    return list;
                }
                // Searches all descendants of Backups. An element that fails to deserialize ends
                // the loop through the outer catch, and the tasks read so far are returned.
                foreach (XmlElement node in backups.GetElementsByTagName("Backup"))
                {
                    TimingBackupInfo info = (TimingBackupInfo)BackupXml.Deserialize(new XmlNodeReader(node));
                    // A value of -1 turns a filter off, e.g. (-1, -1, 0, -1) returns every task
                    // whose State is 0.
                    if ((id == -1 || info.Id == id) && (isBackup == -1 || info.IsBackup == isBackup)
                        && (state == -1 || info.State == state) && (type == -1 || info.Type == type))
                    {
                        list.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 某编号的备份任务（没有时为空列表）
        /// </summary>
        public List<TimingBackupInfo> GetSingleInfo(int id)
        {
            return GetBackUpList(id, -1, -1, -1);
        }

        /// <summary>
        /// 添加备份任务，编号取现有最大编号加一
        /// </summary>
        public bool AddBackup(TimingBackupInfo model)
        {
            int id = 0;
            foreach (TimingBackupInfo item in GetBackUpList())
            {
                // For ids 3 and 7 the new task gets 8; with no tasks it gets 1.
                id = Math.Max(id, item.Id);
            }
            model.Id = id + 1;
            // Passing -1 as the id makes EditBackup append rather than replace.
            return EditBackup(-1, model);
        }

        /// <summary>
        /// 标记为已备份（IsBackup = 2）
        /// </summary>
        public bool UpdateBackupIsBakup(int id)
        {
            return UpdateBackup(id, info => info.IsBackup = 2);
        }

        /// <summary>
        /// 停用任务（State = 1）
        /// </summary>
        public bool UpdateBackupState(int id)
        {
            return UpdateBackup(id, info => info.State = 1);
        }

        /// <summary>
        /// 按编号整条替换
        /// </summary>
        public bool UpdateBackupInfo(TimingBackupInfo model)
        {
            return EditBackup(model.Id, model);
        }

        public bool DeleteBackup(int id)
        {
            return EditBackup(id, null);
        }

        private bool UpdateBackup(int id, Action<TimingBackupInfo> change)
        {
            // Works on the first deserialized copy with that id; the lambda changes only that
            // copy, which is then written back whole.
            IList<TimingBackupInfo> list = GetSingleInfo(id);
            if (list.Count == 0)
            {
                return false;
            }
            change(list[0]);
            return EditBackup(id, list[0]);
        }

        /// <summary>
        /// 替换（model 为 null 时删除）编号为 id 的任务，id 为 -1 时添加；没有该编号时返回 false
        /// </summary>
        private bool EditBackup(int id, TimingBackupInfo model)
        {
            try
            {
                XmlDocument doc = Load();
                XmlElement backups = Node(doc, doc.DocumentElement, "Backups");
                XmlElement old = null;
                foreach (XmlElement node in backups.GetElementsByTagName("Backup"))
                {
                    // Compares the Id child's text with id.ToString(); the loop does not stop at a
                    // match, so with duplicate ids the last one is replaced.
                    if (node["Id"] != null && node["Id"].InnerText == id.ToString())
                    {
                        old = node;
                    }
                }
                // For -1, old stays null unless some element carries Id -1, in which case that
                // element is replaced.
                if (id != -1 && old == null)
                {
                    return false;
                }
                if (model != null)
                {
                    StringWriter text = new StringWriter();
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps the xsi and xsd
                    // declarations off the element.
                    ns.Add(string.Empty, string.Empty);
                    BackupXml.Serialize(text, model, ns);
                    XmlDocument item = new XmlDocument();
                    item.LoadXml(text.ToString());
                    // The task is parsed in its own document and imported, because nodes cannot
                    // move between documents. It is inserted before the old element so it keeps
                    // its position; InsertBefore with null appends.
                    backups.InsertBefore(doc.ImportNode(item.DocumentElement, true), old);
                }
                if (old != null)
                {
                    // The old element is removed only after insertion, so it can still serve as
                    // the reference node.
                    backups.RemoveChild(old);
                }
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

        #endregion
    }
}
