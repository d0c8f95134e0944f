/*
 * Downloads resource-center software over HTTP, one file per call, and records where each file
 * landed. SoftDownload runs on the calling thread and registers a DownloadTask under the software
 * Id. PauseSoftDownload, ResumeSoftDownload and StopSoftDownload reach that task from other
 * threads through the same dictionary, which is locked on every access. Progress and outcome go
 * out through GlobalEvent.SetMsg. Finished paths are kept as File elements in the shared
 * DownloadConfigSet document, which reaches disk only when SaveXml or another save runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Cysafen.Knight.Core.ResourcesCenter.ExtendMethod;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.ResourcesCenter
{
    /// <summary>
    /// 资源中心的软件下载。每个下载在调用它的线程上进行（线程名为软件Id），进度和结果写入该线程的 GlobalEvent 消息；
    /// 下载好的文件记在下载设置的 File 节点中（见 DownloadConfigSet）。
    /// </summary>
    public class Downloads
    {
        /// <summary>
        /// 资源中心地址（即 ResourcesCenter.GetResourceCenter()），软件文件为 地址?id=软件Id；
        /// KnightConfig 的 ResourcesCenter/Url 设置时用它
        /// </summary>
        private const string ResourceCenter = "http://download.example/SoftList.aspx";

        /// <summary>
        /// Keyed by software Id, which is also the name the pause, resume and stop methods take; it
        /// holds only downloads that are still running.
        /// </summary>
        private readonly Dictionary<string, DownloadTask> _tasks = new Dictionary<string, DownloadTask>();

        /// <summary>
        /// 一个下载线程的控制：暂停/继续、停止
        /// </summary>
        private class DownloadTask
        {
            /// <summary>
            /// Starts signaled so a new download runs at once; Reset pauses it at the next chunk
            /// and Set lets it continue.
            /// </summary>
            public readonly ManualResetEvent Running = new ManualResetEvent(true);
            /// <summary>
            /// Volatile, so the download thread sees a stop set on another thread without taking a
            /// lock.
            /// </summary>
            public volatile bool Stopped;
        }

        #region 下载

        /// <summary>
        /// 在当前线程下载软件到默认下载位置，文件以软件Id命名
        /// </summary>
        public void SoftDownload(string softId)
        {
            DownloadTask task = new DownloadTask();
            lock (_tasks)
            {
                // A second call for the same Id replaces the entry, so the controls reach the
                // newest download.
                _tasks[softId] = task;
            }
            string file = null, part = null;
            try
            {
                string url = new KnightConfig.KnightConfig().GetEnvironmentConfig("ResourcesCenter", "Url");
                // An empty configured Url falls back to the built-in address; the Id is escaped,
                // so "a b" is sent as id=a%20b.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create((string.IsNullOrEmpty(url) ? ResourceCenter : url) + "?id=" + Uri.EscapeDataString(softId));
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    string dir = DownloadConfigSet.GetDefaultPath();
                    if (string.IsNullOrEmpty(dir))
                        dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoftDownloads");
                    Directory.CreateDirectory(dir);
                    // 先写入本任务自己的临时文件：重新开始同一软件的下载时，被停止的旧任务不会碰到新任务的文件
                    file = Path.Combine(dir, softId + Extension(response.Headers["Content-Disposition"]));
                    part = file + "." + Guid.NewGuid().ToString("N") + ".part";
                    using (FileStream output = File.Create(part))
                    {
                        byte[] buffer = new byte[8192];
                        long total = response.ContentLength, done = 0;
                        int n;
                        while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // A non-blocking check: when paused, the download reports it and
                            // blocks until a resume or a stop sets the event.
                            if (!task.Running.WaitOne(0))
                            {
                                GlobalEvent.SetMsg("暂停下载");
                                task.Running.WaitOne();
                            }
                            // Checked after the wait, so a stop issued while paused ends the loop
                            // at once; the chunk just read is dropped.
                            if (task.Stopped)
                                break;
                            output.Write(buffer, 0, n);
                            done += n;
                            // ContentLength is -1 when the server sends no length, and progress
                            // then falls back to a byte count; with 500 of 2000 bytes done it
                            // reports 25%.
                            GlobalEvent.SetMsg(total > 0 ? string.Format("正在下载：{0}%", done * 100 / total) : string.Format("正在下载：{0}字节", done));
                        }
                    }
                }
                // The streams are closed by this point, so the part file can be deleted or
                // renamed.
                if (task.Stopped)
                {
                    File.Delete(part);
                    GlobalEvent.SetMsg("停止下载");
                }
                else
                {
                    // Any earlier file with the same name is replaced; File.Delete does nothing
                    // when it is absent.
                    File.Delete(file);
                    File.Move(part, file);
                    AppendFileNode(softId, file);
                    GlobalEvent.SetMsg("下载完成：" + file);
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                // part is still null when the failure came before the file name was known.
                if (part != null)
                    File.Delete(part);
                GlobalEvent.SetMsg("下载失败：" + ex.Message);
            }
            finally
            {
                lock (_tasks)
                {
                    DownloadTask current;
                    // Removes the entry only if it is still this call's task, so an older download
                    // that was replaced or stopped does not remove a newer one for the same Id.
                    if (_tasks.TryGetValue(softId, out current) && current == task)
                        _tasks.Remove(softId);
                }
            }
        }

        /// <summary>
        /// 服务器给出的文件名（Content-Disposition 的 filename）的扩展名，没有时为空
        /// </summary>
        private static string Extension(string disposition)
        {
            int i = disposition == null ? -1 : disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            // 9 is the length of "filename="; quotes, spaces and semicolons around the name are
            // trimmed before the extension is taken.
            return i < 0 ? string.Empty : Path.GetExtension(disposition.Substring(i + 9).Trim('"', ' ', ';'));
        }

        private DownloadTask FindTask(string thName)
        {
            lock (_tasks)
            {
                DownloadTask task;
                return _tasks.TryGetValue(thName, out task) ? task : null;
            }
        }

        /// <summary>
        /// 暂停下载，没有该下载线程时返回false
        /// </summary>
        public bool PauseSoftDownload(string thName)
        {
            DownloadTask task = FindTask(thName);
            // Reset and Set report success, so the result is false only when no running download
            // has that name, including one that has already finished.
            return task != null && task.Running.Reset();
        }

        /// <summary>
        /// 继续下载，没有该下载线程时返回false
        /// </summary>
        public bool ResumeSoftDownload(string thName)
        {
            DownloadTask task = FindTask(thName);
            return task != null && task.Running.Set();
        }

        /// <summary>
        /// 停止下载（已下载的部分删除），没有该下载线程时返回false
        /// </summary>
        public bool StopSoftDownload(string thName)
        {
            DownloadTask task;
            lock (_tasks)
            {
                if (!_tasks.TryGetValue(thName, out task))
                    return false;
                // Removed under the lock, so a second stop for the same name returns false; the
                // thread is then woken so that a paused download also sees the stop.
                _tasks.Remove(thName);
            }
            task.Stopped = true;
            task.Running.Set();
            return true;
        }

        /// <summary>
        /// 停止所有的下载
        /// </summary>
        public bool StopSoftDownloads()
        {
            string[] names;
            lock (_tasks)
            {
                names = new string[_tasks.Count];
                // The names are copied first because StopSoftDownload removes entries and takes
                // the lock itself.
                _tasks.Keys.CopyTo(names, 0);
            }
            foreach (string name in names)
                StopSoftDownload(name);
            return true;
        }

        #endregion

        #region 下载设置

        /// <summary>
        /// 下载设置（set 节点：savepath 下载位置、installmode 是否立即安装、delsoftwaremode 是否删除）
        /// </summary>
        public string GetDownloadSettings()
        {
            return DownloadConfigSet.Setting.OuterXml;
        }

        /// <summary>
        /// 修改下载设置并保存
        /// </summary>
        public void SetDownloadSettings(string defaultPath, string isInstall, string isDelete)
        {
            // Changes the cached document and then saves it; the values are stored exactly as
            // given.
            XmlElement set = DownloadConfigSet.Setting;
            set.SetAttribute("savepath", defaultPath);
            set.SetAttribute("installmode", isInstall);
            set.SetAttribute("delsoftwaremode", isDelete);
            SaveXml();
        }

        /// <summary>
        /// 运行下载好的安装程序，等它结束；删除方式为 true 时之后删除安装文件
        /// </summary>
        public string SoftInstallStart(string id)
        {
            string path = GetPathById(id);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return "安装文件不存在";
            try
            {
                // Process.Start may return null when no new process is started, and then nothing
                // is awaited; otherwise this blocks until the installer exits.
                using (Process p = Process.Start(path))
                {
                    if (p != null)
                        p.WaitForExit();
                }
                // Only the text true, in any letter case, deletes the installer.
                if (string.Equals(DownloadConfigSet.Setting.GetAttribute("delsoftwaremode"), "true", StringComparison.OrdinalIgnoreCase))
                    File.Delete(path);
                return "安装完成";
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return ex.Message;
            }
        }

        #endregion

        #region File 节点

        private static XmlElement FileNode(string id)
        {
            // GetElementsByTagName searches all descendants, and the first File element with a
            // matching id wins.
            foreach (XmlElement node in DownloadConfigSet.Document.DocumentElement.GetElementsByTagName("File"))
            {
                if (node.GetAttribute("id") == id)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// 软件Id对应的文件路径，没有时为空
        /// </summary>
        public string GetPathById(string id)
        {
            XmlElement node = FileNode(id);
            return node == null ? string.Empty : node.GetAttribute("path");
        }

        /// <summary>
        /// 记下软件Id对应的文件路径（已有该Id时改为新的路径）
        /// </summary>
        public void AppendFileNode(string id, string path)
        {
            XmlDocument doc = DownloadConfigSet.Document;
            // Locks the document, the same lock DownloadConfigSet.Save takes, so a save never
            // writes while a node is being added.
            lock (doc)
            {
                XmlElement node = FileNode(id);
                if (node == null)
                {
                    node = doc.CreateElement("File");
                    node.SetAttribute("id", id);
                    doc.DocumentElement.AppendChild(node);
                }
                node.SetAttribute("path", path);
            }
        }

        /// <summary>
        /// 保存下载设置文件
        /// </summary>
        public void SaveXml()
        {
            DownloadConfigSet.Save();
        }

        #endregion
    }
}
