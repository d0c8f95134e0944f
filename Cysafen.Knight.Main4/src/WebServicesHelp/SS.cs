/*
 * SOAP client for the security log operations of SecService, built on the same KnightClient header
 * and Invoke pattern as the InService client.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using Cysafen.Knight.Main4.Properties;

namespace Cysafen.Knight.WebServicesHelp
{
    /// <summary>
    /// SecService（安全WebService）的SOAP客户端，只含用到的方法
    /// </summary>
    [WebServiceBinding(Name = "SecServiceSoap", Namespace = Ns)]
    public class SS : KnightClient
    {
        /// <summary>
        /// Must equal the namespace declared by SecService.
        /// </summary>
        const string Ns = "http://tempuri.org/";

        /// <summary>
        /// The endpoint is read from Settings.SecServiceUrl at construction.
        /// </summary>
        public SS() : base(Settings.Default.SecServiceUrl)
        {
        }

        /// <summary>
        /// 安全策略的追加日志
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "AppendLog", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AppendLog(string str)
        {
            // Fire-and-wait with no return value; a server error comes back as an exception from
            // Invoke.
            Invoke("AppendLog", new object[] { str });
        }

        /// <summary>
        /// 获取所有的安全策略操作日志
        /// </summary>
        [SoapHeader("UserHeaderValue")]
        [SoapDocumentMethod(Ns + "GetLogs", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetLogs()
        {
            // Element 0 of the Invoke result is the log text.
            return (string)Invoke("GetLogs", new object[0])[0];
        }
    }
}
