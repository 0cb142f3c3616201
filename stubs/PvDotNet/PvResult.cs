// Stand-in for the camera SDK's result and exception types (PvDotNet.dll: PvResult, PvResultCode,
// PvException), written from the calls made by velvaLix, meltaNix, talviZo and evraRex.
using System;

namespace PvDotNet
{
    /// <summary>
    /// This stub defines only some of the SDK's result codes. Other codes the SDK has cannot be
    /// named here.
    /// </summary>
    public enum PvResultCode
    {
        OK = 0,
        NOT_INITIALIZED = 0x0605,
        NOT_FOUND = 0x0019,
        CANNOT_OPEN_FILE = 0x0006,
        NO_MORE_ITEM = 0x0015,
        NOT_CONNECTED = 0x0017,
        STATE_ERROR = 0x001C,
        TIMEOUT = 0x001E,
        INVALID_PARAMETER = 0x0027,
        NOT_SUPPORTED = 0x0029,
        ABORTED = 0x001D,
        BUFFER_TOO_SMALL = 0x0012,
        IN_USE = 0x001A,
        ACCESS_DENIED = 0x0020,
        NETWORK_CONFIG_ERROR = 0x0030,
        GENERIC_ERROR = 0x4000,
    }

    public class PvResult
    {
        public PvResult(PvResultCode aCode, string aDescription = "")
        {
            Code = aCode;
            Description = aDescription ?? "";
        }

        public PvResultCode Code { get; }
        public string Description { get; }
        public bool IsOK => Code == PvResultCode.OK;
        public string CodeString => Code.ToString();

        public override string ToString() => Description.Length > 0 ? CodeString + ": " + Description : CodeString;
    }

    public class PvException : Exception
    {
        public PvException(PvResultCode aCode, string aDescription = "")
            : this(new PvResult(aCode, aDescription))
        {
        }

        public PvException(PvResult aResult)
            : base(aResult.ToString())
        {
            Result = aResult;
        }

        public PvResult Result { get; }
    }
}
