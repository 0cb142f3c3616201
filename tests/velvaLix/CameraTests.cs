/*
 * Tests the velvaLix camera layer on the simulated cameras: discovery, opening and closing
 * devices, reading and writing parameters, walking and cloning the parameter tree, JSON export and
 * import, and setting IP addresses. Tests that change camera state put it back, or leave it as
 * they found it, because every test in the "Cameras" collection shares the same devices. Each open
 * device is disposed through a using block, so the next test can open it again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using velvaLix;
using Xunit;

namespace Program.Tests.velvaLix
{
    /// <summary>Cameras are shared by the process (the PvDotNet stand-in's simulation), so camera tests run one at a time.</summary>
    [Collection("Cameras")]
    public class CameraTests
    {
        /// <summary>
        /// Open finds a camera's index by serial in a fresh discovery and opens the camera at that
        /// index.
        /// </summary>
        internal static SolmetorDevice Open(string serial) =>
            SolmetorSystem.OpenCamera(SolmetorSystem.GetAvailableCameraInformation().FindIndex(c => c.SerialNumber == serial));

        [Fact]
        public void DiscoveryListsOnlyTheVendorsCamerasSortedBySerial()
        {
            var cameras = SolmetorSystem.GetAvailableCameraInformation();

            Assert.Equal(new[] { "EV0001", "EV0002", "EV0003" }, cameras.Select(c => c.SerialNumber));
            // EV0001 and EV0003 are GigE cameras and EV0002 is a U3V camera. Only the GigE entries
            // carry InterfaceInfo, which is why cameras[1] has none.
            Assert.Equal(new[] { CameraInterface.GigE, CameraInterface.U3V, CameraInterface.GigE }, cameras.Select(c => c.CamInterface).ToArray());
            Assert.NotNull(cameras[0].InterfaceInfo);
            Assert.Null(cameras[1].InterfaceInfo);

            // A later discovery leaves the list handed out as it was.
            SolmetorSystem.GetAvailableCameraInformation();
            Assert.Equal(new[] { "EV0001", "EV0002", "EV0003" }, cameras.Select(c => c.SerialNumber));
        }

        [Theory]
        [InlineData("EV0001")]
        [InlineData("EV0002")]
        public void OpensByIndexAndByInfoButNotTwice(string serial)
        {
            var cameras = SolmetorSystem.GetAvailableCameraInformation();
            var index = cameras.FindIndex(c => c.SerialNumber == serial);

            using (var device = SolmetorSystem.OpenCamera(index))
            {
                Assert.True(device.IsOpened);
                // While the first handle is open, a second open of the same camera through its
                // info object throws, with "already in use" in the message.
                var busy = Assert.Throws<InvalidOperationException>(() => SolmetorSystem.OpenCamera(cameras[index]));
                Assert.Contains("already in use", busy.Message);
            }
            // Disposing the first handle frees the camera, so opening it by info then works, and
            // the device's DeviceModelName matches the discovered model.
            using (var device = SolmetorSystem.OpenCamera(cameras[index]))
                Assert.Equal(cameras[index].ModelName, ((IStringParam)device.Parameters.GetParamNode("DeviceModelName")).StrValue);
        }

        [Fact]
        public void GigEPacketSizeIs1424WithoutAnAdapterJumboEntry()
        {
            var adapter = SolmetorSystem.GetAvailableCameraInformation()[0].InterfaceInfo.Name;
            // The first camera's network adapter has no jumbo packet entry, so the reader gives
            // null. EV0003 then shows the packet size of 1424 used in that case.
            Assert.Null(JumboReader.GetJumboPacketBytesByInstanceId(adapter));

            using (var device = Open("EV0003"))
                Assert.Equal(1424, ((IIntParam)device.Parameters.GetParamNode("GevSCPSPacketSize")).IntValue);
        }

        [Fact]
        public void WrittenValueReachesTheCameraAndOutOfRangeIsReported()
        {
            using (var device = Open("EV0003"))
            {
                string error = null;
                // Out-of-range writes come back through CameraEvent as a PortError event, not as
                // an exception. The event's Data holds the message.
                device.CameraEvent += (s, e) => { if (e.Event == CameraEventType.PortError) error = (string)e.Data; };
                var gain = (IIntParam)device.Parameters.GetParamNode("GainRaw");

                gain.IntValue = 120;
                // Max + 1 is one step above the allowed range. The write is reported, and the
                // value stays at 120.
                gain.IntValue = gain.Max + 1;

                Assert.Contains("GainRaw", error);
                Assert.Equal(120, gain.IntValue);
            }
            // A fresh open of the camera still reads 120, so the write reached the simulated
            // camera and was not only cached in the parameter object.
            using (var device = Open("EV0003"))
                Assert.Equal(120, ((IIntParam)device.Parameters.GetParamNode("GainRaw")).IntValue);
        }

        [Fact]
        public void AnEnumWriteAnnouncesItsNewEntriesAndLeavesTheListHandedOutWhole()
        {
            using (var device = Open("EV0003"))
            {
                var gainAuto = (SolmetorParam)device.Parameters.GetParamNode("GainAuto");
                // shown is the entry list as it was handed out before the writes.
                var shown = gainAuto.EnumEntries;
                var announced = new System.Collections.Generic.List<string>();
                gainAuto.PropertyChanged += (s, e) => announced.Add(e.PropertyName);

                gainAuto.EnumStrValue = "Continuous";
                gainAuto.EnumStrValue = "Off";

                Assert.Equal(new[] { "Off", "Once", "Continuous" }, shown.Select(e => e.FeatureName));
                Assert.Contains("EnumEntries", announced);
                // After the writes, EnumEntries is a new list object with the same entry names.
                // The list in shown is left unchanged.
                Assert.NotSame(shown, gainAuto.EnumEntries);
                Assert.Equal(shown.Select(e => e.FeatureName), gainAuto.EnumEntries.Select(e => e.FeatureName));
            }
        }

        [Fact]
        public void ParameterTreeWalksSearchesAndClonesByVisibility()
        {
            using (var device = Open("EV0003"))
            {
                var root = (SolmetorParam)device.Parameters;

                Assert.Contains(root.Children, category => category.Children.Any(p => p.Name == "Width"));
                Assert.Equal(ParamType.Enum, root.GetParamNode("PixelFormat").Type);
                Assert.Null(root.GetParamNode("NoSuchFeature"));
                // GetContainsParamNodes matches every feature whose name contains "Gain", in this
                // order.
                Assert.Equal(new[] { "GainAuto", "GainRaw", "GainAbs", "GainUpdateFeature" }, root.GetContainsParamNodes("Gain").Select(p => p.Name));
                Assert.NotNull(device.StreamParameters.GetParamNode("BlockCount"));

                // Width is a Beginner feature, PayloadSize an Expert one and DeviceReset a Guru one.
                foreach (var (level, kept) in new[] { (Visibilitys.Beginner, 1), (Visibilitys.Expert, 2), (Visibilitys.Guru, 3) })
                {
                    // Clone(level) keeps only the features at or below that visibility. Beginner
                    // keeps Width, Expert also keeps PayloadSize, and Guru keeps all three, giving
                    // counts of 1, 2 and 3.
                    var clone = (IParam)root.Clone(level);
                    Assert.Equal(kept, new[] { "Width", "PayloadSize", "DeviceReset" }.Count(name => clone.GetParamNode(name) != null));
                }
            }
        }

        [Fact]
        public void ExportedJsonImportsBackOnlyOnTheSameModel()
        {
            var file = Path.Combine(Path.GetTempPath(), "velvaLix-export.json");
            using (var device = Open("EV0003"))
            {
                var contrast = (IIntParam)device.Parameters.GetParamNode("Contrast");
                var saved = contrast.IntValue;
                device.ExportJson(file);
                // Choosing 20 when the saved value is 10, and 10 otherwise, makes the new value
                // always differ from the saved one, so the import has to bring the saved value
                // back.
                contrast.IntValue = saved == 10 ? 20 : 10;

                device.ImportJson(file);

                Assert.Equal(saved, contrast.IntValue);
                var text = Path.ChangeExtension(file, ".txt");
                File.Copy(file, text, true);
                // The .txt copy has the same content as the exported file, yet importing it
                // throws. Only the extension differs, so the import checks the file type by its
                // extension.
                Assert.Throws<InvalidOperationException>(() => device.ImportJson(text));
            }
            using (var other = Open("EV0001"))
                Assert.Throws<InvalidOperationException>(() => other.ImportJson(file));
        }

        [Fact]
        public void JsonParserSavesAndLoadsAParameterTree()
        {
            var file = Path.Combine(Path.GetTempPath(), "velvaLix-tree.json");
            using (var device = Open("EV0001"))
            {
                JsonParser.SaveParam(device.Parameters, file);

                // A machine whose culture writes 1,5 loads the same numbers.
                var culture = Thread.CurrentThread.CurrentCulture;
                // de-DE writes 0.5 as "0,5". Loading under this culture shows that the saved
                // numbers are parsed the same way under any culture, and the finally block puts
                // the thread's culture back for later tests.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                IParam loaded;
                try { loaded = JsonParser.LoadParam(file); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }

                Assert.Equal(((IIntParam)device.Parameters.GetParamNode("Width")).IntValue, ((IIntParam)loaded.GetParamNode("Width")).IntValue);
                Assert.Equal("Continuous", ((IEnumParam)loaded.GetParamNode("AcquisitionMode")).EnumStrValue);
                Assert.Equal(0.5, ((IFloatParam)loaded.GetParamNode("BalanceRatio")).MinF);
            }
        }

        [Fact]
        public void AnEightByteStructEntryReadsWhole()
        {
            var record = new SolmetorParam("Record", ParamType.Struct, new byte[] { 1, 0, 0, 0, 1, 0, 0, 0 });
            var counter = new SolmetorParam("Counter", ParamType.Integer, 0L) { StructEntryInfo = new StructEntryInfo(0, 8) };
            record.AddChild(counter);

            // The entry reads all eight bytes little-endian. Byte 0 gives 1 and byte 4 gives 2^32,
            // so the value is 0x100000001.
            Assert.Equal(0x100000001L, counter.IntValue);
        }

        [Fact]
        public void SetsAGigEAddressButRefusesOneInUse()
        {
            var cameras = SolmetorSystem.GetAvailableCameraInformation();
            var index = cameras.FindIndex(c => c.SerialNumber == "EV0003");
            var old = cameras[index].IpAddress;
            var fresh = old.Substring(0, old.LastIndexOf('.') + 1) + "77";

            // cameras[0] is EV0001, so its address is already in use, and setting EV0003 to it is
            // refused.
            Assert.Throws<InvalidOperationException>(() => SolmetorSystem.SetIPConfiguration(index, cameras[0].IpAddress));
            SolmetorSystem.SetIPConfiguration(index, fresh);
            Assert.Equal(fresh, SolmetorSystem.GetAvailableCameraInformation()[index].IpAddress);

            // EV0003 gets its old address back, because later tests look cameras up by the
            // discovered addresses.
            SolmetorSystem.SetIPConfiguration(index, old);
        }

        [Fact]
        public void CloseReleasesTheCameraAndDisposeIsRepeatable()
        {
            var device = Open("EV0002");
            device.Close();
            Assert.False(device.IsOpened);
            device.Dispose();
            // A second Dispose after Close and Dispose does not throw, and the camera can then be
            // opened again.
            device.Dispose();

            using (var again = Open("EV0002"))
                Assert.True(again.IsOpened);
        }
    }
}
