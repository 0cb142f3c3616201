/*
 * Exercises SolmetorCamCtrl through the native camera library the tests load, checking returned
 * values or the native error code carried by SolmetorNativeException, which Code extracts. xUnit
 * constructs the class anew for each test and calls Dispose afterwards, so every test starts with
 * a freshly initialised system and ends with it freed. Cameras must be enumerated with
 * UpdateDevice before OpenDevice, which Open does in that order. Several tests rely on the
 * library's camera list, feature defaults and pixel pattern, which the assertions spell out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using solmetorCamCtrlLibrary;
using Xunit;
using static solmetorCamCtrlLibrary.SolmetorCamCtrl;

namespace Program.Tests.CamCtrl
{
    /// <summary>
    /// SolmetorCamCtrl on the solmetorCamCtrl stand-in (stubs/solmetorCamCtrl). All in one class:
    /// each instance starts and frees the one native system, so these tests must not run in parallel.
    /// </summary>
    public class SolmetorCamCtrlTests : IDisposable
    {
        /// <summary>
        /// Constructing the instance initialises the native system, as the first test checks with
        /// IsInitSystem straight away.
        /// </summary>
        private readonly SolmetorCamCtrl cam = new SolmetorCamCtrl();

        /// <summary>
        /// Runs after every test, even one that already disposed the instance:
        /// SystemIsInitialisedUntilDisposed shows a repeated Dispose does not throw.
        /// </summary>
        public void Dispose() => cam.Dispose();

        /// <summary>
        /// UpdateDevice is needed first because the device list is empty until it runs
        /// (GetAvailableCameraNum is 0 before), so OpenDevice would find no camera at index.
        /// </summary>
        private int Open(uint index = 0)
        {
            cam.UpdateDevice();
            return cam.OpenDevice(index);
        }

        /// <summary>
        /// Fails the test unless the call throws SolmetorNativeException, and returns the code it
        /// carries so callers can compare it with a cast SolmetorError value.
        /// </summary>
        private static int Code(Action call) => Assert.Throws<SolmetorNativeException>(call).ErrorCode;

        [Fact]
        public void SystemIsInitialisedUntilDisposed()
        {
            Assert.True(cam.IsInitSystem());
            // Disposing another instance frees the system under this one.
            new SolmetorCamCtrl().Dispose();
            // The system is freed but this instance is not yet disposed, so calls fail with the
            // native NOT_INITIALIZED code rather than ObjectDisposedException.
            Assert.False(cam.IsInitSystem());
            Assert.Equal((int)SolmetorError.MCAM_ERR_NOT_INITIALIZED, Code(() => cam.UpdateDevice()));
            cam.Dispose();
            // A second Dispose is harmless; only a disposed instance refuses calls with
            // ObjectDisposedException.
            cam.Dispose();
            Assert.Throws<ObjectDisposedException>(() => cam.GetAvailableCameraNum());
        }

        [Fact]
        public void EnumeratesCamerasAndTheirInfo()
        {
            // Before UpdateDevice the list is empty; afterwards the library reports three cameras
            // at indices 0 to 2.
            Assert.Equal(0u, cam.GetAvailableCameraNum());
            cam.UpdateDevice();
            Assert.Equal(3u, cam.GetAvailableCameraNum());
            Assert.Equal("GigEVision:S1000001", cam.GetEnumDeviceID(0));
            Assert.Equal("SMC-G500C", cam.GetEnumDeviceInfo(1, SolmetorDeviceInfo.ModelName));
            Assert.Equal("169.254.10.12", cam.GetEnumDeviceInfo(1, SolmetorDeviceInfo.IpAddress));
            // Camera 2 reports an empty IP address yet still counts as connectable.
            Assert.Equal("", cam.GetEnumDeviceInfo(2, SolmetorDeviceInfo.IpAddress));
            Assert.True(cam.IsConnectable(2));
            // Index 3 is one past the last camera and gives NO_MORE_ITEM; an info kind the library
            // does not accept gives INVALID_PARAMETER.
            Assert.Equal((int)SolmetorError.MCAM_ERR_NO_MORE_ITEM, Code(() => cam.GetEnumDeviceID(3)));
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.GetEnumDeviceInfo(0, (SolmetorDeviceInfo)1)));
        }

        [Fact]
        public void OpensUnicastAndMulticastAndCloses()
        {
            // Camera 0 is opened for control, so it stops being connectable and a second control
            // open gives BUSY.
            int h = Open();
            Assert.True(cam.IsOpenDevice(h));
            Assert.False(cam.IsConnectable(0));
            Assert.Equal("GigEVision", cam.GetInterface(h));
            Assert.Equal((int)SolmetorError.MCAM_ERR_BUSY, Code(() => cam.OpenDevice(0)));
            // A monitor joins a multicast stream beside the controller, but cannot write.
            int m = cam.OpenDevice(0, SolmetorAccessType.AccessOpen, "239.192.0.1", 5000);
            // The monitor gets its own handle and reads the default ExposureTime of 10000, but any
            // write through it gives NOT_SUPPORTED.
            Assert.NotEqual(h, m);
            Assert.Equal(10000.0, cam.GetFloatReg(m, "ExposureTime"));
            Assert.Equal((int)SolmetorError.MCAM_ERR_NOT_SUPPORTED, Code(() => cam.SetFloatReg(m, "ExposureTime", 50)));
            // Closing the controlling handle makes camera 0 connectable again while the multicast
            // monitor is still open; the monitor is closed last.
            cam.CloseDevice(h);
            Assert.False(cam.IsOpenDevice(h));
            Assert.True(cam.IsConnectable(0));
            cam.CloseDevice(m);
        }

        [Theory]
        [InlineData(0u, SolmetorAccessType.AccessControl, "169.254.10.11", (int)SolmetorError.MCAM_ERR_INVALID_PARAMETER)]
        public void MulticastOpenFailures(uint index, SolmetorAccessType access, string group, int code)
        {
            // The single case asks for control access with a link-local unicast address as the
            // group, which the library rejects with INVALID_PARAMETER.
            cam.UpdateDevice();
            var ex = Assert.Throws<SolmetorNativeException>(() => cam.OpenDevice(index, access, group, 5000));
            Assert.Equal(code, ex.ErrorCode);
            // The wrapper's message names the native function, OpenDeviceMulticast, and appends
            // the code.
            Assert.Equal($"OpenDeviceMulticast failed (ErrorCode={code})", ex.Message);
            // A blank group string gives ArgumentException instead of a native error.
            Assert.Throws<ArgumentException>(() => cam.OpenDevice(index, access, " ", 5000));
        }

        [Fact]
        public void BadHandleOrUnknownFeatureThrowsWithTheNativeCode()
        {
            int h = Open();
            // h + 1 is not the handle of the one open camera; the message again names the function
            // and the native code.
            var ex = Assert.Throws<SolmetorNativeException>(() => cam.AcqStart(h + 1));
            Assert.Equal("AcqStart failed (ErrorCode=-1037)", ex.Message);
            Assert.Equal((int)SolmetorError.MCAM_ERR_NO_DEVICE, Code(() => cam.GetIntReg(-1, "Width")));
            Assert.Equal((int)SolmetorError.MCAM_ERR_NOT_FOUND, Code(() => cam.GetIntReg(h, "NoSuchFeature")));
            // The last error is kept per device, with a description.
            Assert.Equal(SolmetorError.MCAM_ERR_NOT_FOUND, cam.GetLastError(h));
            // The stored description mentions the feature name that could not be found.
            Assert.Contains("NoSuchFeature", cam.GetLastErrorDescription(h));
            cam.CloseDevice(h);
            // Closing a handle that is already closed gives NO_DEVICE, the same code as the
            // invalid handle -1.
            Assert.Equal((int)SolmetorError.MCAM_ERR_NO_DEVICE, Code(() => cam.CloseDevice(h)));
        }

        [Fact]
        public void FeaturesOfEachTypeWithRangesAndEnumEntries()
        {
            int h = Open();
            // Width runs from 64 to 1280 in steps of 8.
            cam.GetIntRegRange(h, "Width", out long min, out long max, out long inc);
            Assert.Equal((64L, 1280L, 8L), (min, max, inc));
            cam.SetIntReg(h, "Width", 320);
            // PayloadSize is derived from the image size at one byte per pixel in the default
            // Mono8: 320 × 480 = 153600.
            Assert.Equal(320L * 480, cam.GetIntReg(h, "PayloadSize"));
            cam.GetFloatRegRange(h, "Gain", out double fmin, out double fmax);
            Assert.Equal((0.0, 24.0), (fmin, fmax));
            cam.SetFloatReg(h, "Gain", 6.5);
            Assert.Equal(6.5, cam.GetFloatReg(h, "Gain"));
            cam.SetBoolReg(h, "ReverseX", true);
            Assert.True(cam.GetBoolReg(h, "ReverseX"));
            cam.SetStrReg(h, "DeviceUserID", "Left");
            Assert.Equal("Left", cam.GetStrReg(h, "DeviceUserID"));
            // Writing DeviceUserID on the open camera 0 also changes the UserId that enumeration
            // reports for index 0.
            Assert.Equal("Left", cam.GetEnumDeviceInfo(0, SolmetorDeviceInfo.UserId));
            // PixelFormat has five entries, indices 0 to 4; Mono8 is the default and entry 3 is
            // Mono12.
            Assert.Equal(5, cam.GetEnumEntrySize(h, "PixelFormat"));
            Assert.Equal("Mono12", cam.GetEnumEntryValue(h, "PixelFormat", 3));
            Assert.Equal(0x01080001, cam.GetEnumEntryIntValue(h, "PixelFormat", 0));
            Assert.Equal("Mono8", cam.GetEnumReg(h, "PixelFormat"));
            cam.SetEnumReg(h, "PixelFormat", "Mono12");
            Assert.Equal("Mono12", cam.GetEnumReg(h, "PixelFormat"));
            // Mono12 takes two bytes per pixel, so the payload doubles to 320 × 480 × 2 = 307200.
            Assert.Equal(320L * 480 * 2, cam.GetIntReg(h, "PayloadSize"));
            // Index 5 is one past the last entry.
            Assert.Equal((int)SolmetorError.MCAM_ERR_NO_MORE_ITEM, Code(() => cam.GetEnumEntryValue(h, "PixelFormat", 5)));
        }

        [Theory]
        [InlineData("PayloadSize", 64L, SolmetorError.MCAM_ERR_NOT_SUPPORTED)]
        public void SetIntRegFailures(string feature, long value, SolmetorError error)
        {
            int h = Open();
            Assert.Equal((int)error, Code(() => cam.SetIntReg(h, feature, value)));
            Assert.Equal(error, cam.GetLastError(h));
        }

        [Fact]
        public void ReadsAndWritesRegisters()
        {
            int h = Open();
            var model = new byte[16];
            // Reads 16 bytes of device memory at 0x68, where camera 0 keeps its model name as a
            // NUL-terminated ASCII string.
            cam.ReadParam(h, model, 0x68, model.Length);
            Assert.StartsWith("SMC-G130M\0", System.Text.Encoding.ASCII.GetString(model));
            // The user-defined name register backs DeviceUserID.
            cam.WriteParam(h, System.Text.Encoding.ASCII.GetBytes("Cam-A\0"), 0xE8, 6);
            Assert.Equal("Cam-A", cam.GetStrReg(h, "DeviceUserID"));
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.ReadParam(h, model, 4090, 16)));
        }

        [Fact]
        public void AcquisitionStartsStopsAndAborts()
        {
            int h = Open();
            // Grabbing before AcqStart is a state error.
            Assert.Equal((int)SolmetorError.MCAM_ERR_STATE_ERROR, Code(() => cam.GrabImage(h)));
            // With TriggerMode On, grabs wait for a trigger, so the GrabImage below blocks until
            // the abort ends it.
            cam.SetEnumReg(h, "TriggerMode", "On");
            cam.AcqStart(h);
            Assert.Equal((int)SolmetorError.MCAM_ERR_BUSY, Code(() => cam.AcqStart(h)));
            // While acquiring, a second AcqStart and a change of Width both give BUSY.
            Assert.Equal((int)SolmetorError.MCAM_ERR_BUSY, Code(() => cam.SetIntReg(h, "Width", 320)));
            // An abort from another thread ends a grab that waits for a trigger.
            var abort = new Thread(() => { Thread.Sleep(50); cam.DoAbortGrab(h); });
            abort.Start();
            Assert.Equal((int)SolmetorError.MCAM_ERR_ABORTED, Code(() => cam.GrabImage(h)));
            // Joined before reading the counter so the abort has surely finished; the aborted grab
            // counts as one grab error.
            abort.Join();
            Assert.Equal(1u, cam.GetGrabErrorCount(h));
            cam.AcqStop(h);
            // Once stopped, both a second AcqStop and an abort give STATE_ERROR.
            Assert.Equal((int)SolmetorError.MCAM_ERR_STATE_ERROR, Code(() => cam.AcqStop(h)));
            Assert.Equal((int)SolmetorError.MCAM_ERR_STATE_ERROR, Code(() => cam.DoAbortGrab(h)));
        }

        [Fact]
        public void GrabsSynchronouslyAsynchronouslyAndSingle()
        {
            int h = Open();
            // SingleGrabImage needs no AcqStart and returns a 640 × 480 Mono8 frame: one channel,
            // step 640, size 640 × 480 = 307200 bytes.
            SolmetorBuffer single = cam.SingleGrabImage(h);
            Assert.Equal((640, 480, 640, 1, 307200u), (single.image.width, single.image.height, single.image.step, single.image.channels, single.size));
            // Each sample is (x + 2y + 3 * frame) mod 256.
            Assert.Equal(5 + 2 * 7, Marshal.ReadByte(single.image.pImage, 7 * 640 + 5));
            cam.SetEnumReg(h, "TriggerMode", "On");
            cam.AcqStart(h);
            // With the trigger On and none sent nothing is queued, so the non-blocking
            // GrabImageAsync gives NO_AVAILABLE_DATA instead of waiting.
            Assert.False(cam.GetImageAvailable(h));
            Assert.Equal((int)SolmetorError.MCAM_ERR_NO_AVAILABLE_DATA, Code(() => cam.GrabImageAsync(h)));
            // Two software triggers queue two frames, block IDs 1 and 2, which the next two grabs
            // take in order.
            cam.SetCmdReg(h, "TriggerSoftware");
            cam.SetCmdReg(h, "TriggerSoftware");
            Assert.True(cam.GetImageAvailable(h));
            SolmetorBuffer first = cam.GrabImageAsync(h);
            Assert.Equal(1ul, first.blockID);
            // The ref form fills the buffer it is given.
            IntPtr pixels = single.image.pImage;
            cam.GrabImage(h, ref single);
            // The second frame has blockID 2 and pixel (0, 0) equals 3, that is 3 × 1, so the
            // formula's frame number is the block ID minus one; the pixels land in the memory
            // single already owned.
            Assert.Equal((2ul, pixels, (byte)3), (single.blockID, single.image.pImage, Marshal.ReadByte(pixels)));
            cam.AcqStop(h);
            // The count of 3 includes the single grab made before AcqStart, so starting
            // acquisition does not reset it.
            Assert.Equal(3u, cam.GetGrabCount(h));
        }

        [Fact]
        public void InitsAndFreesBuffers()
        {
            int h = Open();
            // Three channels for the current 640 × 480 image give step 640 × 3 = 1920 and 640 ×
            // 480 × 3 = 921600 bytes.
            SolmetorBuffer buffer = cam.InitBuffer(h, 3);
            Assert.Equal((1, 640 * 3, 3, 640u * 480 * 3), (buffer.isAlloced ? 1 : 0, buffer.image.step, buffer.image.channels, buffer.size));
            cam.FreeBuffer(ref buffer);
            // FreeBuffer resets the caller's struct to default, so a second free sees no
            // allocation and gives INVALID_PARAMETER.
            Assert.Equal(default(SolmetorBuffer), buffer);
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.FreeBuffer(ref buffer)));
            // A buffer made for a smaller image cannot take a larger one.
            SolmetorBuffer small = cam.InitBuffer(h);
            // Width is changed before AcqStart because it gives BUSY during acquisition; frames
            // 1280 wide no longer fit the buffer made at 640.
            cam.SetIntReg(h, "Width", 1280);
            cam.AcqStart(h);
            Assert.Equal((int)SolmetorError.MCAM_ERR_BUFFER_TOO_SMALL, Code(() => cam.GrabImage(h, ref small)));
            cam.AcqStop(h);
            cam.SetBufferCount(h, 2);
            Assert.Equal(2u, cam.GetBufferCount(h));
            // A buffer count of 0 is rejected.
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.SetBufferCount(h, 0)));
        }

        [Fact]
        public void GrabTimesOutAndCallsTheTimeoutCallback()
        {
            int h = Open();
            int timeouts = 0;
            // Native code calls this delegate through a pointer, so it is kept reachable by the
            // GC.KeepAlive at the end of the test.
            GrabCallback onTimeout = (SolmetorGrabEventId id, ref SolmetorBuffer b, IntPtr user) => timeouts++;
            cam.RegisterGrabCallback(h, SolmetorGrabEventId.GrabTimeout, onTimeout, IntPtr.Zero);
            // A short 50 ms timeout; with the trigger On and none sent, the grab below can only
            // time out.
            cam.SetGrabTimeout(h, 50);
            Assert.Equal(50u, cam.GetGrabTimeout(h));
            cam.SetEnumReg(h, "TriggerMode", "On");
            cam.AcqStart(h);
            Assert.Equal((int)SolmetorError.MCAM_ERR_TIMEOUT, Code(() => cam.GrabImage(h)));
            // One timeout fires the callback once, counts one grab error and no successful grab.
            Assert.Equal((1, 1u, 0u), (timeouts, cam.GetGrabErrorCount(h), cam.GetGrabCount(h)));
            GC.KeepAlive(onTimeout);
        }

        [Theory]
        [InlineData(1u, "BayerRG8", SolmetorConvertColor.BayerRG2BGR, new byte[] { 3, 1, 0 })]
        public void ConvertsColours(uint index, string format, SolmetorConvertColor code, byte[] secondPixel)
        {
            int h = Open(index);
            cam.SetEnumReg(h, "PixelFormat", format);
            SolmetorBuffer raw = cam.SingleGrabImage(h);
            SolmetorBuffer dst = cam.CvtColor(raw, code);
            Assert.Equal((640, 480, secondPixel.Length), (dst.image.width, dst.image.height, dst.image.channels));
            var pixel = new byte[secondPixel.Length];
            // Skips the first pixel: with one byte per channel the second pixel starts
            // secondPixel.Length bytes in.
            Marshal.Copy(dst.image.pImage + secondPixel.Length, pixel, 0, pixel.Length);
            Assert.Equal(secondPixel, pixel);
            // A conversion code the library does not support gives INVALID_PARAMETER.
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.CvtColor(raw, (SolmetorConvertColor)0x00012120)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExportsAndImportsSettings(bool json)
        {
            int h = Open();
            // GetTempFileName creates an empty file that each export overwrites; the finally block
            // deletes it, so the last import finds no file.
            string file = Path.GetTempFileName();
            try
            {
                cam.SetFloatReg(h, "Gain", 6);
                cam.SetEnumReg(h, "PixelFormat", "Mono12");
                if (json) cam.ExportJson(h, file); else cam.ExportXML(h, file);
                cam.SetFloatReg(h, "Gain", 0);
                cam.SetEnumReg(h, "PixelFormat", "Mono8");
                // Both values come back, so the first export, made with the default visibility,
                // included the Expert feature Gain.
                if (json) cam.ImportJson(h, file); else cam.ImportXML(h, file);
                Assert.Equal((6.0, "Mono12"), (cam.GetFloatReg(h, "Gain"), cam.GetEnumReg(h, "PixelFormat")));
                // Gain is an Expert feature, left out at Beginner visibility.
                if (json) cam.ExportJson(h, file, SolmetorVisibility.Beginner); else cam.ExportXML(h, file, SolmetorVisibility.Beginner);
                Assert.DoesNotContain("Gain", File.ReadAllText(file));
                Assert.Contains("PixelFormat", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
            var ex = Assert.Throws<SolmetorNativeException>(() => { if (json) cam.ImportJson(h, file); else cam.ImportXML(h, file); });
            // The message names the native import function, with its ST_ prefix, and the code for
            // the missing file.
            Assert.Equal($"ST_Import{(json ? "Json" : "XML")} failed (ErrorCode=-1014)", ex.Message);
        }

        [Fact]
        public void CallsGrabAndEventCallbacks()
        {
            int h = Open();
            var seen = new List<string>();
            // The user pointer registered below, 7, is handed back unchanged to the callback along
            // with the block ID.
            GrabCallback onImage = (SolmetorGrabEventId id, ref SolmetorBuffer b, IntPtr user) => seen.Add($"{id} {b.blockID} {user}");
            // Records the event id, the 64-bit value the event data points to, and the data
            // length.
            EventCallback onEvent = (e, user) => seen.Add($"{e.id} {Marshal.ReadInt64(e.data)} {e.dataLength}");
            cam.RegisterGrabCallback(h, SolmetorGrabEventId.NewImage, onImage, (IntPtr)7);
            cam.RegisterEventCallback(h, SolmetorEventId.AcquisitionTransferEnd, onEvent, IntPtr.Zero);
            cam.SingleGrabImage(h);
            // AcquisitionTransferEnd arrives before NewImage, both for block 1; the event data is
            // 8 bytes holding 1.
            Assert.Equal(new[] { "AcquisitionTransferEnd 1 8", "NewImage 1 7" }, seen);
            cam.UnregisterGrabCallback(h, SolmetorGrabEventId.NewImage);
            cam.UnregisterEventCallback(h, SolmetorEventId.AcquisitionTransferEnd);
            cam.SingleGrabImage(h);
            // With both callbacks unregistered, the second grab adds nothing.
            Assert.Equal(2, seen.Count);
            // Unregistering again gives NOT_FOUND, and an event id the library does not accept
            // gives INVALID_PARAMETER.
            Assert.Equal((int)SolmetorError.MCAM_ERR_NOT_FOUND, Code(() => cam.UnregisterGrabCallback(h, SolmetorGrabEventId.NewImage)));
            Assert.Equal((int)SolmetorError.MCAM_ERR_INVALID_PARAMETER, Code(() => cam.RegisterEventCallback(h, (SolmetorEventId)0x11, onEvent, IntPtr.Zero)));
            // Keeps both delegates alive until after the last grab that could call them.
            GC.KeepAlive(onImage);
            GC.KeepAlive(onEvent);
        }
    }
}
