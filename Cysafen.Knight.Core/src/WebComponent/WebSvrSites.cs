/*
 * Contract for managing one web server's sites: the server-wide port and default document;
 * creating, editing (located by oldName), deleting, starting, stopping or pausing sites; and
 * reading their info, list and log folder.
 */
using System.Collections;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// 一种Web服务器的站点管理（IIS6Manager，Apache、Nginx 的站点）
    /// </summary>
    public interface WebSvrSites
    {
        bool SvrPortEdt(int Port);
        int SvrPort();
        bool SvrDefDocEdt(string DefPage);
        string GetDefDoc();
        bool WebSiteCrt(WebSiteInfo site);
        bool WebSiteDel(string name);
        bool WebSiteEdt(WebSiteInfo site, string oldName);
        bool WebSiteStatus(string Name, bool isRun);
        ArrayList Sites();
        WebSiteInfo SiteInfo(string Name);
        bool SiteExist(string Name);
        bool SitePause(string name);
        string GetLogPath(string name);
    }
}
