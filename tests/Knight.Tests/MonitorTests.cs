using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService.CommonMonitor;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 监视记录（InService.CpuUsage、DiskReadRecord ... NetRecvRecord 调用的监视器）和应用程序池 CPU 使用率。
    /// </summary>
    public class MonitorTests
    {
        private const string Sample = @"\{'Time':'\d\d:\d\d:\d\d','Value':\d+\.\d\d\}";

        /// <summary>Processor 与 Network Interface 计数器 Mono 可读：两次采样后是图表格式的样本列表。</summary>
        [Fact]
        public void CpuAndNetworkRecordsHoldSamples()
        {
            Func<string>[] records = { CpuMonitor.Instance.DiskData, NetworkMonitor.Instance.NetSentData, NetworkMonitor.Instance.NetRecvData };
            for (int i = 0; i < 100 && !records.All(r => r().Contains("},{")); i++) Thread.Sleep(100);
            foreach (Func<string> record in records)
            {
                Assert.Matches("^\\[" + Sample + "(," + Sample + ")+\\]$", record());
            }
        }

        /// <summary>Memory 与 PhysicalDisk 类别 Mono 没有：返回错误信息并记入错误日志。</summary>
        [Fact]
        public void UnreadableCountersGiveTheMessage()
        {
            string[] results = { MemoryMonitor.Instance.GetPhysicMemoryData(), MemoryMonitor.Instance.GetVirtualMemoryData(),
                DiskMonitor.Instance.GetDiskReadData(), DiskMonitor.Instance.GetDiskWriteData() };
            string errors = File.ReadAllText(Path.Combine(Logs.LogPath, "Error.log"));
            foreach (string result in results)
            {
                Assert.Contains("不存在", result);
                Assert.Contains(result, errors);
            }
        }

        /// <summary>
        /// w3wp 工作进程（这里是名为 w3wp 的忙循环进程）逐个列出；池名来自 WMI、Mono 下为空，
        /// Mono 读别的进程的处理器时间为 0，所以只查范围。
        /// </summary>
        [Fact]
        public void RefreshApppoolMeasuresWorkerProcesses()
        {
            string dir = TestEnv.TempDir();
            string exe = Path.Combine(dir, "w3wp");
            File.Copy("/bin/sh", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (Process busy = Process.Start(exe, "-c \"while :; do :; done\""))
            {
                try
                {
                    Thread.Sleep(300);
                    AppPoolInfo info = Cysafen.Knight.Core.System.CPUUsage.RefreshApppool().Single(a => a.PID == busy.Id);
                    Assert.InRange(info.CpuUsage, 0, 100.0);
                    Assert.Equal(string.Empty, info.Name);
                }
                finally
                {
                    busy.Kill();
                    Directory.Delete(dir, true);
                }
            }
            Assert.Empty(Cysafen.Knight.Core.System.CPUUsage.RefreshApppool());
        }
    }
}
