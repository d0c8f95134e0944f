/*
 * Detects and configures PHP support, a URL rewrite filter, a phpadmin site and a FastCGI PHP
 * package on the local IIS 6 web service, starting from its W3SVC metabase path. Metabase reads
 * and writes go through the inherited PropertyValue and Entry members and through iis6Assist. PHP
 * setup also edits files on disk under C:\WINDOWS and changes folder ACLs. The PHP queries share
 * one lookup order: first the executable registered for the "php" extension group, then the
 * ExePath line in fcgiext.ini, which InstallZendServerCE writes. Setup methods change several
 * things in sequence and do not undo earlier steps when a later one fails.
 */
using Cysafen.Knight.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.DirectoryServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Security.AccessControl;
using Cysafen.Knight.Core.Files;
using Microsoft.Web.Administration;
using Cysafen.Knight.Entity;
namespace Cysafen.Knight.Core.WebComponent
{
    internal class IIS6Controller : DirectoryBase, IisSvr
    {
        /// <summary>
        /// Metabase path of the local web service, used as the base entry and as the prefix for its
        /// Filters and AppPools children.
        /// </summary>
        static readonly string iisEntry = "IIS://LOCALHOST/W3SVC";

        #region 构造
        public IIS6Controller() : base(iisEntry) { }
        #endregion

