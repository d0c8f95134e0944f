/*
 * SOAP client for the InService operations that the forms call, covering IP filter policy and IIS
 * site management. Each method names its SOAP action and wrapped literal style, calls Invoke with
 * its arguments in order, and casts the first result element to the return type. The credentials
 * header from KnightClient goes with every call because each method is marked with
 * SoapHeader("UserHeaderValue").
 */
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Cysafen.Knight.Core.Common.Utility.IPsec;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Main4.Properties;

namespace Cysafen.Knight.WebServicesHelp
{
    /// <summary>
    /// InService（内部WebService）的SOAP客户端，只含窗体用到的方法
    /// </summary>
    [WebServiceBinding(Name = "InServiceSoap", Namespace = Ns)]
    public class IS : KnightClient
    {
        /// <summary>
        /// Must equal the service namespace, since it forms both the SOAPAction and the request and
        /// response element namespaces.
        /// </summary>
        const string Ns = "http://tempuri.org/";

        /// <summary>
        /// The endpoint comes from Settings.InServiceUrl when the client is constructed, so
        /// changing the setting affects only clients created afterwards.
        /// </summary>
        public IS() : base(Settings.Default.InServiceUrl)
        {
        }

        #region 安全策略（IP黑白名单）
        /// <summary>
        /// 刷新黑白名单
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "ReloadFilterList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public List<IpsecFilter> ReloadFilterList(bool isblacklist)
        {
            // Invoke returns an object array whose element 0 is the return value, and XML
            // deserialisation into List<IpsecFilter> depends on that type matching what the
            // service sends.
            return (List<IpsecFilter>)Invoke("ReloadFilterList", new object[] { isblacklist })[0];
        }

        /// <summary>
        /// 黑名单或白名单的策略是否已指派
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "PolicyIsActivated", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool PolicyIsActivated(bool isblack)
        {
            // isblack selects which list's policy is queried.
            return (bool)Invoke("PolicyIsActivated", new object[] { isblack })[0];
        }

        /// <summary>
        /// 使筛选器生效，catalog："b"黑名单，"w"白名单
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "usedPolicy", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string usedPolicy(string catalog)
        {
            // Per the summary, catalog is "b" for the black list or "w" for the white list; the
            // string is sent as given.
            return (string)Invoke("usedPolicy", new object[] { catalog })[0];
        }

        /// <summary>
        /// 停止myBlackPolicy或myWhitePolicy生效
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "StopPolicy", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void StopPolicy(string policyName)
        {
            // A void operation, so the result of Invoke is ignored.
            Invoke("StopPolicy", new object[] { policyName });
        }

        /// <summary>
        /// 添加一条筛选器
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "AddFilter", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool AddFilter(IpsecFilter filter)
        {
            // The whole IpsecFilter is serialised into the request.
            return (bool)Invoke("AddFilter", new object[] { filter })[0];
        }

        /// <summary>
        /// 删除一条筛选器
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteFilter", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DeleteFilter(string filterlistname, string srcip, string dstport, string dstAddr)
        {
            // The argument order must match the service's parameter order, because wrapped style
            // sends them as named elements in sequence.
            return (bool)Invoke("DeleteFilter", new object[] { filterlistname, srcip, dstport, dstAddr })[0];
        }
        #endregion

        #region 站点
        /// <summary>
        /// 获取IIS上DotNet版本
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "DotNetVer", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] DotNetVer()
        {
            // An empty argument array is used for an operation without parameters.
            return (string[])Invoke("DotNetVer", new object[0])[0];
        }

        /// <summary>
        /// 站点信息
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "SiteInfo", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public WebSiteInfo SiteInfo(WebSvrType type, string Name)
        {
            // type and Name together identify the site on the server.
            return (WebSiteInfo)Invoke("SiteInfo", new object[] { type, Name })[0];
        }

        /// <summary>
        /// 站点编辑
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "SiteEdt", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SiteEdt(WebSvrType type, string oldName, WebSiteInfo site)
        {
            // oldName locates the existing site, and site carries the new values.
            return (bool)Invoke("SiteEdt", new object[] { type, oldName, site })[0];
        }

        /// <summary>
        /// 启动或停止站点;True-启动，False-停止
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "SiteStatus", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SiteStatus(WebSvrType type, string Name, bool isRun)
        {
            // isRun true starts the site and false stops it.
            return (bool)Invoke("SiteStatus", new object[] { type, Name, isRun })[0];
        }
        #endregion
    }
}
