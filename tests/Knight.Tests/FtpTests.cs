/*
 * Tests the FTP user methods of InService against a fake installation. The constructor writes a
 * small daemon ini in a temp folder and a service registry key whose ImagePath points at an
 * executable there. The install folder is derived from that path. Each test reads the ini back
 * with line endings normalised and checks exact sections and user lines. Dispose removes the key
 * and the folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Xunit;
using KConfig = Cysafen.Knight.Core.KnightConfig.KnightConfig;

namespace Knight.Tests
{
    /// <summary>
    /// Serv-U 的用户（InService 的 Ftp 方法）：编辑安装目录下的 ServUDaemon.ini（安装目录取自服务的 ImagePath）。
    /// </summary>
    public class FtpTests : IDisposable
    {
        private const string Key = @"SYSTEM\CurrentControlSet\Services\Serv-U";
        private readonly string _dir = TestEnv.TempDir();
        private readonly string _ini;
        private readonly InService _in = new InService();

        public FtpTests()
        {
            _ini = Path.Combine(_dir, "ServUDaemon.ini");
            // One domain with an empty user section. Added users appear under [Domain1] as
            // numbered UserN lines.
            File.WriteAllText(_ini, "[GLOBAL]\r\nVersion=6.4.0.6\r\n\r\n[DOMAINS]\r\nDomain1=0.0.0.0||21|ftp|1|0|0\r\n\r\n[Domain1]\r\n\r\n");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("ImagePath", "\"" + Path.Combine(_dir, "ServUDaemon.exe") + "\" -service");
        }

        public void Dispose()
        {
            // Passes false so Dispose does not throw, because ExistPathVersion already deletes the
            // key itself.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Directory.Delete(_dir, true);
        }

        private string Ini { get { return File.ReadAllText(_ini).Replace("\r\n", "\n"); } }

        [Fact]
        public void ExistPathVersion()
        {
            Assert.True(_in.FtpExist());
            Assert.Equal(_dir, _in.FtpPath());
            Assert.Equal("6.4.0.6", _in.FtpVer());
            // Without the key the service counts as absent: the version is empty and adding a user
            // fails.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key);
            Assert.False(_in.FtpExist());
            Assert.Equal("", _in.FtpVer());
            Assert.False(_in.AddFTPUser("a", "p", 0, _dir));
        }

        [Fact]
        public void AddListExist()
        {
            string home = Path.Combine(_dir, "web1");
            Assert.True(_in.AddFTPUser("web1", "secret", 100, home));
            Assert.True(new DbService().AddFTPUser("web2", "x", 0, _dir));
            // Names compare case-insensitively, so WEB1 duplicates web1 and is refused, and
            // ExistFtpUser finds Web2.
            Assert.False(_in.AddFTPUser("WEB1", "other", 1, _dir));
            Assert.True(Directory.Exists(home));
            Assert.Contains("[Domain1]\nUser1=web1|1|0\nUser2=web2|1|0\n", Ini);
            Assert.Contains("HomeDir=" + home + "\n", Ini);
            // A quota of 100 is stored as 100 × 1048576 = 104857600 bytes.
            Assert.Contains("DiskQuota=1|104857600|0", Ini);
            Assert.Contains("Access1=" + home + "|RWAMLCDP", Ini);

            var users = _in.GetFtpList();
            Assert.Equal(2, users.Count);
            Assert.Equal(new object[] { 100, home }, new object[] { users[0].DiskQuota, users[0].DocumentRoot });
            // The stored password is two salt characters followed by the upper-case hex MD5 of the
            // salt plus the plain password, encoded with the system default encoding.
            string pwd = users[0].Password, salt = pwd.Substring(0, 2);
            Assert.Equal(salt + BitConverter.ToString(MD5.Create().ComputeHash(Encoding.Default.GetBytes(salt + "secret"))).Replace("-", ""), pwd);
            Assert.True(_in.ExistFtpUser("Web2"));
            Assert.False(_in.ExistFtpUser("web3"));
        }

        [Fact]
        public void AlterDeleteBackupRestore()
        {
            _in.AddFTPUser("web1", "secret", 0, _dir);
            _in.AddFTPUser("web2", "x", 0, _dir);
            string pwd = _in.GetUser()[0].Password;
            // Renaming web1 to an existing name fails. Renaming it to site1 with an empty password
            // keeps the stored hash.
            Assert.False(_in.UpdateFtpUser("web1", "web2", "", 0, _dir));
            Assert.True(_in.UpdateFtpUser("web1", "site1", "", 5, _dir));
            Assert.Contains("User1=site1|1|0", Ini);
            Assert.Contains("[USER=site1|1]\nPassword=" + pwd + "\n", Ini);
            Assert.DoesNotContain("web1", Ini);

            string back = Path.Combine(_dir, "bak", "ftp.ini");
            // The backup goes into a folder that does not exist yet. Restoring it brings site1
            // back as the first user, and restoring a missing file fails.
            Assert.True(_in.FtpBack(back));
            Assert.True(_in.DelFtpUser("site1"));
            Assert.False(_in.DelFtpUser("site1"));
            Assert.Contains("[Domain1]\nUser1=web2|1|0\n", Ini);
            Assert.True(_in.FtpRestore(back));
            Assert.Equal("site1", _in.GetUser()[0].UserName);
            Assert.False(_in.FtpRestore(Path.Combine(_dir, "missing.ini")));
        }

        /// <summary>站点的 Ftp 以 Apache 站点（本测试的 httpd.conf）的目录为主目录</summary>
        [Fact]
        public void SiteFtp()
        {
            // Writing the Apache path changes KnightConfig.xml, the same file DatabaseTests uses,
            // so it is saved here and restored in finally.
            string cfg = DatabaseTests.Cfg, saved = File.Exists(cfg) ? File.ReadAllText(cfg) : null, site = Path.Combine(_dir, "one");
            try
            {
                Directory.CreateDirectory(Path.Combine(_dir, "conf"));
                File.WriteAllText(Path.Combine(_dir, "conf", "httpd.conf"), "Listen 80\n");
                new KConfig().EditEnvironmentConfig("Apache", "path", _dir);
                Assert.True(new ApacheManager().WebSiteCrt(new WebSiteInfo { Name = "one", SiteDir = site, SiteLogDir = site, Domain = "a.test", Port = 80 }));
                // AutoCreFtp looks the site up by name. For an unknown site it fails, and
                // GetFtpInfo returns an empty string.
                Assert.False(_in.AutoCreFtp(WebSvrType.Apache, "nosuch", "u", "p", 0));
                Assert.True(_in.AutoCreFtp(WebSvrType.Apache, "one", "one_ftp", "p", 10));
                Assert.Equal("one_ftp", _in.GetFtpInfo(WebSvrType.Apache, "one"));
                Assert.Equal("", _in.GetFtpInfo(WebSvrType.Apache, "nosuch"));
            }
            finally
            {
                if (saved == null) File.Delete(cfg); else File.WriteAllText(cfg, saved);
            }
        }
    }
}
