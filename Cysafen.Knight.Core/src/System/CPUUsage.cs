/*
 * Measures the CPU load of each IIS application-pool worker. It reads each w3wp process's total
 * processor time, sleeps for Interval, then reads it again. The difference is divided by the
 * measured wall time and the core count. Pool names come from a separate WMI query matched by
 * process id, so a worker whose name cannot be parsed still appears, with an empty name. Processes
 * that exit between the two readings are dropped silently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.System
{
    /// <summary>
    /// IIS 应用程序池工作进程（w3wp.exe）的 CPU 使用率
    /// </summary>
    public class CPUUsage
    {
        /// <summary>两次读取处理器时间之间的间隔（毫秒）</summary>
        private const int Interval = 500;

        /// <summary>
        /// 每个工作进程在 Interval 内的 CPU 使用率；池名取自进程命令行的 -ap "名称"
        /// </summary>
        public static List<AppPoolInfo> RefreshApppool()
        {
            List<AppPoolInfo> list = new List<AppPoolInfo>();
            // Keyed by process id; holds the first processor-time reading for each worker.
            Dictionary<int, TimeSpan> first = new Dictionary<int, TimeSpan>();
            foreach (Process p in Process.GetProcessesByName("w3wp"))
            {
                try
                {
                    first[p.Id] = p.TotalProcessorTime;
                }
                catch (Exception)
                {
                    // 进程已退出
                }
            }
            if (first.Count == 0)
            {
                // When no worker can be read, the method returns an empty list without sleeping.
                return list;
            }
            // Elapsed is read at the second sample, after the WMI query has run, so the divisor
            // covers the whole span between the two readings.
            Stopwatch watch = Stopwatch.StartNew();
            Thread.Sleep(Interval);
            Dictionary<int, string> names = PoolNames();
            foreach (KeyValuePair<int, TimeSpan> item in first)
            {
                try
                {
                    using (Process p = Process.GetProcessById(item.Key))
                    {
                        AppPoolInfo info = new AppPoolInfo();
                        info.PID = item.Key;
                        info.Name = names.ContainsKey(item.Key) ? names[item.Key] : string.Empty;
                        // Example: 200 ms of extra processor time over 500 ms elapsed on 4 cores
                        // gives 200*100/500/4 = 10.00 percent. Dividing by ProcessorCount
                        // expresses the load as a share of the whole machine.
                        info.CpuUsage = Math.Round((p.TotalProcessorTime - item.Value).TotalMilliseconds * 100
                            / watch.Elapsed.TotalMilliseconds / Environment.ProcessorCount, 2);
                        list.Add(info);
                    }
                }
                catch (Exception)
                {
                    // 进程已退出
                }
            }
            return list;
        }

        /// <summary>
        /// 由 WMI 读取 w3wp.exe 的命令行，得到 进程号 → 应用程序池名
        /// </summary>
        private static Dictionary<int, string> PoolNames()
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name = 'w3wp.exe'"))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // Convert.ToString turns a null CommandLine into an empty string, so such
                        // processes simply fail to match. The pattern captures the quoted text
                        // after -ap.
                        Match m = Regex.Match(Convert.ToString(mo["CommandLine"]), "-ap\\s+\"([^\"]+)\"");
                        if (m.Success)
                        {
                            names[Convert.ToInt32(mo["ProcessId"])] = m.Groups[1].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A WMI failure is logged and leaves an empty or partial map. The affected names
                // are then blank, but the refresh itself does not fail.
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
            }
            return names;
        }
    }
}
