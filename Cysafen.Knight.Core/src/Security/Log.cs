/*
 * Keeps a plain-text trail of security actions, separate from the log4net log, by appending
 * timestamped lines and returning the whole file on request. One static lock orders appends and
 * reads within this process.
 */
using System;
using System.IO;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 安全策略操作日志：程序目录下 Log\Security.log，每条一行，带时间
    /// </summary>
    public class Log
    {
        private static readonly object _lock = new object();

        private static string LogFilePath
        {
            get { return Path.Combine(Logs.LogPath, "Security.log"); }
        }

        /// <summary>
        /// 追加一条日志
        /// </summary>
        public static void Append(string str)
        {
            try
            {
                lock (_lock)
                {
                    // Creates the log folder on each append, so the first entry succeeds.
                    Directory.CreateDirectory(Logs.LogPath);
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + str + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        /// <summary>
        /// 全部日志（没有时为空串）
        /// </summary>
        public static string GetLogs()
        {
            lock (_lock)
            {
                // Unlike Append, this method does not catch an I/O error, so it reaches the
                // caller.
                return File.Exists(LogFilePath) ? File.ReadAllText(LogFilePath) : string.Empty;
            }
        }
    }
}
