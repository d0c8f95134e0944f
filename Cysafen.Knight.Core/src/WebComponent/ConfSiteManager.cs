/*
 * Manages web sites kept as marked blocks in a text server configuration file. Each block runs
 * from a "#Site=name" line to a matching "#End=name" line, and a stopped site keeps its block with
 * every inner line prefixed by '#'. Every change goes through Edit, which reads all lines under a
 * shared lock and lets a callback change the list; it writes the file and calls Reload only when
 * the callback returns true. Find locates a block, Inner returns its uncommented lines and whether
 * it runs, and Commented and Marked turn lines back into file form. Derived classes supply the
 * file, directive names, port patterns, block content, insert position and reload.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// 配置文件中的站点管理（Apache 的 httpd.conf、Nginx 的 nginx.conf）。
    /// 每个站点是以 "#Site=名称" 与 "#End=名称" 两行标记的一段；停止的站点留在文件中，段内各行以 # 注释掉。
    /// </summary>
    public abstract class ConfSiteManager : WebSvrSites
    {
        #region 各服务器的差异

        /// <summary>配置文件路径</summary>
        protected abstract string ConfFile { get; }
        /// <summary>默认文档指令（DirectoryIndex / index）</summary>
        protected abstract string DefDocDirective { get; }
        /// <summary>含服务端口的各种行的正则，{0} 为端口；第一组是端口前的部分，第一个正则是监听端口</summary>
        protected abstract string[] PortPatterns { get; }
        /// <summary>站点段的内容（不含标记行）；old 为修改前的段，可带过来其中的设置</summary>
        protected abstract List<string> SiteBlock(WebSiteInfo site, List<string> old);
        /// <summary>新站点段插入的位置</summary>
        protected abstract int InsertAt(List<string> lines);
        /// <summary>写入站点前对配置的准备（监听端口等）</summary>
        protected virtual void Prepare(List<string> lines, WebSiteInfo site) { }
        /// <summary>让运行中的服务器重新读取配置</summary>
        protected abstract void Reload();

        #endregion

        #region 端口

        /// <summary>
        /// Returns the port from the first non-commented line that matches the first port pattern.
        /// When there is no such line, or on any read or parse error (which is logged), the result
        /// is 80.
        /// </summary>
        public int SvrPort()
        {
            try
            {
                // {0} is filled with a capturing group of digits, so group 1 is the pattern's own
                // text before the port and group 2 is the port number read below.
                Regex listen = new Regex(string.Format(PortPatterns[0], @"(\d+)"), RegexOptions.IgnoreCase);
                foreach (string line in Read())
                {
                    Match m = listen.Match(line);
                    // The regex alone would also match commented lines, such as those inside
                    // stopped site blocks, so lines starting with '#' after leading whitespace are
                    // skipped.
                    if (m.Success && !line.TrimStart().StartsWith("#"))
                    {
                        return int.Parse(m.Groups[2].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            // 没有监听端口时为 80
            return 80;
        }

        /// <summary>
        /// 修改服务端口：原端口的监听行，以及在原端口上的站点，都改到新端口
        /// </summary>
        public bool SvrPortEdt(int Port)
        {
            // The callback always returns true, so the file is written and Reload runs even when
            // no line held the old port.
            return Edit(lines =>
            {
                // Read takes the same lock again on this thread, which C# locks allow. When no
                // listen line exists, old is 80.
                int old = SvrPort();
                for (int i = 0; i < lines.Count; i++)
                {
                    foreach (string pattern in PortPatterns)
                    {
                        // Each line passes through every pattern with the old port as a literal,
                        // keeping group 1 and putting the new port after it. For example, with old
                        // 80 and Port 8080, a line whose group 1 captured "Listen " becomes
                        // "Listen 8080". Commented lines in stopped sites are changed too.
                        lines[i] = Regex.Replace(lines[i], string.Format(pattern, old), "${1}" + Port, RegexOptions.IgnoreCase);
                    }
                }
                return true;
            });
        }

        #endregion

        #region 默认文档

        /// <summary>
        /// Reads the default document list from the directive that lies outside every site block.
        /// The result is empty when there is no such directive or on error.
        /// </summary>
        public string GetDefDoc()
        {
            try
            {
                List<string> lines = Read();
                int i = FindDefDoc(lines);
                // Value strips the directive name, a trailing semicolon and quotes, leaving only
                // the document list.
                return i < 0 ? string.Empty : Value(lines[i], DefDocDirective);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 修改服务器的默认文档（站点段之外的那一行），多个以空格隔开
        /// </summary>
        public bool SvrDefDocEdt(string DefPage)
        {
            return Edit(lines =>
            {
                int i = FindDefDoc(lines);
                string line = Directive(DefDocDirective, DefPage);
                if (i < 0)
                {
                    // With no directive outside the site blocks, a new line goes at the derived
                    // class's insert position, with the site indentation.
                    lines.Insert(InsertAt(lines), InsertIndent + line);
                }
                else
                {
                    // Keeps the old line's leading whitespace and replaces the rest. For example,
                    // "    DirectoryIndex index.html" with DefPage "index.php" becomes "
                    // DirectoryIndex index.php" under the default Directive form.
                    lines[i] = lines[i].Substring(0, lines[i].Length - lines[i].TrimStart().Length) + line.Trim();
                }
                return true;
            });
        }

        /// <summary>
        /// Scans top-down, tracking whether the current line is inside a site block. Returns the
        /// index of the first directive line outside every block, or -1.
        /// </summary>
        private int FindDefDoc(List<string> lines)
        {
            Regex directive = new Regex(@"^\s*" + DefDocDirective + @"\s", RegexOptions.IgnoreCase);
            string site = null;
            for (int i = 0; i < lines.Count; i++)
            {
                // A "#Site=" line sets the current site name, a "#End=" line clears it, and any
                // other line keeps it. Marker lines therefore never count as being outside a
                // block.
                site = Marker(lines[i], "#Site=") ?? (Marker(lines[i], "#End=") != null ? null : site);
                if (site == null && directive.IsMatch(lines[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region 站点管理

        /// <summary>
        /// Adds a new running site. Returns false when a block with that name already exists.
        /// </summary>
        public bool WebSiteCrt(WebSiteInfo site)
        {
            return Edit(lines =>
            {
                int start, end;
                if (Find(lines, site.Name, out start, out end))
                {
                    return false;
                }
                // Directories are created and Prepare runs before the block is inserted, so
                // InsertAt sees any lines Prepare added.
                Ready(lines, site);
                // The new block starts from an empty old list, since there is no earlier block to
                // carry settings from.
                lines.InsertRange(InsertAt(lines), Marked(site, SiteBlock(site, new List<string>()), true));
                return true;
            });
        }

        /// <summary>
        /// Removes the whole block, both marker lines included. Returns false when the site is not
        /// found.
        /// </summary>
        public bool WebSiteDel(string name)
        {
            return Edit(lines =>
            {
                int start, end;
                if (!Find(lines, name, out start, out end))
                {
                    return false;
                }
                // end - start + 1 covers the "#Site=" line, the inner lines and the "#End=" line.
                lines.RemoveRange(start, end - start + 1);
                return true;
            });
        }

        /// <summary>
        /// 修改站点：按新信息重写站点段，运行状态不变
        /// </summary>
        public bool WebSiteEdt(WebSiteInfo site, string oldName)
        {
            return Edit(lines =>
            {
                int start, end, other, otherEnd;
                // 站点不存在，或新名称已是另一个站点
                if (!Find(lines, oldName, out start, out end)
                    || (site.Name != oldName && Find(lines, site.Name, out other, out otherEnd)))
                {
                    return false;
                }
                bool run;
                // The old content is read before Ready, so SiteBlock can carry settings over from
                // the current block. run keeps the site's running state.
                List<string> old = Inner(lines, start, end, out run);
                Ready(lines, site);
                // 准备时可能在站点段之前加了行
                Find(lines, oldName, out start, out end);
                // Inserting again at the same start keeps the block in its place in the file, even
                // when the name changes.
                lines.RemoveRange(start, end - start + 1);
                lines.InsertRange(start, Marked(site, SiteBlock(site, old), run));
                return true;
            });
        }

        /// <summary>
        /// 启动（去掉注释）或停止（注释掉）站点
        /// </summary>
        public bool WebSiteStatus(string Name, bool isRun)
        {
            // Only the inner lines change; the marker lines stay as they are.
            return Edit(lines =>
            {
                int start, end;
                if (!Find(lines, Name, out start, out end))
                {
                    return false;
                }
                bool run;
                List<string> block = Inner(lines, start, end, out run);
                // Inner removes one leading '#' and Commented adds it back when stopping. Stopping
                // an already stopped site, or starting a running one, therefore leaves the block
                // unchanged.
                lines.RemoveRange(start + 1, end - start - 1);
                lines.InsertRange(start + 1, Commented(block, isRun));
                return true;
            });
        }

        /// <summary>
        /// Collects names from every "#Site=" line in file order. On error, whatever was collected
        /// before it is returned.
        /// </summary>
        public ArrayList Sites()
        {
            ArrayList sites = new ArrayList();
            try
            {
                foreach (string line in Read())
                {
                    string name = Marker(line, "#Site=");
                    if (name != null)
                    {
                        sites.Add(name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return sites;
        }

        /// <summary>
        /// 站点信息，站点不存在时为 null
        /// </summary>
        public WebSiteInfo SiteInfo(string Name)
        {
            try
            {
                List<string> lines = Read();
                int start, end;
                // A block whose "#Site=" line has no matching "#End=" after it is treated as
                // missing.
                if (!Find(lines, Name, out start, out end))
                {
                    return null;
                }
                bool run;
                List<string> block = Inner(lines, start, end, out run);
                WebSiteInfo site = new WebSiteInfo();
                site.Name = Name;
                // SiteStatus comes from the block's comment state, not from the running server.
                site.SiteStatus = run;
                site.NetVer = string.Empty;
                Parse(site, block);
                return site;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }

        /// <summary>从站点段读出目录、域名、端口、默认文档、日志目录</summary>
        protected abstract void Parse(WebSiteInfo site, List<string> block);

        /// <summary>
        /// Reads the whole file through Sites on every call. Names match exactly and
        /// case-sensitively.
        /// </summary>
        public bool SiteExist(string Name)
        {
            return Sites().Contains(Name);
        }

        /// <summary>
        /// 暂停站点：只支持IIS操作
        /// </summary>
        public bool SitePause(string name)
        {
            // Always fails for servers configured through a file, after setting the message for
            // the caller.
            GlobalEvent.SetMsg("只支持IIS操作");
            return false;
        }

        /// <summary>
        /// 站点的日志目录
        /// </summary>
        public string GetLogPath(string name)
        {
            // Empty when the site is missing or could not be read.
            WebSiteInfo site = SiteInfo(name);
            return site == null ? string.Empty : site.SiteLogDir;
        }

        /// <summary>
        /// 修改一个站点段的内容（停止的站点也按未注释的内容修改），站点不存在时为 false
        /// </summary>
        internal bool EditSite(string name, Func<List<string>, bool> change)
        {
            // The callback gets the uncommented inner lines and edits that list in place.
            // Returning false leaves the file untouched.
            return Edit(lines =>
            {
                int start, end;
                bool run;
                if (!Find(lines, name, out start, out end))
                {
                    return false;
                }
                List<string> block = Inner(lines, start, end, out run);
                if (!change(block))
                {
                    return false;
                }
                lines.RemoveRange(start + 1, end - start - 1);
                // The edited lines are commented again if the site was stopped, so the running
                // state survives the edit.
                lines.InsertRange(start + 1, Commented(block, run));
                return true;
            });
        }

        #endregion

        #region phpMyAdmin

        /// <summary>
        /// phpMyAdmin 作为名为 phpadmin 的站点（端口 1314），与 IIS 6 相同
        /// </summary>
        internal const string PhpAdminSite = "phpadmin";

        internal string PhpMyAdminPath()
        {
            // Empty when no phpadmin site exists.
            WebSiteInfo site = SiteInfo(PhpAdminSite);
            return site == null ? string.Empty : site.SiteDir;
        }

        internal bool InstallPhpAdmin(string PhpAdminPath)
        {
            WebSiteInfo site = new WebSiteInfo();
            site.Name = PhpAdminSite;
            site.SiteDir = PhpAdminPath;
            site.DefDoc = "index.php index.html index.htm";
            site.Port = 1314;
            // Fails when a phpadmin site already exists, since WebSiteCrt rejects duplicate names.
            // The site directory is created by Ready.
            return WebSiteCrt(site);
        }

        #endregion

        #region 辅助

        /// <summary>配置文件的读写互斥（线程中建站点时，其他调用同时读写会共享冲突）</summary>
        private static readonly object ConfLock = new object();

        protected internal List<string> Read()
        {
            lock (ConfLock)
            {
                // Returns a new list the caller may change freely. The lock keeps a read from
                // overlapping a write made in Edit.
                return new List<string>(File.ReadAllLines(ConfFile));
            }
        }

        /// <summary>
        /// 读取配置、修改、写回并让服务器重新读取；修改返回 false 时不写
        /// </summary>
        protected internal bool Edit(Func<List<string>, bool> change)
        {
            try
            {
                // The read, change and write happen under one lock, so another Read or Edit in
                // this process never sees a half-written file. The lock is static, so it is shared
                // by every instance and every derived class.
                lock (ConfLock)
                {
                    List<string> lines = Read();
                    if (!change(lines))
                    {
                        return false;
                    }
                    File.WriteAllLines(ConfFile, lines.ToArray());
                    // Reload runs only after the file is written. If Reload throws, the file stays
                    // changed but false is returned after logging.
                    Reload();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        /// <summary>标记行的站点名，不是该标记时为 null</summary>
        private static string Marker(string line, string mark)
        {
            // Trimming lets indented markers match. For example, "  #Site=blog" with mark "#Site="
            // gives "blog", and any other line gives null.
            line = line.Trim();
            return line.StartsWith(mark) ? line.Substring(mark.Length) : null;
        }

        /// <summary>站点段的起止行（标记行）</summary>
        protected static bool Find(List<string> lines, string name, out int start, out int end)
        {
            // Takes the first "#Site=" line with that name, then searches from it for the matching
            // "#End=". Both must exist, with end after start.
            start = lines.FindIndex(l => Marker(l, "#Site=") == name);
            end = start < 0 ? -1 : lines.FindIndex(start, l => Marker(l, "#End=") == name);
            return start >= 0 && end > start;
        }

        /// <summary>建站点目录和日志目录（服务器不会自己建），再做写入站点前的准备</summary>
        private void Ready(List<string> lines, WebSiteInfo site)
        {
            // Created before Prepare and before the file is written. CreateDirectory does nothing
            // when the directory already exists.
            Directory.CreateDirectory(site.SiteDir);
            if (!string.IsNullOrEmpty(site.SiteLogDir))
            {
                Directory.CreateDirectory(site.SiteLogDir);
            }
            Prepare(lines, site);
        }

        /// <summary>站点段内各行（停止的站点去掉注释），run 为是否在运行</summary>
        private static List<string> Inner(List<string> lines, int start, int end, out bool run)
        {
            List<string> block = lines.GetRange(start + 1, end - start - 1);
            // A block counts as running only when none of its inner lines starts with '#'. A
            // single such line marks the whole site as stopped.
            run = !block.Exists(l => l.StartsWith("#"));
            // Stopped lines lose only their first '#', so a line commented before the site was
            // stopped keeps its own '#'.
            return run ? block : block.ConvertAll(l => l.StartsWith("#") ? l.Substring(1) : l);
        }

        private static List<string> Commented(List<string> block, bool run)
        {
            // Every line of a stopped site gets '#' in column 0, ahead of any indentation, which
            // is what Inner checks for.
            return run ? block : block.ConvertAll(l => "#" + l);
        }

        private List<string> Marked(WebSiteInfo site, List<string> block, bool run)
        {
            // Only the marker lines get InsertIndent; inner lines keep the indentation SiteBlock
            // gave them.
            string indent = InsertIndent;
            List<string> lines = new List<string>();
            lines.Add(indent + "#Site=" + site.Name);
            lines.AddRange(Commented(block, run));
            lines.Add(indent + "#End=" + site.Name);
            return lines;
        }

        /// <summary>站点段的缩进</summary>
        protected virtual string InsertIndent { get { return string.Empty; } }

        /// <summary>一行指令：名称与值</summary>
        protected virtual string Directive(string name, string value)
        {
            return name + " " + value;
        }

        /// <summary>站点段中某指令的值（去掉引号和结尾的分号），没有时为 null</summary>
        protected static string Value(List<string> block, string name)
        {
            // Takes the first line whose leading word is the directive, compared
            // case-insensitively. name is inserted into the regex as it stands.
            string line = block.Find(l => Regex.IsMatch(l, @"^\s*" + name + @"\s", RegexOptions.IgnoreCase));
            return line == null ? null : Value(line, name);
        }

        private static string Value(string line, string name)
        {
            // For example, `    index "index.php" index.html;` with name "index" gives `index.php
            // index.html`: trim, drop the name, trim, drop the trailing ';', trim, then remove the
            // quotes.
            return line.Trim().Substring(name.Length).Trim().TrimEnd(';').Trim().Replace("\"", string.Empty);
        }

        /// <summary>写入配置的路径：用 / 分隔，加引号</summary>
        protected static string Quote(string path)
        {
            // For example, C:\www\blog\ becomes "C:/www/blog", quotes included.
            return "\"" + path.Replace('\\', '/').TrimEnd('/') + "\"";
        }

        /// <summary>文件所在目录（/ 分隔）</summary>
        protected static string Folder(string file)
        {
            // Cuts at the last '/', so "/var/log/a.log" gives "/var/log". A name with no '/' gives
            // an empty string, and null stays null.
            return file == null ? null : file.Substring(0, Math.Max(0, file.LastIndexOf('/')));
        }

        #endregion
    }
}
