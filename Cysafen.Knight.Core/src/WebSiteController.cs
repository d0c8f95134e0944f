/*
 * Gives the site manager for a Web server type: the constructor maps IIS, Apache and Nginx to
 * their managers and keeps it in WebSite, which the uninstall code uses to delete the phpMyAdmin
 * site.
 */
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 站点控制器：按Web服务器类型给出它的站点管理
    /// </summary>
    public class WebSiteController
    {
        /// <summary>
        /// 该类型Web服务器的站点管理
        /// </summary>
        public WebSvrSites WebSite { get; private set; }

        #region 构造
        public WebSiteController() { }

        /// <summary>
        /// A type that no case matches, and the parameterless constructor, leave WebSite null. IIS
        /// always gets IIS6Manager here; the uninstall code sends IIS 7 and later elsewhere.
        /// </summary>
        public WebSiteController(WebSvrType type)
        {
            switch (type)
            {
                case WebSvrType.IIS:
                    WebSite = new IIS6Manager();
                    break;
                case WebSvrType.Apache:
                    WebSite = new ApacheManager();
                    break;
                case WebSvrType.Nginx:
                    WebSite = new NginxManager();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 所装 IIS 的版本（如 "6.0"），没装时为空
        /// </summary>
        public string Version()
        {
            // Always asks IISController, whatever type the constructor was given.
            return IISController.GetIISVersion();
        }
    }
}
