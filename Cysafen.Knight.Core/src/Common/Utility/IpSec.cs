/*
 * Reads and switches the IPsec block and allow lists that IPS builds. Listing runs a netsh show
 * command, parses its verbose output with Reg, and maps or condenses the filters. Deletion and
 * policy changes send netsh commands and treat any printed text as failure. UsePolicy creates a
 * missing policy through IPS.AddRule, assigns it and only then unassigns the other one, so this
 * path leaves at most one of the two assigned.
 */
using System;
using System.Collections.Generic;
using Cysafen.Knight.Core.Common.Utility.IPsec;

namespace Cysafen.Knight.Core.Common.Utility
{
    /// <summary>
    /// IPsec 黑白名单：读取名单、启用和停止策略、删除筛选器
    /// </summary>
    public class IpSec
    {
        #region 名单
        /// <summary>
        /// 执行列出筛选器列表的命令，取出该列表各筛选器的源IP（kind 为 "ip"）或目标端口（"port"），逗号分隔
        /// </summary>
        public static string getIpsecInfoToSelect(string command, string listName, string kind)
        {
            List<string> values = new List<string>();
            foreach (IpsecFilter filter in new Reg().readFilterEntityList(Command.RunCommand(command)))
            {
                string value = kind == "port" ? filter.Dstport : filter.SrcAddr;
                if (filter.OwnerFilterList == listName && !values.Contains(value))
                    values.Add(value);
            }
            return string.Join(",", values.ToArray());
        }

        /// <summary>
        /// 黑名单筛选器
        /// </summary>
        public static List<SecInfo> GetBlackSec()
        {
            return GetSec(IPS.BlackFilterList);
        }

        /// <summary>
        /// 白名单筛选器
        /// </summary>
        public static List<SecInfo> GetWhiteSec()
        {
            return GetSec(IPS.WhiteFilterList);
        }

        private static List<SecInfo> GetSec(string listName)
        {
            List<SecInfo> infos = new List<SecInfo>();
            // Mirrored and source port are not carried into SecInfo.
            foreach (IpsecFilter filter in new Reg().readFilterEntityList(IPS.RunNetsh("ipsec static show filterlist name=" + listName + " level=verbose")))
            {
                SecInfo info = new SecInfo();
                info.SrcIp = filter.SrcAddr;
                info.DstAddr = filter.DstAddr;
                info.DstPort = filter.Dstport;
                info.Protocol = filter.Protocol;
                info.Description = filter.FilterDescription;
                infos.Add(info);
            }
            return infos;
        }

        /// <summary>
        /// 从筛选器列表删除源IP、目标端口和目标地址相符的筛选器；没有相符的返回 false
        /// </summary>
        public static bool deleteFilter(string filterlistname, string srcip, string dstport, string dstAddr)
        {
            return IPS.Netsh(string.Format("ipsec static delete filter filterlist={0} srcaddr={1} dstaddr={2} dstport={3}",
                filterlistname, srcip, dstAddr, dstport));
        }
        #endregion

        #region 策略
        /// <summary>
        /// 启用黑名单（"b"）或白名单（"w"）的策略并停用另一个，返回提示信息。策略还没有时先建立。
        /// </summary>
        public static string UsePolicy(string catalog)
        {
            if (catalog != "b" && catalog != "w")
                return "未知的名单：" + catalog;
            bool black = catalog == "b";
            string name = black ? "黑名单" : "白名单";
            string policy = black ? IPS.BlackPolicy : IPS.WhitePolicy;
            // A missing policy shows no Policy Name line in the output, and AddRule then creates
            // it together with its rules.
            if (!IPS.RunNetsh("ipsec static show policy name=" + policy).Contains("Policy Name"))
                IPS.AddRule(black);
            string output = IPS.RunNetsh("ipsec static set policy name=" + policy + " assign=y");
            // When assigning fails, the message is returned before StopPolicy runs, so the
            // previously assigned policy stays in effect.
            if (output.Trim().Length > 0)
                return name + "启用失败：" + output.Trim();
            // StopPolicy's output is not checked.
            StopPolicy(black ? IPS.WhitePolicy : IPS.BlackPolicy);
            return name + "已启用";
        }

        /// <summary>
        /// 策略是否已指派
        /// </summary>
        public static bool PolicyIsActivated(string policyName)
        {
            foreach (string line in IPS.RunNetsh("ipsec static show policy name=" + policyName).Split('\n'))
            {
                int colon = line.IndexOf(':');
                // Looks for the line labelled Assigned, e.g. "Assigned : YES" gives true; a policy
                // that doesn't exist has no such line and gives false.
                if (colon > 0 && line.Substring(0, colon).Trim() == "Assigned")
                    return line.Substring(colon + 1).Trim().Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// 取消策略的指派
        /// </summary>
        public static void StopPolicy(string policyName)
        {
            IPS.RunNetsh("ipsec static set policy name=" + policyName + " assign=n");
        }
        #endregion
    }
}
