using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cysafen.Knight.Core;
using Cysafen.Knight.Core.Common;
using Cysafen.Knight.Core.Security;
using Cysafen.Knight.Core.System;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService.Helper;
using Microsoft.Win32;
using Xunit;

namespace Knight.Tests
{
    // InService's system jobs through the core calls it makes (InService compiles once every issue is done).
    public class SystemTests : IDisposable
    {
        private readonly List<string> _keys = new List<string>();
        private readonly List<string> _dirs = new List<string>();
        private readonly string _cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config/KnightConfig.xml");
        private readonly string _savedCfg;
        private static readonly RegistryKey Lm = Microsoft.Win32.Registry.LocalMachine;

        public SystemTests()
        {
            _savedCfg = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            File.Delete(_cfg);
        }

        public void Dispose()
        {
            if (_savedCfg == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _savedCfg);
            foreach (string key in _keys) Lm.DeleteSubKeyTree(key, false);
            foreach (string dir in _dirs) Directory.Delete(dir, true);
        }

        // A key under HKLM, created when missing; Dispose deletes the topmost key it created.
        private RegistryKey Key(string path)
        {
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string p = string.Join("\\", parts, 0, i);
                using (RegistryKey k = Lm.OpenSubKey(p))
                    if (k == null) { _keys.Insert(0, p); break; }
            }
            return Lm.CreateSubKey(path);
        }

        private static object Val(string path, string name) { using (RegistryKey k = Lm.OpenSubKey(path)) return k.GetValue(name); }

        private static string Token(string s) { return EncryptManager.EncryptTokenForPassword(s); }

        private string Cmds() { string state = TestEnv.UseWindowsCommands(); _dirs.Add(state); return state; }

        [Fact]
        public void AdminLoginFailsUntilAdminEditSavedTheAccount()
        {
            // AdminLogin: saved tokens compared with the tokens of what is given; no default account.
            Assert.NotEqual(Token("admin"), Configuration.Instance.User());
            Assert.True(Configuration.Instance.UserInfo(Token("admin"), Token("s3cret")));
            Assert.Equal(Token("admin"), Configuration.Instance.User());
            Assert.Equal(Token("s3cret"), Configuration.Instance.Pwd());
            Assert.DoesNotContain("s3cret", File.ReadAllText(_cfg));
        }

        [Fact]
        public void ThreadMessagesAreKeptByThreadName()
        {
            Thread t = new Thread(() => GlobalEvent.SetMsg("正在添加站点信息")) { Name = Guid.NewGuid().ToString() };
            t.Start();
            t.Join();
            Assert.Equal("正在添加站点信息", GlobalEvent.GetMsg(t.Name));
            GlobalEvent.ClearMsg(t.Name);
            Assert.Equal(string.Empty, GlobalEvent.GetMsg(t.Name));
        }

        [Fact]
        public void SysInfoAndReboot()
        {
            SystemInformation info = SystemManager.GetSystemInformation();
            Assert.Equal(Environment.MachineName, info.MachineName);
            Assert.True(info.ProcessorCount > 0 && info.PhysicalMemory > 0 && info.OSVersion.Length > 0);

            string state = Cmds();
            SystemManager.Restart();
            Assert.StartsWith("restart", File.ReadAllText(Path.Combine(state, "shutdown.txt")));
        }

        [Fact]
        public void RemoteDesktopPortAndSwitchOnTheRegistry()
        {
            string ts = @"SYSTEM\CurrentControlSet\Control\Terminal Server";
            // Missing keys: the port reads 0 and setting it throws (RemoteDesktopPortEdt turns that into false).
            if (Lm.OpenSubKey(ts) == null)
            {
                Assert.Equal(0, RemoteDesktop.Port);
                Assert.ThrowsAny<Exception>(() => RemoteDesktop.Port = 3390);
            }
            Key(ts).SetValue("fDenyTSConnections", 1);
            Key(ts + @"\WinStations\RDP-Tcp").SetValue("PortNumber", 3389);
            Assert.Equal(3389, RemoteDesktop.Port);
            RemoteDesktop.Port = 13389;
            Assert.Equal(13389, RemoteDesktop.Port);
            Assert.False(RemoteDesktop.Enabled);
            RemoteDesktop.Enabled = true;
            Assert.True(RemoteDesktop.Enabled);
        }

