/*
 * Appends timestamped lines to one log file per LogFile value under the program's Log folder, and
 * callers create an instance only to write.
 */
using System;
using System.IO;

namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 日志种类，每种一个文件。
    /// </summary>
    public enum LogFile
    {
        /// <summary>
        /// The value's name becomes the file name, so Error goes to Error.log.
        /// </summary>
        Error,
        Common
    }

    /// <summary>
    /// 简单的文本日志：程序目录下 Log\{种类}.log，每条一行，带时间。
    /// </summary>
    public class Logs
    {
        private static readonly object _lock = new object();

        public static string LogPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"); }
        }

        public void WriteLog(LogFile logFile, string message)
        {
            // Errors while writing are swallowed, so logging from inside catch blocks never
            // throws.
            try
            {
                // The lock is static, so writes from every instance in the process happen one at a
                // time.
                lock (_lock)
                {
                    Directory.CreateDirectory(LogPath);
                    File.AppendAllText(Path.Combine(LogPath, logFile.ToString() + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
