/*
 * Lists the IIS sites with their state by asking an IIS WebSiteController for every site name and
 * fetching each site's WebSiteInfo.
 */
using System;
using System.Collections.Generic;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Monitor
{
    /// <summary>
    /// IIS 监控
    /// </summary>
    public class RefreshIis
    {
        /// <summary>
        /// IIS 的每个站点及其运行状态
        /// </summary>
        public static List<WebSiteInfo> Iismonitoring()
        {
            List<WebSiteInfo> sites = new List<WebSiteInfo>();
            try
            {
                WebSvrSites manager = new WebSiteController(WebSvrType.IIS).WebSite;
                foreach (object name in manager.Sites())
                {
                    // Names that return no info are skipped.
                    WebSiteInfo site = manager.SiteInfo(Convert.ToString(name));
                    if (site != null)
                    {
                        sites.Add(site);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the scan, but the sites gathered before it are still returned,
                // so the list may be partial or empty.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return sites;
        }
    }
}