        [Fact]
        public void FirewallModePortsAndPrograms()
        {
            Cmds();
            Assert.True(Firewall.Enabled);
            Firewall.Enabled = false;
            Assert.False(Firewall.Enabled);
            Assert.True(Firewall.AddPort("8080", 8080));
            Assert.True(Firewall.AddPort("8081", 8081));
            Assert.True(Firewall.RemovePort(8080));
            Assert.False(Firewall.RemovePort(8080));
            Assert.True(Firewall.AddAplication("my app.exe", @"C:\Program Files\my app.exe"));
            Assert.True(Firewall.RemoveApplication(@"C:\Program Files\my app.exe"));
            Assert.False(Firewall.RemoveApplication(@"C:\none.exe"));
        }

        [Fact]
        public void ProcessListKillAndRestart()
        {
            string dir = TestEnv.TempDir();
            _dirs.Add(dir);
            string exe = Path.Combine(dir, "knightsleep");
            File.Copy("/bin/sleep", exe);
            Process first = Process.Start(exe, "60"), second = Process.Start(exe, "60");
            Thread.Sleep(300);

            ProcessInfo[] mine = SystemProcess.ProcessList().Cast<ProcessInfo>().Where(p => p.ProcessName == "knightsleep").ToArray();
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(i => i), mine.Select(p => p.PID).OrderBy(i => i));
            Assert.True(SystemProcess.ExistProcess("knightsleep"));
            Assert.Equal(exe, SystemProcess.GetPathByName("knightsleep"));

