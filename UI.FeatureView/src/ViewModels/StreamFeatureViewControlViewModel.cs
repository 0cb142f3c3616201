/*
 * Shows the stream parameter tree of the camera device behind the selected layout document and
 * keeps it current. A node arrives either through SelectLayoutDocumentEvent or through navigation,
 * and both paths go through ChangeDeviceNode. ChangeDeviceNode finds the device in the camera
 * service by serial number, hooks its camera events and builds a ParameterModel from its
 * StreamParameters. A one-second DispatcherTimer re-reads the whole tree while the device grabs,
 * and ribbon grab commands start and stop it. A close event for the shown node unhooks the device
 * and disables the toolbar and search box. Search rebuilds the model from matching parameters, and
 * selecting a parameter publishes it through SelectFeatureEvent.
 */
using CamGuide.Core.Data;
using PelreRex.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using UI.Core.Events;

namespace UI.FeatureView.ViewModels
{
    internal partial class StreamFeatureViewControlViewModel : BindableBase, INavigationAware
    {
        #region Variables Declaration
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly ILogService _logService;

        /// <summary>
        /// Set together with _solmetorDevice in ChangeDeviceNode and cleared together with it in
        /// ClosedDeviceNode.
        /// </summary>
        private DeviceNode _deviceNode;
        private velvaLix.SolmetorDevice _solmetorDevice;
        private velvaLix.SolmetorParam _selectedParam;
        private ParameterModel _parameterModel;
        /// <summary>
        /// Created once in the constructor and only started or stopped afterwards; a
        /// DispatcherTimer ticks on the dispatcher thread, so refreshes run on the UI thread.
        /// </summary>
        private DispatcherTimer _timerRefresh;
        #endregion

        #region Property Declaration
        /// <summary>
        /// Replaced as a whole on every device switch or search, and set to null when the device's
        /// node closes.
        /// </summary>
        public ParameterModel ParamterModel
        {
            get => _parameterModel;
            set => SetProperty(ref _parameterModel, value);
        }

        public velvaLix.SolmetorParam SelectedParam
        {
            get => _selectedParam;
            // UpdateDescriptionView runs on every assignment, even when SetProperty finds the
            // value unchanged, so selecting the same parameter again still publishes it.
            set
            {
                SetProperty(ref _selectedParam, value);
                UpdateDescriptionView(_selectedParam);
            }
        }

        private bool _toolBarIsEnabled;
        public bool ToolBarIsEnabled
        {
            get => _toolBarIsEnabled;
            set => SetProperty(ref _toolBarIsEnabled, value);
        }

