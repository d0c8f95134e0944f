/*
 * Exercises the IIS 6 paths of InService and WebServerManager. Each test either points the windir
 * variable at a temporary tree or sets the registry's InetStp version, then checks the results and
 * the files written under the folder that TestEnv.UseWindowsCommands returns. Framework builds
 * versioned folders under Microsoft.NET\Framework, so DotNetVer and ASPNETVerSwitch see only what
 * the test made. iis6Assist maps a WebSiteInfo to metabase properties and back through two lookup
 * delegates. Dispose restores windir, removes the InetStp key and deletes the tree, so each test's
 * environment and registry changes end with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// IIS 6: the ASP.NET versions under the Windows folder, ASPNETVerSwitch, the site/metabase property
    /// mapping, and the metabase jobs up to the IIS:// call Mono cannot open.
    /// </summary>
    public class Iis6Tests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own folder, which Dispose
        /// deletes recursively.
        /// </summary>
        private readonly string windir = TestEnv.TempDir();
        /// <summary>
        /// This is read at construction, before any test changes windir, so Dispose can restore it.
        /// A null value clears the variable again.
        /// </summary>
        private readonly string savedWindir = Environment.GetEnvironmentVariable("windir");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("windir", savedWindir);
            // With throwOnMissingSubKey false, tests that never set the IIS version still dispose
            // without an exception.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp", false);
            Directory.Delete(windir, true);
        }

        /// <summary>
        /// Creates windir\Microsoft.NET\Framework\&lt;version&gt; with empty files of the given
        /// names and returns its full path. CreateDirectory is a no-op when the folder already
        /// exists.
        /// </summary>
        private string Framework(string version, params string[] files)
        {
            string dir = Directory.CreateDirectory(Path.Combine(windir, "Microsoft.NET", "Framework", version)).FullName;
            foreach (string file in files)
                File.WriteAllText(Path.Combine(dir, file), "");
            return dir;
        }

        [Fact]
        public void AspNetVersionsAndVersionSwitch()
        {
            string state = TestEnv.UseWindowsCommands();
            Environment.SetEnvironmentVariable("windir", windir);
            Framework("v1.1.4322", "aspnet_isapi.dll");
            Framework("v2.0.50727", "aspnet_isapi.dll", "aspnet_regiis.exe");
            Framework("v3.5");
            // Only folders holding aspnet_isapi.dll are listed: v3.5 was made with no files and is
            // left out.
            Assert.Equal(new[] { "v1.1.4322", "v2.0.50727" }, new InService().DotNetVer());

            WebServerManager service = new WebServerManager();
            // An unknown version and v4.0.30319, which has no folder here, both give false.
            // v2.0.50727 has aspnet_regiis.exe and succeeds, and the recorded arguments show a run
            // for the W3SVC root.
            Assert.False(service.ASPNETVerSwitch("v9.9"));
            Assert.False(service.ASPNETVerSwitch("v4.0.30319"));
            Assert.True(service.ASPNETVerSwitch("v2.0.50727"));
            Assert.Equal("-sn W3SVC/", File.ReadAllText(Path.Combine(state, "aspnet_regiis.txt")).Trim());
        }

        [Fact]
        public void SiteInfoAndMetabasePropertiesMapBothWays()
        {
            // The space-separated Domain becomes one ServerBindings entry per host, each
            // ':port:host' with an empty IP, so 'a.com b.com' on 8080 gives ':8080:a.com' and
            // ':8080:b.com'.
            WebSiteInfo site = new WebSiteInfo { Name = "shop", Domain = "a.com b.com", Port = 8080, DefDoc = "index.php index.htm", SiteLogDir = @"D:\log", ConnLimit = 100 };
            Dictionary<string, object> properties = iis6Assist.SiteProperties(site);
            Assert.Equal(new[] { ":8080:a.com", ":8080:b.com" }, properties["ServerBindings"]);
            // With no BandLimit given, MaxBandwidth is -1; reading it back gives -1L, a long.
            Assert.Equal(-1, properties["MaxBandwidth"]);
            // Stands in for the running state, which reads back as SiteStatus true.
            properties["ServerState"] = 2;
            Dictionary<string, object> root = new Dictionary<string, object>
            {
                { "Path", @"D:\shop" }, { "AppPoolId", "shop" },
                { "ScriptMaps", new object[] { ".asp,asp.dll,5,GET", @".aspx,C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\aspnet_isapi.dll,1,GET,HEAD,POST" } }
            };
            // The first delegate answers site properties, with null for a key not set; the second
            // answers the root virtual directory. NetVer comes from the framework folder in the
            // .aspx script map, '2.0.50727' without the 'v', and IsSingleAppPool reads true here
            // with AppPoolId 'shop'.
            WebSiteInfo read = iis6Assist.SiteInfo(key => properties.ContainsKey(key) ? properties[key] : null, key => root[key]);
            Assert.Equal(new object[] { "shop", @"D:\shop", @"D:\log", "a.com b.com", 8080, "index.php index.htm", true, true, -1L, 100, "2.0.50727" },
                new object[] { read.Name, read.SiteDir, read.SiteLogDir, read.Domain, read.Port, read.DefDoc, read.SiteStatus, read.IsSingleAppPool, read.BandLimit, read.ConnLimit, read.NetVer });
        }

        [Fact]
        public void Iis6JobsStopAtTheMetabase()
        {
            string state = TestEnv.UseWindowsCommands();
            // InetStp 6.0 makes ExistIIS true and sends each job down the IIS 6 metabase path.
            IisTests.SetIisVersion(6, 0);
            InService svc = new InService();
            Assert.True(svc.ExistIIS());
            // IIS://LOCALHOST/W3SVC cannot be opened under Mono: each job logs the error and gives its failure value.
            Assert.Null(svc.GetLM_AccessSettings());
            Assert.NotEqual("IIS根节点访问权限已恢复默认", svc.LMrights());
            Assert.Equal(-1, svc.GetConnectionTimeout());
            Assert.Equal("防止Access数据库被下载失败", svc.AccessDown());
            Assert.False(new WebServerManager().ASPExist() || svc.PhpExist(WebSvrType.IIS) || svc.SetIISrootTimeOut(60));
            Assert.Null(svc.SiteInfo(WebSvrType.IIS, "shop"));
            Assert.Empty(svc.Iismonitor(WebSvrType.IIS));
            // DotNetDefVer has no failure value, so the missing entry surfaces as a
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => svc.DotNetDefVer());
            Assert.False(svc.IISGzipSupport() || svc.AddIISFilter("shop", "f", "f.dll") || svc.DeleteIISFilters("f"));
            // SiteCrt3: site and log folders and the site's anonymous user are made before the metabase call.
            string site = Path.Combine(windir, "shop");
            // The metabase step fails after this call, but the site folder and the anonymous user
            // are already made; that user is recorded in users.txt with a name starting
            // Knight_shop_. The site folder sits under windir, so Dispose removes it.
            svc.SiteCrt3(WebSvrType.IIS, new WebSiteInfo { Name = "shop", SiteDir = site, Port = 80 });
            Assert.True(Directory.Exists(site));
            Assert.Contains("Knight_shop_", File.ReadAllText(Path.Combine(state, "users.txt")));
        }
    }
}
