/*
 * Exercises the service's system jobs: admin login, per-thread messages, system info, remote
 * desktop, firewall, processes, services, installed software, disks and ports, accounts, security
 * registry options and the helper ciphers. Results are checked against HKLM, the config file, or
 * text records written to the state directory that TestEnv.UseWindowsCommands returns. Each
 * instance saves and deletes KnightConfig.xml in its constructor. Dispose restores that file,
 * deletes the registry keys the test created and removes the directories it registered.
 */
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
using Cysafen.Knight.Core.System;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Cysafen.Knight.InnerService.Helper;
using Crypto = Cysafen.Knight.InnerService.Helper.Common;
using Microsoft.Win32;
using Xunit;

namespace Knight.Tests
{
    // InService's system jobs through its web methods; core calls no web method makes, directly.
    public class SystemTests : IDisposable
    {
        /// <summary>
        /// Topmost registry paths created by Key, newest first. Deleting each tree removes
        /// everything the test added beneath it.
        /// </summary>
        private readonly List<string> _keys = new List<string>();
        /// <summary>
        /// Directories Dispose deletes recursively: state directories from Cmds and the process
        /// test's temp directory.
        /// </summary>
        private readonly List<string> _dirs = new List<string>();
        private readonly string _cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config/KnightConfig.xml");
        /// <summary>
        /// Null means no config existed before the test, so Dispose deletes rather than rewrites.
        /// </summary>
        private readonly string _savedCfg;
        private static readonly RegistryKey Lm = Microsoft.Win32.Registry.LocalMachine;
        private readonly InService _svc = new InService();

        public SystemTests()
        {
            _savedCfg = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            // Each test starts with no config at all, so, for example, no admin account exists
            // yet.
            File.Delete(_cfg);
        }

        public void Dispose()
        {
            if (_savedCfg == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _savedCfg);
            // Passing false means a key that is already gone is not an error.
            foreach (string key in _keys) Lm.DeleteSubKeyTree(key, false);
            foreach (string dir in _dirs) Directory.Delete(dir, true);
        }

        // A key under HKLM, created when missing; Dispose deletes the topmost key it created.
        private RegistryKey Key(string path)
        {
            string[] parts = path.Split('\\');
            // Walks the path's prefixes from the root. For A\B\C where A exists but A\B does not,
            // it records A\B and stops, since every deeper key will be new as well.
            for (int i = 1; i <= parts.Length; i++)
            {
                string p = string.Join("\\", parts, 0, i);
                using (RegistryKey k = Lm.OpenSubKey(p))
                    if (k == null) { _keys.Insert(0, p); break; }
            }
            // CreateSubKey also opens an existing key writable. The caller owns the returned key.
            return Lm.CreateSubKey(path);
        }

        /// <summary>
        /// Gives the raw registry value: a DWORD comes back as int and a multi-string as string[],
        /// which the casts and comparisons below depend on.
        /// </summary>
        private static object Val(string path, string name) { using (RegistryKey k = Lm.OpenSubKey(path)) return k.GetValue(name); }

        /// <summary>
        /// The fake commands leave their records in the returned directory, which is registered for
        /// deletion.
        /// </summary>
        private string Cmds() { string state = TestEnv.UseWindowsCommands(); _dirs.Add(state); return state; }

        [Fact]
        public void AdminLoginFailsUntilAdminEditSavedTheAccount()
        {
            // The constructor deleted the config, so no account can match yet.
            Assert.False(_svc.AdminLogin("admin", "s3cret"));
            Assert.True(_svc.AdminEdit("admin", "s3cret"));
            Assert.True(_svc.AdminLogin("admin", "s3cret"));
            Assert.False(_svc.AdminLogin("admin", "wrong"));
            // The saved password must not appear as plain text in the config.
            Assert.DoesNotContain("s3cret", File.ReadAllText(_cfg));
        }

