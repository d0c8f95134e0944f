// Stand-in for Windows' shutdown.exe: "shutdown -r|-s [-t <seconds>]" (SystemManager.Restart) restarts or
// shuts down nothing; it appends the request to shutdown.txt under StateDir.
using System;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int shutdown(string[] args)
        {
            string kind = args.Any(a => a == "-r" || a == "/r") ? "restart" : args.Any(a => a == "-s" || a == "/s") ? "shutdown" : null;
            if (kind == null)
            {
                Console.Error.WriteLine("Usage: shutdown [/i | /l | /s | /r | /g | /a | /p | /h | /e | /o] [/hybrid] [/soft] [/fw] [/f] [/m \\\\computer][/t xxx]");
                return 1;
            }
            File.AppendAllText(Path.Combine(StateDir, "shutdown.txt"), kind + " " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
