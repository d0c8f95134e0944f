// Stand-in for Windows' "netsh firewall": "show opmode", "set opmode mode=ENABLE|DISABLE",
// "add|delete portopening protocol=<p> port=<n> [name=<text>]" and
// "add|delete allowedprogram program=<path> [name=<text> mode=ENABLE]", as Firewall issues them.
// State under StateDir: firewall-opmode.txt (Enable/Disable, Enable at first), firewall-ports.txt
// (protocol, port, name) and firewall-programs.txt (path, name), tab-separated. Success prints "Ok.".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int netsh_firewall(string[] args)
        {
            Func<string, string> value = n => args.Where(a => a.StartsWith(n + "=", StringComparison.OrdinalIgnoreCase))
                                                    .Select(a => a.Substring(n.Length + 1)).FirstOrDefault() ?? string.Empty;
            string verb = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            string what = args.Length > 1 ? args[1].ToLowerInvariant() : string.Empty;
            string opmode = Path.Combine(StateDir, "firewall-opmode.txt");
            if (what == "opmode" && verb == "show")
            {
                string mode = File.Exists(opmode) ? File.ReadAllText(opmode).Trim() : "Enable";
                Console.WriteLine("\nStandard profile configuration (current):\n-------------------------------------------------------------------");
                Console.WriteLine("Operational mode                  = {0}\nException mode                    = Enable\n", mode);
                return 0;
            }
            if (what == "opmode" && verb == "set" && (value("mode").ToUpperInvariant() == "ENABLE" || value("mode").ToUpperInvariant() == "DISABLE"))
            {
                File.WriteAllText(opmode, value("mode").ToUpperInvariant() == "ENABLE" ? "Enable" : "Disable");
                Console.WriteLine("Ok.\n");
                return 0;
            }
            // A rule is keyed by protocol and port, or by program path.
            string file, key, entry;
            // Unlike netsh firewall, which requires name= for both rule kinds and a port from 1 to
            // 65535, this stub accepts a missing name and any port text. An add also silently
            // replaces an existing rule with the same key.
            if (what == "portopening")
            {
                file = "firewall-ports.txt";
                key = value("protocol").ToUpperInvariant() + "\t" + value("port") + "\t";
                entry = key + value("name");
            }
            else if (what == "allowedprogram")
            {
                file = "firewall-programs.txt";
                key = value("program") + "\t";
                entry = key + value("name");
            }
            else
            {
                Console.WriteLine("The following command was not found: firewall {0}.", string.Join(" ", args));
                return 1;
            }
            file = Path.Combine(StateDir, file);
            List<string> rules = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
            int removed = rules.RemoveAll(r => r.StartsWith(key, StringComparison.OrdinalIgnoreCase));
            if (verb == "add")
            {
                rules.Add(entry);
            }
            else if (verb != "delete" || removed == 0)
            {
                Console.WriteLine(verb == "delete" ? "The system cannot find the file specified.\n" : "The following command was not found: firewall {0}.", string.Join(" ", args));
                return 1;
            }
            File.WriteAllLines(file, rules);
            Console.WriteLine("Ok.\n");
            return 0;
        }
    }
}
