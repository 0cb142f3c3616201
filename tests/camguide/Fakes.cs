/*
 * Lets the tests assert on log writes and dialog requests by reading plain lists of strings after
 * acting on a view model.
 */
using System;
using System.Collections.Generic;
using Prism.Services.Dialogs;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;

namespace Program.Tests.CamGuide
{
    // Records what the view models hand to the log and the dialog service.
    internal class RecordingLog : ILogService
    {
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Each entry joins the log type, the message and the exception's message with spaces, so a
        /// call without an exception still ends with a trailing space.
        /// </summary>
        public void Write(LogType type, string message, Exception exception = null, bool isBackgroundLog = false) =>
            Messages.Add($"{type} {message} {exception?.Message}");
    }

    internal class RecordingDialogs : IDialogService
    {
        public List<string> Shown { get; } = new List<string>();

        public void ShowDialog(string name) => Shown.Add(name);
    }
}
