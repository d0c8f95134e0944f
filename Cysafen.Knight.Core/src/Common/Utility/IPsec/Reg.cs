/*
 * Reads the verbose text netsh prints for filter lists back into IpsecFilter objects in one pass
 * over the lines. Each line is split at its first colon into a label and a value. A filter list
 * header sets the owning list name, and each Description after the Filter(s) marker starts a new
 * filter that later labelled lines fill in. Address and port placeholders are turned back into the
 * me, any and 0 forms that netsh commands accept, so parsed filters can be passed again to add or
 * delete commands.
 */
using System;
using System.Collections.Generic;

namespace Cysafen.Knight.Core.Common.Utility.IPsec
{
    /// <summary>
    /// 解析 netsh ipsec static show filterlist ... level=verbose 的输出
    /// </summary>
    public class Reg
    {
        /// <summary>
        /// 把筛选器列表的详细输出读成筛选器列表。
        /// 每个列表以 "FilterList Name" 开头，"Filter(s)" 之后每个筛选器以 "Description" 开头。
        /// </summary>
        /// <param name="netshOutput">netsh 的输出</param>
        public List<IpsecFilter> readFilterEntityList(string netshOutput)
        {
            List<IpsecFilter> list = new List<IpsecFilter>();
            string listName = null;
            bool inFilters = false;
            IpsecFilter filter = null;
            // Null input yields an empty list; splitting on \n leaves a trailing \r on lines,
            // which the Trim calls remove.
            foreach (string line in (netshOutput ?? string.Empty).Split('\n'))
            {
                if (line.Trim().StartsWith("Filter(s)"))
                {
                    inFilters = true;
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                switch (key)
                {
                    case "FilterList Name":
                        listName = value;
                        // A new list header closes the previous list's filter section, so the
                        // list's own Description line is not taken as a filter.
                        inFilters = false;
                        break;
                    case "Description":
                        if (!inFilters)
                            break;
                        filter = new IpsecFilter();
                        filter.OwnerFilterList = listName;
                        filter.FilterDescription = value;
                        list.Add(filter);
                        break;
                    case "Mirrored":
                        // Field lines update the most recent filter and are ignored before any
                        // filter was started.
                        if (filter != null) filter.Mirrored = value.ToLower();
                        break;
                    case "Source IP Address":
                        if (filter != null) filter.SrcAddr = Address(value);
                        break;
                    case "Destination IP Address":
                        if (filter != null) filter.DstAddr = Address(value);
                        break;
                    case "Protocol":
                        if (filter != null) filter.Protocol = value;
                        break;
                    case "Source Port":
                        if (filter != null) filter.Srcport = Port(value);
                        break;
                    case "Destination Port":
                        if (filter != null) filter.Dstport = Port(value);
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// 列表里的 &lt;My IP Address&gt; / &lt;Any IP Address&gt; 换回 netsh 参数 me / any
        /// </summary>
        private static string Address(string value)
        {
            if (value.Equals("<My IP Address>", StringComparison.OrdinalIgnoreCase)) return "me";
            if (value.Equals("<Any IP Address>", StringComparison.OrdinalIgnoreCase)) return "any";
            return value;
        }

        /// <summary>
        /// ANY 端口换回 0
        /// </summary>
        private static string Port(string value)
        {
            return value.Equals("ANY", StringComparison.OrdinalIgnoreCase) ? "0" : value;
        }
    }
}
