/*
 * Exposes server administration as ASMX SOAP operations. Each WebMethod usually writes a short log
 * label and then hands off to a Core helper: web servers and sites, FTP, PHP, MySQL and MS SQL,
 * the firewall, IPsec filters, Windows security options, or the monitors. Every published
 * operation binds the incoming UserHeader to _Uh and runs through KnightSoapExtension. ASP.NET
 * creates a new service object per request, so no controller or field value carries over between
 * calls. Exceptions not caught here reach the client as SOAP faults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections;
using System.Data;
using Cysafen.Knight.Core;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService.SoapHandler;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Core.Monitor;
using System.IO;
using System.Threading;
using Cysafen.Knight.Core.System;
using log4net;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Core.Security;
using Cysafen.Knight.Entity.IISWebsite;
using System.Collections.Generic;
using Cysafen.Knight.InnerService.CommonMonitor;
using System.Xml.Serialization;
namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// RequestElement routing picks the operation from the name of the first element in the SOAP
    /// body, not from the SOAPAction header.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Services.Protocols.SoapDocumentService(RoutingStyle = System.Web.Services.Protocols.SoapServiceRoutingStyle.RequestElement)]
    [System.ComponentModel.ToolboxItem(false)]
    public class InService : System.Web.Services.WebService
    {
        /// <summary>
        /// Only Start2 assigns this field. Because each request gets a new service object, the
        /// value does not outlive that call.
        /// </summary>
        private Common _Common;
        /// <summary>
        /// Target of every SoapHeader("_Uh") attribute. ASP.NET fills it from the incoming header,
        /// which it can do only for a public field or property.
        /// </summary>
        public UserHeader _Uh;
        /// <summary>
        /// Logger named after InService. The type is resolved through
        /// MethodBase.GetCurrentMethod().DeclaringType while the field initialiser runs.
        /// </summary>
        ILog log4 = Core.Log.GetInstance(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created with every service object, so each request works with its own
        /// IISWebSiteManagement.
        /// </summary>
        IISWebSiteManagement iismgmt = new IISWebSiteManagement();
        /// <summary>
        /// Obsolete only produces a compile-time warning for C# callers. The method is still a
        /// WebMethod and stays in the published service.
        /// </summary>
        [Obsolete("此方法已过时")]
        [WebMethod(Description = "服务器当前操作事件")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GlobalMsg()
        {
            log4.Info("服务器当前操作事件");
            return Core.GlobalEvent.CurrentEvent();
        }
        [WebMethod(Description = "通过线程名来获取缓存内容")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetMsg(string thName)
        {
            // The key is a thread name, for example the GUID string that SiteCrt returns for its
            // background creation.
            return Core.GlobalEvent.GetMsg(thName);
        }
        [WebMethod(Description = "清除缓存的信息内容")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void ClearMsg(string thName)
        {
            log4.Info("清除缓存的信息内容");
            // Null or empty names are ignored silently and never reach GlobalEvent.ClearMsg.
            if (!string.IsNullOrEmpty(thName))
            {
                Core.GlobalEvent.ClearMsg(thName);
            }
        }
        /// <summary>
        /// 登录
        /// </summary>
        [WebMethod(Description = "用户登录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
		[KnightSoapExtension()]
		public bool AdminLogin(string UserName, string PassWord)
        {
            // The stored user and password are compared by exact, case-sensitive equality with the
            // encrypted input, so they must already be held in the form Encrypt produces. A null
            // stored user makes Equals throw, and the client then gets a fault instead of false.
            string savedUser = Configuration.Instance.User();
            string savedPwd = Configuration.Instance.Pwd();
            // Both parameters are overwritten with their encrypted form. The plain values are not
            // used after this point.
            UserName = Encrypt(UserName);
            PassWord = Encrypt(PassWord);
            if (savedUser.Equals(UserName) && savedPwd.Equals(PassWord))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 用户编辑
        /// </summary>
        [WebMethod(Description = "用户信息编辑")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
		[KnightSoapExtension()]
		public bool AdminEdit(string UserName, string PassWord)
        {
            // Encryption runs outside the try block. A failure there is neither caught nor logged
            // and reaches the client as a fault.
            UserName = Encrypt(UserName);
            PassWord = Encrypt(PassWord);
            try
            {
                // Returns whatever SetUserInfo reports. Only an exception becomes false, after its
                // message is written to the common log.
                return Configuration.Instance.SetUserInfo(UserName, PassWord);
            }
            catch (Exception ex)
            {
                Logs log = new Logs();
                log.WriteLog(LogFile.Common, "On edit admin information error:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses Core.Common.EncryptManager.EncryptTokenForPassword, not Helper.Common.Encrypt.
        /// AdminLogin and AdminEdit both go through this one method, and that shared path is what
        /// keeps stored and compared values in the same form.
        /// </summary>
        private string Encrypt(string keyStr)
        {
            return Core.Common.EncryptManager.EncryptTokenForPassword(keyStr);
        }
        /// <summary>
        /// 获取服务器系统信息
        /// </summary>
        [WebMethod(Description = "获取服务器信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
		public SystemInformation SysInfo()
        {
            log4.Info("获取服务器信息");
            return Cysafen.Knight.Core.SystemManager.GetSystemInformation();
        }
        /// <summary>
        /// 系统重启
        /// </summary>
        [WebMethod(Description = "重启系统")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void SystemReboot()
        {
            log4.Info("重启系统");
            // Returns nothing. The client learns of a failed restart only through a SOAP fault.
            Cysafen.Knight.Core.SystemManager.Restart();
        }
        /// <summary>
        /// 获取远程桌面端口
        /// </summary>
        [WebMethod(Description = "获取远程桌面端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
		[KnightSoapExtension()]
		public int RemoteDesktopPort()
        {
            log4.Info("获取远程桌面端口");
            return RemoteDesktop.Port;
        }
        /// <summary>
        /// 修改远程桌面端口
        /// </summary>
        [WebMethod(Description = "修改远程桌面端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RemoteDesktopPortEdt(int Port)
        {
            log4.Info("修改远程桌面端口");
            try
            {
                // The port is passed to the setter unchanged. Any exception the setter throws is
                // written to the common log and reported as false.
                RemoteDesktop.Port = Port;
                return true;
            }
            catch (Exception ex)
            {
                Logs log = new Logs();
                log.WriteLog(LogFile.Common, "On edit remote desktop prot error:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 远程桌面是否开启
        /// </summary>
        [WebMethod(Description = "远程桌面状态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RemoteDesktopState()
        {
            log4.Info("远程桌面状态");
            return RemoteDesktop.Enabled;
        }
        /// <summary>
        /// 启用/禁用远程桌面
        /// </summary>
        /// <param name="isEnable">启用(true) 禁用(false)</param>
        [WebMethod(Description = "远程桌面状态编辑")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RemoteDesktopConfig(bool isEnable)
        {
            log4.Info("远程桌面状态编辑");
            try
            {
                // Same pattern as RemoteDesktopPortEdt: an exception from the setter is logged and
                // becomes false, and a normal return counts as success.
                RemoteDesktop.Enabled = isEnable;
                return true;
            }
            catch (Exception ex)
            {
                Logs l = new Logs();
                l.WriteLog(LogFile.Common, "On get remote desktop configuration error:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 防火墙是否开启
        /// </summary>
        [WebMethod(Description = "防火墙状态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FirewallEnable()
        {
            log4.Info("防火墙状态");
            return Firewall.Enabled;
        }
        /// <summary>
        /// 启用/禁用防火墙
        /// </summary>
        [WebMethod(Description = "设置防火墙")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FirewallConfig(bool isEnable)
        {
            log4.Info("设置防火墙");
            // Unlike RemoteDesktopConfig, this catches nothing and returns true whenever the
            // setter returns. A failure shows up only as a SOAP fault.
            Firewall.Enabled = isEnable;
            return true;
        }
        /// <summary>
        /// 设置防火墙端口访问规则
        /// </summary>
        [WebMethod(Description = "设置防火墙端口访问规则，isUse?添加：删除")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FirewallPortRuleConfig(int Port, bool isUse)
        {
            log4.Info("设置防火墙端口访问规则，isUse?添加：删除");
            // When isUse is false, the port rule is removed and RemovePort's result is returned.
            // When it is true, a rule is added whose name is the port's decimal text, so port 8080
            // gets a rule named "8080".
            if (!isUse)
            {
                return Firewall.RemovePort(Port);
            }
            else
            {
                return Firewall.AddPort(Port.ToString(), Port);
            }

        }
        /// <summary>
        /// Has no WebMethod attribute, so it is not published as a SOAP operation and can only be
        /// called from other code.
        /// </summary>
        public bool FirewallApplicationRuleConfig(string path, bool isUse)
        {
            log4.Info("设置防火墙端口访问规则，isUse?添加：删除");
            if (!isUse)
            {
                return Firewall.RemoveApplication(path);
            }
            else
            {
                // The rule is named after the file part of the path, so C:\tools\app.exe gets the
                // name "app.exe". Removal identifies the rule by the full path instead.
                return Firewall.AddApplication(Path.GetFileName(path), path);
            }

        }
        /// <summary>
        /// 应用程序池cpu使用率
        /// </summary>
        [WebMethod(Description = "应用程序池CPU使用率(%)")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<AppPoolInfo> CPUUsage()
        {
            // Reads the shared HashCache entry "AppPoolList". The as-cast yields null when the
            // entry is missing or holds another type, and that null goes to the client unchanged.
            // The cache is only read here.
            return Core.Common.HashCache.Get("AppPoolList") as List<AppPoolInfo>;
        }

        [WebMethod(Description = "CPU使用率")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string CpuUsage()
        {
            // Differs from CPUUsage only in letter case. This one returns the string from
            // CpuMonitor.Instance rather than the cached per-application-pool list.
            return CpuMonitor.Instance.GetCpuData();
        }
        /// <summary>
        /// 硬盘读信息
        /// </summary>
        [WebMethod(Description = "硬盘读记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DiskReadRecord()
        {
            return DiskMonitor.Instance.GetDiskReadData();
        }
        /// <summary>
        /// 硬盘写信息
        /// </summary>
        [WebMethod(Description = "硬盘写记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DiskWriteRecord()
        {
            log4.Info("硬盘写记录");
            // Unlike DiskReadRecord, this read is logged.
            return DiskMonitor.Instance.GetDiskWriteData();
        }
        /// <summary>
        /// 物理内存信息
        /// </summary>
        [WebMethod(Description = "物理内存使用记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhyMemoryRecord()
        {
            // The first call to MemoryMonitor.Instance creates the singleton and so starts both
            // memory samplers. Later calls reuse it.
            return MemoryMonitor.Instance.GetPhysicMemoryData();
        }
        /// <summary>
        /// 虚拟内存信息
        /// </summary>
        [WebMethod(Description = "虚拟内存使用记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string VirtualMemoryRecord()
        {
            // Served by the same MemoryMonitor instance as PhyMemoryRecord, so both memory charts
            // are sampled from the same start.
            return MemoryMonitor.Instance.GetVirtualMemoryData();
        }
        /// <summary>
        /// 网络信息
        /// </summary>
        [WebMethod(Description = "网络发送记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string NetSentRecord()
        {
            // The first access to NetworkMonitor.Instance starts both network samplers. Sent and
            // received data therefore begin together, even if only one of them is ever requested.
            return NetworkMonitor.Instance.NetSentData();
        }
        /// <summary>
        /// 网络信息
        /// </summary>
        [WebMethod(Description = "网络接收记录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string NetRecvRecord()
        {
            return NetworkMonitor.Instance.NetRecvData();
        }
        /// <summary>
        /// 进程管理
        /// </summary>
        [WebMethod(Description = "服务器进程列表")]
        [XmlInclude(typeof(Cysafen.Knight.Entity.ProcessInfo))]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public ArrayList ProcList()
        {
            log4.Info("服务器进程列表");
            // The XmlInclude on this method lets the serializer write the ProcessInfo items held
            // in the untyped ArrayList.
            return SystemProcess.ProcessList();
        }
        /// <summary>
        /// 杀死进程
        /// </summary>
        [WebMethod(Description = "结束进程")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ProcKill(int pid)
        {
            log4.Info("结束进程");
            // Returns Kill's own result for the given process id. No check is made here that the
            // id exists.
            return SystemProcess.Kill(pid);
        }
        /// <summary>
        /// 系统服务
        /// </summary>
        [WebMethod(Description = "服务器服务列表")]
        [XmlInclude(typeof(ServiceInfo))]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public ArrayList OsSvrList()
        {
            log4.Info("服务器服务列表");
            // ServiceInfo is declared through XmlInclude so the ArrayList's elements serialize
            // with their concrete type.
            return SystemService.GetServiceList();
        }
        /// <summary>
        /// 停止服务
        /// </summary>
        [WebMethod(Description = "停止服务")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool OsSvrStop(string SvrName)
        {
            log4.Info("停止服务");
            // The service name is passed to SystemService as given. Starting goes through the
            // matching StartService call in OsSvrStart.
            return SystemService.StopService(SvrName);
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        [WebMethod(Description = "启动服务")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool OsSvrStart(string SvrName)
        {
            log4.Info("启动服务");
            return SystemService.StartService(SvrName);
        }
        /// <summary>
        /// 获取软件列表
        /// </summary>
        [WebMethod(Description = "服务器软件列表")]
        [XmlInclude(typeof(SoftwareInfo))]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public ArrayList OsSoftList()
        {
            log4.Info("服务器软件列表");
            // SoftwareInfo is declared through XmlInclude for the same reason as ProcList: the
            // returned ArrayList is untyped.
            return Cysafen.Knight.Core.System.Software.GetSoftwareList();
        }
        /// <summary>
        /// 系统磁盘使用概况
        /// </summary>
        [WebMethod(Description = "操作系统磁盘使用率")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetDiskUsedChart()
        {
            log4.Info("操作系统磁盘使用率");
            // Only drives whose IsReady is true are listed. Reading the format or size of a drive
            // that is not ready, such as an empty optical drive, would throw IOException.
            DriveInfo[] drives = Array.FindAll(DriveInfo.GetDrives(), d => d.IsReady);
            StringBuilder builder = new StringBuilder();
            // Builds a JSON-like array by hand, with single-quoted keys and strings, so the
            // consumer must accept that quoting. With no ready drives the result is "[]".
            builder.Append("[");
            for (int i = 0; i < drives.Length; i++)
            {
                builder.Append("{");
                builder.AppendFormat("'DriveFormat':'{0}',", drives[i].DriveFormat);
                // A name like C:\ loses its trailing backslash and is sent as C:.
                builder.AppendFormat("'Name':'{0}',", drives[i].Name.TrimEnd('\\'));
                // Bytes are divided by 1024^3 and formatted with two decimals in the invariant
                // culture, so the decimal mark is always a dot. For example, 53687091200 bytes
                // become 50.00. Sizes are written unquoted, as numbers.
                builder.AppendFormat("'TotalFreeSpace':{0},", (drives[i].TotalFreeSpace / (1024 * 1024 * 1024.0)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                builder.AppendFormat("'TotalSize':{0},", (drives[i].TotalSize / (1024 * 1024 * 1024.0)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                // An empty volume label is replaced by the text 系统磁盘. Any other label is written
                // unchanged.
                builder.AppendFormat("'VolumeLabel':'{0}'", drives[i].VolumeLabel == "" ? "系统磁盘" : drives[i].VolumeLabel);
                builder.Append("}");
                // A comma goes only between objects, never after the last one.
                if (i < drives.Length - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");
            return builder.ToString();
        }
        /// <summary>
        /// 端口占用
        /// </summary>
        [WebMethod(Description = "检测端口是否被占用")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool IsUsedPort(int Port)
        {
            log4.Info("检测端口是否被占用");
            // Returns CommonCommand.IsPortUsed's answer for the port as given.
            return CommonCommand.IsPortUsed(Port);
        }
        /// <summary>
        /// Web服务是否存在
        /// </summary>
        [WebMethod(Description = "获取服务器是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrExist(WebSvrType type)
        {
            log4.Info("获取服务器是否存在");
            // Every WebSvr* operation builds a new WebSvrController for the requested server type
            // on each call and works through its WebServer member. No controller is reused between
            // operations.
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.Exist();
        }
        /// <summary>
        /// Web服务是否可用
        /// </summary>
        [WebMethod(Description = "获取服务器是否可用")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrCanUse(WebSvrType type)
        {
            log4.Info("获取服务器是否可用");
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.CanUse();
        }
        /// <summary>
        /// Web服务是否正在运行中
        /// </summary>
        [WebMethod(Description = "获取服务状态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrStatus(WebSvrType type)
        {
            log4.Info("获取服务状态");
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.Status();
        }
        /// <summary>
        /// 服务停止
        /// </summary>
        [WebMethod(Description = "服务停止")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrStop(WebSvrType type)
        {
            log4.Info("服务停止");
            WebSvrController controller = new WebSvrController(type);
            // Stop, Start and Restart each return the WebServer method's own bool. Failures raised
            // as exceptions become SOAP faults.
            return controller.WebServer.Stop();
        }
        /// <summary>
        /// 服务启动
        /// </summary>
        [WebMethod(Description = "服务启动")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrStart(WebSvrType type)
        {
            log4.Info("服务启动");
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.Start();
        }
        /// <summary>
        /// 服务重启
        /// </summary>
        [WebMethod(Description = "服务重启")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrRestart(WebSvrType type)
        {
            log4.Info("服务重启");
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.Restart();
        }
        /// <summary>
        /// Web服务安装
        /// </summary>
        [WebMethod(Description = "服务安装")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        [Obsolete("该方法已过时")]
        public bool WebSvrInstall(WebSvrType type, string Path, int Port)
        {
            log4.Info("服务安装");
            WebSvrController controller = new WebSvrController(type);
            // Path and Port go to InstallServer unchanged, and its bool is returned.
            return controller.WebServer.InstallServer(Path, Port);
        }
        /// <summary>
        /// Web服务卸载
        /// </summary>
        [WebMethod(Description = "服务卸载")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obsolete("该方法已过时")]
        [KnightSoapExtension()]
        public bool WebSvrUnInstall(WebSvrType type)
        {
            log4.Info("服务卸载");
            WebSvrController controller = new WebSvrController(type);
            // The result of UnInstallServer is not examined. True is returned whenever it
            // completes without throwing.
            controller.WebServer.UnInstallServer();
            return true;
        }
        /// <summary>
        /// Web服务版本号
        /// </summary>
        [WebMethod(Description = "服务版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string WebSvrVer(WebSvrType type)
        {
            log4.Info("服务版本");
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.Version();
        }
        /// <summary>
        /// Web服务端口
        /// </summary>
        [WebMethod(Description = "服务端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public int WebSvrPort(WebSvrType type)
        {
            log4.Info("服务端口");
            // Port, default-document and site operations use WebSiteController and its WebSite
            // member, not WebSvrController.
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.SvrPort();
        }
        /// <summary>
        /// Web服务端口设置
        /// </summary>
        [WebMethod(Description = "编辑服务端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool WebSvrPortEdt(WebSvrType type, int Port)
        {
            log4.Info("编辑服务端口");
            WebSiteController controller = new WebSiteController(type);
            // The new port is forwarded unchanged, and SvrPortEdt's bool is returned.
            return controller.WebSite.SvrPortEdt(Port);
        }
        /// <summary>
        /// 服务器默认文档
        /// </summary>
        [WebMethod(Description = "服务默认文档，多个值以空格隔开")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DefDocument(WebSvrType type)
        {
            log4.Info("服务默认文档，多个值以空格隔开");
            WebSiteController controller = new WebSiteController(type);
            // Several default documents travel as one space-separated string, such as "index.html
            // default.aspx".
            return controller.WebSite.GetDefDoc();
        }
        /// <summary>
        /// 服务器默认文档设置
        /// </summary>
        [WebMethod(Description = "编辑服务默认文档，多个值以空格隔开")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DefDocumentEdt(WebSvrType type, string DefPage)
        {
            log4.Info("编辑服务默认文档，多个值以空格隔开");
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.SvrDefDocEdt(DefPage);
        }
        /// <summary>
        /// 获取服务器Dot Net版本列表
        /// </summary>
        [WebMethod(Description = "获取IIS上DotNet版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string[] DotNetVer()
        {
            log4.Info("获取IIS上DotNet版本");
            return DotNetAssist.GetAspNetVersions();
        }
        /// <summary>
        /// 获取默认Dot Net版本
        /// </summary>
        [WebMethod(Description = "获取IIS上默认DotNet")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DotNetDefVer()
        {
            log4.Info("获取IIS上默认DotNet");
            // Looks up site key "1" first and falls back to "1/root" only when that value is null.
            // If key "1" is absent altogether, the dictionary indexer throws KeyNotFoundException.
            // A missing "1/root" on the fallback path does the same.
            Dictionary<string, string> Dic = DotNetAssist.GetSitesAspNetVersion();
            if (Dic["1"] == null)
            {
                return Dic["1/root"];
            }
            else
            {
                return Dic["1"];
            }
        }
        /// <summary>
        /// 环境配置安装软件
        /// </summary>
        [WebMethod(Description = "环境配置安装软件")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void SoftsInstall(WebSvrType type, ArrayList SoftList, string InstallPath, int Port, string[] arr)
        {
            // Writes no log entry, unlike SoftsUnInstall. The type goes both to the controller
            // constructor and to InstallSofts, and the other arguments are forwarded unchanged.
            WebSvrController controller = new WebSvrController(type);
            controller.InstallSofts(type, SoftList, InstallPath, Port, arr);
        }
        /// <summary>
        /// 环境配置软件卸载
        /// </summary>
        [WebMethod(Description = "环境配置卸载软件")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void SoftsUnInstall(WebSvrType type, ArrayList SoftList, bool isUnstallSvr)
        {
            log4.Info("环境配置卸载软件");
            WebSvrController controller = new WebSvrController(type);
            // isUnstallSvr is forwarded as given to UnInstallSofts. The operation returns nothing,
            // so success is only the absence of a fault.
            controller.UnInstallSofts(type, SoftList, isUnstallSvr);
        }

        /// <summary>
        /// Ftp服务是否存在
        /// </summary>
        [WebMethod(Description = "Ftp是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FtpExist()
        {
            log4.Info("Ftp是否存在");
            // All FTP operations share FtpManager.Instance instead of building a controller per
            // call.
            return Core.Ftp.FtpManager.Instance.Exist();
        }
        /// <summary>
        /// Ftp所在路径
        /// </summary>
        [WebMethod(Description = "Ftp路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string FtpPath()
        {
            log4.Info("Ftp路径");
            return Core.Ftp.FtpManager.Instance.GetPath();
        }
        /// <summary>
        /// 获取ftp列表
        /// </summary>
        [WebMethod(Description = "获取ftp列表")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<Core.Ftp.FtpUser> GetFtpList()
        {
            log4.Info("获取ftp列表");
            // GetFtpList and GetUser both return FtpManager.Instance.GetUser(), under two
            // operation names.
            return Core.Ftp.FtpManager.Instance.GetUser();
        }
        /// <summary>
        /// 添加ftp
        /// </summary>
        [WebMethod(Description = "添加ftp用户")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool AddFTPUser(string ftpUser, string ftpPwd, int DiskQuota, string documentroot)
        {
            log4.Info("添加Ftp用户");
            // DiskQuota and documentroot are forwarded unchanged, and AddFTPUser's bool is
            // returned.
            return Core.Ftp.FtpManager.Instance.AddFTPUser(ftpUser, ftpPwd, DiskQuota, documentroot);
        }
        /// <summary>
        /// 删除ftp
        /// </summary>
        [WebMethod(Description = "删除ftp用户")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DelFtpUser(string ftpUser)
        {
            log4.Info("删除ftp用户");
            return Core.Ftp.FtpManager.Instance.DelFTPUser(ftpUser);
        }
        /// <summary>
        /// 修改ftp用户信息
        /// </summary>
        [WebMethod(Description = "修改ftp用户")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool UpdateFtpUser(string oldFtpName, string newftpUser, string ftpPwd, int DiskQuota, string documentroot)
        {
            log4.Info("修改ftp用户");
            // The argument order is old name first, then the new name, password, quota and root
            // directory.
            return Core.Ftp.FtpManager.Instance.AlterFTPUser(oldFtpName, newftpUser, ftpPwd, DiskQuota, documentroot);
        }
        /// <summary>
        /// 判断ftp用户是否存在
        /// </summary>
        [WebMethod(Description = "判断ftp用户是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ExistFtpUser(string userName)
        {
            log4.Info("ftp用户是否存在");
            return Core.Ftp.FtpManager.Instance.ExistUser(userName);
        }
        /// <summary>
        /// Ftp服务版本号
        /// </summary>
        [WebMethod(Description = "Ftp安装版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string FtpVer()
        {
            log4.Info("Ftp安装版本");
            // Reports the installed version through FtpManager. FtpVersion below returns a fixed
            // string instead.
            return Core.Ftp.FtpManager.Instance.GetVersion();
        }
        [WebMethod(Description = "Ftp提供版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string FtpVersion()
        {
            // A fixed string, returned without looking at the installation.
            return "6.4";
        }
        /// <summary>
        /// 获取ftp用户
        /// </summary>
        [WebMethod(Description = "获取Ftp用户列表")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<Core.Ftp.FtpUser> GetUser()
        {
            log4.Info("获取Ftp用户列表");
            return Core.Ftp.FtpManager.Instance.GetUser();
        }
        /// <summary>
        /// 创建站点时创建默认的ftp
        /// </summary>
        [WebMethod(Description = "创建站点时创建默认的ftp")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool AutoCreFtp(WebSvrType type, string SiteName, string ftpUser, string ftpPwd, int value)
        {
            log4.Info("创建站点时创建默认的ftp");
            // SiteName, the account details and value are forwarded unchanged to
            // FtpController.AutoCreFtp, a static call.
            return Core.Ftp.FtpController.AutoCreFtp(type, SiteName, ftpUser, ftpPwd, value);
        }
        /// <summary>
        /// 点击站点时获取创建的ftp信息
        /// </summary>
        [WebMethod(Description = "点击站点时获取创建的ftp信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetFtpInfo(WebSvrType type, string SiteName)
        {
            log4.Info("点击站点时获取创建的ftp信息");
            return Core.Ftp.FtpController.GetFtpInfo(type, SiteName);
        }
        /// <summary>
        /// ftp备份
        /// </summary>
        [WebMethod(Description = "ftp备份")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FtpBack(string path)
        {
            // Backup and restore both take one path and return FtpManager's bool directly. Neither
            // writes a log entry.
            return Core.Ftp.FtpManager.Instance.FtpBack(path);
        }
        /// <summary>
        /// ftp还原
        /// </summary>
        [WebMethod(Description = "ftp还原")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool FtpRestore(string path)
        {
            return Core.Ftp.FtpManager.Instance.FtpRestore(path);
        }

        /// <summary>
        /// Zend是否存在
        /// </summary>
        [WebMethod(Description = "Zend是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ZendExist(WebSvrType type)
        {
            log4.Info("Zend是否存在");
            WebSvrController controller = new WebSvrController(type);
            // PhpRootPath is called twice. A null or empty root returns false before any
            // PhpManager is created.
            if (String.IsNullOrEmpty(controller.WebServer.PhpRootPath()))
            {
                return false;
            }
            return new PhpManager(controller.WebServer.PhpRootPath()).ZendExist();
        }
        /// <summary>
        /// Zend所在路径
        /// </summary>
        [WebMethod(Description = "Zend所在路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ZendPath(WebSvrType type)
        {
            log4.Info("Zend所在路径");
            WebSvrController controller = new WebSvrController(type);
            // Unlike ZendExist, no empty-root check is made here. Whatever PhpRootPath returns,
            // including null, is handed to PhpManager.
            return new PhpManager(controller.WebServer.PhpRootPath()).ZendPath();
        }
        /// <summary>
        /// Zend服务版本号
        /// </summary>
        [WebMethod(Description = "Zend安装版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ZendVer(WebSvrType type)
        {
            log4.Info("Zend安装版本");
            WebSvrController controller = new WebSvrController(type);
            // Uses the same unchecked root path as ZendPath.
            return new PhpManager(controller.WebServer.PhpRootPath()).ZendVersion();
        }
        [WebMethod(Description = "Zend提供版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ZendVersion(WebSvrType type)
        {
            // Returns a fixed string and ignores type.
            return "3.3.3";
        }
        /// <summary>
        /// 获取站点列表
        /// </summary>
        [WebMethod(Description = "站点列表")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public ArrayList Sites(WebSvrType type)
        {
            log4.Info("加载站点列表-->LoadSite");
            WebSiteController controller = new WebSiteController(type);
            // The site list comes from the WebSite object for the given server type and is
            // returned as an untyped ArrayList.
            return controller.WebSite.Sites();
        }
        /// <summary>
        /// 获取IIS服务版本
        /// </summary>
        [WebMethod(Description = "获取IIS版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetIISVersion()
        {
            log4.Info("获取IIS版本");
            // Uses the parameterless WebSiteController, since the IIS version query takes no
            // server type.
            WebSiteController controller = new WebSiteController();
            return controller.Version();
        }

        /// <summary>
        /// iis监控
        /// </summary>
        [WebMethod(Description = "iis监控")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<WebSiteInfo> Iismonitor(WebSvrType type)
        {
            log4.Info("iis监控");
            // type is accepted but not used. The result comes from RefreshIis.Iismonitoring().
            return RefreshIis.Iismonitoring();
        }


        /// <summary>
        /// 查看站点信息
        /// </summary>
        [WebMethod(Description = "站点信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public WebSiteInfo SiteInfo(WebSvrType type, string Name)
        {
            log4.Info("站点信息");
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.SiteInfo(Name);
        }
        /// <summary>
        /// 创建站点，线程操作
        /// </summary>
        /// <returns>创建线程的名称</returns>
        [WebMethod(Description = "创建站点，线程操作")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string SiteCrt(WebSvrType type, WebSiteInfo site)
        {
            log4.Info("创建站点");
            object[] thArr;
            thArr = new object[] { type, site };
            // The delegate binds to the private SiteCrt(object) overload, the only one that
            // matches ParameterizedThreadStart. The work array carries type at index 0 and site at
            // index 1.
            Thread t = new Thread(new ParameterizedThreadStart(SiteCrt));
            // A new GUID string names the thread and is returned before creation finishes. The
            // caller learns only that the work has started, not the bool from WebSiteCrt.
            t.Name = Guid.NewGuid().ToString();
            t.Start(thArr);

            return t.Name;
        }
        [WebMethod(Description = "创建站点,无线程操作")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SiteCrt2(WebSvrType type, WebSiteInfo site)
        {
            // Creates the site synchronously. Unlike SiteCrt and SiteEdt, a Port of 0 is passed
            // through unchanged.
            WebSiteController controller = new WebSiteController(type);

            return controller.WebSite.WebSiteCrt(site);
        }
        [WebMethod(Description = "创建站点,无线程操作创建user用户")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void SiteCrt3(WebSvrType type, WebSiteInfo site)
        {
            // The site directory is created when missing. CreateDirectory also creates any missing
            // parent folders.
            if (!Directory.Exists(site.SiteDir))
            {
                Directory.CreateDirectory(site.SiteDir);
            }

            // When no log directory is given, logs go into the site directory itself.
            if (string.IsNullOrEmpty(site.SiteLogDir))
            {
                site.SiteLogDir = site.SiteDir;
            }
            if (!Directory.Exists(site.SiteLogDir))
            {
                Directory.CreateDirectory(site.SiteLogDir);
            }


            // An 8-character random password is generated for each site. It goes only to
            // CreateAccount and IisCreateSiteAndUser and is not returned.
            string password = Core.Common.StringUtility.RandomStr(8);
            // The user name is Knight_, then up to the first 10 characters of the site name, then
            // a number from 0 to 99. For example, site shop.example with a draw of 7 gives
            // Knight_shop.examp_7. Sites sharing their first 10 characters can draw the same name.
            string userName = string.Format("Knight_{0}_{1}", (site.Name.Length > 10 ? site.Name.Substring(0, 10) : site.Name), new Random().Next(0, 100));
            // The account must exist before SetFolderACL can grant it rights. IisCreateSiteAndUser
            // then receives the same name and password.
            Account.CreateAccount(userName, password, "小骑士创建访问IIS的匿名用户" + userName);
            // Grants read, write, append, execute, attribute and extended-attribute access, plus
            // ReadPermissions and Synchronize. Delete, changing permissions and taking ownership
            // are not included.
            Account.SetFolderACL(site.SiteDir, userName,
                                             System.Security.AccessControl.FileSystemRights.ReadData
                                             | System.Security.AccessControl.FileSystemRights.WriteData
                                             | System.Security.AccessControl.FileSystemRights.AppendData
                                             | System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes
                                             | System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes
                                             | System.Security.AccessControl.FileSystemRights.ExecuteFile
                                             | System.Security.AccessControl.FileSystemRights.ReadAttributes
                                             | System.Security.AccessControl.FileSystemRights.WriteAttributes
                                             | System.Security.AccessControl.FileSystemRights.ReadPermissions
                                             | System.Security.AccessControl.FileSystemRights.Synchronize
                                             , System.Security.AccessControl.AccessControlType.Allow);
            iis6Assist.IisCreateSiteAndUser(site, userName, password, 0);

        }
        private void SiteCrt(object obj)
        {
            object[] arr = obj as object[];
            // The casts and indexes must match the array SiteCrt builds: the WebSvrType first, the
            // WebSiteInfo second.
            WebSvrType type = (WebSvrType)arr[0];
            WebSiteInfo site = arr[1] as WebSiteInfo;
            // A Port of 0 is replaced by 80, while any other value, such as 8080, stays as it is.
            site.Port = site.Port == 0 ? 80 : site.Port;
            WebSiteController controller = new WebSiteController(type);

            // The bool from WebSiteCrt is discarded. Nothing in this thread reports success or
            // failure back to the caller.
            controller.WebSite.WebSiteCrt(site);

        }

        private void SetCreateSiteMsg()
        {
            GlobalEvent.SetMsg("正在添加站点信息");
        }
        /// <summary>
        /// WEB站点编辑
        /// </summary>
        [WebMethod(Description = "站点编辑")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SiteEdt(WebSvrType type, string oldName, WebSiteInfo site)
        {
            log4.Info("站点编辑");
            // Uses the same rule as the background creation: a Port of 0 becomes 80.
            site.Port = site.Port == 0 ? 80 : site.Port;
            WebSiteController controller = new WebSiteController(type);
            // The new settings come first, then the old name that identifies the existing site.
            return controller.WebSite.WebSiteEdt(site, oldName);
        }
        /// <summary>
        /// 删除站点
        /// </summary>
        [WebMethod(Description = "删除站点")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SiteDel(WebSvrType type, string Name)
        {
            log4.Info("删除站点");
            WebSiteController controller = new WebSiteController(type);
            // The Windows account whose name equals the site name is deleted only after WebSiteDel
            // succeeds. If DeleteAccount then throws, the site is already gone and the client sees
            // a fault.
            if (controller.WebSite.WebSiteDel(Name))
            {
                Account.DeleteAccount(Name);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 站点是否存在
        /// </summary>
        [WebMethod(Description = "站点是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SiteExist(WebSvrType type, string Name)
        {
            log4.Info("站点是否存在");
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.SiteExist(Name);

        }
        /// <summary>
        /// 启动或停止站点
        /// </summary>
        /// <param name="isRun">True-启动，False-停止</param>
        [WebMethod(Description = "启动或停止站点;True-启动，False-停止")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SiteStatus(WebSvrType type, string Name, bool isRun)
        {
            log4.Info("启动或停止站点;True-启动，False-停止");
            WebSiteController controller = new WebSiteController(type);
            // With isRun true the site is started, with false it is stopped, both through
            // WebSiteStatus.
            return controller.WebSite.WebSiteStatus(Name, isRun);
        }
        /// <summary>
        /// 暂停站点
        /// </summary>
        [WebMethod(Description = "暂停站点，只支持IIS操作，Apache和Nginx目前不支持")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SitePause(WebSvrType type, string name)
        {
            log4.Info("暂停站点，只支持IIS操作，Apache和Nginx目前不支持");
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.SitePause(name);
        }
        /// <summary>
        /// 备份iis站点信息
        /// </summary>
        /// <param name="Name">[0]站点名</param>
        /// <param name="SiteDir">[1]站点路径</param>
        /// <param name="SiteLogDir">[2]站点日志路径</param>
        /// <param name="Domain">[3]绑定域名（格式：IP:端口:域名）</param>
        /// <param name="Port">[4]端口号</param>
        /// <param name="SiteStatus">[5]站点状态</param>
        /// <param name="DefDoc">[6]默认文档</param>
        /// <param name="BandLimit">[7]带宽限制</param>
        /// <param name="ConnLimit">[8]连接限制</param>
        /// <param name="isSingleAppPool">[9]应用程序池</param>
        /// <param name="NetVer">[10]dot net版本</param>
        /// <param name="path">文件路劲</param>
        [WebMethod(Description = "备份iis站点信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool backSiteInfo(string path, string Name, string SiteDir, string SiteLogDir, string Domain, string Port, string SiteStatus
            , string DefDoc, string BandLimit, string ConnLimit, string isSingleAppPool, string NetVer)
        {
            log4.Info("备份站点信息，只支持IIS操作，Apache和Nginx目前不支持");
            // After path, the eleven site fields are forwarded in the documented index order 0 to
            // 10.
            return BackSiteInfo.backSiteInfo(path, Name, SiteDir, SiteLogDir, Domain, Port, SiteStatus, DefDoc, BandLimit, ConnLimit, isSingleAppPool, NetVer);
        }
        [WebMethod(Description = "备份Apache站点信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool backApacheSiteInfo(string path, string Name, string SiteDir, string SiteLogDir, string Domain, string Port, string SiteStatus
            , string DefDoc)
        {
            log4.Info("备份Apache站点信息");
            // Apache backup forwards only the first eight of those fields. It sends no bandwidth,
            // connection, application-pool or .NET values.
            return BackSiteInfo.backApacheSiteInfo(path, Name, SiteDir, SiteLogDir, Domain, Port, SiteStatus, DefDoc);
        }
        /// <summary>
        /// 还原iis站点信息
        /// </summary>
        /// <param name="path">文件路径</param>
        [WebMethod(Description = "还原站点信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public DataTable restoreSiteInfo(string path)
        {
            log4.Info("还原站点信息，只支持IIS操作，Apache和Nginx目前不支持");
            // Returns the DataTable that RestoreSiteInfo builds from the file at path.
            return BackSiteInfo.RestoreSiteInfo(path);
        }
        /// <summary>
        /// iis备份站点初始化
        /// </summary>
        [WebMethod(Description = "IIS备份站点初始化")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool InitWebSiteBack(string path)
        {
            log4.Info("备份站点初始化，只支持IIS操作，Apache和Nginx目前不支持");
            // IIS and Apache backup initialisation are separate operations, each taking its own
            // file path.
            return BackSiteInfo.InitWebSiteBack(path);
        }
        /// <summary>
        /// Apache备份站点初始化
        /// </summary>
        [WebMethod(Description = "Apache备份站点初始化")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool InitApacheSiteBack(string path)
        {
            log4.Info("Apache备份站点初始化");
            return BackSiteInfo.InitApacheBack(path);
        }
        /// <summary>
        /// PHP是否存在
        /// </summary>
        [WebMethod(Description = "PHP是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpExist(WebSvrType type)
        {
            // Any exception, including one from building the controller for the type, is
            // swallowed. False therefore covers both "not installed" and "check failed".
            try
            {
                WebSvrController controller = new WebSvrController(type);
                return controller.WebServer.PhpExist();
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 获取PHP版本
        /// </summary>
        [WebMethod(Description = "PHP版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpVersion(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.PhpVersion();
        }
        /// <summary>
        /// 获取PHP根目录
        /// </summary>
        [WebMethod(Description = "PHP根目录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpRootPath(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.PhpRootPath();
        }
        /// <summary>
        /// 设置PHP允许上传文件大小
        /// </summary>
        [WebMethod(Description = "PHP上传文件大小设置")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpUploadMaxSizeSetting(WebSvrType type, int Size)
        {
            WebSvrController controller = new WebSvrController(type);

            // PhpManager's outcome is not inspected. True is returned whenever
            // SetMaxUploadFileSize completes without throwing.
            new PhpManager(controller.WebServer.PhpRootPath()).SetMaxUploadFileSize(Size);
            return true;
        }
        /// <summary>
        /// 获取PHP允许上传文件大小
        /// </summary>
        [WebMethod(Description = "获取PHP上传文件大小")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpUploadMaxSize(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            // The size is returned as the string PhpManager reports, without being parsed.
            return new PhpManager(controller.WebServer.PhpRootPath()).GetMaxUploadFileSize();
        }
        
        /// <summary>
        /// 设置php应用扩展
        /// </summary>
        [WebMethod(Description = "设置PHP应用扩展")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpExtend(WebSvrType type, bool Open, PhpExtend Extend)
        {
            WebSvrController controller = new WebSvrController(type);
            // Extend comes first and Open second, the reverse of this operation's parameters.
            return new PhpManager(controller.WebServer.PhpRootPath()).PhpExtendSetting(Extend, Open);
        }
        /// <summary>
        /// PHP是否允许上传文件
        /// </summary>
        [WebMethod(Description = "PHP是否允许上传")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpFileCanUpload(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            // FileUpload() reads the upload setting, and the FileUpload(bool) overload in
            // PhpFileUploadSetting writes it.
            return new PhpManager(controller.WebServer.PhpRootPath()).FileUpload();
        }
        /// <summary>
        /// 设置PHP是否允许上传文件
        /// </summary>
        [WebMethod(Description = "PHP是否允许上传")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpFileUploadSetting(WebSvrType type, bool Open)
        {
            WebSvrController controller = new WebSvrController(type);

            return new PhpManager(controller.WebServer.PhpRootPath()).FileUpload(Open);
        }
        /// <summary>
        /// 安装PHP支持
        /// </summary>
        /// <param name="PhpDir">指定PHP所在路径</param>
        [WebMethod(Description = "安装PHP支持")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        [Obsolete("该方法已过时")]
        public bool PhpSupport(WebSvrType type, string PhpDir)
        {
            WebSvrController controller = new WebSvrController(type);
            // Obsolete, but still published. The PHP directory is forwarded unchanged.
            return controller.WebServer.PhpSupport(PhpDir);
        }
        [WebMethod(Description = "添加iisGzip")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool IISGzipSupport()
        {
            // && short-circuits, so the Gzip extension entry is added only if IisGzip(true)
            // succeeded. The dll path is fixed to C:\WINDOWS\system32\inetsrv\gzip.dll.
            return iis6Assist.IisGzip(true) && iis6Assist.EditExtends(true, "Gzip", "C:\\WINDOWS\\system32\\inetsrv\\gzip.dll");
        }
        [WebMethod(Description = "删除iisGzip")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DelIISGzipSupport()
        {
            // Removal passes an empty path and likewise skips EditExtends when IisGzip(false)
            // returns false.
            return iis6Assist.IisGzip(false) && iis6Assist.EditExtends(false, "Gzip", "");
        }
        [WebMethod(Description = "添加apacheGzip")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ApacheGzipSupport()
        {
            // Static ApacheController call, with no server type and no log entry. NginxGzipSupport
            // follows the same pattern.
            return ApacheController.ApacheGzip();
        }
        [WebMethod(Description = "添加nginxGzip")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool NginxGzipSupport()
        {
            return NginxController.NginxGzip();
        }
        [WebMethod(Description = "添加nginx伪静态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool NginxUrlRewrite(string siteName, string sitePath)
        {
            return NginxController.NginxUrlRewrite(siteName, sitePath);
        }
        [WebMethod(Description = "添加apache伪静态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ApacheUrlRewrite(bool isopen, string sitePath)
        {
            // isopen and sitePath are forwarded unchanged to ApacheController.ApacheUrlRewrite.
            return ApacheController.ApacheUrlRewrite(isopen, sitePath);
        }
        /// <summary>
        /// 卸载PHP
        /// </summary>
        [WebMethod(Description = "卸载PHP")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        [Obsolete("该方法已过时")]
        public bool PhpDisabled(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.DisabledPhp();
        }
        /// <summary>
        /// URLRewrite是否存在
        /// </summary>
        [WebMethod(Description = "伪静态是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RewriteExist(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.RewriteExist();
        }
        /// <summary>
        /// 启用Rewrite
        /// </summary>
        [WebMethod(Description = "启用伪静态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RewriteSupport(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            // Enabling and disabling go through RewriteEnable and DisabledRewrite on the per-type
            // server object.
            return controller.WebServer.RewriteEnable();
        }
        [WebMethod(Description = "单个站点添加过滤器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool AddIISFilter(string siteName, string filterName, string filterPath)
        {
            return iis6Assist.AddFilter(siteName, filterName, filterPath);
        }
        [WebMethod(Description = "单个站点删除过滤器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DeleteIISFilter(string siteName, string filterName)
        {
            // OneSiteDeleteFilters takes filterName first and siteName second, the reverse of this
            // operation's parameters.
            return iis6Assist.OneSiteDeleteFilters(filterName, siteName);
        }
        [WebMethod(Description = "IIS删除过滤器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DeleteIISFilters(string filterName)
        {
            // Removes the named filter through DeleteFilters without a site name, unlike
            // DeleteIISFilter.
            return iis6Assist.DeleteFilters(filterName);
        }
        /// <summary>
        /// 禁用Rewrite
        /// </summary>
        [WebMethod(Description = "禁用伪静态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool RewriteDisabled(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.DisabledRewrite();
        }
        /// <summary>
        /// PhpMyAdmin是否存在
        /// </summary>
        [WebMethod(Description = "PhpMyAdmin是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PhpMyAdminExist(WebSvrType type)
        {
            // Same catch-all pattern as PhpExist: any exception becomes false.
            try
            {
                WebSvrController controller = new WebSvrController(type);
                return controller.WebServer.PhpMyAdminExist();
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// PhpMyAdmin的路径
        /// </summary>
        [WebMethod(Description = "PhpMyAdmin的路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpMyAdminPath(WebSvrType type)
        {
            WebSvrController controller = new WebSvrController(type);
            return controller.WebServer.PhpMyAdminPath();
        }
        /// <summary>
        /// 安装PhpMyAdmin
        /// </summary>
        [WebMethod(Description = "PhpMyAdmin安装")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        [Obsolete("该方法已过时")]
        public bool InstallPhpMyAdmin(WebSvrType type, string PhpAdminDir)
        {
            WebSvrController controller = new WebSvrController(type);
            // Obsolete, but still published. The directory is forwarded to InstallPhpAdmin
            // unchanged.
            return controller.WebServer.InstallPhpAdmin(PhpAdminDir);
        }
        /// <summary>
        /// PhpMyAdmin的版本
        /// </summary>
        [WebMethod(Description = "PhpMyAdmin安装版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpMyAdminVer()
        {
            // Returns the same fixed string as PhpMyAdminVersion, without inspecting the
            // installation.
            return "3.3.10";
        }
        [WebMethod(Description = "PhpMyAdmin提供版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string PhpMyAdminVersion()
        {
            return "3.3.10";
        }
        /// <summary>
        /// MySql是否存在
        /// </summary>
        [WebMethod(Description = "MySQL是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySQLExist()
        {
            log4.Info("MySQL是否存在");
            return DataBaseUtility.ChkMYSQLSvrExists();
        }
        /// <summary>
        /// Mysql运行状态
        /// </summary>
        [WebMethod(Description = "MySQL状态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySQLState()
        {
            log4.Info("MySQL状态");
            return DataBaseUtility.ChkMYSvrIsRun();
        }
        /// <summary>
        /// MySql安装路径
        /// </summary>
        [WebMethod(Description = "MySQL安装路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string MySqlPath()
        {
            log4.Info("MySQL安装路径");
            return MySqlManager.Instance.GetRootPath();
        }
        /// <summary>
        /// MySql安装版本
        /// </summary>
        [WebMethod(Description = "MySQL安装版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string MySqlVer()
        {
            log4.Info("MySQL安装版本");
            return MySqlManager.Instance.GetVersion();
        }
        [WebMethod(Description = "MySQL提供版本")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string MySqlVerion()
        {
            // A fixed string. MySqlVer reports the installed version through MySqlManager.
            return "5.1.55";
        }
        /// <summary>
        /// 设置MySql监听端口
        /// </summary>
        /// <param name="Port">端口号</param>
        [WebMethod(Description = "设置MySQL 监听端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySqlListenPortSetting(int Port)
        {
            log4.Info("设置MySQL 监听端口");
            // Returns ResetListenPort's bool. The port is not range-checked here.
            return MySqlManager.Instance.ResetListenPort(Port);
        }
        /// <summary>
        /// 获取MySql监听端口
        /// </summary>
        [WebMethod(Description = "获取MySQL监听端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public int MySqlListenPort()
        {
            log4.Info("获取MySQL监听端口");
            return MySqlManager.Instance.GetListenPort();
        }
        /// <summary>
        /// 设置MySql管理员密码
        /// </summary>
        /// <param name="Pwd">新密码</param>
        [WebMethod(Description = "设置MySQL密码")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySQLPwdReSet(string Pwd)
        {
            log4.Info("设置MySQL密码");
            // Resets the password through MySqlManager.Instance. ReSetMySQLPwd below uses
            // MysqlHelper instead.
            return MySqlManager.Instance.ResetPassword(Pwd);
        }
        [WebMethod(Description = "设置MySQL密码2")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ReSetMySQLPwd(string Pwd)
        {
            // A second password-reset path, through MysqlHelper.ResetPWD, with no log entry.
            return MysqlHelper.ResetPWD(Pwd);
        }

        /// <summary>
        /// MsSql是否存在
        /// </summary>
        [WebMethod(Description = "MsSQL是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MsSQLExist()
        {
            log4.Info("MsSQL是否存在");
            return DataBaseUtility.ChkMSSvrExists();
        }
        /// <summary>
        /// MsSql运行状态
        /// </summary>
        [WebMethod(Description = "MsSQL状态")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MsSQLState()
        {
            log4.Info("MsSQL状态");
            // True if either check reports a running server. The express-edition check runs first,
            // and the second is skipped when the first already returns true.
            return DataBaseUtility.ChkMSSQLREXPIsRun() || DataBaseUtility.ChkMSSvrIsRun();
        }

        /// <summary>
        /// 数据库文件所在位置
        /// </summary>
        /// <param name="type">数据库类型</param>
        [WebMethod(Description = "数据库存放路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DataBasePath(DatabaseType type)
        {
            log4.Info("数据库存放路径");
            // Uses the static GetDbPath, so no per-type controller is created.
            return DataBaseController.GetDbPath(type);
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        /// <param name="DbSize">数据库文件大小（单位：MB）</param>
        /// <param name="DbPath">数据库存放路径</param>
        /// <param name="DbLogSize">数据库日志文件大小（单位：MB）</param>
        [WebMethod(Description = "数据库创建")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseCrt(DatabaseType type, string DbName, int DbSize, string DbPath, int DbLogSize)
        {
            log4.Info("数据库创建");
            // All DataBase* operations pick their controller through
            // DataBaseController.GetInstance(type) and return its bool unchanged.
            return DataBaseController.GetInstance(type).DataBaseCrt(DbName, DbSize, DbPath, DbLogSize);
        }
        /// <summary>
        /// 数据库备份
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        /// <param name="BakPath">备份路径（包括备份文件名，不包括扩展名）</param>
        /// <param name="reName">是否重命名</param>
        [WebMethod(Description = "数据库备份")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseBak(DatabaseType type, string DbName, string BakPath, bool reName)
        {
            log4.Info("数据库备份");
            return DataBaseController.GetInstance(type).DataBaseBak(DbName, BakPath, reName);
        }
        /// <summary>
        /// 数据库删除
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        [WebMethod(Description = "数据库删除")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseDel(DatabaseType type, string DbName)
        {
            log4.Info("数据库删除");
            return DataBaseController.GetInstance(type).DataBaseDel(DbName);
        }
        /// <summary>
        /// 数据库压缩
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        [WebMethod(Description = "压缩数据库")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseZip(DatabaseType type, string DbName)
        {
            log4.Info("压缩数据库");
            return DataBaseController.GetInstance(type).DataBaseZip(DbName);
        }
        /// <summary>
        /// 附加数据库
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="dbPath">数据库全路径（包括文件名和扩展名）</param>
        /// <param name="dbName">数据库名</param>
        [WebMethod(Description = "附加数据库")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseAttach(DatabaseType type, string dbPath, string dbName)
        {
            log4.Info("附加数据库");
            // The full file path comes before the database name.
            return DataBaseController.GetInstance(type).AttachDatabase(dbPath, dbName);
        }
        /// <summary>
        /// 数据库还原
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        /// <param name="BakPath">备份路径（包括文件名，不包括扩展名）</param>
        [WebMethod(Description = "数据库恢复")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseRecover(DatabaseType type, string DbName, string BakPath)
        {
            log4.Info("数据库恢复");
            return DataBaseController.GetInstance(type).DataBaseRecover(DbName, BakPath);
        }
        /// <summary>
        /// 数据库是否存在
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="DbName">数据库名称</param>
        [WebMethod(Description = "数据库是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseExists(DatabaseType type, string DbName)
        {
            log4.Info("数据库是否存在");
            return DataBaseController.GetInstance(type).DataBaseExists(DbName);
        }
        /// <summary>
        /// 创建数据库用户
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="User">用户名</param>
        /// <param name="Pwd">用户密码</param>
        /// <param name="dbName">数据库名称</param>
        [WebMethod(Description = "创建数据库用户")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DataBaseUserCrt(DatabaseType type, string User, string Pwd, string dbName)
        {
            log4.Info("创建数据库用户");
            return DataBaseController.GetInstance(type).DataBaseUserCrt(User, Pwd, dbName);
        }
        /// <summary>
        /// 执行Sql语句，返回受影响的行(UPDATE、INSERT、DELETE语句)
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="SqlQuery">SQL语句</param>
        [WebMethod(Description = "执行SQL语句，返回受影响的行")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ExecNonQuery(DatabaseType type, string SqlQuery)
        {
            log4.Info("执行SQL语句，返回受影响的行");
            // ExecQuery's count is turned into a bool. Any result of 0 or more counts as success,
            // so an UPDATE matching no rows (0) returns true, and only -1 or lower returns false.
            return DataBaseController.GetInstance(type).ExecQuery(SqlQuery) > -1;
        }
        /// <summary>
        /// 执行Sql语句，返回DataSet对象(select语句)
        /// </summary>
        /// <param name="type">数据库类型</param>
        /// <param name="SqlQuery">SQL语句</param>
        [WebMethod(Description = "执行SQL语句，返回DataSet对象")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public DataSet ExecDataSet(DatabaseType type, string SqlQuery)
        {
            log4.Info("执行SQL语句，返回DataSet对象");
            // The DataSet from DoExecSql is serialized whole into the SOAP response.
            return DataBaseController.GetInstance(type).DoExecSql(SqlQuery);
        }
        /// <summary>
        /// 执行Sql文件(当数据库创建完之后，执行文件中的sql语句)
        /// </summary>
        /// <param name="type">数据库类型</param>
        [WebMethod(Description = "执行SQL文件")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ExecSqlFile(DatabaseType type, string dbName, string file)
        {
            log4.Info("执行SQL文件");
            // Always uses MySql.instance, whatever type is given. file is passed first and dbName
            // second, and any result other than -1 counts as success.
            return MySql.instance.ExecSqlStr(file, dbName) != -1;
        }
        /// <summary>
        /// 设置数据库服务的运行状态
        /// </summary>
        /// <param name="isRun">true-启动 false-停止</param>
        /// <param name="type">数据库类型</param>
        [WebMethod(Description = "设置Sql服务的运行状态：启动|停止")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DatabaseStatus(DatabaseType type, bool isRun)
        {
            log4.Info("设置Sql服务的运行状态：启动|停止");
            // isRun true starts the database service, false stops it, through the per-type
            // controller.
            return DataBaseController.GetInstance(type).DatabaseStatus(isRun);
        }
        [WebMethod(Description = "根据mysql配置信息进行登录")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySqlLogin()
        {
            log4.Info("根据mysql配置信息进行登录");
            return MySql.instance.MySqlLogin();
        }
        [WebMethod(Description = "配置MySQL数据库信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySqlConfig(string server, string uid, string pwd, int port, string nick)
        {
            log4.Info("配置MySQL数据库信息");
            // Builds a MySQL DbConfigInfo from the arguments, with DbType fixed to MySql, and
            // returns UpdateDb's result.
            Core.KnightConfig.KnightConfig config = new Core.KnightConfig.KnightConfig();
            Core.KnightConfig.DbConfigInfo dbInfo = new Core.KnightConfig.DbConfigInfo();
            dbInfo.Server = server;
            dbInfo.User = uid;
            dbInfo.Pwd = pwd;
            dbInfo.Port = port;
            dbInfo.NickName = nick;
            dbInfo.DbType = DatabaseType.MySql;
            dbInfo.DbName = "";
            return config.UpdateDb(dbInfo);
        }
        [WebMethod(Description = "检测MySql的配置是否存在")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool MySQLConfigureExist()
        {
            log4.Info("检测MySql的配置是否存在");
            // True only when the stored connection string is neither null nor empty.
            return !String.IsNullOrEmpty(new Core.KnightConfig.KnightConfig().GetDBStr());
        }
        /// <summary>
        /// 获取所有数据库列表
        /// </summary>
        [WebMethod(Description = "获取所有数据库列表")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public DataSet Databases(DatabaseType type)
        {
            log4.Info("获取所有数据库列表");
            return DataBaseController.GetInstance(type).Databases();
        }
        /// <summary>
        /// 启用Guest账户
        /// </summary>
        [WebMethod(Description = "启用Guest")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string AllowGuest()
        {
            log4.Info("启用Guest");
            // The Guest, credential and share operations below each return the string from
            // SecurityOptions.instance unchanged.
            return SecurityOptions.instance.AllowGuest();
        }
        /// <summary>
        /// 禁用Guest账户
        /// </summary>
        [WebMethod(Description = "禁用Guest")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ForbidGuest()
        {
            log4.Info("禁用Guest");
            return SecurityOptions.instance.ForbidGuest();
        }
        /// <summary>
        /// 启用不允许为网络身份验证储存凭证
        /// </summary>
        [WebMethod(Description = "启用不允许为网络身份验证储存凭证")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string AllowPZ()
        {
            log4.Info("启用不允许为网络身份验证储存凭证");
            return SecurityOptions.instance.AllowPZ();
        }
        /// <summary>
        /// 禁用不允许为网络身份验证储存凭证
        /// </summary>
        [WebMethod(Description = "禁用不允许为网络身份验证储存凭证")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ForbidPZ()
        {
            log4.Info("禁用不允许为网络身份验证储存凭证");
            return SecurityOptions.instance.ForbidPZ();
        }
        /// <summary>
        /// 可匿名访问的共享删除
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = "可匿名访问的共享（全部删除")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DelGX()
        {
            log4.Info("可匿名访问的共享（全部删除");
            return SecurityOptions.instance.DelGX();
        }
        /// <summary>
        /// 可匿名访问的命名管道（全部删除）
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = "可匿名访问的命名管道（全部删除）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DelMMGD()
        {
            log4.Info("可匿名访问的命名管道（全部删除）");
            return SecurityOptions.instance.DelMMGD();
        }
        /// <summary>
        /// 可远程访问的注册表路径（一键设置）
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = "可远程访问的注册表路径（一键设置）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string SetPath()
        {
            log4.Info("可远程访问的注册表路径（一键设置）");
            // Set and restore come in pairs, SetPath/RestorePath and
            // SetChildPath/RestoreChildPath, each one call on SecurityOptions.instance.
            return SecurityOptions.instance.SetPath();
        }
        /// <summary>
        /// 可远程访问的注册表路径（一键还原）
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = " 可远程访问的注册表路径（一键还原）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string RestorePath()
        {
            log4.Info("可远程访问的注册表路径（一键还原）");
            return SecurityOptions.instance.RestorePath();
        }
        /// <summary>
        /// 可远程访问的注册表路径和子路径（一键设置）
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = "可远程访问的注册表路径和子路径（一键设置）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string SetChildPath()
        {
            log4.Info("可远程访问的注册表路径和子路径（一键设置）");
            return SecurityOptions.instance.SetChildPath();
        }
        /// <summary>
        /// 可远程访问的注册表路径和子路径
        /// </summary>
        /// <returns>System.String.</returns>
        [WebMethod(Description = "可远程访问的注册表路径和子路径（一键还原）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string RestoreChildPath()
        {
            log4.Info("可远程访问的注册表路径和子路径（一键还原）");
            return SecurityOptions.instance.RestoreChildPath();
        }
        /// <summary>
        /// 增加端口
        /// </summary>
        [WebMethod(Description = "向防火墙中添加端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string NetFwAddPorts(string name, int port, string protocal)
        {
            log4.Info("向防火墙中添加端口");
            // name, port and protocol are forwarded unchanged, and SafeSecurity's string result is
            // returned.
            return Core.Security.SafeSecurity.Instance.NetFwAddPorts(name, port, protocal);
        }
        /// <summary>
        /// 删除端口
        /// </summary>
        [WebMethod(Description = "删除端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string NetFwDelApps(int port, string protocal)
        {
            log4.Info("删除端口");
            // Calls NetFwDelPorts with the port and protocol. No rule name is needed for removal.
            return Core.Security.SafeSecurity.Instance.NetFwDelPorts(port, protocal);
        }
        /// <summary>
        /// 禁用WSCRIPT
        /// </summary>
        [WebMethod(Description = "删除组件WScript.Shell")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DelWscript()
        {
            log4.Info("删除组件WScript.Shell");
            // The component, port, DCOM and share operations each return SafeSecurity.Instance's
            // string unchanged.
            return Core.Security.SafeSecurity.Instance.DelWscript();
        }
        /// <summary>
        /// 删除组件Shell.Application
        /// </summary>
        [WebMethod(Description = "删除组件hell.application")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string Delhell()
        {
            log4.Info("删除组件hell.application");
            return Core.Security.SafeSecurity.Instance.DelShell();
        }
        /// <summary>
        /// 删除445端口
        /// </summary>
        [WebMethod(Description = "关闭445端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string Close445()
        {
            log4.Info("关闭445端口");
            return Core.Security.SafeSecurity.Instance.Close445();
        }
        /// <summary>
        /// 删除139端口
        /// </summary>
        [WebMethod(Description = "关闭139端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string Close139()
        {
            log4.Info("关闭139端口");
            return Core.Security.SafeSecurity.Instance.Close139();
        }
        /// <summary>
        /// 防发access数据库
        /// </summary>
        [WebMethod(Description = "防止access数据库被下载")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string AccessDown()
        {
            log4.Info("防止access数据库被下载");
            return Core.Security.SafeSecurity.Instance.AccessDown();
        }
        /// <summary>
        /// 禁用dcom
        /// </summary>
        [WebMethod(Description = "禁用DCOM")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string DisableDcom()
        {
            log4.Info("禁用DCOM");
            return Core.Security.SafeSecurity.Instance.DisableDcom();
        }
        /// <summary>
        /// 设置磁盘权限
        /// </summary>
        [WebMethod(Description = "设置磁盘权限")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string Diskaccess(string dish, string acces)
        {
            log4.Info("设置磁盘权限");
            // dish and acces are passed straight through to Diskaccess.
            return Core.Security.SafeSecurity.Instance.Diskaccess(dish, acces);
        }
        /// <summary>
        /// 禁用默认共享
        /// </summary>
        [WebMethod(Description = "禁用默认共享")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ProShare()
        {
            log4.Info("禁用默认共享");
            return Core.Security.SafeSecurity.Instance.ProShare();
        }
        /// <summary>
        /// 添加ipsec筛选器
        /// </summary>
        /// <param name="filterlistname">名单名称，myWhiteList。。。</param>
        /// <param name="srcip">客户端ip</param>
        /// <param name="dstport">端口，80何者69</param>
        /// <param name="protocol">协议，tcp或者udp</param>
        /// <param name="descript">描述</param>
        [WebMethod(Description = " 添加ipsec筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void IpAndPortAdd(string filterlistname, string srcip
            , string dstport, string protocol, string descript)
        {
            log4.Info("添加ipsec筛选器");
            // Returns nothing. Failures appear only as SOAP faults.
            Core.Common.Utility.IpAndPortSec.addFilter(filterlistname, srcip
                , dstport, protocol, descript);
        }

        /// <summary>
        /// 初始化黑白名单的ip和port
        /// </summary>
        /// <returns>返回ip和port构成的列表</returns>
        [WebMethod(Description = "初始化黑白名单的ip和端口")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<string> InitBWIpandPort()
        {
            log4.Info("初始化黑白名单的ip和端口");
            // The list always holds two strings. Index 0 comes from blackFilterList in "ip" mode,
            // and index 1 from whiteFilterList in "port" mode, so the position tells which list
            // each entry describes.
            List<string> list = new List<string>();
            string ips = Core.Common.Utility.IpSec.getIpsecInfoToSelect("netsh ipsec static show filterlist name=blackFilterList level=verbose", "blackFilterList", "ip");
            list.Add(ips);
            ips = Core.Common.Utility.IpSec.getIpsecInfoToSelect("netsh ipsec static show filterlist name=whiteFilterList level=verbose", "whiteFilterList", "port");
            list.Add(ips);
            return list;
        }
        /// <summary>
        /// 重新获取黑白名单
        /// </summary>
        /// <param name="isblacklist">是否为黑名单</param>
        [WebMethod(Description = "刷新黑白名单")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<Core.Common.Utility.IPsec.IpsecFilter> ReloadFilterList(bool isblacklist)
        {
            log4.Info("初始化黑白名单的ip和端口");
            List<Core.Common.Utility.IPsec.IpsecFilter> list = null;
            Core.Common.Utility.IPsec.Reg reg = new Core.Common.Utility.IPsec.Reg();
            // Runs netsh for blackFilterList when isblacklist is true and for whiteFilterList
            // otherwise. Reg.readFilterEntityList then parses the output into IpsecFilter entries.
            if (isblacklist)
                list = reg.readFilterEntityList(Core.Common.Utility.IPsec.IPS.RunNetsh("ipsec static show filterlist name= blackFilterList level=verbose"));
            else
                list = reg.readFilterEntityList(Core.Common.Utility.IPsec.IPS.RunNetsh("ipsec static show filterlist name= whiteFilterList level=verbose"));
            return list;
        }
        /// <summary>
        /// 添加一条筛选器
        /// </summary>
        /// <param name="filter">筛选器</param>
        [WebMethod(Description = "添加ipsec筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool AddFilter(Cysafen.Knight.Core.Common.Utility.IPsec.IpsecFilter filter)
        {
            // Adds the filter through IPS with no log entry and returns IPS's bool.
            return Cysafen.Knight.Core.Common.Utility.IPsec.IPS.AddFilterToFilterList(filter);
        }
        /// <summary>
        /// 激活策略筛选器
        /// </summary>
        /// <param name="isblack">是否为黑名单</param>
        [WebMethod(Description = "激活策略筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PolicyIsActivated(bool isblack)
        {
            // Asks the same kind of question as GetPolicyState, but keyed by a bool through IPS
            // rather than by a policy name through IpSec.
            return Cysafen.Knight.Core.Common.Utility.IPsec.IPS.PolicyIsActivated(isblack);
        }

        /// <summary>
        /// 修改iis的全局访问权限
        /// </summary>
        [WebMethod(Description = "修改IIS根节点的访问权限")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string LMrights()
        {
            log4.Info("修改IIS根节点的访问权限");
            // Uses this request's own iismgmt instance, as do all the IIS root-setting operations
            // below.
            return iismgmt.SetIISWebsiteRightsToDefault();
        }
        /// <summary>
        /// 判断iis是否已经安装了
        /// </summary>
        [WebMethod(Description = "判断iis是否安装")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool ExistIIS()
        {
            log4.Info("判断iis是否安装");
            return iismgmt.ExistIIS();
        }
        /// <summary>
        /// 设置本地审核策略常用选项
        /// </summary>
        [WebMethod(Description = "设置本地审核策略常用选项")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SetAuditPolicy()
        {
            log4.Info("设置本地审核策略常用选项");
            AuditPolicy audit = new AuditPolicy();
            // A new AuditPolicy is built for each call.
            return audit.SetAuditPolicy();
        }
        /// <summary>
        /// 获取站点根路径访问权限配置信息
        /// </summary>
        [WebMethod(Description = "获取iis站点根路径访问权限配置信息")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public Cysafen.Knight.Entity.IISWebsite.IIISAccessRightcs GetLM_AccessSettings()
        {
            log4.Info("获取iis站点根路径访问权限配置信息");
            return iismgmt.GetRootAccessRights();
        }
        /// <summary>
        /// 根据设置来设置iis站点权限
        /// </summary>
        [WebMethod(Description = "通过指定的IIIsAccessRights修改IIS访问设置")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SetIISGlobalAccessRights(Cysafen.Knight.Entity.IISWebsite.IIISAccessRightcs iisRights)
        {
           
            log4.Info("通过指定的IIIsAccessRights修改IIS访问设置");
            // The rights object is passed straight to SetIISWebsiteToSpecified.
            // GetLM_AccessSettings returns the same type for reading.
            return iismgmt.SetIISWebsiteToSpecified(iisRights);
        }
        /// <summary>
        /// 设置iis站点的连接超时时间，全局(单位秒)
        /// </summary>
        [WebMethod(Description = "设置iis全局站点超时时间（默认超时时间）")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SetIISrootTimeOut(int timeout)
        {
            log4.Info("设置iis全局站点超时时间（默认超时时间）");
            return iismgmt.SetRootConnectionTimeOut(timeout);
        }
        /// <summary>
        ///  设置iis4.0根节点是否保持http连接
        /// </summary>
        [WebMethod(Description = "设置iis根节点是否保持http连接")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SetIISallowKeepAlive(bool isalive)
        {
            log4.Info("设置iis根节点是否保持http连接");
            return iismgmt.SetRootAllowKeepAlive(isalive);
        }
        /// <summary>
        /// 获取iis超时时间
        /// </summary>
        [WebMethod(Description = "获取iis超时时间")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public int GetConnectionTimeout()
        {
            log4.Info("获取iis超时时间");
            return iismgmt.GetConnectionTimeout();
        }
        /// <summary>
        /// 获取黑名单筛选器
        /// </summary>
        [WebMethod(Description = "获取黑名单筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<Core.Common.Utility.SecInfo> GetBlackSec()
        {
            log4.Info("获取黑名单筛选器");
            return Core.Common.Utility.IpSec.GetBlackSec();
        }
        /// <summary>
        /// 获取白名单筛选器
        /// </summary>
        [WebMethod(Description = "获取白名单筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public List<Core.Common.Utility.SecInfo> GetWhiteSec()
        {
            log4.Info("获取白名单筛选器");
            return Core.Common.Utility.IpSec.GetWhiteSec();
        }
        [WebMethod(Description = "使筛选器生效")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string usedPolicy(string catalog)
        {
            log4.Info("使筛选器生效");
            // catalog is passed unchanged to IpSec.UsePolicy, and its string result is returned.
            return Core.Common.Utility.IpSec.UsePolicy(catalog);
        }
        /// <summary>
        /// 修改策略相应的规则
        /// </summary>
        [WebMethod(Description = "添加策略之后添加相应的规则")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool AddRule(bool isDeny)
        {
            // isDeny is forwarded unchanged to IPS.AddRule.
            return Cysafen.Knight.Core.Common.Utility.IPsec.IPS.AddRule(isDeny);
        }
        /// <summary>
        /// 删除筛选器
        /// </summary>
        [WebMethod(Description = "删除一条筛选器")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool DeleteFilter(string filterlistname, string srcip, string dstport, string dstAddr)
        {
            log4.Info("删除一条筛选器");
            return Core.Common.Utility.IpSec.deleteFilter(filterlistname, srcip, dstport, dstAddr);
        }
        /// <summary>
        /// 获取myBlackPolicy或myWhitePolicy是已经指派
        /// </summary>
        /// <param name="PolicyName">策略名称</param>
        [WebMethod(Description = "获取myBlackPolicy或myWhitePolicy是否已指派")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool GetPolicyState(string PolicyName)
        {
            log4.Info("获取myBlackPolicy或myWhitePolicy是否已指派");
            return Core.Common.Utility.IpSec.PolicyIsActivated(PolicyName);
        }
        /// <summary>
        /// 停止策略生效
        /// </summary>
        [WebMethod(Description = "停止myBlackPolicy或myWhitePolicy生效")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void StopPolicy(string policyName)
        {
            // Returns nothing. GetPolicyState can be used afterwards to check the result.
            Core.Common.Utility.IpSec.StopPolicy(policyName);
        }
        [WebMethod(Description = "新建网站信息加入XML文档")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void WriteSiteManger(string Time, string SiteName, string SiteUr)
        {
            // Time, site name and URL are added as a new entry through AddSiteManager.
            XMlManager.AddSiteManager(Time, SiteName, SiteUr);
        }
        [WebMethod(Description = "读取新建网站信息文档")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void ReadSiteManger(string Time, string SiteName, string SiteUrl, string UISiteName)
        {
            // Updates an entry through UpdateSiteManager, passing UISiteName as the fourth value.
            XMlManager.UpdateSiteManager(Time, SiteName, SiteUrl, UISiteName);
        }
        [WebMethod(Description = "读取新建网站信息文档")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string ReadSiteManager()
        {
            return XMlManager.ReadSiteManager();
        }
        /// <summary>
        /// 程序第一次启动
        /// </summary>
        [WebMethod(Description = "程序第一次启动")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public void Start2()
        {
            // Repeats what Global.Application_Start does, a new Common plus Init, but starts no
            // timer. The object lives only in this request's field.
            _Common = new Common();
            _Common.Init();
        }

        /// <summary>
        /// 读取站点log路径
        /// </summary>
        [WebMethod(Description = "读取站点Log路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetSiteLogPath(string siteName, WebSvrType type)
        {
            WebSiteController controller = new WebSiteController(type);
            return controller.WebSite.GetLogPath(siteName);
        }
        /// <summary>
        /// 解压Zip
        /// </summary>
        /// <param name="sourcePath">Zip路径</param>
        /// <param name="tagPath">解压后的路径</param>
        [WebMethod(Description = "解压Zip")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool UnZip(string sourcePath, string tagPath)
        {
            try
            {
                // Any exception from FileZip is swallowed and reported as false. The error detail
                // is neither logged nor returned.
                Core.Compress.FileZip zip = new Core.Compress.FileZip();
                zip.UnZip(sourcePath, tagPath);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 自定义安装PHP
        /// </summary>
        /// <param name="phpPath">PHP文件夹</param>
        [WebMethod(Description = "自定义安装PHP")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool PHPCustomInstall(string phpPath, WebSvrType type)
        {
            // type goes both to the WebSvrController constructor and to PHPCustomInstall.
            return new WebSvrController(type).PHPCustomInstall(phpPath, type);
        }
        [WebMethod(Description = "设置站点的默认创建路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public bool SetSiteDefaultPath(WebSvrType type, string path)
        {
            // Stored under section type.ToString(), the enum member name, with key
            // SiteDefaultPath. GetSiteDefaultPath reads the same pair.
            return new Core.KnightConfig.KnightConfig().InsertEnvironmentConfig(type.ToString(), "SiteDefaultPath", path);
        }
        [WebMethod(Description = "获取站点的默认创建路径")]
        [SoapHeader("_Uh", Direction = System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [KnightSoapExtension()]
        public string GetSiteDefaultPath(WebSvrType type)
        {
            return new Core.KnightConfig.KnightConfig().GetEnvironmentConfig(type.ToString(), "SiteDefaultPath");
        }
    }
}
