using System;
using System.Net;
using PvDotNet;

namespace evraRex
{
    /// <summary>
    /// Writes a camera's IP configuration through its standard GigE Vision features. The camera is
    /// reached by its MAC address, so it is still found after SetForceIP gave it a temporary
    /// address. LLA stays on in every mode, as GigE Vision requires; the camera uses the new
    /// configuration from its next start.
    /// </summary>
    public static class CameraIPConfiguration
    {
        public static void SetDHCP(DeviceInfo deviceInfo)
        {
            Write(deviceInfo, dhcp: true, persistent: false, null);
        }

        public static void SetPersistent(DeviceInfo deviceInfo, string ip, string subnet, string gateway)
        {
            Write(deviceInfo, dhcp: false, persistent: true, parameters =>
            {
                parameters.SetIntegerValue("GevPersistentIPAddress", ToInteger(ip));
                parameters.SetIntegerValue("GevPersistentSubnetMask", ToInteger(subnet));
                parameters.SetIntegerValue("GevPersistentDefaultGateway", ToInteger(gateway));
            });
        }

        public static void SetLLA(DeviceInfo deviceInfo)
        {
            Write(deviceInfo, dhcp: false, persistent: false, null);
        }

        private static void Write(DeviceInfo deviceInfo, bool dhcp, bool persistent, Action<PvGenParameterArray> addresses)
        {
            var device = new PvDeviceGEV();
            device.Connect(deviceInfo.Device_Info.MACAddress);
            try
            {
                addresses?.Invoke(device.Parameters);
                device.Parameters.SetBooleanValue("GevCurrentIPConfigurationLLA", true);
                device.Parameters.SetBooleanValue("GevCurrentIPConfigurationDHCP", dhcp);
                device.Parameters.SetBooleanValue("GevCurrentIPConfigurationPersistentIP", persistent);
            }
            finally
            {
                device.Disconnect();
            }
        }

        // The features hold an address as an integer with the first octet in the high byte.
        private static long ToInteger(string address)
        {
            return (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(address).GetAddressBytes(), 0));
        }
    }
}
