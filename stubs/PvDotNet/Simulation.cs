// Stand-in for the cameras behind the camera SDK (PvDotNet.dll): the simulated network adapters,
// USB hosts and cameras, read from PvDotNetSimulation.json beside this assembly or from the file
// named by the environment variable PVDOTNET_SIMULATION. Each camera keeps its feature values,
// register memory, address and acquisition state for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PvDotNet
{
    internal class SimInterface
    {
        public string Name, DisplayID, MAC, IP, Mask, Gateway;

        public SimInterface(JObject o)
        {
            Name = (string)o["name"];
            DisplayID = (string)o["displayId"] ?? Name;
            MAC = (string)o["mac"];
            IP = (string)o["ip"];
            Mask = (string)o["mask"];
            Gateway = (string)o["gateway"] ?? "0.0.0.0";
        }
    }

    internal class Simulation
    {
        public const string EnvironmentVariable = "PVDOTNET_SIMULATION";
        public const string DefaultFileName = "PvDotNetSimulation.json";

        private static readonly Lazy<Simulation> s_instance = new Lazy<Simulation>(() => new Simulation(Load()));

        public static Simulation Instance => s_instance.Value;

        public readonly List<SimInterface> Adapters, UsbHosts;
        public readonly List<SimCamera> Cameras;

        private Simulation(JObject aRoot)
        {
            Adapters = aRoot["adapters"].Select(a => new SimInterface((JObject)a)).ToList();
            UsbHosts = aRoot["usbHosts"].Select(a => new SimInterface((JObject)a)).ToList();
            Cameras = aRoot["cameras"].Select(c => new SimCamera((JObject)c, (JObject)aRoot["featureSets"], this)).ToList();
        }

        private static JObject Load()
        {
            var path = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(path))
            {
                var assembly = typeof(Simulation).Assembly;
                path = new[] { Path.GetDirectoryName(assembly.Location), Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), AppDomain.CurrentDomain.BaseDirectory }
                    .Select(d => Path.Combine(d, DefaultFileName)).FirstOrDefault(File.Exists);
            }
            if (path == null || !File.Exists(path))
                throw new PvException(PvResultCode.CANNOT_OPEN_FILE, $"The camera simulation file {path ?? DefaultFileName} was not found.");
            return JObject.Parse(File.ReadAllText(path));
        }

        public SimCamera FindCamera(string aId) =>
            Cameras.FirstOrDefault(c => c.ConnectionID == aId || c.IP == aId || c.MAC == aId || c.Serial == aId)
            ?? throw new PvException(PvResultCode.NOT_FOUND, $"No device answers at {aId}.");

        public static string ToAddress(object aNumber) =>
            aNumber is long n ? string.Join(".", new[] { 24, 16, 8, 0 }.Select(shift => (n >> shift) & 0xFF)) : null;

        public static long ToNumber(string aAddress) => aAddress == null ? 0 :
            IPAddress.TryParse(aAddress, out var ip) ? ip.GetAddressBytes().Aggregate(0L, (n, b) => (n << 8) | b)
            : aAddress.Split(':', '-').Aggregate(0L, (n, b) => (n << 8) | Convert.ToInt64(b, 16));
    }

    internal class SimCamera
    {
        private readonly Simulation _sim;
        private readonly bool _configurationValid;
        private readonly Dictionary<long, byte> _memory = new Dictionary<long, byte>();

        public readonly string Interface, Vendor, Model, Serial, Version;
        public readonly bool IsGEV;
        public readonly PvUSBSpeed Speed;
        public readonly uint ResponseMs;
        public string MAC, IP, Mask, Gateway;

        /// <summary>Feature layouts (categories with features) for the device, its stream and the host-side link.</summary>
        public readonly JArray DeviceSpec, StreamSpec, CommunicationSpec;
        /// <summary>The camera's own feature values; every connection reads and writes these.</summary>
        public readonly PvGenParameterArray State;

        public readonly object Lock = new object();
        public PvDevice Controller;
        public bool StreamEnabled, Acquiring;
        private long _frameId, _framesLeft;
        private int _pendingTriggers;
        private DateTime _nextFrame;

        public SimCamera(JObject o, JObject aSets, Simulation aSim)
        {
            _sim = aSim;
            IsGEV = (string)o["type"] == "GEV";
            Interface = (string)o["interface"];
            Vendor = (string)o["vendor"];
            Model = (string)o["model"];
            Serial = (string)o["serial"];
            Version = (string)o["version"] ?? "1.0.0";
            MAC = (string)o["mac"];
            IP = (string)o["ip"];
            Mask = (string)o["mask"];
            Gateway = (string)o["gateway"] ?? "0.0.0.0";
            _configurationValid = (bool?)o["configurationValid"] ?? true;
            Speed = (PvUSBSpeed)Enum.Parse(typeof(PvUSBSpeed), (string)o["usbSpeed"] ?? "Super");
            ResponseMs = (uint?)o["responseMs"] ?? 10;

            DeviceSpec = Compose(aSets, o["features"]);
            StreamSpec = Compose(aSets, o["streamFeatures"]);
            CommunicationSpec = Compose(aSets, o["communicationFeatures"]);
            var info = new Dictionary<string, string>
            {
                ["DeviceVendorName"] = Vendor, ["DeviceModelName"] = Model, ["DeviceSerialNumber"] = Serial,
                ["DeviceID"] = Serial, ["DeviceVersion"] = Version, ["DeviceUserID"] = (string)o["userName"] ?? "",
            };
            foreach (var feature in Features(DeviceSpec))
            {
                var name = (string)feature["name"];
                if (info.TryGetValue(name, out var value))
                    feature["value"] = value;
                if (o["overrides"]?[name] is JObject change)
                    feature.Merge(change, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            }
            State = new PvGenParameterArray(DeviceSpec);
        }

        private static JArray Compose(JObject aSets, JToken aNames) =>
            new JArray((aNames ?? new JArray()).SelectMany(n => (JArray)aSets[(string)n].DeepClone()));

        private static IEnumerable<JObject> Features(JArray aSpec) => aSpec.SelectMany(c => c["features"]).Cast<JObject>();

        private SimInterface Adapter => _sim.Adapters.FirstOrDefault(a => a.Name == Interface);

        public string UserName => State.Get("DeviceUserID")?.Stored as string ?? "";
        public string ConnectionID => IsGEV ? IP : Serial;

        public bool IsConfigurationValid => _configurationValid && (!IsGEV || Adapter == null
            || (Simulation.ToNumber(IP) & Simulation.ToNumber(Adapter.Mask)) == (Simulation.ToNumber(Adapter.IP) & Simulation.ToNumber(Adapter.Mask)));

        private object Value(string aName) => State.Get(aName)?.Stored;

        public PvPixelType PixelType => (PvPixelType)Enum.Parse(typeof(PvPixelType), (string)Value("PixelFormat") ?? "Mono8");
        public uint Width => (uint)(long)Value("Width");
        public uint Height => (uint)(long)Value("Height");
        public uint PayloadSize => (uint)((ulong)Width * Height * (((uint)PixelType >> 16) & 0xFF) / 8);

        /// <summary>
        /// Takes the device for a connection. Control access is exclusive: a second controller is
        /// refused with IN_USE. Read-only access may share the device.
        /// </summary>
        public void Connect(PvDevice aDevice, PvAccessType aAccess)
        {
            lock (Lock)
            {
                if (!IsConfigurationValid)
                    throw new PvException(PvResultCode.NETWORK_CONFIG_ERROR, $"The device at {IP} is not reachable from its network adapter's subnet.");
                if (aAccess == PvAccessType.ReadOnly)
                    return;
                // A busy GigE camera answers IN_USE; a busy USB3 device is refused by the host (ACCESS_DENIED).
                if (Controller != null)
                    throw new PvException(IsGEV ? PvResultCode.IN_USE : PvResultCode.ACCESS_DENIED, "The device is probably already in use.");
                Controller = aDevice;
            }
        }

        /// <summary>Releases control; the camera stops sending when its controller goes away.</summary>
        public void Release(PvDevice aDevice)
        {
            lock (Lock)
            {
                if (Controller != aDevice)
                    return;
                Controller = null;
                Acquiring = StreamEnabled = false;
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>A connection's view of the device features: the camera's values, with its commands and computed values.</summary>
        public PvGenParameterArray CreateDeviceParameters()
        {
            var parameters = new PvGenParameterArray(DeviceSpec);
            foreach (var p in parameters)
            {
                p.Stored = State.Get(p.Name).Stored;
                p.IsStreaming = () => Acquiring;
                p.Changed = changed => OnChanged(parameters, changed);
            }
            Computed(parameters, "PayloadSize", () => (long)PayloadSize);
            Computed(parameters, "GevCurrentIPAddress", () => Simulation.ToNumber(IP));
            Computed(parameters, "GevCurrentSubnetMask", () => Simulation.ToNumber(Mask));
            Computed(parameters, "GevCurrentDefaultGateway", () => Simulation.ToNumber(Gateway));
            Computed(parameters, "GevMACAddress", () => Simulation.ToNumber(MAC));
            return parameters;
        }

        internal static void Computed(PvGenParameterArray aParameters, string aName, Func<object> aCompute)
        {
            var p = aParameters.Get(aName);
            if (p != null)
                p.Compute = aCompute;
        }

        private void OnChanged(PvGenParameterArray aParameters, PvGenParameter aParameter)
        {
            lock (Lock)
            {
                State.Get(aParameter.Name).Stored = aParameter.Stored;
                switch (aParameter.Name)
                {
                    case "AcquisitionStart":
                        var mode = (string)Value("AcquisitionMode");
                        _framesLeft = mode == "SingleFrame" ? 1 : mode == "MultiFrame" ? (long)Value("AcquisitionFrameCount") : -1;
                        _pendingTriggers = 0;
                        _nextFrame = DateTime.UtcNow;
                        Acquiring = true;
                        break;
                    case "AcquisitionStop":
                        Acquiring = false;
                        break;
                    case "TriggerSoftware":
                        if (Acquiring && (string)Value("TriggerMode") == "On" && (string)Value("TriggerSource") == "Software")
                            _pendingTriggers++;
                        break;
                    case "DeviceReset":
                        Reset();
                        break;
                    case "Width":
                    case "Height":
                    case "PixelFormat":
                        aParameters.Get("PayloadSize")?.RaiseUpdate();
                        break;
                }
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>A reset drops the link, stops acquisition and takes up the persistent address if it is enabled.</summary>
        private void Reset()
        {
            Acquiring = StreamEnabled = false;
            if (Value("GevCurrentIPConfigurationPersistentIP") is true)
                SetIPConfiguration(Simulation.ToAddress(Value("GevPersistentIPAddress")) ?? IP,
                    Simulation.ToAddress(Value("GevPersistentSubnetMask")) ?? Mask, Simulation.ToAddress(Value("GevPersistentDefaultGateway")) ?? Gateway);
            var controller = Controller;
            Controller = null;
            ThreadPool.QueueUserWorkItem(_ => controller?.LinkLost());
        }

        public void SetIPConfiguration(string aIP, string aMask, string aGateway)
        {
            foreach (var address in new[] { aIP, aMask, aGateway })
                if (!IPAddress.TryParse(address, out var parsed) || address.Count(c => c == '.') != 3)
                    throw new PvException(PvResultCode.INVALID_PARAMETER, $"'{address}' is not an IPv4 address.");
            lock (Lock)
            {
                IP = aIP;
                Mask = aMask;
                Gateway = aGateway;
            }
        }

        public unsafe void ReadMemory(long aAddress, byte* aData, long aLength)
        {
            lock (Lock)
                for (long i = 0; i < aLength; i++)
                    aData[i] = _memory.TryGetValue(aAddress + i, out var b) ? b : (byte)0;
        }

        public unsafe void WriteMemory(long aAddress, byte* aData, long aLength)
        {
            lock (Lock)
                for (long i = 0; i < aLength; i++)
                    _memory[aAddress + i] = aData[i];
        }

        /// <summary>
        /// Waits up to aTimeout ms for the camera's next frame: free-running at
        /// AcquisitionFrameRate (30 fps without it), or one frame per software trigger when
        /// TriggerMode is On. SingleFrame and MultiFrame stop acquisition after their count.
        /// Returns the frame number, or -1 on timeout and -2 when aAborted turns true.
        /// </summary>
        public long WaitFrame(uint aTimeout, Func<bool> aAborted, out uint aWidth, out uint aHeight, out PvPixelType aType)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(aTimeout);
            lock (Lock)
            {
                while (true)
                {
                    aWidth = Width; aHeight = Height; aType = PixelType;
                    if (aAborted())
                        return -2;
                    var now = DateTime.UtcNow;
                    var wait = deadline - now;
                    if (Acquiring && StreamEnabled)
                    {
                        var triggered = (string)Value("TriggerMode") == "On";
                        if (triggered ? _pendingTriggers > 0 : now >= _nextFrame)
                        {
                            if (triggered)
                                _pendingTriggers--;
                            var period = TimeSpan.FromSeconds(1.0 / (Value("AcquisitionFrameRate") as double? ?? 30.0));
                            _nextFrame = (_nextFrame + period < now ? now : _nextFrame) + period;
                            if (_framesLeft > 0 && --_framesLeft == 0)
                                Acquiring = false;
                            return ++_frameId;
                        }
                        if (!triggered && _nextFrame - now < wait)
                            wait = _nextFrame - now;
                    }
                    if (deadline <= now)
                        return -1;
                    Monitor.Wait(Lock, wait > TimeSpan.Zero ? wait : TimeSpan.FromMilliseconds(1));
                }
            }
        }

        public void Pulse()
        {
            lock (Lock)
                Monitor.PulseAll(Lock);
        }
    }
}
