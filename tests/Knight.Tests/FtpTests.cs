using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cysafen.Knight.Core.Ftp;
using Microsoft.Win32;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// Serv-U 的用户：FtpManager 编辑安装目录下的 ServUDaemon.ini（安装目录取自服务的 ImagePath）。
    /// </summary>
    public class FtpTests : IDisposable
    {
        private const string Key = @"SYSTEM\CurrentControlSet\Services\Serv-U";
        private readonly string _dir = TestEnv.TempDir();
        private readonly string _ini;
        private readonly FtpManager _ftp = FtpManager.Instance;

        public FtpTests()
        {
            _ini = Path.Combine(_dir, "ServUDaemon.ini");
            File.WriteAllText(_ini, "[GLOBAL]\r\nVersion=6.4.0.6\r\n\r\n[DOMAINS]\r\nDomain1=0.0.0.0||21|ftp|1|0|0\r\n\r\n[Domain1]\r\n\r\n");
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("ImagePath", "\"" + Path.Combine(_dir, "ServUDaemon.exe") + "\" -service");
        }

        public void Dispose()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Directory.Delete(_dir, true);
        }

        private string Ini { get { return File.ReadAllText(_ini).Replace("\r\n", "\n"); } }

        [Fact]
        public void ExistPathVersion()
        {
            Assert.True(_ftp.Exist());
            Assert.Equal(_dir, _ftp.GetPath());
            Assert.Equal("6.4.0.6", _ftp.GetVersion());
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key);
            Assert.False(_ftp.Exist());
            Assert.Equal("", _ftp.GetVersion());
            Assert.False(_ftp.AddFTPUser("a", "p", 0, _dir));
        }

        [Fact]
        public void AddListExist()
        {
            string home = Path.Combine(_dir, "web1");
            Assert.True(_ftp.AddFTPUser("web1", "secret", 100, home));
            Assert.True(_ftp.AddFTPUser("web2", "x", 0, _dir));
            Assert.False(_ftp.AddFTPUser("WEB1", "other", 1, _dir));
            Assert.True(Directory.Exists(home));
            Assert.Contains("[Domain1]\nUser1=web1|1|0\nUser2=web2|1|0\n", Ini);
            Assert.Contains("[USER=web1|1]\nPassword=", Ini);
            Assert.Contains("HomeDir=" + home + "\n", Ini);
            Assert.Contains("DiskQuota=1|104857600|0", Ini);
            Assert.Contains("Access1=" + home + "|RWAMLCDP", Ini);
            Assert.Contains("ReloadSettings=True", Ini);

            var users = _ftp.GetUser();
            Assert.Equal(2, users.Count);
            Assert.Equal(100, users[0].DiskQuota);
            Assert.Equal(home, users[0].DocumentRoot);
            string pwd = users[0].Password, salt = pwd.Substring(0, 2);
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.Default.GetBytes(salt + "secret"))).Replace("-", "");
            Assert.Equal(salt + md5, pwd);
            Assert.True(_ftp.ExistUser("Web2"));
            Assert.False(_ftp.ExistUser("web3"));
        }

        [Fact]
        public void AlterDeleteBackupRestore()
        {
            _ftp.AddFTPUser("web1", "secret", 0, _dir);
            _ftp.AddFTPUser("web2", "x", 0, _dir);
            string pwd = _ftp.GetUser()[0].Password;
            Assert.False(_ftp.AlterFTPUser("web1", "web2", "", 0, _dir));
            Assert.True(_ftp.AlterFTPUser("web1", "site1", "", 5, _dir));
            Assert.Contains("User1=site1|1|0", Ini);
            Assert.Contains("[USER=site1|1]\nPassword=" + pwd + "\n", Ini);
            Assert.DoesNotContain("web1", Ini);

            string back = Path.Combine(_dir, "bak", "ftp.ini");
            Assert.True(_ftp.FtpBack(back));
            Assert.True(_ftp.DelFTPUser("site1"));
            Assert.False(_ftp.DelFTPUser("site1"));
            Assert.Contains("[Domain1]\nUser1=web2|1|0\n", Ini);
            Assert.DoesNotContain("site1", Ini);
            Assert.True(_ftp.FtpRestore(back));
            Assert.Equal(new[] { "site1", "web2" }, new[] { _ftp.GetUser()[0].UserName, _ftp.GetUser()[1].UserName });
            Assert.False(_ftp.FtpRestore(Path.Combine(_dir, "missing.ini")));
        }
    }
}
