using PvDotNet;

namespace evraRex
{
    /// <summary>
    /// A GigE camera found by discovery and the SDK name of the adapter it was found on.
    /// </summary>
    public class DeviceInfoGEV
    {
        public string InterfaceID { get; set; }
        public PvDeviceInfoGEV DeviceInfo { get; set; }
    }
}
