using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LanviNo
{
    /// <summary>
    /// Installs and removes the GigE filter driver and the USB3 Vision driver, and lists the network
    /// adapters and the USB3 hosts with their cameras. The driver library stays initialized from
    /// construction to Dispose; the adapter pointers handed out by GetNetworkAdapters belong to it
    /// and are not valid after Dispose. Install, remove and update report failure as false; the
    /// queries throw on any non-success code, like SolmetorNetworkAdapter.
    /// </summary>
    public class SolmetorDriverManager : IDisposable
    {
        #region Dll Import Functions

        // ----------------------------------------------------------
        // Import Functions from SolmetorDriverLib.dll
        // ----------------------------------------------------------
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int InitializeDriverLib();
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int UninitializeDriverLib();

        // Drivers
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsFilterDriverInstalled(ref bool IsInstalled);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InstallFilterDriver")]
        static private extern int InstallFilterDriverNative();
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "RemoveFilterDriver")]
        static private extern int RemoveFilterDriverNative();
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int IsU3VDriverInstalled(ref bool IsInstalled);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "InstallU3VDriver")]
        static private extern int InstallU3VDriverNative();
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "RemoveU3VDriver")]
        static private extern int RemoveU3VDriverNative();
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "UpdateU3VDriver")]
        static private extern int UpdateU3VDriverNative([MarshalAs(UnmanagedType.LPStr)] string InstanceID);

        // Network adapters
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapterCount(ref UInt32 Count);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetNetworkAdapter(UInt32 Index, out IntPtr NetworkAdapter);

        // USB3 hosts and cameras
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetUSBHostCount(ref UInt32 Count);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetUSBHostName(UInt32 Host, byte[] Name, ref UInt32 pSize);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetU3VDeviceCount(UInt32 Host, ref UInt32 Count);
        [DllImport("solmetorDriverLib.dll", CallingConvention = CallingConvention.StdCall)]
        static private extern int GetU3VDeviceInfo(UInt32 Host, UInt32 Index, byte[] InstanceID, ref UInt32 pSize, ref bool Enabled);
        #endregion

        private bool _disposed;

        public SolmetorDriverManager()
        {
            Check(InitializeDriverLib(), "initialize the driver library");
        }

        /// <summary>
        /// Throws for any code but OK, naming the step that failed.
        /// </summary>
        private static void Check(int ret, string what)
        {
            if ((SOLMETOR_DRIVER_ERROR)ret != SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK)
            {
                throw new Exception(string.Format("Failed to {0}: {1}", what, (SOLMETOR_DRIVER_ERROR)ret));
            }
        }

        private static bool Succeeded(int ret)
        {
            return (SOLMETOR_DRIVER_ERROR)ret == SOLMETOR_DRIVER_ERROR.SOLMETOR_DRIVER_ERR_OK;
        }

        private delegate int StringQuery(byte[] str, ref UInt32 size);

        /// <summary>
        /// Reads a string into a 255-byte buffer and decodes the bytes written as code page 949,
        /// as SolmetorNetworkAdapter does.
        /// </summary>
        private static string ReadString(StringQuery query, string what)
        {
            UInt32 stringSize = 255;
            byte[] str = new byte[stringSize];
            Check(query(str, ref stringSize), what);
            return Encoding.GetEncoding(949).GetString(str, 0, (int)stringSize);
        }

        public bool IsFilterDriverInstalled()
        {
            bool installed = false;
            Check(IsFilterDriverInstalled(ref installed), "check the filter driver");
            return installed;
        }

        public bool InstallFilterDriver()
        {
            return Succeeded(InstallFilterDriverNative());
        }

        public bool RemoveFilterDriver()
        {
            return Succeeded(RemoveFilterDriverNative());
        }

        public bool IsU3VDriverInstalled()
        {
            bool installed = false;
            Check(IsU3VDriverInstalled(ref installed), "check the U3V driver");
            return installed;
        }

        public bool InstallU3VDriver()
        {
            return Succeeded(InstallU3VDriverNative());
        }

        public bool RemoveU3VDriver()
        {
            return Succeeded(RemoveU3VDriverNative());
        }

        /// <summary>
        /// Puts the USB3 driver on the camera with this device instance ID. False when the USB3
        /// driver is not installed or no camera has the ID.
        /// </summary>
        public bool UpdateU3VDriver(string instanceId)
        {
            return Succeeded(UpdateU3VDriverNative(instanceId));
        }

        public UInt32 GetNetworkAdapterCount()
        {
            UInt32 count = 0;
            Check(GetNetworkAdapterCount(ref count), "get the network adapter count");
            return count;
        }

        public List<SolmetorNetworkAdapter> GetNetworkAdapters()
        {
            List<SolmetorNetworkAdapter> adapters = new List<SolmetorNetworkAdapter>();
            UInt32 count = GetNetworkAdapterCount();
            for (UInt32 i = 0; i < count; i++)
            {
                Check(GetNetworkAdapter(i, out IntPtr ptr), "get network adapter " + i);
                adapters.Add(new SolmetorNetworkAdapter(ptr));
            }
            return adapters;
        }

        /// <summary>
        /// Every USB3 host with its cameras, hosts without cameras included.
        /// </summary>
        public List<SolmetorUSBHost> GetDeviceList()
        {
            List<SolmetorUSBHost> hosts = new List<SolmetorUSBHost>();
            UInt32 hostCount = 0;
            Check(GetUSBHostCount(ref hostCount), "get the USB host count");
            for (UInt32 h = 0; h < hostCount; h++)
            {
                SolmetorUSBHost host = new SolmetorUSBHost(ReadString((byte[] str, ref UInt32 size) => GetUSBHostName(h, str, ref size), "get USB host name"));
                UInt32 deviceCount = 0;
                Check(GetU3VDeviceCount(h, ref deviceCount), "get the U3V device count");
                for (UInt32 d = 0; d < deviceCount; d++)
                {
                    bool enabled = false;
                    string instanceId = ReadString((byte[] str, ref UInt32 size) => GetU3VDeviceInfo(h, d, str, ref size, ref enabled), "get U3V device info");
                    host.Devices.Add(new SolmetorDeviceInfoU3V(instanceId, enabled));
                }
                hosts.Add(host);
            }
            return hosts;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            UninitializeDriverLib();
        }
    }
}
