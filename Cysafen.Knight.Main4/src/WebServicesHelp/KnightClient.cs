/*
 * Supplies the credentials header and the base class for the inner web service clients.
 */
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Cysafen.Knight.WebServicesHelp
{
    /// <summary>
    /// 内部WebService的SOAP头：用户名和密码，服务端的KnightSoapExtension检查它们
    /// </summary>
    [XmlRoot(Namespace = "http://tempuri.org/")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class UserHeader : SoapHeader
    {
        /// <summary>
        /// Serialised as an element of the SOAP header in the tempuri namespace set on the class.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// 内部WebService客户端的基类：服务地址取自设置，每次调用都带上UserHeader
    /// </summary>
    public abstract class KnightClient : SoapHttpClientProtocol
    {
        /// <summary>
        /// 调用时发送的SOAP头
        /// </summary>
        public UserHeader UserHeaderValue;

        protected KnightClient(string url)
        {
            // Url is set here, so derived classes only pass their configured address.
            Url = url;
            // One header with fixed credentials is created per client instance and reused for
            // every call on it.
            UserHeaderValue = new UserHeader { UserName = "KnightWebServiceUserName", Password = "YOUR_SERVICE_PASSWORD" };
        }
    }
}
