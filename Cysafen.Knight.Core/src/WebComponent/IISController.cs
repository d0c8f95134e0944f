/*
 * Controls IIS. The W3SVC service is checked, started and stopped through SystemService, and IIS
 * itself is installed or removed by writing an answer file for sysocmgr. The major version in the
 * InetStp registry key picks, once at construction, an IIS7Controller (7 or higher) or an
 * IIS6Controller. Every PHP, rewrite, phpMyAdmin, web service extension and application pool call
 * is passed to that object unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysafen.Knight.Core.System;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS：W3SVC 服务的控制与安装；PHP、伪静态、phpMyAdmin、Web服务扩展、应用程序池交给所装版本的
    /// IIS6Controller 或 IIS7Controller（注册表 InetStp 的 MajorVersion）
    /// </summary>
    class IISController : WebSvr
    {
        /// <summary>
        /// IIS 的 Web 服务名
        /// </summary>
        const string serviceName = "W3SVC";

        /// <summary>
        /// Set once in the constructor and never replaced, so a version change after construction
        /// is not seen.
        /// </summary>
        private readonly IisSvr iis;

        #region 构造
        public IISController()
        {
            // When IIS is not installed MajorVersion is 0, so the IIS 6 controller is chosen.
            iis = MajorVersion() >= 7 ? (IisSvr)new IIS7Controller() : new IIS6Controller();
        }
        #endregion

        #region 版本
        /// <summary>
        /// 所装 IIS 的主版本号，没装时为 0
        /// </summary>
        public static int MajorVersion()
        {
            // Convert.ToInt32 turns a missing (null) value into 0.
            return Convert.ToInt32(InetStp("MajorVersion"));
        }

        /// <summary>
        /// 所装 IIS 的版本（如 "6.0"），没装时为空
        /// </summary>
        public static string GetIISVersion()
        {
            object major = InetStp("MajorVersion");
            // A missing minor version shows as 0; for example, major 6 alone gives "6.0".
            return major == null ? string.Empty : string.Format("{0}.{1}", major, InetStp("MinorVersion") ?? 0);
        }

        private static object InetStp(string name)
        {
            // The key is opened read-only and closed by using. A missing key or a missing value
            // gives null.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public string Version()
        {
            return GetIISVersion();
        }
        #endregion

        #region 服务
        public bool Exist()
        {
            return SystemService.ExistService(serviceName);
        }

        public bool CanUse()
        {
            return SystemService.CanStartService(serviceName);
        }

        public bool Status()
        {
            // True only when SystemService.GetServiceState reports 1.
            return SystemService.GetServiceState(serviceName) == 1;
        }

        public bool Start()
        {
            return SystemService.StartService(serviceName);
        }

        public bool Stop()
        {
            return SystemService.StopService(serviceName);
        }

        public bool Restart()
        {
            return SystemService.RestartService(serviceName);
        }
        #endregion

        #region 安装
        /// <summary>
        /// 以 Windows 组件安装程序（sysocmgr）无人值守安装 IIS，网站主目录为 path，端口记入配置
        /// </summary>
        public bool InstallServer(string path, int port)
        {
            // The PathWWWRoot line follows the component lines and forms an [InternetServer]
            // section in the answer file.
            Components("on", string.Format("[InternetServer]\r\nPathWWWRoot = {0}\r\n", path));
            // The port is always set through IIS6Manager, whatever IIS version was installed.
            new IIS6Manager().SvrPortEdt(port);
            // Success is judged by whether the W3SVC service exists afterwards, not by the
            // installer's own result.
            return Exist();
        }

        /// <summary>
        /// 以 Windows 组件安装程序卸载 IIS
        /// </summary>
        public void UnInstallServer()
        {
            Components("off", string.Empty);
        }

        /// <summary>
        /// 写应答文件并运行 sysocmgr，打开或关闭 IIS 的组件
        /// </summary>
        private static void Components(string state, string more)
        {
            // A fixed file name in the temp folder. It is overwritten on each call and deleted
            // once sysocmgr returns.
            string answer = Path.Combine(Path.GetTempPath(), "knight_iis.txt");
            // All three component entries get the same state, for example "iis_common = on", and
            // more adds any further sections.
            File.WriteAllText(answer, string.Format("[Components]\r\niis_common = {0}\r\niis_www = {0}\r\niis_inetmgr = {0}\r\n{1}", state, more));
            // Runs the Windows components installer with the answer file through
            // Command.RunCommand. Its output is not checked.
            Command.RunCommand(string.Format("sysocmgr /i:%windir%\\inf\\sysoc.inf /u:\"{0}\" /q /r", answer));
            File.Delete(answer);
        }
        #endregion

        #region 按版本交给 IIS6Controller、IIS7Controller
        /// <summary>
        /// Each method below passes straight to the version controller chosen in the constructor.
        /// </summary>
        public bool PhpExist() { return iis.PhpExist(); }
        public string PhpVersion() { return iis.PhpVersion(); }
        public string PhpRootPath() { return iis.PhpRootPath(); }
        public bool PhpSupport(string PhpDir) { return iis.PhpSupport(PhpDir); }
        public bool DisabledPhp() { return iis.DisabledPhp(); }
        public bool RewriteExist() { return iis.RewriteExist(); }
        public bool RewriteEnable() { return iis.RewriteEnable(); }
        public bool DisabledRewrite() { return iis.DisabledRewrite(); }
        public bool PhpMyAdminExist() { return iis.PhpMyAdminExist(); }
        public string PhpMyAdminPath() { return iis.PhpMyAdminPath(); }
        public bool InstallPhpAdmin(string PhpAdminPath) { return iis.InstallPhpAdmin(PhpAdminPath); }
        public bool EnableWebSvcExt(string webExtName, bool isEnable) { return iis.EnableWebSvcExt(webExtName, isEnable); }
        public bool WebSvcExtExist(string webExtName) { return iis.WebSvcExtExist(webExtName); }
        public IList<string> GetApplicationPools() { return iis.GetApplicationPools(); }
        #endregion
    }
}
