// Stand-in for Windows' `netsh ipsec static ...` (Windows Server 2003 IPsec policies), in the forms IPS and IpSec
// issue: add filterlist, filteraction, policy and rule; add and delete filter; `set policy name=X assign=y|n`;
// `show filterlist name=X level=verbose` and `show policy name=X`, printed in the layout of the real netsh.
// Each filter list, filter action and policy is one file under <StateDir>/ipsec. Like netsh, the changing
// commands print nothing when they succeed and an "ERR IPsec[...]" line when they fail.
using System;
using System.Collections.Generic;
using System.IO;

namespace WindowsCommands
{
    public static partial class Commands
    {
        /// <summary>netsh ipsec static (add|delete|set|show) (filterlist|filter|filteraction|policy|rule) tag=value ...</summary>
        public static int netsh_ipsec(string[] args)
        {
            Dictionary<string, string> tags = args.Length < 3 ? null : IpsecTags(args);
            if (tags == null || !args[0].Equals("static", StringComparison.OrdinalIgnoreCase))
                return IpsecError("05001", "The following command was not found: ipsec " + string.Join(" ", args) + ".");
            string verb = args[1].ToLowerInvariant(), kind = args[2].ToLowerInvariant();
            string name = IpsecTag(tags, "name");
            string file = IpsecFile(kind == "filter" ? "filterlist" : kind, kind == "filter" ? IpsecTag(tags, "filterlist") : name);
            switch (verb + " " + kind)
            {
                case "add filterlist":
                case "add filteraction":
                case "add policy":
                    if (File.Exists(file))
                        return IpsecError("05022", kind + " with name '" + name + "' already exists.");
                    // The policy is always stored unassigned, because an assign= tag on add policy
                    // is ignored here, whereas netsh ipsec static add policy honours assign=yes.
                    string rest = kind == "filteraction" ? IpsecTag(tags, "action", "negotiate") : kind == "policy" ? "NO" : "";
                    File.WriteAllText(file, Guid.NewGuid().ToString("B") + "\t" + IpsecTag(tags, "description", "NONE") + "\t" + rest + "\n");
                    return 0;
                case "add filter":
                    if (tags.ContainsKey("srcaddr") == false || tags.ContainsKey("dstaddr") == false)
                        return IpsecError("05011", "srcaddr and dstaddr are required.");
                    if (!File.Exists(file))
                        File.WriteAllText(file, Guid.NewGuid().ToString("B") + "\tNONE\t\n");
                    File.AppendAllText(file, string.Join("\t", IpsecFilter(tags)) + "\n");
                    return 0;
                case "add rule":
                    string policy = IpsecFile("policy", IpsecTag(tags, "policy"));
                    if (!File.Exists(policy))
                        return IpsecError("05072", "Policy with name '" + IpsecTag(tags, "policy") + "' does not exist.");
                    if (!File.Exists(IpsecFile("filterlist", IpsecTag(tags, "filterlist"))) || !File.Exists(IpsecFile("filteraction", IpsecTag(tags, "filteraction"))))
                        return IpsecError("05034", "Filter list or filter action of rule '" + name + "' does not exist.");
                    foreach (string line in File.ReadAllLines(policy))
                        if (line.StartsWith(name + "\t"))
                            return IpsecError("05052", "Rule with name '" + name + "' already exists.");
                    // Only the name, filter list and filter action are kept. Other rule tags that
                    // netsh accepts, such as tunnel, conntype or psk, are ignored.
                    File.AppendAllText(policy, name + "\t" + IpsecTag(tags, "filterlist") + "\t" + IpsecTag(tags, "filteraction") + "\n");
                    return 0;
                case "delete filter":
                    if (!File.Exists(file))
                        return IpsecError("05034", "Filter list with name '" + IpsecTag(tags, "filterlist") + "' does not exist.");
                    string[] stored = File.ReadAllLines(file), spec = IpsecFilter(tags);
                    List<string> kept = new List<string> { stored[0] };
                    for (int n = 1; n < stored.Length; n++)
                    {
                        string[] f = stored[n].Split('\t');
                        bool match = true;
                        for (int i = 0; match && i < IpsecFields.Length; i++)
                            match = !tags.ContainsKey(IpsecFields[i]) || f[i].Equals(spec[i], StringComparison.OrdinalIgnoreCase);
                        if (!match) kept.Add(stored[n]);
                    }
                    if (kept.Count == stored.Length)
                        return IpsecError("05063", "No filter(s) match the specified spec in filter list '" + IpsecTag(tags, "filterlist") + "'.");
                    File.WriteAllLines(file, kept.ToArray());
                    return 0;
                case "set policy":
                    if (!File.Exists(file))
                        return IpsecError("05072", "Policy with name '" + name + "' does not exist.");
                    // Only assign is acted on. Other set policy tags that netsh accepts, such as
                    // newname or description, are ignored.
                    if (IpsecYesNo(IpsecTag(tags, "assign", "no")) == "YES") IpsecAssign(name);
                    else IpsecSetAssigned(file, "NO");
                    return 0;
                case "show filterlist":
                case "show policy":
                    if (!File.Exists(file))
                        return IpsecError("05034", kind + " with name '" + name + "' does not exist.");
                    string[] lines = File.ReadAllLines(file);
                    string[] head = lines[0].Split('\t');
                    Console.WriteLine();
                    IpsecLine(kind == "policy" ? "Policy Name" : "FilterList Name", name);
                    IpsecLine("Description", head[1]);
                    IpsecLine("Store", "Local Store <" + Environment.MachineName + ">");
                    IpsecLine("Last Modified", File.GetLastWriteTime(file).ToString("M/d/yyyy h:mm:ss tt"));
                    IpsecLine("GUID", head[0]);
                    // No rules are listed even with level=verbose, which the real show policy uses
                    // to print each rule.
                    if (kind == "policy")
                    {
                        IpsecLine("Assigned", head[2]);
                        IpsecLine("No. of Rules", (lines.Length - 1).ToString());
                        return 0;
                    }
                    IpsecLine("No. of Filters", (lines.Length - 1).ToString());
                    if (IpsecTag(tags, "level", "normal").ToLowerInvariant() != "verbose")
                        return 0;
                    Console.WriteLine("Filter(s)");
                    Console.WriteLine("---------");
                    for (int i = 1; i < lines.Length; i++)
                    {
                        string[] f = lines[i].Split('\t');
                        IpsecLine("Description", f[6]);
                        IpsecLine("Mirrored", f[7]);
                        IpsecLine("Source IP Address", IpsecShowAddress(f[0]));
                        IpsecLine("Source Mask", f[1]);
                        IpsecLine("Destination IP Address", IpsecShowAddress(f[2]));
                        IpsecLine("Destination Mask", f[3]);
                        IpsecLine("Source DNS Name", IpsecShowAddress(f[0]));
                        IpsecLine("Destination DNS Name", IpsecShowAddress(f[2]));
                        IpsecLine("Protocol", f[8]);
                        IpsecLine("Source Port", f[4] == "0" ? "ANY" : f[4]);
                        IpsecLine("Destination Port", f[5] == "0" ? "ANY" : f[5]);
                        Console.WriteLine();
                    }
                    return 0;
            }
            // Commands that netsh supports but this stub does not, such as delete filterlist,
            // delete policy or set filteraction, end up here as "not found".
            return IpsecError("05001", "The following command was not found: ipsec " + string.Join(" ", args) + ".");
        }

