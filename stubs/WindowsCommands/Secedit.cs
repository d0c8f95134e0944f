// Stand-in for Windows' secedit: "secedit /configure /db <sdb> /cfg <inf> /areas SECURITYPOLICY /quiet" as
// AuditPolicy issues it. The [Event Audit] lines of the template (UTF-16, as secedit templates are) go to
// StateDir/secedit-audit.txt, one "Name = value" a line.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int secedit(string[] args)
        {
            int cfg = Array.FindIndex(args, a => a.Equals("/cfg", StringComparison.OrdinalIgnoreCase));
            if (!args.Any(a => a.Equals("/configure", StringComparison.OrdinalIgnoreCase)) || cfg < 0 || cfg + 1 >= args.Length
                || !File.Exists(args[cfg + 1]))
            {
                Console.WriteLine("The parameter is incorrect.");
                return 1;
            }
            string[] lines = File.ReadAllLines(args[cfg + 1], Encoding.Unicode);
            File.WriteAllLines(Path.Combine(StateDir, "secedit-audit.txt"),
                lines.SkipWhile(l => l.Trim() != "[Event Audit]").Skip(1).TakeWhile(l => !l.StartsWith("[")));
            Console.WriteLine("The task has completed successfully.");
            Console.WriteLine("See log %windir%\\security\\logs\\scesrv.log for detail info.");
            return 0;
        }
    }
}
