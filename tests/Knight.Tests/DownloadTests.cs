/*
 * Drives ResourcesCenter's download methods against a local HttpListener on a free loopback port.
 * Its address is written into KnightConfig.xml as the resource center URL. Serve answers every
 * request on a pool thread with a 65536-byte body sent in two halves. For every id except 1 it
 * waits after the first half until _release is set, so a test can pause or stop a download at
 * exactly 50%. Dispose stops the downloads, releases and closes the listener, clears the cached
 * settings document and restores the config files.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cysafen.Knight.Core.Common;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 资源中心的软件下载（ResourcesCenter 的 Web 方法），资源中心为 127.0.0.1 上的 HttpListener：
    /// 软件 1 一次发完，其它软件先发一半、等测试放行再发另一半，软件 9 不存在（404）。
    /// </summary>
    public class DownloadTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ManualResetEvent _release = new ManualResetEvent(false);
        private readonly string _dir = TestEnv.TempDir();
        private readonly string _config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
        private readonly string _savedConfig;
        private readonly ResourcesCenter _service = new ResourcesCenter();

        public DownloadTests()
        {
            string knightConfig = Path.Combine(_config, "KnightConfig.xml");
            _savedConfig = File.Exists(knightConfig) ? File.ReadAllText(knightConfig) : null;
            // Binding to port 0 makes the OS choose a free port, which is released again so
            // HttpListener can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            // A background thread, so a blocked GetContext never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("ResourcesCenter", "Url", "http://127.0.0.1:" + port + "/SoftList.aspx");
            // Downloads go to the temp folder, so the tests can inspect the files there and
            // Dispose can remove them.
            _service.SetDownloadSettings(_dir, "false", "false");
        }

        public void Dispose()
        {
            // Setting _release frees any handler still waiting to send its second half, so its
            // pool thread ends. Closing the listener then makes GetContext throw, which ends
            // Serve.
            _service.StopSoftDownloads();
            _release.Set();
            _listener.Close();
            // Clears the cached settings document so the next test reads DownloadSettings.xml
            // again.
            HashCache.Add("xmlDoc", null);
            File.Delete(Path.Combine(_config, "DownloadSettings.xml"));
            if (_savedConfig == null) File.Delete(Path.Combine(_config, "KnightConfig.xml")); else File.WriteAllText(Path.Combine(_config, "KnightConfig.xml"), _savedConfig);
            Directory.Delete(_dir, true);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = _listener.GetContext();
                    // Each request runs on the pool, so a handler blocked on _release does not
                    // stop the loop from accepting the next download.
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        string id = ctx.Request.QueryString["id"];
                        if (id == "9")
                        {
                            ctx.Response.StatusCode = 404;
                            ctx.Response.Close();
                            return;
                        }
                        byte[] half = new byte[32768];
                        // The full 65536 bytes are declared up front, so after the first 32768
                        // arrive the client can report 50%.
                        ctx.Response.ContentLength64 = 2 * half.Length;
                        ctx.Response.AddHeader("Content-Disposition", "attachment; filename=soft" + id + ".exe");
                        // Write errors, for example when the client drops a stopped download, are
                        // swallowed so the pool thread ends quietly.
                        try
                        {
                            ctx.Response.OutputStream.Write(half, 0, half.Length);
                            ctx.Response.OutputStream.Flush();
                            if (id != "1")
                                _release.WaitOne();
                            ctx.Response.OutputStream.Write(half, 0, half.Length);
                            ctx.Response.Close();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 等待线程的消息以 start 开头（最多 10 秒），返回最后的消息
        /// </summary>
        private string Wait(string thName, string start)
        {
            // 200 tries of 50 ms give the 10-second limit. The last message is returned even on
            // timeout, so the assertion shows which state was reached.
            for (int i = 0; i < 200 && !_service.GetMsg(thName).StartsWith(start); i++)
                Thread.Sleep(50);
            return _service.GetMsg(thName);
        }

        [Fact]
        public void DownloadsPauseResumeAndStop()
        {
            Assert.Equal("1", _service.StartDownloadSoft("1"));
            Assert.StartsWith("下载完成", Wait("1", "下载完成"));
            // The saved file is named by id with .exe in the configured folder, not by the
            // soft1.exe name the server sends.
            Assert.Equal(Path.Combine(_dir, "1.exe"), _service.GetPathById("1"));
            Assert.Equal(65536, new FileInfo(_service.GetPathById("1")).Length);

            _service.StartDownloadSoft("2");
            _service.StartDownloadSoft("3");
            Assert.StartsWith("正在下载：50%", Wait("2", "正在下载：50%"));
            Assert.StartsWith("正在下载：50%", Wait("3", "正在下载：50%"));
            // Pause and stop are issued while both handlers wait at 50%. Releasing afterwards lets
            // the server finish, so each client reaches its paused or stopped state.
            Assert.True(_service.PauseSoftDownload("2"));
            Assert.True(_service.StopSoftDownload("3"));
            _release.Set();
            Assert.Equal("暂停下载", Wait("2", "暂停下载"));
            Assert.Equal("停止下载", Wait("3", "停止下载"));
            Assert.True(_service.ResumeSoftDownload("2"));
            Assert.StartsWith("下载完成", Wait("2", "下载完成"));
            // A stopped download leaves no file and no recorded path. The paused and then resumed
            // download keeps 2.exe, which SaveXml writes as a File element.
            Assert.Empty(Directory.GetFiles(_dir, "3*"));
            Assert.Equal(string.Empty, _service.GetPathById("3"));

            _service.SaveXml();
            string xml = File.ReadAllText(Path.Combine(_config, "DownloadSettings.xml"));
            Assert.Contains("<File id=\"2\" path=\"" + Path.Combine(_dir, "2.exe") + "\" />", xml);
        }

        [Fact]
        public void SettingsSavedAndUnknownSoftIsAHarmlessFailure()
        {
            _service.SetDownloadSettings(_dir, "true", "false");
            string set = "<set savepath=\"" + _dir + "\" installmode=\"true\" delsoftwaremode=\"false\" />";
            Assert.Equal(set, _service.GetDownloadSettings());
            Assert.Contains(set, File.ReadAllText(Path.Combine(_config, "DownloadSettings.xml")));

            // The server answers id 9 with 404, so the download fails, pausing it returns false
            // and installing reports that the file is missing.
            _service.StartDownloadSoft("9");
            Assert.StartsWith("下载失败", Wait("9", "下载失败"));
            Assert.False(_service.PauseSoftDownload("9"));
            Assert.Equal("安装文件不存在", _service.SoftInstallStart("9"));
        }

        [Fact]
        public void FirstStartLoadsTheSettingsAndSetsTheDefaultFolder()
        {
            // Settings with empty attributes. Start2 is expected to load them into the xmlDoc
            // cache entry, and the default save folder is SoftDownloads under the base directory.
            File.WriteAllText(Path.Combine(_config, "DownloadSettings.xml"), "<Setting><set savepath=\"\" installmode=\"\" delsoftwaremode=\"\"/></Setting>");
            HashCache.Add("xmlDoc", null);
            new InService().Start2();
            Assert.IsType<System.Xml.XmlDocument>(HashCache.Get("xmlDoc"));
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "SoftDownloads", Cysafen.Knight.Core.ResourcesCenter.ExtendMethod.DownloadConfigSet.GetDefaultPath());
        }
    }
}
