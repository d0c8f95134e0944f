// Stand-in for Windows' cmd.exe (not the real shell): `cmd.exe /c <command line>` carries out only the
// Windows commands that the project issues, keeping their state in files under the folder that the
// environment variable KNIGHT_CMD_STATE names (default: <temp>/knight-cmd). Put its bin folder first on
// PATH and Mono's Process.Start("cmd.exe", ...) runs it.
//
// Each command is a static method `int name(string[] args)` of the partial class Commands (one file a
// command); "netsh firewall ..." looks for netsh_firewall before netsh.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace WindowsCommands
{
    public static partial class Commands
    {
        /// <summary>The folder holding the commands' state files.</summary>
        public static string StateDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("KNIGHT_CMD_STATE");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "knight-cmd");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length < 2 || !args[0].Equals("/c", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: cmd /c <command>");
                return 1;
            }
            // The command line arrives split by Mono, its quotes taken off; join it back (quoting the words that
            // hold blanks) and split it the Windows way.
            List<string> words = Split(string.Join(" ", Array.ConvertAll(args, a => a.Length == 0 || a.IndexOf(' ') >= 0 ? "\"" + a + "\"" : a), 1, args.Length - 1));
            if (words.Count == 0)
                return 0;
            string name = Path.GetFileNameWithoutExtension(words[0]).ToLowerInvariant();
            MethodInfo method = null;
            int skip = 1;
            if (words.Count > 1)
            {
                method = Find(name + "_" + words[1].ToLowerInvariant());
                if (method != null)
                    skip = 2;
            }
            if (method == null)
                method = Find(name);
            if (method == null)
            {
                Console.Error.WriteLine("'{0}' is not recognized as an internal or external command,", words[0]);
                return 1;
            }
            return (int)method.Invoke(null, new object[] { words.GetRange(skip, words.Count - skip).ToArray() });
        }

        private static MethodInfo Find(string name)
        {
            return typeof(Commands).GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string[]) }, null);
        }

        /// <summary>Splits a command line on blanks; double quotes group words and are removed.</summary>
        internal static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
