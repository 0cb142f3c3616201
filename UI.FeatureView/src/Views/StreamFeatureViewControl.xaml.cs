/*
 * Code-behind of the stream parameter panel. Each time the grid's ParameterModel binding updates,
 * it expands every node. On the stream search shortcut event it asks the feature layout to bring
 * up the "StreamFeatureViewContent" pane, then moves focus to the search box.
 */
using PelreRex.Controls;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using UI.Core.Events;

namespace UI.FeatureView.Views
{
    /// <summary>
    /// Interaction logic for StreamFeatureViewControl.xaml
    /// </summary>
    public partial class StreamFeatureViewControl : UserControl
    {
        private readonly IEventAggregator _eventAggregator;

        public StreamFeatureViewControl(IEventAggregator eventAggregator)
        {
            this.InitializeComponent();

            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<SearchStreamParameterEvent>().Subscribe(OnSearchParameterCommand);
        }

        private void Property_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.Property.Name == "ParameterModel")
            {
                (sender as PropertyGridControl).ExpandAll();
            }
        }

        private void OnSearchParameterCommand()
        {
            try
            {   // 상위 Feature 화면 활성화 요청
                _eventAggregator.GetEvent<ActiveFeatureLayoutEvent>().Publish("StreamFeatureViewContent");

                // Focus moves only when the box is enabled; the pane is activated either way, and
                // any exception is swallowed.
                if (_searchBox.IsEnabled)
                {   //단축키 검색창
                    _searchBox.Focus();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
