/*
 * Holds the Web server object that the install and uninstall code in the other part of this class
 * calls; the constructor maps IIS, Apache and Nginx to their controllers.
 */
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// Web服务器控制器：按类型给出该Web服务器
    /// </summary>
    public partial class WebSvrController
    {
        /// <summary>
        /// 该类型的Web服务器
        /// </summary>
        public WebSvr WebServer { get; private set; }

        #region 构造
        /// <summary>
        /// A type that no case matches leaves WebServer null, and every later call on it would
        /// throw.
        /// </summary>
        public WebSvrController(WebSvrType type)
        {
            switch (type)
            {
                case WebSvrType.IIS:
                    WebServer = new IISController();
                    break;
                case WebSvrType.Apache:
                    WebServer = new ApacheController();
                    break;
                case WebSvrType.Nginx:
                    WebServer = new NginxController();
                    break;
            }
        }
        #endregion
    }
}
