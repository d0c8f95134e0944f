using System;
using System.IO;
using Xunit;

// The tests share process-wide state (settings files beside the assemblies, the registry, the stand-in's
// state folder), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Knight.Tests
{
    /// <summary>
    /// Test set-up shared by the tests: temporary folders, and the stand-in cmd.exe first on PATH with a fresh
    /// state folder.
    /// </summary>
    internal static class TestEnv
    {
        public static string Root
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Knight.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>A new empty temporary folder.</summary>
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "knight-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Puts the stand-in cmd.exe first on PATH and gives it a fresh state folder, which it returns.</summary>
        public static string UseWindowsCommands()
        {
            string bin = Path.Combine(Path.Combine(Path.Combine(Root, "stubs"), "WindowsCommands"), "bin");
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.StartsWith(bin + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            string state = TempDir();
            Environment.SetEnvironmentVariable("KNIGHT_CMD_STATE", state);
            return state;
        }
    }
}
