/*
 * Declares the single logging entry point; exception and background flag are optional.
 */
using Service.Core.Types.Log;
using System;

namespace Service.Core.Interfaces.Log;

public interface ILogService
{
    void Write(LogType type, String message, Exception exception = null, Boolean isBackgroundLog = false);
}
