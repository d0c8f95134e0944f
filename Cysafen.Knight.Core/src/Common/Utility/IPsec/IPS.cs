/*
 * Drives Windows IPsec through netsh ipsec static to keep a block list and an allow list, each a
 * named filter list bound by a rule to its own policy. Every change runs netsh through
 * Command.RunCommand and counts as successful only when netsh prints nothing. AddRule builds a
 * policy with its filter actions and rules, AddFilterToFilterList adds entries to a list, and
 * IpSec assigns the policy afterwards.
 */
using System;

namespace Cysafen.Knight.Core.Common.Utility.IPsec
{
    /// <summary>
    /// 通过 netsh ipsec static 维护黑名单（blackFilterList，策略 myBlackPolicy：阻止）
    /// 和白名单（whiteFilterList，策略 myWhitePolicy：允许名单内的，阻止其余的）
    /// </summary>
    public class IPS
    {
        #region 名称
        public const string BlackFilterList = "blackFilterList";
        public const string WhiteFilterList = "whiteFilterList";
        public const string BlackPolicy = "myBlackPolicy";
        public const string WhitePolicy = "myWhitePolicy";
        /// <summary>白名单策略用它阻止名单以外的所有地址</summary>
        private const string AllFilterList = "allFilterList";
        private const string BlockAction = "myBlockAction";
        private const string PermitAction = "myPermitAction";
        #endregion

        /// <summary>
        /// 执行 netsh，返回它的输出
        /// </summary>
        /// <param name="args">netsh 的参数，如 ipsec static show policy name=myBlackPolicy</param>
        public static string RunNetsh(string args)
        {
            return Command.RunCommand("netsh " + args);
        }

        /// <summary>
        /// 执行 netsh 的修改命令：成功时 netsh 什么也不输出
        /// </summary>
        internal static bool Netsh(string args)
        {
            // An exception message from RunCommand is also non-empty, so a process that could not
            // start reads as failure too.
            return RunNetsh(args).Trim().Length == 0;
        }

        /// <summary>
        /// 把筛选器加入它所属的筛选器列表（列表不存在时 netsh 会新建）
        /// </summary>
        public static bool AddFilterToFilterList(IpsecFilter filter)
        {
            return Netsh(string.Format("ipsec static add filter filterlist={0} srcaddr={1} dstaddr={2} description={3} protocol={4} mirrored={5} srcport={6} dstport={7}",
                filter.OwnerFilterList, filter.SrcAddr, filter.DstAddr, filter.FilterDescription,
                filter.Protocol, filter.Mirrored, filter.Srcport, filter.Dstport));
        }

        /// <summary>
        /// 黑名单或白名单的策略是否已指派
        /// </summary>
        public static bool PolicyIsActivated(bool isBlack)
        {
            return IpSec.PolicyIsActivated(isBlack ? BlackPolicy : WhitePolicy);
        }

        /// <summary>
        /// 建立策略及其规则：isDeny 为黑名单（名单内的阻止），否则为白名单（名单内的允许，其余的阻止）。
        /// 已有的筛选器列表、筛选器操作和策略保留不变。
        /// </summary>
        public static bool AddRule(bool isDeny)
        {
            string list = isDeny ? BlackFilterList : WhiteFilterList;
            string policy = isDeny ? BlackPolicy : WhitePolicy;
            // The results of these creation steps are ignored, so objects left from an earlier
            // call do not stop the rule from being added.
            Netsh("ipsec static add filterlist name=" + list);
            Netsh("ipsec static add filteraction name=" + BlockAction + " action=block");
            Netsh("ipsec static add filteraction name=" + PermitAction + " action=permit");
            Netsh("ipsec static add policy name=" + policy + " activatedefaultrule=no");
            // The catch-all block filter and its rule are added only when allFilterList was newly
            // created in this call, so repeating AddRule for the allow list doesn't duplicate
            // them. The allow list's policy thus gets a block rule for any address to this
            // machine, next to the permit rule for listed entries.
            if (!isDeny && Netsh("ipsec static add filterlist name=" + AllFilterList))
            {
                Netsh("ipsec static add filter filterlist=" + AllFilterList + " srcaddr=any dstaddr=me description=all protocol=ANY mirrored=yes srcport=0 dstport=0");
                Netsh("ipsec static add rule name=myWhiteBlockRule policy=" + policy + " filterlist=" + AllFilterList + " filteraction=" + BlockAction);
            }
            // Rule names become myBlackRule or myWhiteRule; only this last step decides the
            // result.
            return Netsh(string.Format("ipsec static add rule name={0}Rule policy={1} filterlist={2} filteraction={3}",
                isDeny ? "myBlack" : "myWhite", policy, list, isDeny ? BlockAction : PermitAction));
        }
    }
}
