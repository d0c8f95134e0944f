/*
 * Configures PHP and a phpMyAdmin virtual directory, and lists application pools, on IIS 7 through
 * Microsoft.Web.Administration's ServerManager and applicationHost.config. PHP counts as present
 * when a handler named PHP, in any case, has a scriptProcessor file that exists; PhpPath finds
 * that file, and PhpVersion and PhpRootPath are derived from it. PhpSupport and DisabledPhp edit
 * the same three sections (isapiFilters, isapiCgiRestriction and handlers), and nothing is saved
 * until CommitChanges. The phpMyAdmin methods work on the "/phpadmin" virtual directory of the
 * first application of the site with id 1.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Management;
using Microsoft.Web.Administration;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Core.Common;
using Cysafen.Knight.Core.Files;
using System.Collections.Generic; 
namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// 该类完全用于IIS 7
    /// </summary>
    class IIS7Controller : IisSvr
    {
        /// <summary>
        /// php是否已经安装
        /// </summary>
        /// <returns></returns>
        public bool PhpExist()
        {
            // Each call opens a new ServerManager and reads only the server-level configuration,
            // so handlers defined in site web.config files aren't seen.
            ServerManager manager = new ServerManager();
            Configuration cfg = manager.GetApplicationHostConfiguration();
            ConfigurationSection config = cfg.GetSection("system.webServer/handlers");
            ConfigurationElementCollection items = config.GetCollection();
            foreach (ConfigurationElement item in items)
            {
                // Names are compared in lower case, so "php" and "Php" match as well.
                if (item.GetAttributeValue("name").ToString().ToLower() == "PHP".ToLower())
                {
                    // A matching handler whose file is missing doesn't count, and scanning
                    // continues with later entries.
                    if (File.Exists(item.GetAttributeValue("scriptProcessor").ToString()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 获取PHP版本
        /// </summary>
        /// <returns></returns>
        public string PhpVersion()
        {
            string phpFile = PhpPath();
            if (phpFile.Length > 0)
            {
                // The version comes from FileOpt for the file PhpPath found. When no PHP handler
                // is found, the result is an empty string.
                return FileOpt.GetInstance(phpFile).GetVersion();
            }
            return string.Empty;
        }

        /// <summary>
        ///  获取PHP路径
        /// </summary>
        /// <returns></returns>
        private string PhpPath()
        {
            ServerManager manager = new ServerManager();
            Configuration cfg = manager.GetApplicationHostConfiguration();
            ConfigurationSection config = cfg.GetSection("system.webServer/handlers");
            ConfigurationElementCollection items = config.GetCollection();
            foreach (ConfigurationElement item in items)
            {
                if (item.GetAttributeValue("name").ToString().ToLower() == "PHP".ToLower())
                {
                    string path = item.GetAttributeValue("scriptProcessor").ToString();
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        ///  ///获取PHP安装目录
        /// </summary>
        /// <returns></returns>
        public string PhpRootPath()
        {
            string phpFile = PhpPath();
            if (phpFile.Length > 0)
            {
                // Keeps everything before the last backslash: "D:\php\php-cgi.exe" gives "D:\php".
                return phpFile.Substring(0, phpFile.LastIndexOf("\\"));
            }
            return string.Empty;
        }


        /// <summary>
        ///  ///设置PHP支持
        /// </summary>
        /// <param name="PhpDir">PHP的安装目录</param>
        /// <returns></returns>
        public bool PhpSupport(string PhpDir)
        {
            // PhpDir is passed through StringUtility.StringEndWith with a backslash before the
            // file names are appended to it.
            PhpDir = StringUtility.StringEndWith(PhpDir, "\\");
            string ExtFile = PhpDir + "php5isapi.dll";
            // php5isapi.dll is preferred. php-cgi.exe is chosen whenever the DLL is missing,
            // without checking that the EXE exists.
            if (!File.Exists(ExtFile))
            {
                ExtFile = PhpDir + "php-cgi.exe";
            }

            ServerManager manager = new ServerManager();
            Configuration isapiFilterCfg = manager.GetApplicationHostConfiguration();
            ConfigurationElement catchElement = null;
            //设置ISAPI - CGI筛选器
            ConfigurationSection section = isapiFilterCfg.GetSection("system.webServer/isapiFilters");
            ConfigurationElementCollection filterCollection = section.GetCollection();

            // In each section, any entry under ChildElements["PHP"] is removed before the new one
            // is added, so repeated calls don't add a second copy. The new entry is inserted at
            // position 0.
            if (filterCollection.ChildElements["PHP"] != null)
            {
                filterCollection.Remove(filterCollection.ChildElements["PHP"]); //需要先删除已有的
            }
                catchElement = filterCollection.CreateElement("filter");
                catchElement["name"] = "PHP";
                catchElement["path"] = ExtFile;
                filterCollection.AddAt(0, catchElement);


            //设置CGI限制
            section = isapiFilterCfg.GetSection("system.webServer/security/isapiCgiRestriction");
            filterCollection = section.GetCollection();
            // The loop breaks right after Remove because the collection being enumerated has
            // changed. Only the first restriction described as PHP is removed.
            foreach (ConfigurationElement item in filterCollection)
            {
                if (item.GetAttributeValue("description").ToString().ToLower() == "PHP".ToLower())
                {
                    filterCollection.Remove(item);//需要先删除已有的
                    break;
                }
            }
                    catchElement = filterCollection.CreateElement("add");
                    // Marks the PHP binary as allowed. This restriction and the handler below both
                    // point at the same ExtFile.
                    catchElement["allowed"] = "true";
                    catchElement["path"] = ExtFile;
                    catchElement["description"] = "PHP";
                    filterCollection.AddAt(0, catchElement);

            //站点处理程序

            section = isapiFilterCfg.GetSection("system.webServer/handlers");
            filterCollection = section.GetCollection();

            if (filterCollection.ChildElements["PHP"] != null)
            {
                filterCollection.Remove(filterCollection.ChildElements["PHP"]);// 需要先删除已有的
            }
                catchElement = filterCollection.CreateElement("add");
                catchElement["name"] = "PHP";
                catchElement["path"] = "*.php";
                catchElement["verb"] = "*";
                // The module follows the extension: "php-cgi.exe" gives FastCgiModule, and
                // "php5isapi.dll" gives IsapiModule.
                if (ExtFile.EndsWith(".exe")) // IIS7支持PHP fast_cgi模块
                {
                    catchElement["modules"] = "FastCgiModule";
                }
                else //IIS7支持PHP5 ISAPI扩展模块时
                {
                    catchElement["modules"] = "IsapiModule";
                }
                catchElement["scriptProcessor"] = ExtFile;

            // Placing the mapping first lets it match *.php before any later handler in the list.
            filterCollection.AddAt(0, catchElement); //插入站点处理程序第一位
            manager.CommitChanges(); //必需调用：保存配置

            // Configuration errors throw to the caller; otherwise the result is true.
            return true;
        }

        /// <summary>
        ///  ///禁用php
        /// </summary>
        ///
        /// <returns></returns>
        public bool DisabledPhp()
        {

            ServerManager manager = new ServerManager();
            Configuration isapiFilterCfg = manager.GetApplicationHostConfiguration();
            //设置ISAPI - CGI筛选器
            ConfigurationSection section = isapiFilterCfg.GetSection("system.webServer/isapiFilters");
            ConfigurationElementCollection filterCollection = section.GetCollection();

            // Removal follows PhpSupport section by section but adds nothing back. A section with
            // no PHP entry is skipped without error.
            if (filterCollection.ChildElements["PHP"] != null)
            {
                filterCollection.Remove(filterCollection.ChildElements["PHP"]);
            }

            //设置CGI限制
            section = isapiFilterCfg.GetSection("system.webServer/security/isapiCgiRestriction");
            filterCollection = section.GetCollection();
            foreach (ConfigurationElement item in filterCollection)
            {
                if (item.GetAttributeValue("description").ToString().ToLower() == "PHP".ToLower())
                {
                    filterCollection.Remove(item);
                    break;
                }
            }

            //站点处理程序
            section = isapiFilterCfg.GetSection("system.webServer/handlers");
            filterCollection = section.GetCollection();

            if (filterCollection.ChildElements["PHP"] != null)
            {
                filterCollection.Remove(filterCollection.ChildElements["PHP"]);
            }

            manager.CommitChanges();


            return true;
        }

        /// <summary>
        ///  ///设置Rewrite伪静态引擎是否已经安装
        /// </summary>
        /// <returns></returns>
        public bool RewriteExist()
        {
          
            return false;
            

        }

        /// <summary>
        ///  /// 伪静态引擎是否启用
        /// </summary>
        /// <returns></returns>
        public bool RewriteEnable()
        {

            return false;
            
        }



        /// <summary>
        ///  ///禁用Rewrite引擎
        /// </summary>

        /// <returns></returns>
        public bool DisabledRewrite()
        {
            
            return false;

        }

        /// <summary>
        ///  ///PhpMyAdmin安装路径(phpadmin)
        /// </summary>
        /// <returns></returns>
        public bool PhpMyAdminExist()
        {

            ServerManager manager = new ServerManager();
            SiteCollection sites = manager.Sites;
            Site website = null;
            foreach (Site site in sites)
            {
                // The loop has no break, but IIS site ids are unique, so website ends up as the
                // single site with id 1, or null.
                if (site.Id == 1)
                {
                    website = site;
                }
            }

            if (website != null)
            {
                // Applications[0] is taken as the site's root application. The directory counts
                // only if its physicalPath is non-empty and exists on disk.
                if (website.Applications[0].VirtualDirectories[string.Format("/{0}", "phpadmin")] != null)
                {
                    string sPath = website.Applications[0].VirtualDirectories[string.Format("/{0}", "phpadmin")].Attributes["physicalPath"].Value.ToString();

                    if (!string.IsNullOrEmpty(sPath))
                    {
                        if (Directory.Exists(sPath))
                        {
                            return true;
                        }
                    }

                }
            }
            return false;

        }
        /// <summary>
        /// phpadmin路径
        /// </summary>
        /// <returns></returns>
        public string PhpMyAdminPath()
        {
            ServerManager manager = new ServerManager();
            SiteCollection sites = manager.Sites;
            Site website = null;
            foreach (Site site in sites)
            {
                if (site.Id == 1)
                {
                    website = site;
                }
            }
            // Unlike PhpMyAdminExist, this returns the path without checking that the folder
            // exists.
            if (website != null && website.Applications[0].VirtualDirectories[string.Format("/{0}", "phpadmin")] != null)
            {
                string sPath = website.Applications[0].VirtualDirectories[string.Format("/{0}", "phpadmin")].Attributes["physicalPath"].Value.ToString();
                if (!string.IsNullOrEmpty(sPath))//若存在
                {
                    return sPath;
                }

            }
            return string.Empty;

        }


        /// <summary>
        ///  ///安装PhpMyAdmin
        /// </summary>
        /// <param name="PhpAdminPath">安装路径</param>
        /// <returns></returns>
        public bool InstallPhpAdmin(string PhpAdminPath)
        {

            ServerManager manager = new ServerManager();
            SiteCollection sites = manager.Sites;
            Site website = null;
            foreach (Site site in sites)
            {
                if (site.Id == 1)
                {
                    website = site;
                }
            }
            if (website != null)
            {
                // This maps "/phpadmin" under the root application of site 1 to the given folder;
                // an existing one is pointed at the folder.
                VirtualDirectoryCollection dirs = website.Applications[0].VirtualDirectories;
                if (dirs["/phpadmin"] != null)
                {
                    dirs["/phpadmin"]["physicalPath"] = PhpAdminPath;
                }
                else
                {
                    dirs.Add("/phpadmin", PhpAdminPath);
                }
                manager.CommitChanges();
                return true;
            }
            // When there is no site with id 1, the result is false and nothing is committed.
            return false;

        }

        /// <summary>
        /// 卸载PhpMyAdmin：去掉站点1下的虚拟目录 /phpadmin
        /// </summary>
        public bool UnInstallPhpAdmin()
        {
            ServerManager manager = new ServerManager();
            foreach (Site site in manager.Sites)
            {
                if (site.Id != 1)
                {
                    continue;
                }
                VirtualDirectoryCollection dirs = site.Applications[0].VirtualDirectories;
                // Only site 1 is examined, so false means either there is no such site or its
                // first application has no /phpadmin directory.
                if (dirs["/phpadmin"] != null)
                {
                    dirs.Remove(dirs["/phpadmin"]);
                    manager.CommitChanges();
                    return true;
                }
            }
            return false;
        }

        //安全设置-Web服务扩展

        /// <summary>
        /// ///启用或者禁用某个Web服务扩展
        /// </summary>
        public bool EnableWebSvcExt(string webExtName, bool isEnable)
        {
            return false;
        }
        /// <summary>
        /// ///验证相应的Web服务扩展是否存在
        /// </summary>
        /// <param name="webExtName">名称</param>
        /// <returns></returns>
        public bool WebSvcExtExist(string webExtName)
        {
            return false;
        }

        /// <summary>
        /// 读取程序池名称
        /// </summary>
        /// <returns></returns>
        public IList<string> GetApplicationPools()
        {

            List<string> list = new List<string>();
            ServerManager manager = new ServerManager();
            // Names come back in the order of the application pool collection, and an empty list
            // means no pools are defined.
            ApplicationPoolCollection workers = manager.ApplicationPools;
            if (workers != null)
            {
                foreach (ApplicationPool appPool in workers)
                {
                    list.Add(appPool.Name);
                }
            }
            return list;
        }

    }
}
