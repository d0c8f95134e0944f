/*
 * Reports and changes ASP.NET versions on IIS. Installed versions come from the version folders
 * under the .NET Framework directory. Per-site versions come from the .aspx entry in each node's
 * ScriptMaps in the IIS metabase. Changes run that version's aspnet_regiis.exe and judge success
 * from its output.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS 上的 ASP.NET 版本：已装版本、各站点所用版本、切换默认版本
    /// </summary>
    public static class DotNetAssist
    {
        /// <summary>
        /// .NET Framework 的安装目录：%windir%\Microsoft.NET\Framework
        /// </summary>
        private static string FrameworkDir()
        {
            // Falls back to C:\WINDOWS when the windir variable is not set.
            return Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("windir") ?? @"C:\WINDOWS", "Microsoft.NET"), "Framework");
        }

        /// <summary>
        /// 已装的 ASP.NET 版本（含 aspnet_isapi.dll 的版本目录名，如 "v2.0.50727"）
        /// </summary>
        public static string[] GetAspNetVersions()
        {
            List<string> versions = new List<string>();
            try
            {
                foreach (string dir in Directory.GetDirectories(FrameworkDir(), "v*"))
                {
                    // Only folders that hold aspnet_isapi.dll count; other v* folders are skipped.
                    if (File.Exists(Path.Combine(dir, "aspnet_isapi.dll")))
                    {
                        versions.Add(Path.GetFileName(dir));
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            // The sort is ordinal, so "v1.1.4322" comes before "v2.0.50727". On error, the
            // versions found so far are still sorted and returned.
            versions.Sort(StringComparer.Ordinal);
            return versions.ToArray();
        }

        /// <summary>
        /// 各站点及其虚拟目录所用的 ASP.NET 版本，键为 "1"、"1/root"…，未映射时值为 null
        /// </summary>
        public static Dictionary<string, string> GetSitesAspNetVersion()
        {
            Dictionary<string, string> versions = new Dictionary<string, string>();
            try
            {
                // Walks the children of W3SVC and keeps only web server nodes.
                foreach (DirectoryEntry site in new DirectoryEntry("IIS://LOCALHOST/W3SVC").Children)
                {
                    if (site.SchemaClassName != "IIsWebServer")
                    {
                        continue;
                    }
                    // The key is the node's ADSI name. The ScriptMaps value goes through
                    // iis6Assist.Strings to get the array ScriptMapVersion needs.
                    versions[site.Name] = ScriptMapVersion(iis6Assist.Strings(site.Properties["ScriptMaps"].Value));
                    // Only the direct children of each site are checked, so deeper virtual
                    // directories get no entry.
                    foreach (DirectoryEntry dir in site.Children)
                    {
                        if (dir.SchemaClassName == "IIsWebVirtualDir")
                        {
                            // The child name is lowercased, so "ROOT" and "root" both give a key
                            // such as "1/root".
                            versions[site.Name + "/" + dir.Name.ToLower()] = ScriptMapVersion(iis6Assist.Strings(dir.Properties["ScriptMaps"].Value));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return versions;
        }

        /// <summary>
        /// 设置 IIS 默认（W3SVC 根节点）的 ASP.NET 版本
        /// </summary>
        /// <param name="version">如 "v2.0.50727"</param>
        public static bool SetDefaultAspNetVersion(string version)
        {
            return Regiis(version, "-sn W3SVC/");
        }

        /// <summary>
        /// 运行该版本的 aspnet_regiis.exe；没装该版本时为 false
        /// </summary>
        internal static bool Regiis(string version, string args)
        {
            // Accepts the version with or without a leading 'v': both "2.0.50727" and "v2.0.50727"
            // give the folder v2.0.50727.
            string exe = Path.Combine(Path.Combine(FrameworkDir(), "v" + version.TrimStart('v')), "aspnet_regiis.exe");
            if (!File.Exists(exe))
            {
                return false;
            }
            // The executable path is quoted because it may contain spaces.
            string output = Command.RunCommand(string.Format("\"{0}\" {1}", exe, args));
            // Success is read only from the output text: "Finished" in any case, or "完成". Exit
            // codes are not checked.
            return output.IndexOf("Finished", StringComparison.OrdinalIgnoreCase) > -1 || output.IndexOf("完成") > -1;
        }

        /// <summary>
        /// 脚本映射中 .aspx 所用的版本（如 "2.0.50727"），没有时为 null
        /// </summary>
        internal static string ScriptMapVersion(string[] scriptMaps)
        {
            // Only the first entry starting with ".aspx," counts, matched case-insensitively.
            string map = Array.Find(scriptMaps, item => item.StartsWith(".aspx,", StringComparison.OrdinalIgnoreCase));
            if (map == null)
            {
                return null;
            }
            // 如 C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\aspnet_isapi.dll
            string dir = map.Split(',')[1];
            // Drops the file name, so with the path above dir becomes
            // C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727.
            dir = dir.Substring(0, dir.LastIndexOf('\\'));
            // Keeps the last folder name without its 'v', giving "2.0.50727".
            return dir.Substring(dir.LastIndexOf('\\') + 1).TrimStart('v');
        }
    }
}
