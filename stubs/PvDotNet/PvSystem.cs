// Stand-in for the camera SDK's discovery (PvDotNet.dll: PvSystem, PvInterface,
// PvNetworkAdapter, PvUSBHostController, PvIPConfiguration, PvDeviceInfo and its GEV/U3V kinds),
// written from the calls made by velvaLix, meltaNix, talviZo and evraRex. What Find reports comes
// from the simulation's JSON and its current state (addresses set by SetIPConfiguration).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PvDotNet
{
    public enum PvDeviceInfoType { GEV, U3V, PleoraProtocol, GigEVision = GEV, USB3Vision = U3V }

    public enum PvInterfaceType { Unknown, NetworkAdapter, USBHostController }

    public enum PvUSBSpeed { Unknown, Low, Full, High, Super }

    public class PvSystem : IEnumerable<PvInterface>, IDisposable
    {
        private readonly List<PvInterface> _interfaces = new List<PvInterface>();

        /// <summary>Milliseconds Find waits for devices to answer; a simulated device answers after its "responseMs".</summary>
        public uint DetectionTimeout { get; set; } = 1500;

        /// <summary>
        /// Find returns at once here, listing only the simulated cameras whose responseMs is within
        /// DetectionTimeout, while the SDK's discovery waits on the network for device replies
        /// until that timeout.
        /// </summary>
        public PvResult Find()
        {
            _interfaces.Clear();
            var sim = Simulation.Instance;
            foreach (var adapter in sim.Adapters)
                _interfaces.Add(new PvNetworkAdapter(adapter, Answering(sim, adapter.Name)));
            foreach (var host in sim.UsbHosts)
                _interfaces.Add(new PvUSBHostController(host, Answering(sim, host.Name)));
            return new PvResult(PvResultCode.OK);
        }

        private IEnumerable<PvDeviceInfo> Answering(Simulation aSim, string aInterface) =>
            aSim.Cameras.Where(c => c.Interface == aInterface && c.ResponseMs <= DetectionTimeout).Select(PvDeviceInfo.Create);

        public IEnumerator<PvInterface> GetEnumerator() => _interfaces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class PvInterface : IEnumerable<PvDeviceInfo>
    {
        private readonly List<PvDeviceInfo> _devices;

        internal PvInterface(SimInterface aSpec, PvInterfaceType aType, IEnumerable<PvDeviceInfo> aDevices)
        {
            Name = aSpec.Name;
            DisplayID = aSpec.DisplayID;
            Type = aType;
            _devices = aDevices.ToList();
        }

        public string Name { get; }
        public string DisplayID { get; }
        public PvInterfaceType Type { get; }
        public uint DeviceCount => (uint)_devices.Count;

        public PvDeviceInfo GetDeviceInfo(uint aIndex) => _devices[(int)aIndex];

        public IEnumerator<PvDeviceInfo> GetEnumerator() => _devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PvIPConfiguration
    {
        internal PvIPConfiguration(string aIPAddress, string aSubnetMask)
        {
            IPAddress = aIPAddress;
            SubnetMask = aSubnetMask;
        }

        public string IPAddress { get; }
        public string SubnetMask { get; }
    }

    public class PvNetworkAdapter : PvInterface
    {
        internal PvNetworkAdapter(SimInterface aSpec, IEnumerable<PvDeviceInfo> aDevices)
            : base(aSpec, PvInterfaceType.NetworkAdapter, aDevices)
        {
            MACAddress = aSpec.MAC;
            IPConfigurations = new List<PvIPConfiguration> { new PvIPConfiguration(aSpec.IP, aSpec.Mask) };
            DefaultGateway = aSpec.Gateway;
        }

        public string MACAddress { get; }
        public List<PvIPConfiguration> IPConfigurations { get; }
        public string DefaultGateway { get; }
    }

    public class PvUSBHostController : PvInterface
    {
        internal PvUSBHostController(SimInterface aSpec, IEnumerable<PvDeviceInfo> aDevices)
            : base(aSpec, PvInterfaceType.USBHostController, aDevices)
        {
        }
    }

    /// <summary>What discovery saw of one device, at the time of the Find.</summary>
    public class PvDeviceInfo
    {
        internal readonly SimCamera Camera;

        internal PvDeviceInfo(SimCamera aCamera)
        {
            Camera = aCamera;
            Type = aCamera.IsGEV ? PvDeviceInfoType.GEV : PvDeviceInfoType.U3V;
            VendorName = aCamera.Vendor;
            ModelName = aCamera.Model;
            SerialNumber = aCamera.Serial;
            UserDefinedName = aCamera.UserName;
            Version = aCamera.Version;
            IsConfigurationValid = aCamera.IsConfigurationValid;
            IsOpenAccessible = aCamera.Controller == null;
            ConnectionID = aCamera.ConnectionID;
            InterfaceName = aCamera.Interface;
        }

        internal static PvDeviceInfo Create(SimCamera aCamera) =>
            aCamera.IsGEV ? new PvDeviceInfoGEV(aCamera) : (PvDeviceInfo)new PvDeviceInfoU3V(aCamera);

        public PvDeviceInfoType Type { get; }
        public string VendorName { get; }
        public string ModelName { get; }
        public string SerialNumber { get; }
        public string UserDefinedName { get; }
        public string Version { get; }
        public bool IsConfigurationValid { get; }
        /// <summary>False while another connection controls the device.</summary>
        public bool IsOpenAccessible { get; }
        public string ConnectionID { get; }
        public string InterfaceName { get; }
        public string DisplayID => VendorName + " " + ModelName + " (" + SerialNumber + ")";

        public override string ToString() => DisplayID;
    }

    public class PvDeviceInfoGEV : PvDeviceInfo
    {
        internal PvDeviceInfoGEV(SimCamera aCamera) : base(aCamera)
        {
            MACAddress = aCamera.MAC;
            IPAddress = aCamera.IP;
            SubnetMask = aCamera.Mask;
            DefaultGateway = aCamera.Gateway;
            IsDHCPEnabled = aCamera.State.Get("GevCurrentIPConfigurationDHCP")?.Stored is true;
            IsPersistentIPEnabled = aCamera.State.Get("GevCurrentIPConfigurationPersistentIP")?.Stored is true;
        }

        public string MACAddress { get; }
        public string IPAddress { get; }
        public string SubnetMask { get; }
        public string DefaultGateway { get; }
        /// <summary>The IP configuration schemes the camera reports as enabled.</summary>
        public bool IsDHCPEnabled { get; }
        public bool IsPersistentIPEnabled { get; }
    }

    public class PvDeviceInfoU3V : PvDeviceInfo
    {
        internal PvDeviceInfoU3V(SimCamera aCamera) : base(aCamera)
        {
            Speed = aCamera.Speed;
        }

        public PvUSBSpeed Speed { get; }
    }
}
