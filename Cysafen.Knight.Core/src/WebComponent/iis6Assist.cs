/*
 * Reads and writes the IIS 6 metabase through System.DirectoryServices, opening a fresh
 * DirectoryEntry for W3SVC on each call. EditList edits multi-valued properties such as
 * WebSvcExtRestrictionList and ScriptMaps: it drops matching comma-separated entries, optionally
 * appends a new one and writes the whole list back. Sites are numbered IIsWebServer children found
 * by ServerComment. SiteInfo and SiteProperties translate between their properties and
 * WebSiteInfo, and SaveSite writes them. Public methods catch exceptions, log the message and
 * return false, empty or null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS 6 元数据库（IIS://LOCALHOST/W3SVC）的辅助操作：Web服务扩展、脚本映射、ISAPI筛选器、站点、压缩
    /// </summary>
    public static class iis6Assist
    {
        /// <summary>
        /// ADSI path of the local web service node; site entries sit directly beneath it as
        /// W3SVC/&lt;id&gt;.
        /// </summary>
        const string iisEntry = "IIS://LOCALHOST/W3SVC";

        #region Web服务扩展
        /// <summary>
        /// 按组名取Web服务扩展的文件路径，没有时为空
        /// </summary>
        public static string ExtendPathByGroup(string name)
        {
            return ExtendPath(name, 3);
        }

        /// <summary>
        /// 按描述（如 "Active Server Pages"）取Web服务扩展的文件路径，没有时为空
        /// </summary>
        public static string ExtendPathByDescription(string name)
        {
            return ExtendPath(name, 4);
        }

        /// <summary>
        /// WebSvcExtRestrictionList 的一项为 "允许,路径,可删除,组名,描述"；field 为比较的字段
        /// </summary>
        private static string ExtendPath(string name, int field)
        {
            try
            {
                string item = Find(Values(Root(), "WebSvcExtRestrictionList"), name, field);
                // For entry '1,C:\ext\a.dll,1,Grp,Desc', looking up Grp in field 3 returns
                // C:\ext\a.dll; no match returns an empty string.
                return item == null ? string.Empty : item.Split(',')[1];
            }
            catch (Exception ex)
            {
                Log(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 添加（先去掉同组名的旧项）或删除Web服务扩展
        /// </summary>
        public static bool EditExtends(bool add, string name, string path)
        {
            // Every entry with the same group name is removed first, so adding twice leaves one
            // entry. A new entry is enabled and deletable and uses name for both group and
            // description, as in 1,C:\ext\a.dll,1,Grp,Grp. With add false, only the removal
            // happens.
            return EditList(Root, "WebSvcExtRestrictionList", item => IsExtend(item, name, 3),
                add ? string.Format("1,{0},1,{1},{1}", path, name) : null);
        }

        /// <summary>
        /// 启用或禁用Web服务扩展（按描述或组名）
        /// </summary>
        public static bool EnableWebSvcExt(string name, bool isEnable)
        {
            try
            {
                // The description is tried before the group name.
                string item = Find(Values(Root(), "WebSvcExtRestrictionList"), name, 4) ?? Find(Values(Root(), "WebSvcExtRestrictionList"), name, 3);
                if (item == null)
                {
                    return false;
                }
                // Only the first character, the allow flag, is swapped: enabling
                // '0,C:\ext\a.dll,1,Grp,Desc' gives '1,C:\ext\a.dll,1,Grp,Desc'. Entries equal to
                // the found one are replaced by that single rewritten entry.
                return EditList(Root, "WebSvcExtRestrictionList", i => i == item, (isEnable ? "1" : "0") + item.Substring(1));
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        private static bool IsExtend(string item, string name, int field)
        {
            string[] parts = item.Split(',');
            // Entries with fewer than five comma-separated fields never match; the comparison
            // ignores case.
            return parts.Length > 4 && parts[field].Equals(name, StringComparison.OrdinalIgnoreCase);
        }

        private static string Find(string[] items, string name, int field)
        {
            return Array.Find(items, item => IsExtend(item, name, field));
        }
        #endregion

        #region 脚本映射
        /// <summary>
        /// 根节点是否有该扩展名（如 ".php"）的脚本映射
        /// </summary>
        public static bool ScriptMapExist(string ext)
        {
            try
            {
                // A script map entry starts with its extension and a comma, so looking up .ph does
                // not match a .php entry.
                return Array.Exists(Values(Root(), "ScriptMaps"), item => item.StartsWith(ext + ",", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 添加（先去掉同扩展名的旧映射）或删除脚本映射；删除时扩展名写在 ext 或 path 都可
        /// </summary>
        public static bool EditScriptMap(bool add, string path, string ext)
        {
            // Any entry whose first field equals ext or path is dropped, which is why a delete may
            // pass the extension in either argument; an added entry has the form
            // ext,path,5,GET,HEAD,POST.
            return EditList(Root, "ScriptMaps", item =>
            {
                string key = item.Split(',')[0];
                return key.Equals(ext, StringComparison.OrdinalIgnoreCase) || key.Equals(path, StringComparison.OrdinalIgnoreCase);
            }, add ? string.Format("{0},{1},5,GET,HEAD,POST", ext, path) : null);
        }
        #endregion

        #region ISAPI筛选器
        /// <summary>
        /// 在全局筛选器（W3SVC/Filters）中添加或删除筛选器
        /// </summary>
        public static bool EditFilter(bool add, string path, string name)
        {
            try
            {
                // Global filters live in W3SVC/Filters.
                return EditFilter(new DirectoryEntry(iisEntry + "/Filters"), add, path, name);
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 为站点添加筛选器
        /// </summary>
        public static bool AddFilter(string site, string filterName, string path)
        {
            try
            {
                DirectoryEntry siteEntry = FindSite(site);
                // An unknown site gives false; the site's Filters node is created when missing.
                return siteEntry != null && EditFilter(SiteFilters(siteEntry, true), true, path, filterName);
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 删除一个站点的筛选器
        /// </summary>
        public static bool OneSiteDeleteFilters(string filterName, string siteName)
        {
            try
            {
                DirectoryEntry siteEntry = FindSite(siteName);
                if (siteEntry == null)
                {
                    return false;
                }
                DirectoryEntry filters = SiteFilters(siteEntry, false);
                // A site without a Filters node has nothing to remove and counts as success.
                return filters == null || EditFilter(filters, false, "", filterName);
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 从全局和每个站点删除筛选器
        /// </summary>
        public static bool DeleteFilters(string filterName)
        {
            try
            {
                // Global removal happens first, and its result is combined with each site's
                // result.
                bool result = EditFilter(false, "", filterName);
                foreach (DirectoryEntry site in Sites())
                {
                    DirectoryEntry filters = SiteFilters(site, false);
                    if (filters != null)
                    {
                        // The call sits before && result so every site is still processed after an
                        // earlier failure; the overall result is false if any removal reported
                        // false.
                        result = EditFilter(filters, false, "", filterName) && result;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 站点的 Filters 节点，create 时没有就创建
        /// </summary>
        private static DirectoryEntry SiteFilters(DirectoryEntry site, bool create)
        {
            // Returns the first child of class IIsFilters, whatever its name.
            foreach (DirectoryEntry child in site.Children)
            {
                if (child.SchemaClassName == "IIsFilters")
                {
                    return child;
                }
            }
            if (!create)
            {
                return null;
            }
            // Committed at once so the new node exists before filters are added beneath it.
            DirectoryEntry filters = site.Children.Add("Filters", "IIsFilters");
            filters.CommitChanges();
            return filters;
        }

        /// <summary>
        /// 筛选器为 Filters 下的 IIsFilter 子项，加载顺序在 FilterLoadOrder（逗号分隔）
        /// </summary>
        private static bool EditFilter(DirectoryEntry filters, bool add, string path, string name)
        {
            // An unset FilterLoadOrder converts to an empty string and so to an empty list.
            List<string> order = new List<string>(Convert.ToString(filters.Properties["FilterLoadOrder"].Value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // The name leaves the order and its child entry is deleted before any add. Re-adding
            // therefore replaces the filter and moves it to the end: order 'a,b' with a added
            // again becomes 'b,a'.
            order.RemoveAll(item => item.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));
            foreach (DirectoryEntry item in filters.Children)
            {
                if (item.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // Stops right after removing, since the children collection has just changed.
                    filters.Children.Remove(item);
                    break;
                }
            }
            if (add)
            {
                DirectoryEntry filter = filters.Children.Add(name, "IIsFilter");
                filter.Properties["FilterPath"].Value = path;
                filter.Properties["FilterEnabled"].Value = true;
                filter.CommitChanges();
                order.Add(name);
            }
            filters.Properties["FilterLoadOrder"].Value = string.Join(",", order.ToArray());
            filters.CommitChanges();
            // Always true here; metabase errors surface as exceptions handled by the public
            // callers.
            return true;
        }
        #endregion

        #region 站点
        /// <summary>
        /// 按站点名（ServerComment）取站点，没有时为 null
        /// </summary>
        public static DirectoryEntry FindSite(string name)
        {
            try
            {
                // Compares the ServerComment value with an exact, case-sensitive string comparison
                // and returns the first site that matches.
                return Sites().Find(site => name.Equals(site.Properties["ServerComment"].Value));
            }
            catch (Exception ex)
            {
                Log(ex);
                return null;
            }
        }

        /// <summary>
        /// 取站点信息及其编号，没有该站点时为 null
        /// </summary>
        public static WebSiteInfo GetSiteConfig(string name, out int id)
        {
            id = 0;
            try
            {
                DirectoryEntry site = FindSite(name);
                if (site == null)
                {
                    return null;
                }
                // The site's entry name is its numeric id; id stays 0 when the site is missing.
                id = int.Parse(site.Name);
                DirectoryEntry root = site.Children.Find("root", "IIsWebVirtualDir");
                // Properties are read through the two lookups, so SiteInfo can work from any
                // property source.
                return SiteInfo(key => site.Properties[key].Value, key => root.Properties[key].Value);
            }
            catch (Exception ex)
            {
                Log(ex);
                return null;
            }
        }

        /// <summary>
        /// 由站点及其根目录的元数据库属性得出站点信息
        /// </summary>
        /// <param name="site">站点属性</param>
        /// <param name="root">根目录属性</param>
        public static WebSiteInfo SiteInfo(Func<string, object> site, Func<string, object> root)
        {
            WebSiteInfo info = new WebSiteInfo();
            info.Name = Convert.ToString(site("ServerComment"));
            info.SiteDir = Convert.ToString(root("Path"));
            info.SiteLogDir = Convert.ToString(site("LogFileDirectory"));
            List<string> domains = new List<string>();
            // 绑定为 "IP:端口:主机头"
            foreach (string binding in Strings(site("ServerBindings")))
            {
                string[] parts = binding.Split(':');
                // The port comes from the first binding only, and every non-empty host header goes
                // into Domain: bindings ':80:a.com' and ':80:b.com' give port 80 and Domain 'a.com
                // b.com'.
                info.Port = info.Port == 0 ? int.Parse(parts[1]) : info.Port;
                if (parts[2].Length > 0)
                {
                    domains.Add(parts[2]);
                }
            }
            info.Domain = string.Join(" ", domains.ToArray());
            // The metabase separates default documents with commas, WebSiteInfo with spaces.
            info.DefDoc = Convert.ToString(site("DefaultDoc")).Replace(",", " ");
            // ServerState 2 为已启动
            info.SiteStatus = Convert.ToInt32(site("ServerState")) == 2;
            // A site counts as having its own pool when the root's AppPoolId equals the site name,
            // the naming SaveSite uses.
            info.IsSingleAppPool = info.Name.Equals(root("AppPoolId"));
            info.BandLimit = Convert.ToInt64(site("MaxBandwidth"));
            info.ConnLimit = (int)Convert.ToInt64(site("MaxConnections"));
            // A null version from the root's script maps becomes an empty string.
            info.NetVer = DotNetAssist.ScriptMapVersion(Strings(root("ScriptMaps"))) ?? string.Empty;
            return info;
        }

        /// <summary>
        /// 站点信息对应的站点属性；不限（0）的带宽、连接数记为 -1
        /// </summary>
        public static Dictionary<string, object> SiteProperties(WebSiteInfo site)
        {
            List<string> bindings = new List<string>();
            foreach (string domain in (site.Domain ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // One binding per space-separated domain, on all addresses: port 80 with Domain
                // 'a.com b.com' gives ':80:a.com' and ':80:b.com'.
                bindings.Add(string.Format(":{0}:{1}", site.Port, domain));
            }
            if (bindings.Count == 0)
            {
                // With no domain, a single binding without a host header is written.
                bindings.Add(string.Format(":{0}:", site.Port));
            }
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["ServerComment"] = site.Name;
            properties["ServerBindings"] = bindings.ToArray();
            properties["LogFileDirectory"] = site.SiteLogDir;
            properties["DefaultDoc"] = (site.DefDoc ?? string.Empty).Replace(" ", ",");
            properties["EnableDefaultDoc"] = true;
            // Negative limits are also written as -1, not only zero.
            properties["MaxBandwidth"] = site.BandLimit > 0 ? (int)site.BandLimit : -1;
            properties["MaxConnections"] = site.ConnLimit > 0 ? site.ConnLimit : -1;
            properties["ServerAutoStart"] = site.SiteStatus;
            return properties;
        }

        /// <summary>
        /// 创建（edit 为 false，id 不大于0时取新编号）或修改编号为 id 的站点
        /// </summary>
        public static bool SiteConfig(WebSiteInfo site, int id, bool edit)
        {
            // SaveSite returns the id or -1, so only a positive id means success.
            return SaveSite(site, id, edit) > 0;
        }

        /// <summary>
        /// 创建站点并以指定用户为匿名访问用户
        /// </summary>
        /// <param name="id">站点编号，不大于0时取新编号</param>
        public static bool IisCreateSiteAndUser(WebSiteInfo site, string user, string pwd, int id)
        {
            try
            {
                id = SaveSite(site, id, false);
                if (id <= 0)
                {
                    return false;
                }
                // The root virtual directory is reopened by path, using the id SaveSite returned.
                DirectoryEntry root = new DirectoryEntry(string.Format("{0}/{1}/root", iisEntry, id));
                root.Properties["AnonymousUserName"].Value = user;
                root.Properties["AnonymousUserPass"].Value = pwd;
                root.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// 写入站点，返回站点编号，失败时为 -1
        /// </summary>
        private static int SaveSite(WebSiteInfo site, int id, bool edit)
        {
            try
            {
                DirectoryEntry siteEntry, root;
                if (edit)
                {
                    siteEntry = new DirectoryEntry(string.Format("{0}/{1}", iisEntry, id));
                    root = siteEntry.Children.Find("root", "IIsWebVirtualDir");
                }
                else
                {
                    // A new id is one more than the highest existing site number, and at least 1:
                    // sites 1 and 3 give 4.
                    if (id <= 0)
                    {
                        id = 1;
                        foreach (DirectoryEntry item in Sites())
                        {
                            id = Math.Max(id, int.Parse(item.Name) + 1);
                        }
                    }
                    siteEntry = Root().Children.Add(id.ToString(), "IIsWebServer");
                    // The site is committed before its root virtual directory is added beneath it.
                    siteEntry.CommitChanges();
                    root = siteEntry.Children.Add("root", "IIsWebVirtualDir");
                }
                // Every property from SiteProperties overwrites the site's value, whether the site
                // is new or edited.
                foreach (KeyValuePair<string, object> property in SiteProperties(site))
                {
                    siteEntry.Properties[property.Key].Value = property.Value;
                }
                siteEntry.CommitChanges();
                root.Properties["Path"].Value = site.SiteDir;
                root.Properties["AccessRead"].Value = true;
                root.Properties["AccessScript"].Value = true;
                root.CommitChanges();
                // 池中运行（2）；独立应用程序池以站点名命名，没有时由 AppCreate3 创建
                root.Invoke("AppCreate3", 2, site.IsSingleAppPool ? site.Name : "DefaultAppPool", true);
                root.Properties["AppFriendlyName"].Value = site.Name;
                root.CommitChanges();
                if (!string.IsNullOrEmpty(site.NetVer))
                {
                    // Hands the version and this site's root metabase path to DotNetAssist.Regiis.
                    DotNetAssist.Regiis(site.NetVer, string.Format("-s W3SVC/{0}/ROOT", id));
                }
                // Last step: starts or stops the site to match SiteStatus.
                siteEntry.Invoke(site.SiteStatus ? "Start" : "Stop", new object[0]);
                return id;
            }
            catch (Exception ex)
            {
                Log(ex);
                return -1;
            }
        }

        /// <summary>
        /// 所有站点（IIsWebServer）
        /// </summary>
        private static List<DirectoryEntry> Sites()
        {
            List<DirectoryEntry> sites = new List<DirectoryEntry>();
            foreach (DirectoryEntry item in Root().Children)
            {
                // Other children of W3SVC, such as the Filters node, are skipped.
                if (item.SchemaClassName == "IIsWebServer")
                {
                    sites.Add(item);
                }
            }
            return sites;
        }
        #endregion

        #region 压缩
        /// <summary>
        /// 开启或关闭 HTTP 压缩（静态与动态）
        /// </summary>
        public static bool IisGzip(bool enable)
        {
            try
            {
                DirectoryEntry root = Root();
                root.Properties["DoStaticCompression"].Value = enable;
                root.Properties["DoDynamicCompression"].Value = enable;
                root.CommitChanges();
                // The compression filter's parameters carry their own switches, set to the same
                // value as the root's.
                DirectoryEntry parameters = new DirectoryEntry(iisEntry + "/Filters/Compression/Parameters");
                parameters.Properties["HcDoStaticCompression"].Value = enable;
                parameters.Properties["HcDoDynamicCompression"].Value = enable;
                parameters.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }
        #endregion

        #region 辅助
        private static DirectoryEntry Root()
        {
            return new DirectoryEntry(iisEntry);
        }

        /// <summary>
        /// 多值属性的各项（单值、多值、没有值都可）
        /// </summary>
        internal static string[] Strings(object value)
        {
            if (value == null)
            {
                return new string[0];
            }
            // A single value is wrapped in a one-element array, and each item goes through
            // Convert.ToString.
            object[] values = value as object[] ?? new object[] { value };
            return Array.ConvertAll(values, Convert.ToString);
        }

        private static string[] Values(DirectoryEntry dirEntry, string name)
        {
            return Strings(dirEntry.Properties[name].Value);
        }

        /// <summary>
        /// 去掉 drop 选中的项，再加上 addItem（不为 null 时），写回多值属性
        /// </summary>
        private static bool EditList(Func<DirectoryEntry> open, string name, Predicate<string> drop, string addItem)
        {
            try
            {
                // open is called here, so each edit works on a freshly opened entry.
                DirectoryEntry dirEntry = open();
                List<string> items = new List<string>(Values(dirEntry, name));
                items.RemoveAll(drop);
                if (addItem != null)
                {
                    items.Add(addItem);
                }
                // The whole list is written back, replacing the previous multi-valued property.
                dirEntry.Properties[name].Value = items.ToArray();
                dirEntry.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        private static void Log(Exception ex)
        {
            Logs logs = new Logs();
            logs.WriteLog(LogFile.Error, ex.Message);
        }
        #endregion
    }
}
