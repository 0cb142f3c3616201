/*
 * Tests that LogService writes each message to a daily file under the program's Logs folder and,
 * unless it is a background log, also publishes it on ShowSystemLogEvent. Each test logs a fresh
 * GUID, so the line it looks for is unique across all log files, including ones from earlier runs.
 * Prism publishes on the publisher's thread by default, so _shown is already filled when the
 * asserts run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Events;
using Service.Core.Events.Log;
using Service.Core.Types.Log;
using Service.Log.Implementations;
using Xunit;

namespace Program.Tests.Services
{
    public class LogServiceTests
    {
        private readonly EventAggregator _events = new EventAggregator();
        private readonly List<SystemLogMessage> _shown = new List<SystemLogMessage>();
        private readonly LogService _log;

        public LogServiceTests()
        {
            // The subscription is made before LogService exists, so every message the service
            // shows is recorded.
            _events.GetEvent<ShowSystemLogEvent>().Subscribe(_shown.Add);
            _log = new LogService(_events);
        }

        /// <summary>The log file line holding the text; LogService writes to the program's folder + "Logs", one file a day.</summary>
        private static string LoggedLine(string text) =>
            Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Logs", "*.txt")
                .SelectMany(f =>
                {
                    // FileShare.ReadWrite lets this read succeed even while another handle has the
                    // file open for writing.
                    using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd().Split('\n');
                })
                .SingleOrDefault(l => l.Contains(text));

        [Theory]
        [InlineData(LogType.Info, "[Information]", "[Info]", "")]
        [InlineData(LogType.Warning, "[Warning]", "[Warning]", " boom")]
        [InlineData(LogType.Error, "[Error]", "[Error]", " boom")]
        public void Write_GoesToFileAndSystemLogView(LogType type, string level, string shownType, string exceptionText)
        {
            string text = Guid.NewGuid().ToString();

            _log.Write(type, text, new Exception("boom"));

            // The file line carries the level in long form, such as "[Information]", followed by "
            // <".
            Assert.Contains(level + " <", LoggedLine(text));
            // Splitting on '\n' leaves any '\r' at the end of the line, which is why TrimEnd runs
            // before EndsWith. An Info message does not get the exception text added, while
            // Warning and Error get " boom" added.
            Assert.EndsWith(text + exceptionText, LoggedLine(text).TrimEnd());
            var shown = Assert.Single(_shown);
            // The shown type is a short form: "[Info]" stands for the file's "[Information]".
            Assert.Equal(shownType, shown.Type);
            Assert.Equal(text + exceptionText, shown.Message);
        }

        [Fact]
        public void BackgroundLog_GoesToFileOnly()
        {
            string text = Guid.NewGuid().ToString();

            _log.Write(LogType.Info, text, isBackgroundLog: true);

            Assert.NotNull(LoggedLine(text));
            // A background log still goes to the file, but nothing is published for the view.
            Assert.Empty(_shown);
        }

        [Fact]
        public void WriteSystemLogEvent_ReachesFile()
        {
            string text = Guid.NewGuid().ToString();

            // LogService subscribes to WriteSystemLogEvent, so a message published there is both
            // written to the file and shown.
            _events.GetEvent<WriteSystemLogEvent>().Publish(new LogData(LogType.Error, text));

            Assert.Contains("[Error] <", LoggedLine(text));
            Assert.Equal("[Error]", Assert.Single(_shown).Type);
        }
    }
}
