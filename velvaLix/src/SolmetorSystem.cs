/*
 * Finds the vendor's cameras through PvSystem, keeps what it found in two static caches, opens
 * devices from those caches and changes the IP settings of GigE cameras. A discovery call fills
 * s_list_camera_info and s_deviceInfo together and sorts both by serial number, so the same index
 * names the same camera in each. OpenCamera and SetIPConfiguration read only these caches, so they
 * throw DeviceNotFoundException until a discovery call has found at least one camera. Every public
 * entry first runs Initialize once, so devices opened here are disposed when the process exits or
 * the domain unloads.
 */
using Newtonsoft.Json;
using PvDotNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace velvaLix
{
    /// <summary>
    /// system class
    /// </summary>
    public static class SolmetorSystem
    {
        /// <summary>
        /// Shared by the exceptions thrown when a cached entry cannot be matched or has no network
        /// information.
        /// </summary>
        private const string NoDeviceInfoMessage = "There is no information for the selected device.";

        /// <summary>
        /// Holds PvDeviceInfo objects typed as object; readers use Cast&lt;PvDeviceInfo&gt;, which
        /// throws if any element is another type. It stays index-aligned with s_list_camera_info.
        /// </summary>
        private static List<object> s_deviceInfo;
        private static List<ICameraInfo> s_list_camera_info;
        /// <summary>
        /// Every device handed out by OpenCamera, kept so Dispose can release it; the list is
        /// locked both when adding and when disposing.
        /// </summary>
        private static readonly List<SolmetorDevice> s_devices;
        /// <summary>
        /// Set to true only by Initialize, so the exit handlers are registered on the first public
        /// call rather than in the static constructor.
        /// </summary>
        private static bool s_isInitialized;

        /// <summary>
        /// The SetDllDirectory function adds a directory to the search path used to locate DLLs for the application.
        /// </summary>
        /// <param name="lpPathName">Pointer to a null-terminated string that specifies the directory to be added to the search path.dll</param>
        /// <returns>
        /// If the function succeeds, the return value is nonzero. If the function fails, the return value is zero.
        /// </returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Runs once before any member is used, so the DLL directory is in place before the first
        /// PvSystem or device call. If the variable is missing or empty, the search path is left
        /// unchanged, and the result of SetDllDirectory is ignored.
        /// </summary>
        static SolmetorSystem()
        {
            const string VelvaLixRoot = "CVSCAM_ROOT";

            var rootPath = System.Environment.GetEnvironmentVariable(VelvaLixRoot);

            if (!string.IsNullOrEmpty(rootPath))
                SetDllDirectory(Path.Combine(rootPath, "Binaries"));

            s_deviceInfo = new List<object>();
            s_list_camera_info = new List<ICameraInfo>();
            s_devices = new List<SolmetorDevice>();
            s_isInitialized = false;
        }

        /// <summary>
        /// Registers Dispose on both process exit and domain unload; if both fire, the second call
        /// finds an empty list because Dispose clears it.
        /// </summary>
        private static void Initialize()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                Dispose();
            };

            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                Dispose();
            };

            s_isInitialized = true;
        }

        /// <summary>
        /// Disposes each opened device under the lock, then clears the list so no device is
        /// disposed twice by a later call.
        /// </summary>
        private static void Dispose()
        {
            lock (s_devices)
            {
                foreach (var device in s_devices)
                    device.Dispose();

                s_devices.Clear();
            }
        }

        /// <summary>
        /// Gets the available camera information list.
        /// </summary>
        /// <returns>
        /// Camera information list (velvaLix.ICameraInfo)
        /// </returns>
        public static List<ICameraInfo> GetAvailableCameraInformation()
        {
            // Lazy setup, repeated at the top of each public method, because there is no separate
            // init call.
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            // Both caches are emptied first, so a camera that is no longer found drops out and
            // indexes from an earlier call no longer apply. The camera list is a new one, so a
            // list returned earlier stays whole.
            s_deviceInfo.Clear();
            s_list_camera_info = new List<ICameraInfo>();

            // The PvSystem is disposed when the using block ends; only the collected info objects
            // are kept.
            using (var system = new PvSystem())
            {
                // Fixed 500 ms search; the other overload lets the caller choose this value.
                system.DetectionTimeout = 500;

                system.Find();

                // Walks every interface and, for each, device indexes 0 through DeviceCount - 1.
                foreach (var @interface in system)
                {
                    for (uint j = 0; j < @interface.DeviceCount; j++)
                    {
                        var deviceInfo = @interface.GetDeviceInfo(j);

                        // Case-insensitive vendor filter; devices that do not match are skipped
                        // and appear in neither cache.
                        if (deviceInfo.VendorName.ToLower().Contains("evnedor"))
                        {
                            var camInfo = new CameraInfo();

                            InterfaceInfo interfaceInfo = null;

                            // Only GigE devices get host interface data; the interface is cast to
                            // PvNetworkAdapter and its first IP configuration is used. USB3
                            // cameras keep a null InterfaceInfo, which SetIPConfiguration rejects.
                            if (deviceInfo.Type == PvDeviceInfoType.GigEVision)
                            {
                                interfaceInfo = new InterfaceInfo
                                {
                                    Name = @interface.Name,
                                    MacAddress = ((PvNetworkAdapter)@interface).MACAddress,
                                    IpAddress = ((PvNetworkAdapter)@interface).IPConfigurations[0].IPAddress,
                                    SubnetMask = ((PvNetworkAdapter)@interface).IPConfigurations[0].SubnetMask,
                                    DefaultGateway = ((PvNetworkAdapter)@interface).DefaultGateway
                                };
                            }

                            // Sets the interface type and, for GigE, the camera's own MAC and IP
                            // address.
                            CheckCameraInterface(deviceInfo, camInfo);

                            camInfo.InterfaceInfo = interfaceInfo;
                            camInfo.UserID = deviceInfo.UserDefinedName;
                            camInfo.ModelName = deviceInfo.ModelName;
                            camInfo.SerialNumber = deviceInfo.SerialNumber;
                            camInfo.DeviceVersion = deviceInfo.Version;
                            camInfo.ConnectID = deviceInfo.ConnectionID;
                            camInfo.IsConfigurationValid = deviceInfo.IsConfigurationValid;

                            // Both caches are appended in the same order, so before sorting, index
                            // i of one matches index i of the other.
                            s_list_camera_info.Add(camInfo);
                            s_deviceInfo.Add(deviceInfo);
                        }
                    }
                }
            }

            // OrderBy is a stable sort and both lists are sorted on the same serial numbers from
            // the same insertion order, so the pairing survives. For example, cameras found as "B"
            // then "A" become A, B in both lists.
            s_list_camera_info = s_list_camera_info.OrderBy(p => p.SerialNumber).ToList();
            // Casts to PvDeviceInfo to sort by serial number, then stores the result back as a
            // list of object.
            s_deviceInfo = s_deviceInfo.Cast<PvDeviceInfo>().OrderBy(p => p.SerialNumber).ToList().Cast<object>().ToList();

            // Returns the same list instance that OpenCamera and SetIPConfiguration index into, so
            // a caller adding or removing items shifts the indexes those methods use.
            return s_list_camera_info;
        }

        /// <summary>
        /// Gets the available camera information list.
        /// </summary>
        /// <param name="uTimeout">Timeout value for finding devices (msec)</param>
        /// <returns>
        /// Camera information list (velvaLix.ICameraInfo)
        /// </returns>
        public static List<ICameraInfo> GetAvailableCameraInformation(uint uTimeout)
        {
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            // Same steps as the parameterless overload; only the detection timeout differs.
            s_deviceInfo.Clear();
            s_list_camera_info = new List<ICameraInfo>();

            using (var system = new PvSystem())
            {
                // The caller's value, in milliseconds, replaces the fixed 500 ms.
                system.DetectionTimeout = uTimeout;

                system.Find();

                foreach (var @interface in system)
                {
                    for (uint j = 0; j < @interface.DeviceCount; j++)
                    {
                        var deviceInfo = @interface.GetDeviceInfo(j);

                        if (deviceInfo.VendorName.ToLower().Contains("evnedor"))
                        {
                            var camInfo = new CameraInfo();

                            InterfaceInfo interfaceInfo = null;

                            if (deviceInfo.Type == PvDeviceInfoType.GigEVision)
                            {
                                interfaceInfo = new InterfaceInfo
                                {
                                    Name = @interface.Name,
                                    MacAddress = ((PvNetworkAdapter)@interface).MACAddress,
                                    IpAddress = ((PvNetworkAdapter)@interface).IPConfigurations[0].IPAddress,
                                    SubnetMask = ((PvNetworkAdapter)@interface).IPConfigurations[0].SubnetMask,
                                    DefaultGateway = ((PvNetworkAdapter)@interface).DefaultGateway
                                };
                            }

                            CheckCameraInterface(deviceInfo, camInfo);

                            camInfo.InterfaceInfo = interfaceInfo;
                            camInfo.UserID = deviceInfo.UserDefinedName;
                            camInfo.ModelName = deviceInfo.ModelName;
                            camInfo.SerialNumber = deviceInfo.SerialNumber;
                            camInfo.DeviceVersion = deviceInfo.Version;
                            camInfo.ConnectID = deviceInfo.ConnectionID;
                            camInfo.IsConfigurationValid = deviceInfo.IsConfigurationValid;

                            s_list_camera_info.Add(camInfo);
                            s_deviceInfo.Add(deviceInfo);
                        }
                    }
                }
            }

            s_list_camera_info = s_list_camera_info.OrderBy(p => p.SerialNumber).ToList();
            s_deviceInfo = s_deviceInfo.Cast<PvDeviceInfo>().OrderBy(p => p.SerialNumber).ToList().Cast<object>().ToList();

            return s_list_camera_info;
        }

        #region Private Methods

        /// <summary>
        /// Check the camera interface type.
        /// </summary>
        /// <param name="deviceInfo">GEV or U3V device</param>
        /// <param name="cameraInfo">camera information</param>
        /// <returns></returns>
        private static void CheckCameraInterface(PvDeviceInfo deviceInfo, CameraInfo cameraInfo)
        {
            // Types other than GigE and USB3 leave CamInterface at its default and MacAddress and
            // IpAddress null.
            switch (deviceInfo.Type)
            {
                case PvDeviceInfoType.GigEVision:
                    {
                        cameraInfo.CamInterface = CameraInterface.GigE;

                        // GigE device info is expected to be a PvDeviceInfoGEV; if it is not, the
                        // as-cast gives null and the next line throws.
                        var deviceInfoGEV = deviceInfo as PvDeviceInfoGEV;
                        cameraInfo.MacAddress = deviceInfoGEV.MACAddress;
                        cameraInfo.IpAddress = deviceInfoGEV.IPAddress;
                        break;
                    }
                case PvDeviceInfoType.USB3Vision:
                    {
                        cameraInfo.CamInterface = CameraInterface.U3V;
                        break;
                    }
            }
        }

        #endregion

        #region Open/Close Device

        /// <summary>
        /// Open SolmetorDevice instance.
        /// </summary>
        /// <param name="CameraIndex">Device list index</param>
        /// <param name="Rediscovery">Re-detect the camera</param>
        /// <returns>
        /// Device handle (velvaLix.SolmetorDevice)
        /// </returns>
        public static SolmetorDevice OpenCamera(int CameraIndex, bool Rediscovery = false)
        {
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            // Rediscovery refreshes both caches first, so CameraIndex is taken against the new
            // sorted list.
            if (Rediscovery)
                GetAvailableCameraInformation();

            // Also covers the case where no discovery call has been made yet.
            if (s_deviceInfo.Count == 0)
            {
                throw new DeviceNotFoundException();
            }

            // An index outside the list throws ArgumentOutOfRangeException from the list indexer;
            // only a null entry leads to DeviceNotFoundException with the message.
            var info = s_deviceInfo[CameraIndex] as PvDeviceInfo ?? throw new DeviceNotFoundException(NoDeviceInfoMessage);
            SolmetorDevice device = null;

            if (info.Type == PvDeviceInfoType.GigEVision)
            {
                // Reads the interface name from the camera list at the same index, which depends
                // on the two caches staying aligned.
                device = new SolmetorDevice(info, s_list_camera_info[CameraIndex].InterfaceInfo.Name);
            }
            else if (info.Type == PvDeviceInfoType.USB3Vision)
            {
                // USB3 devices have no network interface, so an empty interface name is passed.
                device = new SolmetorDevice(info, "");
            }

            // Any device type other than GigE or USB3 leaves device null and ends up here.
            if (device == null)
                throw new InvalidOperationException("The selected device could not be opened.");

            lock (s_devices)
            {
                // Registered so it is disposed at process exit or domain unload.
                s_devices.Add(device);
            }

            return device;
        }

        /// <summary>
        /// Alternate method taking camera information as an argument to open SolmetorDevice instance.
        /// </summary>
        /// <param name="CamInfo">Camera Information</param>
        /// <param name="Rediscovery">Re-detect the camera</param>
        /// <returns>
        /// Device handle (velvaLix.SolmetorDevice)
        /// </returns>
        public static SolmetorDevice OpenCamera(ICameraInfo CamInfo, bool Rediscovery = false)
        {
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            if (Rediscovery)
                GetAvailableCameraInformation();

            if (s_deviceInfo.Count == 0)
            {
                throw new DeviceNotFoundException();
            }

            // Matches by serial number rather than by index, so a CamInfo from an earlier
            // discovery still works if that camera is in the current cache. With duplicate serial
            // numbers, the first one in sorted order wins.
            var info = s_deviceInfo.Cast<PvDeviceInfo>().FirstOrDefault(p => p.SerialNumber == CamInfo.SerialNumber) ?? throw new DeviceNotFoundException(NoDeviceInfoMessage);
            SolmetorDevice device = null;

            if (info.Type == PvDeviceInfoType.GigEVision)
            {
                // Uses the interface name carried by the caller's CamInfo, not the cached one.
                device = new SolmetorDevice(info, CamInfo.InterfaceInfo.Name);
            }
            else if (info.Type == PvDeviceInfoType.USB3Vision)
            {
                device = new SolmetorDevice(info, "");
            }

            if (device == null)
                throw new InvalidOperationException("The selected device could not be opened.");

            lock (s_devices)
            {
                s_devices.Add(device);
            }

            return device;
        }
        #endregion

        /// <summary>
        /// Set ip addresses of camera.
        /// </summary>
        /// <param name="CameraIndex">Device list index</param>
        /// <param name="ipAddress">IP address</param>
        /// <returns>
        /// void
        /// </returns>
        public static void SetIPConfiguration(int CameraIndex, string ipAddress)
        {
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            if (s_deviceInfo.Count == 0)
                throw new DeviceNotFoundException();

            if (s_list_camera_info.Count == 0)
                throw new DeviceNotFoundException();

            // Discovery only stores CameraInfo objects, so this as-cast gives the stored object;
            // an index outside the list throws from the indexer.
            var camInfo = s_list_camera_info[CameraIndex] as CameraInfo;

            if (camInfo.CamInterface != CameraInterface.GigE)
                throw new InvalidOperationException("The selected device is not GigE camera.");

            if (camInfo.InterfaceInfo == null)
                throw new InvalidOperationException(NoDeviceInfoMessage);

            // The duplicate check runs only when the address actually changes, so setting a camera
            // to its current address goes straight to the write.
            if (camInfo.IpAddress != ipAddress)
            {
                var ipAddresses = new List<string>();

                // Collects the current address of every cached GigE camera, including the selected
                // camera's own.
                foreach (var deviceInfo in s_deviceInfo.Cast<PvDeviceInfo>())
                {
                    if (deviceInfo.Type == PvDeviceInfoType.GigEVision)
                    {
                        var deviceInfoGEV = deviceInfo as PvDeviceInfoGEV;
                        ipAddresses.Add(deviceInfoGEV.IPAddress);
                    }
                }

                ipAddresses.Sort();

                var hashSet = new HashSet<string>(ipAddresses);

                if (!hashSet.Add(ipAddress))
                    throw new InvalidOperationException(string.Format("The IP address ( {0} ) is already in use. Please check the IP address.", ipAddress));
            }

            // Addresses the camera by its MAC, so the write does not need the current IP. The
            // subnet mask comes from the host interface and the gateway is set to all zeros.
            PvDeviceGEV.SetIPConfiguration(camInfo.MacAddress,
                ipAddress,
                camInfo.InterfaceInfo.SubnetMask,
                "0.0.0.0");

            // Rediscovers with the default 500 ms timeout so both caches show the new address
            // before later index-based calls.
            GetAvailableCameraInformation();
        }

        /// <summary>
        /// Alternate method taking camera information as an argument to set ip addresses of camera.
        /// </summary>
        /// <param name="camInfo">Camera Information</param>
        /// <param name="ipAddress">IP address</param>
        /// <returns>
        /// void
        /// </returns>
        public static void SetIPConfiguration(ICameraInfo camInfo, string ipAddress)
        {
            if (!s_isInitialized)
            {
                SolmetorSystem.Initialize();
            }

            if (s_deviceInfo.Count == 0)
                throw new DeviceNotFoundException();

            if (s_list_camera_info.Count == 0)
                throw new DeviceNotFoundException();

            if (camInfo.CamInterface != CameraInterface.GigE)
                throw new InvalidOperationException("The selected device is not GigE camera.");

            if (camInfo.InterfaceInfo == null)
                throw new InvalidOperationException(NoDeviceInfoMessage);

            // Compares against the address in the caller's object, which may be older than the
            // cache. Unlike the index overload, this one does not rediscover after writing, so the
            // caches keep the old address until the next discovery call.
            if (camInfo.IpAddress != ipAddress)
            {
                var ipAddresses = new List<string>();

                foreach (var deviceInfo in s_deviceInfo.Cast<PvDeviceInfo>())
                {
                    if (deviceInfo.Type == PvDeviceInfoType.GigEVision)
                    {
                        var deviceInfoGEV = deviceInfo as PvDeviceInfoGEV;
                        ipAddresses.Add(deviceInfoGEV.IPAddress);
                    }
                }

                ipAddresses.Sort();

                var hashSet = new HashSet<string>(ipAddresses);

                if (!hashSet.Add(ipAddress))
                    throw new InvalidOperationException(string.Format("The IP address ( {0} ) is already in use. Please check the IP address.", ipAddress));
            }

            PvDeviceGEV.SetIPConfiguration(camInfo.MacAddress,
                ipAddress,
                camInfo.InterfaceInfo.SubnetMask,
                "0.0.0.0");
        }
    }
}