        /// <summary>The stored fields of a filter, in the order of its line, named by their netsh tags.</summary>
        private static readonly string[] IpsecFields = { "srcaddr", "srcmask", "dstaddr", "dstmask", "srcport", "dstport", "description", "mirrored", "protocol" };

        /// <summary>A filter's stored fields from the tags, with netsh's defaults.</summary>
        private static string[] IpsecFilter(Dictionary<string, string> tags)
        {
            string src = IpsecTag(tags, "srcaddr").ToLowerInvariant(), dst = IpsecTag(tags, "dstaddr").ToLowerInvariant();
            return new[] { src, src == "any" ? "0.0.0.0" : "255.255.255.255", dst, dst == "any" ? "0.0.0.0" : "255.255.255.255",
                IpsecTag(tags, "srcport", "0"), IpsecTag(tags, "dstport", "0"), IpsecTag(tags, "description", "NONE"),
                IpsecYesNo(IpsecTag(tags, "mirrored", "yes")), IpsecTag(tags, "protocol", "ANY").ToUpperInvariant() };
        }

        /// <summary>Tags given as tag=value (also "tag= value"); a bare word is refused, as netsh does.</summary>
        private static Dictionary<string, string> IpsecTags(string[] args)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 3; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq < 0) return null;
                string tag = args[i].Substring(0, eq), value = args[i].Substring(eq + 1);
                if (value.Length == 0 && i + 1 < args.Length && args[i + 1].IndexOf('=') < 0)
                    value = args[++i];
                tags[tag] = value;
            }
            return tags;
        }

        private static string IpsecTag(Dictionary<string, string> tags, string tag, string fallback = "")
        {
            string value;
            return tags.TryGetValue(tag, out value) && value.Length > 0 ? value : fallback;
        }

        private static string IpsecFile(string kind, string name)
        {
            string dir = Path.Combine(Path.Combine(StateDir, "ipsec"), kind);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name + ".txt");
        }

        /// <summary>Assigns one policy; as on Windows, any other assigned policy is unassigned.</summary>
        private static void IpsecAssign(string name)
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(IpsecFile("policy", name)), "*.txt"))
                IpsecSetAssigned(file, Path.GetFileNameWithoutExtension(file) == name ? "YES" : "NO");
        }

        private static void IpsecSetAssigned(string file, string assigned)
        {
            string[] lines = File.ReadAllLines(file);
            string[] head = lines[0].Split('\t');
            lines[0] = head[0] + "\t" + head[1] + "\t" + assigned;
            File.WriteAllLines(file, lines);
        }

        private static string IpsecYesNo(string value)
        {
            return value.StartsWith("y", StringComparison.OrdinalIgnoreCase) ? "YES" : "NO";
        }

        private static string IpsecShowAddress(string address)
        {
            return address == "me" ? "<My IP Address>" : address == "any" ? "<Any IP Address>" : address;
        }

        private static void IpsecLine(string label, string value)
        {
            Console.WriteLine("{0,-23}: {1}", label, value);
        }

        private static int IpsecError(string code, string message)
        {
            Console.WriteLine("ERR IPsec[{0}] : {1}", code, message);
            return 1;
        }
    }
}
