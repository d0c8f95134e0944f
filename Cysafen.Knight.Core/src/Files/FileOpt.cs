/*
 * Wraps one file path, created only through GetInstance, and reads the file version from the
 * file's version resource.
 */
using System;
using System.Diagnostics;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Files
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class FileOpt
    {
        private readonly string _path;

        private FileOpt(string path)
        {
            _path = path;
        }

        /// <summary>
        /// 取得某个文件的操作对象
        /// </summary>
        public static FileOpt GetInstance(string path)
        {
            // Each call returns a new instance; nothing is shared or cached.
            return new FileOpt(path);
        }

        /// <summary>
        /// exe 或 dll 的文件版本，读不到时为空
        /// </summary>
        public string GetVersion()
        {
            try
            {
                // FileVersion is null when the file has no version resource; that case and any
                // exception, which is logged, both give an empty string.
                return FileVersionInfo.GetVersionInfo(_path).FileVersion ?? string.Empty;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }
    }
}
