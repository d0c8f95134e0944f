/*
 * Edits the daemon's ini as a list of text lines. Each public operation loads the whole file,
 * changes lines with the section and key helpers, and writes everything back through Save. Users
 * are identified by the name before the first | of their domain entry, ignoring case, and the
 * domain list is rewritten with consecutive numbers after every change. When the install path or
 * file cannot be read, readers return empty results and writers return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Ftp
{
    /// <summary>
    /// Ftp服务器（Serv-U 6.x）管理：用户保存在安装目录下的 ServUDaemon.ini 中。
    /// [Domain1] 节按 User1、User2… 列出域内用户（"名称|1|0"），每个用户一节 [USER=名称|1]，
    /// 含 Password、HomeDir、DiskQuota（启用|最大字节|已用字节）、Access1（目录|权限）等键。
    /// 写入后置 [GLOBAL] ReloadSettings=True，守护进程据此重新读取该文件。
    /// 安装目录取自服务 Serv-U 在注册表中的 ImagePath。
    /// </summary>
    public class FtpManager
    {
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\Serv-U";
        private const string Domain = "Domain1";
        /// <summary>
        /// Bytes per megabyte, used to convert DiskQuota in both directions; because it is a long,
        /// diskQuota * MB cannot overflow int, e.g. 4096 MB gives 4294967296.
        /// </summary>
        private const long MB = 1048576;

        #region 单例

        /// <summary>
        /// Eagerly created single instance with no fields; each call reloads the ini from disk, so
        /// nothing is cached between calls.
        /// </summary>
        private static readonly FtpManager instance = new FtpManager();

        public static FtpManager Instance
        {
            get { return instance; }
        }

        #endregion

        #region 服务

        /// <summary>
        /// Ftp服务是否存在：安装目录下有守护进程的 ini
        /// </summary>
        public bool Exist()
        {
            string path = GetPath();
            // Both the registry entry and the ini file must exist; a registry entry whose folder
            // lacks the ini counts as not installed.
            return !string.IsNullOrEmpty(path) && File.Exists(IniPath(path));
        }

        /// <summary>
        /// Ftp安装目录，没有安装时为空串
        /// </summary>
        public string GetPath()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ServiceKey))
                {
                    string image = key == null ? null : key.GetValue("ImagePath") as string;
                    if (string.IsNullOrEmpty(image))
                    {
                        return string.Empty;
                    }
                    // "\"C:\Program Files\Serv-U\ServUDaemon.exe\" -service" gives "C:\Program Files\Serv-U".
                    if (image.StartsWith("\""))
                    {
                        // Keeps the text between the opening quote and the next quote; with no
                        // closing quote, IndexOf returns -1, Substring throws, and the catch
                        // returns an empty string.
                        image = image.Substring(1, image.IndexOf('"', 1) - 1);
                    }
                    // Cuts at the last slash or backslash, so an unquoted C:\ServU\Daemon.exe
                    // gives C:\ServU; a value with no separator gives an empty string through
                    // Math.Max.
                    return image.Substring(0, Math.Max(0, image.LastIndexOfAny(new char[] { '\\', '/' })));
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 已安装的版本号（ini 中 [GLOBAL] 的 Version），没有时为空串
        /// </summary>
        public string GetVersion()
        {
            List<string> lines = Load();
            return lines == null ? string.Empty : GetValue(lines, "GLOBAL", "Version");
        }

        #endregion

        #region 用户

        /// <summary>
        /// 域内的全部Ftp用户
        /// </summary>
        public List<FtpUser> GetUser()
        {
            List<FtpUser> users = new List<FtpUser>();
            List<string> lines = Load();
            if (lines == null)
            {
                return users;
            }
            foreach (string entry in DomainUsers(lines))
            {
                string name = entry.Split('|')[0];
                string section = UserSection(name);
                // A missing DiskQuota key gives an empty string, which splits into one element and
                // so yields a quota of 0.
                string[] quota = GetValue(lines, section, "DiskQuota").Split('|');
                // The quota is reported in whole MB only when its first field is 1, e.g.
                // 1|104857600|0 gives 100; any other value gives 0. Password is the stored salted
                // hash, not the clear text.
                users.Add(new FtpUser()
                {
                    UserName = name,
                    Password = GetValue(lines, section, "Password"),
                    DiskQuota = quota.Length > 1 && quota[0] == "1" ? (int)(long.Parse(quota[1]) / MB) : 0,
                    DocumentRoot = GetValue(lines, section, "HomeDir")
                });
            }
            return users;
        }

        /// <summary>
        /// 用户是否存在（不区分大小写）
        /// </summary>
        public bool ExistUser(string userName)
        {
            List<string> lines = Load();
            return lines != null && IndexOfUser(DomainUsers(lines), userName) > -1;
        }

        /// <summary>
        /// 添加Ftp用户，用户名已存在时返回false
        /// </summary>
        /// <param name="diskQuota">磁盘配额，单位MB，0为不限制</param>
        /// <param name="documentRoot">主目录，没有时创建</param>
        public bool AddFTPUser(string user, string pwd, int diskQuota, string documentRoot)
        {
            List<string> lines = Load();
            if (lines == null || string.IsNullOrEmpty(user))
            {
                return false;
            }
            List<string> users = DomainUsers(lines);
            if (IndexOfUser(users, user) > -1)
            {
                return false;
            }
            // The new entry goes last, so after renumbering it becomes User(n+1) when there are n
            // existing users.
            users.Add(user + "|1|0");
            SetDomainUsers(lines, users);
            string section = UserSection(user);
            SetValue(lines, section, "Password", HashPassword(pwd));
            SetValue(lines, section, "RelPaths", "1");
            SetValue(lines, section, "TimeOut", "600");
            SetUserDir(lines, section, diskQuota, documentRoot);
            return Save(lines, documentRoot);
        }

        /// <summary>
        /// 删除Ftp用户
        /// </summary>
        public bool DelFTPUser(string user)
        {
            List<string> lines = Load();
            if (lines == null)
            {
                return false;
            }
            List<string> users = DomainUsers(lines);
            int index = IndexOfUser(users, user);
            if (index < 0)
            {
                return false;
            }
            // The section name comes from the stored entry, not the argument. Removing the entry
            // and rewriting the list closes the gap, e.g. deleting User2 of three renames User3 to
            // User2.
            RemoveSection(lines, UserSection(users[index].Split('|')[0]));
            users.RemoveAt(index);
            SetDomainUsers(lines, users);
            return Save(lines, null);
        }

        /// <summary>
        /// 修改Ftp用户：改名、密码（为空时不变）、配额和主目录。原用户不存在或新名称已被别的用户占用时返回false
        /// </summary>
        public bool AlterFTPUser(string oldName, string newName, string pwd, int diskQuota, string documentRoot)
        {
            List<string> lines = Load();
            if (lines == null || string.IsNullOrEmpty(newName))
            {
                return false;
            }
            List<string> users = DomainUsers(lines);
            int index = IndexOfUser(users, oldName);
            int other = IndexOfUser(users, newName);
            // The check other == index allows keeping the same name or changing only its case.
            if (index < 0 || (other > -1 && other != index))
            {
                return false;
            }
            string[] entry = users[index].Split('|');
            // Fails before any change when the listed user has no section, so nothing is saved.
            int start = SectionStart(lines, UserSection(entry[0]));
            if (start < 0)
            {
                return false;
            }
            // Only the header line is renamed, and all keys under it stay; SetUserDir then
            // overwrites HomeDir, DiskQuota and Access1.
            lines[start] = "[" + UserSection(newName) + "]";
            entry[0] = newName;
            users[index] = string.Join("|", entry);
            SetDomainUsers(lines, users);
            string section = UserSection(newName);
            // An empty or null password keeps the stored hash.
            if (!string.IsNullOrEmpty(pwd))
            {
                SetValue(lines, section, "Password", HashPassword(pwd));
            }
            SetUserDir(lines, section, diskQuota, documentRoot);
            return Save(lines, documentRoot);
        }

        #endregion

        #region 备份还原

        /// <summary>
        /// 把守护进程的 ini 备份到指定文件
        /// </summary>
        public bool FtpBack(string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Overwrites an existing backup file; the source is the live ini at the current
                // install path.
                File.Copy(IniPath(GetPath()), path, true);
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
        /// 用备份文件还原守护进程的 ini，并让守护进程重新读取
        /// </summary>
        public bool FtpRestore(string path)
        {
            try
            {
                // The backup's lines replace the whole ini, and the reload flag is set along the
                // way, so user changes made since the backup are lost.
                return Save(new List<string>(File.ReadAllLines(path, Encoding.Default)), null);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion

        #region ini

        private static string IniPath(string path)
        {
            return Path.Combine(path, "ServUDaemon.ini");
        }

        private static string UserSection(string name)
        {
            // Gives the section name for a user, e.g. bob gives USER=bob|1; section lookups ignore
            // case.
            return "USER=" + name + "|1";
        }

        /// <summary>
        /// 读取 ini 的各行；没有安装或读取失败时为null
        /// </summary>
        private List<string> Load()
        {
            try
            {
                string path = GetPath();
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                // Encoding.Default is used for both reading and writing, so text keeps the same
                // encoding through Load and Save.
                return new List<string>(File.ReadAllLines(IniPath(path), Encoding.Default));
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 写回 ini 并通知守护进程重新读取；给了主目录时先创建它
        /// </summary>
        private bool Save(List<string> lines, string documentRoot)
        {
            try
            {
                // The home directory is created before the ini is written; if creating it throws,
                // the ini is left unchanged and false is returned.
                if (!string.IsNullOrEmpty(documentRoot))
                {
                    Directory.CreateDirectory(documentRoot);
                }
                SetValue(lines, "GLOBAL", "ReloadSettings", "True");
                File.WriteAllLines(IniPath(GetPath()), lines.ToArray(), Encoding.Default);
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
        /// 主目录、访问权限和配额（保留已用字节数）
        /// </summary>
        private static void SetUserDir(List<string> lines, string section, int diskQuota, string documentRoot)
        {
            string[] old = GetValue(lines, section, "DiskQuota").Split('|');
            // The used-bytes field of an existing quota is carried over; a new user starts at 0.
            string used = old.Length > 2 ? old[2] : "0";
            SetValue(lines, section, "HomeDir", documentRoot);
            // For example, 100 gives 1|104857600|used, while 0 or a negative value gives 0|0|used.
            SetValue(lines, section, "DiskQuota", diskQuota > 0 ? "1|" + (diskQuota * MB) + "|" + used : "0|0|" + used);
            SetValue(lines, section, "Access1", documentRoot + "|RWAMLCDP");
        }

        /// <summary>
        /// Serv-U 的密码散列：两个随机小写字母作盐，后接 MD5(盐 + 密码) 的大写十六进制
        /// </summary>
        private static string HashPassword(string pwd)
        {
            Random random = new Random();
            // Random.Next(26) returns 0 to 25, so each salt character is a to z.
            string salt = new string(new char[] { (char)('a' + random.Next(26)), (char)('a' + random.Next(26)) });
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(salt + pwd));
                // BitConverter gives hyphen-separated byte pairs; removing the hyphens leaves 32
                // uppercase hex digits, so the stored value is 34 characters long.
                return salt + BitConverter.ToString(hash).Replace("-", "");
            }
        }

        private static int SectionStart(List<string> lines, string section)
        {
            return lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int SectionEnd(List<string> lines, int start)
        {
            // The next line starting with [ after leading spaces ends the section; without one,
            // the section runs to the end of the list. The result is an exclusive bound.
            int end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
            return end < 0 ? lines.Count : end;
        }

        private static int KeyIndex(List<string> lines, int start, string key)
        {
            int end = SectionEnd(lines, start);
            for (int i = start + 1; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                // eq > 0 skips lines with no = or starting with =; the first key that matches
                // after trimming, ignoring case, wins.
                if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static string GetValue(List<string> lines, string section, string key)
        {
            int start = SectionStart(lines, section);
            int index = start < 0 ? -1 : KeyIndex(lines, start, key);
            // Returns the value after the first =, trimmed; a missing section or key also gives an
            // empty string, which callers cannot tell apart from an empty value.
            return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 修改键值，没有该键时加在节末，没有该节时加在文件末
        /// </summary>
        private static void SetValue(List<string> lines, string section, string key, string value)
        {
            int start = SectionStart(lines, section);
            if (start < 0)
            {
                if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                {
                    lines.Add(string.Empty);
                }
                lines.Add("[" + section + "]");
                start = lines.Count - 1;
            }
            int index = KeyIndex(lines, start, key);
            if (index < 0)
            {
                // 加在节内最后一个非空行之后，节间的空行留在原处
                index = SectionEnd(lines, start);
                // For [S], a=1, blank, [T], SectionEnd points at [T], the loop steps back to the
                // blank line, and the new key lands right after a=1.
                while (index - 1 > start && lines[index - 1].Trim().Length == 0)
                {
                    index--;
                }
                lines.Insert(index, key + "=" + value);
            }
            else
            {
                lines[index] = key + "=" + value;
            }
        }

        private static void RemoveSection(List<string> lines, string section)
        {
            int start = SectionStart(lines, section);
            if (start > -1)
            {
                lines.RemoveRange(start, SectionEnd(lines, start) - start);
            }
        }

        /// <summary>
        /// [Domain1] 中 User1、User2… 的值（"名称|1|0"），按序号
        /// </summary>
        private static List<string> DomainUsers(List<string> lines)
        {
            List<string> users = new List<string>();
            // Stops at the first missing or empty UserN, so entries after a gap are not returned.
            for (int i = 1; ; i++)
            {
                string value = GetValue(lines, Domain, "User" + i);
                if (value.Length == 0)
                {
                    return users;
                }
                users.Add(value);
            }
        }

        /// <summary>
        /// 重写 [Domain1] 的用户列表，序号从1连续编排（守护进程读到第一个缺号为止）
        /// </summary>
        private static void SetDomainUsers(List<string> lines, List<string> users)
        {
            int start = SectionStart(lines, Domain);
            // Walks the Domain1 body backwards so RemoveAt does not shift lines still to be
            // visited; when the section is missing, the loop does not run and SetValue creates the
            // section below.
            for (int i = start < 0 ? -1 : SectionEnd(lines, start) - 1; i > start; i--)
            {
                if (Regex.IsMatch(lines[i], @"^\s*User\d+\s*=", RegexOptions.IgnoreCase))
                {
                    lines.RemoveAt(i);
                }
            }
            for (int i = 0; i < users.Count; i++)
            {
                // With the old keys gone, each SetValue appends at the section end, giving User1
                // to Usern in list order.
                SetValue(lines, Domain, "User" + (i + 1), users[i]);
            }
        }

        private static int IndexOfUser(List<string> users, string name)
        {
            // Compares only the text before the first |, ignoring case; a null name matches
            // nothing.
            return users.FindIndex(u => u.Split('|')[0].Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
