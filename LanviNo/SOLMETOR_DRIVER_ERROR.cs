namespace LanviNo
{
    /// 
    /// Enum type used to describe the type of error that occurred.
    /// 
    public enum SOLMETOR_DRIVER_ERROR : int
    {
        /// <summary>
        /// Values are explicit and not in numeric order, so don't renumber them or compare them by
        /// size. OK is zero, so a default value of this type reads as no error. A raw int that is
        /// not listed here casts to an unnamed value rather than failing.
        /// </summary>
        SOLMETOR_DRIVER_ERR_OK = 0x00000000,                /// No Error occured
        SOLMETOR_DRIVER_ERR_NOT_INITIALIZED = 0x00000605,                /// Solmetor Drivers not initialized
        SOLMETOR_DRIVER_ERR_NOT_FOUND = 0x00000019,                      /// Requested item could not be found
        SOLMETOR_DRIVER_ERR_CANNOT_OPEN_FILE = 0x00000006,                      /// Could not open specified file
        SOLMETOR_DRIVER_ERR_NO_MORE_ITEM = 0x00000015,                      /// There are no items left
        SOLMETOR_DRIVER_ERR_NOT_CONNECTED = 0x00000017,                      /// No device connected.
        SOLMETOR_DRIVER_ERR_STATE_ERROR = 0x0000001c,                      /// Unable to change state
        SOLMETOR_DRIVER_ERR_THREAD_ERROR = 0x0000001d,                      /// Unable to create thread
        SOLMETOR_DRIVER_ERR_INVALID_DATA_FORMAT = 0x00000501,                      /// Invalid data format was used
        /// <summary>
        /// ABORTED (1) is an internal abort. It is distinct from CANCEL (0x4002, 16386), which is a
        /// user cancel.
        /// </summary>
        SOLMETOR_DRIVER_ERR_ABORTED = 0x00000001,                      /// Aborted internally

        SOLMETOR_DRIVER_ERR_NOT_ENOUGH_MEMORY = 0x00000018,                      /// Not Enough memory

        /// <summary>
        /// The range 0x4000 to 0x4002 (16384 to 16386) holds the generic, parameter and cancel
        /// codes.
        /// </summary>
        SOLMETOR_DRIVER_ERR_GENERIC_ERROR = 0x00004000,                      /// Escape Hatch for error conditions that could not be easily categorized
        SOLMETOR_DRIVER_ERR_INVALID_PARAMETER = 0x00004001,                      /// Invalid Parameter.
        SOLMETOR_DRIVER_ERR_CANCEL = 0x00004002,                      /// Cancelled by user.
        /// <summary>
        /// 0xFFFF (65535) marks an operation that is still running, not a failure. A later call can
        /// wait for it.
        /// </summary>
        SOLMETOR_DRIVER_ERR_PENDING = 0x0000FFFF,                      /// another call with this function could be used to wait until current operation is completed.
        SOLMETOR_DRIVER_ERR_TIMEOUT = 0x0000001e,                      /// Operation has timed out
        SOLMETOR_DRIVER_ERR_NO_LICENSE = 0x00000602,                      /// lack of license, invalid or expired license


        SOLMETOR_DRIVER_ERR_GENICAM_XML_ERROR = 0x00000904,                      /// genicam xml error, this may varies by vendor
        SOLMETOR_DRIVER_ERR_CANT_READ_MANIFEST = 0x00000905,                      /// cannot read manifest from camera

        SOLMETOR_DRIVER_ERR_NOT_IMPLEMENTED = 0x00000604,                      /// function not implemented.
        SOLMETOR_DRIVER_ERR_NOT_SUPPORTED = 0x0000001a,                      /// operation is not supported
        SOLMETOR_DRIVER_ERR_FILE_ERROR = 0x00000010,                      /// file operation is failed

        SOLMETOR_DRIVER_ERR_ERR_OVERFLOW = 0x0000001b,                      /// overflow error

        SOLMETOR_DRIVER_ERR_IMAGE_ERROR = 0x00000025,                      /// image processing error
        SOLMETOR_DRIVER_ERR_MISSING_PACKETS = 0x00000027,                      /// missing packets, not all packets were successfully sent

        SOLMETOR_DRIVER_ERR_BUFFER_TOO_SMALL = 0x00000004,                      /// buffer too small to do operation

        /// <summary>
        /// The resend codes share the 0xb00 block (2816 to 2819). AUTO_ABORTED is 0xb02 even though
        /// it is listed last.
        /// </summary>
        SOLMETOR_DRIVER_ERR_TOO_MANY_RESENDS = 0x00000b00,                      /// too many resends was issued, which considered as a error
        SOLMETOR_DRIVER_ERR_RESENDS_FAILURE = 0x00000b01,                      /// resend operation failed to obtain packets
        SOLMETOR_DRIVER_ERR_TOO_MANY_CONSECUTIVE_RESENDS = 0x00000b03,                      /// too many consecutive resends, which considered as an error
        SOLMETOR_DRIVER_ERR_AUTO_ABORTED = 0x00000b02,                      /// aborted by quirks

        SOLMETOR_DRIVER_ERR_BAD_VERSION = 0x00000201,                      /// GenApi version mismatch

        SOLMETOR_DRIVER_ERR_NO_MORE_ENTRY = 0x00000603,                      /// no more items to parse, used for Xml parsing

        SOLMETOR_DRIVER_ERR_NO_AVAILABLE_DATA = 0x00000014,                      /// this error is returned when trying to get data frames from buffer, yet there are no available frames in buffer.

        SOLMETOR_DRIVER_ERR_NETWORK_ERROR = 0x00000013,                      /// General network related error.
        /// <summary>
        /// Network configuration, license, no-more-entry, not-implemented and not-initialized share
        /// the 0x600 block (1536 to 1541).
        /// </summary>
        SOLMETOR_DRIVER_ERR_NETWORK_CONFIG_ERROR = 0x00000600,                      /// Network configuration error

        SOLMETOR_DRIVER_ERR_RESYNC = 0x00000028,                      /// inconsistent internal state, a call to reset operation is required
        SOLMETOR_DRIVER_ERR_BUSY = 0x00000202,                      /// the requested operation cannot be executed now but might be in the future

        SOLMETOR_DRIVER_ERR_CORRUPTED_DATA = 0x00000303,                      /// Corrupted Data

    }
}
