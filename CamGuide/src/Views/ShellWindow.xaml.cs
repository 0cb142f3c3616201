using CamGuide.Core.Data;
using CamGuide.Core.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UI.Core.Events;

namespace CamGuide.Views
{
    /// <summary>
    /// The shell: a place for every region, the ribbon on top, and one document per opened device in
    /// MainRegion. Each document is a region named after its device, navigated to the display view.
    /// </summary>
    public partial class ShellWindow : Window
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly GridLength[] _columns;
        private readonly GridLength[] _rows;

        public ShellWindow(IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            InitializeComponent();
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _columns = _panes.ColumnDefinitions.Select(c => c.Width).ToArray();
            _rows = _panes.RowDefinitions.Select(r => r.Height).ToArray();

            _regionManager.RegisterViewWithRegion(RegionNames.DeviceViewRegion, typeof(DeviceView));
            _regionManager.RegisterViewWithRegion(RegionNames.DescriptionViewRegion, typeof(DescriptionView));
            _regionManager.RegisterViewWithRegion(RegionNames.LogViewRegion, typeof(LogView));
            // Publishers may be on other threads (a lost camera closes its document), and the
            // navigation for a polarization command must run after every view has seen that command.
            _eventAggregator.GetEvent<AddLayoutDocumentEvent>().Subscribe(node => Dispatcher.BeginInvoke(new Action(() => OpenDocument(node))));
            _eventAggregator.GetEvent<CloseLayoutDocumentEvent>().Subscribe(name => Dispatcher.BeginInvoke(new Action(() => CloseDocument(name))));
            _eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(data => Dispatcher.BeginInvoke(new Action(() => OnRibbonCommand(data))));
            // A feature view asks for its pane in the UI thread and then focuses its search box, so the
            // pane comes forward (and is laid out) before the publisher goes on.
            _eventAggregator.GetEvent<ActiveFeatureLayoutEvent>().Subscribe(name =>
            {
                _features.SelectedItem = _features.Items.OfType<TabItem>().FirstOrDefault(t => (string)t.Tag == name);
                _features.UpdateLayout();
            });
            // Search shortcuts: Ctrl+F the device parameters, Ctrl+Shift+F the stream parameters.
            InputBindings.Add(new KeyBinding(new DelegateCommand(() => _eventAggregator.GetEvent<SearchDeviceParameterEvent>().Publish()), Key.F, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(new DelegateCommand(() => _eventAggregator.GetEvent<SearchStreamParameterEvent>().Publish()), Key.F, ModifierKeys.Control | ModifierKeys.Shift));
            Closed += (s, e) => _eventAggregator.GetEvent<ExitApplicationEvent>().Publish();
        }

        private TabItem FindDocument(string name) =>
            _documents.Items.OfType<TabItem>().FirstOrDefault(d => ((DeviceNode)d.Tag).Name == name);

        private void OpenDocument(DeviceNode node)
        {
            TabItem document = FindDocument(node.Name);
            if (document == null)
            {
                Button close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
                close.Click += (s, e) => CloseDocument(node.Name);
                StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(new TextBlock { Text = node.Name });
                header.Children.Add(close);
                ContentControl region = new ContentControl();
                RegionManager.SetRegionName(region, node.Name);
                document = new TabItem { Header = header, Content = region, Tag = node };

                // The display view opens the camera here, before the document is selected, so the
                // views that follow the selection find the device open.
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("DeviceNode", node);
                _regionManager.RequestNavigate(node.Name, ContentNames.DisplayViewContent, parameters);
                _documents.Items.Add(document);
            }
            document.IsSelected = true;
        }

        private void CloseDocument(string name)
        {
            TabItem document = FindDocument(name);
            if (document != null)
            {
                _documents.Items.Remove(document);
                _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Publish(name);
            }
        }

        private void Documents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == _documents && _documents.SelectedItem is TabItem document)
            {
                _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Publish((DeviceNode)document.Tag);
            }
        }

        /// <summary>
        /// PolarizationDegree shows the device's four-way split view, PolarizationStop its display
        /// view again (the display view hands over its camera on leaving); LayoutReset restores the panes.
        /// </summary>
        private void OnRibbonCommand(CommandData data)
        {
            switch (data.CommandType)
            {
                case CommandType.PolarizationDegree:
                    _regionManager.RequestNavigate(data.CommandTarget, ContentNames.DisplaySplitViewContent, new NavigationParameters());
                    break;
                case CommandType.PolarizationStop:
                    _regionManager.RequestNavigate(data.CommandTarget, ContentNames.DisplayViewContent, new NavigationParameters());
                    break;
                case CommandType.LayoutReset:
                    for (int i = 0; i < _columns.Length; i++) _panes.ColumnDefinitions[i].Width = _columns[i];
                    for (int i = 0; i < _rows.Length; i++) _panes.RowDefinitions[i].Height = _rows[i];
                    break;
            }
        }
    }
}
