using System;

namespace Cysafen.Knight.Core.Common.Utility.IPsec
{
    /// <summary>
    /// IPsec 筛选器（netsh ipsec static add filter 的参数；列表按属性名绑定）
    /// </summary>
    [Serializable]
    public class IpsecFilter
    {
        /// <summary>源地址：IP、me 或 any</summary>
        public string SrcAddr { get; set; }
        /// <summary>源端口，0 表示所有端口</summary>
        public string Srcport { get; set; }
        /// <summary>目标地址：IP、me 或 any</summary>
        public string DstAddr { get; set; }
        /// <summary>目标端口，0 表示所有端口</summary>
        public string Dstport { get; set; }
        /// <summary>协议：TCP、UDP、ANY……</summary>
        public string Protocol { get; set; }
        /// <summary>描述（不能有空格）</summary>
        public string FilterDescription { get; set; }
        /// <summary>是否镜像：yes 或 no</summary>
        public string Mirrored { get; set; }
        /// <summary>所属筛选器列表：blackFilterList 或 whiteFilterList</summary>
        public string OwnerFilterList { get; set; }
    }
}
