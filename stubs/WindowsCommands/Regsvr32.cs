// Stand-in for Windows' regsvr32: "regsvr32 [/u] [/s] <file>" as SafeSecurity issues it (/u unregisters
// wshom.ocx / shell32.dll). State under StateDir: regsvr32-unregistered.txt, the files unregistered, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int regsvr32(string[] args)
        {
            bool unregister = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase));
            bool silent = args.Any(a => a.Equals("/s", StringComparison.OrdinalIgnoreCase));
            string file = args.LastOrDefault(a => !a.StartsWith("/"));
            if (file == null)
            {
                Console.WriteLine("To register a module, you must provide a binary name.");
                return 1;
            }
            string state = Path.Combine(StateDir, "regsvr32-unregistered.txt");
            List<string> files = File.Exists(state) ? File.ReadAllLines(state).ToList() : new List<string>();
            files.RemoveAll(f => f.Equals(file, StringComparison.OrdinalIgnoreCase));
            if (unregister)
                files.Add(file);
            File.WriteAllLines(state, files);
            if (!silent)
                Console.WriteLine("{0} in {1} succeeded.", unregister ? "DllUnregisterServer" : "DllRegisterServer", file);
            return 0;
        }
    }
}
