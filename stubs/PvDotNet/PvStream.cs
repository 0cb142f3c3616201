// Stand-in for the camera SDK's image streaming (PvDotNet.dll: PvStream, PvStreamGEV, PvStreamU3V,
// PvPipeline, PvDisplayThread, PvThreadPriority), written from the calls made by velvaLix and
// meltaNix. A stream receives the frames its simulated camera sends while acquisition runs with
// the stream enabled; each frame is computed (PixelCodec.FillPattern), and the stream's
// statistics follow what was delivered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PvDotNet
{
    public enum PvThreadPriority { Lowest, BelowNormal, Normal, AboveNormal, Highest, High = Highest }

    public abstract class PvStream : IDisposable
    {
        private static int s_nextPort = 50000;
        private DateTime _first, _last;
        private ulong _bytesAfterFirst;
        private long _blocks, _errors;
        private string _lastError = "OK";

        internal SimCamera Camera { get; private set; }

        public static PvStream CreateAndOpen(PvDeviceInfo aDeviceInfo)
        {
            PvStream stream = aDeviceInfo.Camera.IsGEV ? new PvStreamGEV() : (PvStream)new PvStreamU3V();
            stream.Open(aDeviceInfo);
            return stream;
        }

        public PvGenParameterArray Parameters { get; private set; }

        public virtual PvResult Open(PvDeviceInfo aDeviceInfo)
        {
            if (aDeviceInfo.Camera.IsGEV != this is PvStreamGEV)
                throw new PvException(PvResultCode.NOT_SUPPORTED, "The device is not of this stream's transport type.");
            Camera = aDeviceInfo.Camera;
            Parameters = new PvGenParameterArray(Camera.StreamSpec);
            SimCamera.Computed(Parameters, "BlockCount", () => _blocks);
            SimCamera.Computed(Parameters, "ErrorCount", () => _errors);
            SimCamera.Computed(Parameters, "LastError", () => _lastError);
            SimCamera.Computed(Parameters, "AcquisitionRate", () => Seconds > 0 ? (_blocks - 1) / Seconds : 0.0);
            SimCamera.Computed(Parameters, "Bandwidth", () => Seconds > 0 ? _bytesAfterFirst * 8 / Seconds : 0.0);
            var reset = Parameters.Get("Reset");
            if (reset != null)
                reset.Changed = _ => ResetStatistics();
            return new PvResult(PvResultCode.OK);
        }

        private double Seconds => (_last - _first).TotalSeconds;

        internal void ResetStatistics()
        {
            _blocks = _errors = 0;
            _bytesAfterFirst = 0;
            _lastError = "OK";
        }

        internal void Delivered(uint aBytes)
        {
            var now = DateTime.UtcNow;
            if (_blocks++ == 0)
                _first = now;
            else
                _bytesAfterFirst += aBytes;
            _last = now;
        }

        internal void Failed(PvResultCode aCode)
        {
            _errors++;
            _lastError = aCode.ToString();
        }

        public PvResult Close()
        {
            Camera = null;
            return new PvResult(PvResultCode.OK);
        }

        public void Dispose() => Close();

        internal static ushort NextPort() => (ushort)Interlocked.Increment(ref s_nextPort);
    }

    public class PvStreamGEV : PvStream
    {
        public string LocalIPAddress { get; private set; }
        public ushort LocalPort { get; private set; }

        public override PvResult Open(PvDeviceInfo aDeviceInfo)
        {
            var result = base.Open(aDeviceInfo);
            LocalIPAddress = Simulation.Instance.Adapters.FirstOrDefault(a => a.Name == aDeviceInfo.InterfaceName)?.IP ?? "0.0.0.0";
            // The port comes from a process-wide counter, so the first stream gets 50001. It is
            // never bound, so nothing checks that the port is free.
            LocalPort = NextPort();
            return result;
        }

        /// <summary>Opens the stream to receive at the given (multicast) address and port.</summary>
        public PvResult Open(PvDeviceInfo aDeviceInfo, string aLocalIPAddress, ushort aLocalPort)
        {
            var result = base.Open(aDeviceInfo);
            // Only the address and port are recorded. No socket is bound and no multicast group is
            // joined, whereas the SDK opens its UDP receiver here. Frames still come straight from
            // the simulated camera, whatever address is given.
            LocalIPAddress = aLocalIPAddress;
            LocalPort = aLocalPort;
            return result;
        }
    }

    public class PvStreamU3V : PvStream
    {
    }

    public delegate void OnBufferTooSmallHandler(PvPipeline aPipeline, ref bool aReallocAll, ref bool aResetStats);

    /// <summary>Keeps BufferCount buffers of BufferSize bytes and hands out the stream's frames in them.</summary>
    public class PvPipeline : IDisposable
    {
        private readonly PvStream _stream;
        private readonly Queue<PvBuffer> _free = new Queue<PvBuffer>();
        private readonly List<PvBuffer> _all = new List<PvBuffer>();
        private volatile bool _started;

        public PvPipeline(PvStream aStream)
        {
            _stream = aStream;
        }

        public uint BufferCount { get; set; } = 16;
        public uint BufferSize { get; set; }
        public bool HandleBufferTooSmall { get; set; }
        public bool IsStarted => _started;

        public event OnBufferTooSmallHandler OnBufferTooSmall;

        public PvResult Start()
        {
            lock (_free)
            {
                FreeAll();
                for (int i = 0; i < BufferCount; i++)
                {
                    var buffer = new PvBuffer();
                    buffer.Alloc(BufferSize);
                    _all.Add(buffer);
                    _free.Enqueue(buffer);
                }
            }
            _started = true;
            return new PvResult(PvResultCode.OK);
        }

        public PvResult Stop()
        {
            _started = false;
            _stream.Camera?.Pulse();
            return new PvResult(PvResultCode.OK);
        }

        public PvResult Reset()
        {
            lock (_free)
            {
                _free.Clear();
                foreach (var buffer in _all)
                    _free.Enqueue(buffer);
            }
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>
        /// Waits up to aTimeout ms for the next frame. The call's result says whether a buffer was
        /// handed out; aOperationResult says whether the frame in it is whole.
        /// </summary>
        public PvResult RetrieveNextBuffer(ref PvBuffer aBuffer, uint aTimeout, ref PvResult aOperationResult)
        {
            var camera = _stream.Camera;
            if (!_started || camera == null)
                return new PvResult(PvResultCode.STATE_ERROR, "The pipeline is not started.");
            PvBuffer buffer;
            lock (_free)
            {
                if (_free.Count == 0)
                    return new PvResult(PvResultCode.STATE_ERROR, "Every buffer of the pipeline is held by the application.");
                buffer = _free.Dequeue();
            }
            var frame = camera.WaitFrame(aTimeout, () => !_started, out var width, out var height, out var type);
            if (frame < 0)
            {
                lock (_free)
                    _free.Enqueue(buffer);
                return frame == -1 ? new PvResult(PvResultCode.TIMEOUT, "No frame arrived in time.") : new PvResult(PvResultCode.ABORTED, "The pipeline was stopped.");
            }

            var payload = camera.PayloadSize;
            if (buffer.Size < payload && HandleBufferTooSmall)
            {
                bool reallocAll = false, resetStats = false;
                OnBufferTooSmall?.Invoke(this, ref reallocAll, ref resetStats);
                if (resetStats)
                    _stream.ResetStatistics();
                BufferSize = payload;
                lock (_free)
                    foreach (var b in reallocAll ? _all : new List<PvBuffer> { buffer })
                        b.Alloc(payload);
            }

            aBuffer = buffer;
            buffer.PayloadType = PvPayloadType.Image;
            buffer.Image.Set(width, height, type);
            if (buffer.Size < payload)
            {
                _stream.Failed(PvResultCode.BUFFER_TOO_SMALL);
                aOperationResult = new PvResult(PvResultCode.BUFFER_TOO_SMALL, $"The frame needs {payload} bytes; the buffer has {buffer.Size}.");
                return new PvResult(PvResultCode.OK);
            }
            PixelCodec.FillPattern(buffer.Image, frame);
            _stream.Delivered(payload);
            aOperationResult = new PvResult(PvResultCode.OK);
            return new PvResult(PvResultCode.OK);
        }

        public PvResult ReleaseBuffer(PvBuffer aBuffer)
        {
            lock (_free)
                if (_all.Contains(aBuffer) && !_free.Contains(aBuffer))
                    _free.Enqueue(aBuffer);
            return new PvResult(PvResultCode.OK);
        }

        private void FreeAll()
        {
            foreach (var buffer in _all)
                buffer.Dispose();
            _all.Clear();
            _free.Clear();
        }

        public void Dispose()
        {
            Stop();
            lock (_free)
                FreeAll();
        }
    }

    public delegate void OnBufferHandler(PvDisplayThread aDisplayThread, PvBuffer aBuffer);

    /// <summary>A thread that takes each buffer from a pipeline, hands it to its handlers and gives it back.</summary>
    public class PvDisplayThread
    {
        private Thread _thread;
        private volatile bool _stopping;
        private PvThreadPriority _priority = PvThreadPriority.Normal;

        public bool IsRunning => _thread != null && _thread.IsAlive;

        public PvThreadPriority Priority
        {
            get => _priority;
            set
            {
                _priority = value;
                if (_thread != null)
                    _thread.Priority = (ThreadPriority)Math.Min((int)value, (int)ThreadPriority.Highest);
            }
        }

        /// <summary>Raised for every buffer retrieved (the newer name).</summary>
        public event OnBufferHandler OnBufferRetrieved;
        /// <summary>Raised for every buffer to display (the older name).</summary>
        public event OnBufferHandler OnBufferDisplay;

        public PvResult Start(PvPipeline aPipeline, PvGenParameterArray aParameters)
        {
            _stopping = false;
            _thread = new Thread(() => Run(aPipeline)) { IsBackground = true, Name = "PvDisplayThread" };
            _thread.Start();
            Priority = _priority;
            return new PvResult(PvResultCode.OK);
        }

        private void Run(PvPipeline aPipeline)
        {
            while (!_stopping)
            {
                PvBuffer buffer = null;
                var operation = new PvResult(PvResultCode.OK);
                var result = aPipeline.RetrieveNextBuffer(ref buffer, 100, ref operation);
                if (!result.IsOK)
                {
                    // A timeout has already waited; a pipeline not started yet (or out of buffers) has not.
                    if (result.Code != PvResultCode.TIMEOUT)
                        Thread.Sleep(10);
                    continue;
                }
                if (operation.IsOK)
                {
                    OnBufferRetrieved?.Invoke(this, buffer);
                    OnBufferDisplay?.Invoke(this, buffer);
                }
                aPipeline.ReleaseBuffer(buffer);
            }
        }

        public PvResult Stop(bool aWait)
        {
            _stopping = true;
            if (aWait)
                WaitComplete();
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>Waits for the thread to end; called from a handler on the thread itself, it returns at once.</summary>
        public PvResult WaitComplete()
        {
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            return new PvResult(PvResultCode.OK);
        }

        /// <summary>This display thread keeps no statistics of its own.</summary>
        public void ResetStatistics()
        {
        }
    }
}
