/*
 * Gathers basic host facts from Environment and VisualBasic's ComputerInfo, and restarts the
 * machine by running shutdown through Command.RunCommand.
 */
using System;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 服务器系统管理
    /// </summary>
    public class SystemManager
    {
        /// <summary>
        /// 服务器基本信息：系统版本、计算机名、处理器个数、物理内存
        /// </summary>
        public static SystemInformation GetSystemInformation()
        {
            SystemInformation info = new SystemInformation();
            info.OSVersion = Environment.OSVersion.VersionString;
            info.MachineName = Environment.MachineName;
            info.ProcessorCount = Environment.ProcessorCount;
            // TotalPhysicalMemory is in bytes; dividing by 1024*1024 gives whole megabytes, e.g.
            // 8589934592 bytes becomes 8192.
            info.PhysicalMemory = (long)(new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / (1024 * 1024));
            return info;
        }

        /// <summary>
        /// 立即重启系统，返回命令的输出
        /// </summary>
        public static string Restart()
        {
            // -r restarts and -t 0 removes the delay, so the returned output may be all the caller
            // receives before the machine goes down.
            return Command.RunCommand("shutdown -r -t 0");
        }
    }
}
