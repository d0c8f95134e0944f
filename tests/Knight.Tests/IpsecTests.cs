using System.Collections.Generic;
using System.IO;
using Cysafen.Knight.Core.Common.Utility;
using Cysafen.Knight.Core.Common.Utility.IPsec;
using Xunit;

namespace Knight.Tests
{
    /// <summary>IPsec black and white lists through the core calls of InService/SecService, on the stand-in netsh.</summary>
    public class IpsecTests
    {
        [Fact]
        public void ParserReadsTwoFilters()
        {
            string listing = "\r\nFilterList Name        : whiteFilterList\r\nDescription            : NONE\r\nNo. of Filters         : 2\r\nFilter(s)\r\n---------\r\n"
                + "Description            : 1.1.1.1\r\nMirrored               : YES\r\nSource IP Address      : 1.1.1.1\r\nSource Mask            : 255.255.255.255\r\n"
                + "Destination IP Address : <My IP Address>\r\nProtocol               : TCP\r\nSource Port            : ANY\r\nDestination Port       : 80\r\n\r\n"
                + "Description            : lan\r\nMirrored               : NO\r\nSource IP Address      : 10.0.0.0\r\nDestination IP Address : <Any IP Address>\r\n"
                + "Protocol               : UDP\r\nSource Port            : 53\r\nDestination Port       : ANY\r\n";
            List<IpsecFilter> list = new Reg().readFilterEntityList(listing);
            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { "1.1.1.1", "0", "me", "80", "TCP", "1.1.1.1", "yes", "whiteFilterList" },
                new[] { list[0].SrcAddr, list[0].Srcport, list[0].DstAddr, list[0].Dstport, list[0].Protocol, list[0].FilterDescription, list[0].Mirrored, list[0].OwnerFilterList });
            Assert.Equal(new[] { "10.0.0.0", "53", "any", "0", "UDP", "lan", "no" },
                new[] { list[1].SrcAddr, list[1].Srcport, list[1].DstAddr, list[1].Dstport, list[1].Protocol, list[1].FilterDescription, list[1].Mirrored });
        }

        [Fact]
        public void FiltersAreAddedListedAndDeleted()
        {
            string state = TestEnv.UseWindowsCommands();
            try
            {
                IpsecFilter filter = new IpsecFilter { SrcAddr = "1.1.1.1", Srcport = "0", DstAddr = "me", Dstport = "80", Protocol = "TCP", FilterDescription = "1.1.1.1", Mirrored = "yes", OwnerFilterList = "whiteFilterList" };
                Assert.True(IPS.AddFilterToFilterList(filter));
                Assert.Equal("添加成功", IpAndPortSec.addFilter("whiteFilterList", "2.2.2.2", "0", "TCP", "2.2.2.2"));
                Assert.Equal("添加成功", IpAndPortSec.addFilter("blackFilterList", "3.3.3.3", "21", "TCP", "3.3.3.3"));
                Assert.Equal("添加成功", IpAndPortSec.addFilter("blackFilterList", "4.4.4.4", "0", "UDP", "4.4.4.4"));

                List<IpsecFilter> white = new Reg().readFilterEntityList(IPS.RunNetsh("ipsec static show filterlist name= whiteFilterList level=verbose"));
                Assert.Equal(new[] { "1.1.1.1", "2.2.2.2" }, white.ConvertAll(f => f.SrcAddr).ToArray());
                Assert.Equal("yes", white[1].Mirrored);
                Assert.Equal("3.3.3.3,4.4.4.4", IpSec.getIpsecInfoToSelect("netsh ipsec static show filterlist name=blackFilterList level=verbose", "blackFilterList", "ip"));
                Assert.Equal("80,0", IpSec.getIpsecInfoToSelect("netsh ipsec static show filterlist name=whiteFilterList level=verbose", "whiteFilterList", "port"));
                Assert.Equal("21", IpSec.GetBlackSec()[0].DstPort);
                Assert.Equal("me", IpSec.GetWhiteSec()[1].DstAddr);

                Assert.True(IpSec.deleteFilter("blackFilterList", "3.3.3.3", "21", "me"));
                Assert.False(IpSec.deleteFilter("blackFilterList", "3.3.3.3", "21", "me"));
                Assert.True(IpAndPortSec.deleteFilter("whiteFilterList", "2.2.2.2", "0"));
                Assert.Single(IpSec.GetBlackSec());
                Assert.Single(IpSec.GetWhiteSec());
            }
            finally { Directory.Delete(state, true); }
        }

        [Fact]
        public void OnePolicyIsAssignedAtATime()
        {
            string state = TestEnv.UseWindowsCommands();
            try
            {
                Assert.True(IPS.AddRule(true));
                Assert.Equal("黑名单已启用", IpSec.UsePolicy("b"));
                Assert.True(IPS.PolicyIsActivated(true));
                Assert.False(IpSec.PolicyIsActivated("myWhitePolicy"));

                // the white policy is made on first use, with a rule blocking everything else
                Assert.Equal("白名单已启用", IpAndPortSec.UsePolicy("w"));
                Assert.True(IPS.PolicyIsActivated(false));
                Assert.False(IpSec.PolicyIsActivated("myBlackPolicy"));
                Assert.Contains("No. of Rules           : 2", IPS.RunNetsh("ipsec static show policy name=myWhitePolicy"));

                IpSec.StopPolicy("myWhitePolicy");
                Assert.False(IpSec.PolicyIsActivated("myWhitePolicy"));
                Assert.StartsWith("未知的名单", IpSec.UsePolicy("x"));
            }
            finally { Directory.Delete(state, true); }
        }
    }
}
