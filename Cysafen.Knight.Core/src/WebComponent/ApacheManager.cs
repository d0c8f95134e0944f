/*
 * Supplies the Apache-specific pieces ConfSiteManager needs to keep sites in httpd.conf. These are
 * the file path, the default-document directive, the port patterns and where new sites go. They
 * also cover how a site becomes a VirtualHost block and is read back from one, and a graceful
 * restart after changes. Prepare makes sure a site's port is listened on before its block is
 * added.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// Apache 站点管理：站点是 httpd.conf 中的虚拟主机（VirtualHost）
    /// </summary>
    public class ApacheManager : ConfSiteManager
    {
        #region 配置

        protected override string ConfFile { get { return ApacheController.ConfFile; } }

        protected override string DefDocDirective { get { return "DirectoryIndex"; } }

        /// <summary>Listen、NameVirtualHost 与 VirtualHost 行中的端口</summary>
        protected override string[] PortPatterns
        {
            get
            {
                // Each pattern's {0} slot is filled with the port by string.Format. The \b after
                // it stops port 80 from matching 8080, and the captured group holds the text
                // before the port.
                return new string[] { @"^(\s*#?\s*Listen\s+(?:\S+:)?){0}\b", @"^(\s*#?\s*NameVirtualHost\s+\S*:){0}\b", @"^(\s*#?\s*<VirtualHost\s+\S*:){0}\b" };
            }
        }

        /// <summary>站点追加在文件末尾</summary>
        protected override int InsertAt(List<string> lines)
        {
            return lines.Count;
        }

        /// <summary>
        /// 站点的端口还没有监听时，在站点之前加上 Listen 与 NameVirtualHost
        /// </summary>
        protected override void Prepare(List<string> lines, WebSiteInfo site)
        {
            // New directives go just before the first #Site= line, or at the end when there is
            // none.
            int at = lines.FindIndex(l => l.StartsWith("#Site="));
            at = at < 0 ? lines.Count : at;
            string[] added = { "Listen " + site.Port, "NameVirtualHost *:" + site.Port };
            // Walking from NameVirtualHost back to Listen while inserting at the same index leaves
            // Listen first, e.g. port 8080 yields Listen 8080 and then NameVirtualHost *:8080.
            for (int i = 1; i >= 0; i--)
            {
                Regex port = new Regex(string.Format(PortPatterns[i], site.Port), RegexOptions.IgnoreCase);
                // Only an uncommented line counts as existing, so a commented-out Listen 8080
                // still gets a live one added.
                if (!lines.Exists(l => port.IsMatch(l) && !l.TrimStart().StartsWith("#")))
                {
                    lines.Insert(at, added[i]);
                }
            }
        }

        /// <summary>
        /// 运行中的 Apache 服务平滑重启以读取新配置
        /// </summary>
        protected override void Reload()
        {
            try
            {
                // Only a running service is restarted. -n names the service so httpd signals that
                // installed instance.
                if (new ApacheController().Status())
                {
                    Command.RunCommand(string.Format("\"{0}\" -k restart -n \"{1}\"", ApacheController.HttpdExe, ApacheController.ServiceName));
                }
            }
            catch (global::System.Exception ex)
            {
                // 配置已写入；服务状态读不到时（没有服务控制的系统上）不重启
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
        }

        #endregion

        #region 站点段

        protected override List<string> SiteBlock(WebSiteInfo site, List<string> old)
        {
            string[] domains = (site.Domain ?? string.Empty).Split(new char[] { ' ' }, global::System.StringSplitOptions.RemoveEmptyEntries);
            // 伪静态（ApacheUrlRewrite）设置的 AllowOverride 带到修改后的站点
            string allowOverride = Value(old, "AllowOverride") ?? "None";
            List<string> block = new List<string>();
            block.Add(string.Format("<VirtualHost *:{0}>", site.Port));
            if (domains.Length > 0)
            {
                block.Add("    ServerName " + domains[0]);
            }
            if (domains.Length > 1)
            {
                block.Add("    ServerAlias " + string.Join(" ", domains, 1, domains.Length - 1));
            }
            block.Add("    DocumentRoot " + Quote(site.SiteDir));
            if (!string.IsNullOrEmpty(site.DefDoc))
            {
                block.Add("    DirectoryIndex " + site.DefDoc);
            }
            if (!string.IsNullOrEmpty(site.SiteLogDir))
            {
                // Both log files go inside SiteLogDir; Parse later recovers that folder from the
                // ErrorLog path.
                block.Add("    ErrorLog " + Quote(site.SiteLogDir + "/error.log"));
                block.Add("    CustomLog " + Quote(site.SiteLogDir + "/access.log") + " common");
            }
            block.Add(string.Format("    <Directory {0}>", Quote(site.SiteDir)));
            block.Add("        Options FollowSymLinks");
            block.Add("        AllowOverride " + allowOverride);
            block.Add("        Order allow,deny");
            block.Add("        Allow from all");
            block.Add("    </Directory>");
            block.Add("</VirtualHost>");
            return block;
        }

        protected override void Parse(WebSiteInfo site, List<string> block)
        {
            // block[0] is the opening <VirtualHost *:port> line; a missing port falls back to 80.
            Match port = Regex.Match(block[0], @":(\d+)>");
            site.Port = port.Success ? int.Parse(port.Groups[1].Value) : 80;
            // ServerName and ServerAlias are joined with a space and trimmed, which rebuilds the
            // Domain string that SiteBlock split.
            site.Domain = ((Value(block, "ServerName") ?? string.Empty) + " " + (Value(block, "ServerAlias") ?? string.Empty)).Trim();
            site.SiteDir = Value(block, "DocumentRoot");
            site.DefDoc = Value(block, "DirectoryIndex") ?? string.Empty;
            site.SiteLogDir = Folder(Value(block, "ErrorLog"));
        }

        #endregion
    }
}