        #region 获取所装PHP实例
        /// <summary>
        /// 判断PHP程序是否启用
        /// </summary>
        /// <returns></returns>
        public bool PhpExist()
        {
            // True when the executable registered for the "php" group exists on disk; the .php
            // script map is checked only if that file test is false.
            return File.Exists(iis6Assist.ExtendPathByGroup("php")) || iis6Assist.ScriptMapExist(".php");
            
        }
        /// <summary>
        /// 获取PHP版本
        /// </summary>
        /// <returns></returns>
        public string PhpVersion()
        {
            string exePath=iis6Assist.ExtendPathByGroup("php");
            if (!File.Exists(exePath))
            {
                string iniPath = @"C:\WINDOWS\system32\inetsrv\fcgiext.ini";
                if (File.Exists(iniPath))
                {
                    string tmp = File.ReadAllText(iniPath);
                    if (tmp.IndexOf("php-cgi.exe") > -1)
                    {
                        // Example: ini text containing "ExePath=C:\php\php-cgi.exe" is cut just
                        // after "php-cgi.exe" (its 11 characters), then everything after the last
                        // "ExePath=" (8 characters) is kept, giving "C:\php\php-cgi.exe".
                        string tmpStr = tmp.Substring(0, tmp.IndexOf("php-cgi.exe") + 11);
                        exePath = tmpStr.Substring(tmpStr.LastIndexOf("ExePath=") + 8, tmpStr.Length - (tmpStr.LastIndexOf("ExePath=") + 8));
                    }
                }
                else
                {
                    // With neither a registered executable nor fcgiext.ini, the result is empty
                    // rather than null.
                    return string.Empty;
                }
            }
            // If the ini names no php-cgi.exe, exePath is still the absent registered path here,
            // so the result is empty.
            if (File.Exists(exePath))
            {  
                return FileOpt.GetInstance(exePath).GetVersion();
            }
            return string.Empty;
        }
        /// <summary>
        /// 获取PHP实例的网站物理路径
        /// </summary>
        /// <returns></returns>
        public string PhpRootPath()
        {
            //检测ScriptMap
            string exePath = iis6Assist.ExtendPathByGroup("php");
            if (File.Exists(exePath))
            {
                // Drops the file name with no trailing backslash, so "C:\php\php5isapi.dll" gives
                // "C:\php".
                return exePath.Substring(0, exePath.LastIndexOf(@"\"));
            }
            string iniPath = @"C:\WINDOWS\system32\inetsrv\fcgiext.ini";
            if (File.Exists(iniPath))
            {
                string tmp = File.ReadAllText(iniPath);
                if (tmp.IndexOf("php-cgi.exe") > -1)
                {
                    // Same parsing as PhpVersion but cut before "php-cgi.exe", so
                    // "ExePath=C:\php\php-cgi.exe" yields "C:\php\"; unlike the registered-path
                    // branch, this result always ends in a backslash.
                    string tmpStr = tmp.Substring(0, tmp.IndexOf("php-cgi.exe"));
                    tmpStr = tmpStr.Substring(tmpStr.LastIndexOf("ExePath=") + 8, tmpStr.Length - (tmpStr.LastIndexOf("ExePath=") + 8));
                    if (!tmpStr.EndsWith(@"\"))
                    {
                        tmpStr += @"\";
                    }
                    return tmpStr;
                }
            }
            // Returns null, not empty, when no PHP location is found.
            return null;
        }
        #endregion

        #region 配置PHP
        /// <summary>
        /// 配置PHP
        /// </summary>
        /// <param name="PhpDir"></param>
        /// <returns></returns>
        public bool PhpSupport(string PhpDir)
        {
            try
            {
                // Returns false without changing anything if there is no DefaultDoc value.
                if (PropertyValue("DefaultDoc") == null)
                {
                    return false;
                }
                string currentValue = PropertyValue("DefaultDoc").ToString();
                // The case-insensitive check keeps index.php from being added twice; when it is
                // absent it goes first, so "Default.htm" becomes "index.php,Default.htm".
                if (currentValue.IndexOf("index.php", StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    currentValue = "index.php," + currentValue;
                    PropertyValue("DefaultDoc", currentValue);
                }
                //安装php 5.2.x 时用
                string phpExe = string.Format("{0}\\php5isapi.dll", PhpDir);
                // php5isapi.dll is preferred when PhpDir holds it; otherwise php-cgi.exe is
                // registered without checking that it exists.
                if (!File.Exists(phpExe))
                {
                    phpExe = string.Format("{0}\\php-cgi.exe", PhpDir);
                }
                // The same handler becomes both the php web extension and the .php script map, the
                // two settings that PhpExist and DisabledPhp inspect.
                iis6Assist.EditExtends(true, "php", phpExe);
                iis6Assist.EditScriptMap(true, phpExe, ".php");

                string tmpinicon = File.ReadAllText(PhpDir + @"\php.ini");
                // Replaces the fixed install prefix in php.ini with PhpDir so its paths point at
                // the real folder; a missing php.ini throws here and the method returns false.
                tmpinicon = tmpinicon.Replace("C:\\php-5.2.17", PhpDir);
                File.WriteAllText(PhpDir + @"\php.ini", tmpinicon);
                if (File.Exists(PhpDir + @"\php.ini"))
                {
                    // File.Copy without overwrite throws when the target exists, so each copy into
                    // C:\WINDOWS deletes the old file first; a DLL copy is skipped when PhpDir
                    // lacks that DLL.
                    if (File.Exists(@"C:\WINDOWS\php.ini"))
                    {
                        File.Delete(@"C:\WINDOWS\php.ini");
                    }
                    File.Copy(PhpDir + @"\php.ini", @"C:\WINDOWS\php.ini");
                }
                if (File.Exists(PhpDir + @"\libmysql.dll"))
                {
                    if (File.Exists(@"C:\WINDOWS\libmysql.dll"))
                    {
                        File.Delete(@"C:\WINDOWS\libmysql.dll");
                    }
                    File.Copy(PhpDir + @"\libmysql.dll", @"C:\WINDOWS\libmysql.dll");
                }
                if (File.Exists(PhpDir + @"\libmcrypt.dll"))
                {
                    if (File.Exists(@"C:\WINDOWS\libmcrypt.dll"))
                    {
                        File.Delete(@"C:\WINDOWS\libmcrypt.dll");
                    }
                    File.Copy(PhpDir + @"\libmcrypt.dll", @"C:\WINDOWS\libmcrypt.dll");
                }
                if (File.Exists(PhpDir + @"\libmhash.dll"))
                {
                    if (File.Exists(@"C:\WINDOWS\libmhash.dll"))
                    {
                        File.Delete(@"C:\WINDOWS\libmhash.dll");
                    }
                    File.Copy(PhpDir + @"\libmhash.dll", @"C:\WINDOWS\libmhash.dll");
                }
                // BUILTIN\Users get read and execute rights on PhpDir but no write rights.
                Cysafen.Knight.Core.System.Account.SetFolderACL(PhpDir, @"BUILTIN\Users",
                FileSystemRights.ReadData |
                FileSystemRights.ReadExtendedAttributes |
                FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
                FileSystemRights.ReadPermissions |
                FileSystemRights.Synchronize, AccessControlType.Allow);
                return true;
            }
            catch
            {
                // Any exception yields false, but steps already done, such as the DefaultDoc
                // change, mappings or copied files, stay in place.
                return false;
            }
        }
        /// <summary>
        /// 禁用默认文档上的PHP
        /// </summary>
        /// <returns></returns>
        public bool DisabledPhp()
        {
            if (PropertyValue("DefaultDoc") == null)
            {
                return false;
            }
            string currentValue = PropertyValue("DefaultDoc").ToString();
            if (currentValue.IndexOf("index.php", StringComparison.CurrentCultureIgnoreCase) > -1)
            {
                // Example: "index.php,Default.htm" becomes "Default.htm"; entries are compared
                // trimmed and case-insensitively, but the kept ones are joined untrimmed.
                currentValue = string.Join(",", Array.FindAll(currentValue.Split(','), doc => !doc.Trim().Equals("index.php", StringComparison.OrdinalIgnoreCase)));
                PropertyValue("DefaultDoc", currentValue);
            }
            // && short-circuits, so if removing the extension fails, the script map is left
            // untouched and false is returned.
            return iis6Assist.EditExtends(false, "php", "") && 
                iis6Assist.EditScriptMap(false, "", ".php");
        }
        #endregion

        #region 配置伪静态
        /// <summary>
        /// 查看是否开启或安装了Rewrite
        /// </summary>
        /// <returns></returns>
        public bool RewriteExist()
        {
            DirectoryEntry entry = Entry(string.Format("{0}/Filters", iisEntry));
            foreach (DirectoryEntry item in entry.Children)
            {
                // Looks only for a filter named UrlRewrite, in any case, under W3SVC/Filters; the
                // filter's dll file itself is not checked.
                if (item.Name.ToLower().Equals("urlrewrite"))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 开启Rewrite
        /// </summary>
        /// <returns></returns>
        public bool RewriteEnable()
        {
            // Registers a fixed dll path under the name UrlRewrite, the name RewriteExist and
            // DisabledRewrite use.
            return iis6Assist.EditFilter(true,
            string.Format(@"C:\Program Files\Helicon\ISAPI_Rewrite\ISAPI_Rewrite.dll"
            , GetAppRoot()), "UrlRewrite");
        }
        /// <summary>
        /// 关闭Rewrite
        /// </summary>
        /// <returns></returns>
        public bool DisabledRewrite()
        {
            return iis6Assist.EditFilter(false, "", "UrlRewrite");
        }
        #endregion

        #region 配置phpMyAdmin
        /// <summary>
        /// 检查是否装有phpmyadmin
        /// </summary>
        /// <returns></returns>
        public bool PhpMyAdminExist()
        {
            // The site and its folder must both exist; Directory.Exists returns false for the null
            // that PhpMyAdminPath gives when the site or its root entry is absent.
            return iis6Assist.FindSite("phpadmin") != null && Directory.Exists(PhpMyAdminPath());
        }
        /// <summary>
        /// 获取phpMyAdmin路径
        /// </summary>
        /// <returns></returns>
        public string PhpMyAdminPath()
        {
            DirectoryEntry entry = iis6Assist.FindSite("phpadmin");
            DirectoryEntry subEntry = null;
            if (entry != null)
            {
                foreach (DirectoryEntry item in entry.Children)
                {
                    // Matches only a child named exactly "root" (case-sensitive), whose Path
                    // property holds the site folder.
                    if ("root".Equals(item.Name))
                    {
                        subEntry = item;
                        break;
                    }
                }
            }
            if (subEntry != null)
            {
                return PropertyValue(subEntry, "Path").ToString();
            }
            return null;
        }
        /// <summary>
        /// 配置phpmyadmin
        /// </summary>
        /// <param name="PhpAdminPath">PhpMyadmin路径</param>
        /// <returns></returns>
        public bool InstallPhpAdmin(string PhpAdminPath)
        {
            try
            {
                // Default documents here are separated by spaces; the site listens on port 1314
                // and gets its own application pool.
                WebSiteInfo phpAdminSite = new WebSiteInfo()
                {
                    Name = "phpadmin",
                    SiteDir = PhpAdminPath,
                    DefDoc = "index.php index.html index.htm",
                    Port = 1314,
                    IsSingleAppPool = true
                };
                string userPWord = Common.StringUtility.RandomStr(8);
                // Next(0, 100000) gives 0 to 99999, e.g. "Knight_phpadmin42", at most the 20
                // characters of a Windows account name.
                string accountName = string.Format("Knight_{0}{1}", phpAdminSite.Name, new Random().Next(0, 100000));
                // Order matters: the account must exist before it can receive folder rights and be
                // set as the site's user with the same password.
                Cysafen.Knight.Core.System.Account.CreateAccount(accountName, userPWord, "小骑士创建访问IIS的匿名用户" + accountName);
                // Grants read, write, append and execute rights, but not delete, change-permission
                // or take-ownership rights.
                Cysafen.Knight.Core.System.Account.SetFolderACL(phpAdminSite.SiteDir, accountName,
                FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
                FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions |
                FileSystemRights.Synchronize, AccessControlType.Allow);
                iis6Assist.IisCreateSiteAndUser(phpAdminSite, accountName, userPWord, 0);
                return true;
            }
            catch (Exception) { throw; }
        }
        #endregion

        #region 辅助
        /// <summary>
        /// 获取启动目录
        /// </summary>
        /// <returns></returns>
        private string GetAppRoot()
        {
            string appCodeBase = global::System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            appCodeBase = appCodeBase.Substring(8, appCodeBase.Length - 8);
            string[] fileVec = appCodeBase.Split('/');
            string fileDir = "";
            for (int i = 0; i < fileVec.Length - 1; i++)
            {
                fileDir = fileDir + fileVec[i] + "\\";
            }
            return fileDir;
        }
        /// <summary>
        /// 启用或停用某个扩展
        /// </summary>
        /// <param name="webExtName"></param>
        /// <param name="isEnable"></param>
        public bool EnableWebSvcExt(string webExtName, bool isEnable)
        {
            return iis6Assist.EnableWebSvcExt(webExtName, isEnable);
        }
        public bool WebSvcExtExist(string webExtName)
        {
            string exePath = iis6Assist.ExtendPathByDescription(webExtName);
            // True only if the path registered under that description points at an existing file.
            if (File.Exists(exePath))
            {
                return true;
            }
            return false;
        }
        public IList<string> GetApplicationPools()
        {
            List<string> appPools = new List<string>();
            DirectoryEntry entry = new DirectoryEntry(iisEntry + "/AppPools");
            if (entry != null)
            {
                // Collects only the names of the children under W3SVC/AppPools, and the entry is
                // closed after enumeration.
                foreach (DirectoryEntry item in entry.Children)
                    appPools.Add(item.Name);
                entry.Close();
            }
            return appPools;
        }
        #endregion

        public bool InstallZendServerCE(string path)
        {
            // Example: "D:\soft" gains a backslash and then the fixed subfolder; every later path
            // relies on that trailing backslash.
            if (!path.EndsWith("\\"))
            {
                path = path + "\\";
            }
            path = path + @"ZendServerCE\";
            // Users get read, write and execute rights on the folder before any file in it is
            // rewritten.
            Cysafen.Knight.Core.System.Account.SetFolderACL(path, @"BUILTIN\Users",
                FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes |
                FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions |
                FileSystemRights.Synchronize, AccessControlType.Allow);

 // The ini maps the php type to the folder's bin\php-cgi.exe with PHPRC pointing at etc;
 // PhpVersion and PhpRootPath parse this ExePath line.
 string webSvrExtString = string.Format(@"

[Types]
php=PHP

[PHP]
ExePath={0}bin\php-cgi.exe
EnvironmentVars=PHPRC:{0}etc,PHP_FCGI_MAX_REQUESTS:10000
",path);
            // Setting Normal attributes clears read-only, which would otherwise make WriteAllText
            // fail; the whole file is replaced, dropping any other entries.
            File.SetAttributes(@"C:\WINDOWS\system32\inetsrv\fcgiext.ini", FileAttributes.Normal);
            File.WriteAllText(@"C:\WINDOWS\system32\inetsrv\fcgiext.ini", webSvrExtString);
            
           

            // .php is mapped to the FastCGI extension dll rather than directly to php-cgi.exe.
            iis6Assist.EditScriptMap(true, @"C:\WINDOWS\system32\inetsrv\fcgiext.dll", ".php");
            string phpini = File.ReadAllText(path + @"etc\php.ini");
            // Each ini file swaps the fixed install prefix for the real folder; a missing file
            // throws out of the method, because nothing here catches, and earlier steps stay done.
            phpini = phpini.Replace(@"C:\zendserver\", path);
            File.WriteAllText(path + @"etc\php.ini", phpini);
 
            string dataCacheini = File.ReadAllText(path + @"etc\cfg\datacache.ini");
            dataCacheini = dataCacheini.Replace(@"C:\zendserver\", path);
            File.WriteAllText(path + @"etc\cfg\datacache.ini", dataCacheini);
 
            string loaderini = File.ReadAllText(path + @"etc\cfg\loader.ini");
            loaderini = loaderini.Replace(@"C:\zendserver\", path);
            File.WriteAllText(path + @"etc\cfg\loader.ini", loaderini);
 
            string optimizer = File.ReadAllText(path + @"etc\cfg\optimizerplus.ini");
            optimizer = optimizer.Replace(@"C:\zendserver\", path);
            File.WriteAllText(path + @"etc\cfg\optimizerplus.ini", optimizer);
            // True is returned only after every step completes, since any failure surfaces as an
            // exception.
            return true;
        }
    }
}
