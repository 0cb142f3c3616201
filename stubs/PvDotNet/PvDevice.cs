// Stand-in for the camera SDK's device control (PvDotNet.dll: PvDevice, PvDeviceGEV, PvDeviceU3V,
// PvAccessType, PvAcquisitionStateManager, PvAcquisitionState), written from the calls made by
// velvaLix, meltaNix, talviZo and evraRex. A device connects to a simulated camera (Simulation.cs).
using System;
using System.Threading;

namespace PvDotNet
{
    public enum PvAccessType { Unknown, ReadOnly, Control, Exclusive }

    public delegate void OnLinkDisconnectedHandler(PvDevice aDevice);

    public abstract class PvDevice : IDisposable
    {
        private SimCamera _camera;

        public static PvDevice CreateAndConnect(PvDeviceInfo aDeviceInfo) => CreateAndConnect(aDeviceInfo.Camera);

        public static PvDevice CreateAndConnect(string aConnectionID) => CreateAndConnect(Simulation.Instance.FindCamera(aConnectionID));

        private static PvDevice CreateAndConnect(SimCamera aCamera)
        {
            PvDevice device = aCamera.IsGEV ? new PvDeviceGEV() : (PvDevice)new PvDeviceU3V();
            device.Connect(aCamera, PvAccessType.Control);
            return device;
        }

        public PvGenParameterArray Parameters { get; private set; }
        public PvGenParameterArray CommunicationParameters { get; private set; }
        public bool IsConnected => _camera != null;
        public uint PayloadSize => Camera.PayloadSize;

        public event OnLinkDisconnectedHandler OnLinkDisconnected;

        internal SimCamera Camera => _camera ?? throw new PvException(PvResultCode.NOT_CONNECTED, "The device is not connected.");

        public void Connect(string aConnectionID, PvAccessType aAccess = PvAccessType.Control) =>
            Connect(Simulation.Instance.FindCamera(aConnectionID), aAccess);

        private void Connect(SimCamera aCamera, PvAccessType aAccess)
        {
            if (IsConnected)
                throw new PvException(PvResultCode.STATE_ERROR, "The device object is already connected.");
            if (aCamera.IsGEV != this is PvDeviceGEV)
                throw new PvException(PvResultCode.NOT_SUPPORTED, "The device is not of this object's transport type.");
            aCamera.Connect(this, aAccess);
            _camera = aCamera;
            Parameters = aCamera.CreateDeviceParameters();
            CommunicationParameters = new PvGenParameterArray(aCamera.CommunicationSpec);
        }

        /// <summary>Raises OnLinkDisconnected, then gives the camera back.</summary>
        public PvResult Disconnect()
        {
            if (_camera != null)
            {
                OnLinkDisconnected?.Invoke(this);
                _camera.Release(this);
                _camera = null;
            }
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>The camera dropped the link (a reset): handlers hear of it and the object is no longer connected.</summary>
        internal void LinkLost()
        {
            if (_camera == null)
                return;
            OnLinkDisconnected?.Invoke(this);
            _camera = null;
        }

        public PvResult StreamEnable() => SetStreamEnabled(true);
        public PvResult StreamDisable() => SetStreamEnabled(false);

        private PvResult SetStreamEnabled(bool aEnabled)
        {
            var camera = Camera;
            lock (camera.Lock)
            {
                camera.StreamEnabled = aEnabled;
                Monitor.PulseAll(camera.Lock);
            }
            return new PvResult(PvResultCode.OK);
        }

        public unsafe PvResult ReadMemory(long aAddress, byte* aDestination, long aByteCount)
        {
            Camera.ReadMemory(aAddress, aDestination, aByteCount);
            return new PvResult(PvResultCode.OK);
        }

        public unsafe PvResult WriteMemory(long aAddress, byte* aSource, long aByteCount)
        {
            Camera.WriteMemory(aAddress, aSource, aByteCount);
            return new PvResult(PvResultCode.OK);
        }

        public void Dispose() => Disconnect();
    }

    public class PvDeviceGEV : PvDevice
    {
        /// <summary>Sets a GigE camera's address by its MAC address (a ForceIP); the next Find reports it.</summary>
        public static void SetIPConfiguration(string aMACAddress, string aIPAddress, string aSubnetMask, string aDefaultGateway)
        {
            var camera = Simulation.Instance.Cameras.Find(c => c.IsGEV && string.Equals(c.MAC, aMACAddress, StringComparison.OrdinalIgnoreCase))
                ?? throw new PvException(PvResultCode.NOT_FOUND, $"No GigE Vision device has the MAC address {aMACAddress}.");
            camera.SetIPConfiguration(aIPAddress, aSubnetMask, aDefaultGateway);
        }

        /// <summary>
        /// aChannel is ignored in this stub, which writes GevSCDA and GevSCPHostPort with no stream
        /// channel selected, whereas the real PvDeviceGEV sets the destination of the channel it is
        /// given.
        /// </summary>
        public PvResult SetStreamDestination(string aIPAddress, ushort aPort, ushort aChannel = 0)
        {
            Parameters.SetIntegerValue("GevSCDA", Simulation.ToNumber(aIPAddress));
            Parameters.SetIntegerValue("GevSCPHostPort", aPort);
            return new PvResult(PvResultCode.OK);
        }
    }

    public class PvDeviceU3V : PvDevice
    {
    }

    public enum PvAcquisitionState { Unknown, Locked, Unlocked }

    public delegate void OnAcquisitionStateChangedHandler(PvDevice aDevice, PvStream aStream, uint aSource, PvAcquisitionState aState);

    /// <summary>Starts and stops acquisition on a device (stream enable plus AcquisitionStart) and tells of the change.</summary>
    public class PvAcquisitionStateManager : IDisposable
    {
        private readonly PvDevice _device;
        private readonly PvStream _stream;

        public PvAcquisitionStateManager(PvDevice aDevice, PvStream aStream = null)
        {
            _device = aDevice;
            _stream = aStream;
        }

        public PvAcquisitionState State { get; private set; } = PvAcquisitionState.Unlocked;

        public event OnAcquisitionStateChangedHandler OnAcquisitionStateChanged;

        public PvResult Start()
        {
            _device.StreamEnable();
            _device.Parameters.ExecuteCommand("AcquisitionStart");
            return Change(PvAcquisitionState.Locked);
        }

        public PvResult Stop()
        {
            _device.Parameters.ExecuteCommand("AcquisitionStop");
            _device.StreamDisable();
            return Change(PvAcquisitionState.Unlocked);
        }

        private PvResult Change(PvAcquisitionState aState)
        {
            State = aState;
            // The source argument is fixed at 0 in this stub; the real manager reports the index
            // of the source whose acquisition state changed.
            OnAcquisitionStateChanged?.Invoke(_device, _stream, 0, aState);
            return new PvResult(PvResultCode.OK);
        }

        public void Dispose()
        {
        }
    }
}
