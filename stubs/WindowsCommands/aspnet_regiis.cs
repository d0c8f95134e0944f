// Stand-in for aspnet_regiis.exe (the ASP.NET IIS registration tool under %windir%\Microsoft.NET\Framework\<version>):
// "-s PATH" / "-sn PATH" register the script maps at an IIS metabase path (recursively / not). The stand-in
// notes each call in aspnet_regiis.txt under the state folder and answers as the tool does.
using System;
using System.IO;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int aspnet_regiis(string[] args)
        {
            if (args.Length < 2 || (args[0] != "-s" && args[0] != "-sn"))
            {
                Console.WriteLine("An error has occurred: unknown option.");
                return 1;
            }
            File.AppendAllText(Path.Combine(StateDir, "aspnet_regiis.txt"), string.Join(" ", args) + Environment.NewLine);
            Console.WriteLine("Start registering ASP.NET scriptmap at {0}.", args[1]);
            Console.WriteLine("Finished registering ASP.NET scriptmap at {0}.", args[1]);
            return 0;
        }
    }
}
