// Stand-in for Windows' regsvr32: "regsvr32 /u /s <file>" as SafeSecurity issues it (unregisters wshom.ocx /
// shell32.dll, silently). State under StateDir: regsvr32-unregistered.txt, the files unregistered, one a line.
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
            if (args.Length != 3 || !args[0].Equals("/u", StringComparison.OrdinalIgnoreCase) || !args[1].Equals("/s", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("To register a module, you must provide a binary name.");
                return 1;
            }
            string state = Path.Combine(StateDir, "regsvr32-unregistered.txt");
            List<string> files = File.Exists(state) ? File.ReadAllLines(state).ToList() : new List<string>();
            files.RemoveAll(f => f.Equals(args[2], StringComparison.OrdinalIgnoreCase));
            files.Add(args[2]);
            File.WriteAllLines(state, files);
            return 0;
        }
    }
}
