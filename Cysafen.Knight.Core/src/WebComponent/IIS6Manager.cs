using System;
using System.DirectoryServices;
using System.Collections; 
using System.Collections.Generic;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Entity; 

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    ///针对IIS 6 管理类 
    /// </summary>
    class IIS6Manager : DirectoryBase, WebSvrSites
    {
        /// <summary>
        /// 域名
        /// </summary>
        const string DomainName = "LOCALHOST";

        /// <summary>
        ///获取所有已经创建的站点名
        /// </summary>
        /// <returns></returns>
        public string[] GetAllWebSiteName()
        {
                 
            // GetRootEntry binds a fresh entry instead of using the inherited one. If binding
            // fails, the entry is null and the result is an empty array.
            DirectoryEntry iis = GetRootEntry();          
            if (iis == null)
            {
                return new string[0];
            }
                List<string> strList = new List<string>();
            foreach (DirectoryEntry item in iis.Children)
                {
                    if (item.SchemaClassName == "IIsWebServer")
                    {
                        // Each child is passed to Dispose after it is checked, whether or not it
                        // is a web server.
                        strList.Add(item.Properties["ServerComment"].Value.ToString());
                    }
                    Dispose(item);
                }
            iis.Close();
         
            return strList.ToArray(); 
            
        }

        private DirectoryEntry GetRootEntry()
        {
            return GetDirectoryEntry(iisEntry);
         }

        /// <summary>
        /// 根据 LDAP Provider 路径获取 DirectoryEntry 对象实例
        /// </summary>
        /// <param name="entryPath">路径</param>
        /// <returns></returns>
        protected DirectoryEntry GetDirectoryEntry(string entryPath)
        {
            DirectoryEntry dirEntry;
            try
            {
                dirEntry = new DirectoryEntry(entryPath);
                // The DirectoryEntry constructor doesn't bind. RefreshCache forces the bind here,
                // so a missing or unreachable path becomes null at once instead of failing at
                // first use.
                dirEntry.RefreshCache();
            }
            catch
            {
                dirEntry = null;
            }
            return dirEntry;
       }
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public IIS6Manager() : base(iisEntry) { }




        const string iisEntry = "IIS://" + DomainName + "/W3SVC";

        #region "端口"
        /// <summary>
        ///修改站点端口
        /// </summary>
        /// <param name="Port">端口号</param>
        public bool SvrPortEdt(int Port)
        {
          KnightConfig.KnightConfig kConfig = new KnightConfig.KnightConfig();
          // Only the stored configuration value changes; no IIS binding is edited here.
          return kConfig.EditEnvironmentConfig("iis6", "port", Port.ToString());

        }
       /// <summary>
       /// 获得服务端口
       /// </summary>
       /// <returns></returns>
        public int SvrPort()
        {
            string port = new KnightConfig.KnightConfig().GetEnvironmentConfig("iis6", "port");
            if (!string.IsNullOrEmpty(port))
            {
                // An empty or missing value gives 80. A non-numeric one makes int.Parse throw to
                // the caller.
                return int.Parse(port);
            }
            return 80;
            
        }

        #endregion

        #region "默认文档"

        /// <summary>
        /// 修改默认文档
        /// </summary>
        /// <param name="defPage">地址</param>
        public bool SvrDefDocEdt(string DefPage)
        {
            PropertyValue("EnableDefaultDoc", true);
            // Space-separated input is stored comma-separated: "index.htm default.asp" becomes
            // "index.htm,default.asp", and GetDefDoc reverses this. The method returns true
            // whatever PropertyValue does.
            PropertyValue("DefaultDoc", DefPage.Replace(" ", ","));          
            return true;
        }

        /// <summary>
        ///获取默认文档 
        /// </summary>
        /// <returns></returns>
        public string GetDefDoc()
        {
            if (PropertyValue("DefaultDoc") == null) { return string.Empty; }
            return PropertyValue("DefaultDoc").ToString().Replace(",", " ");
        }
        #endregion

        #region 站点管理

        /// <summary>
        /// 创建站点
        /// </summary>
        /// <param name="site">站点</param>
        public bool WebSiteCrt(WebSiteInfo site)
        {
      
            // Id -1 with false selects creation. WebSiteEdt passes the existing id with true
            // instead.
            return iis6Assist.SiteConfig(site,-1 ,false);
        }



        /// <summary>
        /// 删除站点
        /// </summary>
        /// <param name="name">站点名称</param>
        public bool WebSiteDel(string name)
        {
            DirectoryEntry site = iis6Assist.FindSite(name);
            if (site != null)
            {
                // An unknown name isn't treated as an error: the method returns true either way.
                entry.Children.Remove(site);
            }
            return true;

         
        }

        /// <summary>
        /// 修改站点
        /// </summary>
        /// <param name="site">新站点信息</param>
        /// <param name="oldName">旧站点名称</param>
        public bool WebSiteEdt(WebSiteInfo site, string oldName)
        {
            int id = 0;

            // The old name serves only to find the site id; the new settings are then applied to
            // that id.
            WebSiteInfo oldSite = iis6Assist.GetSiteConfig(oldName, out id);
            if (oldSite == null)
            {
                return false;
            }
            
             return iis6Assist.SiteConfig(site, id, true);
        }

        /// <summary>
        ///站点启动状态
        /// </summary>
        /// <param name="Name">站点名称</param>
        /// <param name="isRun">站点启动状态</param>
        public bool WebSiteStatus(string Name, bool isRun)
        {
            int id = 0;
            WebSiteInfo site = iis6Assist.GetSiteConfig(Name, out id);
            if (site == null)
            {
                return false;
            }
            // 启动/停止站点名
            string state = isRun ? "Start" : "Stop";
            DirectoryEntry siteEntry = Entry(string.Format("{0}/{1}", iisEntry, id));
            EntryInvoke(siteEntry, state);
            Dispose(siteEntry);
            return true;
        }


       

        /// <summary>
        ///获取所有站点
        /// </summary>
        /// <returns></returns>
        public ArrayList Sites()
        {
            ArrayList webSites = new ArrayList();
            // Unlike GetAllWebSiteName, this walks the children of the inherited entry and
            // collects whatever PropertyValue returns rather than strings.
            foreach (DirectoryEntry item in entry.Children)
            {
                if (item.SchemaClassName == "IIsWebServer")
                {
                    webSites.Add(PropertyValue(item, "ServerComment"));
                }
                Dispose(item);
            }
            return webSites;
        }



        /// <summary>
        /// 获取指定站点信息  [站点信息全部可获取]
        /// </summary>
        /// <param name="Name">站点名称</param>
        /// <returns></returns>
        public WebSiteInfo SiteInfo(string Name)
        {

            int id = 0;
            return iis6Assist.GetSiteConfig(Name, out id);


        }
        /// <summary>
        ///站点是否已经存在
        /// </summary>
        /// <param name="Name">站点名称</param>
        /// <returns></returns>
        public bool SiteExist(string Name)
        {

            // A full Sites() listing is built on every call, and Name is matched with
            // ArrayList.Contains against the collected ServerComment values.
            return Sites().Contains(Name);
        }

        /// <summary>
        /// 暂停站点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SitePause(string name)
        {
            int id = 0;
            WebSiteInfo info = iis6Assist.GetSiteConfig(name, out id);
            if (info == null)
            {
                return false;
            }
            string state = "Pause";
            // Uses the same id lookup as WebSiteStatus. An unknown name returns false before any
            // ADSI call.
            DirectoryEntry deIIS = Entry(string.Format("{0}/{1}", iisEntry, id));
            EntryInvoke(deIIS, state);
            Dispose(deIIS);
            return true;
        }
        #endregion
        #region"日志"

        /// <summary>
        /// 日志路径
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetLogPath(string name)
        {
            int id = 0;
            WebSiteInfo info = iis6Assist.GetSiteConfig(name, out id);
            // Log folders are named after the site id. For example, id 3 gives
            // "<SiteLogDir>\W3SVC3". An unknown name gives an empty string.
            if (info == null)
            {
                return string.Empty;
            }
            return string.Format(@"{0}\W3SVC{1}", info.SiteLogDir,id);
        }


        #endregion

        
    }
}
