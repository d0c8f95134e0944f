using System;
using System.Data;
using System.IO;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// Apache 与 Nginx：服务器、站点（httpd.conf / nginx.conf），站点信息备份，新建网站列表。
    /// </summary>
    public class ApacheNginxTests : IDisposable
    {
        private readonly string _cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "KnightConfig.xml");
        private readonly string _saved;
        private readonly string _dir = TestEnv.TempDir();

        public ApacheNginxTests()
        {
            _saved = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            Directory.CreateDirectory(Path.Combine(_dir, "conf"));
            Directory.CreateDirectory(Path.Combine(_dir, "bin"));
            File.WriteAllText(Path.Combine(_dir, "bin", "httpd.exe"), "");
            File.WriteAllText(Path.Combine(_dir, "conf", "httpd.conf"), "ServerRoot \"C:/Apache\"\n#LoadModule rewrite_module modules/mod_rewrite.so\nListen 80\nDirectoryIndex index.html\n");
            File.WriteAllText(Path.Combine(_dir, "conf", "nginx.conf"), "events {\n}\nhttp {\n    #gzip  on;\n    server {\n        listen 80;\n        index index.html;\n    }\n}\n");
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("Apache", "path", _dir);
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("Nginx", "path", _dir);
        }

        public void Dispose()
        {
            if (_saved == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _saved);
            Directory.Delete(_dir, true);
        }

        private string Conf(string name)
        {
            return File.ReadAllText(Path.Combine(_dir, "conf", name));
        }

        private WebSiteInfo Site(string name, int port, string domain)
        {
            return new WebSiteInfo { Name = name, SiteDir = Path.Combine(_dir, name), SiteLogDir = Path.Combine(_dir, "log", name), Domain = domain, DefDoc = "index.php", Port = port };
        }

        /// <summary>站点的整个过程：建、改端口和域名、停止（留在文件中、注释掉）、列出、删除</summary>
        private void SiteLife(WebSvrSites sites, string conf)
        {
            Assert.True(sites.WebSiteCrt(Site("one", 80, "a.test")));
            Assert.True(sites.WebSiteCrt(Site("two", 80, "b.test")));
            Assert.False(sites.WebSiteCrt(Site("two", 80, "b.test")));
            Assert.True(sites.WebSiteEdt(Site("two", 8081, "c.test www.c.test"), "two"));
            Assert.False(sites.WebSiteEdt(Site("x", 80, ""), "nosuch"));
            Assert.True(sites.WebSiteStatus("one", false));
            Assert.Equal(new object[] { "one", "two" }, sites.Sites().ToArray());

            WebSiteInfo two = sites.SiteInfo("two");
            Assert.Equal(8081, two.Port);
            Assert.Equal("c.test www.c.test", two.Domain);
            Assert.Equal(Path.Combine(_dir, "log", "two"), sites.GetLogPath("two"));
            Assert.True(two.SiteStatus);
            Assert.False(sites.SiteInfo("one").SiteStatus);
            Assert.Contains("a.test", Conf(conf));
            Assert.DoesNotMatch(@"(?m)^\s*[^#\s].*a\.test", Conf(conf));

            Assert.True(sites.WebSiteStatus("one", true));
            Assert.True(sites.WebSiteDel("two"));
            Assert.False(sites.SiteExist("two"));
            Assert.False(sites.SitePause("one"));
        }

        [Fact]
        public void ApacheSitesAreVirtualHosts()
        {
            SiteLife(new ApacheManager(), "httpd.conf");
            Assert.Contains("Listen 8081", Conf("httpd.conf"));
            Assert.Contains("<VirtualHost *:80>", Conf("httpd.conf"));
        }

        [Fact]
        public void NginxSitesAreServerBlocks()
        {
            SiteLife(new NginxManager(), "nginx.conf");
            Assert.Contains("server_name a.test;", Conf("nginx.conf"));
            Assert.True(File.Exists(Path.Combine(_dir, "conf", "php.conf")));
        }

        [Fact]
        public void ServerPortAndDefaultDocument()
        {
            foreach (WebSvrSites sites in new WebSvrSites[] { new ApacheManager(), new NginxManager() })
            {
                Assert.True(sites.WebSiteCrt(Site("one", 80, "a.test")));
                Assert.Equal(80, sites.SvrPort());
                Assert.True(sites.SvrPortEdt(8080));
                Assert.Equal(8080, sites.SvrPort());
                Assert.Equal(8080, sites.SiteInfo("one").Port);
                Assert.Equal("index.html", sites.GetDefDoc());
                Assert.True(sites.SvrDefDocEdt("default.htm index.htm"));
                Assert.Equal("default.htm index.htm", sites.GetDefDoc());
                Assert.Equal("index.php", sites.SiteInfo("one").DefDoc);
            }
        }

        [Fact]
        public void ApacheGzipAndRewrite()
        {
            Assert.True(new ApacheManager().WebSiteCrt(Site("one", 80, "a.test")));
            Assert.True(ApacheController.ApacheGzip());
            Assert.True(ApacheController.ApacheUrlRewrit(true, Path.Combine(_dir, "one")));
            Assert.False(ApacheController.ApacheUrlRewrit(true, Path.Combine(_dir, "nosuch")));
            string conf = Conf("httpd.conf");
            Assert.Contains("\nLoadModule deflate_module modules/mod_deflate.so", conf);
            Assert.Contains("AddOutputFilterByType DEFLATE text/html", conf);
            Assert.Contains("AllowOverride All", conf);
            ApacheController apache = new ApacheController();
            Assert.True(apache.RewriteExist());
            Assert.True(apache.DisabledRewrite());
            Assert.False(apache.RewriteExist());
            Assert.True(apache.PhpSupport(@"C:\php"));
            Assert.Equal("C:/php", apache.PhpRootPath().Replace('\\', '/'));
        }

        [Fact]
        public void NginxGzipAndRewrite()
        {
            Assert.True(new NginxManager().WebSiteCrt(Site("one", 80, "a.test")));
            Assert.True(NginxController.NginxGzip());
            Assert.True(NginxController.NginxUrlRewrite("one", Path.Combine(_dir, "one")));
            Assert.False(NginxController.NginxUrlRewrite("nosuch", _dir));
            string conf = Conf("nginx.conf");
            Assert.Contains("    gzip on;", conf);
            Assert.Contains("include \"" + Path.Combine(_dir, "one", "rewrite.conf") + "\";", conf);
            Assert.True(File.Exists(Path.Combine(_dir, "one", "rewrite.conf")));
        }

        [Fact]
        public void ApacheInstallsAsService()
        {
            string state = TestEnv.UseWindowsCommands();
            ApacheController apache = new ApacheController();
            Assert.True(apache.Exist());
            // 注册服务之后的启动用 ServiceController，只在 Windows 上可行
            Record.Exception(() => apache.InstallServer(_dir, 8080));
            Assert.Contains("ServerRoot \"" + _dir + "\"", Conf("httpd.conf"));
            Assert.Contains("Listen 8080", Conf("httpd.conf"));
            Assert.Contains("Apache2.2\t" + Path.Combine(_dir, "bin", "httpd.exe") + " -k runservice", File.ReadAllText(Path.Combine(state, "services.txt")));
        }

        [Fact]
        public void SiteInfoBackupAndRestore()
        {
            string file = Path.Combine(_dir, "back", "sites.xml");
            Assert.True(BackSiteInfo.InitApacheBack(file));
            Assert.True(BackSiteInfo.backApacheSiteInfo(file, "one", "D:\\www", "", "a.test", "80", "True", "index.php"));
            Assert.True(BackSiteInfo.backApacheSiteInfo(file, "one", "D:\\www", "", "b.test", "81", "True", "index.php"));
            Assert.True(BackSiteInfo.backSiteInfo(file, "two", "D:\\two", "", "c.test", "80", "False", "", "0", "0", "True", "v4.0"));
            DataTable table = BackSiteInfo.RestoreSiteInfo(file);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("b.test", table.Rows[0]["Domain"]);
            Assert.Equal("v4.0", table.Rows[1]["NetVer"]);
            Assert.True(BackSiteInfo.InitWebSiteBack(file));
            Assert.Equal(0, BackSiteInfo.RestoreSiteInfo(file).Rows.Count);
        }

        [Fact]
        public void SiteListFile()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiteManager.xml");
            File.Delete(file);
            try
            {
                XMlManager.AddSiteManger("2026-01-01", "one", "http://a.test");
                XMlManager.AddSiteManger("2026-01-02", "two", "http://b.test");
                XMlManager.ReadSiteManger("2026-02-01", "uno", "http://u.test", "one");
                string list = XMlManager.ReadSiteManager();
                Assert.Contains("<Site Time=\"2026-02-01\" SiteName=\"uno\" SiteUrl=\"http://u.test\" />", list);
                Assert.Contains("SiteName=\"two\"", list);
                Assert.DoesNotContain("\"one\"", list);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
