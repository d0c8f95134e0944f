/*
 * Defines the credential header that SOAP clients send and the attribute that attaches
 * KnightSoapExtension to web methods. Services bind UserHeader through a public field and mark
 * each method with the attribute.
 */
using System;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Cysafen.Knight.Core;

namespace Cysafen.Knight.InnerService.SoapHandler
{
    /// <summary>
    /// 创建用户头
    /// </summary>
    public class UserHeader : SoapHeader
    {
        private string _UserName;
        private string _Password;

        public string UserName { get { return _UserName; } set { _UserName = value; } }

        public string Password { get { return _Password; } set { _Password = value; } }
    }

    /// <summary>
    /// Allowed on methods only. ASMX reads ExtensionType to run KnightSoapExtension around each
    /// marked call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class KnightSoapExtensionAttribute : SoapExtensionAttribute
    {
        public override Type ExtensionType
        {
            get { return typeof(KnightSoapExtension); }
        }
        /// <summary>
        /// Defaults to 1 and can be set where the attribute is applied.
        /// </summary>
        private int _Priority = 1;

        public override int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }
    }
}
