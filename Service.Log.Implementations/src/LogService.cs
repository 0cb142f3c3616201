/*
 * Sets up a process-wide Serilog file logger on construction, then accepts entries through direct
 * Write calls or through WriteSystemLogEvent on the Prism event aggregator. Each entry goes to
 * Serilog at the level matching its LogType. Unless the entry is marked as background, the same
 * text is republished as ShowSystemLogEvent with the current time and a bracketed type label.
 * Assigning Serilog.Log.Logger replaces the static logger for all code using Serilog's static API.
 */
using Prism.Events;
using Serilog;
using Service.Core.Events.Log;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;

namespace Service.Log.Implementations
{
    public class LogService : ILogService
    {
        private readonly IEventAggregator _eventAggregator;

        public LogService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The logger is configured before subscribing, so entries received from the aggregator
            // are written through the new file logger.
            DefaultSet();

            _eventAggregator.GetEvent<WriteSystemLogEvent>().Subscribe(WriteLog);
        }

        private void DefaultSet()
        {
            try
            {
                string directoryPath = AppDomain.CurrentDomain.BaseDirectory;

                if (AppDomain.CurrentDomain.BaseDirectory.Contains("Program Files"))
                {
                    //Program Files 에 설치된 상태는 쓰기 불가능, 관리자 C:/ 드라이브로 대체
                    directoryPath = @"C:\ProgramData\EVNEDOR\solmetorCam\CamGuide\";
                }

                // The minimum level of Information drops Verbose and Debug entries, even though
                // the sink itself accepts Verbose. Files roll daily or on reaching 1 GiB, keeping
                // at most 365 files and none older than 365 days.
                Serilog.Log.Logger = new LoggerConfiguration()
                   .MinimumLevel.Information()
                   .Enrich.WithThreadName()
                   .WriteTo.File(
                   $@"{directoryPath}Logs\.txt",
                   Serilog.Events.LogEventLevel.Verbose,
                   outputTemplate: "{Timestamp:yy-MM-dd_HH:mm:ss:fff} [{Level:3}] <{ThreadName}> {Message:l}{NewLine}{Exception}",
                   fileSizeLimitBytes: 1073741824,               // 1G
                   rollingInterval: RollingInterval.Day,
                   rollOnFileSizeLimit: true,
                   retainedFileCountLimit: 365,                   // 1 year
                   retainedFileTimeLimit: TimeSpan.FromDays(365)) // 1 year
                   .CreateLogger();
            }
            catch (Exception) { }
        }

        private void WriteLog(LogData data)
        {
            Write(data.LogType, data.Message, data.Exception, data.IsBackgroundLog);
        }

        public void Write(LogType logType, string message, Exception exception = null, bool isBackgroundLog = false)
        {
            string text = string.Empty;
            string log_type = string.Empty;
            // A LogType other than these three writes nothing to Serilog, but it still publishes
            // an empty text and label unless it is background.
            switch (logType)
            {
                case LogType.Info:
                    text = AddInfoLog(message);
                    log_type = "[Info]";
                    break;

                case LogType.Warning:
                    text = AddWarningLog(message, exception);
                    log_type = "[Warning]";
                    break;

                case LogType.Error:
                    text = AddErrorLog(message, exception);
                    log_type = "[Error]";
                    break;
            }

            if (isBackgroundLog == false)
                _eventAggregator.GetEvent<ShowSystemLogEvent>().Publish(new SystemLogMessage(DateTime.Now, log_type, text));
        }
        #region [Write Log]

        private string AddInfoLog(string message)
        {
            // The message is passed as a Serilog message template, so any braces in it are parsed
            // as placeholders.
            Serilog.Log.Information(message);
            return $"{message}";
        }

        private string AddWarningLog(string message, Exception exception = null)
        {
            // With a null exception the text keeps a trailing space, so "Save failed" becomes
            // "Save failed ".
            var logMessage = $"{message} {exception?.Message}";
            Serilog.Log.Warning(logMessage);
            return logMessage;
        }

        private string AddErrorLog(string message, Exception exception = null)
        {
            var logMessage = $"{message} {exception?.Message}";
            Serilog.Log.Error(logMessage);
            return logMessage;
        }

        #endregion [Write Log]
    }
}
