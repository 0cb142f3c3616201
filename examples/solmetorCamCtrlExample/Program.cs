/*
 * Console example that lists the cameras found, opens camera 0, reads and sets ExposureTime, grabs
 * one frame, prints it and frees it. The exit code is 1 when no camera was found and 0 otherwise.
 */
using System;
using solmetorCamCtrlLibrary;

namespace solmetorCamCtrlExample
{
    /// <summary>
    /// Example of the solmetorCamCtrlLibrary wrapper: init, enumerate, open the first camera, read
    /// and set a feature, grab one image, close.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // The using block disposes the wrapper on every path, including the early return when
            // the count is 0.
            using (var camCtrl = new SolmetorCamCtrl())
            {
                camCtrl.UpdateDevice();
                uint count = camCtrl.GetAvailableCameraNum();
                Console.WriteLine("Cameras found: {0}", count);
                for (uint i = 0; i < count; i++)
                {
                    Console.WriteLine("  [{0}] {1} {2} S/N {3}", i, camCtrl.GetEnumDeviceID(i),
                        camCtrl.GetEnumDeviceInfo(i, SolmetorDeviceInfo.ModelName),
                        camCtrl.GetEnumDeviceInfo(i, SolmetorDeviceInfo.SerialNumber));
                }
                if (count == 0)
                {
                    return 1;
                }

                // Every call that follows takes this handle, and the finally block closes it even
                // when a feature call or the grab throws.
                int hDevice = camCtrl.OpenDevice(0);
                try
                {
                    Console.WriteLine("ExposureTime: {0} us", camCtrl.GetFloatReg(hDevice, "ExposureTime"));
                    // The value is in microseconds, as the printed unit shows, so this is 20 ms.
                    camCtrl.SetFloatReg(hDevice, "ExposureTime", 20000);
                    Console.WriteLine("ExposureTime set to: {0} us", camCtrl.GetFloatReg(hDevice, "ExposureTime"));

                    SolmetorBuffer buffer = camCtrl.SingleGrabImage(hDevice);
                    // The first pixel is read straight from the image memory, so the read must
                    // come before FreeBuffer releases that memory.
                    Console.WriteLine("Grabbed block {0}: {1}x{2}, {3} channel(s), {4} bytes, first pixel {5}",
                        buffer.blockID, buffer.image.width, buffer.image.height, buffer.image.channels, buffer.size,
                        System.Runtime.InteropServices.Marshal.ReadByte(buffer.image.pImage));
                    camCtrl.FreeBuffer(ref buffer);
                }
                finally
                {
                    camCtrl.CloseDevice(hDevice);
                }
            }
            return 0;
        }
    }
}
