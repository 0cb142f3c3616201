// Example for the velvaLix camera library: discovers the cameras, opens the first one, grabs one
// frame and prints its size and pixel format. On this machine the cameras are the PvDotNet
// stand-in's simulated ones (stubs/PvDotNet/PvDotNetSimulation.json).
using System;
using velvaLix;

namespace velvaLixExample
{
    internal static class Program
    {
        private static int Main()
        {
            var cameras = SolmetorSystem.GetAvailableCameraInformation();
            Console.WriteLine($"{cameras.Count} camera(s) found");
            foreach (var info in cameras)
                Console.WriteLine($"  {info.CamInterface} {info.ModelName} {info.SerialNumber} {info.IpAddress}");
            if (cameras.Count == 0)
                return 1;

            using (var device = SolmetorSystem.OpenCamera(0))
            {
                device.ReceiveImageType = ReceiveImageType.RawImage;
                if (!(device.SingleGrabImage(2000) is RawImage image))
                {
                    Console.WriteLine("No frame was received.");
                    return 2;
                }
                Console.WriteLine($"Grabbed {image.Width} x {image.Height} {image.PixelFormat} ({image.BufferSize} bytes) from {cameras[0].ModelName}");
            }
            return 0;
        }
    }
}
