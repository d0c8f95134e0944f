/*
 * Hardens a Windows server through netsh, regsvr32, direct registry writes under
 * HKEY_LOCAL_MACHINE, an IIS script map edit and cacls. Every public method returns a message for
 * the client, either a success text or the failure text. Registry and component errors are logged,
 * and their exception message is returned rather than thrown. Several registry changes take effect
 * only after a restart, as their messages say.
 */
using System;
using System.IO;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Microsoft.Win32;

namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 服务器安全加固：防火墙端口、危险组件、445/139 端口、Access 数据库下载、DCOM、磁盘权限、默认共享。
    /// 每个方法返回给客户端显示的信息。
    /// </summary>
    public class SafeSecurity
    {
        /// <summary>
        /// Created once and shared by every caller through Instance.
        /// </summary>
        private static readonly SafeSecurity instance = new SafeSecurity();

        public static SafeSecurity Instance
        {
            get { return instance; }
        }

        #region 防火墙端口
        /// <summary>
        /// 向防火墙中添加端口
        /// </summary>
        /// <param name="protocol">TCP 或 UDP</param>
        public string NetFwAddPorts(string name, int port, string protocol)
        {
            // protocol goes into the command as given, TCP or UDP; for example, ("Web", 80, "TCP")
            // reports 已向防火墙添加端口80(TCP) when netsh replies Ok.
            return RunNetsh(string.Format("netsh firewall add portopening protocol={0} port={1} name=\"{2}\"", protocol, port, name),
                string.Format("已向防火墙添加端口{0}({1})", port, protocol), "添加端口失败：");
        }

        /// <summary>
        /// 从防火墙中删除端口
        /// </summary>
        public string NetFwDelPorts(int port, string protocol)
        {
            return RunNetsh(string.Format("netsh firewall delete portopening protocol={0} port={1}", protocol, port),
                string.Format("已从防火墙删除端口{0}({1})", port, protocol), "删除端口失败：");
        }

        /// <summary>
        /// netsh 成功时输出 "Ok."（中文系统为“确定。”），否则返回失败信息和 netsh 的输出
        /// </summary>
        private static string RunNetsh(string cmd, string okMsg, string failMsg)
        {
            string output = Command.RunCommand(cmd);
            // On failure, netsh's trimmed output is appended to failMsg so the client sees why.
            return output.Contains("Ok.") || output.Contains("确定。") ? okMsg : failMsg + output.Trim();
        }
        #endregion

        #region 删除组件
        /// <summary>
        /// 删除组件 WScript.Shell（注销 wshom.ocx，删除它的 ProgID）
        /// </summary>
        public string DelWscript()
        {
            return DelComponent("wshom.ocx", "WScript.Shell");
        }

        /// <summary>
        /// 删除组件 Shell.Application（注销 shell32.dll，删除它的 ProgID）
        /// </summary>
        public string DelShell()
        {
            return DelComponent("shell32.dll", "Shell.Application");
        }

        private static string DelComponent(string file, string progId)
        {
            try
            {
                // regsvr32 runs silently and its result is not checked; the ProgID keys are
                // removed either way.
                Command.RunCommand("regsvr32 /u /s " + file);
                // The false argument makes a missing key a no-op; the versioned ProgID ending in
                // .1 is removed as well.
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId + ".1", false);
                return "已删除组件" + progId;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return ex.Message;
            }
        }
        #endregion

        #region 注册表设置
        /// <summary>
        /// 关闭 445 端口（NetBT 的 SMBDeviceEnabled = 0）
        /// </summary>
        public string Close445()
        {
            // SetValue returns the success text given here, or the exception message.
            return SetValue(@"SYSTEM\CurrentControlSet\Services\NetBT\Parameters", "SMBDeviceEnabled", 0, RegistryValueKind.DWord,
                "已关闭445端口，重启后生效");
        }

        /// <summary>
        /// 关闭 139 端口（每个网络接口禁用 TCP/IP 上的 NetBIOS：NetbiosOptions = 2）
        /// </summary>
        public string Close139()
        {
            string path = @"SYSTEM\CurrentControlSet\Services\NetBT\Parameters\Interfaces";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        // With a null success text, SetValue returns null on success, so any
                        // non-null result is an error; the loop then stops at that interface and
                        // leaves the remaining ones unchanged.
                        string msg = SetValue(path + "\\" + name, "NetbiosOptions", 2, RegistryValueKind.DWord, null);
                        if (msg != null)
                        {
                            return msg;
                        }
                    }
                }
                return "已关闭139端口";
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// 防止 Access 数据库被下载：IIS 把 .mdb 交给 asp.dll 处理，不再作为文件发送（元数据库 W3SVC 的脚本映射）
        /// </summary>
        public string AccessDown()
        {
            // ExpandEnvironmentVariables turns %SystemRoot% into the Windows folder; the message
            // reflects only the boolean EditScriptMap returns.
            return iis6Assist.EditScriptMap(true, Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\inetsrv\asp.dll"), ".mdb")
                ? "已防止Access数据库被下载" : "防止Access数据库被下载失败";
        }

        /// <summary>
        /// 禁用 DCOM（Ole 的 EnableDCOM = N）
        /// </summary>
        public string DisableDcom()
        {
            return SetValue(@"SOFTWARE\Microsoft\Ole", "EnableDCOM", "N", RegistryValueKind.String, "已禁用DCOM，重启后生效");
        }

        /// <summary>
        /// 禁用默认共享（lanmanserver 的 AutoShareServer、AutoShareWks = 0）
        /// </summary>
        public string ProShare()
        {
            string path = @"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters";
            // The first call returns null on success, so ?? moves on to the second; if the first
            // fails, its message is returned and AutoShareWks is not written.
            return SetValue(path, "AutoShareServer", 0, RegistryValueKind.DWord, null)
                ?? SetValue(path, "AutoShareWks", 0, RegistryValueKind.DWord, "已禁用默认共享，重启后生效");
        }

        /// <summary>
        /// 在 HKLM 下写一个值（键不存在时创建），成功返回 okMsg，失败返回异常信息
        /// </summary>
        private static string SetValue(string path, string name, object value, RegistryValueKind kind, string okMsg)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it, with any missing parents,
                // when needed; the using block closes it.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    key.SetValue(name, value, kind);
                }
                return okMsg;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return ex.Message;
            }
        }
        #endregion

        #region 磁盘权限
        /// <summary>
        /// 设置磁盘根目录上 Everyone 的权限
        /// </summary>
        /// <param name="disk">盘符，如 D 或 D:（也可以是根目录路径）</param>
        /// <param name="access">cacls 的权限：N 无、R 读取、W 写入、C 更改、F 完全控制</param>
        public string Diskaccess(string disk, string access)
        {
            // Example: "D" and "D:" both become D:\, while "D:\" or a longer path is used as is.
            string root = disk.Length <= 2 ? disk.TrimEnd(':') + ":\\" : disk;
            if (!Directory.Exists(root))
            {
                return "磁盘" + disk + "不存在";
            }
            // /E edits the existing access list instead of replacing it, and /P sets Everyone's
            // entry to the given right.
            string output = Command.RunCommand(string.Format("cacls {0} /E /P Everyone:{1}", root, access));
            // Success is read from the English or Chinese summary that cacls prints; anything else
            // returns the command's output.
            return output.Contains("processed") || output.Contains("处理的") ? "已设置磁盘" + disk + "的权限" : "设置磁盘权限失败：" + output.Trim();
        }
        #endregion
    }
}
