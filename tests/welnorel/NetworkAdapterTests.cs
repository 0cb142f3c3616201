/*
 * Checks SolmetorNetworkAdapter on the first two adapters the driver manager reports: static and
 * dynamic IPv4 addresses, rejection of bad input, the receive buffer range, and the fallbacks of
 * an adapter built from a zero pointer. Each test gets its own manager and adapters from the
 * constructor and disposes the manager afterwards. The driverLib collection runs these tests one
 * after another with the driver manager tests.
 */
using System;
using LanviNo;
using Xunit;

namespace Program.Tests.WelnoRel
{
    [Collection("driverLib")]
    public class NetworkAdapterTests : IDisposable
    {
        private readonly SolmetorDriverManager manager = new SolmetorDriverManager();
        private readonly SolmetorNetworkAdapter first, second;

        public NetworkAdapterTests()
        {
            var adapters = manager.GetNetworkAdapters();
            first = adapters[0];
            second = adapters[1];
        }

        public void Dispose() => manager.Dispose();

        private static void AssertIps(SolmetorNetworkAdapter adapter, string[] ips, string[] subnets)
        {
            var (gotIps, gotSubnets) = adapter.GetIpAddresses();
            Assert.Equal(ips, gotIps);
            Assert.Equal(subnets, gotSubnets);
        }

        [Fact]
        public void SetsStaticAndDynamicAddresses()
        {
            Assert.True(first.SetStaticIpAddress("10.20.30.40", "255.0.0.0"));
            AssertIps(first, new[] { "10.20.30.40" }, new[] { "255.0.0.0" });

            Assert.True(first.SetStaticIpAddresses(new[] { "10.0.0.5", "10.0.1.5" }, new[] { "255.255.255.0", "255.255.0.0" }));
            AssertIps(first, new[] { "10.0.0.5", "10.0.1.5" }, new[] { "255.255.255.0", "255.255.0.0" });

            // Without a DHCP server the address is link-local, from the last two MAC bytes.
            second.SetStaticIpAddress("10.9.9.9", "255.0.0.0");
            Assert.True(second.SetDynamicIpAddress());
            AssertIps(second, new[] { "169.254.1.2" }, new[] { "255.255.0.0" });
        }

        [Fact]
        public void RejectsBadAddresses()
        {
            // Arrays of different lengths fail with ArgumentException, while a bad octet or empty
            // arrays fail with the library's INVALID_PARAMETER error.
            Assert.Throws<ArgumentException>(() => first.SetStaticIpAddresses(new[] { "10.0.0.5" }, new string[0]));
            Assert.Contains("INVALID_PARAMETER", Assert.Throws<Exception>(() => first.SetStaticIpAddress("10.0.0.300", "255.0.0.0")).Message);
            Assert.Contains("INVALID_PARAMETER", Assert.Throws<Exception>(() => first.SetStaticIpAddresses(new string[0], new string[0])).Message);
        }

        [Fact]
        public void SetsReceiveBuffersWithinRange()
        {
            Assert.True(first.IsReceiveBuffersAvailable());
            // The tuple holds the default, the minimum and the maximum: 512, 80 and 2048.
            Assert.Equal((512u, 80u, 2048u), first.GetReceiveBuffersValues());
            Assert.True(first.SetReceiveBuffersValue(1024));
            Assert.Equal(1024u, first.GetReceiveBuffersValue());
            // 4096 is over the maximum of 2048, and the failed set must leave the earlier 1024 in
            // place.
            Assert.Contains("INVALID_PARAMETER", Assert.Throws<Exception>(() => first.SetReceiveBuffersValue(4096)).Message);
            Assert.Equal(1024u, first.GetReceiveBuffersValue());

            Assert.False(second.IsReceiveBuffersAvailable());
            Assert.Contains("NOT_SUPPORTED", Assert.Throws<Exception>(() => second.GetReceiveBuffersValue()).Message);
        }

        [Fact]
        public void ZeroPointerGivesFallbacksAndDialogsAreUnsupported()
        {
            // With no native adapter behind it, the getters return null, zero or false instead of
            // throwing.
            var none = new SolmetorNetworkAdapter(IntPtr.Zero);
            Assert.Null(none.Name);
            Assert.Null(none.GetDriverEnabled());
            Assert.Equal((null, null), none.GetIpAddresses());
            Assert.Equal(0u, none.GetJumboPacketValue());
            Assert.False(none.ShowDevicePropertiesDialog(IntPtr.Zero));

            Assert.Contains("NOT_SUPPORTED", Assert.Throws<Exception>(() => first.ShowIPv4PropertiesDialog(IntPtr.Zero)).Message);
        }
    }
}