        [Fact]
        public void ThreadMessagesAreKeptByThreadName()
        {
            // A fresh GUID name keeps this thread's message apart from any other test's.
            Thread t = new Thread(() => GlobalEvent.SetMsg("正在添加站点信息")) { Name = Guid.NewGuid().ToString() };
            t.Start();
            t.Join();
            // Read after Join, so the message is already stored under the thread's name.
            Assert.Equal("正在添加站点信息", _svc.GetMsg(t.Name));
            Assert.Equal("正在添加站点信息", _svc.GlobalMsg());
            _svc.ClearMsg(t.Name);
            // A cleared name reads as an empty string, not null.
            Assert.Equal(string.Empty, _svc.GetMsg(t.Name));
        }

        [Fact]
        public void SysInfoAndReboot()
        {
            SystemInformation info = _svc.SysInfo();
            Assert.Equal(Environment.MachineName, info.MachineName);
            Assert.True(info.ProcessorCount > 0 && info.PhysicalMemory > 0 && info.OSVersion.Length > 0);
            string state = Cmds();
            _svc.SystemReboot();
            // The reboot goes through the shutdown command, whose record line starts with restart.
            Assert.StartsWith("restart", File.ReadAllText(Path.Combine(state, "shutdown.txt")));
        }

        [Fact]
        public void RemoteDesktopPortAndSwitchOnTheRegistry()
        {
            string ts = @"SYSTEM\CurrentControlSet\Control\Terminal Server";
            // On a host without the Terminal Server key, the port reads 0 and editing it fails.
            // The keys are then created below.
            if (Lm.OpenSubKey(ts) == null)
            {
                Assert.Equal(0, _svc.RemoteDesktopPort());
                Assert.False(_svc.RemoteDesktopPortEdt(3390));
            }
            // 1 denies connections, which is why RemoteDesktopState is false until
            // RemoteDesktopConfig(true).
            Key(ts).SetValue("fDenyTSConnections", 1);
            Key(ts + @"\WinStations\RDP-Tcp").SetValue("PortNumber", 3389);
            Assert.True(_svc.RemoteDesktopPortEdt(13389));
            Assert.Equal(13389, _svc.RemoteDesktopPort());
            Assert.False(_svc.RemoteDesktopState());
            Assert.True(_svc.RemoteDesktopConfig(true));
            Assert.True(_svc.RemoteDesktopState());
        }

        [Fact]
        public void FirewallModePortsAndPrograms()
        {
            // Only the command setup is needed here; the state directory is not read.
            Cmds();
            Assert.True(_svc.FirewallEnable());
            _svc.FirewallConfig(false);
            Assert.False(_svc.FirewallEnable());
            // Adding and then removing the same port rule both report success.
            Assert.True(_svc.FirewallPortRuleConfig(8080, true));
            Assert.True(_svc.FirewallPortRuleConfig(8080, false));
            Assert.True(_svc.FirewallApplicationRuleConfig(@"C:\Program Files\my app.exe", true));
            Assert.True(_svc.FirewallApplicationRuleConfig(@"C:\Program Files\my app.exe", false));
            // Removing a program rule that was never added reports false.
            Assert.False(_svc.FirewallApplicationRuleConfig(@"C:\none.exe", false));
        }

        [Fact]
        public void ProcessListKillAndRestart()
        {
            // Copying sleep under a unique name lets the name filter see only the two processes
            // started here.
            string dir = TestEnv.TempDir(), exe = Path.Combine(dir, "knightsleep");
            _dirs.Add(dir);
            File.Copy("/bin/sleep", exe);
            Process first = Process.Start(exe, "60"), second = Process.Start(exe, "60");
            // Gives both processes time to appear in the process list.
            Thread.Sleep(300);
            ProcessInfo[] mine = _svc.ProcList().Cast<ProcessInfo>().Where(p => p.ProcessName == "knightsleep").ToArray();
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(i => i), mine.Select(p => p.PID).OrderBy(i => i));
            Assert.True(SystemProcess.ExistProcess("knightsleep"));
            Assert.Equal(exe, SystemProcess.GetPathByName("knightsleep"));
            Assert.True(_svc.ProcKill(first.Id));
            Assert.True(first.WaitForExit(5000));
            // The first process has exited, so killing its PID again fails.
            Assert.False(_svc.ProcKill(first.Id));
            Assert.True(SystemProcess.Kill("knightsleep"));
            Assert.True(second.WaitForExit(5000));
            // With no process left by that name, a restart fails and the path lookup gives null.
            Assert.False(SystemProcess.ReStartProcess("knightsleep"));
            Assert.Null(SystemProcess.GetPathByName("knightsleep"));
        }