        private bool _searchBoxIsEnabled;
        public bool SearchBoxIsEnabled
        {
            get => _searchBoxIsEnabled;
            set => SetProperty(ref _searchBoxIsEnabled, value);
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// Starts at Beginner and afterwards changes only through the combo box while a device is
        /// loaded.
        /// </summary>
        private velvaLix.Visibilitys _paramVisibility;
        public velvaLix.Visibilitys ParamVisibility
        {
            get => _paramVisibility;
            set => SetProperty(ref _paramVisibility, value);
        }
        #endregion

        #region Command Declaration
        public System.Windows.Input.ICommand RefreshClickCommand
        {
            get => new DelegateCommand(OnRefreshClick);
        }

        public System.Windows.Input.ICommand VisibilitySelectionChangedCommand
        {
            get => new DelegateCommand<SelectionChangedEventArgs>(OnVisibilitySelectionChanged);
        }

        public System.Windows.Input.ICommand SearchTextChangedCommand
        {
            get => new DelegateCommand(OnSearchTextChanged);
        }
        #endregion

        #region Constructor
        public StreamFeatureViewControlViewModel(IEventAggregator eventAggregator, ICameraService cameraService, ILogService logService)
        {
            _eventAggregator = eventAggregator;
            _cameraService = cameraService;
            _logService = logService;

            _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Subscribe(ChangeDeviceNode);
            _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(ClosedDeviceNode);
            _eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(OnRibbonCommand);

            // Toolbar and search box stay disabled until a device has been loaded.
            ToolBarIsEnabled = false;
            SearchBoxIsEnabled = false;
            ParamVisibility = velvaLix.Visibilitys.Beginner;

            _timerRefresh = new DispatcherTimer();
            _timerRefresh.Interval = TimeSpan.FromMilliseconds(1000);
            _timerRefresh.Tick += TimerRefresh_Tick;
        }
        #endregion

        #region Function
        private void TimerRefresh_Tick(object sender, EventArgs e)
        {
            try
            {
                // A tick with no device or no stream parameters does nothing.
                if (_solmetorDevice?.StreamParameters == null) return;
                // Exceptions from Refresh come up through RefreshParam and are logged here with
                // the node name.
                RefreshParam(_solmetorDevice.StreamParameters as velvaLix.SolmetorParam);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void ChangeDeviceNode(DeviceNode node)
        {
            try
            {
                // Same name means no reload, so the current model, search text and timer state are
                // kept.
                if (_deviceNode?.Name == node.Name) return;

                // The old device is unhooked and the timer stopped before the node is replaced, so
                // no refresh reaches the old device's tree.
                if (_deviceNode != null)
                {
                    _solmetorDevice.CameraEvent -= OnCameraEvent;
                    _timerRefresh.Stop();
                }

                _deviceNode = node;

                // Devices are looked up by the node's "SerialNumber". An unknown serial tears the
                // previous device down as a close would do and clears the node with it, so the
                // next switch never unhooks a missing device.
                if (!_cameraService.SolmetorDevices.ContainsKey(_deviceNode.Data["SerialNumber"].ToString()))
                {
                    ClosedDeviceNode(node.Name);
                    return;
                }

                _solmetorDevice = _cameraService.SolmetorDevices[_deviceNode.Data["SerialNumber"].ToString()];
                _solmetorDevice.CameraEvent += OnCameraEvent;

                // A new model from the full tree, with the search text cleared so a filter does
                // not carry over to the new device.
                ParamterModel = new ParameterModel(_solmetorDevice.StreamParameters);
                SearchText = string.Empty;

                ToolBarIsEnabled = true;
                SearchBoxIsEnabled = true;
                // "GrabIsEnable" is the key as stored in the node data; it is false while the
                // device grabs. The timer starts only if the device is already grabbing. Later
                // starts and stops arrive through OnRibbonCommand.
                if (!(bool)_deviceNode.Data["GrabIsEnable"])
                {
                    _timerRefresh.Start();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Handles CameraEvent of the loaded device, hooked in ChangeDeviceNode and removed on
        /// switch or close.
        /// </summary>
        private void OnCameraEvent(object sender, velvaLix.CameraEventArgs e)
        {
            try
            {
                // Only Error events are logged; all other camera events are ignored.
                if (e.Event == velvaLix.CameraEventType.Error)
                {
                    // Data that is not a string logs only the bracketed node name.
                    _logService.Write(LogType.Error, $"[{_deviceNode?.Name}] {e.Data as string}");
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void ClosedDeviceNode(string nodeName)
        {
            try
            {
                // Only the node currently shown is torn down.
                if (_deviceNode != null && _deviceNode.Name == nodeName)
                {
                    // The next device starts the timer again only if it is grabbing.
                    _timerRefresh.Stop();
                    if (_solmetorDevice != null)
                    {
                        _solmetorDevice.CameraEvent -= OnCameraEvent;
                        _solmetorDevice = null;
                    }
                    _deviceNode = null;
                    // A null model leaves the parameter view empty until a device is loaded again.
                    ParamterModel = null;
                    SearchBoxIsEnabled = false;
                    ToolBarIsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void UpdateDescriptionView(velvaLix.SolmetorParam param)
        {
            try
            {
                _eventAggregator.GetEvent<SelectFeatureEvent>().Publish(param);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnRefreshClick()
        {
            try
            {
                RefreshParam(_solmetorDevice.StreamParameters as velvaLix.SolmetorParam);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Depth-first, parent before children: for a root with children A (holding A1) and B, the
        /// order is root, A, A1, B.
        /// </summary>
        private void RefreshParam(velvaLix.SolmetorParam param)
        {
            try
            {
                param.Refresh();
                if (param.Children != null)
                {
                    foreach (velvaLix.SolmetorParam child in param.Children)
                    {
                        RefreshParam(child);
                    }
                }
            }
            catch (Exception)
            {
                // The first failing parameter stops the rest of the walk, and its exception goes
                // to the caller's log.
                throw;
            }
        }

        private void OnVisibilitySelectionChanged(SelectionChangedEventArgs e)
        {
            try
            {
                // Ignored without a loaded device or when the change added no item.
                if (_solmetorDevice != null && e.AddedItems.Count > 0)
                {
                    // The item's text is matched exactly; any text other than the three names
                    // leaves ParamVisibility unchanged.
                    string visibilityContents = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
                    if (visibilityContents == "Beginner")
                    {
                        ParamVisibility = velvaLix.Visibilitys.Beginner;
                    }
                    else if (visibilityContents == "Expert")
                    {
                        ParamVisibility = velvaLix.Visibilitys.Expert;
                    }
                    else if (visibilityContents == "Guru")
                    {
                        ParamVisibility = velvaLix.Visibilitys.Guru;
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnSearchTextChanged()
        {
            try
            {
                if (_solmetorDevice == null) return;
                // Empty search text restores the full stream tree.
                if (string.IsNullOrEmpty(SearchText))
                {
                    ParamterModel = new ParameterModel(_solmetorDevice.StreamParameters);
                }
                else
                {
                    // Matches go under a new category named "root", and categories among them are
                    // skipped. If the matches are a category C and a parameter P, only P is shown,
                    // directly under that root.
                    var searchParams = new velvaLix.SolmetorParam("root", velvaLix.ParamType.Category);
                    foreach (var param in _solmetorDevice.StreamParameters.GetContainsParamNodes(SearchText))
                    {
                        if (param.Type != velvaLix.ParamType.Category)
                            searchParams.AddChild(param);
                    }
                    ParamterModel = new ParameterModel(searchParams);
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnRibbonCommand(CommandData commandData)
        {
            try
            {
                // Command types other than the three below leave the timer as it is.
                switch (commandData.CommandType)
                {
                    // Software-triggered and continuous grabs start the periodic refresh;
                    // GrabStop stops it.
                    case CommandType.SoftwareGrab:
                    case CommandType.ContinuousGrab:
                        {
                            _timerRefresh.Start();
                        }
                        break;

                    case CommandType.GrabStop:
                        {
                            _timerRefresh.Stop();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        #endregion

        #region INavigationAware
        /// <summary>
        /// One instance serves every navigation; the selected node arrives under the key
        /// "DeviceNode" and is taken as a selected document is.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Leaving the view does nothing here; a running timer keeps running.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null value fails the pattern, so no switch happens without a node under that key.
            if (navigationContext.Parameters.GetValue<DeviceNode>("DeviceNode") is DeviceNode node)
                ChangeDeviceNode(node);
        }
        #endregion
    }
}
