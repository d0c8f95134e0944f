/*
 * Overrides the ConfSiteManager hooks with Nginx specifics, so that sites become server blocks
 * inside nginx.conf. The hooks cover the file, directive syntax, listen pattern, insertion point,
 * turning a WebSiteInfo into a block and reading a block back. SiteBlock and Parse are paired:
 * each field written by one must be recognisable by the other. Prepare makes sure php.conf exists,
 * because every generated block includes it. Reload makes a running nginx pick up the edited file.
 */
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Core.System;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// Nginx 站点管理：站点是 nginx.conf 中 http 段里的 server 段
    /// </summary>
    public class NginxManager : ConfSiteManager
    {
        #region 配置

        protected override string ConfFile { get { return NginxController.ConfFile; } }

        protected override string DefDocDirective { get { return "index"; } }

        protected override string[] PortPatterns
        {
            get { return new string[] { @"^(\s*#?\s*listen\s+(?:\S+:)?){0}\b" }; }
        }

        protected override string InsertIndent { get { return "    "; } }

        protected override string Directive(string name, string value)
        {
            // Nginx syntax: Directive("index", "index.html") gives index index.html;.
            return name + " " + value + ";";
        }

        /// <summary>站点加在 http 段的结尾（文件中最后一个 "}" 之前）</summary>
        protected override int InsertAt(List<string> lines)
        {
            // Returns -1 when no line is a lone closing brace.
            return lines.FindLastIndex(l => l.Trim() == "}");
        }

        /// <summary>站点都包含 php.conf（PHP 的 FastCGI 设置），没有时先建一个空的</summary>
        protected override void Prepare(List<string> lines, WebSiteInfo site)
        {
            if (!File.Exists(NginxController.PhpConf))
            {
                // Created so that the include php.conf line in each site block names an existing
                // file.
                File.WriteAllText(NginxController.PhpConf, "# PHP (FastCGI)" + global::System.Environment.NewLine);
            }
        }

        /// <summary>
        /// 运行中的 Nginx 重新读取配置
        /// </summary>
        protected override void Reload()
        {
            if (SystemProcess.ExistProcess("nginx"))
            {
                // cd /d also switches drive, so nginx.exe runs from its install folder whatever
                // drive that is; nothing happens when nginx is not running.
                Command.RunCommand(string.Format("cd /d \"{0}\" && nginx.exe -s reload", NginxController.RootPath));
            }
        }

        #endregion

        #region 站点段

        protected override List<string> SiteBlock(WebSiteInfo site, List<string> old)
        {
            List<string> block = new List<string>();
            block.Add("    server {");
            block.Add(string.Format("        listen {0};", site.Port));
            // A null or blank Domain writes no server_name; runs of whitespace collapse, so 'a.com
            // b.com' becomes server_name a.com b.com;.
            if (!string.IsNullOrEmpty((site.Domain ?? string.Empty).Trim()))
            {
                block.Add("        server_name " + Regex.Replace(site.Domain.Trim(), @"\s+", " ") + ";");
            }
            block.Add("        root " + Quote(site.SiteDir) + ";");
            if (!string.IsNullOrEmpty(site.DefDoc))
            {
                block.Add("        index " + site.DefDoc + ";");
            }
            if (!string.IsNullOrEmpty(site.SiteLogDir))
            {
                block.Add("        access_log " + Quote(site.SiteLogDir + "/access.log") + ";");
                block.Add("        error_log " + Quote(site.SiteLogDir + "/error.log") + ";");
            }
            block.Add("        include php.conf;");
            // 伪静态（NginxUrlRewrite）加入的规则文件带到修改后的站点
            block.AddRange(old.FindAll(l => l.Contains(RewriteConf)));
            block.Add("    }");
            return block;
        }

        protected override void Parse(WebSiteInfo site, List<string> block)
        {
            string listen = Value(block, "listen") ?? "80";
            site.Port = int.Parse(Regex.Match(listen, @"^(?:\S+:)?(\d+)").Groups[1].Value);
            site.Domain = Value(block, "server_name") ?? string.Empty;
            site.SiteDir = Value(block, "root");
            site.DefDoc = Value(block, "index") ?? string.Empty;
            // The log folder is recovered from error_log, one of the two files SiteBlock places
            // under SiteLogDir.
            site.SiteLogDir = Folder(Value(block, "error_log"));
        }

        #endregion

        /// <summary>站点目录中伪静态规则文件的名称</summary>
        internal const string RewriteConf = "rewrite.conf";
    }
}
