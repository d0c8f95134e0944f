/*
 * Controls an Apache installation that runs as a Windows service. The install folder is read from
 * the environment config on every path lookup, and service actions go through SystemService. Every
 * httpd.conf change goes through ApacheManager.Edit with a lambda that rewrites the file's lines
 * in memory. PHP, rewrite and gzip are switched on or off by adding, commenting out or replacing
 * LoadModule and directive lines with Module, ModuleAt, Set and RemovePhp. Installation must
 * record the path first, since Exist, ConfFile and HttpdExe all derive from it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Core.Files;
using Cysafen.Knight.Core.System;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// Apache：以 Windows 服务运行；安装目录记在环境配置（节 Apache，键 path），配置文件为 conf\httpd.conf
    /// </summary>
    public class ApacheController : WebSvr
    {
        /// <summary>Apache 的 Windows 服务名</summary>
        public const string ServiceName = "Apache2.2";

        #region 路径

        /// <summary>安装目录</summary>
        public static string RootPath
        {
            // Read afresh on every access, so a path saved by InstallServer is seen at once by
            // ConfFile, HttpdExe and Exist.
            get { return new KnightConfig.KnightConfig().GetEnvironmentConfig("Apache", "path"); }
        }

        /// <summary>httpd.conf</summary>
        public static string ConfFile
        {
            get { return Path.Combine(Path.Combine(RootPath, "conf"), "httpd.conf"); }
        }

        internal static string HttpdExe
        {
            get { return Path.Combine(Path.Combine(RootPath, "bin"), "httpd.exe"); }
        }

        #endregion

        #region 服务

        public bool Exist()
        {
            // The empty RootPath check comes first because the combined paths would otherwise be
            // relative to the working directory.
            return !string.IsNullOrEmpty(RootPath) && File.Exists(HttpdExe) && File.Exists(ConfFile);
        }

        /// <summary>
        /// 已安装且注册了服务
        /// </summary>
        public bool CanUse()
        {
            return Exist() && SystemService.ExistService(ServiceName);
        }

        public bool Status()
        {
            // Only a state code of 1 counts as running; any other code reports stopped.
            return SystemService.GetServiceState(ServiceName) == 1;
        }

        public bool Start()
        {
            return SystemService.StartService(ServiceName);
        }

        public bool Stop()
        {
            return SystemService.StopService(ServiceName);
        }

        public bool Restart()
        {
            return SystemService.RestartService(ServiceName);
        }

        /// <summary>
        /// 安装：path 为 Apache 的文件所在目录；记下目录，设置 ServerRoot 与端口，注册并启动服务
        /// </summary>
        public bool InstallServer(string path, int port)
        {
            // The steps run in order and stop at the first failure. The path must be saved before
            // Exist can check it. ServerRoot is then rewritten with forward slashes, e.g.
            // D:\Apache2 becomes "D:/Apache2". A failure after the save leaves the path recorded.
            if (!new KnightConfig.KnightConfig().EditEnvironmentConfig("Apache", "path", path)
                || !Exist()
                || !new ApacheManager().Edit(lines => Set(lines, "ServerRoot", "ServerRoot \"" + path.Replace('\\', '/') + "\"")))
            {
                return false;
            }
            // The port is written into httpd.conf before the service is created, and both must
            // succeed for the method to return true.
            return new ApacheManager().SvrPortEdt(port)
                && SystemService.CreateService(ServiceName, HttpdExe + " -k runservice", ServiceName);
        }

        public void UnInstallServer()
        {
            SystemService.DeleteService(ServiceName);
            // After the saved path is cleared, the path-based checks no longer find the
            // installation.
            new KnightConfig.KnightConfig().EditEnvironmentConfig("Apache", "path", string.Empty);
        }

        public string Version()
        {
            return File.Exists(HttpdExe) ? FileOpt.GetInstance(HttpdExe).GetVersion() : string.Empty;
        }

        #endregion

        #region PHP

        /// <summary>php5_module 模块文件（LoadModule 行中的路径），没有时为空</summary>
        private static string PhpModule()
        {
            try
            {
                // Multiline anchors ^ at each line start, and a leading # never matches, so
                // commented lines are ignored. The quotes are optional and the capture stops at a
                // quote or line end: LoadModule php5_module "C:/php/php5apache2_2.dll" yields
                // C:/php/php5apache2_2.dll.
                Match m = Regex.Match(File.ReadAllText(ConfFile), "^\\s*LoadModule\\s+php5_module\\s+\"?([^\"\\r\\n]+)\"?", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Trim() : string.Empty;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return string.Empty;
            }
        }

        public bool PhpExist()
        {
            // An empty module path makes File.Exists false, so a missing LoadModule line reports
            // that PHP is absent.
            return File.Exists(PhpModule());
        }

        public string PhpVersion()
        {
            return PhpExist() ? FileOpt.GetInstance(PhpModule()).GetVersion() : string.Empty;
        }

        public string PhpRootPath()
        {
            string module = PhpModule();
            // Returns the folder of the module file, which PhpSupport places directly in the PHP
            // folder.
            return module.Length > 0 ? Path.GetDirectoryName(module) : string.Empty;
        }

        /// <summary>
        /// 以 Apache 模块方式加载 PHP（PhpDir 下的 php5apache2_2.dll）
        /// </summary>
        public bool PhpSupport(string PhpDir)
        {
            // Uses forward slashes with no trailing slash, e.g. C:\php\ becomes C:/php, so the
            // formatted paths get exactly one separator.
            string dir = PhpDir.Replace('\\', '/').TrimEnd('/');
            return new ApacheManager().Edit(lines =>
            {
                // Old PHP lines are removed first so repeated calls never stack duplicate
                // LoadModule or PHPIniDir lines. The three new lines then go right after the last
                // LoadModule line.
                RemovePhp(lines);
                lines.InsertRange(ModuleAt(lines), new string[] {
                    string.Format("LoadModule php5_module \"{0}/php5apache2_2.dll\"", dir),
                    string.Format("PHPIniDir \"{0}\"", dir),
                    "AddType application/x-httpd-php .php" });
                return true;
            });
        }

        public bool DisabledPhp()
        {
            return new ApacheManager().Edit(lines => { RemovePhp(lines); return true; });
        }

        private static void RemovePhp(List<string> lines)
        {
            // The trailing \s requires whitespace after the directive name. Commented lines are
            // left in place, since ^\s* does not skip #.
            lines.RemoveAll(l => Regex.IsMatch(l, @"^\s*(LoadModule\s+php5_module|PHPIniDir|AddType\s+application/x-httpd-php)\s", RegexOptions.IgnoreCase));
        }

        #endregion

        #region 伪静态

        /// <summary>
        /// mod_rewrite 已加载
        /// </summary>
        public bool RewriteExist()
        {
            try
            {
                // Only an uncommented LoadModule rewrite_module line counts. A failing Read, e.g.
                // on a missing httpd.conf, reports false.
                return new ApacheManager().Read().Exists(l => Regex.IsMatch(l, @"^\s*LoadModule\s+rewrite_module\s", RegexOptions.IgnoreCase));
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        public bool RewriteEnable()
        {
            return new ApacheManager().Edit(lines => Module(lines, "rewrite_module", "mod_rewrite.so", true));
        }

        public bool DisabledRewrite()
        {
            return new ApacheManager().Edit(lines => Module(lines, "rewrite_module", "mod_rewrite.so", false));
        }

        /// <summary>
        /// 开启或关闭站点目录的伪静态：该目录的 AllowOverride 设为 All（读 .htaccess 的规则）或 None；开启时加载 mod_rewrite
        /// </summary>
        /// <param name="isopen">开启</param>
        /// <param name="sitePath">站点目录</param>
        public static bool ApacheUrlRewrite(bool isopen, string sitePath)
        {
            // The site path is normalised the same way as elsewhere, e.g. D:\www\site\ becomes
            // <Directory "D:/www/site">.
            string directory = string.Format("<Directory \"{0}\">", sitePath.Replace('\\', '/').TrimEnd('/'));
            return new ApacheManager().Edit(lines =>
            {
                // Leading #, spaces and tabs are trimmed before the comparison, which ignores
                // case, so a commented-out block still matches.
                int i = lines.FindIndex(l => l.TrimStart('#', ' ', '\t').Equals(directory, StringComparison.OrdinalIgnoreCase));
                int end = i < 0 ? -1 : lines.FindIndex(i, l => l.TrimStart('#', ' ', '\t').StartsWith("</Directory>"));
                // The AllowOverride search is limited to the lines from the opening tag up to the
                // closing tag, so a directive in another Directory block is never touched.
                int at = i < 0 ? -1 : lines.FindIndex(i, end - i, l => Regex.IsMatch(l, @"^#?\s*AllowOverride\s"));
                if (at < 0)
                {
                    // A missing Directory block, or one without an AllowOverride line, gives a
                    // false result.
                    return false;
                }
                // The replacement keeps whatever precedes AllowOverride, including any leading #,
                // so a commented line stays commented and only the value changes.
                lines[at] = Regex.Replace(lines[at], @"AllowOverride\s.*$", "AllowOverride " + (isopen ? "All" : "None"));
                // Turning rewriting off leaves mod_rewrite as it is; turning it on also loads the
                // module.
                return !isopen || Module(lines, "rewrite_module", "mod_rewrite.so", true);
            });
        }

        #endregion

        #region Gzip

        /// <summary>
        /// 开启 Gzip：加载 mod_deflate，压缩文本类型的输出
        /// </summary>
        public static bool ApacheGzip()
        {
            return new ApacheManager().Edit(lines =>
            {
                // Module always returns true, so its result is not needed. The filter line
                // replaces an existing AddOutputFilterByType DEFLATE line or is added before the
                // first #Site= marker.
                Module(lines, "deflate_module", "mod_deflate.so", true);
                return Set(lines, "AddOutputFilterByType DEFLATE", "AddOutputFilterByType DEFLATE text/html text/plain text/css text/xml application/x-javascript application/javascript");
            });
        }

        #endregion

        #region phpMyAdmin

        public bool PhpMyAdminExist()
        {
            return Directory.Exists(PhpMyAdminPath());
        }

        public string PhpMyAdminPath()
        {
            return new ApacheManager().PhpMyAdminPath();
        }

        public bool InstallPhpAdmin(string PhpAdminPath)
        {
            return new ApacheManager().InstallPhpAdmin(PhpAdminPath);
        }

        #endregion

        #region IIS 专有

        /// <summary>Web服务扩展只有 IIS 有</summary>
        public bool EnableWebSvcExt(string webExtName, bool isEnable)
        {
            return false;
        }

        public bool WebSvcExtExist(string webExtName)
        {
            return false;
        }

        /// <summary>应用程序池只有 IIS 有</summary>
        public IList<string> GetApplicationPools()
        {
            return new List<string>();
        }

        #endregion

        #region 辅助

        /// <summary>
        /// 加载（去掉注释或添加）或不加载（注释掉）一个模块
        /// </summary>
        private static bool Module(List<string> lines, string name, string file, bool load)
        {
            // The optional # lets a commented line be found, so the module is re-enabled or
            // disabled in place rather than duplicated.
            Regex module = new Regex(@"^\s*#?\s*LoadModule\s+" + name + @"\s", RegexOptions.IgnoreCase);
            int i = lines.FindIndex(l => module.IsMatch(l));
            // Always writes a modules-relative path with no indent. For example, name
            // rewrite_module, file mod_rewrite.so and load false produce #LoadModule
            // rewrite_module modules/mod_rewrite.so, replacing any earlier path.
            string line = (load ? "" : "#") + "LoadModule " + name + " modules/" + file;
            if (i >= 0)
            {
                lines[i] = line;
            }
            else if (load)
            {
                // Unloading a module that has no line changes nothing; loading one adds the line
                // after the last LoadModule.
                lines.Insert(ModuleAt(lines), line);
            }
            return true;
        }

        /// <summary>新模块行的位置：最后一个 LoadModule 之后</summary>
        private static int ModuleAt(List<string> lines)
        {
            // Commented LoadModule lines count as well. FindLastIndex returns -1 when there are
            // none, so the insert point becomes 0, the top of the file.
            return lines.FindLastIndex(l => Regex.IsMatch(l, @"^\s*#?\s*LoadModule\s", RegexOptions.IgnoreCase)) + 1;
        }

        /// <summary>
        /// 设置以 directive 开头的（第一行未注释的）指令行，没有时加在站点之前
        /// </summary>
        private static bool Set(List<string> lines, string directive, string line)
        {
            // After leading whitespace, the line must start with the directive and a space,
            // ignoring case. A commented line starts with # and is not matched.
            int i = lines.FindIndex(l => l.TrimStart().StartsWith(directive + " ", StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                lines[i] = line;
                return true;
            }
            // #Site= lines mark where sites begin, so global directives stay ahead of the virtual
            // hosts; without such a marker the line goes at the end.
            int at = lines.FindIndex(l => l.StartsWith("#Site="));
            lines.Insert(at < 0 ? lines.Count : at, line);
            return true;
        }

        #endregion
    }
}
