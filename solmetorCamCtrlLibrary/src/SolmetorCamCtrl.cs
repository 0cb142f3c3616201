/*
 * Exposes the native solmetorCamCtrl.dll camera API to .NET through private P/Invoke entry points
 * and public wrapper methods, most of which check the int status and unpack out values. A caller
 * creates an instance, which brings the native system up, then refreshes and counts devices by
 * index. It opens one device by index to get an int handle and passes that handle to the
 * acquisition, grab, feature, serialization and callback methods until CloseDevice. Text results
 * come back through a two-call protocol: ask for the size with a null buffer, then fill a byte
 * array of that size and cut it at the first zero byte. The overloads that return a grabbed or
 * converted SolmetorBuffer also reject a struct equal to its default value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace solmetorCamCtrlLibrary
{
    /// <summary>
    /// Each instance starts the native camera system in its constructor and frees it in Dispose or
    /// the finalizer. Device handles are plain ints held by the caller. This class does not track
    /// them, and Dispose does not call CloseDevice for them. A nonzero native result becomes a
    /// SolmetorNativeException, and every public method throws ObjectDisposedException after Dispose.
    /// </summary>
    public class SolmetorCamCtrl : IDisposable
    {
        /// <summary>
        /// Turns true once, at the end of Dispose(bool). From then on ThrowIfDisposed makes each
        /// wrapper below throw, and later Dispose calls return at once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// True only between a successful ST_InitSystem and the first Dispose. It gates the single
        /// ST_FreeSystem call for this instance.
        /// </summary>
        private bool isInitSystem;
        /// <summary>
        /// Used when the native open call reports success but hands back a negative handle. A
        /// handle of zero or above passes.
        /// </summary>
        private const string InvalidDeviceHandleMessage = "Invalid device handle returned.";
        /// <summary>
        /// Used when a returning grab or CvtColor overload gets a zero status but a SolmetorBuffer
        /// equal to default(SolmetorBuffer).
        /// </summary>
        private const string InvalidBufferHandleMessage = "Invalid buffer handle returned.";

        #region DllImport
        /// <summary>
        /// Most imports here return an int status where 0 means success, and the wrappers treat any
        /// other value as failure. bool parameters use default marshaling, which is a 4-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_InitSystem();

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_FreeSystem();

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_IsInitSystem();

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_UpdateDevice();

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_UpdateDeviceWithTimeout(uint uTimeout);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetAvailableCameraNum(out uint pNum);

        /// <summary>
        /// pDeviceID may be null. The wrappers first pass null with pSize 0 to learn the byte
        /// count, then pass an array of that length. [Out] makes native writes visible in the
        /// managed array.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumDeviceID(uint enumNum, [Out] byte[] pDeviceID, ref uint pSize);

        /// <summary>
        /// DeviceInfoCmd receives a SolmetorDeviceInfo value cast to int. The buffer and size
        /// follow the same size-then-fill protocol as ST_GetEnumDeviceID.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumDeviceInfo(uint enumNum, int DeviceInfoCmd, [Out] byte[] pDeviceInfo, ref uint pSize);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_IsConnectable(uint enumNum, out bool pFlag);

        /// <summary>
        /// hDevice is written by native code. OpenDevice still rejects a negative value even when
        /// the status is 0.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_OpenDevice(uint enumNum, out int hDevice, bool enableDetailedLog);

        /// <summary>
        /// ipAddress goes out as a null-terminated ANSI string, and accessType carries a
        /// SolmetorAccessType value cast to int.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_OpenDeviceMulticast(uint enumNum, out int hDevice, int accessType, [MarshalAs(UnmanagedType.LPStr)] string ipAddress, uint dataPort, bool enableDetailedLog);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_IsOpenDevice(int hDevice, out bool pFlag);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_CloseDevice(int hDevice);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetInterface(int hDevice, [Out] byte[] pDeviceInfo, ref uint pSize);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_AcqStart(int hDevice);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_AcqStop(int hDevice);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_DoAbortGrab(int hDevice);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetGrabTimeout(int hDevice, uint timeout);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetGrabTimeout(int hDevice, out uint pTimeout);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetBufferCount(int hDevice, uint count);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetBufferCount(int hDevice, out uint pCount);

        /// <summary>
        /// ST_GrabImage is bound twice. This ref form sends the caller's current SolmetorBuffer in
        /// and copies the native result back into it.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GrabImage(int hDevice, ref SolmetorBuffer buffer);

        /// <summary>
        /// Binds the same export as ST_GrabImage. The out signature sends nothing in and only reads
        /// what native code writes, which lets the returning GrabImage overload work without a
        /// prepared buffer.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", EntryPoint = "ST_GrabImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GrabImageOut(int hDevice, out SolmetorBuffer buffer);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GrabImageAsync(int hDevice, ref SolmetorBuffer buffer);

        /// <summary>
        /// Same ref and out pairing as ST_GrabImage, here for ST_GrabImageAsync.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", EntryPoint = "ST_GrabImageAsync", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GrabImageAsyncOut(int hDevice, out SolmetorBuffer buffer);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SingleGrabImage(int hDevice, ref SolmetorBuffer buffer);

        /// <summary>
        /// Same ref and out pairing as ST_GrabImage, here for ST_SingleGrabImage.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", EntryPoint = "ST_SingleGrabImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SingleGrabImageOut(int hDevice, out SolmetorBuffer buffer);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetImageAvailable(int hDevice, out uint pFlag);

        /// <summary>
        /// One call yields both the grab count and the error count. GetGrabCount and
        /// GetGrabErrorCount each make this call and keep one of the two values.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetGrabCount(int hDevice, out uint pCount, out uint pErrorCount);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetFrameRate(int hDevice, out double pFrameRate);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetBandwidth(int hDevice, out double pBandwidth);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetLastError(int hDevice);

        /// <summary>
        /// Declared as IntPtr, so the marshaler neither copies nor frees the returned text.
        /// GetLastErrorDescription copies it itself.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ST_GetLastErrorDescription(int hDevice);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetDetailedLog(int hDevice, bool enableDetailedLog);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetDetailedLog(int hDevice, out bool pFlag);

        /// <summary>
        /// featureName and any string value go out as null-terminated ANSI strings. The typed
        /// feature setters and getters below share this form and differ only in the value type.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetIntReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, long value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetIntReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out long value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetFloatReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, double value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetFloatReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out double value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetBoolReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, bool value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetBoolReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out bool value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetEnumReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>
        /// Enum and string getters return their text through pInfo and pSize, using the same
        /// size-then-fill protocol as the device ID call.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, [Out] byte[] pInfo, ref uint pSize);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetStrReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetStrReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, [Out] byte[] pInfo, ref uint pSize);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_SetCmdReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName);

        /// <summary>
        /// The three results come back through out values, which GetIntRegRange forwards straight
        /// into the caller's own out variables.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetIntRegRange(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out long pMin, out long pMax, out long pInc);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetFloatRegRange(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out double pMin, out double pMax);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumEntrySize(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, out int pSize);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumEntryIntValue(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, int index, out int pValue);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_GetEnumEntryValue(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string featureName, int index, [Out] byte[] pInfo, ref uint pSize);

        /// <summary>
        /// A byte[] is blittable, so the marshaler pins it and passes a pointer to its first
        /// element for the call. Bytes the native side writes therefore land in the caller's array.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_ReadParam(int hDevice, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long nAddress, long nLength);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_WriteParam(int hDevice, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, long nAddress, long nLength);

        /// <summary>
        /// src is passed by value, so native code gets a copy of its fields. dst is the only struct
        /// it can write back.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_CvtColor(SolmetorBuffer src, ref SolmetorBuffer dst, int code);

        [DllImport("solmetorCamCtrl.dll", EntryPoint = "ST_CvtColor", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_CvtColorOut(SolmetorBuffer src, out SolmetorBuffer dst, int code);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_ImportXML(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string filename);

        /// <summary>
        /// Version and Visibility take SolmetorXmlVersion and SolmetorVisibility values cast to
        /// int.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_ExportXML(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string filename, int Version, int Visibility);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_ImportJson(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string filename);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_ExportJson(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string filename, int Visibility);

        /// <summary>
        /// pCallback is marshaled to a StdCall function pointer, as set by the
        /// UnmanagedFunctionPointer attribute on GrabCallback. eventID arrives as a plain int.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_RegisterGrabCallback(int hDevice, int eventID, GrabCallback pCallback, IntPtr pUserDefine);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_UnregisterGrabCallback(int hDevice, int eventID);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_RegisterEventCallback(int hDevice, int eventID, EventCallback pCallback, IntPtr pUserDefine);

        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_UnregisterEventCallback(int hDevice, int eventID);

        /// <summary>
        /// channels is a plain int. The one-argument InitBuffer overload passes 1.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_InitBuffer(int hDevice, out SolmetorBuffer buffer, int channels);

        /// <summary>
        /// Takes the buffer by ref, so the native side reads and can update the very struct being
        /// released.
        /// </summary>
        [DllImport("solmetorCamCtrl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ST_FreeBuffer(ref SolmetorBuffer buffer);

        #endregion

        #region Callback Declarations
        /// <summary>
        /// Native code calls this through a StdCall pointer and passes the SolmetorBuffer by ref.
        /// eventID is typed SolmetorGrabEventId, although RegisterGrabCallback sends the id down as
        /// an int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void GrabCallback(SolmetorGrabEventId eventID, ref SolmetorBuffer buffer, IntPtr pUserDefine);

        /// <summary>
        /// Receives the SolmetorEvent by value, so the handler works on its own copy of the event
        /// fields.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void EventCallback(SolmetorEvent pEvent, IntPtr pUserDefine);
        #endregion

        /// <summary>
        /// Thrown for a nonzero native status. The message joins the API name and the code:
        /// GrabImage failing with -5 reads "GrabImage failed (ErrorCode=-5)". ErrorCode keeps the
        /// raw value so callers can compare it.
        /// </summary>
        public sealed class SolmetorNativeException : Exception
        {
            public int ErrorCode { get; }
            public SolmetorNativeException(string apiName, int errorCode) : base(string.Format("{0} failed (ErrorCode={1})", apiName, errorCode))
            {
                ErrorCode = errorCode;
            }
        }

        public SolmetorCamCtrl()
        {
            // Nothing else runs before the native system is up. A failure here leaves the caller
            // without an instance.
            int apiResult = ST_InitSystem();
            if (apiResult != 0)
            {
                throw new SolmetorNativeException("ST_InitSystem", apiResult);
            }
            // Set only after success. If ST_InitSystem fails, the constructor throws and the
            // caller never gets a reference. The finalizer that .NET still runs on that half-built
            // object then finds this false and skips ST_FreeSystem.
            isInitSystem = true;
        }

        // Finalizer is required as defensive fallback in case Dispose is not called
        ~SolmetorCamCtrl()
        {
            // false marks the finalizer path. Dispose(bool) takes the same steps either way,
            // because it releases only the native system.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running after an explicit Dispose. Even without this, the
            // _disposed check would make a second pass return at once.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls, from Dispose or from the finalizer, stop here, so ST_FreeSystem runs
            // at most once per instance.
            if (_disposed) return;

            // Each instance initialises and frees the system on its own. Disposing one instance
            // therefore calls ST_FreeSystem even while another instance is still in use. The
            // result is not checked, so Dispose never throws a SolmetorNativeException.
            if (isInitSystem)
            {
                ST_FreeSystem();
                isInitSystem = false;
            }
            // Set even when isInitSystem was already false, so ThrowIfDisposed blocks later calls
            // in every case.
            _disposed = true;
        }

        /// <summary>
        /// Called as the first step of each wrapper method below, so no native call runs on a
        /// disposed instance.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(SolmetorCamCtrl));
            }
        }

        public bool IsInitSystem()
        {
            ThrowIfDisposed();
            // Both conditions must hold: the native query must return 0 and this instance must not
            // have freed the system. The native call is evaluated first, so it runs on every call,
            // even when the local flag would already decide the answer.
            return ST_IsInitSystem() == 0 && isInitSystem;
        }

        /* System functions */

        public void UpdateDevice()
        {
            ThrowIfDisposed();
            int apiResult = ST_UpdateDevice();
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(UpdateDevice), apiResult);
            }
        }

        public void UpdateDeviceWithTimeout(uint uTimeout)
        {
            ThrowIfDisposed();
            // uTimeout is handed to native code unchanged. The wrapper applies no limit and no
            // unit conversion.
            int apiResult = ST_UpdateDeviceWithTimeout(uTimeout);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(UpdateDeviceWithTimeout), apiResult);
            }
        }

        public uint GetAvailableCameraNum()
        {
            ThrowIfDisposed();
            // The count is returned only on a zero status. On failure the out value is dropped
            // along with the exception.
            int apiResult = ST_GetAvailableCameraNum(out uint cameraNum);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetAvailableCameraNum), apiResult);
            }
            return cameraNum;
        }

        /// <summary>
        /// enumNum indexes the device list. The text arrives in two native calls, the first for the
        /// size and the second for the bytes.
        /// </summary>
        public string GetEnumDeviceID(uint enumNum)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            // A null array with size 0 only asks for the length needed, which native code writes
            // into bufferSize.
            int apiResult = ST_GetEnumDeviceID(enumNum, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumDeviceID), apiResult);
            }
            // A reported size of 0 means there is no text, so the second call is skipped and an
            // empty string is returned.
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            // bufferSize may change on this call, but the array keeps its allocated length. The
            // terminator search below therefore works on the array, not on bufferSize.
            apiResult = ST_GetEnumDeviceID(enumNum, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumDeviceID), apiResult);
            }

            // The text ends at the first zero byte, and the whole array is decoded if none is
            // found. Example: a 16-byte array holding "ABC" followed by zeros gives nullIndex 3
            // and the string "ABC".
            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            // The bytes are read as UTF-8, which matches plain ASCII byte for byte.
            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        /// <summary>
        /// Same size-then-fill steps and zero-byte cut as GetEnumDeviceID. deviceInfoCmd is
        /// forwarded as an int alongside the device index.
        /// </summary>
        public string GetEnumDeviceInfo(uint enumNum, SolmetorDeviceInfo deviceInfoCmd)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            int apiResult = ST_GetEnumDeviceInfo(enumNum, (int)deviceInfoCmd, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumDeviceInfo), apiResult);
            }
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            apiResult = ST_GetEnumDeviceInfo(enumNum, (int)deviceInfoCmd, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumDeviceInfo), apiResult);
            }

            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        public bool IsConnectable(uint enumNum)
        {
            ThrowIfDisposed();
            // flag is returned only after a zero status. Otherwise the wrapper throws before its
            // value is used.
            int apiResult = ST_IsConnectable(enumNum, out bool flag);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(IsConnectable), apiResult);
            }
            return flag;
        }

        /* Device functions */

        public int OpenDevice(uint enumNum)
        {
            ThrowIfDisposed();
            // This overload opens with detailed logging off. The next overload lets the caller
            // choose.
            int apiResult = ST_OpenDevice(enumNum, out int hDevice, false);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(OpenDevice), apiResult);
            }
            // A zero status with a negative handle is still rejected. A handle of 0 is accepted.
            if (hDevice < 0)
            {
                throw new InvalidOperationException(InvalidDeviceHandleMessage);
            }
            return hDevice;
        }

        public int OpenDevice(uint enumNum, bool enableDetailedLog)
        {
            ThrowIfDisposed();
            int apiResult = ST_OpenDevice(enumNum, out int hDevice, enableDetailedLog);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(OpenDevice), apiResult);
            }
            if (hDevice < 0)
            {
                throw new InvalidOperationException(InvalidDeviceHandleMessage);
            }
            return hDevice;
        }

        public int OpenDevice(uint enumNum, SolmetorAccessType accessType, string ipAddress, uint dataPort)
        {
            ThrowIfDisposed();
            // A null, empty or whitespace-only address is rejected before any native call. Beyond
            // that, the text is not checked for format.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                throw new ArgumentException("IP address must be specified.", nameof(ipAddress));
            }
            int apiResult = ST_OpenDeviceMulticast(enumNum, out int hDevice, (int)accessType, ipAddress, dataPort, false);
            if (apiResult != 0)
            {
                // The exception names the native operation, not this overload, so both multicast
                // overloads report "OpenDeviceMulticast".
                throw new SolmetorNativeException("OpenDeviceMulticast", apiResult);
            }
            if (hDevice < 0)
            {
                throw new InvalidOperationException(InvalidDeviceHandleMessage);
            }
            return hDevice;
        }

        public int OpenDevice(uint enumNum, SolmetorAccessType accessType, string ipAddress, uint dataPort, bool enableDetailedLog)
        {
            ThrowIfDisposed();
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                throw new ArgumentException("IP address must be specified.", nameof(ipAddress));
            }
            // Same as the overload above, but the caller's enableDetailedLog is passed instead of
            // false.
            int apiResult = ST_OpenDeviceMulticast(enumNum, out int hDevice, (int)accessType, ipAddress, dataPort, enableDetailedLog);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException("OpenDeviceMulticast", apiResult);
            }
            if (hDevice < 0)
            {
                throw new InvalidOperationException(InvalidDeviceHandleMessage);
            }
            return hDevice;
        }

        public bool IsOpenDevice(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_IsOpenDevice(hDevice, out bool flag);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(IsOpenDevice), apiResult);
            }
            return flag;
        }

        public void CloseDevice(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_CloseDevice(hDevice);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(CloseDevice), apiResult);
            }
        }

        /// <summary>
        /// Same size-then-fill steps and zero-byte cut as GetEnumDeviceID, but keyed by an open
        /// device handle instead of an index.
        /// </summary>
        public string GetInterface(int hDevice)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            int apiResult = ST_GetInterface(hDevice, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetInterface), apiResult);
            }
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            apiResult = ST_GetInterface(hDevice, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetInterface), apiResult);
            }

            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        /* Image functions */

        public void AcqStart(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_AcqStart(hDevice);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(AcqStart), apiResult);
            }
        }

        public void AcqStop(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_AcqStop(hDevice);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(AcqStop), apiResult);
            }
        }

        public void DoAbortGrab(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_DoAbortGrab(hDevice);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(DoAbortGrab), apiResult);
            }
        }

        /// <summary>
        /// timeout is forwarded unchanged. GetGrabTimeout reads back whatever value the native side
        /// holds.
        /// </summary>
        public void SetGrabTimeout(int hDevice, uint timeout)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetGrabTimeout(hDevice, timeout);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetGrabTimeout), apiResult);
            }
        }

        public uint GetGrabTimeout(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetGrabTimeout(hDevice, out uint timeout);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetGrabTimeout), apiResult);
            }
            return timeout;
        }

        public void SetBufferCount(int hDevice, uint count)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetBufferCount(hDevice, count);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetBufferCount), apiResult);
            }
        }

        public uint GetBufferCount(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetBufferCount(hDevice, out uint count);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetBufferCount), apiResult);
            }
            return count;
        }

        /// <summary>
        /// Asks native code for a one-channel buffer for the device. Unlike the returning grab
        /// overloads, the result is not compared with default.
        /// </summary>
        public SolmetorBuffer InitBuffer(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_InitBuffer(hDevice, out SolmetorBuffer buffer, 1);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(InitBuffer), apiResult);
            }
            return buffer;
        }

        /// <summary>
        /// channels is forwarded unchanged as the buffer's channel count.
        /// </summary>
        public SolmetorBuffer InitBuffer(int hDevice, int channels)
        {
            ThrowIfDisposed();
            int apiResult = ST_InitBuffer(hDevice, out SolmetorBuffer buffer, channels);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(InitBuffer), apiResult);
            }
            return buffer;
        }

        /// <summary>
        /// After a zero status, the caller's variable is cleared to default, so it no longer
        /// carries the released contents. That default value is also what the returning grab
        /// overloads reject. On failure the exception leaves the variable as the native call left
        /// it.
        /// </summary>
        public void FreeBuffer(ref SolmetorBuffer buffer)
        {
            ThrowIfDisposed();
            int apiResult = ST_FreeBuffer(ref buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(FreeBuffer), apiResult);
            }
            buffer = default; // Reset to default value
        }

        /// <summary>
        /// The caller's buffer goes in through ref and is filled in place. No default-value check
        /// is made here.
        /// </summary>
        public void GrabImage(int hDevice, ref SolmetorBuffer buffer)
        {
            ThrowIfDisposed();
            int apiResult = ST_GrabImage(hDevice, ref buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GrabImage), apiResult);
            }
        }

        /// <summary>
        /// Uses the out binding, so native code starts with no input buffer. A zero status with an
        /// all-default result is treated as a missing image and raised as
        /// InvalidOperationException.
        /// </summary>
        public SolmetorBuffer GrabImage(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GrabImageOut(hDevice, out SolmetorBuffer buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GrabImage), apiResult);
            }
            if (buffer.Equals(default(SolmetorBuffer)))
            {
                throw new InvalidOperationException(InvalidBufferHandleMessage);
            }
            return buffer;
        }

        /// <summary>
        /// Same ref form as GrabImage(int, ref SolmetorBuffer), bound to the async export.
        /// </summary>
        public void GrabImageAsync(int hDevice, ref SolmetorBuffer buffer)
        {
            ThrowIfDisposed();
            int apiResult = ST_GrabImageAsync(hDevice, ref buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GrabImageAsync), apiResult);
            }
        }

        /// <summary>
        /// Same out form and default check as GrabImage(int), bound to the async export.
        /// </summary>
        public SolmetorBuffer GrabImageAsync(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GrabImageAsyncOut(hDevice, out SolmetorBuffer buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GrabImageAsync), apiResult);
            }
            if (buffer.Equals(default(SolmetorBuffer)))
            {
                throw new InvalidOperationException(InvalidBufferHandleMessage);
            }
            return buffer;
        }

        /// <summary>
        /// Same ref form as GrabImage(int, ref SolmetorBuffer), bound to the single-grab export.
        /// </summary>
        public void SingleGrabImage(int hDevice, ref SolmetorBuffer buffer)
        {
            ThrowIfDisposed();
            int apiResult = ST_SingleGrabImage(hDevice, ref buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SingleGrabImage), apiResult);
            }
        }

        /// <summary>
        /// Same out form and default check as GrabImage(int), bound to the single-grab export.
        /// </summary>
        public SolmetorBuffer SingleGrabImage(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_SingleGrabImageOut(hDevice, out SolmetorBuffer buffer);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SingleGrabImage), apiResult);
            }
            if (buffer.Equals(default(SolmetorBuffer)))
            {
                throw new InvalidOperationException(InvalidBufferHandleMessage);
            }
            return buffer;
        }

        public bool GetImageAvailable(int hDevice)
        {
            ThrowIfDisposed();
            // Native code reports a uint flag, and any nonzero value counts as available, so 1 and
            // 2 both give true.
            int apiResult = ST_GetImageAvailable(hDevice, out uint flag);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetImageAvailable), apiResult);
            }
            return flag != 0;
        }

        /// <summary>
        /// Reads both counters from native code and keeps only the grab count. Getting both values
        /// through this method and GetGrabErrorCount takes two native calls, so the pair may not
        /// come from the same moment.
        /// </summary>
        public uint GetGrabCount(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetGrabCount(hDevice, out uint count, out uint errorCount);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetGrabCount), apiResult);
            }
            return count;
        }

        public uint GetGrabErrorCount(int hDevice)
        {
            ThrowIfDisposed();
            // Same native call as GetGrabCount, keeping only errorCount. The exception names this
            // wrapper instead.
            int apiResult = ST_GetGrabCount(hDevice, out uint count, out uint errorCount);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetGrabErrorCount), apiResult);
            }
            return errorCount;
        }

        public double GetFrameRate(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetFrameRate(hDevice, out double frameRate);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetFrameRate), apiResult);
            }
            return frameRate;
        }

        public double GetBandwidth(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetBandwidth(hDevice, out double bandwidth);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetBandwidth), apiResult);
            }
            return bandwidth;
        }

        // Error handling
        public SolmetorError GetLastError(int hDevice)
        {
            ThrowIfDisposed();
            // The native result here is the last error code itself, not a status, so a nonzero
            // value raises no SolmetorNativeException.
            int apiResult = ST_GetLastError(hDevice);
            // Enum.IsDefined needs a value of the enum's underlying type. Passing an int relies on
            // SolmetorError being int-based, or it throws ArgumentException. Codes outside the enum
            // fold into MCAM_ERR_GENERIC_ERROR, and the raw value is lost.
            if (!Enum.IsDefined(typeof(SolmetorError), apiResult))
            {
                return SolmetorError.MCAM_ERR_GENERIC_ERROR;
            }
            return (SolmetorError)apiResult;
        }

        public string GetLastErrorDescription(int hDevice)
        {
            ThrowIfDisposed();
            // A null pointer becomes an empty string. Otherwise the ANSI text up to its terminator
            // is copied into a new managed string.
            IntPtr errorDescriptionPtr = ST_GetLastErrorDescription(hDevice);
            if (errorDescriptionPtr == IntPtr.Zero)
            {
                return string.Empty;
            }
            return Marshal.PtrToStringAnsi(errorDescriptionPtr);
        }

        // Logging
        public void SetDetailedLog(int hDevice, bool enableDetailedLog)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetDetailedLog(hDevice, enableDetailedLog);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetDetailedLog), apiResult);
            }
        }

        public bool GetDetailedLog(int hDevice)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetDetailedLog(hDevice, out bool flag);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetDetailedLog), apiResult);
            }
            return flag;
        }

        /* Access to device features functions */

        public void SetIntReg(int hDevice, string featureName, long value)
        {
            ThrowIfDisposed();
            // featureName is forwarded as given. Each typed setter and getter in this section
            // wraps exactly one native call.
            int apiResult = ST_SetIntReg(hDevice, featureName, value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetIntReg), apiResult);
            }
        }

        public long GetIntReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetIntReg(hDevice, featureName, out long value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetIntReg), apiResult);
            }
            return value;
        }

        public void SetFloatReg(int hDevice, string featureName, double value)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetFloatReg(hDevice, featureName, value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetFloatReg), apiResult);
            }
        }

        public double GetFloatReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetFloatReg(hDevice, featureName, out double value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetFloatReg), apiResult);
            }
            return value;
        }

        public void SetBoolReg(int hDevice, string featureName, bool value)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetBoolReg(hDevice, featureName, value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetBoolReg), apiResult);
            }
        }

        public bool GetBoolReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetBoolReg(hDevice, featureName, out bool value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetBoolReg), apiResult);
            }
            return value;
        }

        public void SetEnumReg(int hDevice, string featureName, string value)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetEnumReg(hDevice, featureName, value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetEnumReg), apiResult);
            }
        }

        /// <summary>
        /// Reads the current enum value as text, using the same two-call protocol and zero-byte cut
        /// as GetEnumDeviceID. SetEnumReg likewise takes the entry as text.
        /// </summary>
        public string GetEnumReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            int apiResult = ST_GetEnumReg(hDevice, featureName, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumReg), apiResult);
            }
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            apiResult = ST_GetEnumReg(hDevice, featureName, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumReg), apiResult);
            }

            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        public void SetStrReg(int hDevice, string featureName, string value)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetStrReg(hDevice, featureName, value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetStrReg), apiResult);
            }
        }

        /// <summary>
        /// Same two-call read and zero-byte cut as GetEnumReg, against a string feature.
        /// </summary>
        public string GetStrReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            int apiResult = ST_GetStrReg(hDevice, featureName, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetStrReg), apiResult);
            }
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            apiResult = ST_GetStrReg(hDevice, featureName, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetStrReg), apiResult);
            }

            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        /// <summary>
        /// No value is sent. Only the feature name goes to native code.
        /// </summary>
        public void SetCmdReg(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            int apiResult = ST_SetCmdReg(hDevice, featureName);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(SetCmdReg), apiResult);
            }
        }

        public void GetIntRegRange(int hDevice, string featureName, out long pMin, out long pMax, out long pInc)
        {
            ThrowIfDisposed();
            // The caller's out variables are passed straight to the native call and filled there.
            // The wrapper copies nothing.
            int apiResult = ST_GetIntRegRange(hDevice, featureName, out pMin, out pMax, out pInc);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetIntRegRange), apiResult);
            }
        }

        public void GetFloatRegRange(int hDevice, string featureName, out double pMin, out double pMax)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetFloatRegRange(hDevice, featureName, out pMin, out pMax);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetFloatRegRange), apiResult);
            }
        }

        public int GetEnumEntrySize(int hDevice, string featureName)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetEnumEntrySize(hDevice, featureName, out int size);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumEntrySize), apiResult);
            }
            return size;
        }

        public int GetEnumEntryIntValue(int hDevice, string featureName, int index)
        {
            ThrowIfDisposed();
            int apiResult = ST_GetEnumEntryIntValue(hDevice, featureName, index, out int value);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumEntryIntValue), apiResult);
            }
            return value;
        }

        /// <summary>
        /// index is forwarded unchecked. The text comes back through the same two-call protocol and
        /// zero-byte cut as GetEnumDeviceID.
        /// </summary>
        public string GetEnumEntryValue(int hDevice, string featureName, int index)
        {
            ThrowIfDisposed();
            uint bufferSize = 0;
            int apiResult = ST_GetEnumEntryValue(hDevice, featureName, index, null, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumEntryValue), apiResult);
            }
            if (bufferSize == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[bufferSize];
            apiResult = ST_GetEnumEntryValue(hDevice, featureName, index, buffer, ref bufferSize);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(GetEnumEntryValue), apiResult);
            }

            int nullIndex = Array.IndexOf(buffer, (byte)0);
            if (nullIndex < 0)
            {
                nullIndex = buffer.Length;
            }

            return Encoding.UTF8.GetString(buffer, 0, nullIndex);
        }

        public void ReadParam(int hDevice, byte[] buffer, long nAddress, long nLength)
        {
            ThrowIfDisposed();
            // nAddress and nLength are forwarded as given. After a zero status, the bytes the
            // native side read are in the caller's array.
            int apiResult = ST_ReadParam(hDevice, buffer, nAddress, nLength);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ReadParam), apiResult);
            }
        }

        public void WriteParam(int hDevice, byte[] buffer, long nAddress, long nLength)
        {
            ThrowIfDisposed();
            // buffer supplies the bytes to write. nLength is forwarded as given and not taken from
            // buffer.Length.
            int apiResult = ST_WriteParam(hDevice, buffer, nAddress, nLength);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(WriteParam), apiResult);
            }
        }

        public void CvtColor(SolmetorBuffer src, ref SolmetorBuffer dst, SolmetorConvertColor code)
        {
            ThrowIfDisposed();
            // src goes by value and dst by ref, so the caller prepares dst and native code writes
            // the converted image into it. code is the SolmetorConvertColor value cast to int.
            int apiResult = ST_CvtColor(src, ref dst, (int)code);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(CvtColor), apiResult);
            }
        }

        public SolmetorBuffer CvtColor(SolmetorBuffer src, SolmetorConvertColor code)
        {
            ThrowIfDisposed();
            // Here native code starts with no destination. An all-default result after a zero
            // status raises InvalidOperationException, as in the returning grab overloads.
            int apiResult = ST_CvtColorOut(src, out SolmetorBuffer dst, (int)code);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(CvtColor), apiResult);
            }
            if (dst.Equals(default(SolmetorBuffer)))
            {
                throw new InvalidOperationException(InvalidBufferHandleMessage);
            }
            return dst;
        }

        /* Serialization functions */

        /* XML */

        public void ImportXML(int hDevice, string filename)
        {
            ThrowIfDisposed();
            int apiResult = ST_ImportXML(hDevice, filename);
            if (apiResult != 0)
            {
                // Unlike most wrappers, the import and export methods put the native function
                // name, such as ST_ImportXML, in the exception message.
                throw new SolmetorNativeException(nameof(ST_ImportXML), apiResult);
            }
        }

        public void ExportXML(int hDevice, string filename, SolmetorXmlVersion version, SolmetorVisibility visibility)
        {
            ThrowIfDisposed();
            int apiResult = ST_ExportXML(hDevice, filename, (int)version, (int)visibility);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ExportXML), apiResult);
            }
        }

        public void ExportXML(int hDevice, string filename, SolmetorVisibility visibility)
        {
            ThrowIfDisposed();
            // The XML version is fixed at Version_1_1, and the caller's visibility is kept.
            int apiResult = ST_ExportXML(hDevice, filename, (int)SolmetorXmlVersion.Version_1_1, (int)visibility);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ExportXML), apiResult);
            }
        }

        /// <summary>
        /// Both the XML version and the visibility take fixed values in this overload.
        /// </summary>
        public void ExportXML(int hDevice, string filename)
        {
            ThrowIfDisposed();
            // Guru is the same default visibility ExportJson passes.
            int apiResult = ST_ExportXML(hDevice, filename, (int)SolmetorXmlVersion.Version_1_1, (int)SolmetorVisibility.Guru);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ExportXML), apiResult);
            }
        }

        /* Json */

        public void ImportJson(int hDevice, string filename)
        {
            ThrowIfDisposed();
            int apiResult = ST_ImportJson(hDevice, filename);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ImportJson), apiResult);
            }
        }

        public void ExportJson(int hDevice, string filename, SolmetorVisibility visibility)
        {
            ThrowIfDisposed();
            // visibility is the SolmetorVisibility value cast to int. JSON export takes no version
            // argument.
            int apiResult = ST_ExportJson(hDevice, filename, (int)visibility);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ExportJson), apiResult);
            }
        }

        public void ExportJson(int hDevice, string filename)
        {
            ThrowIfDisposed();
            // Guru is the same default visibility ExportXML(hDevice, filename) passes.
            int apiResult = ST_ExportJson(hDevice, filename, (int)SolmetorVisibility.Guru);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(ST_ExportJson), apiResult);
            }
        }

        /* Register Callbacks */
        public void RegisterGrabCallback(int hDevice, SolmetorGrabEventId eventID, GrabCallback pCallback, IntPtr pUserDefine)
        {
            ThrowIfDisposed();
            // The delegate is marshaled to a function pointer for this call, and eventID is sent
            // as an int.
            int apiResult = ST_RegisterGrabCallback(hDevice, (int)eventID, pCallback, pUserDefine);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(RegisterGrabCallback), apiResult);
            }
        }

        public void UnregisterGrabCallback(int hDevice, SolmetorGrabEventId eventID)
        {
            ThrowIfDisposed();
            // Only the handle and the event id go to native code. The delegate passed at
            // registration is not referenced here.
            int apiResult = ST_UnregisterGrabCallback(hDevice, (int)eventID);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(UnregisterGrabCallback), apiResult);
            }
        }

        public void RegisterEventCallback(int hDevice, SolmetorEventId eventID, EventCallback pCallback, IntPtr pUserDefine)
        {
            ThrowIfDisposed();
            // Same steps as RegisterGrabCallback, using a SolmetorEventId and an EventCallback.
            int apiResult = ST_RegisterEventCallback(hDevice, (int)eventID, pCallback, pUserDefine);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(RegisterEventCallback), apiResult);
            }
        }

        public void UnregisterEventCallback(int hDevice, SolmetorEventId eventID)
        {
            ThrowIfDisposed();
            int apiResult = ST_UnregisterEventCallback(hDevice, (int)eventID);
            if (apiResult != 0)
            {
                throw new SolmetorNativeException(nameof(UnregisterEventCallback), apiResult);
            }
        }
    }
}