            Assert.True(SystemProcess.Kill(first.Id));
            Assert.True(first.WaitForExit(5000));
            Assert.False(SystemProcess.Kill(first.Id));
            Assert.True(SystemProcess.Kill("knightsleep"));
            Assert.True(second.WaitForExit(5000));
            Assert.False(SystemProcess.ReStartProcess("knightsleep"));
            Assert.Null(SystemProcess.GetPathByName("knightsleep"));
        }

        [Fact]
        public void ServicesCreateDeleteAndStartModes()
        {
            string state = Cmds();
            // sc create runs; the service's start then needs ServiceController, which Mono lacks (Windows-only).
            Assert.Throws<NotImplementedException>(() => SystemService.CreateService("KnightTest", @"C:\Knight\svc.exe", "Knight test"));
            Assert.Contains("KnightTest\tC:\\Knight\\svc.exe\tKnight test\tauto", File.ReadAllText(Path.Combine(state, "services.txt")));
            Assert.False(SystemService.CreateService("KnightTest", "x", "again"));

            // Start modes on the registry.
            Key(@"SYSTEM\CurrentControlSet\Services\KnightTest").SetValue("Start", 3);
            SystemService.SetStartMode("KnightTest", 0);
            Assert.Equal("自动", SystemService.GetServiceStartMode("KnightTest"));
            SystemService.SetStartMode("KnightTest", 2);
            Assert.Equal("禁用", SystemService.GetServiceStartMode("KnightTest"));
            Assert.Equal("未知", SystemService.GetServiceStartMode("NoSuchService"));
            Assert.False(SystemService.SetServiceStartMode("NoSuchService", "手动"));
        }

        [Fact]
        public void SoftwareListFromUninstallEntries()
        {
            string root = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            using (RegistryKey k = Key(root + "KnightA")) { k.SetValue("DisplayName", "Knight A"); k.SetValue("DisplayVersion", "1.2"); }
            using (RegistryKey k = Key(root + "KnightB")) { k.SetValue("DisplayName", "Knight B"); k.SetValue("Publisher", "Cysafen"); }
            Key(root + "KB123").Close();
            SoftwareInfo[] list = Software.GetSoftwareList().Cast<SoftwareInfo>().Where(s => s.Name.StartsWith("Knight")).ToArray();
            Assert.Equal(new[] { "Knight A", "Knight B" }, list.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal("1.2", list.First(s => s.Name == "Knight A").Version);
        }

        [Fact]
        public void PortUsedWhileAListenerHoldsIt()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(CommonCommand.IsPortUsed(port));
            listener.Stop();
            Assert.False(CommonCommand.IsPortUsed(port));
        }

        [Fact]
        public void AccountsThroughNetUser()
        {
            string state = Cmds();
            Assert.True(Account.CreateAccount("Knight_site_1", StringUtility.RandomStr(8), "小骑士创建访问IIS的匿名用户"));
            Assert.False(Account.CreateAccount("Knight_site_1", "x", "again"));
            Assert.Contains("Knight_site_1", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.True(Account.DeleteAccount("Knight_site_1"));
            Assert.False(Account.DeleteAccount(""));
            // Folder ACLs are Windows-only: Mono refuses them and the call reports false.
            Assert.False(Account.SetFolderACL(TestEnv.Root, "BUILTIN\\Users",
                System.Security.AccessControl.FileSystemRights.ReadData, System.Security.AccessControl.AccessControlType.Allow));
            Assert.Equal("1.0.0.0", Cysafen.Knight.Core.Files.FileOpt.GetInstance(typeof(Command).Assembly.Location).GetVersion());
        }

        [Fact]
        public void SecurityOptionsOnTheRegistryAndGuest()
        {
            string state = Cmds();
            string control = @"SYSTEM\CurrentControlSet\Control";
            Key(control + @"\SecurePipeServers\winreg").Close();
            Key(@"SYSTEM\CurrentControlSet\Services\lanmanserver").Close();
            Key(@"SYSTEM\ControlSet001\Services\lanmanserver").Close();
            SecurityOptions o = SecurityOptions.instance;
            // Restoring before the key exists gives the exception's message.
            if (Lm.OpenSubKey(control + @"\Lsa") == null) Assert.NotEqual("True", o.ForbidPZ());
            Assert.Equal("True", o.AllowGuest());
            Assert.Contains("Guest\t\tyes", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.Equal("True", o.ForbidGuest());
            Assert.Contains("Guest\t\tno", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.Equal("True", o.AllowPZ());
            Assert.Equal(1, Val(control + @"\Lsa", "DisableDomainCreds"));
            Assert.Equal("True", o.ForbidPZ());
            Assert.Equal(0, Val(control + @"\Lsa", "DisableDomainCreds"));
            Assert.Equal("True", o.DelGX());
            Assert.Equal("", Val(@"SYSTEM\ControlSet001\Services\lanmanserver\parameters", "NullSessionShares"));
            Assert.Equal("True", o.DelMMGD());
            Assert.Equal("", Val(@"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters", "NullSessionPipes"));
            string winreg = control + @"\SecurePipeServers\winreg\";
            Assert.Equal("True", o.SetPath());
            Assert.Empty((string[])Val(winreg + "AllowedExactPaths", "Machine"));
            Assert.Equal("True", o.RestorePath());
            Assert.Equal(3, ((string[])Val(winreg + "AllowedExactPaths", "Machine")).Length);
            Assert.Equal("True", o.SetChildPath());
            Assert.Empty((string[])Val(winreg + "AllowedPaths", "Machine"));
            Assert.Equal("True", o.RestoreChildPath());
            Assert.Equal(11, ((string[])Val(winreg + "AllowedPaths", "Machine")).Length);
        }

        [Fact]
        public void HelperEncryptionsRoundTrip()
        {
            string text = string.Concat(Enumerable.Repeat("0123456789", 12));
            for (int n = 1; n <= text.Length; n++)
            {
                string plain = text.Substring(0, n);
                Assert.Equal(plain, CustomAlgorithm.Decrypt(CustomAlgorithm.Encrypt(plain)));
            }
            Assert.Equal("密码 pwd", Common.Decrypt(Common.Encrypt("密码 pwd")));
            Assert.Null(Common.Encrypt(""));
        }
    }
}
