/*
 * Tests the device explorer view model on top of a CameraService that discovers the cameras the
 * library exposes. Service and view model share one event aggregator; the constructor records
 * every document published through AddLayoutDocumentEvent, and RecordingDialogs records which
 * dialogs were shown. Tests find device nodes by serial number and check the category tree, what
 * opening a node publishes or shows, and the force-IP round trip.
 */
using System.Collections.Generic;
using System.Linq;
using CamGuide.Core.Data;
using CamGuide.Core.Data.Types;
using CamGuide.ViewModels;
using Prism.Events;
using Service.Camera.Implementations;
using UI.Core.Events;
using Xunit;

namespace Program.Tests.CamGuide
{
    // The explorer discovers the camera stand-in's simulated cameras, which other tests also use.
    [Collection("Cameras")]
    public class DeviceViewModelTests
    {
        private readonly EventAggregator events = new EventAggregator();
        private readonly RecordingDialogs dialogs = new RecordingDialogs();
        private readonly CameraService cameras;
        private readonly DeviceViewModel explorer;
        /// <summary>
        /// Each node published through AddLayoutDocumentEvent, in order of publication.
        /// </summary>
        private readonly List<DeviceNode> opened = new List<DeviceNode>();

        public DeviceViewModelTests()
        {
            cameras = new CameraService(events);
            explorer = new DeviceViewModel(events, cameras, dialogs, new RecordingLog());
            events.GetEvent<AddLayoutDocumentEvent>().Subscribe(opened.Add);
        }

        /// <summary>
        /// Looks in every category's children; Single fails the test if the serial is missing or
        /// appears twice.
        /// </summary>
        private DeviceNode Find(string serial) =>
            explorer.Nodes.SelectMany(c => c.Children).Single(n => (string)n.Data["SerialNumber"] == serial);

        [Fact]
        public void BuildsTheTreeFromTheDiscoveredCameras()
        {
            Assert.Equal(new[] { DeviceNodeType.GigECategory, DeviceNodeType.U3VCategory }, explorer.Nodes.Select(n => n.Type).ToArray());
            var gige = explorer.Nodes[0].Children;
            var u3v = Assert.Single(explorer.Nodes[1].Children);

            // Exactly one discovered camera is USB3 Vision, so the GigE category holds all the
            // others.
            Assert.Equal(cameras.CameraInfos.Count - 1, gige.Count);
            Assert.All(gige, n => Assert.Equal(DeviceNodeType.GigEDev, n.Type));
            Assert.Equal("VCU-050PM_EV0002", u3v.Name);
            Assert.Equal(DeviceNodeType.U3VDev, u3v.Type);
            Assert.Equal("EV0002", u3v.CameraInfo.SerialNumber);
            Assert.Equal("VCA-050GC_EV0001", gige[0].Name);
            Assert.EndsWith("/GigE.png", gige[0].IconPath);
        }

        [Fact]
        public void DoubleClickOpensADeviceDocumentButNotACategory()
        {
            // Opening the U3V category node publishes nothing; only the device node opens a
            // document, with no dialog for a validly configured camera.
            explorer.Open(explorer.Nodes[1]);
            explorer.Open(Find("EV0002"));

            Assert.Equal("VCU-050PM_EV0002", Assert.Single(opened).Name);
            Assert.Empty(dialogs.Shown);
        }

        [Fact]
        public void AMisconfiguredGigECameraGoesToForceIPAndBack()
        {
            var info = Find("EV0003").CameraInfo;
            string old = info.IpAddress;
            // Same host number in another subnet than the adapter's: the configuration is not valid.
            string[] parts = old.Split('.');
            // For an address a.b.c.d this gives a.b.(c + 1).d.
            string outside = $"{parts[0]}.{parts[1]}.{int.Parse(parts[2]) + 1}.{parts[3]}";
            cameras.CameraForceIp(info, outside);
            try
            {
                // Refresh rediscovers the cameras, so the node now reflects the invalid
                // configuration with the GigE_X icon.
                explorer.Refresh();
                var node = Find("EV0003");
                Assert.EndsWith("/GigE_X.png", node.IconPath);

                // For a misconfigured camera, opening shows the force-IP dialog instead of a
                // document, selects the node and prefills ForceIpAddress with its current address.
                explorer.Open(node);

                Assert.Empty(opened);
                Assert.Equal(new[] { ContentNames.ForceIPDeviceDialogContent }, dialogs.Shown);
                Assert.Same(node, explorer.SelectedNode);
                Assert.Equal(outside, explorer.ForceIpAddress);

                explorer.ForceIpAddress = old;
                explorer.ForceIpCommand.Execute(null);

                // Looked up again to read the camera as it is after ForceIpCommand runs.
                node = Find("EV0003");
                Assert.Equal(old, node.CameraInfo.IpAddress);
                Assert.True(node.CameraInfo.IsConfigurationValid);
            }
            finally
            {
                // Puts the old address back even when an assertion fails, because other tests in
                // the Cameras collection use the same cameras.
                var now = cameras.CameraDiscovery().Single(c => c.SerialNumber == "EV0003");
                if (now.IpAddress != old) cameras.CameraForceIp(now, old);
            }
        }

        [Fact]
        public void RefreshRediscoversThroughCameraDiscoveryEvent()
        {
            // Emptying the tree first shows that RefreshCommand rebuilds both category nodes.
            explorer.Nodes.Clear();

            explorer.RefreshCommand.Execute(null);

            Assert.Equal(2, explorer.Nodes.Count);
        }
    }
}
