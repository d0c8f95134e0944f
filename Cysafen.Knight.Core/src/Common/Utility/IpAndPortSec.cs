/*
 * Expresses block and allow list entries as "this source IP to this machine's port" filters,
 * filling in the fixed parts (any source port, destination me) and handing the work to IPS and
 * IpSec.
 */
using Cysafen.Knight.Core.Common.Utility.IPsec;

namespace Cysafen.Knight.Core.Common.Utility
{
    /// <summary>
    /// IP、端口黑白名单：某IP访问本机某端口的筛选器
    /// </summary>
    public class IpAndPortSec
    {
        /// <summary>
        /// 添加筛选器：srcip 访问本机 dstport（0 为所有端口）。白名单的筛选器镜像，黑名单的不镜像。
        /// </summary>
        public static string addFilter(string filterlistname, string srcip, string dstport, string protocol, string descript)
        {
            IpsecFilter filter = new IpsecFilter();
            filter.OwnerFilterList = filterlistname;
            filter.SrcAddr = srcip;
            filter.Srcport = "0";
            filter.DstAddr = "me";
            filter.Dstport = dstport;
            filter.Protocol = protocol;
            filter.FilterDescription = descript;
            // Mirrored yes makes an allow list filter also match traffic in the reverse direction,
            // from this machine back to srcip.
            filter.Mirrored = filterlistname == IPS.WhiteFilterList ? "yes" : "no";
            return IPS.AddFilterToFilterList(filter) ? "添加成功" : "添加失败";
        }

        /// <summary>
        /// 删除 srcip 访问本机 dstport 的筛选器
        /// </summary>
        public static bool deleteFilter(string filterlistname, string srcip, string dstport)
        {
            // me matches the destination that addFilter always writes.
            return IpSec.deleteFilter(filterlistname, srcip, dstport, "me");
        }

        /// <summary>
        /// 启用黑名单（"b"）或白名单（"w"）
        /// </summary>
        public static string UsePolicy(string catalog)
        {
            return IpSec.UsePolicy(catalog);
        }
    }
}
