/*
 * Wraps netsh firewall commands for the operating mode, TCP port openings and allowed programs.
 * Every call runs a command through Command.RunCommand and judges success from the text it
 * returns, matching English or Chinese wording.
 */
using System.Text.RegularExpressions;

namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// Windows 防火墙，通过 netsh firewall 命令
    /// </summary>
    public class Firewall
    {
        /// <summary>
        /// 防火墙是否开启（当前配置文件的操作模式）
        /// </summary>
        public static bool Enabled
        {
            get
            {
                string output = Command.RunCommand("netsh firewall show opmode");
                // 有多个配置文件时，只看标有 (current)/(当前) 的那个
                Match current = Regex.Match(output, @"\((current|当前)\)");
                if (current.Success)
                {
                    // Example: if the domain profile shows Disable and a later "Standard profile
                    // configuration (current):" shows Enable, cutting here makes the next match
                    // Enable.
                    output = output.Substring(current.Index);
                }
                Match mode = Regex.Match(output, @"(Operational mode|操作模式)\s*=\s*(\S+)");
                // The mode word is compared case-sensitively, so only Enable or 启用 count as on.
                return mode.Success && (mode.Groups[2].Value == "Enable" || mode.Groups[2].Value == "启用");
            }
            set
            {
                // The setter ignores netsh's output, so a failed change is not reported.
                Command.RunCommand("netsh firewall set opmode mode=" + (value ? "ENABLE" : "DISABLE"));
            }
        }

        /// <summary>
        /// 开放 TCP 端口
        /// </summary>
        public static bool AddPort(string name, int port)
        {
            // Only TCP is opened here; the name is quoted so it may contain spaces.
            return Run(string.Format("netsh firewall add portopening protocol=TCP port={0} name=\"{1}\"", port, name));
        }

        /// <summary>
        /// 删除开放的 TCP 端口
        /// </summary>
        public static bool RemovePort(int port)
        {
            return Run(string.Format("netsh firewall delete portopening protocol=TCP port={0}", port));
        }

        /// <summary>
        /// 允许程序通过防火墙
        /// </summary>
        public static bool AddApplication(string name, string path)
        {
            return Run(string.Format("netsh firewall add allowedprogram program=\"{0}\" name=\"{1}\" mode=ENABLE", path, name));
        }

        /// <summary>
        /// 删除允许的程序
        /// </summary>
        public static bool RemoveApplication(string path)
        {
            return Run(string.Format("netsh firewall delete allowedprogram program=\"{0}\"", path));
        }

        /// <summary>
        /// netsh 成功时输出 "Ok."（中文系统为“确定。”）
        /// </summary>
        private static bool Run(string cmd)
        {
            string output = Command.RunCommand(cmd);
            // Anything else in the output, including a message in another language, counts as
            // failure.
            return output.Contains("Ok.") || output.Contains("确定。");
        }
    }
}
