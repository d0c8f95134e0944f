// Stand-in for Windows' shutdown.exe: "shutdown -r -t <seconds>" (SystemManager.Restart) restarts nothing; it
// appends the request to shutdown.txt under StateDir.
using System;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int shutdown(string[] args)
        {
            if (!args.Contains("-r"))
            {
                Console.Error.WriteLine("Usage: shutdown [/i | /l | /s | /r | /g | /a | /p | /h | /e | /o] [/hybrid] [/soft] [/fw] [/f] [/m \\\\computer][/t xxx]");
                return 1;
            }
            File.AppendAllText(Path.Combine(StateDir, "shutdown.txt"), "restart " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
