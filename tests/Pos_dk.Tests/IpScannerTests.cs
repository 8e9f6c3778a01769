using System.Collections.Generic;
using MiroTec.Helper.IpHelper;
using MiroTec.Model;
using Xunit;

namespace Pos_dk.Tests
{
    // Before a card payment the terminal is looked up in the ARP table: its IP must carry its MAC
    // (in either case) and no other device may claim the same IP. No network is used here.
    public class IpScannerTests
    {
        [Fact]
        public void TerminalCheck_IpMustCarryTheTerminalsMacAndBeUnique()
        {
            var arp = new List<NetworkDeviceModel>
            {
                new NetworkDeviceModel { IPAddress = "127.0.0.20", MACAddress = "00-1a-2b-3c-4d-5e" },
                new NetworkDeviceModel { IPAddress = "127.0.0.21", MACAddress = "00-aa-bb-cc-dd-ee" },
            };
            Assert.True(IpScanner.VerifyDevice(arp, "127.0.0.20", "00-1A-2B-3C-4D-5E"));
            Assert.False(IpScanner.VerifyDevice(arp, "127.0.0.21", "00-1A-2B-3C-4D-5E"));
            Assert.True(IpScanner.CheckUniqueIP(arp, "127.0.0.20"));

            arp.Add(new NetworkDeviceModel { IPAddress = "127.0.0.20", MACAddress = "00-99-99-99-99-99" });
            Assert.False(IpScanner.CheckUniqueIP(arp, "127.0.0.20"));
        }
    }
}
