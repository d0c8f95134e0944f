/*
 * Runs InService's IIS 7 jobs against an applicationHost.config that each test writes into its own
 * folder and names through the KNIGHT_APPHOST_CONFIG variable, with the InetStp registry version
 * set to 7.5. WebTests is the shared base: it snapshots the core's Config\KnightConfig.xml at
 * construction and restores or deletes it on Dispose, and it gives each test a temporary folder
 * and the Read helper. Tests reload the XML through Config and check the handler, filter,
 * restriction and virtual-directory nodes that the PHP, phpMyAdmin and install jobs add or remove.
 * Dispose runs the subclass cleanup first and the base last.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Cysafen.Knight.Core;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Microsoft.Win32;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// Web-server tests: the InService web methods, a temporary folder, and the core's KnightConfig.xml put back
    /// afterwards.
    /// </summary>
    public abstract class WebTests : IDisposable
    {
        /// <summary>
        /// Created per test instance and shared by subclasses such as PhpTests.
        /// </summary>
        protected readonly InService Svc = new InService();
        protected readonly string Dir = TestEnv.TempDir();
        /// <summary>
        /// The core reads its settings from Config\KnightConfig.xml under the base directory. Jobs
        /// that edit it would leak into later tests without the snapshot.
        /// </summary>
        private readonly string cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "KnightConfig.xml");
        private readonly string saved;

        protected WebTests()
        {
            // Null records that no file existed, so Dispose deletes a file a test created instead
            // of writing an empty one.
            saved = File.Exists(cfg) ? File.ReadAllText(cfg) : null;
        }

        public virtual void Dispose()
        {
            if (saved == null) File.Delete(cfg); else File.WriteAllText(cfg, saved);
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Joins the parts under Dir; for example, Read("conf", "httpd.conf") reads
        /// Dir\conf\httpd.conf.
        /// </summary>
        protected string Read(params string[] path)
        {
            return File.ReadAllText(Path.Combine(Dir, Path.Combine(path)));
        }
    }

    /// <summary>
    /// IIS through InService: IIS 7 on an applicationHost.config of the test's own (registry InetStp 7.5), the
    /// install followed to ServiceController.
    /// </summary>
    public class IisTests : WebTests
    {
        private readonly string config;

        public IisTests()
        {
            // The registry values decide the version the core reports: 7 and 5 read back as "7.5".
            SetIisVersion(7, 5);
            config = Path.Combine(Dir, "applicationHost.config");
            // The config starts with two pools, one site whose root is Dir, and two handlers with
            // ASPClassic first. This lets the tests see where new handlers are inserted.
            File.WriteAllText(config, @"<configuration>
  <system.applicationHost>
    <applicationPools><add name=""DefaultAppPool"" /><add name=""Classic .NET AppPool"" /></applicationPools>
    <sites><site name=""Default Web Site"" id=""1""><application path=""/""><virtualDirectory path=""/"" physicalPath=""" + Dir + @""" /></application></site></sites>
  </system.applicationHost>
  <system.webServer><handlers>
    <add name=""ASPClassic"" path=""*.asp"" verb=""GET,HEAD,POST"" modules=""IsapiModule"" scriptProcessor=""asp.dll"" />
    <add name=""StaticFile"" path=""*"" verb=""*"" modules=""StaticFileModule"" />
  </handlers></system.webServer>
</configuration>");
            // The variable is process-wide, so Dispose clears it and other test classes use the
            // default location.
            Environment.SetEnvironmentVariable("KNIGHT_APPHOST_CONFIG", config);
        }

        public override void Dispose()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp", false);
            Environment.SetEnvironmentVariable("KNIGHT_APPHOST_CONFIG", null);
            base.Dispose();
        }

        /// <summary>
        /// Writes MajorVersion and MinorVersion as DWORDs under HKLM\SOFTWARE\Microsoft\InetStp,
        /// creating the key if it is missing. Iis6Tests uses it too.
        /// </summary>
        internal static void SetIisVersion(int major, int minor)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                key.SetValue("MajorVersion", major, RegistryValueKind.DWord);
                key.SetValue("MinorVersion", minor, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Loads the file from disk on every call, so assertions see what the jobs saved.
        /// </summary>
        private XmlDocument Config()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            return doc;
        }

        [Fact]
        public void Iis7PhpAndPhpMyAdminEditTheApplicationHostConfig()
        {
            Assert.Equal("7.5", Svc.WebSvrVer(WebSvrType.IIS));
            Assert.Equal("7.5", Svc.GetIISVersion());
            // No web method lists the pools: the controller call.
            Assert.Equal(new[] { "DefaultAppPool", "Classic .NET AppPool" }, new WebSvrController(WebSvrType.IIS).WebServer.GetApplicationPools());

            string php = Directory.CreateDirectory(Path.Combine(Dir, "php")).FullName;
            string cgi = Path.Combine(php, "php-cgi.exe");
            // Any file with version information can serve as php-cgi.exe; PhpVersion later reports
            // its FileVersion.
            File.Copy(typeof(WebSvrController).Assembly.Location, cgi);
            Assert.False(Svc.PhpExist(WebSvrType.IIS));
            Assert.True(Svc.PhpSupport(WebSvrType.IIS, php));
            // The second call must add nothing: the counts below stay at three handlers, one PHP
            // filter and one allowed restriction.
            Assert.True(Svc.PhpSupport(WebSvrType.IIS, php));
            XmlDocument doc = Config();
            // PHP is inserted as the first handler, ahead of ASPClassic.
            XmlElement first = (XmlElement)doc.SelectSingleNode("//handlers/add");
            Assert.Equal("PHP", first.GetAttribute("name"));
            Assert.Equal("FastCgiModule", first.GetAttribute("modules"));
            Assert.Equal(3, doc.SelectNodes("//handlers/add").Count);
            Assert.Equal(1, doc.SelectNodes("//isapiFilters/filter[@name='PHP']").Count);
            Assert.Equal(1, doc.SelectNodes("//isapiCgiRestriction/add[@description='PHP' and @allowed='true']").Count);
            Assert.True(Svc.PhpExist(WebSvrType.IIS));
            Assert.Equal(php, Svc.PhpRootPath(WebSvrType.IIS));
            Assert.Equal(FileVersionInfo.GetVersionInfo(cgi).FileVersion, Svc.PhpVersion(WebSvrType.IIS));

            // Disabling removes every node named or described PHP and leaves ASPClassic first
            // again; PhpRootPath then gives an empty string.
            Assert.True(Svc.PhpDisabled(WebSvrType.IIS));
            doc = Config();
            Assert.Equal("ASPClassic", ((XmlElement)doc.SelectSingleNode("//handlers/add")).GetAttribute("name"));
            Assert.Null(doc.SelectSingleNode("//*[@name='PHP' or @description='PHP']"));
            Assert.Equal(string.Empty, Svc.PhpRootPath(WebSvrType.IIS));

            Assert.False(Svc.PhpMyAdminExist(WebSvrType.IIS));
            Assert.Equal(string.Empty, Svc.PhpMyAdminPath(WebSvrType.IIS));
            // The phpMyAdmin install succeeds after PHP was disabled, and the path it reports is
            // the folder passed in.
            Assert.True(Svc.InstallPhpMyAdmin(WebSvrType.IIS, php));
            Assert.True(Svc.PhpMyAdminExist(WebSvrType.IIS));
            Assert.Equal(php, Svc.PhpMyAdminPath(WebSvrType.IIS));
            // IIS 7 answers false to the rewrite and web-service-extension calls, as written.
            Assert.False(Svc.RewriteExist(WebSvrType.IIS) || Svc.RewriteSupport(WebSvrType.IIS) || Svc.RewriteDisabled(WebSvrType.IIS)
                || new WebServerManager().ASPExist() || new WebServerManager().ASPNET2Support());
        }

        [Fact]
        public void Iis7PhpMyAdminSoftUnInstallRemovesTheVirtualDirectory()
        {
            string zip = Path.Combine(Dir, "a.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                archive.CreateEntry("phpMyAdmin-3.3.10/index.php");
            // Passes Dir as the site root, port 80, and the archive as the installation source.
            // The uninstall below then drops the /phpadmin virtual directory from the config.
            Svc.SoftsInstall(WebSvrType.IIS, new ArrayList { "phpMyAdmin" }, Dir, 80, new[] { zip });
            Assert.True(Svc.PhpMyAdminExist(WebSvrType.IIS));
            Svc.SoftsUnInstall(WebSvrType.IIS, new ArrayList { "phpMyAdmin" }, false);
            Assert.False(Svc.PhpMyAdminExist(WebSvrType.IIS));
            Assert.Null(Config().SelectSingleNode("//virtualDirectory[@path='/phpadmin']"));
        }

        [Fact]
        public void IisInstallKeepsThePort()
        {
            TestEnv.UseWindowsCommands();
            // The install ends by asking W3SVC through ServiceController, which only Windows has.
            Record.Exception(() => Svc.WebSvrInstall(WebSvrType.IIS, Dir, 8080));
            Assert.Equal(8080, Svc.WebSvrPort(WebSvrType.IIS));
            // Dir round-trips through SetSiteDefaultPath and GetSiteDefaultPath.
            Assert.True(Svc.SetSiteDefaultPath(WebSvrType.IIS, Dir));
            Assert.Equal(Dir, Svc.GetSiteDefaultPath(WebSvrType.IIS));
        }
    }
}
