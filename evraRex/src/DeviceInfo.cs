using PvDotNet;

namespace evraRex
{
    /// <summary>
    /// One row of the scan: a network adapter (NIC_* members) or a camera on it (Device_* members,
    /// with its adapter's addressing copied into the NIC_* members).
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string nicId, string name, string description, DeviceInfoState state)
        {
            NIC_ID = nicId;
            Name = name;
            NIC_Description = description;
            State = state;
        }

        /// <summary>
        /// A camera row. Its state and configuration come from the discovery answer: a camera
        /// whose address is not usable from its adapter is NotSameSubnet, one that cannot be
        /// opened is AlreadyOpen. The configuration is the first scheme the camera tries at boot:
        /// Persistent, then DHCP, then LLA.
        /// </summary>
        public DeviceInfo(PvDeviceInfoGEV info)
        {
            Device_Info = info;
            Name = info.ModelName;
            if (!info.IsConfigurationValid)
                State = DeviceInfoState.NotSameSubnet;
            else if (!info.IsOpenAccessible)
                State = DeviceInfoState.AlreadyOpen;
            else
                State = DeviceInfoState.Success;
            Cam_StrIpConfiguration = info.IsPersistentIPEnabled ? "Persistent" : info.IsDHCPEnabled ? "DHCP" : "LLA";
        }

        public string Name { get; set; }
        public DeviceInfoState State { get; set; }

        public string NIC_ID { get; set; }
        public string NIC_Description { get; set; }
        /// <summary>True when the adapter uses DHCP.</summary>
        public bool NIC_EnableDHCP { get; set; }
        public string NIC_IPAddress { get; set; }
        public string NIC_SubnetMask { get; set; }
        public string NIC_DefaultGateway { get; set; }

        public PvDeviceInfoGEV Device_Info { get; set; }
        public string Device_ParentID { get; set; }
        public string Device_ParentName { get; set; }
        /// <summary>"Persistent", "DHCP" or "LLA".</summary>
        public string Cam_StrIpConfiguration { get; set; }
    }
}
