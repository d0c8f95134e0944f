// Stand-in for Windows' "net user": "net user <name> <password> /add [/comment:<text>]",
// "net user <name> /delete" and "net user <name> /active:yes|no", as Account and SecurityOptions issue them.
// The accounts are kept in users.txt under StateDir, one a line: name, password, active, comment
// (tab-separated); the built-in Guest account is there from the start, inactive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsCommands
{
    public static partial class Commands
    {
        public static int net_user(string[] args)
        {
            string file = Path.Combine(StateDir, "users.txt");
            List<string> users = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string> { "Guest\t\tno\tBuilt-in account for guest access" };
            string[] words = args.Where(a => !a.StartsWith("/")).ToArray();
            string[] options = args.Where(a => a.StartsWith("/")).ToArray();
            int index = words.Length == 0 ? -1 : users.FindIndex(u => u.Split('\t')[0].Equals(words[0], StringComparison.OrdinalIgnoreCase));
            bool add = options.Any(o => o.Equals("/add", StringComparison.OrdinalIgnoreCase));
            string comment = options.Where(o => o.StartsWith("/comment:", StringComparison.OrdinalIgnoreCase)).Select(o => o.Substring(9)).FirstOrDefault() ?? string.Empty;
            string active = options.Where(o => o.StartsWith("/active:", StringComparison.OrdinalIgnoreCase)).Select(o => o.Substring(8).ToLowerInvariant()).FirstOrDefault();
            if (add && words.Length > 0)
            {
                if (index >= 0)
                {
                    Console.Error.WriteLine("The account already exists.");
                    return 2;
                }
                users.Add(string.Join("\t", words[0], words.Length > 1 ? words[1] : string.Empty, "yes", comment));
            }
            else if (index < 0)
            {
                Console.Error.WriteLine("The user name could not be found.");
                return 2;
            }
            else if (options.Any(o => o.Equals("/delete", StringComparison.OrdinalIgnoreCase)))
            {
                users.RemoveAt(index);
            }
            else if (active == "yes" || active == "no")
            {
                string[] user = users[index].Split('\t');
                user[2] = active;
                users[index] = string.Join("\t", user);
            }
            else
            {
                Console.Error.WriteLine("The syntax of this command is:\n\nNET USER [username [password | *] [options]] [/DOMAIN]");
                return 1;
            }
            File.WriteAllLines(file, users);
            Console.WriteLine("The command completed successfully.");
            return 0;
        }
    }
}
