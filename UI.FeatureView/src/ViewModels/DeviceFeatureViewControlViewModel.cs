/*
 * Binds a property grid to the parameter tree of the camera behind the selected layout document,
 * looked up in the camera service by the document's serial number. Document selection and region
 * navigation lead into ChangeDeviceNode, and document close leads into ClosedDeviceNode; together
 * these keep the shared _deviceNode and _solmetorDevice pair, hook the device's CameraEvent and
 * rebuild ParamterModel. Each of the four auto modes has its own timer, started or stopped when a
 * device is chosen and when that mode parameter, while selected in the grid, changes its enum
 * value; a tick stops its own timer once the mode reads Off. Toolbar handlers refresh, import,
 * export, filter and change the shown visibility level, and each logs failures instead of
 * throwing.
 */
using System;
using System.ComponentModel;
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
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using UI.Core.Events;

namespace UI.FeatureView.ViewModels
{
    using Visibilitys = velvaLix.Visibilitys;
    /// <summary>
    /// Feeds the device property grid from the SolmetorDevice of the selected document. While gain,
    /// exposure, white balance or contrast auto mode is not Off, it polls those values every 300
    /// ms.
    /// </summary>
    internal class DeviceFeatureViewControlViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The aggregator brings document selection, close and ribbon events in, and carries the
        /// selected feature out to the description panel.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly ILogService _logService;
        /// <summary>
        /// _deviceNode and _solmetorDevice are set together by ChangeDeviceNode and cleared by
        /// ClosedDeviceNode; most handlers treat a null _solmetorDevice as no device open and
        /// return early.
        /// </summary>
        private DeviceNode _deviceNode;
        private SolmetorDevice _solmetorDevice;

        /// <summary>
        /// Both flags start false, turn true only when a device known to the camera service is
        /// selected, and go back to false on close.
        /// </summary>
        private bool _toolBarIsEnabled;
        private bool _searchBoxIsEnabled;
        private string _searchText;
        private velvaLix.Visibilitys _paramVisibility;
        private PelreRex.Controls.ParameterModel _parameterModel;
        /// <summary>
        /// Never edited in place: a new model is assigned on each device change and each search,
        /// and null on close.
        /// </summary>
        public PelreRex.Controls.ParameterModel ParamterModel
        {
            get => _parameterModel;
            set => SetProperty(ref _parameterModel, value);
        }

        private velvaLix.SolmetorParam _selectedParam;
        public velvaLix.SolmetorParam SelectedParam
        {
            get => _selectedParam;
            set
            {
                // The description panel is told of every assignment, even of the same parameter or
                // of null, because the publish does not depend on SetProperty's result.
                SetProperty(ref _selectedParam, value);
                UpdateDescriptionView(_selectedParam);

                if (_selectedParam != null)
                {
                    // Removing before adding keeps a parameter that is selected twice from running
                    // the handler twice for one change.
                    _selectedParam.PropertyChanged -= SelectedParamPropertyChanged;
                    _selectedParam.PropertyChanged += SelectedParamPropertyChanged;
                }
            }
        }

