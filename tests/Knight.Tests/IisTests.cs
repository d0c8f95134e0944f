using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Cysafen.Knight.Core;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Microsoft.Win32;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// The IIS web server through WebSvrController/WebSiteController: IIS 7 on an applicationHost.config of
    /// the test's own (registry InetStp 7.5), the W3SVC service and the install followed to ServiceController.
    /// </summary>
    public class IisTests : IDisposable
    {
        private readonly string dir = TestEnv.TempDir();
        private readonly string config;
        private readonly string knightConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "KnightConfig.xml");
        private readonly string savedKnightConfig;

        public IisTests()
        {
            SetIisVersion(7, 5);
            config = Path.Combine(dir, "applicationHost.config");
            File.WriteAllText(config, @"<configuration>
  <system.applicationHost>
    <applicationPools><add name=""DefaultAppPool"" /><add name=""Classic .NET AppPool"" /></applicationPools>
    <sites><site name=""Default Web Site"" id=""1""><application path=""/""><virtualDirectory path=""/"" physicalPath=""" + dir + @""" /></application></site></sites>
  </system.applicationHost>
  <system.webServer><handlers>
    <add name=""ASPClassic"" path=""*.asp"" verb=""GET,HEAD,POST"" modules=""IsapiModule"" scriptProcessor=""asp.dll"" />
    <add name=""StaticFile"" path=""*"" verb=""*"" modules=""StaticFileModule"" />
  </handlers></system.webServer>
</configuration>");
            Environment.SetEnvironmentVariable("KNIGHT_APPHOST_CONFIG", config);
            savedKnightConfig = File.Exists(knightConfig) ? File.ReadAllText(knightConfig) : null;
        }

        public void Dispose()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp", false);
            Environment.SetEnvironmentVariable("KNIGHT_APPHOST_CONFIG", null);
            if (savedKnightConfig != null) File.WriteAllText(knightConfig, savedKnightConfig);
            else File.Delete(knightConfig);
            Directory.Delete(dir, true);
        }

        internal static void SetIisVersion(int major, int minor)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                key.SetValue("MajorVersion", major, RegistryValueKind.DWord);
                key.SetValue("MinorVersion", minor, RegistryValueKind.DWord);
            }
        }

        private XmlDocument Config()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return doc;
        }

        [Fact]
        public void Iis7PhpAndPhpMyAdminEditTheApplicationHostConfig()
        {
            WebSvr iis = new WebSvrController(WebSvrType.IIS).WebServer;
            Assert.Equal("7.5", iis.Version());
            Assert.Equal("7.5", new WebSiteController().Version());
            Assert.Equal(new[] { "DefaultAppPool", "Classic .NET AppPool" }, iis.GetApplicationPools());

            string php = Directory.CreateDirectory(Path.Combine(dir, "php")).FullName;
            string cgi = Path.Combine(php, "php-cgi.exe");
            File.Copy(typeof(WebSvrController).Assembly.Location, cgi);
            Assert.False(iis.PhpExist());
            Assert.True(iis.PhpSupport(php));
            Assert.True(iis.PhpSupport(php));
            XmlDocument doc = Config();
            XmlElement first = (XmlElement)doc.SelectSingleNode("//handlers/add");
            Assert.Equal("PHP", first.GetAttribute("name"));
            Assert.Equal("FastCgiModule", first.GetAttribute("modules"));
            Assert.Equal(3, doc.SelectNodes("//handlers/add").Count);
            Assert.Equal(1, doc.SelectNodes("//isapiFilters/filter[@name='PHP']").Count);
            Assert.Equal(1, doc.SelectNodes("//isapiCgiRestriction/add[@description='PHP' and @allowed='true']").Count);
            Assert.True(iis.PhpExist());
            Assert.Equal(php, iis.PhpRootPath());
            Assert.Equal(FileVersionInfo.GetVersionInfo(cgi).FileVersion, iis.PhpVersion());

            Assert.True(iis.DisabledPhp());
            doc = Config();
            Assert.Equal("ASPClassic", ((XmlElement)doc.SelectSingleNode("//handlers/add")).GetAttribute("name"));
            Assert.Null(doc.SelectSingleNode("//*[@name='PHP' or @description='PHP']"));
            Assert.False(iis.PhpExist());
            Assert.Equal(string.Empty, iis.PhpRootPath());

            Assert.False(iis.PhpMyAdminExist());
            Assert.True(iis.InstallPhpAdmin(php));
            Assert.True(iis.PhpMyAdminExist());
            Assert.Equal(php, iis.PhpMyAdminPath());
            // IIS 7 answers false to the rewrite and web-service-extension calls, as written.
            Assert.False(iis.RewriteExist() || iis.RewriteEnable() || iis.DisabledRewrite()
                || iis.WebSvcExtExist("Active Server Pages") || iis.EnableWebSvcExt("Active Server Pages", true));
        }

        [Fact]
        public void IisServiceJobsReachServiceControllerAndInstallKeepsThePort()
        {
            TestEnv.UseWindowsCommands();
            WebSvr iis = new WebSvrController(WebSvrType.IIS).WebServer;
            // W3SVC is asked through SystemService's ServiceController, which Mono does not implement.
            Assert.Throws<NotImplementedException>(() => iis.Exist());
            Assert.Throws<NotImplementedException>(() => iis.Status());
            Assert.Throws<NotImplementedException>(() => iis.InstallServer(dir, 8080));
            Assert.Equal(8080, new WebSiteController(WebSvrType.IIS).WebSite.SvrPort());
            // InService.SetSiteDefaultPath / GetSiteDefaultPath
            Assert.True(new Cysafen.Knight.Core.KnightConfig.KnightConfig().InsertEnvironmentConfig("IIS", "SiteDefaultPath", dir));
            Assert.Equal(dir, new Cysafen.Knight.Core.KnightConfig.KnightConfig().GetEnvironmentConfig("IIS", "SiteDefaultPath"));
        }
    }
}