        [Fact]
        public void ServicesCreateDeleteAndStartModes()
        {
            string state = Cmds();
            // sc create runs; the start after it needs ServiceController.
            Record.Exception(() => SystemService.CreateService("KnightTest", @"C:\Knight\svc.exe", "Knight test"));
            // A record line holds tab-separated name, path, description and start type.
            Assert.Contains("KnightTest\tC:\\Knight\\svc.exe\tKnight test\tauto", File.ReadAllText(Path.Combine(state, "services.txt")));
            Assert.False(SystemService.CreateService("KnightTest", "x", "again"));
            // The service key gets Start 3 so each mode change below is visible.
            Key(@"SYSTEM\CurrentControlSet\Services\KnightTest").SetValue("Start", 3);
            SystemService.SetStartMode("KnightTest", 0);
            Assert.Equal("自动", SystemService.GetServiceStartMode("KnightTest"));
            SystemService.SetStartMode("KnightTest", 2);
            Assert.Equal("禁用", SystemService.GetServiceStartMode("KnightTest"));
            // An unrecognised mode string is refused and the stored mode stays as it was.
            Assert.False(SystemService.SetServiceStartMode("KnightTest", "boot"));
            Assert.Equal("禁用", SystemService.GetServiceStartMode("KnightTest"));
            // A service with no key gives a fixed label instead of throwing.
            Assert.Equal("未知", SystemService.GetServiceStartMode("NoSuchService"));
            Assert.False(SystemService.SetServiceStartMode("NoSuchService", "手动"));
        }

