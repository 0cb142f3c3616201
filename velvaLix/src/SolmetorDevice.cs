/*
 * Wraps one PvDotNet camera connection. The constructor connects the device and its stream, tunes
 * the GigE Vision or USB3 Vision link, and mirrors the device and stream features into two
 * SolmetorParam trees, which parameter-update callbacks keep current. GrabStart runs a pipeline
 * and display thread whose OnBufferRetrieved callback turns each frame into a RawImage or Bitmap
 * and appends it to the capped ReceivedImages queue. SingleGrab instead pulls one frame from the
 * pipeline directly; callers read frames with GetImage and are told of them through NewImageEvent
 * and CameraEvent. Grab setup reads Width, Height, PixelFormat and PayloadSize from the Parameters
 * tree, and the BU-A040M-30 model gets extra handling at connect time, in its reported Height and
 * in a byte offset into each frame. Settings can be exported to and imported from JSON tied to the
 * model name, and a dropped link tears everything down and raises a Disconnected event.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PvDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace velvaLix
{
    /// <summary>
    /// Owns the device, stream, pipeline and display thread for one camera. Only the constructor
    /// path creates them and Disconnect releases all of them, so once the object is disconnected no
    /// member here connects it again.
    /// </summary>
    public class SolmetorDevice : IDisposable
    {
        /// <summary>
        /// The feature name holding the model string, and the one model value that turns on the
        /// BU-A040M-30 handling through IsBuA040M30.
        /// </summary>
        private static class DeviceConstants
        {
            public const string DeviceModelNameKey = "DeviceModelName";
            public const string BuA040M30 = "BU-A040M-30";
        }

        /// <summary>
        /// Property names used in the exported JSON. ImportJson reads the same keys, so renaming
        /// one means files exported earlier no longer match.
        /// </summary>
        private static class JsonKeys
        {
            public const string ModelName = "ModelName";
            public const string Parameters = "Parameters";
            public const string Name = "Name";
            public const string Description = "Description";
            public const string Type = "Type";
            public const string Value = "Value";
        }

        /// <summary>
        /// Type tags that ExportJson writes and ApplySingleParameter matches exactly. On import, an
        /// entry whose tag matches none of these is skipped.
        /// </summary>
        private static class JsonTypes
        {
            public const string Integer = "Integer";
            public const string Enum = "Enum";
            public const string Boolean = "Boolean";
            public const string String = "String";
            public const string Float = "Float";
        }

        #region Camera

        /// <summary>
        /// Frame geometry taken from the device by ReadGrabParameters at each grab start. The
        /// display-thread callback and the Add methods read these fields, so they hold the values
        /// of the current grab only.
        /// </summary>
        private int _width;
        private int _height;
        private string _pixelFormat;
        /// <summary>
        /// Set only by SetRawImageInfo, and used only when RawImage objects are built.
        /// </summary>
        private int _channels;
        /// <summary>
        /// The device PayloadSize in bytes. AddRawImage copies exactly this many bytes per frame,
        /// and SetRawImageInfo divides it by _height to get the row step.
        /// </summary>
        private int _buffsize;
        private int _step;
        private CamPort _port;
        private SolmetorParam _parameters;
        private SolmetorParam _streamParameters;
        private ReceiveImageType _receiveImageType;
        /// <summary>
        /// Byte offset into each BU-A040M-30 frame, set by UpdateModelSpecificOffset. No other
        /// model writes it, so for other models it stays 0.
        /// </summary>
        private int _offset;
        private bool _disposed;

        private PvDevice _device;
        private PvStream _stream;
        private PvPipeline _pipeline;
        private PvDisplayThread _displayThread;
        private PvBuffer _cvtBuffer;
        private PvBufferConverter _converter;
        /// <summary>
        /// Pipeline buffer count, 4 by default. It is copied to the pipeline at each grab start.
        /// </summary>
        private uint _nNumBuffers = 4;
        /// <summary>
        /// Starts at 0. ConfigurePipelineBuffers sets it to the larger of itself and PayloadSize,
        /// so it can only grow across grabs.
        /// </summary>
        private uint _nBufferSize;

        private const string AcquisitionStart = "AcquisitionStart";
        private const string AcquisitionStop = "AcquisitionStop";
        /// <summary>
        /// Gate that OnBufferRetrieved checks before queuing a frame. Only GrabStart sets it and
        /// only GrabStop clears it.
        /// </summary>
        private bool _isGrabbing;
        private AutoResetEvent _newImageEvent;

        /// <summary>
        /// _queueLock guards ReceivedImages between the display thread, which fills it, and
        /// GetImage callers. Each of the other locks guards replacing or disposing the object of
        /// the same name; _converterLock covers both _cvtBuffer and _converter.
        /// </summary>
        private readonly object _queueLock = new object();
        private readonly object _deviceLock = new object();
        private readonly object _streamLock = new object();
        private readonly object _pipelineLock = new object();
        private readonly object _converterLock = new object();

        /// <summary>
        /// Internal list of handlers for a lost link. OnLinkDisconnected runs each one on its own
        /// thread-pool task.
        /// </summary>
        private event Action DisconnectedHandler;
        /// <summary>
        /// Queue cap derived from the image size in InitializeBufferQueue. It is used only while
        /// UserBufferQueueCount is 0.
        /// </summary>
        private uint BufferQueueCount { get; set; }

        public IParam Parameters => _parameters;
        public IParam StreamParameters => _streamParameters;
        public GrabMode GrabMode { get; set; }
        /// <summary>
        /// Follows the pipeline state, not _isGrabbing, so it is also true while SingleGrab has the
        /// pipeline started.
        /// </summary>
        public bool IsGrabStarted => IsStreaming();
        public bool IsOpened => IsConnected();

        /// <summary>
        /// Conversion buffers are made for the current type at grab start, and DisposePvBuffer
        /// checks the type before freeing them. For that reason the type is locked while a grab
        /// runs.
        /// </summary>
        public ReceiveImageType ReceiveImageType
        {
            get => _receiveImageType;
            set
            {
                if (IsGrabStarted)
                    throw new InvalidOperationException("Grab already started");
                _receiveImageType = value;
            }
        }

        /// <summary>
        /// Values below 1 are rejected. The value reaches the pipeline only at the next GrabStart
        /// or SingleGrab.
        /// </summary>
        public uint NumberOfBuffers
        {
            get => _nNumBuffers;
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(NumberOfBuffers), "Number of buffers must be greater than 0");
                _nNumBuffers = value;
            }
        }

        /// <summary>
        /// Acts as a lower bound for the pipeline buffer size. ConfigurePipelineBuffers raises it
        /// to PayloadSize when the payload is larger and stores the result back here.
        /// </summary>
        public uint BufferSize
        {
            get => _nBufferSize;
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(BufferSize), "Buffer size must be greater than 0");
                _nBufferSize = value;
            }
        }

        /// <summary>
        /// OnBufferRetrieved sets this once per queued frame; SingleGrab never sets it. Because it
        /// is auto-reset, each Set releases one waiter, and several frames that arrive before a
        /// wait count as one signal.
        /// </summary>
        public AutoResetEvent NewImageEvent { get => _newImageEvent; private set => _newImageEvent = value; }

        /// <summary>
        /// Cast directly to PvBayerFilterType, so its numeric values must line up with that enum.
        /// It is read when BGR8 conversion buffers are made, and again for YUV and RGB frames in
        /// AddBitmap.
        /// </summary>
        public BayerInterpolation BayerInterpolation { get; set; }

        public event EventHandler<CameraEventArgs> CameraEvent;
        /// <summary>
        /// Holds RawImage objects or Bitmaps, depending on ReceiveImageType. Reads should go
        /// through GetImage, which takes _queueLock.
        /// </summary>
        public Queue<object> ReceivedImages { get; private set; }
        /// <summary>
        /// When above 0 this replaces the computed BufferQueueCount as the queue cap. 0 means the
        /// computed cap is used.
        /// </summary>
        public uint UserBufferQueueCount { get; set; }

        /// <summary>
        /// Connects to the camera described by deviceInfo. adapterName identifies the network
        /// adapter, and only the GigE Vision path uses it, to choose a packet size.
        /// </summary>
        public SolmetorDevice(PvDeviceInfo deviceInfo, string adapterName)
        {
            // Every field is still null at this point, so this call finds nothing to release.
            Disconnect();
            try
            {
                // Order matters here. The stream must be open before ConfigureConnection reads its
                // local address and port, and the pipeline is built on that stream.
                CreateAndConnectDevice(deviceInfo);
                CreateAndOpenStream(deviceInfo);
                ConfigureConnection(deviceInfo, adapterName);
                RegisterDeviceCallbacks();
                CreatePipeline();
                CreateDisplayThread();
            }
            catch (PvException ex)
            {
                // Only PvException is caught. Anything already created is released, and then
                // HandleConnectionException always throws, so the three steps below run only after
                // a complete connection.
                Disconnect();
                HandleConnectionException(ex);
            }
            // CreatePort must run before InitializeParameters, because every parameter node is
            // given _port in InitializeCommonProperties.
            CreatePort();
            InitializeParameters();
            InitializeState();
        }

        /// <summary>
        /// Runs action until one call returns without throwing. It gives up once the elapsed time
        /// passes timeoutMs, sleeping retryDelayMs between failed attempts.
        /// </summary>
        private static void RetryUntilTimeout(Action action, int timeoutMs, int retryDelayMs)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (timeoutMs < 0)
                throw new ArgumentOutOfRangeException(nameof(timeoutMs));

            if (retryDelayMs < 0)
                throw new ArgumentOutOfRangeException(nameof(retryDelayMs));

            var stopwatch = Stopwatch.StartNew();
            Exception lastException = null;

            // At least one attempt always runs, even with timeoutMs 0, because elapsed time starts
            // at 0. For example, 5000 ms with a 100 ms delay gives about 50 attempts, and fewer
            // when each attempt is itself slow.
            while (stopwatch.ElapsedMilliseconds <= timeoutMs)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }

                if (retryDelayMs > 0)
                    Thread.Sleep(retryDelayMs);
            }

            // The last failure is kept as the inner exception, so the underlying cause is not
            // lost.
            throw new TimeoutException(
                $"Operation timed out after {timeoutMs}ms.",
                lastException);
        }

        /// <summary>
        /// Connects to the device. For the BU-A040M-30 it also checks a status value in device
        /// memory and, when required, resets the device and connects again.
        /// </summary>
        private unsafe void CreateAndConnectDevice(PvDeviceInfo deviceInfo)
        {
            _device = PvDevice.CreateAndConnect(deviceInfo);

            if (IsBuA040M30())
            {
                // A fixed register address read as a 64-bit value. Only a value of exactly 1
                // triggers the reset below.
                const uint THraw = 0x00050014;

                long rawimage = 0;
                // Reads sizeof(long), 8 bytes, directly into the local variable's memory. This
                // pointer use is why the method is marked unsafe.
                _device.ReadMemory(THraw, (byte*)&rawimage, sizeof(long));

                if (rawimage == 1)
                {
                    // The reset command is sent while the device object is still open, before
                    // Disconnect releases it.
                    _device.Parameters.ExecuteCommand("DeviceReset");
                    // Stream and pipeline do not exist yet at this point, so only the device is
                    // released.
                    Disconnect();

                    // Waits one second before the first reconnect attempt; RetryUntilTimeout then
                    // retries every 100 ms for up to 5 s. The nested call reads the register
                    // again, so a device that still reports 1 is reset again.
                    Thread.Sleep(1000);

                    // For Reset time.
                    RetryUntilTimeout(() => { CreateAndConnectDevice(deviceInfo); }, 5000, 100);
                }
            }
        }

        private void CreateAndOpenStream(PvDeviceInfo deviceInfo)
        {
            // Opens the stream side from the same device info. ConfigureGigEVision later needs
            // this stream's local address and port.
            _stream = PvStream.CreateAndOpen(deviceInfo);
        }

        private void ConfigureConnection(PvDeviceInfo deviceInfo, string adapterName)
        {
            // Device types other than GigE Vision and USB3 Vision get no link tuning.
            switch (deviceInfo.Type)
            {
                case PvDeviceInfoType.GigEVision:
                    ConfigureGigEVision(adapterName);
                    break;
                case PvDeviceInfoType.USB3Vision:
                    ConfigureUsb3Vision(deviceInfo);
                    break;
            }
        }

        private void ConfigureGigEVision(string adapterName)
        {
            // Both casts require the objects created from a GigE Vision device info to be the GEV
            // subclasses.
            var deviceGEV = (PvDeviceGEV)_device;
            var streamGEV = (PvStreamGEV)_stream;
            ConfigurePacketSize(deviceGEV, adapterName);
            // Points the camera's stream channel at the host address and port that the opened
            // stream is listening on.
            deviceGEV.SetStreamDestination(streamGEV.LocalIPAddress, streamGEV.LocalPort);
            ConfigureStreamResendParameters();
        }

        private static void ConfigurePacketSize(PvDeviceGEV deviceGEV, string adapterName)
        {
            // The jumbo packet size configured on the adapter, or no value when none is found.
            var jumboPacketBytes = JumboReader.GetJumboPacketBytesByInstanceId(adapterName);
            // Picks the largest of three fixed sizes that the adapter setting exceeds. For
            // example, 9014 gives 8192, 8192 gives 4096, 4088 gives 1424, and no value gives 1424.
            var packetSize = jumboPacketBytes.HasValue && jumboPacketBytes.Value > 8192
                ? 8192
                : jumboPacketBytes.HasValue && jumboPacketBytes.Value > 4096
                    ? 4096
                    : 1424;

            deviceGEV.Parameters.SetIntegerValue("GevSCPSPacketSize", packetSize);
        }

        private void ConfigureStreamResendParameters()
        {
            var parameters = _stream.Parameters;
            // Settings for resending lost GigE packets. They are applied to the stream parameters,
            // not the device.
            parameters.SetIntegerValue("MaximumPendingResends", 128);
            parameters.SetIntegerValue("MaximumResendRequestRetryByPacket", 3);
            parameters.SetIntegerValue("MaximumResendGroupSize", 15);
            parameters.SetIntegerValue("ResendRequestTimeout", 8000);
        }

        private void ConfigureUsb3Vision(PvDeviceInfo deviceInfo)
        {
            var deviceU3V = (PvDeviceU3V)_device;
            var deviceInfoU3V = (PvDeviceInfoU3V)deviceInfo;

            // SuperSpeed links keep the device's own transfer settings.
            if (deviceInfoU3V.Speed == PvUSBSpeed.Super)
            {
            }
            else if (deviceInfoU3V.Speed == PvUSBSpeed.High)
            {
                // Sets the transfer size to 16 * 1024 = 16384 bytes on High-Speed links.
                deviceU3V.CommunicationParameters.SetIntegerValue("SICustomPayloadTransferSize", 16 * 1024);
            }
            else
            {
                // Any other speed fails the connection. The constructor's PvException handler then
                // releases everything and rethrows.
                throw new PvException(PvResultCode.NOT_SUPPORTED, "Speed is not supported. Please check the USB port.");
            }

            // Leaves the USB device idle, so acquisition starts only from GrabStart or SingleGrab.
            deviceU3V.Parameters.ExecuteCommand(AcquisitionStop);
            deviceU3V.StreamDisable();
        }

        private void RegisterDeviceCallbacks()
        {
            // OnDisconnected is reached only through OnLinkDisconnected, which runs it on a
            // thread-pool task.
            DisconnectedHandler += OnDisconnected;
            _device.OnLinkDisconnected += OnLinkDisconnected;
        }

        private void CreatePipeline()
        {
            _pipeline = new PvPipeline(_stream);
        }

        private void CreateDisplayThread()
        {
            _displayThread = new PvDisplayThread();
            // Each buffer the display thread takes from the pipeline during GrabStart arrives in
            // OnBufferRetrieved.
            _displayThread.OnBufferRetrieved += OnBufferRetrieved;
        }

        /// <summary>
        /// Turns a connection failure into the exception the caller sees. It never returns
        /// normally.
        /// </summary>
        private static void HandleConnectionException(PvException ex)
        {
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            // Either the result code or the description text can show that the device is busy. The
            // text test ignores case, so a description such as "Device Already In Use" matches.
            if (ex.Result.Code == PvResultCode.IN_USE ||
                (ex.Result.Description != null &&
                 ex.Result.Description.IndexOf("already in use", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                throw new InvalidOperationException("The device is probably already in use.", ex);
            }

            // Any other error is rethrown as the original exception, with its first stack trace
            // kept.
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        private void CreatePort()
        {
            // The port gives the parameter nodes access to the device and stream. Its error events
            // are forwarded as CameraEvent.
            _port = new CamPort(_device, _stream);
            _port.PortErrorEvent += Port_PortErrorEvent;
        }

        /// <summary>
        /// Any exception here is swallowed. A failure leaves the tree being built unassigned, and
        /// later lookups through Parameters or StreamParameters depend on that tree.
        /// </summary>
        private void InitializeParameters()
        {
            try
            {
                CreateParameters();
                CreateStreamParameters();
            }
            catch
            {
            }
        }

        private void InitializeState()
        {
            // The event starts unsignalled, so a waiter blocks until the first frame is queued.
            NewImageEvent = new AutoResetEvent(false);
            // ContinuousGrab is the default, which makes GrabStart turn TriggerMode off.
            GrabMode = GrabMode.ContinuousGrab;

            ReceivedImages = new Queue<object>();
            BufferQueueCount = 0;
            UserBufferQueueCount = 0;
        }

        private void Port_PortErrorEvent(object sender, PortEventArgs e)
        {
            if (CameraEvent != null)
            {
                // Only port errors are forwarded, and only while someone is subscribed.
                if (e.EventType == PortEventType.Error)
                {
                    CameraEvent?.Invoke(
                        this,
                        new CameraEventArgs(CameraEventType.PortError, e.Data)
                    );
                }
            }
        }

        /// <summary>
        /// 接続状態を取得します。
        /// </summary>
        private bool IsConnected()
        {
            // Returns false when _device is null, for example after Disconnect.
            lock (_deviceLock)
            {
                return _device?.IsConnected ?? false;
            }
        }

        /// <summary>
        /// グラブ（画像取得）の状態を取得します。
        /// </summary>
        private bool IsStreaming()
        {
            // Reads the pipeline state without taking _pipelineLock.
            return _pipeline != null && _pipeline.IsStarted;
        }

        /// <summary>
        /// デバイスを終了します。
        /// </summary>
        public void Close()
        {
            // Returns without doing anything when IsConnected is false.
            if (!IsConnected())
                return;

            Disconnect();
        }

        /// <summary>
        /// Reads DeviceModelName from the device on every call, including once per frame in
        /// OnBufferRetrieved, and returns false when _device is null. The lock can be taken again
        /// by the same thread, so callers that already hold _deviceLock, such as
        /// UpdateModelSpecificOffset, do not block.
        /// </summary>
        private bool IsBuA040M30()
        {
            lock (_deviceLock)
            {
                return string.Equals(
                    _device?.Parameters.GetString(DeviceConstants.DeviceModelNameKey).Value,
                    DeviceConstants.BuA040M30,
                    StringComparison.Ordinal);
            }
        }

        #region Parameter Readout

        /// <summary>
        /// Resolves a parameter name to its typed node in one parameter array, so TryAddParameter
        /// can pass the typed object to the matching Create method.
        /// </summary>
        private sealed class GenParameterAccessor
        {
            private readonly PvGenParameterArray _parameters;

            public GenParameterAccessor(PvGenParameterArray parameters)
            {
                _parameters = parameters;
            }

            public PvGenBoolean GetBoolean(string name) => _parameters.GetBoolean(name);
            public PvGenCommand GetCommand(string name) => _parameters.GetCommand(name);
            public PvGenEnum GetEnum(string name) => _parameters.GetEnum(name);
            public PvGenFloat GetFloat(string name) => _parameters.GetFloat(name);
            public PvGenInteger GetInteger(string name) => _parameters.GetInteger(name);
            public PvGenString GetString(string name) => _parameters.GetString(name);
        }

        /// <summary>
        /// パラメータの型に応じた SolmetorParam ノードをカテゴリに追加します。
        /// </summary>
        /// <param name="category">カテゴリ</param>
        /// <param name="pvGenParameter">PV GenParameter</param>
        /// <param name="accessor">パラメータ取得用アクセサ</param>
        private void TryAddParameter(SolmetorParam category, PvGenParameter pvGenParameter, GenParameterAccessor accessor)
        {
            // Register and Unknown nodes fall through the switch and are not added. An exception
            // while reading one node drops only that node; the rest of the category is kept.
            try
            {
                switch (pvGenParameter.Type)
                {
                    case PvGenType.Boolean:
                        category.AddChild(CreateBooleanParam(accessor.GetBoolean(pvGenParameter.Name))); break;
                    case PvGenType.Command:
                        category.AddChild(CreateCommandParam(accessor.GetCommand(pvGenParameter.Name))); break;
                    case PvGenType.Enum:
                        category.AddChild(CreateEnumParam(accessor.GetEnum(pvGenParameter.Name))); break;
                    case PvGenType.Float:
                        category.AddChild(CreateFloatParam(accessor.GetFloat(pvGenParameter.Name))); break;
                    case PvGenType.Integer:
                        category.AddChild(CreateIntegerParam(accessor.GetInteger(pvGenParameter.Name))); break;
                    case PvGenType.String:
                        category.AddChild(CreateStringParam(accessor.GetString(pvGenParameter.Name))); break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a two-level tree: a root named rootName, with one category node per non-empty
        /// category and the typed parameter nodes under each category.
        /// </summary>
        private SolmetorParam BuildParameterTree(string rootName, PvGenParameterArray pvGenParameters)
        {
            var root = new SolmetorParam(rootName, ParamType.Category, null, AccessMode.ReadWrite);
            var accessor = new GenParameterAccessor(pvGenParameters);
            // One index runs across all categories. This assumes the parameter array lists each
            // category's parameters together and in category order.
            uint index = 0;

            for (uint i = 0; i < pvGenParameters.CategoryCount; i++)
            {
                var pvGenCategory = pvGenParameters.GetCategory(i);
                var category = new SolmetorParam(pvGenCategory.DisplayName, ParamType.Category, null, AccessMode.ReadWrite);
                while (true)
                {
                    var pv = pvGenParameters.Get(index);
                    // Stops at the end of the array, where Get returns null, or at the first
                    // parameter whose category string does not contain this category's name (a
                    // substring test). For example, with array [A1, A2, B1] and categories A and
                    // B, A takes indexes 0 and 1 and B starts at 2.
                    if (pv == null || !pv.Category.Contains(pvGenCategory.Name))
                        break;
                    // Every visited parameter is subscribed to updates, even one that
                    // TryAddParameter then drops.
                    pv.OnParameterUpdate += new OnParameterUpdateHandler(PvGenParameter_OnParameterUpdate);
                    TryAddParameter(category, pv, accessor);
                    index++;
                }
                // Categories with no usable parameters are left out of the tree.
                if (category.Children.Count > 0) root.AddChild(category);
            }

            return root;
        }

        /// <summary>
        /// 画像を取得するための情報を取得します。
        /// </summary>
        private void CreateStreamParameters()
        {
            _streamParameters = BuildParameterTree(nameof(StreamParameters), _stream.Parameters);
        }

        /// <summary>
        /// カメラのパラメータ情報を取得します。
        /// </summary>
        private void CreateParameters()
        {
            // Both trees use parameter names as keys. The update handlers and ReadGrabParameters
            // find nodes with GetParamNode by those names.
            _parameters = BuildParameterTree(nameof(Parameters), _device.Parameters);
        }

        #endregion

        #region Parameter Update

        /// <summary>
        /// カメラからパラメータ情報を変更したときのイベントハンドラです。
        /// </summary>
        /// <param name="aParameter">パラメータ情報</param>
        private void PvGenParameter_OnParameterUpdate(PvGenParameter aParameter)
        {
            // The SDK calls this when a parameter's state changes. It copies the new availability,
            // access and limits into the matching tree node.
            try
            {
                // String, Register and Unknown updates change nothing in the tree.
                switch (aParameter.Type)
                {
                    case PvGenType.Integer:
                        UpdateIntegerParam(aParameter);
                        break;
                    case PvGenType.Enum:
                        UpdateEnumParam(aParameter);
                        break;
                    case PvGenType.Boolean:
                        UpdateBooleanParam(aParameter);
                        break;
                    case PvGenType.Command:
                        UpdateCommandParam(aParameter);
                        break;
                    case PvGenType.Float:
                        UpdateFloatParam(aParameter);
                        break;
                    case PvGenType.String:
                        break;
                    case PvGenType.Register:
                        break;
                    case PvGenType.Unknown:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are reported as a PortError CameraEvent carrying the exception message,
                // instead of being thrown back into the SDK callback.
                CameraEvent?.Invoke(this, new CameraEventArgs(CameraEventType.PortError, ex.Message));
            }
        }

        /// <summary>
        /// Copies availability, access mode and, for read-write nodes, the range and increment of
        /// an integer into its tree node.
        /// </summary>
        private void UpdateIntegerParam(PvGenParameter aParameter)
        {
            // The device array is searched first and the stream array second. The tree lookup on
            // the next line follows the same order.
            var deviceParameter = _device.Parameters.GetInteger(aParameter.Name) ?? _stream.Parameters.GetInteger(aParameter.Name);
            var deviceChild = (_parameters.GetParamNode(aParameter.Name) ?? _streamParameters.GetParamNode(aParameter.Name)) as SolmetorParam;
            // A parameter that is in neither tree, for example one dropped by TryAddParameter, is
            // ignored.
            if (deviceChild is null)
                return;
            deviceChild.IsAvailable = deviceParameter.IsAvailable;
            deviceChild.AccessMode = CheckAccess(aParameter.IsWritable, aParameter.IsReadable);
            // Limits are refreshed only for available read-write nodes. Available write-only nodes
            // are unlocked, and read-only, not-implemented or unavailable nodes are locked.
            if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.ReadWrite)
            {
                var min = deviceParameter.Min;
                var max = deviceParameter.Max;
                deviceChild.Min = min > long.MinValue ? min : long.MinValue;
                deviceChild.Max = max < long.MaxValue ? max : long.MaxValue;
                deviceChild.Inc = deviceParameter.Increment;
                deviceChild.IsLocked = false;
            }
            else if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.WriteOnly)
                deviceChild.IsLocked = false;
            else
                deviceChild.IsLocked = true;
            // Refresh runs in every branch, after all properties are set.
            deviceChild.Refresh();
        }

        /// <summary>
        /// Uses the same locking rules as UpdateIntegerParam. For read-write nodes it also rebuilds
        /// the list of choices.
        /// </summary>
        private void UpdateEnumParam(PvGenParameter aParameter)
        {
            var deviceParameter = _device.Parameters.GetEnum(aParameter.Name) ?? _stream.Parameters.GetEnum(aParameter.Name);
            var deviceChild = (_parameters.GetParamNode(aParameter.Name) ?? _streamParameters.GetParamNode(aParameter.Name)) as SolmetorParam;
            if (deviceChild is null)
                return;
            deviceChild.IsAvailable = deviceParameter.IsAvailable;
            deviceChild.AccessMode = CheckAccess(aParameter.IsWritable, aParameter.IsReadable);
            if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.ReadWrite)
            {
                deviceChild.IsLocked = false;
                // The list holds only the entries available right now, so choices the device has
                // turned off disappear from the node.
                IList<EnumEntry> enumList = new List<EnumEntry>();
                foreach (PvGenEnumEntry ee in deviceParameter)
                {
                    if (ee.IsAvailable)
                        enumList.Add(new EnumEntry((int)ee.ValueInt, ee.DisplayName, ee.ValueString, ee.Description, (Visibilitys)ee.Visibility));
                }
                deviceChild.EnumEntries = enumList;
                // The change is announced under the EnumEntries property name once the new list is
                // in place.
                deviceChild.NotifyPropertyChanged("EnumEntries");
            }
            else if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.WriteOnly)
                deviceChild.IsLocked = false;
            else
                deviceChild.IsLocked = true;
            deviceChild.Refresh();
        }

        /// <summary>
        /// Follows the same availability and locking rules as the other update handlers; there are
        /// no limits to refresh.
        /// </summary>
        private void UpdateBooleanParam(PvGenParameter aParameter)
        {
            var deviceParameter = _device.Parameters.GetBoolean(aParameter.Name) ?? _stream.Parameters.GetBoolean(aParameter.Name);
            var deviceChild = (_parameters.GetParamNode(aParameter.Name) ?? _streamParameters.GetParamNode(aParameter.Name)) as SolmetorParam;
            if (deviceChild is null)
                return;
            deviceChild.IsAvailable = deviceParameter.IsAvailable;
            deviceChild.AccessMode = CheckAccess(aParameter.IsWritable, aParameter.IsReadable);
            if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.ReadWrite)
                deviceChild.IsLocked = false;
            else if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.WriteOnly)
                deviceChild.IsLocked = false;
            else
                deviceChild.IsLocked = true;
            deviceChild.Refresh();
        }

        /// <summary>
        /// Like UpdateBooleanParam, this only updates availability, access and the lock state.
        /// </summary>
        private void UpdateCommandParam(PvGenParameter aParameter)
        {
            var deviceParameter = _device.Parameters.GetCommand(aParameter.Name) ?? _stream.Parameters.GetCommand(aParameter.Name);
            var deviceChild = (_parameters.GetParamNode(aParameter.Name) ?? _streamParameters.GetParamNode(aParameter.Name)) as SolmetorParam;
            if (deviceChild is null)
                return;
            deviceChild.IsAvailable = deviceParameter.IsAvailable;
            deviceChild.AccessMode = CheckAccess(aParameter.IsWritable, aParameter.IsReadable);
            if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.ReadWrite)
                deviceChild.IsLocked = false;
            else if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.WriteOnly)
                deviceChild.IsLocked = false;
            else
                deviceChild.IsLocked = true;
            deviceChild.Refresh();
        }

        /// <summary>
        /// Same rules as UpdateIntegerParam, with the floating-point range in MinF and MaxF and no
        /// increment.
        /// </summary>
        private void UpdateFloatParam(PvGenParameter aParameter)
        {
            var deviceParameter = _device.Parameters.GetFloat(aParameter.Name) ?? _stream.Parameters.GetFloat(aParameter.Name);
            var deviceChild = (_parameters.GetParamNode(aParameter.Name) ?? _streamParameters.GetParamNode(aParameter.Name)) as SolmetorParam;
            if (deviceChild is null)
                return;
            deviceChild.IsAvailable = deviceParameter.IsAvailable;
            deviceChild.AccessMode = CheckAccess(aParameter.IsWritable, aParameter.IsReadable);
            if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.ReadWrite)
            {
                deviceChild.MinF = deviceParameter.Min;
                deviceChild.MaxF = deviceParameter.Max;
                deviceChild.IsLocked = false;
            }
            else if (deviceParameter.IsAvailable && deviceChild.AccessMode == AccessMode.WriteOnly)
                deviceChild.IsLocked = false;
            else
                deviceChild.IsLocked = true;
            deviceChild.Refresh();
        }

        #endregion

        /// <summary>
        /// Used when a node is first created. The node is locked only when it is neither readable
        /// nor writable, or when it is unavailable; for example, readable-only and available gives
        /// ReadOnly and unlocked.
        /// </summary>
        private static AccessMode ResolveAccess(bool isWritable, bool isReadable, bool isAvailable, out bool isLocked)
        {
            var mode = CheckAccess(isWritable, isReadable);
            isLocked = mode == AccessMode.NotImplemented || !isAvailable;
            return mode;
        }

        private void InitializeCommonProperties(SolmetorParam param, PvGenParameter pvGenParam)
        {
            // Every node shares the one CamPort, which is why CreatePort runs before the trees are
            // built.
            param.Port = _port;
            param.IsAvailable = pvGenParam.IsAvailable;
            param.Description = pvGenParam.Description;
            param.DisplayName = pvGenParam.DisplayName;
            param.Visibility = (Visibilitys)pvGenParam.Visibility;
        }

        /// <summary>
        /// HexNumber and Linear keep their meaning. Every other representation, including ones
        /// added to the SDK enum later, becomes PureValue.
        /// </summary>
        private static ParamRepresentation ConvertRepresentation(PvGenRepresentation representation)
        {
            return representation switch
            {
                PvGenRepresentation.HexNumber => ParamRepresentation.HexNumber,
                PvGenRepresentation.Linear => ParamRepresentation.Linear,
                PvGenRepresentation.PureNumber => ParamRepresentation.PureValue,
                PvGenRepresentation.Undefined => ParamRepresentation.PureValue,
                _ => ParamRepresentation.PureValue
            };
        }

        /// <summary>
        /// Creates an integer node from the device's current value, range and increment.
        /// </summary>
        private SolmetorParam CreateIntegerParam(PvGenInteger pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            // Defaults used when the node cannot be read: value 0, the full long range and a step
            // of 1.
            long value = 0, min = long.MinValue, max = long.MaxValue, inc = 1;
            if (pvGenParam.IsAvailable && pvGenParam.IsReadable)
            {
                value = pvGenParam.Value;
                min = pvGenParam.Min;
                max = pvGenParam.Max;
                inc = pvGenParam.Increment;
                // For the BU-A040M-30 the Height shown is six less than the device reports, so
                // 1030 becomes 1024. Min and Max are kept exactly as read.
                if (IsBuA040M30() && name == "Height")
                    value -= 6;
            }
            var param = new SolmetorParam(name, ParamType.Integer, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.Integer, 0, 0, null),
                Representation = ConvertRepresentation(pvGenParam.Representation),
                Min = min,
                Max = max,
                Inc = inc,
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }

        /// <summary>
        /// Same pattern as CreateIntegerParam. An unreadable node gets value 0 and the full double
        /// range.
        /// </summary>
        private SolmetorParam CreateFloatParam(PvGenFloat pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            double value = 0, minF = double.MinValue, maxF = double.MaxValue;
            if (pvGenParam.IsAvailable && pvGenParam.IsReadable)
            {
                value = pvGenParam.Value;
                minF = pvGenParam.Min;
                maxF = pvGenParam.Max;
            }
            var param = new SolmetorParam(name, ParamType.Float, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.Float, 0, 0, null),
                MinF = minF,
                MaxF = maxF,
                Representation = ConvertRepresentation(pvGenParam.Representation),
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }

        /// <summary>
        /// An unreadable or unavailable Boolean starts as false.
        /// </summary>
        private SolmetorParam CreateBooleanParam(PvGenBoolean pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            var value = false;
            if (pvGenParam.IsAvailable && pvGenParam.IsReadable)
                value = pvGenParam.Value;
            var param = new SolmetorParam(name, ParamType.Boolean, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.Boolean, 0, 0, null),
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }

        /// <summary>
        /// Keeps only entries available when this is called, in the device's index order. Each
        /// value is narrowed to int.
        /// </summary>
        private static IList<EnumEntry> BuildEnumEntries(PvGenEnum pvGenParam)
        {
            var list = new List<EnumEntry>();
            for (long i = 0; i < pvGenParam.EntriesCount; i++)
            {
                var ee = pvGenParam.GetEntryByIndex(i);
                if (ee.IsAvailable)
                    list.Add(new EnumEntry((int)ee.ValueInt, ee.DisplayName, ee.ValueString, ee.Description, (Visibilitys)ee.Visibility));
            }
            return list;
        }

        /// <summary>
        /// The entry list is built whether or not the current value could be read.
        /// </summary>
        private SolmetorParam CreateEnumParam(PvGenEnum pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            // The selected entry's name, the form the port reads and writes.
            var value = string.Empty;
            if (pvGenParam.IsAvailable && pvGenParam.IsReadable)
                value = pvGenParam.ValueString;
            var param = new SolmetorParam(name, ParamType.Enum, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.Enum, 0, 0, null),
                EnumEntries = BuildEnumEntries(pvGenParam),
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }

        /// <summary>
        /// IsDone is read without checking availability. It gives 1 when the command has finished
        /// and 0 otherwise.
        /// </summary>
        private SolmetorParam CreateCommandParam(PvGenCommand pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            var value = pvGenParam.IsDone ? 1 : 0;
            var param = new SolmetorParam(name, ParamType.Command, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.Command, 0, 0, null),
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }

        /// <summary>
        /// An unreadable or unavailable string starts as an empty string.
        /// </summary>
        private SolmetorParam CreateStringParam(PvGenString pvGenParam)
        {
            var name = pvGenParam.Name;
            var access = ResolveAccess(pvGenParam.IsWritable, pvGenParam.IsReadable, pvGenParam.IsAvailable, out var isLocked);
            var value = string.Empty;
            if (pvGenParam.IsAvailable && pvGenParam.IsReadable)
                value = pvGenParam.Value;
            var param = new SolmetorParam(name, ParamType.String, value, access)
            {
                CommParamInfo = new CommParamInfo(name, ParamType.String, 0, 0, null),
                IsLocked = isLocked
            };
            InitializeCommonProperties(param, pvGenParam);
            return param;
        }        

        #endregion

        #region Grab

        /// <summary>
        /// カメラから取得した画像データと画像データの構造情報を設定します。
        /// </summary>
        /// <param name="pixelFormat">ピクセルフォーマット</param>
        private void SetRawImageInfo(string pixelFormat)
        {
            // Fills in the channel count and row step that RawImage needs, from the payload size
            // read for this grab.
            switch (pixelFormat)
            {
                case "Mono8":
                case "Mono10":
                case "Mono12":
                case "Mono10Packed":
                case "Mono12Packed":
                case "BayerBG8":
                case "BayerGB8":
                case "BayerGR8":
                case "BayerRG8":
                case "BayerBG10":
                case "BayerBG12":
                case "BayerGB10":
                case "BayerGR10":
                case "BayerGB12":
                case "BayerGR12":
                case "BayerRG10":
                case "BayerRG12":
                case "BayerBG10Packed":
                case "BayerBG12Packed":
                case "BayerGB10Packed":
                case "BayerGR10Packed":
                case "BayerGB12Packed":
                case "BayerGR12Packed":
                case "BayerRG10Packed":
                case "BayerRG12Packed":
                    // The step is payload bytes per row. For example, Mono8 at 640x480 with a
                    // payload of 307200 gives 640, and RGB8 at the same size with 921600 gives
                    // 1920.
                    _channels = 1; _step = _buffsize / _height; break;
                case "RGB8Packed":
                case "RGB8":
                    _channels = 3; _step = _buffsize / _height; break;
                case "YUV422Packed":
                    // A format not listed here leaves _channels and _step at whatever the previous
                    // grab set.
                    _channels = 2; _step = _buffsize / _height; break;
            }
        }

        /// <summary>
        /// Allocates the conversion target and converter that AddBitmap uses for Bitmap delivery,
        /// sized to the current width and height.
        /// </summary>
        private void SetPvBufferInfo(string pixelFormat)
        {
            if (!ReceiveImageType.Equals(ReceiveImageType.Bitmap))
                throw new InvalidOperationException("ReceiveImageType must be Bitmap.");

            switch (pixelFormat)
            {
                case "Mono8":
                case "Mono10":
                case "Mono12":
                case "Mono10Packed":
                case "Mono12Packed":
                    lock (_converterLock)
                    {
                        _cvtBuffer = new PvBuffer();
                        // Monochrome formats convert to an 8-bit Mono8 image of the same size.
                        _cvtBuffer.Image.Alloc((uint)_width, (uint)_height, PvPixelType.Mono8);
                        _converter = new PvBufferConverter();
                    }
                    break;
                case "YUV422Packed":
                case "BayerBG8":
                case "BayerGB8":
                case "BayerGR8":
                case "BayerRG8":
                case "BayerBG10":
                case "BayerBG12":
                case "BayerGB10":
                case "BayerGR10":
                case "BayerGB12":
                case "BayerGR12":
                case "BayerRG10":
                case "BayerRG12":
                case "BayerBG10Packed":
                case "BayerBG12Packed":
                case "BayerGB10Packed":
                case "BayerGR10Packed":
                case "BayerGB12Packed":
                case "BayerGR12Packed":
                case "BayerRG10Packed":
                case "BayerRG12Packed":
                case "RGB8Packed":
                case "RGB8":
                    lock (_converterLock)
                    {
                        _cvtBuffer = new PvBuffer();
                        // Colour, Bayer and YUV formats convert to BGR8, three bytes per pixel.
                        // The Bayer filter comes from BayerInterpolation.
                        _cvtBuffer.Image.Alloc((uint)_width, (uint)_height, PvPixelType.BGR8);
                        _converter = new PvBufferConverter();
                        _converter.BayerFilter = (PvBayerFilterType)BayerInterpolation;
                    }
                    break;
                default:
                    // Stops the grab start before any streaming begins.
                    throw new ArgumentException($"Unsupported pixel format: {pixelFormat}", nameof(pixelFormat));
            }
        }

        /// <summary>
        /// 画像取得へ入る前に必要なバッファ、デバイス状態を準備します。
        /// </summary>
        private void PrepareForGrab()
        {
            // Order matters here. The device must be connected, a running grab is stopped before
            // its buffers are replaced, and the offset uses the width that InitGrabBuffer has just
            // read.
            ValidateConnectionForGrab();
            StopPreviousGrabIfNeeded();
            InitGrabBuffer();
            UpdateModelSpecificOffset();
        }

        private void ValidateConnectionForGrab()
        {
            // The message is empty. SingleGrab turns this exception into a false result.
            if (!IsConnected() || _device == null || _pipeline == null)
                throw new PvException(PvResultCode.NOT_CONNECTED, "");
        }

        private void StopPreviousGrabIfNeeded()
        {
            if (!IsGrabStarted)
                return;

            // Restarting while grabbing is allowed. The old grab is stopped first, so its
            // converter is not freed while the display thread uses it.
            StopGrabSafely();
            // The running grab's converter and buffer are freed before new ones are made.
            DisposePvBuffer();
        }

        /// <summary>
        /// Stops the device, then the receive side. Each part has its own try block, so streaming
        /// is still stopped when the device commands fail, for example after the link is lost.
        /// </summary>
        private void StopGrabSafely()
        {
            try
            {
                _device.Parameters.ExecuteCommand(AcquisitionStop);
                _device.StreamDisable();
            }
            catch (Exception) { }

            try
            {
                StopStreaming();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The device half of StopGrabSafely, used when the display thread was never started.
        /// </summary>
        private void StopAcquisitionSafely()
        {
            try
            {
                _device.Parameters.ExecuteCommand(AcquisitionStop);
                _device.StreamDisable();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only the BU-A040M-30 paths read _offset, so other models leave it unchanged.
        /// </summary>
        private void UpdateModelSpecificOffset()
        {
            lock (_deviceLock)
            {
                if (IsBuA040M30())
                {
                    // Skips six rows of width * 2 bytes. For example, width 2048 gives 24576
                    // bytes, matching the six rows taken off the reported Height.
                    _offset = _width * 2 * 6;
                }
            }
        }

        /// <summary>
        /// Used after SingleGrab to put AcquisitionMode back. Errors and a missing node are
        /// ignored.
        /// </summary>
        private void RestoreContinuousMode()
        {
            try
            {
                if (IsConnected())
                {
                    if (Parameters.GetParamNode("AcquisitionMode") is IEnumParam acquisitionMode)
                        acquisitionMode.EnumStrValue = "Continuous";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 現在の GrabMode に応じてカメラトリガー状態を設定します。
        /// </summary>
        private void ConfigureTriggerByGrabMode()
        {
            // Either node may be missing on a camera. The Set helpers below skip a null node.
            var trigger = Parameters.GetParamNode("TriggerMode") as IEnumParam;
            var triggerSource = Parameters.GetParamNode("TriggerSource") as IEnumParam;

            // ContinuousGrab turns the trigger off. SoftwareTrigger and HardwareTrigger turn it on
            // with source Software or Line1. Manual, and any other value, leaves the camera's
            // trigger settings as they are.
            switch (GrabMode)
            {
                case GrabMode.ContinuousGrab:
                    SetTrigger(trigger, false);
                    break;

                case GrabMode.SoftwareTrigger:
                    SetTrigger(trigger, true);
                    SetTriggerSource(triggerSource, "Software");
                    break;

                case GrabMode.HardwareTrigger:
                    SetTrigger(trigger, true);
                    SetTriggerSource(triggerSource, "Line1");
                    break;

                case GrabMode.Manual:
                default:
                    // 何もしない
                    break;
            }
        }

        private static void SetTrigger(IEnumParam trigger, bool enable)
        {
            if (trigger == null) return;

            var value = enable ? "On" : "Off";
            // Writing only when the value differs avoids an extra device write.
            if (trigger.EnumStrValue != value)
                trigger.EnumStrValue = value;
        }

        private static void SetTriggerSource(IEnumParam triggerSource, string source)
        {
            if (triggerSource != null)
                triggerSource.EnumStrValue = source;
        }

        /// <summary>
        /// パイプライン（画像取得用バッファ設定）を構成します。
        /// </summary>
        private void ConfigurePipelineBuffers()
        {
            // Sizes the pipeline buffers so that each one can hold a full frame from the device.
            uint size = _device.PayloadSize;

            _pipeline.BufferCount = NumberOfBuffers;
            // The larger of the device payload and BufferSize wins. For example, a payload of
            // 5,000,000 with BufferSize 0 gives 5,000,000, and a later payload of 1,000,000 keeps
            // 5,000,000.
            _pipeline.BufferSize = size > _nBufferSize ? size : _nBufferSize;
            _nBufferSize = _pipeline.BufferSize;
        }

        /// <summary>
        /// ストリームを初期化して、統計情報のリセットを行います。
        /// </summary>
        private void ResetStreamAndDisplay()
        {
            // Resets the stream through its Reset command and clears the display thread's
            // statistics before the new grab.
            _stream.Parameters.ExecuteCommand("Reset");
            _displayThread.ResetStatistics();
        }

        /// <summary>
        /// The display thread and pipeline start first, so the receive side is running before the
        /// device is told to stream and acquire.
        /// </summary>
        private void StartGrab()
        {
            StartStreaming();
            _device.StreamEnable();
            _device.Parameters.ExecuteCommand(AcquisitionStart);
        }

        /// <summary>
        /// 連続グラビングを開始します。
        /// </summary>
        public void GrabStart()
        {
            // Must run first, because trigger setup and buffer sizing need a connected device and
            // a stopped earlier grab.
            PrepareForGrab();
            ConfigureTriggerByGrabMode();
            ConfigurePipelineBuffers();
            ResetStreamAndDisplay();

            // _isGrabbing is set before streaming starts, so the first frame from the display thread
            // is not dropped by the check in OnBufferRetrieved.
            _isGrabbing = true;
            StartGrab();
        }

        /// <summary>
        /// グラビングの停止処理を行います。
        /// </summary>
        public void GrabStop()
        {
            // _isGrabbing is cleared first, so frames still delivered while streaming stops are
            // ignored.
            _isGrabbing = false;

            // Frames already in ReceivedImages are kept, so GetImage can still read them after the
            // stop.
            StopGrabSafely();
            DisposePvBuffer();
        }

        /// <summary>
        /// Parameters are read first, because both the queue cap and the conversion setup depend on
        /// the size and format.
        /// </summary>
        private void InitGrabBuffer()
        {
            if (!IsConnected())
                throw new PvException(PvResultCode.NOT_CONNECTED, "Camera is not connected.");

            ReadGrabParameters();
            InitializeBufferQueue();
            ConfigureReceiveImageBuffer();
        }

        private void ReadGrabParameters()
        {
            try
            {
                // Values are read through the Parameters tree. A missing node makes the cast give
                // null, and the resulting failure is wrapped below.
                _width = (int)(Parameters.GetParamNode("Width") as IIntParam).IntValue;
                _height = (int)(Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _pixelFormat = (Parameters.GetParamNode("PixelFormat") as IEnumParam).EnumStrValue;
                _buffsize = (int)(Parameters.GetParamNode("PayloadSize") as IIntParam).IntValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to read grab parameters from device.", ex);
            }

            // Zero or negative sizes are rejected here, so the divisions by _height and by width *
            // height that follow never divide by zero.
            if (_width <= 0 || _height <= 0)
                throw new InvalidOperationException($"Invalid image size. Width={_width}, Height={_height}");
        }

        private void InitializeBufferQueue()
        {
            // Frames left from an earlier grab are dropped, so the queue holds only frames from
            // this one.
            ReceivedImages.Clear();

            // For example, 1920x1080 is 2073600 bytes at one byte per pixel, so 262144000 /
            // 2073600 gives a cap of 126 frames.
            uint oneImageSize = (uint)(_width * _height);
            BufferQueueCount = oneImageSize > 0
                ? (uint)(262144000 / oneImageSize) // 250  MB
                : 1;
        }

        private void ConfigureReceiveImageBuffer()
        {
            // Raw mode only records geometry. Bitmap mode also allocates the converter and its
            // target buffer.
            switch (ReceiveImageType)
            {
                case ReceiveImageType.RawImage:
                    SetRawImageInfo(_pixelFormat);
                    break;

                case ReceiveImageType.Bitmap:
                    SetPvBufferInfo(_pixelFormat);
                    break;

                default:
                    throw new InvalidOperationException($"Invalid ReceiveImageType: {ReceiveImageType}");
            }
        }

        #region Single Grab

        /// <summary>
        /// 単一の画像を取得を実行します。
        /// </summary>
        /// <param name="timeout">
        /// 画像取得のタイムアウト時間(ms)。
        /// </param>
        /// <param name="invokeCallback">
        /// true の場合、取得成功時に CameraEvent を発火します。
        /// </param>
        /// <returns>成功した場合は true、失敗した場合は false</returns>
        public bool SingleGrab(uint timeout, bool invokeCallback = false)
        {
            // Captures one frame without the display thread, using SingleFrame acquisition with
            // the trigger off.
            PvBuffer singleBuffer = null;

            try
            {
                PrepareForGrab();
                ConfigurePipelineBuffers();
                ConfigureSingleFrameMode();

                // This path pulls one buffer straight from the pipeline without the display
                // thread. _isGrabbing stays unchanged, so OnBufferRetrieved does not also queue the
                // frame.
                ExecutePipelineSingleGrab(timeout, ref singleBuffer);

                if (invokeCallback)
                    CameraEvent?.Invoke(this, new CameraEventArgs(CameraEventType.NewImage, null));

                return true;
            }
            catch (AccessViolationException)
            {
                // Reported as a NOT_CONNECTED PvException, which leaves the method after the
                // finally block has run.
                throw new PvException(PvResultCode.NOT_CONNECTED, "");
            }
            catch (PvException)
            {
                // Every PvException becomes false: NOT_CONNECTED from PrepareForGrab, a retrieve
                // timeout, or a frame that is not an image. Other exception types propagate after
                // the cleanup.
                return false;
            }
            finally
            {
                // Cleanup runs on success and on failure. Pipeline, acquisition, conversion
                // buffers and AcquisitionMode are restored in that order. TriggerMode stays Off
                // until a later GrabStart applies GrabMode again.
                StopPipelineSafely();
                StopAcquisitionSafely();
                DisposePvBuffer();
                RestoreContinuousMode();
            }
        }

        /// <summary>
        /// Errors and missing nodes are ignored. The grab then goes ahead with whatever mode the
        /// camera has.
        /// </summary>
        private void ConfigureSingleFrameMode()
        {
            try
            {
                if (Parameters.GetParamNode("TriggerMode") is IEnumParam trigger)
                    trigger.EnumStrValue = "Off";

                if (Parameters.GetParamNode("AcquisitionMode") is IEnumParam acq)
                    acq.EnumStrValue = "SingleFrame";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Errors are swallowed. A camera that never starts sending then fails at
        /// RetrieveNextBuffer by timeout.
        /// </summary>
        private void StartAcquisitionSafely()
        {
            try
            {
                _device.StreamEnable();
                _device.Parameters.ExecuteCommand(AcquisitionStart);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the pipeline before acquisition, waits up to timeout ms for one buffer, queues it
        /// as an image, and returns the buffer to the pipeline.
        /// </summary>
        private void ExecutePipelineSingleGrab(uint timeout, ref PvBuffer buffer)
        {
            _pipeline.Start();
            StartAcquisitionSafely();

            PvResult operationResult = new PvResult(PvResultCode.OK, "");
            // Two results are returned: retrieveResult says whether any buffer was obtained in
            // time, and operationResult gives the state of the data in that buffer.
            PvResult retrieveResult = _pipeline.RetrieveNextBuffer(ref buffer, timeout, ref operationResult);

            // No buffer was obtained, so there is nothing to release.
            if (!retrieveResult.IsOK)
                throw new PvException(retrieveResult);

            // A buffer was obtained but is incomplete or holds something other than an image. It
            // is handed back to the pipeline before throwing.
            if (!operationResult.IsOK || buffer.PayloadType != PvPayloadType.Image)
            {
                _pipeline.ReleaseBuffer(buffer);
                throw new PvException(operationResult);
            }

            // The frame is converted or copied before the buffer goes back to the pipeline, which
            // may reuse its memory.
            DispatchImage(buffer);
            _pipeline.ReleaseBuffer(buffer);
        }

        private void DispatchImage(PvBuffer buffer)
        {
            // The BU-A040M-30 frame is viewed through an offset wrapper, which is released as soon
            // as the frame has been queued.
            if (IsBuA040M30())
            {
                using (var offsetBuffer = CreateOffsetBuffer(buffer))
                {
                    DispatchFinalBuffer(offsetBuffer);
                }
            }
            else
            {
                DispatchFinalBuffer(buffer);
            }
        }

        private void DispatchFinalBuffer(PvBuffer buffer)
        {
            if (ReceiveImageType == ReceiveImageType.Bitmap)
                AddBitmap(buffer);
            else
                AddRawImage(buffer);
        }

        /// <summary>
        /// Makes a Mono10 image that attaches to the source's memory starting _offset bytes in. It
        /// is valid only while the source buffer is held, which is why DispatchImage queues the
        /// frame before the source is released.
        /// </summary>
        private unsafe PvBuffer CreateOffsetBuffer(PvBuffer source)
        {
            var buffer = new PvBuffer();
            buffer.Image.Attach(
                source.DataPointer + _offset,
                (uint)_width,
                (uint)_height,
                PvPixelType.Mono10
            );
            return buffer;
        }

        private void StopPipelineSafely()
        {
            try
            {
                // Errors are ignored so that the rest of SingleGrab's cleanup still runs.
                _pipeline.Stop();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 画像データを取得します。
        /// </summary>
        /// <param name="timeout">画像データ取得のタイムアウト時間</param>
        /// <returns>画像データ</returns>
        public object SingleGrabImage(uint timeout)
        {
            // On success the queue was cleared during PrepareForGrab, so this returns the frame
            // just captured; on failure it returns null.
            if (SingleGrab(timeout, false))
                return GetImage();
            else
                return null;
        }

        /// <summary>
        /// キャプチャ画像を保存するバッファをクリアします。
        /// </summary>
        private void DisposePvBuffer()
        {
            // Raw mode never allocates these, so it has nothing to free.
            if (ReceiveImageType != ReceiveImageType.Bitmap)
                return;

            lock (_converterLock)
            {
                try
                {
                    if (_cvtBuffer != null)
                    {
                        _cvtBuffer.Free();
                        _cvtBuffer.Dispose();
                        _cvtBuffer = null;
                    }

                    if (_converter != null)
                    {
                        _converter.Dispose();
                        _converter = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
        #endregion

        #region Image

        /// <summary>
        /// 取得した画像情報を返します。
        /// 画像情報を取得後、キューから削除します。
        /// </summary>
        /// <returns> 画像情報。取得に失敗した場合はnullを返します。</returns>
        public object GetImage()
        {
            // Returns the oldest frame first, or null when the queue is empty.
            lock (_queueLock)
            {
                if (ReceivedImages.Count == 0) return null;
                return ReceivedImages.Dequeue();
            }
        }

        /// <summary>
        /// バッファに格納された画像情報をVisionProで使用可能な型に変換し、コレクションに格納します。
        /// </summary>
        /// <param name="aBuffer">
        /// PvBuffer。
        /// </param>
        private unsafe void AddRawImage(PvBuffer aBuffer)
        {
            // Copies _buffsize bytes into a managed array, so the RawImage does not depend on the
            // pipeline buffer after it is released.
            byte[] data = new byte[_buffsize];
            Marshal.Copy((IntPtr)aBuffer.DataPointer, data, 0, _buffsize);
            var rawImage = new RawImage(data, _width, _height, _channels, _buffsize, _step, _pixelFormat);
            lock (_queueLock)
            {
                uint bufferQueueCount = 0;
                // A user cap above 0 wins; otherwise the cap computed from the image size is used.
                if (UserBufferQueueCount > 0)
                    bufferQueueCount = UserBufferQueueCount;
                else
                    bufferQueueCount = BufferQueueCount;

                // When the queue is full the oldest frame is dropped, so at most the cap number of
                // frames are held at once.
                if (ReceivedImages.Count >= bufferQueueCount)
                    ReceivedImages.Dequeue();
                ReceivedImages.Enqueue(rawImage);
            }
        }

        /// <summary>
        /// バッファに格納された画像情報をVisionProで使用可能な型に変換し、コレクションに格納します。
        /// </summary>
        /// <param name="aBuffer">
        /// PvBuffer。
        /// </param>
        private unsafe void AddBitmap(PvBuffer aBuffer)
        {
            // Builds a Bitmap from the frame, through the converter for every format except Mono8,
            // and queues it under the same cap as AddRawImage.
            Bitmap bitmap = null;
            switch (_pixelFormat)
            {
                case "Mono8":
                    {
                        // Mono8 is already 8-bit greyscale, so the Bitmap is built from the frame
                        // memory directly, one byte per pixel.
                        bitmap = SolmetorUtil.CreateBitmap((IntPtr)aBuffer.DataPointer, _width, _height, 1, _width);
                        break;
                    }
                case "Mono10":
                case "Mono12":
                case "Mono10Packed":
                case "Mono12Packed":
                    {
                        lock (_converterLock)
                        {
                            // After DisposePvBuffer the converter is null. No Bitmap is made then,
                            // and null is queued in its place.
                            if (_converter != null)
                            {
                                _converter.Convert(aBuffer, _cvtBuffer);
                                bitmap = SolmetorUtil.CreateBitmap((IntPtr)_cvtBuffer.DataPointer, _width, _height, 1, _width);
                            }
                        }
                        break;
                    }
                case "BayerBG8":
                case "BayerGB8":
                case "BayerGR8":
                case "BayerRG8":
                case "BayerBG10":
                case "BayerBG12":
                case "BayerGB10":
                case "BayerGR10":
                case "BayerGB12":
                case "BayerGR12":
                case "BayerRG10":
                case "BayerRG12":
                case "BayerBG10Packed":
                case "BayerBG12Packed":
                case "BayerGB10Packed":
                case "BayerGR10Packed":
                case "BayerGB12Packed":
                case "BayerGR12Packed":
                case "BayerRG10Packed":
                case "BayerRG12Packed":
                    {
                        lock (_converterLock)
                        {
                            if (_converter != null)
                            {
                                _converter.Convert(aBuffer, _cvtBuffer);
                                // The BGR8 target has 3 bytes per pixel, so each row is width * 3
                                // bytes.
                                bitmap = SolmetorUtil.CreateBitmap((IntPtr)_cvtBuffer.DataPointer, _width, _height, 3, _width * 3);
                            }
                        }
                        break;
                    }
                case "YUV422Packed":
                case "RGB8Packed":
                case "RGB8":
                    {
                        lock (_converterLock)
                        {
                            if (_converter != null)
                            {
                                // The filter is applied again for each frame, so a change to
                                // BayerInterpolation takes effect during a grab for these formats.
                                _converter.BayerFilter = (PvBayerFilterType)BayerInterpolation;
                                _converter.Convert(aBuffer, _cvtBuffer);
                                bitmap = SolmetorUtil.CreateBitmap((IntPtr)_cvtBuffer.DataPointer, _width, _height, 3, _width * 3);
                            }
                        }
                        break;
                    }
            }
            lock (_queueLock)
            {
                uint bufferQueueCount = 0;
                if (UserBufferQueueCount > 0)
                    bufferQueueCount = UserBufferQueueCount;
                else
                    bufferQueueCount = BufferQueueCount;

                // A dropped Bitmap is disposed here. RawImage entries fail the cast and are simply
                // removed.
                if (ReceivedImages.Count >= bufferQueueCount)
                    (ReceivedImages.Dequeue() as Bitmap)?.Dispose();
                ReceivedImages.Enqueue(bitmap);
            }
        }
        #endregion

        #region JSON

        /// <summary>
        /// Reads one stream statistic. Both a missing stream and a read failure become
        /// InvalidOperationException, naming the statistic in the message.
        /// </summary>
        private ulong GetStreamIntegerCounter(string name)
        {
            if (_stream == null)
                throw new InvalidOperationException("Stream is not initialized or not available.");

            try
            {
                return (ulong)_stream.Parameters.GetIntegerValue(name);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"Failed to retrieve {name} from stream parameters.", ex);
            }
        }

        private double GetStreamFloatValue(string name)
        {
            if (_stream == null)
                throw new InvalidOperationException("Stream is not initialized or not available.");

            try
            {
                return _stream.Parameters.GetFloatValue(name);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"Failed to retrieve {name} from stream parameters.", ex);
            }
        }

        private string GetStreamEnumValue(string name)
        {
            if (_stream == null)
                throw new InvalidOperationException("Stream is not initialized or not available.");

            try
            {
                return _stream.Parameters.GetEnumValueAsString(name);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"Failed to retrieve {name} from stream parameters.", ex);
            }
        }

        /// <summary>
        /// ブロック数を取得します。
        /// </summary>
        public ulong GetBlockCount() => GetStreamIntegerCounter("BlockCount");

        /// <summary>
        /// リクエストエラー数を取得します。
        /// </summary>
        public ulong GetErrorCount() => GetStreamIntegerCounter("ErrorCount");

        /// <summary>
        /// 画像の取得レートを取得します。
        /// </summary>
        public double GetAcquisitionRate() => GetStreamFloatValue("AcquisitionRate");

        /// <summary>
        /// ビットレートを取得します。
        /// </summary>
        public double GetBandwidth() => GetStreamFloatValue("Bandwidth");

        /// <summary>
        /// 最後に通信が失敗した際の設定を取得します。
        /// </summary>
        public string GetLastError() => GetStreamEnumValue("LastError");
        
        /// <summary>
        /// カメラのパラメータ情報を保存します。
        /// </summary>
        /// <param name="fileName">
        /// 保存先のファイル名。
        /// </param>
        /// <param name="visibilitys">
        /// 取得可能なパラメータの公開レベル。デフォルト値はGuruです。
        /// </param>
        public void ExportJson(string fileName, Visibilitys visibilitys = Visibilitys.Guru)
        {
            // Writes every exportable device feature to fileName as indented JSON. Stream
            // parameters are not included.
            var deviceParams = _device.Parameters;
            var root = CreateRootJson(deviceParams);

            // Uses the array that CreateRootJson has just added to the root.
            JArray list = root[JsonKeys.Parameters] as JArray;

            foreach (var parameter in deviceParams)
            {
                // Only features that are visible at the given level, available, readable and
                // writable are written, since ImportJson writes each value back.
                if (!IsExportableParameter(parameter, visibilitys))
                    continue;

                if (TryCreateParameterJson(parameter, out var json))
                    list.Add(json);
            }

            WriteJsonToFile(root, fileName);
        }

        private static JObject CreateRootJson(PvGenParameterArray parameters)
        {
            return new JObject
            {
                [JsonKeys.ModelName] = parameters.GetStringValue(DeviceConstants.DeviceModelNameKey),
                [JsonKeys.Parameters] = new JArray()
            };
        }

        private static bool IsExportableParameter(PvGenParameter parameter, Visibilitys visibilitys)
        {
            // The Visibilitys value is cast directly to PvGenVisibility, so the two enums must
            // share numeric values.
            return parameter.IsVisible((PvGenVisibility)visibilitys)
                && parameter.IsAvailable
                && parameter.IsReadable
                && parameter.IsWritable;
        }

        private static bool TryCreateParameterJson(PvGenParameter parameter, out JObject json)
        {
            json = null;

            // Command, Register and other types return false and are left out of the file.
            switch (parameter.Type)
            {
                case PvGenType.Integer:
                    return TryCreateIntegerParameter(parameter as PvGenInteger, out json);

                case PvGenType.Enum:
                    json = CreateEnumParameter(parameter as PvGenEnum);
                    return true;

                case PvGenType.Boolean:
                    json = CreateBooleanParameter(parameter as PvGenBoolean);
                    return true;

                case PvGenType.String:
                    json = CreateStringParameter(parameter as PvGenString);
                    return true;

                case PvGenType.Float:
                    json = CreateFloatParameter(parameter as PvGenFloat);
                    return true;
                
                default:
                    return false;
            }
        }

        private static bool TryCreateIntegerParameter(PvGenInteger parameter, out JObject json)
        {
            json = null;

            // Integers shown as hex numbers are left out of the export.
            if (parameter.Representation == PvGenRepresentation.HexNumber)
                return false;

            json = CreateBaseParameter(parameter, JsonTypes.Integer, parameter.Value);
            return true;
        }

        private static JObject CreateEnumParameter(PvGenEnum parameter)
        {
            return CreateBaseParameter(parameter, JsonTypes.Enum, parameter.ValueString);
        }

        private static JObject CreateBooleanParameter(PvGenBoolean parameter)
        {
            return CreateBaseParameter(parameter, JsonTypes.Boolean, parameter.Value);
        }

        private static JObject CreateStringParameter(PvGenString parameter)
        {
            return CreateBaseParameter(parameter, JsonTypes.String, parameter.Value);
        }

        private static JObject CreateFloatParameter(PvGenFloat parameter)
        {
            return CreateBaseParameter(parameter, JsonTypes.Float, parameter.Value);
        }

        private static JObject CreateBaseParameter(
            PvGenParameter parameter,
            string type,
            object value)
        {
            // Each entry looks like {"Name": "Width", "Description": ..., "Type": "Integer",
            // "Value": 1920}.
            return new JObject
            {
                [JsonKeys.Name] = parameter.Name,
                [JsonKeys.Description] = parameter.Description,
                [JsonKeys.Type] = type,
                [JsonKeys.Value] = JToken.FromObject(value)
            };
        }

        private static void WriteJsonToFile(JObject json, string fileName)
        {
            // CreateText overwrites an existing file. Both writers are closed even if writing
            // throws.
            using (var sw = File.CreateText(fileName))
            using (JsonTextWriter jw = new JsonTextWriter(sw))
            {
                jw.Formatting = Formatting.Indented;
                jw.Indentation = 4;
                json.WriteTo(jw);
            }
        }

        /// <summary>
        /// カメラのパラメータ情報を読み込みます。
        /// </summary>
        /// <param name="fileName">
        /// 読み込むファイル名。
        /// </param>
        public void ImportJson(string fileName)
        {
            // Validates the file and its model name, then writes each entry to the device in file
            // order.
            ValidateJsonFile(fileName);

            var json = File.ReadAllText(fileName);
            // Strings that look like dates stay strings, as they were exported.
            JObject root = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

            ValidateModelName(root);
            ApplyParametersFromJson(root);
        }

        private static void ValidateJsonFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("File name is null or empty.", nameof(fileName));

            if (!File.Exists(fileName))
                throw new FileNotFoundException(
                    "JSON file does not exist.",
                    fileName);

            // The extension test ignores case, so "settings.JSON" passes and "settings.txt" does
            // not.
            if (!string.Equals(
                    Path.GetExtension(fileName),
                    ".json",
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Input file is not a JSON file.");
            }
        }

        private void ValidateModelName(JObject root)
        {
            // A missing key, a null value or an empty string all count as missing.
            var modelName = root[JsonKeys.ModelName]?.ToString();

            if (string.IsNullOrEmpty(modelName))
                throw new InvalidOperationException(
                    "ModelName is missing in JSON file.");

            // The file's model must match the connected device's DeviceModelName exactly,
            // including case.
            if (!string.Equals(
                    _device.Parameters.GetStringValue(
                        DeviceConstants.DeviceModelNameKey),
                    modelName,
                    StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    "JSON file is not for this camera.");
            }
        }

        private void ApplyParametersFromJson(JObject root)
        {
            var paramsArray = root[JsonKeys.Parameters] as JArray;

            if (paramsArray == null)
                throw new InvalidOperationException(
                    "Parameters array is missing in JSON file.");

            var deviceParams = _device.Parameters;

            // Entries are applied in array order, which for an exported file is the device's own
            // parameter order. Nothing here catches a failure from a Set call, so one that throws
            // stops the remaining entries.
            foreach (var param in paramsArray)
            {
                ApplySingleParameter(deviceParams, param);
            }
        }

        private static void ApplySingleParameter(
            PvGenParameterArray deviceParams,
            JToken param)
        {
            var name = param[JsonKeys.Name]?.ToString();
            var type = param[JsonKeys.Type]?.ToString();
            var value = param[JsonKeys.Value];

            // An entry missing its name, type or value is skipped, and the loop goes on to the
            // next one.
            if (string.IsNullOrEmpty(name) ||
                string.IsNullOrEmpty(type) ||
                value == null)
            {
                return; // 壊れた JSON はスキップ
            }

            // A type tag not listed below is ignored. Each value is converted to the tag's .NET
            // type before it is written to the device.
            switch (type)
            {
                case JsonTypes.Integer:
                    deviceParams.SetIntegerValue(
                        name,
                        value.Value<long>());
                    break;

                case JsonTypes.Enum:
                    deviceParams.SetEnumValue(
                        name,
                        value.Value<string>());
                    break;

                case JsonTypes.Boolean:
                    deviceParams.SetBooleanValue(
                        name,
                        value.Value<bool>());
                    break;

                case JsonTypes.String:
                    deviceParams.SetStringValue(
                        name,
                        value.Value<string>());
                    break;
                      
                case JsonTypes.Float:
                    deviceParams.SetFloatValue(
                        name,
                        value.Value<double>());
                    break;
            }
        }

        #endregion

        #region Close

        /// <summary>
        /// Stops the display thread and the pipeline. The display thread is only signalled first
        /// and waited for last, so the pipeline is stopped while the thread winds down.
        /// </summary>
        private void StopStreaming()
        {
            if (_displayThread?.IsRunning ?? false)
            {
                // Stop(false) signals the thread without waiting for it; WaitComplete at the end
                // does the waiting.
                _displayThread.Stop(false);
            }

            lock (_pipelineLock)
            {
                if (_pipeline?.IsStarted ?? false)
                {
                    _pipeline.Stop();
                }
            }

            _displayThread?.WaitComplete();
        }

        /// <summary>
        /// Releases pipeline, stream and device in that order, each under its own lock and each set
        /// to null. It is safe to call again after the fields are already null.
        /// </summary>
        private void Disconnect()
        {
            // Streaming is stopped first, so the display thread is not reading from a pipeline
            // that is being disposed.
            if (IsGrabStarted)
            {
                StopStreaming();
            }

            lock (_pipelineLock)
            {
                _pipeline?.Dispose();
                _pipeline = null;
            }

            lock (_streamLock)
            {
                _stream?.Close();
                _stream?.Dispose();
                _stream = null;
            }

            lock (_deviceLock)
            {
                // A device whose link dropped reports not connected, and is released all the same.
                if (_device != null)
                {
                    // The link handler is removed before disconnecting, so releasing this device
                    // does not fire it again.
                    _device.OnLinkDisconnected -= OnLinkDisconnected;

                    _device?.Disconnect();
                    _device?.Dispose();
                    _device = null;
                }
            }
        }

        /// <summary>
        /// カメラとの接続が切断された際のイベントハンドラです。
        /// </summary>
        private void OnDisconnected()
        {
            // Runs on a thread-pool task after the link is lost. It stops acquisition if a grab is
            // running, releases everything, and then tells subscribers.
            try
            {
                if (IsGrabStarted)
                {
                    _device.Parameters.ExecuteCommand(AcquisitionStop);
                    _device.StreamDisable();
                }
            }
            catch (Exception)
            {
            }

            // StopStreaming runs even when the device commands above failed, which is expected
            // once the link is gone.
            StopStreaming();
            Disconnect();
            // Raised last, after every resource has been released, so handlers see the object
            // already disconnected.
            CameraEvent?.Invoke(this, new CameraEventArgs(CameraEventType.Disconnected, null));
        }

        /// <summary>
        /// ケーブルが抜かれたときのイベントハンドラです。
        /// Problem : OnLinkDisconnected のタイミングで Stop() が呼ばれているため、ストリーミング中の NewImage イベントの発火が遅れることがあります。
        /// </summary>
        /// <param name="aDevice">ケーブル</param>
        private void OnLinkDisconnected(PvDevice aDevice)
        {
            // Each handler runs on its own thread-pool task, so the SDK callback returns without
            // waiting for the teardown.
            if (DisconnectedHandler != null)
            {
                foreach (var action in DisconnectedHandler.GetInvocationList().Cast<Action>())
                {
                    Task.Run(() => action());
                }
            }
        }

        /// <summary>
        /// ストリーミングを開始します。
        /// </summary>
        private void StartStreaming()
        {
            // The display thread is given the device parameters together with the pipeline it
            // reads buffers from.
            _displayThread.Start(_pipeline, _device.Parameters);

            // the thread priority
            _displayThread.Priority = PvThreadPriority.High;

            // The pipeline is started only when it is not already running.
            if (!_pipeline.IsStarted)
            {
                _pipeline.Start();
            }
        }

        /// <summary>
        /// バッファがデバイスから帰ってきたら、呼ばれるイベントハンドラです。
        /// </summary>
        /// <param name="aDisplayThread">スレッド</param>
        /// <param name="aBuffer">バッファ</param>
        private unsafe void OnBufferRetrieved(PvDisplayThread aDisplayThread, PvBuffer aBuffer)
        {
            // Runs on the display thread for each retrieved buffer while GrabStart's streaming is
            // active.
            try
            {
                // Frames arriving after GrabStop, or before GrabStart sets the flag, are dropped.
                if (!_isGrabbing)
                    return;

                bool isA040M30 = IsBuA040M30();
                PvBuffer buffer = null;
                if (isA040M30)
                {
                    buffer = new PvBuffer();
                    // A view into the SDK buffer starting _offset bytes in, the same way
                    // CreateOffsetBuffer builds it.
                    buffer.Image.Attach(aBuffer.DataPointer + _offset, (uint)_width, (uint)_height, PvPixelType.Mono10);
                }

                if (ReceiveImageType == ReceiveImageType.Bitmap)
                    AddBitmap(isA040M30 ? buffer : aBuffer);
                else
                    AddRawImage(isA040M30 ? buffer : aBuffer);

                // The wait handle is set before CameraEvent, so waiters and event subscribers both
                // see the frame already queued.
                NewImageEvent?.Set();
                CameraEvent?.Invoke(this, new CameraEventArgs(CameraEventType.NewImage, null));

                // The wrapper is released only after the image has been queued and both
                // notifications raised.
                if (buffer != null)
                {
                    buffer.Image.Detach();
                    buffer.Free();
                    buffer.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any failure is reported as an Error CameraEvent carrying its message, and the
                // display thread goes on to the next buffer.
                CameraEvent?.Invoke(this, new CameraEventArgs(CameraEventType.Error, e.Message));
            }
        }

        /// <summary>
        /// 書き込み・読み込みの可否からアクセス方法を返します。
        /// </summary>
        /// <param name="isWritable">書き込み可能かどうか。</param>
        /// <param name="isReadable">読み込み可能かどうか。</param>
        /// <returns>アクセス方法。</returns>
        private static AccessMode CheckAccess(bool isWritable, bool isReadable)
        {
            if (isWritable && isReadable)
            {
                return AccessMode.ReadWrite;
            }
            else if (isWritable)
            {
                return AccessMode.WriteOnly;
            }
            else if (isReadable)
            {
                return AccessMode.ReadOnly;
            }
            else
            {
                return AccessMode.NotImplemented;
            }
        }

        /// <summary>
        /// ソフトウェアトリガーを実行します。
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// デバイスが未初期化、またはコマンドの実行に失敗。
        /// </exception>
        public void ExecuteTriggerSoftware()
        {
            // Only a PvException from the command is wrapped. The message points to software
            // trigger mode, the state GrabStart sets when GrabMode is SoftwareTrigger.
            if (_device == null)
                throw new InvalidOperationException("Device is not initialized or not connected.");

            try
            {
                _device.Parameters.GetCommand("TriggerSoftware").Execute();
            }
            catch (PvException ex)
            {
                throw new InvalidOperationException(
                    "Failed to execute TriggerSoftware command. Ensure the camera is in software trigger mode.",
                    ex);
            }
        }

        public void Dispose()
        {
            // GC.SuppressFinalize has no effect unless a derived class adds a finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here, so the release steps run only once.
            if (_disposed)
                return;

            if (disposing)
            {
                DisposeManagedResources();
            }

            _disposed = true;
        }

        /// <summary>
        /// Closes the camera first, so streaming stops before handlers are cleared and the queued
        /// images and buffers are freed. Each step ignores its own errors.
        /// </summary>
        private void DisposeManagedResources()
        {
            TryClose();
            ClearEventHandlers();
            DisposeNewImageEvent();
            DisposeReceivedImages();
            DisposePvBufferSafely();
            DisposePort();
        }

        private void TryClose()
        {
            // Close does nothing when the device already reports that it is not connected.
            try { Close(); } catch { /* ignore */ }
        }

        private void ClearEventHandlers()
        {
            // With the handlers cleared, later callbacks find no subscribers.
            DisconnectedHandler = null;
            CameraEvent = null;
        }

        private void DisposeNewImageEvent()
        {
            if (NewImageEvent == null)
                return;

            // The field is set to null even if Close throws.
            try { NewImageEvent.Close(); }
            catch { /* ignore */ }
            finally { NewImageEvent = null; }
        }

        private void DisposeReceivedImages()
        {
            if (ReceivedImages == null)
                return;

            lock (_queueLock)
            {
                // Queued Bitmaps are disposed. RawImage arrays are left for the garbage collector.
                while (ReceivedImages.Count > 0)
                {
                    DisposeImage(ReceivedImages.Dequeue());
                }
            }
        }

        private static void DisposeImage(object image)
        {
            if (image is Bitmap bmp)
            {
                try { bmp.Dispose(); }
                catch { /* ignore */ }
            }
        }

        private void DisposePvBufferSafely()
        {
            try { DisposePvBuffer(); }
            catch { /* ignore */ }
        }

        private void DisposePort()
        {
            // The port is disposed only when CamPort implements IDisposable.
            if (_port is IDisposable disposable)
            {
                try { disposable.Dispose(); }
                catch { /* ignore */ }
            }
        }        
        #endregion
    }
}
