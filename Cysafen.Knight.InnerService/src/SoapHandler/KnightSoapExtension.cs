/*
 * After a request is deserialized, looks for a UserHeader whose user name and password equal fixed
 * literals. If none matches, it throws, and the web method does not run.
 */
using System;
using System.Web.Services.Protocols;

namespace Cysafen.Knight.InnerService.SoapHandler
{
    public class KnightSoapExtension : SoapExtension
    {
        public override object GetInitializer(Type serviceType)
        {
            // The framework passes this value to Initialize, which ignores it, so there is no
            // per-type setup.
            return GetType();
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
            
        }

        public override void ProcessMessage(SoapMessage message)
        {
            if (message.Stage == SoapMessageStage.AfterDeserialize)
            {
                bool isAuthentication = false;
                // Headers of other types are skipped, and the first matching UserHeader ends the
                // search.
                foreach (var header in message.Headers)
                {
                    if (header is UserHeader)
                    {
                        var curHeader = (UserHeader)header;
                        if (curHeader.UserName == "KnightWebServiceUserName" && curHeader.Password == "YOUR_SERVICE_PASSWORD")
                        {
                            isAuthentication = true;
                            break;
                        }
                    }
                }
                // A request with no headers, or only non-matching ones, reaches this throw.
                if (!isAuthentication)
                {
                    throw new Exception("用户名、密码错误");
                }
            }
        }
    }
}
