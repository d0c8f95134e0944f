/*
 * Edits php.ini in place as a list of lines. Every public call reloads the file, finds its key
 * with a case-insensitive regex, then changes or appends a line and writes the whole file back.
 * Reads see only active lines, not those starting with ;. Writes reuse an active line first, then
 * a commented one, and otherwise append. Load returns null after logging any read error, and every
 * caller turns that into false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// PHP设置：读写PHP目录下的 php.ini（上传大小、是否允许上传、扩展、Zend）
    /// </summary>
    public class PhpManager
    {
        private readonly string _iniPath;

        /// <param name="phpRootPath">PHP所在目录（php.ini 所在处）</param>
        public PhpManager(string phpRootPath)
        {
            // A null folder gives plain php.ini, resolved against the current directory.
            _iniPath = Path.Combine(phpRootPath ?? string.Empty, "php.ini");
        }

        #region 上传

        /// <summary>
        /// 设置允许上传文件的大小
        /// </summary>
        /// <param name="size">单位MB</param>
        public bool SetMaxUploadFileSize(int size)
        {
            // size is taken as megabytes, so 8 writes upload_max_filesize = 8M.
            return SetValue("upload_max_filesize", size + "M");
        }

        /// <summary>
        /// 允许上传文件的大小，如 "2M"；没有设置时为空串
        /// </summary>
        public string GetMaxUploadFileSize()
        {
            List<string> lines = Load();
            // A read error and a missing key both give an empty string.
            return lines == null ? string.Empty : GetValue(lines, "upload_max_filesize");
        }

        /// <summary>
        /// 是否允许上传文件（file_uploads，未设置时PHP默认允许）
        /// </summary>
        public bool FileUpload()
        {
            List<string> lines = Load();
            if (lines == null)
            {
                return false;
            }
            string value = GetValue(lines, "file_uploads");
            // Only on, 1, true or yes in any case count as allowed, so Off or 0 give false; an
            // unreadable file also gives false.
            return value.Length == 0 || Regex.IsMatch(value, "^(on|1|true|yes)$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 设置是否允许上传文件
        /// </summary>
        public bool FileUpload(bool open)
        {
            return SetValue("file_uploads", open ? "On" : "Off");
        }

        #endregion

        #region 扩展

        /// <summary>
        /// 开启或关闭扩展：去掉或加上 extension=php_xxx.dll 行前的分号，没有该行时开启则添加
        /// </summary>
        public bool PhpExtendSetting(PhpExtend extend, bool open)
        {
            List<string> lines = Load();
            if (lines == null)
            {
                return false;
            }
            // Matches the extension's line whether it is active, commented with ;, or quoted. The
            // enum value's name is the file stem, so the line written is extension=<name>.dll.
            Regex line = new Regex(@"^\s*;?\s*extension\s*=\s*""?" + extend + @"\.dll""?\s*$", RegexOptions.IgnoreCase);
            int index = lines.FindIndex(l => line.IsMatch(l));
            string text = (open ? "" : ";") + "extension=" + extend + ".dll";
            // Only the first matching line changes; closing an extension that has no line adds
            // nothing, though the file is still rewritten.
            if (index > -1)
            {
                lines[index] = text;
            }
            else if (open)
            {
                lines.Add(text);
            }
            return Save(lines);
        }

        #endregion

        #region Zend

        /// <summary>
        /// 是否装有Zend（php.ini 中有生效的 zend_extension 或 zend_extension_ts 行）
        /// </summary>
        public bool ZendExist()
        {
            return ZendExtension().Length > 0;
        }

        /// <summary>
        /// Zend所在目录："...\ZendOptimizer-3.3.3\lib\ZendExtensionManager.dll" 给出 "...\ZendOptimizer-3.3.3"
        /// </summary>
        public string ZendPath()
        {
            string path = ZendExtension();
            // Cuts at the last \ or /, then drops a trailing lib folder. A value with no
            // separator, or no Zend line at all, gives an empty string because Math.Max turns -1
            // into 0.
            path = path.Substring(0, Math.Max(0, path.LastIndexOfAny(new char[] { '\\', '/' })));
            return Regex.Replace(path, @"[\\/]lib$", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Zend版本：Zend目录名中的版本号，如 "ZendOptimizer-3.3.3" 给出 "3.3.3"；没有时为空串
        /// </summary>
        public string ZendVersion()
        {
            // At least one dot is needed at the end of the folder name: a name ending in -3 gives
            // an empty string, one ending in -3.3 gives 3.3.
            return Regex.Match(ZendPath(), @"\d+(\.\d+)+$").Value;
        }

        private string ZendExtension()
        {
            List<string> lines = Load();
            if (lines == null)
            {
                return string.Empty;
            }
            // The _ts key is tried first; looking up zend_extension never picks up a
            // zend_extension_ts line, since the underscore is neither whitespace nor =.
            string value = GetValue(lines, "zend_extension_ts");
            return value.Length > 0 ? value : GetValue(lines, "zend_extension");
        }

        #endregion

        #region php.ini

        private List<string> Load()
        {
            try
            {
                // Encoding.Default is the system ANSI code page, and Save writes with the same
                // encoding so unchanged lines keep their bytes.
                return new List<string>(File.ReadAllLines(_iniPath, Encoding.Default));
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }

        private bool Save(List<string> lines)
        {
            try
            {
                File.WriteAllLines(_iniPath, lines.ToArray(), Encoding.Default);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 生效（未注释）的设置值，去掉行尾注释和引号；没有时为空串
        /// </summary>
        private static string GetValue(List<string> lines, string key)
        {
            // Only uncommented lines match, the value stops at the first ;, and the first active
            // line wins: 'upload_max_filesize = "8M" ; note' gives 8M.
            Regex line = new Regex(@"^\s*" + key + @"\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            foreach (string l in lines)
            {
                Match m = line.Match(l);
                if (m.Success)
                {
                    return m.Groups[1].Value.Trim().Trim('"');
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 设置值：改写生效的行，没有时改写被注释的行，都没有时加在文件末
        /// </summary>
        private bool SetValue(string key, string value)
        {
            List<string> lines = Load();
            if (lines == null)
            {
                return false;
            }
            // The key must be followed by optional spaces and =, so file_uploads does not match a
            // file_uploads_x line. The active line is preferred over a commented example of the
            // same key.
            int index = lines.FindIndex(l => Regex.IsMatch(l, @"^\s*" + key + @"\s*=", RegexOptions.IgnoreCase));
            if (index < 0)
            {
                index = lines.FindIndex(l => Regex.IsMatch(l, @"^\s*;\s*" + key + @"\s*=", RegexOptions.IgnoreCase));
            }
            if (index < 0)
            {
                // Appended as 'key = value' at the end of the file.
                lines.Add(key + " = " + value);
            }
            else
            {
                lines[index] = key + " = " + value;
            }
            return Save(lines);
        }

        #endregion
    }
}
