/*
 * Zips a folder into a named archive under a target folder, creating the target folder and
 * replacing an older archive of the same name, and logs any failure and returns false instead of
 * throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Files
{
    /// <summary>
    /// 文件夹备份
    /// </summary>
    public static class FileBak
    {
        /// <summary>
        /// 把文件夹 frompath 压缩为 topath 下的 strname.zip（已有时覆盖）
        /// </summary>
        public static bool fileBak(string strname, string frompath, string topath)
        {
            try
            {
                Directory.CreateDirectory(topath);
                string zip = Path.Combine(topath, strname + ".zip");
                // CreateFromDirectory throws if the zip already exists, so any old archive is
                // removed first; File.Delete does nothing for a missing file.
                File.Delete(zip);
                ZipFile.CreateFromDirectory(frompath, zip);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }
    }
}
