/*
 * Runs the KnightServer assembly's entry point in-process with command-line switches and captures
 * what it writes to the console. The tests check that port and IP-limit settings are stored in
 * KnightServer.cfg next to that assembly and are shown again by -s and -h. The constructor saves
 * and deletes the cfg so every test starts from defaults, and Dispose puts it back.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// KnightServer 的控制台设置（-h -s -p -l），通过 Program.Main 运行。
    /// </summary>
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// The cfg path comes from the location of the loaded assembly, not from the test's working
        /// directory, so it must be built from a type in that assembly.
        /// </summary>
        private readonly string _cfg = Path.Combine(Path.GetDirectoryName(typeof(Cysafen.Knight.KnightServer.Config).Assembly.Location), "KnightServer.cfg");
        private readonly string _saved;

        public ConsoleTests()
        {
            // Null records that no cfg existed, so Dispose deletes the file instead of rewriting
            // it.
            _saved = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
            File.Delete(_cfg);
        }

        public void Dispose()
        {
            if (_saved == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _saved);
        }

        /// <summary>
        /// Invokes the assembly's declared EntryPoint, passing args as its one string[] parameter.
        /// Console.Out is restored in finally even if Main throws, so later tests still write to
        /// the real console.
        /// </summary>
        internal static string Run(params string[] args)
        {
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(Cysafen.Knight.KnightServer.Config).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        [Fact]
        public void SettingsAreStoredAndShown()
        {
            string set = Run("-p8080", "-l127.0.0.2");
            Assert.Contains("Set PortNumber Success!", set);
            Assert.Contains("Set LimitIP Success!", set);

            string shown = Run("-s");
            Assert.Contains("LimitIP:127.0.0.2", shown);
            Assert.Contains("PortNum:8080", shown);
            Assert.Contains("-p[portNum]", Run("-h"));
        }

        [Fact]
        public void BadPortAndEmptyIpFail()
        {
            Assert.Contains("Set PortNumber Failure!", Run("-pabc"));
            Assert.Contains("Set PortNumber Failure!", Run("-p0"));
            Assert.Contains("Set LimitIP Failure!", Run("-l"));
            string shown = Run("-s");
            // Every -l and -p here is rejected, so nothing is stored. LimitIP then prints empty,
            // with the label followed straight by a newline, and the port shown is 52188.
            Assert.Contains("LimitIP:" + Environment.NewLine, shown);
            Assert.Contains("PortNum:52188", shown);
        }
    }
}
