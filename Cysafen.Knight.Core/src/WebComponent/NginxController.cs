/*
 * Runs and configures an Nginx install on Windows as plain processes. The install folder and the
 * PHP folder are read back from the environment config each time a path is needed, so every path
 * property follows the latest InstallServer or PhpSupport call. Start launches nginx.exe, and also
 * php-cgi when php.conf holds a fastcgi_pass. The address php-cgi binds to is the one the location
 * block written by PhpSupport forwards to. Site-level edits (rewrite includes, port, phpMyAdmin)
 * go through NginxManager, while Gzip changes http directives in nginx.conf through Set.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Core.Files;
using Cysafen.Knight.Core.System;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// Nginx：以进程运行；安装目录记在环境配置（节 Nginx，键 path），配置文件为 conf\nginx.conf。
    /// PHP 以 FastCGI（php-cgi.exe，127.0.0.1:9000）运行，各站点包含的 conf\php.conf 转发 .php 请求。
    /// </summary>
    public class NginxController : WebSvr
    {
        #region 路径

        /// <summary>安装目录</summary>
        public static string RootPath
        {
            // Read anew on every access, so an empty value (not installed, or after
            // UnInstallServer) makes every derived path relative to the current directory.
            get { return new KnightConfig.KnightConfig().GetEnvironmentConfig("Nginx", "path"); }
        }

        /// <summary>nginx.conf</summary>
        public static string ConfFile
        {
            get { return Path.Combine(Path.Combine(RootPath, "conf"), "nginx.conf"); }
        }

        /// <summary>php.conf：PHP 的 FastCGI 设置</summary>
        internal static string PhpConf
        {
            get { return Path.Combine(Path.Combine(RootPath, "conf"), "php.conf"); }
        }

        private static string NginxExe
        {
            get { return Path.Combine(RootPath, "nginx.exe"); }
        }

        private string PhpCgi
        {
            get { return Path.Combine(PhpRootPath(), "php-cgi.exe"); }
        }

        #endregion

        #region 服务

        public bool Exist()
        {
            // The empty check comes first so the file checks never probe paths relative to the
            // current directory.
            return !string.IsNullOrEmpty(RootPath) && File.Exists(NginxExe) && File.Exists(ConfFile);
        }

        public bool CanUse()
        {
            return Exist();
        }

        public bool Status()
        {
            // Running state is judged by the presence of an nginx process, not by this install's
            // files.
            return SystemProcess.ExistProcess("nginx");
        }

        /// <summary>
        /// 启动 nginx（工作目录为安装目录），PHP 已配置时同时启动 php-cgi
        /// </summary>
        public bool Start()
        {
            try
            {
                // Each launch is skipped when its process already runs, so repeated Start calls
                // start no duplicates; php-cgi is started only when PhpExist confirms that
                // php.conf forwards to FastCGI.
                if (!Status())
                {
                    Run(NginxExe, string.Empty, RootPath);
                }
                if (PhpExist() && !SystemProcess.ExistProcess("php-cgi"))
                {
                    // The -b address must match the fastcgi_pass address written by PhpSupport.
                    Run(PhpCgi, "-b 127.0.0.1:9000", PhpRootPath());
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any launch failure is logged and reported as false; an nginx already launched
                // stays running even if starting php-cgi then fails.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        public bool Stop()
        {
            // Short-circuit: if killing nginx fails, php-cgi is left alone and false is returned;
            // when PHP is not configured, only the nginx kill counts.
            return SystemProcess.Kill("nginx") && (!PhpExist() || SystemProcess.Kill("php-cgi"));
        }

        public bool Restart()
        {
            // Start runs only after a successful Stop.
            return Stop() && Start();
        }

        /// <summary>
        /// 安装：path 为 Nginx 的文件所在目录；记下目录并设置端口
        /// </summary>
        public bool InstallServer(string path, int port)
        {
            // Order matters. The path is saved first because Exist and NginxManager read the
            // install folder back from the config. If the folder lacks nginx.exe or
            // conf\nginx.conf, the path stays saved but the port is not touched.
            return new KnightConfig.KnightConfig().EditEnvironmentConfig("Nginx", "path", path)
                && Exist()
                && new NginxManager().SvrPortEdt(port);
        }

        public void UnInstallServer()
        {
            // Stop runs before the path is cleared, because PhpExist inside Stop locates php.conf
            // through the saved install folder.
            Stop();
            new KnightConfig.KnightConfig().EditEnvironmentConfig("Nginx", "path", string.Empty);
        }

        /// <summary>
        /// 版本：nginx -v 输出的 "nginx version: nginx/1.0.4"
        /// </summary>
        public string Version()
        {
            if (!Exist())
            {
                return string.Empty;
            }
            // For output containing nginx/1.2.9 the group captures 1.2.9; output without that
            // pattern yields an empty string.
            Match m = Regex.Match(Command.RunCommand(string.Format("\"{0}\" -v", NginxExe)), @"nginx/(\S+)");
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        private static void Run(string exe, string args, string dir)
        {
            // Runs the executable directly, with no shell and no window; the started process is
            // not kept, so Stop relies on killing by name.
            ProcessStartInfo info = new ProcessStartInfo(exe, args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }

        #endregion

        #region PHP

        public bool PhpExist()
        {
            // All three must hold. DisabledPhp rewrites php.conf without fastcgi_pass, which
            // switches PHP off while the file stays in place for the site includes.
            return File.Exists(PhpCgi) && File.Exists(PhpConf) && File.ReadAllText(PhpConf).Contains("fastcgi_pass");
        }

        public string PhpVersion()
        {
            // The version is read from the php-cgi.exe file through FileOpt, not by running PHP.
            return PhpExist() ? FileOpt.GetInstance(PhpCgi).GetVersion() : string.Empty;
        }

        /// <summary>PHP 目录（环境配置 Nginx/php）</summary>
        public string PhpRootPath()
        {
            return new KnightConfig.KnightConfig().GetEnvironmentConfig("Nginx", "php");
        }

        /// <summary>
        /// 记下 PHP 目录，php.conf 把 .php 请求转给 php-cgi
        /// </summary>
        public bool PhpSupport(string PhpDir)
        {
            // php.conf is overwritten entirely with a single location block; SCRIPT_FILENAME joins
            // the site root with the script name so php-cgi gets the full path of the requested
            // script.
            return WritePhpConf(PhpDir, "location ~ \\.php$ {\n    fastcgi_pass   127.0.0.1:9000;\n    fastcgi_index  index.php;\n"
                + "    fastcgi_param  SCRIPT_FILENAME  $document_root$fastcgi_script_name;\n    include        fastcgi_params;\n}\n");
        }

        public bool DisabledPhp()
        {
            // Leaves only a comment, so sites that include php.conf still have the file while
            // PhpExist turns false, and clears the saved PHP folder.
            return WritePhpConf(string.Empty, "# PHP (FastCGI)\n");
        }

        private static bool WritePhpConf(string phpDir, string text)
        {
            try
            {
                // The file is written before the config; if the config write fails, php.conf has
                // already changed and false is returned.
                File.WriteAllText(PhpConf, text);
                return new KnightConfig.KnightConfig().EditEnvironmentConfig("Nginx", "php", phpDir);
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion

        #region 伪静态

        /// <summary>Nginx 的 rewrite 是内置的</summary>
        public bool RewriteExist()
        {
            // Both rewrite checks simply follow whether Nginx is installed.
            return Exist();
        }

        public bool RewriteEnable()
        {
            return Exist();
        }

        /// <summary>内置的 rewrite 不能关闭</summary>
        public bool DisabledRewrite()
        {
            return false;
        }

        /// <summary>
        /// 开启站点的伪静态：站点包含其目录下的 rewrite.conf（伪静态规则，没有时建一个空的）
        /// </summary>
        /// <param name="siteName">站点名称</param>
        /// <param name="sitePath">站点目录</param>
        public static bool NginxUrlRewrite(string siteName, string sitePath)
        {
            // The rules file lives in the site folder under the name NginxManager.RewriteConf.
            string rules = Path.Combine(sitePath, NginxManager.RewriteConf);
            return new NginxManager().EditSite(siteName, block =>
            {
                if (!File.Exists(rules))
                {
                    File.WriteAllText(rules, "# rewrite rules" + Environment.NewLine);
                }
                // Any line mentioning rewrite.conf counts as present, so repeated calls add no
                // duplicate include.
                if (!block.Exists(l => l.Contains(NginxManager.RewriteConf)))
                {
                    // Inserted before the block's last line, with backslashes turned into forward
                    // slashes: D:\www\a\rewrite.conf becomes include "D:/www/a/rewrite.conf";.
                    block.Insert(block.Count - 1, string.Format("        include \"{0}\";", rules.Replace('\\', '/')));
                }
                return true;
            });
        }

        #endregion

        #region Gzip

        /// <summary>
        /// 开启 Gzip：http 段中 gzip on，压缩文本类型
        /// </summary>
        public static bool NginxGzip()
        {
            // Set runs in order, so gzip_types is set only when gzip succeeded; both directives
            // must be placed for the callback to return true.
            return new NginxManager().Edit(lines =>
                Set(lines, "gzip", "on") && Set(lines, "gzip_types", "text/plain text/css text/xml application/x-javascript application/javascript"));
        }

        /// <summary>
        /// 设置 http 段的指令（也替换注释掉的那一行），没有时加在 "http {" 之后
        /// </summary>
        private static bool Set(List<string> lines, string directive, string value)
        {
            string line = "    " + directive + " " + value + ";";
            // Replaces the first matching line anywhere in the file, active or commented. The
            // directive must be followed by whitespace, so '#gzip  on;' matches gzip while
            // 'gzip_types ...' does not, because the underscore is not whitespace.
            int i = lines.FindIndex(l => Regex.IsMatch(l, @"^\s*#?\s*" + directive + @"\s"));
            if (i >= 0)
            {
                lines[i] = line;
                return true;
            }
            // Without an existing line, the directive goes right after the line opening the http
            // block; with no http block the result is false and nothing is inserted.
            int http = lines.FindIndex(l => Regex.IsMatch(l, @"^\s*http\s*\{"));
            if (http < 0)
            {
                return false;
            }
            lines.Insert(http + 1, line);
            return true;
        }

        #endregion

        #region phpMyAdmin

        public bool PhpMyAdminExist()
        {
            // Existence is judged by the folder that NginxManager reports.
            return Directory.Exists(PhpMyAdminPath());
        }

        public string PhpMyAdminPath()
        {
            return new NginxManager().PhpMyAdminPath();
        }

        public bool InstallPhpAdmin(string PhpAdminPath)
        {
            return new NginxManager().InstallPhpAdmin(PhpAdminPath);
        }

        #endregion

        #region IIS 专有

        public bool EnableWebSvcExt(string webExtName, bool isEnable)
        {
            // Web service extensions and application pools exist only in IIS, so these report
            // false or an empty list.
            return false;
        }

        public bool WebSvcExtExist(string webExtName)
        {
            return false;
        }

        public IList<string> GetApplicationPools()
        {
            return new List<string>();
        }

        #endregion
    }
}
