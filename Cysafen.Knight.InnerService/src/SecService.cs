/*
 * Exposes security operations as SOAP web methods, each of which logs through log4 and hands its
 * work to a Core class. Every web method binds the incoming UserHeader into _Uh and runs under
 * KnightSoapExtensionAttribute, so the header and the extension apply to each call. sysDir is the
 * only asynchronous operation: it starts the system directory work on a new thread and returns
 * that thread's name at once. A client then passes that name to GetMsg to read whatever
 * GlobalEvent holds for it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using Cysafen.Knight.InnerService.SoapHandler;

using Cysafen.Knight.Core;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// SecService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class SecService : System.Web.Services.WebService
    {
        //SOAP Header definition，SOAP头验证
        public UserHeader _Uh;
        /// <summary>
        /// One logger shared by all methods, typed to the declaring class, which is obtained by
        /// reflection at construction.
        /// </summary>
        private log4net.ILog log4 = Cysafen.Knight.Core.Log.GetInstance(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The header direction is In, so _Uh is filled from the request and nothing is written
        /// back to the response header.
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description="系统目录的权限设置")]
        [KnightSoapExtensionAttribute]        
        public String sysDir() 
{
             log4.Info("系统目录的权限设置");
            // The work runs on a separate thread so the SOAP call returns without waiting for
            // SetSystemDirTh to finish.
            System.Threading.Thread trd = new System.Threading.Thread(new System.Threading.ThreadStart(SetSystemDirTh));
            // A fresh GUID makes each run's thread name unique, and GetMsg uses that name as the
            // lookup key.
            trd.Name = System.Guid.NewGuid().ToString();
            trd.Start();
            // The name is returned before the thread has necessarily done anything, so a caller
            // polling GetMsg right away may get nothing yet.
            return trd.Name;
        }
        /// <summary>
        /// Unlike sysDir, this runs synchronously and returns nothing, so the caller only learns of
        /// failure through a SOAP fault.
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "单个目录的权限设置")]
        [KnightSoapExtensionAttribute]
        public void SetDirAdministrator(string dirPath)
        {
            Cysafen.Knight.Core.Security.FileSecurityOper.setAdminACLByPath(dirPath);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "通过线程名来获取缓存内容")]
        [KnightSoapExtensionAttribute]
        public String GetMsg(string thName)
        {
            // thName is expected to be a value returned by sysDir.
            return Cysafen.Knight.Core.GlobalEvent.GetMsg(thName);
        }       

        /// <summary>
        /// Public but not marked WebMethod, so it is only the thread entry point and not a SOAP
        /// operation.
        /// </summary>
        public void SetSystemDirTh()
        {
            Cysafen.Knight.Core.Security.SecurityPolicy.SetSysDir();
        }
        /// <summary>
        /// ip，端口黑白名单的添加
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ip、端口黑白名单的添加")]
        [KnightSoapExtensionAttribute]
        public string addFilter(string filterlistname, string srcip, string dstport, string protocol, string descript)
        {
            log4.Info("ip、端口黑白名单的添加");
            // The returned string comes straight from IpAndPortSec.addFilter and is passed back to
            // the client unchanged.
            return Cysafen.Knight.Core.Common.Utility.IpAndPortSec.addFilter(filterlistname, srcip, dstport, protocol, descript);
        }
        /// <summary>
        /// ip，端口黑白名单的删除
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ip、端口黑白名单的删除")]
        [KnightSoapExtensionAttribute]
        public bool deleteFilter(string filterlistname, string srcip, string dstport)
        {
            log4.Info("ip、端口黑白名单的删除");
            // The filter is identified by list name, source IP and destination port.
            return Cysafen.Knight.Core.Common.Utility.IpAndPortSec.deleteFilter(filterlistname, srcip, dstport);
        }
        /// <summary>
        /// ip，端口黑白名单生效
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ip，端口黑白名单生效")]
        [KnightSoapExtensionAttribute]
        public string UsePolicy(string sort)
        {
            log4.Info("ip，端口黑白名单生效");
            // sort is passed through unchanged to IpAndPortSec.UsePolicy.
            return Cysafen.Knight.Core.Common.Utility.IpAndPortSec.UsePolicy(sort);
        }

        //添加日志
        /// <summary>
        /// 添加日志
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "安全策略的追加日志")]
        [KnightSoapExtensionAttribute]
        public void AppendLog(string str)
        {
            log4.Info("安全策略的追加日志");
            // str is appended as given, with no validation here.
            Cysafen.Knight.Core.Security.Log.Append(str);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "获取所有的安全策略操作日志")]
        [KnightSoapExtensionAttribute]
        public string GetLogs()
        {
            log4.Info("获取所有的安全策略操作日志");
            // Returns the whole log as one string from Core.Security.Log.
            return Cysafen.Knight.Core.Security.Log.GetLogs();
        }
    }
}
