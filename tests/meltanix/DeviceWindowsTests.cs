// meltaNix: DeviceWindows on the PvDotNet stand-in's simulated cameras, under Mono and Xvfb,
// and the jumbo-size lookup of MainWindow.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using meltaNix;
using PvDotNet;
using Xunit;

namespace Program.Tests.meltanix
{
    /// <summary>
    /// Shares the Cameras collection with the other camera tests, so xUnit does not run it in
    /// parallel with them.
    /// </summary>
    [Collection("Cameras")]
    public class DeviceWindowsTests
    {
        // A multicast group of the tests' own, not SetupData's default.
        private const string Group = "239.255.10.1";

        /// <summary>
        /// SelectMany flattens each interface's devices; First takes the first of the requested
        /// type with a valid configuration and throws if there is none.
        /// </summary>
        private static PvDeviceInfo Camera(PvDeviceInfoType aType)
        {
            using (var system = new PvSystem())
            {
                system.Find();
                return system.SelectMany(i => i).First(d => d.Type == aType && d.IsConfigurationValid);
            }
        }

        /// <summary>Runs a test on its own STA thread, where its windows live and its message loop runs.</summary>
        private static void OnUiThread(Action aTest)
        {
            // The exception is caught on the worker and rethrown after Join, wrapped with the
            // original as InnerException, because a failure on that thread would otherwise escape
            // outside any thread xUnit watches.
            Exception failure = null;
            var thread = new Thread(() => { try { aTest(); } catch (Exception e) { failure = e; } });
            // Windows Forms windows need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Pumps window messages every 20 ms until aDone holds or aMs (10 000 by default) has
        /// passed, then checks aDone once more, so a condition met on the last pump still counts.
        /// </summary>
        private static bool PumpUntil(Func<bool> aDone, int aMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(aMs);
            while (!aDone() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return aDone();
        }

        /// <summary>Closes every message box as it opens and counts them.</summary>
        private sealed class MessageBoxCloser : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks through the thread's message loop, so it closes boxes
            /// only while the code is pumping, for example in PumpUntil or DoEvents.
            /// </summary>
            private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
            public int Count;

            public MessageBoxCloser()
            {
                _timer.Tick += (s, e) =>
                {
                    // Every open form that is not a DeviceWindows counts as a message box; ToList
                    // copies the list first, because Close removes forms from OpenForms during the
                    // loop.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is DeviceWindows)).ToList())
                    {
                        Count++;
                        box.Close();
                    }
                };
                _timer.Start();
            }

            /// <summary>
            /// Disposing the timer stops it, so later forms are left open.
            /// </summary>
            public void Dispose() => _timer.Dispose();
        }

        /// <summary>
        /// Searches every descendant; [0] throws when no control has the name, and the cast throws
        /// when its type differs.
        /// </summary>
        private static T Find<T>(Control aWindow, string aName) where T : Control => (T)aWindow.Controls.Find(aName, true)[0];

        /// <summary>
        /// The block count is parsed from the status label's text, so non-numeric text throws a
        /// FormatException.
        /// </summary>
        private static long Blocks(Control aWindow) =>
            long.Parse(Find<StatusStrip>(aWindow, "statusStrip1").Items["toolStripStatusLabelCount"].Text);

        private static DeviceWindows Open(PvDeviceInfo aCamera, Dictionary<string, bool> aOpen, SetupData aSetup, long? aJumbo = null)
        {
            // aJumbo is passed straight to the window; the packet-size rows show its effect.
            var window = new DeviceWindows(aCamera, aOpen, aSetup, aJumbo);
            window.Show();
            // One pump lets the window handle its startup messages before the test inspects it.
            Application.DoEvents();
            return window;
        }

        /// <summary>Something other than the background colour was drawn: a frame reached the display.</summary>
        private static bool ShowsFrame(Control aWindow)
        {
            // Samples every 7th pixel in both directions, so a 70 by 70 control is checked at 10
            // by 10, or 100, points; any point that is not DarkGray counts as a frame.
            var display = Find<Control>(aWindow, "displayControl");
            using (var shot = new Bitmap(display.Width, display.Height))
            {
                display.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                int background = Color.DarkGray.ToArgb();
                for (int y = 0; y < shot.Height; y += 7)
                    for (int x = 0; x < shot.Width; x += 7)
                        if (shot.GetPixel(x, y).ToArgb() != background)
                            return true;
                return false;
            }
        }

        /// <summary>
        /// Waits for a first block and then for the count to rise again, which shows that frames
        /// keep arriving rather than just one.
        /// </summary>
        private static void PlayUntilFramesRise(DeviceWindows aWindow)
        {
            Find<Button>(aWindow, "btnPlay").PerformClick();
            Assert.True(PumpUntil(() => Blocks(aWindow) > 0), "no block counted");
            long first = Blocks(aWindow);
            Assert.True(PumpUntil(() => Blocks(aWindow) > first), "block count did not rise");
        }

        /// <summary>
        /// The rows pair a jumbo size with the packet size the GEV camera ends up with: 9014 gives
        /// 8192, 6000 gives 4096, and 4096 gives 1424. Multicast gives 1424 even with 9014, and the
        /// U3V row passes no jumbo and skips the check.
        /// </summary>
        [Theory]
        [InlineData(PvDeviceInfoType.GEV, StreamDestination.UnicastAutomatic, 9014L, 8192L)]
        [InlineData(PvDeviceInfoType.GEV, StreamDestination.UnicastAutomatic, 6000L, 4096L)]
        [InlineData(PvDeviceInfoType.GEV, StreamDestination.UnicastAutomatic, 4096L, 1424L)]
        [InlineData(PvDeviceInfoType.GEV, StreamDestination.Multicast, 9014L, 1424L)]
        [InlineData(PvDeviceInfoType.U3V, StreamDestination.UnicastAutomatic, null, null)]
        public void ControllerAndDataReceiverConnectsPlaysStopsAndCloses(PvDeviceInfoType aType, StreamDestination aDestination, long? aJumbo, long? aPacketSize)
        {
            OnUiThread(() =>
            {
                var camera = Camera(aType);
                var open = new Dictionary<string, bool>();
                var window = Open(camera, open, new SetupData { Role = Role.Both, StreamDestination = aDestination, IpAddress = Group }, aJumbo);
                // The shared dictionary is marked true under the serial while the window is open
                // and false once it closes.
                Assert.True(open[camera.SerialNumber]);
                // The "(Controller and data receiver)" suffix appears only for a multicast
                // destination.
                Assert.Equal(aDestination == StreamDestination.Multicast, window.Text.EndsWith("(Controller and data receiver)"));
                // The first tab's first control is the GenICam browser, whose parameter array
                // gives the device's features.
                var device = ((PvGUIDotNet.PvGenBrowserControl)Find<TabControl>(window, "tabControl1").TabPages[0].Controls[0]).GenParameterArray;
                if (aPacketSize != null)
                    Assert.Equal(aPacketSize, device.GetIntegerValue("GevSCPSPacketSize"));
                Assert.True(Find<Button>(window, "btnPlay").Enabled);
                Assert.False(Find<Button>(window, "btnStop").Enabled);
                // The display must be blank before Play, so that a later ShowsFrame shows streamed
                // data.
                Assert.False(ShowsFrame(window));

                PlayUntilFramesRise(window);
                Assert.True(PumpUntil(() => ShowsFrame(window)), "no frame on the display");
                Assert.True(Find<Button>(window, "btnStop").Enabled);

                Find<Button>(window, "btnStop").PerformClick();
                // Play is enabled again only after Stop has been handled, so the test pumps until
                // that happens.
                Assert.True(PumpUntil(() => Find<Button>(window, "btnPlay").Enabled));
                window.Close();
                Assert.False(open[camera.SerialNumber]);
            });
        }

        [Theory]
        [InlineData("btnPlay")]
        [InlineData("btnStop")]
        public void PlayOrStopAfterTheLinkDropsShowsTheError(string aButton)
        {
            OnUiThread(() =>
            {
                var window = Open(Camera(PvDeviceInfoType.GEV), new Dictionary<string, bool>(), new SetupData { Role = Role.Both });
                // For the Stop row the camera streams first, so that Stop is enabled when it is
                // clicked.
                if (aButton == "btnStop")
                    PlayUntilFramesRise(window);
                // The window's private device is read by reflection; if the field is renamed,
                // GetField returns null and this line throws.
                var device = (PvDevice)typeof(DeviceWindows).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                using (var boxes = new MessageBoxCloser())
                {
                    // The reset drops the link; the window hears of it only when its messages are pumped.
                    device.Parameters.ExecuteCommand("DeviceReset");
                    Assert.True(SpinWait.SpinUntil(() => !device.IsConnected, 10000));
                    // The error is shown in a message box rather than thrown out of the click.
                    Find<Button>(window, aButton).PerformClick();
                    Assert.NotEqual(0, boxes.Count);
                }
                window.Close();
            });
        }

        [Theory]
        [InlineData(StreamDestination.UnicastAutomatic, "")]
        [InlineData(StreamDestination.Multicast, "(Controller - " + Group + ":1042)")]
        public void ControllerStartsWhatADataReceiverShows(StreamDestination aDestination, string aTitleEnd)
        {
            OnUiThread(() =>
            {
                // The controller and receiver each get their own dictionary, so the receiver is
                // not refused as the second open in SecondOpenOfAnOpenCameraIsRefused is.
                var camera = Camera(PvDeviceInfoType.GEV);
                var controller = Open(camera, new Dictionary<string, bool>(), new SetupData { Role = Role.Controller, StreamDestination = aDestination, IpAddress = Group });
                var receiver = Open(camera, new Dictionary<string, bool>(), new SetupData { Role = Role.DataReceiver, StreamDestination = aDestination, IpAddress = Group });
                Assert.EndsWith(camera.SerialNumber + aTitleEnd, controller.Text);
                Assert.EndsWith(camera.SerialNumber + aTitleEnd.Replace("Controller", "Data receiver"), receiver.Text);
                // Each role gets its own tab: device control for the controller, image stream
                // control for the receiver.
                Assert.Single(Find<TabControl>(controller, "tabControl1").TabPages.Cast<TabPage>(), p => p.Text == "Device control");
                Assert.Single(Find<TabControl>(receiver, "tabControl1").TabPages.Cast<TabPage>(), p => p.Text == "Image stream control");
                // The receiver cannot start the stream; only the controller's Play does.
                Assert.False(Find<Button>(receiver, "btnPlay").Enabled);

                Find<Button>(controller, "btnPlay").PerformClick();
                Assert.True(PumpUntil(() => Find<Button>(controller, "btnStop").Enabled));
                // More than one block has to reach the receiver, which never pressed Play.
                Assert.True(PumpUntil(() => Blocks(receiver) > 1), "the receiver got no frames");
                Assert.True(PumpUntil(() => ShowsFrame(receiver)), "no frame on the receiver's display");

                Find<Button>(controller, "btnStop").PerformClick();
                Assert.True(PumpUntil(() => Find<Button>(controller, "btnPlay").Enabled));
                receiver.Close();
                controller.Close();
            });
        }

        [Theory]
        [InlineData(PvDeviceInfoType.GEV)]
        [InlineData(PvDeviceInfoType.U3V)]
        public void SecondOpenOfAnOpenCameraIsRefused(PvDeviceInfoType aType)
        {
            OnUiThread(() =>
            {
                var camera = Camera(aType);
                var open = new Dictionary<string, bool>();
                var first = Open(camera, open, new SetupData());
                using (var boxes = new MessageBoxCloser())
                {
                    var otherOpen = new Dictionary<string, bool>();
                    // The second window gets a fresh dictionary, so the refusal comes from the
                    // camera already being open, not from the first window's entry.
                    var second = Open(camera, otherOpen, new SetupData());
                    // The refused window is either disposed or hidden, depending on how it closes.
                    Assert.True(PumpUntil(() => second.IsDisposed || !second.Visible));
                    Assert.Equal(1, boxes.Count);
                    Assert.False(otherOpen[camera.SerialNumber]);
                }
                Assert.True(open[camera.SerialNumber]);
                // The first window still streams after the refused second open.
                PlayUntilFramesRise(first);
                first.Close();
            });
        }

        [Theory]
        [InlineData(null)]
        public void JumboSizeIsUnknownWithoutAnAdapterEntry(string aInstanceId)
        {
            // Mono has no WPF: the first load of JumboReader's enclosing MainWindow fails on its
            // WPF base class, and the nested class loads on the next try.
            try
            {
                Jumbo(aInstanceId);
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            // The second call loads the nested class and returns null for a null instance id.
            Assert.Null(Jumbo(aInstanceId));
        }

        /// <summary>
        /// NoInlining keeps the MainWindow reference inside this method, so the type-load failure
        /// is raised at the call inside the try, not when the test method itself is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static long? Jumbo(string aInstanceId) => MainWindow.JumboReader.GetJumboPacketBytesByInstanceId(aInstanceId);
    }
}
