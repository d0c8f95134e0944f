/*
 * Installs and removes the PHP stack next to a Web server. InstallSofts goes through a fixed
 * order: the server, then PHP, Zend, phpMyAdmin and MySQL. For each chosen name it unpacks the
 * package with Unpack and hands the folder to that step, mostly on the WebServer object from the
 * other part of this class. IndexOf matches names without regard to case, and the index it finds
 * also picks the package, so softList and packages must be parallel. An exception in a step is
 * logged and counted as a failure, so later steps still run. UnInstallSofts works in reverse order
 * and leaves files on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Cysafen.Knight.Core.Compress;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 环境配置：安装、卸载所列的软件（Web服务器、PHP、Zend、phpMyAdmin、MySQL）。
    /// 软件以名称列出：Web服务器为其类型名（IIS、Apache、Nginx），其余为 PHP、Zend、phpMyAdmin、MySQL（不分大小写）；
    /// 安装时 packages 中同一位置是资源中心下载好的该软件压缩包（GetPathById 给出的路径），IIS 不需要。
    /// 每个压缩包解压到 安装目录\软件名（只有一个文件夹时以它为软件目录），再由该服务器的各项操作配置；进度写入 GlobalEvent。
    /// </summary>
    public partial class WebSvrController
    {
        /// <summary>MySQL 的 Windows 服务名</summary>
        private const string MySqlService = "MySQL";

        #region 安装

        /// <summary>
        /// 安装所列的软件：先Web服务器，再 PHP、Zend、phpMyAdmin、MySQL，最后启动Web服务器
        /// </summary>
        /// <param name="type">Web服务器类型</param>
        /// <param name="softList">要安装的软件名</param>
        /// <param name="installPath">安装目录</param>
        /// <param name="port">Web服务器端口</param>
        /// <param name="packages">各软件的压缩包，与 softList 一一对应</param>
        public void InstallSofts(WebSvrType type, ArrayList softList, string installPath, int port, string[] packages)
        {
            // Collects the names whose step returned false or threw, for the final summary.
            List<string> failed = new List<string>();
            // The order matters: Zend edits the php.ini that the PHP step produced. The server's
            // name comes from type, so "Apache" in softList installs only when type is Apache.
            foreach (string name in new string[] { type.ToString(), "PHP", "Zend", "phpMyAdmin", "MySQL" })
            {
                // Example: softList {"mysql","PHP"} gives i=1 for PHP and i=0 for MySQL, so
                // packages[1] and packages[0] are used.
                int i = IndexOf(softList, name);
                if (i < 0)
                {
                    continue;
                }
                GlobalEvent.SetMsg("正在安装" + name);
                bool ok;
                try
                {
                    // IIS 6 的 Zend 是 Zend Server CE（FastCGI 运行 PHP），其余是 php.ini 中加载的 Zend Optimizer
                    bool zendServer = name == "Zend" && type == WebSvrType.IIS && IISController.MajorVersion() < 7;
                    // A null or short packages array gives null, so Unpack only creates the
                    // folder. Zend Server CE is unpacked into ZendServerCE instead of Zend.
                    string root = Unpack(packages != null && i < packages.Length ? packages[i] : null, Path.Combine(installPath, zendServer ? "ZendServerCE" : name));
                    switch (name)
                    {
                        case "PHP":
                            ok = PHPCustomInstall(root, type);
                            break;
                        case "Zend":
                            // Zend Server gets the parent of the unpacked root. Zend Optimizer
                            // edits php.ini in the PHP root that the server reports, so PHP must
                            // already be set up.
                            ok = zendServer ? new IIS6Controller().InstallZendServerCE(Path.GetDirectoryName(root)) : ZendOptimizer(WebServer.PhpRootPath(), root);
                            break;
                        case "phpMyAdmin":
                            ok = WebServer.InstallPhpAdmin(root);
                            break;
                        case "MySQL":
                            ok = InstallMySql(root);
                            break;
                        default:
                            // Only the server's own name reaches default, and it is installed on
                            // the given port.
                            ok = WebServer.InstallServer(root, port);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logs logs = new Logs();
                    logs.WriteLog(LogFile.Error, ex.Message);
                    ok = false;
                }
                if (!ok)
                {
                    failed.Add(name);
                }
                GlobalEvent.SetMsg(name + (ok ? "安装完成" : "安装失败"));
            }
            try
            {
                GlobalEvent.SetMsg("正在启动" + type);
                // The server is started even when some or all steps failed. A start error is only
                // logged and is not added to failed.
                WebServer.Start();
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            // Example: failed {Zend, MySQL} ends the message with "Zend,MySQL".
            GlobalEvent.SetMsg(failed.Count == 0 ? "安装完成" : "安装完成，失败：" + string.Join(",", failed.ToArray()));
        }

        /// <summary>
        /// 自定义安装PHP：用 phpPath 中的PHP（没有 php.ini 时由其模板生成），并配置Web服务器支持PHP
        /// </summary>
        /// <param name="phpPath">PHP文件夹</param>
        /// <param name="type">Web服务器类型</param>
        public bool PHPCustomInstall(string phpPath, WebSvrType type)
        {
            try
            {
                // A missing folder returns false before any file is touched.
                if (!Directory.Exists(phpPath))
                {
                    return false;
                }
                string ini = Path.Combine(phpPath, "php.ini");
                // An existing php.ini is never overwritten. Otherwise the first template found in
                // this order is copied, and the later ones are then skipped because php.ini now
                // exists.
                foreach (string template in new string[] { "php.ini-recommended", "php.ini-production", "php.ini-dist" })
                {
                    if (!File.Exists(ini) && File.Exists(Path.Combine(phpPath, template)))
                    {
                        File.Copy(Path.Combine(phpPath, template), ini);
                    }
                }
                // WebServer does the server-side wiring of PHP, and its false result is passed on.
                if (!WebServer.PhpSupport(phpPath))
                {
                    return false;
                }
                // Nginx 的 php-cgi 随服务启动：运行中时补上
                if (type == WebSvrType.Nginx && WebServer.Status())
                {
                    // Start is called only on an Nginx that is already running; a stopped Nginx
                    // stays stopped.
                    WebServer.Start();
                }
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
        /// 解压压缩包（有时）到 dir，返回软件目录：dir 中只有一个文件夹时为该文件夹
        /// </summary>
        private static string Unpack(string package, string dir)
        {
            // Without a package only the folder is made sure to exist, so a step can run on files
            // already in place.
            if (!string.IsNullOrEmpty(package))
            {
                new FileZip().UnZip(package, dir);
            }
            Directory.CreateDirectory(dir);
            string[] dirs = Directory.GetDirectories(dir);
            // Example: an archive holding only php5\ gives dir\php5. One with a loose file or two
            // folders gives dir itself.
            return dirs.Length == 1 && Directory.GetFiles(dir).Length == 0 ? dirs[0] : dir;
        }

        /// <summary>
        /// MySQL：没有 my.ini 时写一个（安装目录、数据目录、端口 3306），注册并启动服务
        /// </summary>
        private static bool InstallMySql(string root)
        {
            string ini = Path.Combine(root, "my.ini");
            // Written only when absent, so an existing my.ini and its port are kept. The file
            // written here fixes port 3306 and uses forward slashes in the paths.
            if (!File.Exists(ini))
            {
                File.WriteAllText(ini, string.Format("[mysqld]\r\nbasedir=\"{0}\"\r\ndatadir=\"{1}\"\r\nport=3306\r\n",
                    root.Replace('\\', '/'), Path.Combine(root, "data").Replace('\\', '/')));
            }
            // The command line runs bin\mysqld.exe with --defaults-file set to this my.ini and the
            // service name added at the end. The result of CreateService is the step's result.
            return global::Cysafen.Knight.Core.System.SystemService.CreateService(MySqlService,
                string.Format("{0} --defaults-file={1} {2}", Path.Combine(Path.Combine(root, "bin"), "mysqld.exe"), ini, MySqlService), MySqlService);
        }

        #endregion

        #region 卸载

        /// <summary>
        /// 卸载所列的软件（按安装的反序）：去掉它们在Web服务器和 php.ini 中的配置、phpMyAdmin 站点、MySQL 服务；
        /// 文件留在安装目录中（同 UnInstallServer）
        /// </summary>
        /// <param name="type">Web服务器类型</param>
        /// <param name="softList">要卸载的软件名</param>
        /// <param name="isUninstallSvr">同时卸载Web服务器</param>
        public void UnInstallSofts(WebSvrType type, ArrayList softList, bool isUninstallSvr)
        {
            // Reverse of the install order. The server is not taken from softList; it is handled
            // after the loop, only when isUninstallSvr is set.
            foreach (string name in new string[] { "MySQL", "phpMyAdmin", "Zend", "PHP" })
            {
                if (IndexOf(softList, name) < 0)
                {
                    continue;
                }
                GlobalEvent.SetMsg("正在卸载" + name);
                bool ok;
                try
                {
                    switch (name)
                    {
                        case "MySQL":
                            ok = global::Cysafen.Knight.Core.System.SystemService.DeleteService(MySqlService);
                            break;
                        case "phpMyAdmin":
                            // IIS 7 and later go through IIS7Controller. IIS 6, Apache and Nginx
                            // delete the phpMyAdmin site through that server's site manager.
                            ok = type == WebSvrType.IIS && IISController.MajorVersion() >= 7 ? new IIS7Controller().UnInstallPhpAdmin()
                                : new WebSiteController(type).WebSite.WebSiteDel(ConfSiteManager.PhpAdminSite);
                            break;
                        case "Zend":
                            // On IIS 6, Zend is Zend Server CE, so removing it disables PHP on the
                            // server. Elsewhere, passing null strips the Zend lines from php.ini.
                            ok = type == WebSvrType.IIS && IISController.MajorVersion() < 7 ? WebServer.DisabledPhp() : ZendOptimizer(WebServer.PhpRootPath(), null);
                            break;
                        default:
                            // PHP is only disabled in the server configuration; its files stay.
                            ok = WebServer.DisabledPhp();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logs logs = new Logs();
                    logs.WriteLog(LogFile.Error, ex.Message);
                    ok = false;
                }
                // Failures are reported one by one but not collected, unlike in install.
                GlobalEvent.SetMsg(name + (ok ? "卸载完成" : "卸载失败"));
            }
            if (isUninstallSvr)
            {
                GlobalEvent.SetMsg("正在卸载" + type);
                try
                {
                    // An error here is only logged, and the final message still reports
                    // completion.
                    WebServer.UnInstallServer();
                }
                catch (Exception ex)
                {
                    Logs logs = new Logs();
                    logs.WriteLog(LogFile.Error, ex.Message);
                }
            }
            GlobalEvent.SetMsg("卸载完成");
        }

        #endregion

        #region 辅助

        /// <summary>
        /// 软件名在列表中的位置（不分大小写），没有时为 -1
        /// </summary>
        private static int IndexOf(ArrayList softList, string name)
        {
            // A null list gives -1. Items go through Convert.ToString, so non-string items are
            // compared as text, and with duplicates the first match wins.
            for (int i = 0; softList != null && i < softList.Count; i++)
            {
                if (string.Equals(Convert.ToString(softList[i]), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 在 phpDir 的 php.ini 中去掉 Zend 的行，zendDir 不为空时加载其中的 Zend Optimizer（lib\ZendExtensionManager.dll）
        /// </summary>
        private static bool ZendOptimizer(string phpDir, string zendDir)
        {
            string ini = Path.Combine(phpDir, "php.ini");
            // A missing php.ini throws here, and the caller's catch turns that into a failed step.
            List<string> lines = new List<string>(File.ReadAllLines(ini));
            // Drops every [Zend] header and every line starting with zend_extension, so repeated
            // runs do not pile up entries.
            lines.RemoveAll(l => l.Trim() == "[Zend]" || Regex.IsMatch(l, @"^\s*zend_extension", RegexOptions.IgnoreCase));
            if (zendDir != null)
            {
                string lib = Path.Combine(zendDir, "lib");
                lines.Add("[Zend]");
                // Adds one optimizer line for each Optimizer* folder under lib. lib must exist, or
                // GetDirectories throws.
                foreach (string optimizer in Directory.GetDirectories(lib, "Optimizer*"))
                {
                    lines.Add(string.Format("zend_extension_manager.optimizer_ts=\"{0}\"", optimizer));
                }
                lines.Add(string.Format("zend_extension_ts=\"{0}\"", Path.Combine(lib, "ZendExtensionManager.dll")));
            }
            File.WriteAllLines(ini, lines.ToArray());
            // Always true when nothing has thrown.
            return true;
        }

        #endregion
    }
}
