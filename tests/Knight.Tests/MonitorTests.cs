/*
 * Checks InService's performance records and worker-process CPU figures, and the Common jobs that
 * sample and send them. The record methods return arrays of {'Time':'hh:mm:ss','Value':n.nn}
 * samples once samples exist, or an error text, also written to Error.log, when a counter category
 * is missing. Common.ThreadTimer takes a snapshot of processes named w3wp that CPUUsage then
 * reads, so the test runs it both before and after killing a busy process. SendLog posts
 * log-file.txt as form data and empties it only on success; the last test routes that post through
 * a local HttpListener set as the proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>InService 的监视记录和应用程序池 CPU 使用率，Common 的 ThreadTimer、SendLog、Report。</summary>
    public class MonitorTests
    {
        private readonly InService _svc = new InService();
        /// <summary>
        /// Matches one sample: two-digit time fields and a value with exactly two decimals.
        /// </summary>
        private const string Sample = @"\{'Time':'\d\d:\d\d:\d\d','Value':\d+\.\d\d\}";

        /// <summary>Processor 与 Network Interface 计数器 Mono 可读：两次采样后是图表格式的样本列表。</summary>
        [Fact]
        public void CpuAndNetworkRecordsHoldSamples()
        {
            Func<string>[] records = { _svc.CpuUsage, _svc.NetSentRecord, _svc.NetRecvRecord };
            // Polls up to 100 times at 100 ms, about ten seconds, until every record holds at
            // least two samples, which shows as '},{'.
            for (int i = 0; i < 100 && !records.All(r => r().Contains("},{")); i++) Thread.Sleep(100);
            foreach (Func<string> record in records)
            {
                // Requires at least two samples and nothing outside the brackets.
                Assert.Matches("^\\[" + Sample + "(," + Sample + ")+\\]$", record());
            }
        }

        /// <summary>Memory 与 PhysicalDisk 类别 Mono 没有：返回错误信息并记入错误日志。</summary>
        [Fact]
        public void UnreadableCountersGiveTheMessage()
        {
            string[] results = { _svc.PhyMemoryRecord(), _svc.VirtualMemoryRecord(), _svc.DiskReadRecord(), _svc.DiskWriteRecord() };
            // Each returned message must appear verbatim in Error.log.
            string errors = File.ReadAllText(Path.Combine(Logs.LogPath, "Error.log"));
            foreach (string result in results)
            {
                Assert.Contains("不存在", result);
                Assert.Contains(result, errors);
            }
        }

        /// <summary>
        /// ThreadTimer 缓存 w3wp 进程（这里是忙循环）的 CPU 使用率，CPUUsage 读出（池名来自 WMI、使用率要 Windows 的
        /// 处理器时间：这里只看进程）。厂商地址这里解析不了：SendLog/Report 返回 false。
        /// </summary>
        [Fact]
        public void ThreadTimerMeasuresWorkerProcesses()
        {
            string dir = TestEnv.TempDir();
            string exe = Path.Combine(dir, "w3wp");
            // A copy of /bin/sh named w3wp makes the busy loop run under that process name; chmod
            // makes the copy executable.
            File.Copy("/bin/sh", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (Process busy = Process.Start(exe, "-c \"while :; do :; done\""))
            {
                try
                {
                    // Gives the loop time to use CPU before ThreadTimer samples it.
                    Thread.Sleep(300);
                    new Common().ThreadTimer();
                    // Exactly one entry must carry the busy process's PID.
                    Assert.Single(_svc.CPUUsage(), a => a.PID == busy.Id);
                }
                finally
                {
                    busy.Kill();
                    Directory.Delete(dir, true);
                }
            }
            // After the kill, a fresh ThreadTimer leaves nothing, so CPUUsage reflects only the
            // latest snapshot.
            new Common().ThreadTimer();
            Assert.Empty(_svc.CPUUsage());
            Assert.False(new Common().SendLog());
            Assert.False(new Common().Report());
        }

        /// <summary>
        /// SendLog 发不出去时日志保留；经代理（127.0.0.1 上的 HttpListener）发出时日志按表单编码，发出后才清空。
        /// </summary>
        [Fact]
        public void SendLogPostsTheEncodedLogAndEmptiesItOnlyAfterward()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log-file.txt");
            // The text holds &, =, + and %, each of which the form decoding below would alter
            // unless SendLog encodes it. Encoding.Default matches the way the file is read back.
            File.AppendAllText(log, "a&b=c+d%\r\n", Encoding.Default);
            Common common = new Common();
            common.Init();
            // Without the proxy the post fails, and the log keeps its text.
            Assert.False(common.SendLog());
            Assert.Contains("a&b=c+d%", File.ReadAllText(log, Encoding.Default));

            // Binding to port 0 makes the OS pick a free port, which is released right away for
            // HttpListener to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://*:" + port + "/");
                listener.Start();
                // Answers one request and returns its body; disposing the response closes it so
                // SendLog gets a reply.
                Task<string> vendor = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                    using (ctx.Response)
                        return reader.ReadToEnd();
                });
                // DefaultWebProxy is process-wide, so the finally block restores the old value
                // even if SendLog throws.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
                try
                {
                    Assert.True(common.SendLog());
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
                // Decoding the text field gives the original line back, with its line break turned
                // into <br />.
                Assert.Contains("a&b=c+d%<br />", HttpUtility.ParseQueryString(vendor.Result)["text"]);
                // The log is empty only after the successful post.
                Assert.Equal("", File.ReadAllText(log));
            }
        }
    }
}
