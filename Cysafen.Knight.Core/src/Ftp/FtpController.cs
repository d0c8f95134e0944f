/*
 * Links FTP users to web sites by directory. The site's directory is looked up through the site
 * controller for the given server type, then either used as the home directory of a new FTP user
 * or compared with every existing user's home directory.
 */
using System;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.Ftp
{
    /// <summary>
    /// 站点的Ftp：以站点目录为主目录的Ftp用户
    /// </summary>
    public static class FtpController
    {
        /// <summary>
        /// 创建站点时为站点创建Ftp用户，主目录为站点目录
        /// </summary>
        /// <param name="diskQuota">磁盘配额，单位MB，0为不限制</param>
        public static bool AutoCreFtp(WebSvrType type, string siteName, string user, string pwd, int diskQuota)
        {
            string siteDir = SiteDir(type, siteName);
            // An unknown or unreadable site stops creation before the FTP manager is called.
            return !string.IsNullOrEmpty(siteDir) && FtpManager.Instance.AddFTPUser(user, pwd, diskQuota, siteDir);
        }

        /// <summary>
        /// 站点的Ftp用户名（主目录为站点目录的用户），没有时为空串
        /// </summary>
        public static string GetFtpInfo(WebSvrType type, string siteName)
        {
            string siteDir = SiteDir(type, siteName);
            if (!string.IsNullOrEmpty(siteDir))
            {
                foreach (FtpUser user in FtpManager.Instance.GetUser())
                {
                    // Trailing slashes and case are ignored, so D:\web\a\ matches d:\web\a; the
                    // first matching user in domain order is returned.
                    if (string.Equals((user.DocumentRoot ?? string.Empty).TrimEnd('\\', '/'), siteDir.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                    {
                        return user.UserName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives null for a missing site; any exception is logged and also gives null.
        /// </summary>
        private static string SiteDir(WebSvrType type, string siteName)
        {
            try
            {
                WebSiteInfo site = new WebSiteController(type).WebSite.SiteInfo(siteName);
                return site == null ? null : site.SiteDir;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return null;
            }
        }
    }
}
