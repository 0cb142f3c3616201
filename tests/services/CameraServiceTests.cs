/*
 * Tests that run CameraService on the simulated cameras and check discovery, opening and closing,
 * forcing an IP address, each polarization processing mode, splitting a frame into angles, and
 * writing video. Every test that opens a camera runs CameraDiscovery first, because opening before
 * discovery throws "No Device". Dispose publishes ExitApplicationEvent, which closes every open
 * camera, so no test leaves a camera held. The "Cameras" collection runs these tests one at a time
 * with the other camera tests, because they share the same simulated devices.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CamGuide.Core.Events;
using OpenCvSharp;
using Prism.Events;
using Service.Camera.Implementations;
using Service.Core.Types.Camera;
using velvaLix;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests.Services
{
    /// <summary>CameraService on the cameras of the PvDotNet stand-in's simulation file.</summary>
    [Collection("Cameras")]
    public class CameraServiceTests : IDisposable
    {
        /// <summary>
        /// GigE is the serial of the simulated GigE camera, and Polarization is the serial of the
        /// U3V camera that the polarization tests process.
        /// </summary>
        private const string GigE = "EV0001", Polarization = "EV0002";
        private readonly EventAggregator _events = new EventAggregator();
        /// <summary>
        /// The service is built on the test's own EventAggregator. Publishing on _events is
        /// therefore how a test reaches the service's exit handling.
        /// </summary>
        private readonly CameraService _service;
        private readonly ITestOutputHelper _output;

        public CameraServiceTests(ITestOutputHelper output)
        {
            _output = output;
            _service = new CameraService(_events);
        }

        /// <summary>
        /// Publishing the exit event here releases any camera a test left open, before the next
        /// test in the collection tries to open it.
        /// </summary>
        public void Dispose() => _events.GetEvent<ExitApplicationEvent>().Publish();

        /// <summary>OpenCV's native library exists for x64 only; elsewhere the test stops here, saying so.</summary>
        private bool NoOpenCv()
        {
            // On x64 this returns false and the test goes on. On other architectures the test
            // returns early, so it passes without checking anything.
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64) return false;
            _output.WriteLine("Skipped: OpenCV's native library (libOpenCvSharpExtern) exists for x64 only.");
            return true;
        }

        [Fact]
        public void Discovery_FindsSimulatedCameras()
        {
            var infos = _service.CameraDiscovery();

            Assert.Contains(infos, i => i.SerialNumber == GigE && i.CamInterface == CameraInterface.GigE);
            Assert.Contains(infos, i => i.SerialNumber == Polarization && i.CamInterface == CameraInterface.U3V);
            // CameraDiscovery returns the same list instance that it stores in CameraInfos, not a
            // copy.
            Assert.Same(infos, _service.CameraInfos);
        }

        [Fact]
        public void OpenBeforeDiscovery_Throws()
        {
            Assert.Equal("No Device", Assert.Throws<Exception>(() => _service.CameraOpen(GigE)).Message);
        }

        [Fact]
        public void OpenThenClose()
        {
            _service.CameraDiscovery();

            _service.CameraOpen(GigE);
            Assert.True(_service.IsOpenCamera(GigE));
            // Opening a camera adds a video-writer entry for it. A polarization entry appears only
            // after CreatePolarizationImage, so there is none yet.
            Assert.True(_service.SolmetorVideoWriter.ContainsKey(GigE));
            Assert.False(_service.SolmetorPolarization.ContainsKey(GigE));

            _service.CameraClose(GigE);
            Assert.False(_service.IsOpenCamera(GigE));
            // Closing removes the camera's video-writer entry. This was the only camera open, so
            // the map ends up empty.
            Assert.Empty(_service.SolmetorVideoWriter);
        }

        [Fact]
        public void ExitApplicationEvent_ClosesEveryOpenCamera()
        {
            _service.CameraDiscovery();
            _service.CameraOpen(GigE);
            // Two cameras are open when the exit event is published, so the test shows that every
            // device entry and writer entry is cleared, not just one.
            _service.CameraOpen("CR0001");

            _events.GetEvent<ExitApplicationEvent>().Publish();

            Assert.Empty(_service.SolmetorDevices);
            Assert.Empty(_service.SolmetorVideoWriter);
        }

        [Fact]
        public void ForceIp_ChangesGigEAddress_AndRefusesU3V()
        {
            var gige = _service.CameraDiscovery().Single(i => i.SerialNumber == GigE);
            string oldAddress = gige.IpAddress, newAddress = "192.168.10.50";
            try
            {
                // The try/finally puts the old address back even if the assert fails. Later tests
                // and classes expect the discovered addresses to stay the same.
                _service.CameraForceIp(gige, newAddress);
                // A new discovery is needed here, because the address is read from fresh device
                // information and not from the gige object passed in.
                Assert.Equal(newAddress, _service.CameraDiscovery().Single(i => i.SerialNumber == GigE).IpAddress);
            }
            finally
            {
                _service.CameraForceIp(gige, oldAddress);
            }

            var u3v = _service.CameraInfos.Single(i => i.SerialNumber == Polarization);
            // Forcing an IP address is allowed only on GigE cameras. A U3V camera throws this
            // exact message.
            Assert.Equal("Camera interface is not GigE.", Assert.Throws<Exception>(() => _service.CameraForceIp(u3v, newAddress)).Message);
        }

        /// <summary>
        /// A 4x4 frame of 2x2 blocks a=40, b=90 (even row), c=30, d=120 (odd row): S0=160, S1=80,
        /// S2=60, so AoP 0.5*atan2(60,80) = 18.4 degrees (+90), DoLP 100/160, reflection 50.
        /// </summary>
        private static RawImage PolarizedFrame() =>
            new RawImage(Enumerable.Range(0, 16).Select(i => (byte)(i / 4 % 2 == 0 ? (i % 2 == 0 ? 40 : 90) : (i % 2 == 0 ? 30 : 120))).ToArray(), 4, 4, 1, 16, 4, "Mono8");

        /// <summary>
        /// Every 2x2 block of the frame is the same, so each mode gives one uniform output pixel,
        /// repeated at all 16 positions. Modes with three bytes per pixel give three-channel
        /// output.
        /// </summary>
        [Theory]
        [InlineData(PolarizedImageProcessingMode.AopProc, new byte[] { 108 })]
        [InlineData(PolarizedImageProcessingMode.AopPseudoProc, new byte[] { 0, 230, 24 })]
        [InlineData(PolarizedImageProcessingMode.DolpProc, new byte[] { 159 })]
        [InlineData(PolarizedImageProcessingMode.IntensityProc, new byte[] { 80 })]
        [InlineData(PolarizedImageProcessingMode.ExtractedReflectionProc, new byte[] { 50 })]
        [InlineData(PolarizedImageProcessingMode.RemoveReflectionProc, new byte[] { 30 })]
        [InlineData(PolarizedImageProcessingMode.DirectionOfPolarizationProc, new byte[] { 217, 136, 82 })]
        public void Polarization_EachMode(PolarizedImageProcessingMode mode, byte[] pixel)
        {
            if (NoOpenCv()) return;
            _service.CameraDiscovery();
            _service.CameraOpen(Polarization);

            _service.CreatePolarizationImage(Polarization, 4, 4, mode);
            // In PolarizedFrame, index i sits in row i/4 and column i%4. For example, i=5 is row 1
            // (odd) and column 1 (odd), so its byte is 120.
            RawImage image = _service.MonoToPolarization(Polarization, PolarizedFrame());

            Assert.Equal(pixel.Length, image.Channels);
            // The expected data is the pixel's bytes repeated 16 times, so the output is one pixel
            // for every input pixel of the 4x4 frame.
            Assert.Equal(Enumerable.Repeat(pixel, 16).SelectMany(p => p), image.RawImageData);
        }

        [Fact]
        public void Polarization_NoneOrOtherCamera_ReturnsFrameUnchanged()
        {
            if (NoOpenCv()) return;
            _service.CameraDiscovery();
            _service.CameraOpen(Polarization);
            var frame = PolarizedFrame();

            // With mode None, MonoToPolarization returns the same frame object it was given, with
            // no processing.
            _service.CreatePolarizationImage(Polarization, 4, 4, PolarizedImageProcessingMode.None);

            Assert.Same(frame, _service.MonoToPolarization(Polarization, frame));
            // GigE never had CreatePolarizationImage or CreatePolarizationDegreeImage called on
            // it. Its frame passes through unchanged, and MonoToDegree gives null instead of angle
            // images.
            Assert.Same(frame, _service.MonoToPolarization(GigE, frame));
            Assert.Null(_service.MonoToDegree(GigE, frame));
        }

        [Fact]
        public void Polarization_SplitsFourAngles()
        {
            if (NoOpenCv()) return;
            _service.CameraDiscovery();
            _service.CameraOpen(Polarization);

            _service.CreatePolarizationDegreeImage(Polarization, 4, 4);
            // MonoToDegree returns four images, one per angle. Each is uniform because every block
            // repeats, so Distinct().Single() holds.
            RawImage[] angles = _service.MonoToDegree(Polarization, PolarizedFrame());

            // 0, 45, 90, 135 degrees: odd row odd column, even row odd column, even/even, odd/even.
            Assert.Equal(new byte[] { 120, 90, 40, 30 }, angles.Select(a => a.RawImageData.Distinct().Single()));
        }

        [Fact]
        public void Video_WritesFramesToFile()
        {
            if (NoOpenCv()) return;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            _service.CameraDiscovery();
            _service.CameraOpen(GigE);

            // The writer is set up for 64x48 frames at 10 fps, and the folder is where the file
            // gets written.
            _service.CreateVideoWriter(GigE, folder, 64, 48, 10, false);
            for (int n = 0; n < 5; n++)
                _service.VideoWrite(GigE, new RawImage(Enumerable.Repeat((byte)(n * 40), 64 * 48).ToArray(), 64, 48, 1, 64 * 48, 64, "Mono8"));
            _service.VideoClose(GigE);

            // The file is named with the pattern Evnedor_EV0001_(*).avi, and the folder must hold
            // exactly one such file.
            string file = Assert.Single(Directory.GetFiles(folder, "Evnedor_EV0001_(*).avi"));
            using (var capture = new VideoCapture(file))
                Assert.Equal(5, (int)capture.Get(VideoCaptureProperties.FrameCount));
            // VideoClose drops the writer, so any later VideoWrite throws until CreateVideoWriter
            // is called again.
            Assert.Equal("VideoWriter is not initialized.", Assert.Throws<Exception>(() => _service.VideoWrite(GigE, PolarizedFrame())).Message);
            Directory.Delete(folder, true);
        }
    }
}
