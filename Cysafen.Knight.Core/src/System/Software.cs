/*
 * Lists installed programs by walking the subkeys of the machine-wide Uninstall registry key. Each
 * subkey with a non-empty DisplayName becomes a SoftwareInfo. Any error, such as an unreadable
 * key, is logged and ends the walk, returning the entries collected so far.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.System
{
    /// <summary>
    /// 已安装的软件
    /// </summary>
    public class Software
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// 软件列表（SoftwareInfo）：注册表卸载项中有显示名称的那些
        /// </summary>
        public static ArrayList GetSoftwareList()
        {
            ArrayList result = new ArrayList();
            try
            {
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(UninstallKey))
                {
                    foreach (string name in root.GetSubKeyNames())
                    {
                        using (RegistryKey item = root.OpenSubKey(name))
                        {
                            // The as-cast makes a non-string DisplayName count as missing, so such
                            // entries are skipped.
                            string displayName = item.GetValue("DisplayName") as string;
                            if (string.IsNullOrEmpty(displayName))
                            {
                                continue;
                            }
                            SoftwareInfo info = new SoftwareInfo();
                            info.Name = displayName;
                            // Missing values default to an empty string. ToString also renders a
                            // DWORD version or InstallDate as its number.
                            info.Version = item.GetValue("DisplayVersion", string.Empty).ToString();
                            info.Publisher = item.GetValue("Publisher", string.Empty).ToString();
                            info.InstallDate = item.GetValue("InstallDate", string.Empty).ToString();
                            result.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return result;
        }
    }
}
