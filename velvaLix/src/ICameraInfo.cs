namespace velvaLix
{
    /// <summary>
    /// Interface Class of Camera Network Information.
    /// </summary>
    public class InterfaceInfo
    {
        /// <summary>
        /// Get or set the camera interface name.
        /// </summary>
        /// <returns>
        /// Interface name (e.g.: Local Area Connection)
        /// </returns>
        public string Name
        {
            // This is the name of the host network adapter the GigE camera was found on;
            // OpenCamera passes it when opening the device.
            get; 
            set;
        }

        /// <summary>
        /// Get or set the camera interface mac address.
        /// </summary>
        /// <returns>
        /// Interface mac address (e.g.: ac:1f:0f:06:20:03)
        /// </returns>
        public string MacAddress
        {
            // This and the addresses below describe the host adapter, not the camera. IpAddress
            // and SubnetMask come from the adapter's first IP configuration.
            get;
            set;
        }

        /// <summary>
        /// Get or set the current IP address.
        /// </summary>
        /// <returns>
        /// Current IP address (for example: 192.168.200.100)
        /// </returns>
        public string IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the current subnet mask.
        /// </summary>
        /// <returns>
        /// Current subnet mask(for example: 255.255.255.0)
        /// </returns>
        public string SubnetMask
        {
            // SetIPConfiguration gives this mask to the camera when it assigns a new address.
            get;
            set;
        }

        /// <summary>
        /// Get or set the current default gateway.
        /// </summary>
        /// <returns>
        /// Current default gateway(for example: 192.168.200.254)
        /// </returns>
        public string DefaultGateway
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Interface Class of Camera Information.
    /// </summary>
    public class CameraInfo : ICameraInfo
    {
        /// <summary>
        /// Get or set the camera interface type.
        /// </summary>
        /// <returns>
        /// Camera Interface type (velvaLix.CameraInterface)
        /// </returns>
        public CameraInterface CamInterface 
        { 
            // It stays at the enum's default for device types other than GigE and USB3.
            get; 
            set; 
        }

        /// <summary>
        /// Get or set the camera network information. (Only available for GigE camera.)
        /// </summary>
        /// <returns>
        /// Camera network information (velvaLix.InterfaceInfo)
        /// </returns>
        public InterfaceInfo InterfaceInfo
        {
            // It is null for USB3 cameras, and SetIPConfiguration refuses a camera without it.
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera user id.
        /// </summary>
        /// <returns>
        /// Camera user id
        /// </returns>
        public string UserID
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera model name.
        /// </summary>
        /// <returns>
        /// Camera model name
        /// </returns>
        public string ModelName
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera serial number.
        /// </summary>
        /// <returns>
        /// Camera serial number
        /// </returns>
        public string SerialNumber
        {
            // Discovery sorts on this value and OpenCamera(ICameraInfo) matches devices by it; if
            // two cameras share it, the first match wins.
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera device version.
        /// </summary>
        /// <returns>
        /// Camera device version
        /// </returns>
        public string DeviceVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera mac address.
        /// </summary>
        /// <returns>
        /// Camera mac address (only available for GigE camera.)
        /// </returns>
        public string MacAddress
        {
            // These are the camera's own addresses, left null for USB3 cameras. SetIPConfiguration
            // addresses the camera by this MAC.
            get;
            set;
        }

        /// <summary>
        /// Get or set the current ip address of camera.
        /// </summary>
        /// <returns>
        /// Current IP address of camera (only available for GigE camera.)
        /// </returns>
        public string IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the camera connection id.
        /// </summary>
        /// <returns>
        /// connection id
        /// </returns>
        public string ConnectID
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set whether the current IP configuration is valid.
        /// </summary>
        /// <returns>
        /// Return True (if valid) or False (if invalid)
        /// </returns>
        public bool IsConfigurationValid
        {
            get;
            set;
        }
    }
}
