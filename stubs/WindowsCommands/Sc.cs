// Stand-in for Windows' sc.exe: "sc create <name> binpath= <path> displayname= <text> start= <mode>" and
// "sc delete <name>", as SystemService issues them. The services are kept in services.txt under StateDir,
// one a line: name, binpath, displayname, start (tab-separated).
// Success is printed as sc.exe prints it, "[SC] CreateService SUCCESS".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        private static string ServicesFile
        {
            get { return Path.Combine(StateDir, "services.txt"); }
        }

        private static List<string> Services()
        {
            return File.Exists(ServicesFile) ? File.ReadAllLines(ServicesFile).ToList() : new List<string>();
        }

        public static int sc_create(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("DESCRIPTION:\n        Creates a service entry in the registry and Service Database.");
                return 1;
            }
            List<string> services = Services();
            if (services.Any(s => s.Split('\t')[0].Equals(args[0], StringComparison.OrdinalIgnoreCase)))
            {
                Console.WriteLine("[SC] CreateService FAILED 1073:\n\nThe specified service already exists.");
                return 1073;
            }
            string[] entry = { args[0], Option(args, "binpath="), Option(args, "displayname="), Option(args, "start=") };
            services.Add(string.Join("\t", entry));
            File.WriteAllLines(ServicesFile, services);
            Console.WriteLine("[SC] CreateService SUCCESS");
            return 0;
        }

        public static int sc_delete(string[] args)
        {
            List<string> services = Services();
            int removed = args.Length == 0 ? 0 : services.RemoveAll(s => s.Split('\t')[0].Equals(args[0], StringComparison.OrdinalIgnoreCase));
            if (removed == 0)
            {
                Console.WriteLine("[SC] OpenService FAILED 1060:\n\nThe specified service does not exist as an installed service.");
                return 1060;
            }
            File.WriteAllLines(ServicesFile, services);
            Console.WriteLine("[SC] DeleteService SUCCESS");
            return 0;
        }

        /// <summary>The word after an sc option such as "binpath=" (sc wants a blank after the "=").</summary>
        private static string Option(string[] args, string name)
        {
            int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : string.Empty;
        }
    }
}
