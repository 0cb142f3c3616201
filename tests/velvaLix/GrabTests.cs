/*
 * Drives simulated cameras opened by serial through a grab: set the mode and delivery type, start,
 * optionally trigger, wait for a frame, stop, then check the frame's format and content. Single
 * grabs and the stream counters are checked on separate cameras. The Cameras collection keeps
 * these tests from running in parallel with other classes in that collection.
 */
using System.Drawing;
using System.Threading;
using velvaLix;
using Xunit;

namespace Program.Tests.velvaLix
{
    [Collection("Cameras")]
    public class GrabTests
    {
        [Theory]
        [InlineData(GrabMode.ContinuousGrab, ReceiveImageType.RawImage)]
        [InlineData(GrabMode.ContinuousGrab, ReceiveImageType.Bitmap)]
        [InlineData(GrabMode.SoftwareTrigger, ReceiveImageType.RawImage)]
        [InlineData(GrabMode.SoftwareTrigger, ReceiveImageType.Bitmap)]
        public void GrabDeliversFramesOfTheCameraFormat(GrabMode mode, ReceiveImageType type)
        {
            using (var device = CameraTests.Open("EV0001"))
            {
                // The CameraEvent handler sets this on each NewImage event, and each successful
                // WaitOne resets it, so every wait below needs a fresh frame.
                var received = new AutoResetEvent(false);
                device.CameraEvent += (s, e) => { if (e.Event == CameraEventType.NewImage) received.Set(); };
                device.GrabMode = mode;
                device.ReceiveImageType = type;

                device.GrabStart();
                if (mode == GrabMode.SoftwareTrigger)
                {
                    // In trigger mode no frame may arrive before the software trigger, and 300 ms
                    // without one is taken as proof.
                    Assert.False(received.WaitOne(300));
                    device.ExecuteTriggerSoftware();
                }
                Assert.True(received.WaitOne(3000));
                // The device's own NewImageEvent must be signalled too, not just the CameraEvent
                // callback.
                Assert.True(device.NewImageEvent.WaitOne(3000));
                device.GrabStop();

                var image = device.GetImage();
                if (type == ReceiveImageType.RawImage)
                {
                    var raw = Assert.IsType<RawImage>(image);
                    // A step of 640 equals the width, one byte per BayerRG8 pixel, so index 640
                    // below is the first pixel of the second row.
                    Assert.Equal((640, 480, "BayerRG8", 640), (raw.Width, raw.Height, raw.PixelFormat, raw.Step));
                    // The simulated picture rises by 1 a column and 2 a row.
                    Assert.Equal((byte)(raw.RawImageData[0] + 1), raw.RawImageData[1]);
                    Assert.Equal((byte)(raw.RawImageData[0] + 2), raw.RawImageData[640]);
                }
                else
                {
                    var bitmap = Assert.IsType<Bitmap>(image);
                    Assert.Equal(new Size(640, 480), bitmap.Size);
                }
            }
        }

        [Fact]
        public void SingleGrabReturnsOneFrameAndRestoresContinuousMode()
        {
            using (var device = CameraTests.Open("EV0002"))
            {
                var image = Assert.IsType<RawImage>(device.SingleGrabImage(3000));

                Assert.Equal((640, 480, "Mono8"), (image.Width, image.Height, image.PixelFormat));
                // The single frame must not also be left for GetImage, and the acquisition mode
                // must be back at Continuous afterwards.
                Assert.Null(device.GetImage());
                Assert.Equal("Continuous", ((IEnumParam)device.Parameters.GetParamNode("AcquisitionMode")).EnumStrValue);
            }
        }

        [Fact]
        public void StreamStatisticsFollowTheDeliveredFrames()
        {
            using (var device = CameraTests.Open("EV0003"))
            {
                device.ReceiveImageType = ReceiveImageType.RawImage;
                device.GrabStart();
                Thread.Sleep(500);
                device.GrabStop();

                var blocks = device.GetBlockCount();
                Assert.InRange(blocks, 3UL, 30UL);
                // One frame may still be in transit when GrabStop runs, so the received images may
                // trail the block count by one.
                Assert.InRange(device.ReceivedImages.Count, (int)blocks - 1, (int)blocks);
                Assert.InRange(device.GetAcquisitionRate(), 10.0, 40.0);
                // Bandwidth divided by frame rate gives the bits per frame: 640 × 480 × 8 =
                // 2,457,600, with 1% allowed either way.
                Assert.InRange(device.GetBandwidth() / device.GetAcquisitionRate(), 640 * 480 * 8 * 0.99, 640 * 480 * 8 * 1.01);
                Assert.Equal(0UL, device.GetErrorCount());
                Assert.Equal("OK", device.GetLastError());
            }
        }
    }
}
