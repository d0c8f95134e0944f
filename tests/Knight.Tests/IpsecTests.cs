/*
 * Checks IPsec filter handling in two layers. The first is Reg.readFilterEntityList, which parses
 * a netsh-style listing into IpsecFilter objects. The second is the InService and SecService
 * methods that add, list and delete filters and assign black or white policies through the
 * commands prepared by TestEnv.UseWindowsCommands. Those commands keep their state in the returned
 * folder, so each test deletes it in finally and the next starts from an empty policy store. The
 * filter lists are whiteFilterList and blackFilterList, and the policies are myWhitePolicy and
 * myBlackPolicy.
 */
using System.Collections.Generic;
using System.IO;
using Cysafen.Knight.Core.Common.Utility.IPsec;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>IPsec black and white lists through the web methods of InService/SecService, on the stand-in netsh.</summary>
    public class IpsecTests
    {
        [Fact]
        public void ParserReadsTwoFilters()
        {
            // Two filter blocks follow the header: the first names both ports and a mask, the
            // second has no mask line.
            string listing = "\r\nFilterList Name        : whiteFilterList\r\nDescription            : NONE\r\nNo. of Filters         : 2\r\nFilter(s)\r\n---------\r\n"
                + "Description            : 1.1.1.1\r\nMirrored               : YES\r\nSource IP Address      : 1.1.1.1\r\nSource Mask            : 255.255.255.255\r\n"
                + "Destination IP Address : <My IP Address>\r\nProtocol               : TCP\r\nSource Port            : ANY\r\nDestination Port       : 80\r\n\r\n"
                + "Description            : lan\r\nMirrored               : NO\r\nSource IP Address      : 10.0.0.0\r\nDestination IP Address : <Any IP Address>\r\n"
                + "Protocol               : UDP\r\nSource Port            : 53\r\nDestination Port       : ANY\r\n";
            List<IpsecFilter> list = new Reg().readFilterEntityList(listing);
            Assert.Equal(2, list.Count);
            // The parser normalizes values: ANY ports become "0", <My IP Address> becomes "me",
            // <Any IP Address> becomes "any", and YES/NO become lower case. OwnerFilterList comes
            // from the FilterList Name header.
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
                InService svc = new InService();
                SecService sec = new SecService();
                // There are three routes into the lists: AddFilter with a full IpsecFilter,
                // IpAndPortAdd, and SecService.addFilter, which returns a message.
                Assert.True(svc.AddFilter(new IpsecFilter { SrcAddr = "1.1.1.1", Srcport = "0", DstAddr = "me", Dstport = "80", Protocol = "TCP", FilterDescription = "1.1.1.1", Mirrored = "yes", OwnerFilterList = "whiteFilterList" }));
                svc.IpAndPortAdd("whiteFilterList", "2.2.2.2", "0", "TCP", "2.2.2.2");
                Assert.Equal("添加成功", sec.addFilter("blackFilterList", "3.3.3.3", "21", "TCP", "3.3.3.3"));

                // False selects the white list and true the black list, as the Empty check after
                // the deletes shows.
                List<IpsecFilter> white = svc.ReloadFilterList(false);
                Assert.Equal(new[] { "1.1.1.1", "2.2.2.2" }, white.ConvertAll(f => f.SrcAddr).ToArray());
                // Filters added through IpAndPortAdd come back mirrored.
                Assert.Equal("yes", white[1].Mirrored);
                // The first entry holds the black-list source address, the second the white-list
                // destination ports joined by a comma, 80 then 0.
                Assert.Equal(new[] { "3.3.3.3", "80,0" }, svc.InitBWIpandPort().ToArray());
                Assert.Equal("21", svc.GetBlackSec()[0].DstPort);
                Assert.Equal("me", svc.GetWhiteSec()[1].DstAddr);

                Assert.True(svc.DeleteFilter("blackFilterList", "3.3.3.3", "21", "me"));
                // A second delete of the same filter returns false, so the result tells whether a
                // match was found.
                Assert.False(svc.DeleteFilter("blackFilterList", "3.3.3.3", "21", "me"));
                Assert.True(sec.deleteFilter("whiteFilterList", "2.2.2.2", "0"));
                Assert.Empty(svc.ReloadFilterList(true));
                Assert.Single(svc.GetWhiteSec());
            }
            finally { Directory.Delete(state, true); }
        }

        [Fact]
        public void OnePolicyIsAssignedAtATime()
        {
            string state = TestEnv.UseWindowsCommands();
            try
            {
                InService svc = new InService();
                // AddRule(true) builds the black policy, which usedPolicy("b") then assigns.
                Assert.True(svc.AddRule(true));
                Assert.Equal("黑名单已启用", svc.usedPolicy("b"));
                Assert.True(svc.PolicyIsActivated(true));
                // Assigning one policy leaves the other unassigned, and the steps below show this
                // both ways.
                Assert.False(svc.GetPolicyState("myWhitePolicy"));

                // the white policy is made on first use
                Assert.Equal("白名单已启用", new SecService().UsePolicy("w"));
                Assert.True(svc.PolicyIsActivated(false));
                Assert.False(svc.GetPolicyState("myBlackPolicy"));

                svc.StopPolicy("myWhitePolicy");
                Assert.False(svc.GetPolicyState("myWhitePolicy"));
                // An unknown code gives a message instead of throwing.
                Assert.StartsWith("未知的名单", svc.usedPolicy("x"));
            }
            finally { Directory.Delete(state, true); }
        }
    }
}
