/*
 * Severity levels for log entries, numbered 0 to 2 in declared order.
 */
namespace Service.Core.Types.Log;

public enum LogType
{
    Info,
    Warning,
    Error,
}
