/*
 * Runs InService's and SecService's hardening jobs: firewall ports, COM component removal,
 * registry settings, cacls folder rights, audit policy and the security log. The tests check the
 * returned messages, the registry, and the files the commands recorded under the folder from
 * TestEnv.UseWindowsCommands. Key creates the registry keys a job expects and remembers the
 * topmost one it had to create, so Dispose removes only what the test added and keeps keys that
 * existed before. The fields are per instance, so every test gets a fresh state folder and fresh
 * services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysafen.Knight.Core.Security;
using Cysafen.Knight.InnerService;
using Microsoft.Win32;
using Reg = Microsoft.Win32.Registry;
using Xunit;

namespace Knight.Tests
{
    // InService's hardening jobs and SecService's through their web methods.
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Pairs are inserted at the front, so Dispose deletes them in reverse order of creation.
        /// </summary>
        private readonly List<KeyValuePair<RegistryKey, string>> _keys = new List<KeyValuePair<RegistryKey, string>>();
        private readonly string _state = TestEnv.UseWindowsCommands();
        private readonly InService _in = new InService();
        private readonly SecService _sec = new SecService();

        public void Dispose()
        {
            // With false, a key that a job already removed, such as a ProgID, causes no exception.
            foreach (KeyValuePair<RegistryKey, string> key in _keys) key.Key.DeleteSubKeyTree(key.Value, false);
            Directory.Delete(_state, true);
        }

        // Makes the key; Dispose deletes the topmost key that was missing.
        private void Key(RegistryKey root, string path)
        {
            string[] parts = path.Split('\\');
            // Walks the path one prefix at a time. For 'A\B\C' with only 'A' present, 'A\B' is the
            // first missing prefix and is recorded, and deleting its tree later removes C as well.
            for (int i = 1; i <= parts.Length; i++)
                using (RegistryKey k = root.OpenSubKey(string.Join("\\", parts, 0, i)))
                    if (k == null) { _keys.Insert(0, new KeyValuePair<RegistryKey, string>(root, string.Join("\\", parts, 0, i))); break; }
            root.CreateSubKey(path).Close();
        }

        /// <summary>
        /// Opens read-only; the tests create the key first, since a null key would throw here.
        /// </summary>
        private static object Val(string path, string name) { using (RegistryKey k = Reg.LocalMachine.OpenSubKey(path)) return k.GetValue(name); }

        private string State(string file) { return File.ReadAllText(Path.Combine(_state, file)); }

        [Fact]
        public void FirewallPortsAddedAndDeleted()
        {
            // Added ports are recorded as protocol, port and name separated by tabs.
            Assert.Equal("已向防火墙添加端口8080(UDP)", _in.NetFwAddPorts("knight test", 8080, "UDP"));
            Assert.Contains("UDP\t8080\tknight test", State("firewall-ports.txt"));
            Assert.Equal("已从防火墙删除端口8080(UDP)", _in.NetFwDelApps(8080, "UDP"));
            // Deleting the same port again fails with a message rather than an exception.
            Assert.StartsWith("删除端口失败：", _in.NetFwDelApps(8080, "UDP"));
        }

        [Fact]
        public void ComponentsUnregisteredAndProgIdsRemoved()
        {
            // Creates the ProgID keys the jobs delete; WScript.Shell.1 checks that the versioned
            // ProgID is removed too.
            foreach (string id in new[] { "WScript.Shell", "WScript.Shell.1", "Shell.Application" }) Key(Reg.ClassesRoot, id);
            Assert.Equal("已删除组件WScript.Shell", _in.DelWscript());
            Assert.Equal("已删除组件Shell.Application", _in.Delhell());
            Assert.Null(Reg.ClassesRoot.OpenSubKey("WScript.Shell.1"));
            Assert.Null(Reg.ClassesRoot.OpenSubKey("Shell.Application"));
            // The regsvr32 unregistrations are recorded one file per line, in call order.
            Assert.Equal("wshom.ocx\nshell32.dll\n", State("regsvr32-unregistered.txt"));
        }

        [Fact]
        public void RegistryHardening()
        {
            string netbt = @"SYSTEM\CurrentControlSet\Services\NetBT\Parameters", lanman = @"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters";
            // The Tcpip_{KNIGHT-TEST} key gives Close139 an interface under NetBT to set
            // NetbiosOptions on.
            string[] keys = { netbt + @"\Interfaces\Tcpip_{KNIGHT-TEST}", lanman, @"SOFTWARE\Microsoft\Ole" };
            foreach (string key in keys) Key(Reg.LocalMachine, key);
            Assert.Equal("已关闭445端口，重启后生效", _in.Close445());
            Assert.Equal("已关闭139端口", _in.Close139());
            Assert.Equal("已禁用DCOM，重启后生效", _in.DisableDcom());
            Assert.Equal("已禁用默认共享，重启后生效", _in.ProShare());
            // The values are DWORDs except EnableDCOM, which is the string "N".
            Assert.Equal(0, Val(netbt, "SMBDeviceEnabled"));
            Assert.Equal(2, Val(keys[0], "NetbiosOptions"));
            Assert.Equal("N", Val(keys[2], "EnableDCOM"));
            Assert.Equal(0, Val(lanman, "AutoShareWks"));
            Assert.Equal(0, Val(lanman, "AutoShareServer"));
        }

        [Fact]
        public void DiskAccessOnCacls()
        {
            string disk = TestEnv.TempDir();
            Assert.Equal("已设置磁盘" + disk + "的权限", _in.Diskaccess(disk, "R"));
            Assert.Equal(disk + "\tEveryone\tR\n", State("cacls.txt"));
            // An unknown right such as X surfaces the cacls error text, and a missing drive is
            // reported without a cacls call.
            Assert.Equal("设置磁盘权限失败：Invalid arguments.", _in.Diskaccess(disk, "X"));
            Assert.Equal("磁盘Q不存在", _in.Diskaccess("Q", "R"));
            Directory.Delete(disk);
        }

        [Fact]
        public void SystemFoldersForAdministratorsOnlyInAThread()
        {
            string drive = TestEnv.TempDir(), docs = Path.Combine(drive, "Documents and Settings"), repair = Path.Combine(drive, "Windows", "repair");
            Directory.CreateDirectory(docs);
            Directory.CreateDirectory(repair);
            string[] saved = { Environment.GetEnvironmentVariable("SystemDrive"), Environment.GetEnvironmentVariable("SystemRoot") };
            Environment.SetEnvironmentVariable("SystemDrive", drive);
            Environment.SetEnvironmentVariable("SystemRoot", Path.Combine(drive, "Windows"));
            try
            {
                string name = _sec.sysDir();
                // sysDir returns a name for the background job. The loop polls up to 100 times at
                // 50 ms until GetMsg for that name holds the completion text.
                for (int i = 0; i < 100 && !_sec.GetMsg(name).Contains("完成"); i++) Thread.Sleep(50);
                Assert.Equal("系统目录权限设置完成，共设置2个目录", _sec.GetMsg(name));
                // Grants Administrators and SYSTEM full control on the drive itself; the recorded
                // order shows these entries following the two folders set by the job.
                _sec.SetDirAdministrator(drive);
                Assert.Equal(docs + "\tAdministrators\tF\n" + docs + "\tSYSTEM\tF\n" + repair + "\tAdministrators\tF\n" + repair + "\tSYSTEM\tF\n"
                    + drive + "\tAdministrators\tF\n" + drive + "\tSYSTEM\tF\n", State("cacls.txt"));
                // A missing folder gives false.
                Assert.False(FileSecurityOper.setAdminACLByPath(Path.Combine(drive, "missing")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemDrive", saved[0]);
                Environment.SetEnvironmentVariable("SystemRoot", saved[1]);
                Directory.Delete(drive, true);
            }
        }

        [Fact]
        public void SecurityLogAndAuditPolicy()
        {
            string file = Path.Combine(Cysafen.Knight.Entity.Logs.LogPath, "Security.log");
            // Deleting the log first makes GetLogs start from empty.
            File.Delete(file);
            Assert.Equal(string.Empty, _sec.GetLogs());
            _sec.AppendLog("添加IP白名单");
            _sec.AppendLog("删除IP安全策略");
            // Each entry is two leading fields without spaces followed by the text, one line per
            // entry, in the order appended.
            Assert.Matches(@"^\S+ \S+ 添加IP白名单\r?\n\S+ \S+ 删除IP安全策略\r?\n$", _sec.GetLogs());
            File.Delete(file);
            Assert.True(_in.SetAuditPolicy());
            // The template passed to secedit sets AuditLogonEvents = 3.
            Assert.Contains("AuditLogonEvents = 3", State("secedit-audit.txt"));
        }
    }
}