        [Fact]
        public void SoftwareListFromUninstallEntries()
        {
            string root = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            // KnightA has a version and KnightB a publisher, so each optional value is read where
            // present.
            using (RegistryKey k = Key(root + "KnightA")) { k.SetValue("DisplayName", "Knight A"); k.SetValue("DisplayVersion", "1.2"); }
            using (RegistryKey k = Key(root + "KnightB")) { k.SetValue("DisplayName", "Knight B"); k.SetValue("Publisher", "Cysafen"); }
            // KB123 has no values at all. Name is used in StartsWith below, so the list must not
            // give this entry a null name.
            Key(root + "KB123").Close();
            SoftwareInfo[] list = _svc.OsSoftList().Cast<SoftwareInfo>().Where(s => s.Name.StartsWith("Knight")).ToArray();
            Assert.Equal(new[] { "Knight A", "Knight B" }, list.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal("1.2", list.First(s => s.Name == "Knight A").Version);
        }

        [Fact]
        public void DiskChartAndUsedPort()
        {
            // One drive object with single-quoted fields. Sizes may contain only digits and dots.
            string drive = @"\{'DriveFormat':'[^']*','Name':'[^']+','TotalFreeSpace':[\d.]+,'TotalSize':[\d.]+,'VolumeLabel':'[^']+'\}";
            Assert.Matches("^\\[" + drive + "(," + drive + ")*\\]$", _svc.GetDiskUsedChart());
            // A comma-decimal culture writes the sizes the same way.
            global::System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, which the [\d.]+ pattern would reject if the
            // sizes followed the thread culture.
            Thread.CurrentThread.CurrentCulture = new global::System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Matches("^\\[" + drive + "(," + drive + ")*\\]$", _svc.GetDiskUsedChart());
            }
            finally
            {
                // Put back so the changed culture does not leak to later work on this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Port 0 makes the OS pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(_svc.IsUsedPort(port));
            listener.Stop();
            // Once the listener stops, the same port is reported free.
            Assert.False(_svc.IsUsedPort(port));
        }

        [Fact]
        public void AccountsThroughNetUser()
        {
            string state = Cmds();
            // A random 8-character password; only the account name is checked afterwards.
            Assert.True(Account.CreateAccount("Knight_site_1", StringUtility.RandomStr(8), "小骑士创建访问IIS的匿名用户"));
            Assert.False(Account.CreateAccount("Knight_site_1", "x", "again"));
            Assert.Contains("Knight_site_1", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.True(Account.DeleteAccount("Knight_site_1"));
            // An empty account name makes deletion return false.
            Assert.False(Account.DeleteAccount(""));
            // Folder ACLs are Windows-only: Mono refuses them and the call reports false.
            Assert.False(Account.SetFolderACL(TestEnv.Root, "BUILTIN\\Users",
                System.Security.AccessControl.FileSystemRights.ReadData, System.Security.AccessControl.AccessControlType.Allow));
        }

        [Fact]
        public void SecurityOptionsOnTheRegistryAndGuest()
        {
            string state = Cmds(), control = @"SYSTEM\CurrentControlSet\Control", winreg = control + @"\SecurePipeServers\winreg";
            // The winreg and lanmanserver keys are created first so the calls below have parents
            // to write under.
            Key(winreg).Close();
            Key(@"SYSTEM\CurrentControlSet\Services\lanmanserver").Close();
            // Before the key exists the call gives the exception's message.
            if (Lm.OpenSubKey(control + @"\Lsa") == null) Assert.NotEqual("True", _svc.ForbidPZ());
            Assert.Equal("True", _svc.AllowGuest());
            // The Guest record in users.txt flips its active column from yes to no between the two
            // calls.
            Assert.Contains("Guest\t\tyes", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.Equal("True", _svc.ForbidGuest());
            Assert.Contains("Guest\t\tno", File.ReadAllText(Path.Combine(state, "users.txt")));
            Assert.Equal("True", _svc.AllowPZ());
            // AllowPZ writes 1 to DisableDomainCreds, and ForbidPZ writes 0.
            Assert.Equal(1, Val(control + @"\Lsa", "DisableDomainCreds"));
            Assert.Equal("True", _svc.ForbidPZ());
            Assert.Equal(0, Val(control + @"\Lsa", "DisableDomainCreds"));
            Assert.Equal("True", _svc.DelGX());
            // Deleting shares leaves an empty multi-string rather than removing the value.
            Assert.Empty((string[])Val(@"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters", "NullSessionShares"));
            Assert.Equal("True", _svc.DelMMGD());
            Assert.Empty((string[])Val(@"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters", "NullSessionPipes"));
            Assert.Equal("True", _svc.SetPath());
            Assert.Empty((string[])Val(winreg + @"\AllowedExactPaths", "Machine"));
            Assert.Equal("True", _svc.RestorePath());
            // Restoring writes back a fixed list of three exact paths; the child paths below get
            // eleven.
            Assert.Equal(3, ((string[])Val(winreg + @"\AllowedExactPaths", "Machine")).Length);
            Assert.Equal("True", _svc.SetChildPath());
            Assert.Empty((string[])Val(winreg + @"\AllowedPaths", "Machine"));
            Assert.Equal("True", _svc.RestoreChildPath());
            Assert.Equal(11, ((string[])Val(winreg + @"\AllowedPaths", "Machine")).Length);
        }

        [Fact]
        public void HelperEncryptionsRoundTrip()
        {
            // 120 characters, so every length from 1 to 120 is round-tripped and any
            // length-dependent padding path is covered.
            string text = string.Concat(Enumerable.Repeat("0123456789", 12));
            for (int n = 1; n <= text.Length; n++)
                Assert.Equal(text.Substring(0, n), CustomAlgorithm.Decrypt(CustomAlgorithm.Encrypt(text.Substring(0, n))));
            Assert.Equal("密码 pwd", Crypto.Decrypt(Crypto.Encrypt("密码 pwd")));
            // Empty input encrypts to null, not to an empty string.
            Assert.Null(Crypto.Encrypt(""));
        }
    }
}
