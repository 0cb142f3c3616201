/*
 * Exercises SolmetorDriverManager: installing and removing the filter and U3V drivers, binding the
 * U3V driver to a single USB device, and adapter calls after the manager is disposed. xUnit
 * creates a new instance, and so a new manager, for each test and disposes it afterwards.
 */
using System;
using System.Linq;
using LanviNo;
using Xunit;

namespace Program.Tests.WelnoRel
{
    // The driver library keeps its state for the whole process, so these tests share one class and
    // run one after another; each sets the driver state it needs.
    [Collection("driverLib")]
    public class DriverManagerTests : IDisposable
    {
        private readonly SolmetorDriverManager manager = new SolmetorDriverManager();

        public void Dispose() => manager.Dispose();

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstallAndRemoveDriver(bool filterDriver)
        {
            Func<bool> isInstalled = filterDriver ? (Func<bool>)manager.IsFilterDriverInstalled : manager.IsU3VDriverInstalled;
            Func<bool> install = filterDriver ? (Func<bool>)manager.InstallFilterDriver : manager.InstallU3VDriver;
            Func<bool> remove = filterDriver ? (Func<bool>)manager.RemoveFilterDriver : manager.RemoveU3VDriver;

            // Removing first must succeed even when nothing is installed, which puts the driver in
            // a known state before the install is checked.
            Assert.True(remove());
            Assert.False(isInstalled());
            Assert.True(install());
            Assert.True(isInstalled());
            Assert.True(remove());
            Assert.False(isInstalled());
        }

        [Fact]
        public void UpdateU3VDriverEnablesOneCamera()
        {
            manager.RemoveU3VDriver();
            var hosts = manager.GetDeviceList();
            Assert.Equal(new[] { 2, 1 }, hosts.Select(h => h.Devices.Count));
            Assert.StartsWith("USB 3.0", hosts[0].ToString());
            string id = hosts[0].Devices[1].InstanceID;

            // The update has to fail both before the driver is installed and for an unknown
            // instance ID, and only then succeed for the real device.
            Assert.False(manager.UpdateU3VDriver(id));          // driver not installed
            manager.InstallU3VDriver();
            Assert.False(manager.UpdateU3VDriver(@"USB\VID_0000&PID_0000\NONE"));
            Assert.True(manager.UpdateU3VDriver(id));

            var enabled = manager.GetDeviceList().SelectMany(h => h.Devices).Where(d => d.IsEnabled).Select(d => d.InstanceID);
            Assert.Equal(new[] { id }, enabled);

            manager.RemoveU3VDriver();
            Assert.DoesNotContain(manager.GetDeviceList().SelectMany(h => h.Devices), d => d.IsEnabled);
        }

        [Fact]
        public void AdapterCallsFailAfterLibraryIsReleased()
        {
            // The adapter relies on the manager's library, so once the manager is disposed,
            // adapter calls throw with NOT_INITIALIZED.
            var adapter = manager.GetNetworkAdapters()[0];
            manager.Dispose();
            var ex = Assert.Throws<Exception>(() => adapter.GetName());
            Assert.Contains("NOT_INITIALIZED", ex.Message);
        }
    }
}
