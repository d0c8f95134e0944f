/*
 * Exposes SOAP web methods that query, enable or disable IIS web service extensions for ASP and
 * three ASP.NET versions, and that set the default ASP.NET version. Every method follows the same
 * path. The SoapHeader binding fills _Uh from the request, the call is logged with its description
 * text, a new WebSvrController for IIS is built, and the boolean from the core layer is returned
 * unchanged. The logger is the only state the methods share.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Cysafen.Knight.Core;
using Cysafen.Knight.Entity;
using System.Web.Script.Serialization;
using log4net;
using Cysafen.Knight.InnerService.SoapHandler;

using System.Reflection;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// WebServerManager 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class WebServerManager : System.Web.Services.WebService
    {
        //SOAP Header definition，SOAP头验证
        public UserHeader _Uh;
        /// <summary>
        /// GetCurrentMethod runs inside the field initializer here, so DeclaringType is
        /// WebServerManager and log entries are tagged with this class.
        /// </summary>
        private log4net.ILog log4 = Cysafen.Knight.Core.Log.GetInstance(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The SoapHeader binding copies the incoming header into the _Uh field before the body
        /// runs. Direction In means no header is sent back in the response.
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ASP web扩展是否存在")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPExist() 
        {
            log4.Info("ASP web扩展是否存在");
            // A controller is created for each call and dropped afterwards, so no IIS state is
            // held between requests.
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // ASPSupport and ASPDisabled repeat this exact name literal, so all three address the
            // same extension entry and must be changed together.
            return WSC.WebServer.WebSvcExtExist("Active Server Pages");
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "启用ASP web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPSupport()
        {
            log4.Info("启用ASP web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // Passing true enables the extension; ASPDisabled passes false for the same name.
            return WSC.WebServer.EnableWebSvcExt("Active Server Pages", true);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "禁用ASP web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPDisabled()
        {
            log4.Info("禁用ASP web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            return WSC.WebServer.EnableWebSvcExt("Active Server Pages", false);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ASP.NET v1.1.4322 web扩展是否存在")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET1Exist()
        {
            log4.Info("ASP.NET v1.1.4322 web扩展是否存在");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // The version part of this name matches one of the values ASPNETVerSwitch accepts.
            return WSC.WebServer.WebSvcExtExist("ASP.NET v1.1.4322");
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "启用ASP.NET v1.1.4322 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET1Support()
        {
            log4.Info("启用ASP.NET v1.1.4322 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v1.1.4322", true);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "禁用ASP.NET v1.1.4322 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET1Disabled()
        {
            log4.Info("禁用ASP.NET v1.1.4322 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // false disables the same entry that ASPNET1Support enables.
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v1.1.4322", false);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ASP.NET v2.0.50727 web扩展是否存在")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET2Exist()
        {
            log4.Info("ASP.NET v2.0.50727 web扩展是否存在");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // This trio follows the v1.1 pattern; only the extension name differs.
            return WSC.WebServer.WebSvcExtExist("ASP.NET v2.0.50727");
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "启用ASP.NET v2.0.50727 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET2Support()
        {
            log4.Info("启用ASP.NET v2.0.50727 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v2.0.50727", true);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "禁用ASP.NET v2.0.50727 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET2Disabled()
        {
            log4.Info("禁用ASP.NET v2.0.50727 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v2.0.50727", false);
        }

        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ASP.NET v4.0.30319 web扩展是否存在")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET4Exist()
        {
            log4.Info("ASP.NET v4.0.30319 web扩展是否存在");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // The name repeats in ASPNET4Support and ASPNET4Disabled, so renaming it means editing
            // all three methods.
            return WSC.WebServer.WebSvcExtExist("ASP.NET v4.0.30319");
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "启用ASP.NET v4.0.30319 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET4Support()
        {
            log4.Info("启用ASP.NET v4.0.30319 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v4.0.30319", true);
        }
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "禁用ASP.NET v4.0.30319 web扩展")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNET4Disabled()
        {
            log4.Info("禁用ASP.NET v4.0.30319 web扩展");
            WebSvrController WSC = new WebSvrController(WebSvrType.IIS);
            // As in the other methods, only the request is logged, not whether the core call
            // succeeded.
            return WSC.WebServer.EnableWebSvcExt("ASP.NET v4.0.30319", false);
        }

        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "ASP.NET在IIS上版本切换")]
        [KnightSoapExtensionAttribute]
        public Boolean ASPNETVerSwitch(string str)
        {
            log4.Info("ASP.NET在IIS上版本切换");
            // Null or empty input skips the switch and falls through to false.
            if(!string.IsNullOrEmpty(str))
            {
                // The match is exact and case-sensitive, and only these three strings reach
                // SetDefaultAspNetVersion, passed unchanged. For example, "4.0.30319" without the
                // v, or "V4.0.30319", returns false.
                switch (str)
                {
                    case "v1.1.4322":
                        return Cysafen.Knight.Core.WebComponent.DotNetAssist.SetDefaultAspNetVersion(str);
                    case "v2.0.50727":
                        return Cysafen.Knight.Core.WebComponent.DotNetAssist.SetDefaultAspNetVersion(str);
                    case "v4.0.30319":
                        return Cysafen.Knight.Core.WebComponent.DotNetAssist.SetDefaultAspNetVersion(str);
                }
            }
            // false also covers unrecognised versions, so a caller cannot tell a rejected string
            // from a failed switch.
            return false;
        }
    }
}
