using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CamGuide.Core.Data;
using CamGuide.Core.Utils;
using PelreRex.Controls;
using velvaLix;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using UI.Core.Events;

namespace UI.FeatureView.ViewModels
{
    using Visibilitys = velvaLix.Visibilitys;
    /// <summary>
    /// Same grid as the device panel, but for the SolmetorStream stored under "SolmetorStream" in the
    /// document node's Data. It has no auto-mode polling and no visibility filter.
    /// </summary>
    internal class StreamFeatureViewControlViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogService _logService;
        private DeviceNode _deviceNode;
        private SolmetorStream _solmetorStream;

        private bool _toolBarIsEnabled;
        private string _searchText;
        private PelreRex.Controls.ParameterModel _paramterModel;
        public PelreRex.Controls.ParameterModel ParamterModel
        {
            get => _paramterModel;
            set => SetProperty(ref _paramterModel, value);
        }

        private SolmetorParam _selectedParam;
        public SolmetorParam SelectedParam
        {
            get => _selectedParam;
            set
            {
                SetProperty(ref _selectedParam, value);
                // Runs on every assignment, even when the value is unchanged or null.
                UpdateDescriptionView(_selectedParam);
            }
        }

        public bool ToolBarIsEnabled
        {
            get => _toolBarIsEnabled;
            set => SetProperty(ref _toolBarIsEnabled, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public ICommand RefreshClickCommand
        { 
            get
            {
                return new DelegateCommand(OnRefreshClick);
            }
        }
        public ICommand ImportJsonClickCommand
        {
            get
            {
                return new DelegateCommand(OnImportJsonClick);
            }
        }
        public ICommand ExportJsonClickCommand
        {
            get
            {
                return new DelegateCommand(OnExportJsonClick);
            }
        }

        public ICommand SearchTextChangedCommand
        {
            get
            {
                return new DelegateCommand(OnSearchTextChanged);
            }
        }
        

        public StreamFeatureViewControlViewModel(IEventAggregator eventAggregator, ILogService logService)
        {
            _eventAggregator = eventAggregator;
            _logService = logService;

            _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Subscribe(ChangeDeviceNode);
            _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(ClosedDeviceNode);
            _eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(OnRibbonCommand);

            // This also disables the search box, which the XAML binds to the same property, until
            // a stream is selected.
            ToolBarIsEnabled = false;
            
        }

        private void ChangeDeviceNode(DeviceNode node)
        {
            try
            {
                // Selecting the document with the current name again does nothing. A null node
                // throws here and is only logged.
                if (_deviceNode?.Name == node.Name) { return; }

                _deviceNode = node;
                // A value that is not a SolmetorStream becomes null, and the next line throws into the
                // log.
                _solmetorStream = node.Data["SolmetorStream"] as SolmetorStream;

                ParamterModel = new ParameterModel(_solmetorStream.Parameters);

                _solmetorStream.StreamEvent += OnStreamEvent;

                SearchText = string.Empty;

                ToolBarIsEnabled = true;
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnStreamEvent(object sender, StreamEventArgs e)
        {
            try
            {
                if (e.Event == StreamEventType.ParameterValueChanged)
                {
                    // Logged at Info. Data that is not a string leaves the message suffix empty.
                    _logService.Write(LogType.Info, $"[{_deviceNode?.Name}] {e.Data as string}");
                }
            }
            catch(Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        

        private void ClosedDeviceNode(String nodeName)
        {
            try
            {
                if (_deviceNode != null && _deviceNode.Name == nodeName)
                {
                    if (_solmetorStream?.Parameters != null)
                    {
                        _solmetorStream.StreamEvent -= OnStreamEvent;
                    }
                    _deviceNode = null;

                    // A null model empties the grid, and the toolbar and search box return to
                    // disabled.
                    ParamterModel = null;
                    ToolBarIsEnabled = false;
                }
            }
            catch(Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void UpdateDescriptionView(SolmetorParam param)
        {
            try
            {
                _eventAggregator.GetEvent<SelectFeatureEvent>().Publish(param);
            }
            catch(Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnRefreshClick()
        {
            try
            {
                RefreshParam(_solmetorStream.Parameters as SolmetorParam);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Depth-first, with each node refreshed before its children. Every child must be a
        /// SolmetorParam or the foreach cast throws.
        /// </summary>
        private void RefreshParam(SolmetorParam param)
        {
            try
            {
                param.Refresh();

                if (param.Children != null)
                {
                    foreach (SolmetorParam child in param.Children)
                    {
                        RefreshParam(child);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void OnImportJsonClick()
        {
            try
            {
                if (_solmetorStream == null) { return; }

                string selectedFile = FileDialog.OpenFileDialog("Json file (*.json)|*.json");
                // A null or empty path ends here without touching the stream.
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                _solmetorStream.ImportJson(selectedFile);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnExportJsonClick()
        {
            try
            {
                if (_solmetorStream == null) { return; }

                string selectedFile = FileDialog.SaveFileDialog("Json file (*.json)|*.json");
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                // No visibility argument is passed here, whereas the device panel passes Guru.
                _solmetorStream.ExportJson(selectedFile);
            }
            catch(Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnSearchTextChanged()
        {
        }

        private void OnRibbonCommand(CommandData commandData)
        {
        }
    }
}
