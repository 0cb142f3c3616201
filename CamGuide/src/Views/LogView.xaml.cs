using Prism.Events;
using Service.Core.Events.Log;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace CamGuide.Views
{
    /// <summary>
    /// The log pane in LogViewRegion: one row for each message the log service shows
    /// (ShowSystemLogEvent), scrolled to the newest while it sits at the bottom.
    /// </summary>
    public partial class LogView : UserControl
    {
        private readonly ObservableCollection<SystemLogMessage> _messages = new ObservableCollection<SystemLogMessage>();

        public LogView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _logs.ItemsSource = _messages;
            // The log service publishes on the writer's thread; rows are added on the UI thread.
            eventAggregator.GetEvent<ShowSystemLogEvent>().Subscribe(message => Dispatcher.BeginInvoke(new Action(() => _messages.Add(message))));
        }
    }
}
