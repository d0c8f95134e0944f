/*
 * Exercises Apache and Nginx site and server management against a throwaway install under Dir. The
 * constructor fakes that install with an empty bin/httpd.exe and minimal httpd.conf and nginx.conf
 * files, then points both environment config paths at it. SiteLife runs one create, edit, stop,
 * list and delete cycle for either server type. Each Fact then checks the text the server-specific
 * config file ends up with. Further tests cover the server port and default document, gzip and URL
 * rewriting, Apache service registration through the command stubs, and the XML site backup and
 * site manager list.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using Cysafen.Knight.Entity;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// Apache 与 Nginx（InService）：服务器、站点（httpd.conf / nginx.conf），站点信息备份，新建网站列表。
    /// </summary>
    public class ApacheNginxTests : WebTests
    {
        private const WebSvrType Apache = WebSvrType.Apache, Nginx = WebSvrType.Nginx;

        public ApacheNginxTests()
        {
            // ApacheInstallsAsService calls this again to get the state folder, because it reads
            // services.txt from there.
            TestEnv.UseWindowsCommands();
            Directory.CreateDirectory(Path.Combine(Dir, "conf"));
            Directory.CreateDirectory(Path.Combine(Dir, "bin"));
            File.WriteAllText(Path.Combine(Dir, "bin", "httpd.exe"), "");
            // The seed gives the tests known starting values: Listen 80 and DirectoryIndex
            // index.html. The commented-out LoadModule line is the form enabled modules are
            // expected to move away from.
            File.WriteAllText(Path.Combine(Dir, "conf", "httpd.conf"), "ServerRoot \"C:/Apache\"\n#LoadModule rewrite_module modules/mod_rewrite.so\nListen 80\nDirectoryIndex index.html\n");
            // The commented gzip line is what NginxGzipSupport is expected to turn into "gzip
            // on;". The single server block with listen 80 and index index.html supplies the
            // starting port and default document.
            File.WriteAllText(Path.Combine(Dir, "conf", "nginx.conf"), "events {\n}\nhttp {\n    #gzip  on;\n    server {\n        listen 80;\n        index index.html;\n    }\n}\n");
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("Apache", "path", Dir);
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("Nginx", "path", Dir);
        }

        private WebSiteInfo Site(string name, int port, string domain)
        {
            // Every site gets DefDoc index.php, which differs from the server-wide index.html, so
            // a test can tell site and server default documents apart.
            return new WebSiteInfo { Name = name, SiteDir = Path.Combine(Dir, name), SiteLogDir = Path.Combine(Dir, "log", name), Domain = domain, DefDoc = "index.php", Port = port };
        }

        /// <summary>站点的整个过程：建（SiteCrt 在线程中，端口 0 即 80）、改端口和域名、停止（留在文件中、注释掉）、列出、删除</summary>
        private void SiteLife(WebSvrType type, string conf)
        {
            // SiteCrt2 returns its result directly while SiteCrt gives none, so site two is polled
            // for up to 30 seconds before its port is checked.
            Assert.True(Svc.SiteCrt2(type, Site("one", 80, "a.test")));
            Svc.SiteCrt(type, Site("two", 0, "b.test"));
            Assert.True(SpinWait.SpinUntil(() => Svc.SiteExist(type, "two"), 30000));
            Assert.Equal(80, Svc.SiteInfo(type, "two").Port);
            Assert.False(Svc.SiteCrt2(type, Site("two", 80, "b.test")));
            // Two domains separated by a space must round-trip as the same string, and editing a
            // missing site must fail.
            Assert.True(Svc.SiteEdt(type, "two", Site("two", 8081, "c.test www.c.test")));
            Assert.False(Svc.SiteEdt(type, "nosuch", Site("x", 80, "")));
            Assert.True(Svc.SiteStatus(type, "one", false));
            Assert.Equal(new object[] { "one", "two" }, Svc.Sites(type).ToArray());

            WebSiteInfo two = Svc.SiteInfo(type, "two");
            Assert.Equal(8081, two.Port);
            Assert.Equal("c.test www.c.test", two.Domain);
            Assert.Equal(string.Empty, two.NetVer);
            Assert.Equal(Path.Combine(Dir, "log", "two"), Svc.GetSiteLogPath("two", type));
            Assert.True(two.SiteStatus);
            Assert.False(Svc.SiteInfo(type, "one").SiteStatus);
            Assert.Contains("a.test", Read("conf", conf));
            // The pattern fails on any line whose first non-space character is not # and that
            // still contains a.test. The stopped site's block may stay in the file only as
            // commented lines.
            Assert.DoesNotMatch(@"(?m)^\s*[^#\s].*a\.test", Read("conf", conf));

            Assert.True(Svc.SiteStatus(type, "one", true));
            Assert.True(Svc.SiteDel(type, "two"));
            Assert.False(Svc.SiteExist(type, "two"));
            Assert.False(Svc.SitePause(type, "one"));
        }

        [Fact]
        public void ApacheSitesAreVirtualHosts()
        {
            SiteLife(Apache, "httpd.conf");
            // Moving site two to 8081 must add its own Listen directive, while site one's
            // VirtualHost keeps *:80.
            Assert.Contains("Listen 8081", Read("conf", "httpd.conf"));
            Assert.Contains("<VirtualHost *:80>", Read("conf", "httpd.conf"));
        }

        [Fact]
        public void NginxSitesAreServerBlocks()
        {
            SiteLife(Nginx, "nginx.conf");
            Assert.Contains("server_name a.test;", Read("conf", "nginx.conf"));
            // Creating an Nginx site must also write conf/php.conf next to nginx.conf.
            Assert.True(File.Exists(Path.Combine(Dir, "conf", "php.conf")));
        }

        [Fact]
        public void ServerPortAndDefaultDocument()
        {
            foreach (WebSvrType type in new[] { Apache, Nginx })
            {
                Assert.True(Svc.SiteCrt2(type, Site("one", 80, "a.test")));
                // The seeded port is 80. After the server moves to 8080, the site created on 80
                // reports 8080 as well. Its own DefDoc stays index.php when the server default
                // document changes.
                Assert.Equal(80, Svc.WebSvrPort(type));
                Assert.True(Svc.WebSvrPortEdt(type, 8080));
                Assert.Equal(8080, Svc.WebSvrPort(type));
                Assert.Equal(8080, Svc.SiteInfo(type, "one").Port);
                Assert.Equal("index.html", Svc.DefDocument(type));
                Assert.True(Svc.DefDocumentEdt(type, "default.htm index.htm"));
                Assert.Equal("default.htm index.htm", Svc.DefDocument(type));
                Assert.Equal("index.php", Svc.SiteInfo(type, "one").DefDoc);
            }
        }

        [Fact]
        public void GzipAndRewrite()
        {
            Assert.True(Svc.SiteCrt2(Apache, Site("one", 80, "a.test")));
            Assert.True(Svc.ApacheGzipSupport());
            Assert.True(Svc.ApacheUrlRewrite(true, Path.Combine(Dir, "one")));
            Assert.False(Svc.ApacheUrlRewrite(true, Path.Combine(Dir, "nosuch")));
            string conf = Read("conf", "httpd.conf");
            // The leading newline requires the module line to start a line, so a "#LoadModule"
            // form would not match.
            Assert.Contains("\nLoadModule deflate_module modules/mod_deflate.so", conf);
            Assert.Contains("AddOutputFilterByType DEFLATE text/html", conf);
            Assert.Contains("AllowOverride All", conf);
            // RewriteExist must be true after rewriting was enabled and false once RewriteDisabled
            // succeeds.
            Assert.True(Svc.RewriteExist(Apache));
            Assert.True(Svc.RewriteDisabled(Apache));
            Assert.False(Svc.RewriteExist(Apache));

            Assert.True(Svc.SiteCrt2(Nginx, Site("one", 80, "a.test")));
            Assert.True(Svc.NginxGzipSupport());
            Assert.True(Svc.NginxUrlRewrite("one", Path.Combine(Dir, "one")));
            Assert.False(Svc.NginxUrlRewrite("nosuch", Dir));
            conf = Read("conf", "nginx.conf");
            Assert.Contains("    gzip on;", conf);
            // The site's rewrite.conf is included by absolute path in quotes, and the file itself
            // must be created.
            Assert.Contains("include \"" + Path.Combine(Dir, "one", "rewrite.conf") + "\";", conf);
            Assert.True(File.Exists(Path.Combine(Dir, "one", "rewrite.conf")));
        }

        [Fact]
        public void ApacheInstallsAsService()
        {
            string state = TestEnv.UseWindowsCommands();
            Assert.True(Svc.WebSvrExist(Apache));
            // 注册服务之后的启动用 ServiceController，只在 Windows 上可行
            Record.Exception(() => Svc.WebSvrInstall(Apache, Dir, 8080));
            Assert.Contains("ServerRoot \"" + Dir + "\"", Read("conf", "httpd.conf"));
            Assert.Contains("Listen 8080", Read("conf", "httpd.conf"));
            // The service stub records the service name Apache2.2 and the httpd.exe command line,
            // separated by a tab.
            Assert.Contains("Apache2.2\t" + Path.Combine(Dir, "bin", "httpd.exe") + " -k runservice", File.ReadAllText(Path.Combine(state, "services.txt")));
        }

        [Fact]
        public void SiteInfoBackupAndSiteList()
        {
            string file = Path.Combine(Dir, "back", "sites.xml");
            Assert.True(Svc.InitApacheSiteBack(file));
            Assert.True(Svc.backApacheSiteInfo(file, "one", "D:\\www", "", "a.test", "80", "True", "index.php"));
            // A second backup under the same site name replaces the first, so two rows remain and
            // row 0 holds the later domain b.test.
            Assert.True(Svc.backApacheSiteInfo(file, "one", "D:\\www", "", "b.test", "81", "True", "index.php"));
            Assert.True(Svc.backSiteInfo(file, "two", "D:\\two", "", "c.test", "80", "False", "", "0", "0", "True", "v4.0"));
            DataTable table = Svc.restoreSiteInfo(file);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("b.test", table.Rows[0]["Domain"]);
            Assert.Equal("v4.0", table.Rows[1]["NetVer"]);
            // InitWebSiteBack resets the file to an empty table.
            Assert.True(Svc.InitWebSiteBack(file));
            Assert.Equal(0, Svc.restoreSiteInfo(file).Rows.Count);

            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiteManager.xml");
            // SiteManager.xml sits beside the test assembly. It is deleted before and after the
            // test so that runs never see each other's entries.
            File.Delete(list);
            try
            {
                Svc.WriteSiteManger("2026-01-01", "one", "http://a.test");
                Svc.WriteSiteManger("2026-01-02", "two", "http://b.test");
                // Given a fourth argument, the call replaces the entry for one with uno and keeps
                // two.
                Svc.ReadSiteManger("2026-02-01", "uno", "http://u.test", "one");
                string sites = Svc.ReadSiteManager();
                Assert.Contains("<Site Time=\"2026-02-01\" SiteName=\"uno\" SiteUrl=\"http://u.test\" />", sites);
                Assert.Contains("SiteName=\"two\"", sites);
                Assert.DoesNotContain("\"one\"", sites);
            }
            finally
            {
                File.Delete(list);
            }
        }
    }
}
