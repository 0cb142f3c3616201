/*
 * Exercises evraRex's IP configuration path on the simulated camera. Discover runs a PvSystem
 * search and wraps the matching PvDeviceInfoGEV in the scan's DeviceInfo. Changes go through the
 * static CameraIPConfiguration methods and are checked either by a fresh discovery or through a
 * read-only connection to the camera's GenICam features. Every test puts the camera back on its
 * original address and DHCP in a finally block, so the next test in the Cameras collection, which
 * xUnit runs one after another, starts from the same state.
 */
using System;
using System.Linq;
using evraRex;
using PvDotNet;
using Xunit;
using static evraRex.CameraIPConfiguration;

namespace Program.Tests.evrarex
{
    /// <summary>
    /// evraRex on the PvDotNet simulation: camera EV0001 (192.168.10.20) on the simulated adapter
    /// 192.168.10.1/24. MainWindow (the scan, its duplicate-IP check, the save buttons) is a WPF
    /// window and cannot load under Mono, so these tests go through the classes it calls.
    /// </summary>
    [Collection("Cameras")]
    public class EvraRexTests
    {
        /// <summary>
        /// Every lookup and connection goes by this MAC, so the camera is still found when a test
        /// has moved its IP address.
        /// </summary>
        private const string Mac = "00:11:1C:00:00:01";

        // Discovery as the scan does it (MainWindow.EnumerateDevices), then the scan's DeviceInfo.
        private static DeviceInfo Discover()
        {
            var sys = new PvSystem { DetectionTimeout = 500 };
            sys.Find();
            // The search flattens every adapter's devices; Single fails the test if the MAC is
            // absent or seen more than once.
            var info = sys.OfType<PvNetworkAdapter>().SelectMany(adapter => adapter).OfType<PvDeviceInfoGEV>().Single(i => i.MACAddress == Mac);
            return new DeviceInfo(info);
        }

        private static T Read<T>(Func<PvGenParameterArray, T> read)
        {
            // A new read-only connection per read, disconnected in finally even when the read
            // throws, so no connection outlives the call.
            var device = new PvDeviceGEV();
            device.Connect(Mac, PvAccessType.ReadOnly);
            try { return read(device.Parameters); }
            finally { device.Disconnect(); }
        }

        [Fact]
        public void SavingPersistentWritesTheAddressAndShowsAfterTheNextScan()
        {
            var camera = Discover();
            // The test expects DHCP as the starting mode, the mode every test here restores in its
            // finally.
            Assert.Equal(("VCA-050GC", DeviceInfoState.Success, "DHCP"), (camera.Name, camera.State, camera.Cam_StrIpConfiguration));
            try
            {
                SetPersistent(camera, "192.168.10.77", "255.255.255.0", "0.0.0.0");
                Assert.Equal("Persistent", Discover().Cam_StrIpConfiguration);
                Assert.Equal(new[] { 0xC0A80A4DL, 0xFFFFFF00L, 0L }, Read(p => new[] { "GevPersistentIPAddress", "GevPersistentSubnetMask", "GevPersistentDefaultGateway" }.Select(p.GetIntegerValue).ToArray()));
            }
            finally
            {
                // Restores DHCP even when an assertion failed.
                SetDHCP(camera);
            }
        }

        [Theory]
        [InlineData("DHCP", true, false)]
        [InlineData("LLA", false, false)]
        public void EachModeSetsTheCameraIPConfigurationFeatures(string mode, bool dhcp, bool persistent)
        {
            var camera = Discover();
            try
            {
                // Persistent is set first, so each row has to switch away from it.
                SetPersistent(camera, "192.168.10.77", "255.255.255.0", "0.0.0.0");
                if (mode == "DHCP") SetDHCP(camera);
                if (mode == "LLA") SetLLA(camera);
                // The feature names are "GevCurrentIPConfiguration" plus LLA, DHCP or
                // PersistentIP. The expected triple keeps LLA true in both rows, sets DHCP per
                // row, and has PersistentIP false in both.
                Assert.Equal(new[] { true, dhcp, persistent }, Read(p => new[] { "LLA", "DHCP", "PersistentIP" }.Select(f => p.GetBoolean("GevCurrentIPConfiguration" + f).Value).ToArray()));
                Assert.Equal(mode, Discover().Cam_StrIpConfiguration);
            }
            finally
            {
                SetDHCP(camera);
            }
        }

        [Theory]
        [InlineData("192.168.10.20", false, DeviceInfoState.Success)]
        [InlineData("192.168.20.20", false, DeviceInfoState.NotSameSubnet)]
        [InlineData("192.168.10.20", true, DeviceInfoState.AlreadyOpen)]
        public void CameraStateComesFromDiscovery(string ip, bool openElsewhere, DeviceInfoState expected)
        {
            PvDeviceGEV.SetIPConfiguration(Mac, ip, "255.255.255.0", "0.0.0.0");
            // A connection held open here is what makes discovery report AlreadyOpen.
            var other = openElsewhere ? PvDevice.CreateAndConnect(Mac) : null;
            try
            {
                Assert.Equal(expected, Discover().State);
            }
            finally
            {
                other?.Disconnect();
                PvDeviceGEV.SetIPConfiguration(Mac, "192.168.10.20", "255.255.255.0", "0.0.0.0");
            }
        }

        [Fact]
        public void AnUnreachableCameraIsConfiguredOnlyAfterAForcedAddress()
        {
            PvDeviceGEV.SetIPConfiguration(Mac, "192.168.20.20", "255.255.255.0", "0.0.0.0");
            var camera = Discover();
            try
            {
                // While the camera is off the subnet, SetLLA throws a PvException with
                // NETWORK_CONFIG_ERROR.
                Assert.Equal(PvResultCode.NETWORK_CONFIG_ERROR, Assert.Throws<PvException>(() => SetLLA(camera)).Result.Code);
                // What the save's SetForceIP does first: a free address in the adapter's subnet.
                PvDeviceGEV.SetIPConfiguration(Mac, "192.168.10.254", "255.255.255.0", "0.0.0.0");
                SetLLA(camera);
                Assert.Equal("LLA", Discover().Cam_StrIpConfiguration);
            }
            finally
            {
                // The address is restored before SetDHCP, because a configuration call on an
                // off-subnet camera fails, as the first assertion showed.
                PvDeviceGEV.SetIPConfiguration(Mac, "192.168.10.20", "255.255.255.0", "0.0.0.0");
                SetDHCP(camera);
            }
        }

        [Fact]
        public void ACameraInUseElsewhereRefusesTheSave()
        {
            var camera = Discover();
            // This connection is held through the whole try, so SetDHCP meets IN_USE; it is
            // released in finally.
            var other = PvDevice.CreateAndConnect(Mac);
            try
            {
                Assert.Equal(PvResultCode.IN_USE, Assert.Throws<PvException>(() => SetDHCP(camera)).Result.Code);
            }
            finally
            {
                other.Disconnect();
            }
        }
    }
}
