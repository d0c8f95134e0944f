// Stand-in for Windows' cacls: "cacls <path> [/T] /E [/C] [/G user:perm ...] [/P user:perm ...] [/R user ...]"
// as SafeSecurity.Diskaccess and FileSecurityOper issue it (edits only). The path must exist (a Linux path
// here). State under StateDir: cacls.txt, one "path<TAB>user<TAB>perm" line an entry. Success prints
// "processed dir: <path>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int cacls(string[] args)
        {
            if (args.Length == 0 || !Directory.Exists(args[0]) && !File.Exists(args[0]))
            {
                Console.WriteLine("The system cannot find the path specified.");
                return 2;
            }
            string path = args[0];
            string state = Path.Combine(StateDir, "cacls.txt");
            List<string[]> acl = File.Exists(state) ? File.ReadAllLines(state).Select(l => l.Split('\t')).ToList() : new List<string[]>();
            string mode = null;
            foreach (string arg in args.Skip(1))
            {
                if (arg.StartsWith("/"))
                {
                    mode = arg.ToUpperInvariant();
                    continue;
                }
                string[] entry = arg.Split(':');
                bool grant = mode == "/G" || mode == "/P";
                string perm = entry.Length == 2 ? entry[1].ToUpperInvariant() : null;
                bool valid = grant ? perm != null && perm.Length == 1 && (mode == "/P" ? "NRWCF" : "RWCF").Contains(perm)
                                   : mode == "/R" && entry.Length == 1;
                if (!valid)
                {
                    Console.WriteLine("Invalid arguments.");
                    return 87;
                }
                acl.RemoveAll(e => e[0] == path && e[1].Equals(entry[0], StringComparison.OrdinalIgnoreCase));
                if (grant)
                    acl.Add(new[] { path, entry[0], perm });
            }
            File.WriteAllLines(state, acl.Select(e => string.Join("\t", e)));
            Console.WriteLine("processed dir: {0}", path);
            return 0;
        }
    }
}