        /// <summary>
        /// One timer per auto feature lets each mode poll and stop on its own. All four use the 300
        /// ms interval set in the constructor, and as DispatcherTimers they tick on the dispatcher
        /// of the thread that built them.
        /// </summary>
        private DispatcherTimer _timerGainAuto;
        private DispatcherTimer _timerExposureAuto;
        private DispatcherTimer _timerBalanceWhiteAuto;
        private DispatcherTimer _timerContrastAuto;
        /// <summary>
        /// Reacts only to an EnumStrValue change on one of the four auto-mode parameters, matched
        /// by exact name; other properties and other parameters are ignored. The chosen Set method
        /// then starts or stops the matching timer according to the new value.
        /// </summary>
        private void SelectedParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SolmetorParam param = sender as SolmetorParam;
            if (param.Name == "GainAuto" && e.PropertyName == "EnumStrValue")
            {
                SetGainAutoParam(param);
            }
            else if (param.Name == "ExposureAuto" && e.PropertyName == "EnumStrValue")
            {
                SetExposureParam(param);
            }
            else if (param.Name == "BalanceWhiteAuto" && e.PropertyName == "EnumStrValue")
            {
                SetBalanceRatioParam(param);
            }
            else if (param.Name == "AutoContrastMode" && e.PropertyName == "EnumStrValue")
            {
                SetContrastParam(param);
            }
        }

        /// <summary>
        /// Each tick runs the feature's update command, then re-reads the gain values and the mode
        /// itself, so the grid follows values the camera changes while auto mode runs. A node the
        /// camera does not have comes back null and is skipped.
        /// </summary>
        private void _timerGainAuto_Tick(object sender, EventArgs e)
        {
            // A tick that arrives with no device or no parameter tree returns without touching
            // anything.
            if (_solmetorDevice?.Parameters == null) { return; }

            try
            {
                SolmetorParam parameters = _solmetorDevice.Parameters as SolmetorParam;
                SolmetorParam gainNode = parameters.GetParamNode("GainRaw") as SolmetorParam;
                SolmetorParam gainAbsNode = parameters.GetParamNode("GainAbs") as SolmetorParam;
                SolmetorParam gainAutoNode = parameters.GetParamNode("GainAuto") as SolmetorParam;
                SolmetorParam updateFeatureNode = parameters.GetParamNode("GainUpdateFeature") as SolmetorParam;

                // Stop only prevents later ticks. This tick still runs the update and the
                // refreshes below, so the values in force when the mode turned Off are shown one
                // last time.
                if (gainAutoNode?.EnumStrValue == "Off")
                {
                    _timerGainAuto.Stop();
                }
                updateFeatureNode?.Execute();    // 자동 Feature 이므로 강제로 업데이트 호출
                gainNode?.Refresh();
                gainAbsNode?.Refresh();
                gainAutoNode?.Refresh();
            }
            catch (Exception ex)
            {
                // A failure is logged with the device name and does not stop the timer.
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Same steps as the gain tick, applied to the two exposure time nodes and the exposure
        /// mode.
        /// </summary>
        private void _timerExposureAuto_Tick(object sender, EventArgs e)
        {
            if (_solmetorDevice?.Parameters == null) { return; }

            try
            {
                SolmetorParam parameters = _solmetorDevice.Parameters as SolmetorParam;
                SolmetorParam exposureTime = parameters.GetParamNode("ExposureTime") as SolmetorParam;
                SolmetorParam exposureTimeRaw = parameters.GetParamNode("ExposureTimeRaw") as SolmetorParam;
                SolmetorParam exposureAutoNode = parameters.GetParamNode("ExposureAuto") as SolmetorParam;
                SolmetorParam updateFeatureNode = parameters.GetParamNode("ExposureUpdateFeature") as SolmetorParam;

                // The mode is read before its own Refresh, so the Off check uses the value fetched
                // on the previous tick. If the mode turns Off on the camera, one tick refreshes it
                // and the next tick stops the timer, roughly 300 ms later.
                if (exposureAutoNode?.EnumStrValue == "Off")
                {
                    _timerExposureAuto.Stop();
                }
                updateFeatureNode?.Execute();    // 자동 Feature 이므로 강제로 업데이트 호출
                exposureTime?.Refresh();
                exposureTimeRaw?.Refresh();
                exposureAutoNode?.Refresh();
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Refreshes the plain, raw and abs forms of the balance ratio, then the mode; any of them
        /// may be missing and is then skipped.
        /// </summary>
        private void _timerBalanceWhiteAuto_Tick(object sender, EventArgs e)
        {
            if (_solmetorDevice?.Parameters == null) { return; }

            try
            {
                SolmetorParam parameters = _solmetorDevice.Parameters as SolmetorParam;
                SolmetorParam ratioNode = parameters.GetParamNode("BalanceRatio") as SolmetorParam;
                SolmetorParam ratioRawNode = parameters.GetParamNode("BalanceRatioRaw") as SolmetorParam;
                SolmetorParam ratioAbsNode = parameters.GetParamNode("BalanceRatioAbs") as SolmetorParam;
                SolmetorParam autoNode = parameters.GetParamNode("BalanceWhiteAuto") as SolmetorParam;
                SolmetorParam updateFeatureNode = parameters.GetParamNode("BalanceUpdateFeature") as SolmetorParam;

                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerBalanceWhiteAuto.Stop();
                }
                updateFeatureNode?.Execute();    // 자동 Feature 이므로 강제로 업데이트 호출
                ratioNode?.Refresh();
                ratioRawNode?.Refresh();
                ratioAbsNode?.Refresh();
                autoNode?.Refresh();
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Contrast mode polling covers contrast, brightness and both histogram stretch limits,
        /// then the mode node.
        /// </summary>
        private void _timerContrastAuto_Tick(object sender, EventArgs e)
        {
            if (_solmetorDevice?.Parameters == null) { return; }

            try
            {
                SolmetorParam parameters = _solmetorDevice.Parameters as SolmetorParam;
                SolmetorParam contrast = parameters.GetParamNode("Contrast") as SolmetorParam;
                SolmetorParam brightness = parameters.GetParamNode("Brightness") as SolmetorParam;
                SolmetorParam stretchMin = parameters.GetParamNode("HistogramStretchMin") as SolmetorParam;
                SolmetorParam stretchMax = parameters.GetParamNode("HistogramStretchMax") as SolmetorParam;
                SolmetorParam autoNode = parameters.GetParamNode("AutoContrastMode") as SolmetorParam;
                SolmetorParam updateFeatureNode = parameters.GetParamNode("ContrastUpdateFeature") as SolmetorParam;

                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerContrastAuto.Stop();
                }
                updateFeatureNode?.Execute();    // 자동 Feature 이므로 강제로 업데이트 호출
                contrast?.Refresh();
                brightness?.Refresh();
                stretchMin?.Refresh();
                stretchMax?.Refresh();
                autoNode?.Refresh();
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        public bool ToolBarIsEnabled
        {
            get => _toolBarIsEnabled;
            set => SetProperty(ref _toolBarIsEnabled, value);
        }

        public bool SearchBoxIsEnabled
        {
            get => _searchBoxIsEnabled;
            set => SetProperty(ref _searchBoxIsEnabled, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// Starts at Guru and changes only through OnVisibilitySelectionChanged; export does not
        /// read it.
        /// </summary>
        public velvaLix.Visibilitys ParamVisibility
        {
            get => _paramVisibility;
            set => SetProperty(ref _paramVisibility, value);
        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand with no CanExecute
        /// condition, so every binding that reads it gets its own instance.
        /// </summary>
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
        public ICommand VisibilitySelectionChangedCommand
        {
            get
            {
                return new DelegateCommand<SelectionChangedEventArgs>(OnVisibilitySelectionChanged);
            }
        }

        public ICommand SearchTextChangedCommand
        {
            get
            {
                return new DelegateCommand(OnSearchTextChanged);
            }
        }


        /// <summary>
        /// Wires events and timers only. A newly built DispatcherTimer stays stopped until Start,
        /// so no polling happens before a device is chosen.
        /// </summary>
        public DeviceFeatureViewControlViewModel(IEventAggregator eventAggregator, ICameraService cameraService, ILogService logService)
        {
            _eventAggregator = eventAggregator;
            _cameraService = cameraService;
            _logService = logService;

            _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Subscribe(ChangeDeviceNode);
            _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(ClosedDeviceNode);
            _eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(OnRibbonCommand);

            ToolBarIsEnabled = false;
            SearchBoxIsEnabled = false;
            ParamVisibility = Visibilitys.Guru;

            _timerGainAuto = new DispatcherTimer();
            _timerGainAuto.Interval = TimeSpan.FromMilliseconds(300.0);
            _timerGainAuto.Tick += _timerGainAuto_Tick;

            _timerExposureAuto = new DispatcherTimer();
            _timerExposureAuto.Interval = TimeSpan.FromMilliseconds(300.0);
            _timerExposureAuto.Tick += _timerExposureAuto_Tick;

            _timerBalanceWhiteAuto = new DispatcherTimer();
            _timerBalanceWhiteAuto.Interval = TimeSpan.FromMilliseconds(300.0);
            _timerBalanceWhiteAuto.Tick += _timerBalanceWhiteAuto_Tick;

            _timerContrastAuto = new DispatcherTimer();
            _timerContrastAuto.Interval = TimeSpan.FromMilliseconds(300.0);
            _timerContrastAuto.Tick += _timerContrastAuto_Tick;
        }

        /// <summary>
        /// Starts polling unless the mode reads Off. The lookup goes by name from the passed node;
        /// if it finds nothing, null does not equal "Off" and the timer starts.
        /// </summary>
        private void SetGainAutoParam(SolmetorParam param)
        {
            try
            {
                if (param == null) { return; }

                SolmetorParam autoNode = param.GetParamNode("GainAuto") as SolmetorParam;
                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerGainAuto.Stop();
                }
                else
                {
                    _timerGainAuto.Start();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Same rule as SetGainAutoParam, for the exposure timer; used both on device selection and
        /// on a change of the selected exposure mode.
        /// </summary>
        private void SetExposureParam(SolmetorParam param)
        {
            try
            {
                if (param == null) { return; }

                SolmetorParam autoNode = param.GetParamNode("ExposureAuto") as SolmetorParam;
                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerExposureAuto.Stop();
                }
                else
                {
                    _timerExposureAuto.Start();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Same start-or-stop rule, for the white balance timer.
        /// </summary>
        private void SetBalanceRatioParam(SolmetorParam param)
        {
            try
            {
                if (param == null) { return; }

                SolmetorParam autoNode = param.GetParamNode("BalanceWhiteAuto") as SolmetorParam;
                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerBalanceWhiteAuto.Stop();
                }
                else
                {
                    _timerBalanceWhiteAuto.Start();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Same start-or-stop rule, for the contrast timer.
        /// </summary>
        private void SetContrastParam(SolmetorParam param)
        {
            try
            {
                if (param == null) { return; }

                SolmetorParam autoNode = param.GetParamNode("AutoContrastMode") as SolmetorParam;
                if (autoNode?.EnumStrValue == "Off")
                {
                    _timerContrastAuto.Stop();
                }
                else
                {
                    _timerContrastAuto.Start();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Entry point for document selection and navigation. It swaps in the device behind the
        /// node, rebuilds the grid and resets the search and toolbar state.
        /// </summary>
        private void ChangeDeviceNode(DeviceNode node)
        {
            try
            {
                // Names are compared, not instances, so any node with the current name counts as
                // already shown; the grid and search text then survive reselection. A null node
                // throws here and is logged.
                if (_deviceNode?.Name == node.Name) { return; }


                // The old device's handler is removed before the swap so that its port errors are
                // no longer logged under the new node's name.
                if (_deviceNode != null && _solmetorDevice != null)
                {
                    _solmetorDevice.CameraEvent -= OnCameraEvent;
                }

                // Assigned before the lookup so that ClosedDeviceNode, called with node.Name,
                // passes its name test and clears everything.
                _deviceNode = node;


                // An unknown device leaves nothing of the previous one shown: it is torn down as a
                // close would do.
                if (!_cameraService.SolmetorDevices.ContainsKey(_deviceNode.Data["SerialNumber"].ToString())) { ClosedDeviceNode(node.Name); return; }

                // The device is found by the string form of the node's SerialNumber entry.
                _solmetorDevice = _cameraService.SolmetorDevices[_deviceNode.Data["SerialNumber"].ToString()];
                _solmetorDevice.CameraEvent += OnCameraEvent;

                ParamterModel = new ParameterModel(_solmetorDevice.Parameters);

                // Setting SearchText does not run the search command. The model just built is
                // already the unfiltered tree that an empty box stands for.
                SearchText = string.Empty;

                ToolBarIsEnabled = true;
                SearchBoxIsEnabled = true;


                // Starts a poller for each auto mode that is already on when the device is chosen.
                // If the device has no node for a mode, that timer is left as it was.
                SolmetorParam parameter = _solmetorDevice.Parameters.GetParamNode("GainAuto") as SolmetorParam;
                if (parameter != null)
                {
                    SetGainAutoParam(parameter);
                }

                parameter = _solmetorDevice.Parameters.GetParamNode("ExposureAuto") as SolmetorParam;
                if (parameter != null)
                {
                    SetExposureParam(parameter);
                }

                parameter = _solmetorDevice.Parameters.GetParamNode("BalanceWhiteAuto") as SolmetorParam;
                if (parameter != null)
                {
                    SetBalanceRatioParam(parameter);
                }

                parameter = _solmetorDevice.Parameters.GetParamNode("AutoContrastMode") as SolmetorParam;
                if (parameter != null)
                {
                    SetContrastParam(parameter);
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Only PortError is logged: it carries the port's message when a parameter value cannot be
        /// written or read, or a parameter update fails. Data that is not a string leaves the message
        /// suffix empty.
        /// </summary>
        private void OnCameraEvent(object sender, CameraEventArgs e)
        {
            try
            {
                if (e.Event == CameraEventType.PortError)
                {
                    _logService.Write(LogType.Error, $"[{_deviceNode?.Name}] {e.Data as string}");
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Acts only when the closed document is the one shown; closing any other document is
        /// ignored. The timers are stopped before the device reference is dropped.
        /// </summary>
        private void ClosedDeviceNode(String nodeName)
        {
            try
            {
                if (_deviceNode != null && _deviceNode.Name == nodeName)
                {
                    if (_solmetorDevice != null)
                    {
                        _timerExposureAuto.Stop();
                        _timerGainAuto.Stop();
                        _timerBalanceWhiteAuto.Stop();
                        _timerContrastAuto.Stop();

                        _solmetorDevice.CameraEvent -= OnCameraEvent;
                        _solmetorDevice = null;
                    }
                    // Cleared even when no device was resolved, so a later selection with the same
                    // name is not skipped as already shown.
                    _deviceNode = null;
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

        private void UpdateDescriptionView(SolmetorParam param)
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
                // With no device open, the null access throws and is logged, and nothing is
                // refreshed.
                RefreshParam(_solmetorDevice.Parameters as SolmetorParam);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Depth-first, with each node refreshed before its children. Every child must be a
        /// SolmetorParam or the foreach cast throws. Any failure ends the whole walk and is logged by
        /// OnRefreshClick.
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
            catch (Exception)
            {
                throw;
            }
        }

        private void OnImportJsonClick()
        {
            try
            {
                if (_solmetorDevice == null) { return; }

                // Nothing happens without an open device, or when the dialog returns a null or
                // empty path.
                string selectedFile = FileDialog.OpenFileDialog("Json file (*.json)|*.json");
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                _solmetorDevice.ImportJson(selectedFile);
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
                if (_solmetorDevice == null) { return; }

                string selectedFile = FileDialog.SaveFileDialog("Json file (*.json)|*.json");
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                // Always writes at Guru level, whatever level is chosen in the panel.
                _solmetorDevice.ExportJson(selectedFile, Visibilitys.Guru);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Only the first newly selected item counts, and it is read as the text of a ComboBoxItem.
        /// Text other than the three level names, or having no device open, leaves ParamVisibility
        /// unchanged. An item that is not a ComboBoxItem throws, and the exception is logged.
        /// </summary>
        private void OnVisibilitySelectionChanged(SelectionChangedEventArgs e)
        {
            try
            {
                if (_solmetorDevice != null && e.AddedItems.Count > 0)
                {
                    string visibility = (e.AddedItems[0] as ComboBoxItem).Content.ToString();

                    if (visibility == "Beginner")
                    {
                        ParamVisibility = velvaLix.Visibilitys.Beginner;
                    }
                    else if (visibility == "Expert")
                    {
                        ParamVisibility = velvaLix.Visibilitys.Expert;
                    }
                    else if (visibility == "Guru")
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

        /// <summary>
        /// An empty box restores the full tree. Any other text builds a flat, read-only category
        /// named root that holds every matching node which is not a command.
        /// </summary>
        private void OnSearchTextChanged()
        {
            try
            {
                if (_solmetorDevice == null) { return; }

                if (string.IsNullOrEmpty(SearchText))
                {
                    ParamterModel = new ParameterModel(_solmetorDevice.Parameters);
                }
                else
                {
                    velvaLix.SolmetorParam rootParam = new velvaLix.SolmetorParam("root", velvaLix.ParamType.Category, null, velvaLix.AccessMode.ReadOnly);
                    // For example, if the search text matches three nodes and one of them is a
                    // command, root gets two children, and the grid shows only those two.
                    foreach (IParam node in _solmetorDevice.Parameters.GetContainsParamNodes(SearchText))
                    {
                        if (node.Type != velvaLix.ParamType.Command)
                        {
                            rootParam.AddChild(node);
                        }
                    }

                    ParamterModel = new ParameterModel(rootParam);
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnRibbonCommand(CommandData commandData)
        {
        }

        #region INavigationAware
        /// <summary>
        /// One instance serves every navigation; the selected node arrives under the key
        /// "DeviceNode" and is taken as a selected document is.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null value, or a value of another type, fails the pattern and leaves the current
            // device shown.
            if (navigationContext.Parameters.GetValue<DeviceNode>("DeviceNode") is DeviceNode node)
                ChangeDeviceNode(node);
        }
        #endregion
    }
}
