/*
 * Defines an immutable timestamped, typed log message and the Prism pub-sub event that carries it
 * to subscribers.
 */
using Prism.Events;
using System;

namespace Service.Core.Events.Log;

public class SystemLogMessage
{
    public DateTime Time { get; private set; }
    public String Type { get; private set; }
    public String Message { get; private set; }

    public SystemLogMessage(DateTime time, String type, String message)
    {
        Time = time;
        Type = type;
        Message = message;
    }
}

public class ShowSystemLogEvent : PubSubEvent<SystemLogMessage>
{
}
