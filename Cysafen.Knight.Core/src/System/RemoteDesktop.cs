/*
 * Reads and writes the Remote Desktop port and on/off switch as DWORD values under
 * HKEY_LOCAL_MACHINE. Reads log any error and return a fallback value. Writes let their exceptions
 * reach the caller.
 */
using System;
using Microsoft.Win32;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.System
{
    /// <summary>
    /// 远程桌面：端口（RDP-Tcp 的 PortNumber）和开关（fDenyTSConnections，0 为允许连接）
    /// </summary>
    public class RemoteDesktop
    {
        private const string TerminalServer = @"SYSTEM\CurrentControlSet\Control\Terminal Server";
        private const string RdpTcp = TerminalServer + @"\WinStations\RDP-Tcp";

        /// <summary>
        /// 远程桌面端口；读不到时为 0，设置失败时抛出异常
        /// </summary>
        public static int Port
        {
            get { return Read(RdpTcp, "PortNumber", 0); }
            set { Write(RdpTcp, "PortNumber", value); }
        }

        /// <summary>
        /// 远程桌面是否开启；读不到时为 false，设置失败时抛出异常
        /// </summary>
        public static bool Enabled
        {
            // The fallback 1 means deny, so an unreadable value reports Remote Desktop as
            // disabled.
            get { return Read(TerminalServer, "fDenyTSConnections", 1) == 0; }
            set { Write(TerminalServer, "fDenyTSConnections", value ? 0 : 1); }
        }

        private static int Read(string path, string name, int error)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    // A missing key makes OpenSubKey return null and this line throw; a missing
                    // value returns the fallback. Either way the caller gets the fallback. The
                    // cast needs a DWORD value; any other type throws and is handled as an error
                    // too.
                    return (int)key.GetValue(name, error);
                }
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return error;
            }
        }

        private static void Write(string path, string name, int value)
        {
            // Opening with write access needs rights to HKEY_LOCAL_MACHINE. A missing key makes
            // key null, and the exception goes to the caller.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
