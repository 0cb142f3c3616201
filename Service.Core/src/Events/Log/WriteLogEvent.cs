/*
 * Defines the log entry payload, with the same parameters as ILogService.Write, and the Prism
 * event that publishes it.
 */
using Prism.Events;
using Service.Core.Types.Log;
using System;

namespace Service.Core.Events.Log;

public class LogData
{
    public LogType LogType { get; private set; }
    public String Message { get; private set; }
    public Exception Exception { get; private set; }
    public Boolean IsBackgroundLog { get; private set; }

    /// <summary>
    /// Exception defaults to null and IsBackgroundLog to false, matching the Write defaults.
    /// </summary>
    public LogData(LogType logType, String message, Exception exception = null, Boolean isBackgroundLog = false)
    {
        LogType = logType;
        Message = message;
        Exception = exception;
        IsBackgroundLog = isBackgroundLog;
    }
}

public class WriteSystemLogEvent : PubSubEvent<LogData>
{
}
