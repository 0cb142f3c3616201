/*
 * Drives a ribbon toolbar for camera devices. It copies per-device settings from the selected
 * DeviceNode's Data dictionary into bindable properties, writes edited values back into that
 * dictionary, and turns clicks into RibbonCommandEvent messages addressed by the device's Name.
 * SelectLayoutDocumentEvent sets the selection and loads every setting. ClosedLayoutDocumentEvent
 * clears the selection when the closed name matches, and RefreshDeviceNodeDataEvent re-announces
 * DeviceNode so each command re-checks whether it can run. The enable rules all read flags stored
 * in Data, such as GrabIsEnable, ImageIsEnable, RecordIsEnable and IsDegreeMode, so the load,
 * write-back and enable code must agree on the same key strings.
 */
using CamGuide.Core.Data;
using CamGuide.Core.Utils;
using velvaLix;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using UI.Core.Events;
using UI.RibbonMenu.Models;

namespace UI.RibbonMenu.ViewModels
{
    /// <summary>
    /// Writes go into the Data dictionary of the node handed in by the selection event, not into a
    /// copy made here, so other readers of that node see the stored values.
    /// </summary>
    internal class RibbonMenuBarViewModel : BindableBase
    {
        #region [Private Field]
        /// <summary>
        /// The aggregator carries both directions: incoming selection, close and refresh events,
        /// and outgoing RibbonCommandEvent requests.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = null;
        /// <summary>
        /// Only the three event handlers log, and only on exceptions; the click handlers and
        /// CanExecute methods never write to the log.
        /// </summary>
        private readonly ILogService _logService = null;
        private readonly IDialogService _dialogService = null;
        /// <summary>
        /// Buffer count starts at 4 and interpolation at FilterSimple until a node is selected;
        /// ChangeDeviceNode then overwrites both from the node's Data.
        /// </summary>
        private int _bufferCount = 4;
        private BayerInterpolation _selectedBayerInterpolation = BayerInterpolation.FilterSimple;

        /// <summary>
        /// Null means no device is selected, and every CanExecute below then returns false.
        /// </summary>
        private DeviceNode _deviceNode = null;
        /// <summary>
        /// The three nullable check states begin as null, but the constructor sets them to false;
        /// ChangeDeviceNode then replaces them with the node's stored bool values.
        /// </summary>
        private bool? _noDisplayIsChecked = null;
        private bool? _gridOverlayIsChecked = null;
        private double _gridOverlayRow = 0;
        private double _gridOverlayColumn = 0;
        private bool? _brightnessOverlayIsChecked = null;
        private double _brightnessOverlayOffset = 0;
        private double _brightnessOverlaySize = 0;
        private double _recordFPS = 0;
        private string _recordPath = null;
        #endregion

        #region [Public Property]
        /// <summary>
        /// SetProperty raises PropertyChanged only when the reference actually changes; the
        /// commands built with ObservesProperty on DeviceNode re-query CanExecute on that
        /// notification.
        /// </summary>
        public DeviceNode DeviceNode
        {
            get { return _deviceNode; }
            set { SetProperty(ref _deviceNode, value); }
        }



        public bool? NoDisplayIsChecked
        {
            get { return _noDisplayIsChecked; }
            set { SetProperty(ref _noDisplayIsChecked, value); }
        }

        public bool? GridOverlayIsChecked
        {
            get { return _gridOverlayIsChecked; }
            set { SetProperty(ref _gridOverlayIsChecked, value); }
        }

        public double GridOverlayRow
        {
            get { return _gridOverlayRow; }
            set { SetProperty(ref _gridOverlayRow, value); }
        }

        public double GridOverlayColumn
        {
            get { return _gridOverlayColumn; }
            set { SetProperty(ref _gridOverlayColumn, value); }
        }

        public bool? BrightnessOverlayIsChecked
        {
            get { return _brightnessOverlayIsChecked; }
            set { SetProperty(ref _brightnessOverlayIsChecked, value); }
        }

        public double BrightnessOverlayOffset
        {
            get { return _brightnessOverlayOffset; }
            set { SetProperty(ref _brightnessOverlayOffset, value); }
        }

        public double BrightnessOverlaySize
        {
            get { return _brightnessOverlaySize; }
            set { SetProperty(ref _brightnessOverlaySize, value); }
        }

        public double RecordFPS
        {
            get { return _recordFPS; }
            set { SetProperty(ref _recordFPS, value); }
        }

        public string RecordPath
        {
            get { return _recordPath; }
            set { SetProperty(ref _recordPath, value); }
        }

        public int BufferCount
        {
            get { return _bufferCount; }
            set { SetProperty(ref _bufferCount, value); }
        }

        public BayerInterpolation SelectedBayerInterpolation
        {
            get { return _selectedBayerInterpolation; }
            set { SetProperty(ref _selectedBayerInterpolation, value); }
        }

        /// <summary>
        /// Each getter builds a new DelegateCommand on every read. The info, code, manual, settings
        /// and layout reset commands have no CanExecute, so they stay enabled with no device
        /// selected.
        /// </summary>
        public ICommand InfoClickCommand
        {
            get { return new DelegateCommand(OnInfoClick); }
        }

        public ICommand CodeClickCommand
        {
            get { return new DelegateCommand(OnCodeClick); }
        }

        /// <summary>
        /// Takes its command parameter as a string and passes it to OnManualClick, which opens it
        /// with Process.Start.
        /// </summary>
        public ICommand ManualClickCommand
        {
            get { return new DelegateCommand<string>(OnManualClick); }
        }

        public ICommand SettingsClickCommand
        {
            get { return new DelegateCommand(OnSettingsClick); }
        }

        /// <summary>
        /// Grab and software grab share GrabGroupCanExecute, so they are enabled only while
        /// Data["GrabIsEnable"] is true; GrabStop uses the opposite value.
        /// </summary>
        public ICommand GrabClickCommand
        {
            get { return new DelegateCommand(OnGrabClick, GrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand SWGrabClickCommand
        {
            get { return new DelegateCommand(OnSWGrabClick, GrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand GrabStopClickCommand
        {
            get { return new DelegateCommand(OnGrabStopClick, GrabStopCanExecute).ObservesProperty(() => DeviceNode); }
        }

        /// <summary>
        /// NoDisplay and interpolation use DefaultCanExecute, which enables them for any selected
        /// node that is not in degree mode.
        /// </summary>
        public ICommand NoDisplayClickCommand
        {
            get { return new DelegateCommand(OnNoDisplayClick, DefaultCanExecute).ObservesProperty(() => DeviceNode); }
        }

        /// <summary>
        /// All eight zoom, save and rotate commands share ImageGroupCanExecute.
        /// </summary>
        public ICommand ZoomInClickCommand
        {
            get { return new DelegateCommand(OnZoomInClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand ZoomOutClickCommand
        {
            get { return new DelegateCommand(OnZoomOutClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand ZoomFitClickCommand
        {
            get { return new DelegateCommand(OnZoomFitClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand ZoomOriginClickCommand
        {
            get { return new DelegateCommand(OnZoomOriginClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand DisplaySaveClickCommand
        {
            get { return new DelegateCommand(OnDisplaySaveClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand ReceiveSaveClickCommand
        {
            get { return new DelegateCommand(OnReceiveSaveClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand LeftRotateClickCommand
        {
            get { return new DelegateCommand(OnLeftRotateClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand RightRotateClickCommand
        {
            get { return new DelegateCommand(OnRightRotateClick, ImageGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        /// <summary>
        /// The six overlay commands use OverlayGroupCanExecute, which adds a degree-mode block on
        /// top of the image check.
        /// </summary>
        public ICommand GridOverlayRowChangedCommand
        {
            get { return new DelegateCommand(OnGridOverlayRowChanged, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand GridOverlayColumnChangedCommand
        {
            get { return new DelegateCommand(OnGridOverlayColumnChanged, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand GridOverlayCheckCommand
        {
            get { return new DelegateCommand(OnGridOverlayCheck, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand BrightnessOverlayCheckCommand
        {
            get { return new DelegateCommand(OnBrightnessOverlayCheck, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand BrightnessOverlayOffsetChangedCommand
        {
            get { return new DelegateCommand(OnBrightnessOverlayOffsetChanged, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand BrightnessOverlaySizeChangedCommand
        {
            get { return new DelegateCommand(OnBrightnessOverlaySizeChanged, OverlayGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        /// <summary>
        /// Start and stop use separate rules whose conditions exclude each other; see
        /// RecordCanExecute and RecordStopCanExecute.
        /// </summary>
        public ICommand RecordStartClickCommand
        {
            get { return new DelegateCommand(OnRecordStartClick, RecordCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand RecordStopClickCommand
        {
            get { return new DelegateCommand(OnRecordStopClick, RecordStopCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand RecordFPSChangedCommand
        {
            get { return new DelegateCommand(OnRecordFPSChanged, RecordPropertyCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand RecordSelectFolderClickCommand
        {
            get { return new DelegateCommand(OnRecordSelectFolderClick, RecordPropertyCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand RecordPathChangedCommand
        {
            get { return new DelegateCommand(OnRecordPathChanged, RecordPropertyCanExecute).ObservesProperty(() => DeviceNode); }
        }

        /// <summary>
        /// Buffer count is gated like the grab buttons, so it can be edited only while GrabIsEnable
        /// is true.
        /// </summary>
        public ICommand BufferCountChangedCommand
        {
            get { return new DelegateCommand(OnBufferCountChanged, GrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand InterpolationChangedCommand
        {
            get { return new DelegateCommand(OnInterpolationChanged, DefaultCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand LayoutResetClickCommand
        {
            get { return new DelegateCommand(OnLayoutResetClick); }
        }

        /// <summary>
        /// The polarization commands skip the null and degree checks of the other groups and
        /// instead require IsPolarizationDevice; stop again takes the inverse of GrabIsEnable.
        /// </summary>
        public ICommand PolarizationStopClickCommand
        {
            get { return new DelegateCommand(OnPolarizationStopClick, PolarizationGrabStopCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationDegreeClickCommand
        {
            get { return new DelegateCommand(OnPolarizationDegreeClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationIntensityClickCommand
        {
            get { return new DelegateCommand(OnPolarizationIntensityClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationAopClickCommand
        {
            get { return new DelegateCommand(OnPolarizationAopClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationAopPseudoClickCommand
        {
            get { return new DelegateCommand(OnPolarizationAopPseudoClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationDolpClickCommand
        {
            get { return new DelegateCommand(OnPolarizationDolpClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationRemoveReflectionClickCommand
        {
            get { return new DelegateCommand(OnPolarizationRemoveReflectionClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }

        public ICommand PolarizationDirectionOfPolarizationClickCommand
        {
            get { return new DelegateCommand(OnPolarizationDirectionOfPolarizationClick, PolarizationGrabGroupCanExecute).ObservesProperty(() => DeviceNode); }
        }
        #endregion

        /// <summary>
        /// The three Subscribe calls wire the selection, close and refresh events to the handlers
        /// below. The check states are forced from null to false so bound check boxes start in a
        /// defined state. The manual list is filled here, once.
        /// </summary>
        public RibbonMenuBarViewModel(IEventAggregator eventAggregator, ILogService logService, IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _logService = logService;
            _dialogService = dialogService;

            _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Subscribe(ChangeDeviceNode);
            _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(ClosedDeviceNode);
            _eventAggregator.GetEvent<RefreshDeviceNodeDataEvent>().Subscribe(RefreshDeviceNodeData);
            NoDisplayIsChecked = false;
            GridOverlayIsChecked = false;
            BrightnessOverlayIsChecked = false;

            SetManualItems();
        }

        #region [Manual Item]
        /// <summary>
        /// Filled from the constructor by SetManualItems, which scans the folder only at that
        /// moment.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ManualModel> ManualItems { get; set; } = new System.Collections.ObjectModel.ObservableCollection<ManualModel>();

        private void SetManualItems()
        {
            try
            {
                // This is a fixed install folder. If it is absent, the method returns and leaves
                // the list empty instead of failing.
                string manualFolderPath = @"C:\Program Files\EVNEDOR\solmetorCam\Documentation";

                if (!Directory.Exists(manualFolderPath))
                {
                    return;
                }

                DirectoryInfo manualDirectory = new DirectoryInfo(manualFolderPath);
                // GetFiles with no arguments lists only the top level of the folder, so PDFs in
                // subfolders are not offered.
                FileInfo[] fileInfo = manualDirectory.GetFiles();

                foreach (FileInfo info in fileInfo)
                {
                    // Extension includes the leading dot, and ToLower makes the match
                    // case-insensitive: "Guide.PDF" passes and "notes.txt" is skipped.
                    if (info.Extension.ToLower() != ".pdf")
                    {
                        continue;
                    }

                    // FilePath holds the full path. An exception anywhere in the loop ends it,
                    // keeps the items already added and is caught by the empty catch below.
                    ManualItems.Add(new ManualModel()
                    {
                        // "_"문자는 MenuItem에서 키로 인식하지 않도록 처리
                        Name = "_" + Path.GetFileNameWithoutExtension(info.FullName),
                        Extension = info.Extension,
                        FilePath = info.FullName,
                    });
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region [IEventAggregator]
        /// <summary>
        /// Copies the selected node's stored settings into the bindable properties so the ribbon
        /// shows that device's state. DeviceNode is assigned first, so the commands re-query even
        /// if a later read fails. Each value is unboxed with a direct cast, so a missing key or a
        /// value of another type throws. The catch logs it under the node's name, and every
        /// property after the failing one keeps the previous device's value.
        /// </summary>
        private void ChangeDeviceNode(DeviceNode node)
        {
            try
            {
                // A null node still becomes the selection. The next line then throws on
                // DeviceNode.Data, and the log entry reads "[]" because node?.Name is null.
                DeviceNode = node;
                GridOverlayRow = (double)DeviceNode.Data["GridOverlayRow"];
                GridOverlayColumn = (double)DeviceNode.Data["GridOverlayColumn"];
                GridOverlayIsChecked = (bool)DeviceNode.Data["GridOverlayIsChecked"];
                BrightnessOverlayOffset = (double)DeviceNode.Data["BrightnessOverlayOffset"];
                BrightnessOverlaySize = (double)DeviceNode.Data["BrightnessOverlaySize"];
                BrightnessOverlayIsChecked = (bool)DeviceNode.Data["BrightnessOverlayIsChecked"];
                // The Data key here is IsNoDisplay, not the property's name; OnNoDisplayClick
                // writes back to that same key.
                NoDisplayIsChecked = (bool)DeviceNode.Data["IsNoDisplay"];
                RecordFPS = (double)DeviceNode.Data["RecordFPS"];
                RecordPath = (string)DeviceNode.Data["RecordPath"];
                // BufferCount must be stored as a boxed int. BayerInterpolation must be stored as
                // that enum or its underlying integer type. A boxed long or double would fail
                // these casts.
                BufferCount = (int)DeviceNode.Data["BufferCount"];
                SelectedBayerInterpolation = (BayerInterpolation)DeviceNode.Data["BayerInterpolation"];
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{node?.Name}]", ex);
            }
        }

        /// <summary>
        /// Clears the selection only when the closed name equals the selected node's Name, so
        /// closing any other document leaves the ribbon alone. Setting DeviceNode to null disables
        /// every command gated on a device. The copied values, such as GridOverlayRow, stay as they
        /// were until the next selection.
        /// </summary>
        private void ClosedDeviceNode(string nodeName)
        {
            try
            {
                if (DeviceNode != null)
                {
                    if (DeviceNode.Name == nodeName)
                    {
                        DeviceNode = null;
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{DeviceNode?.Name}]", ex);
            }
        }

        /// <summary>
        /// Re-raises PropertyChanged for DeviceNode without replacing it. SetProperty would skip
        /// the notification for the same reference, so this is how changed flags inside Data, such
        /// as GrabIsEnable or RecordIsEnable, reach the ObservesProperty commands and update which
        /// buttons are enabled. The copied setting values are not reloaded.
        /// </summary>
        private void RefreshDeviceNodeData()
        {
            try
            {
                if (DeviceNode != null)
                {
                    RaisePropertyChanged(nameof(DeviceNode));
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{DeviceNode?.Name}]", ex);
            }
        }
        #endregion

        #region [Command Click Event]
        /// <summary>
        /// Any exception from the dialog service is caught, and the click then does nothing.
        /// </summary>
        private void OnInfoClick()
        {
            try
            {
                _dialogService.ShowDialog(ContentNames.AboutDialogContent);
            }
            catch (Exception)
            {

            }
        }

        private void OnCodeClick()
        {
            try
            {
                // Opens the samples folder through Process.Start. Any failure is caught and
                // ignored, so the click then has no visible effect.
                Process.Start(@"C:\Program Files\EVNEDOR\solmetorCam\Samples");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A null or unopenable path throws inside the try and is ignored.
        /// </summary>
        private void OnManualClick(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception)
            {

            }
        }

        private void OnSettingsClick()
        {
        }

        /// <summary>
        /// Only publishes the request. GrabIsEnable is not changed here, so the buttons change
        /// state only after Data is updated and DeviceNode is re-announced.
        /// </summary>
        private void OnGrabClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ContinuousGrab, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnSWGrabClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.SoftwareGrab, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnGrabStopClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.GrabStop, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnNoDisplayClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                // NoDisplayIsChecked is a bool?. A value of true or false boxes as a plain bool,
                // which the (bool) cast in ChangeDeviceNode reads back. The value is stored before
                // publishing so the receiver finds the new state in Data.
                DeviceNode.Data["IsNoDisplay"] = NoDisplayIsChecked;
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.NoDisplay, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// The zoom, save and rotate handlers send no value: CommandType alone says what to do, and
        /// CommandTarget says which device.
        /// </summary>
        private void OnZoomInClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ZoomIn, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnZoomOutClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ZoomOut, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnZoomFitClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ZoomFit, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnZoomOriginClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ZoomOrigin, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// DisplaySave and ReceiveSave differ only in the CommandType they send.
        /// </summary>
        private void OnDisplaySaveClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.DisplaySave, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnReceiveSaveClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ReceiveSave, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnLeftRotateClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.LeftRotate, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnRightRotateClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.RightRotate, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Stores the row count under the key ChangeDeviceNode reads, before publishing, so the
        /// receiver reads the new value.
        /// </summary>
        private void OnGridOverlayRowChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data["GridOverlayRow"] = GridOverlayRow;
                // Row, column and the check box all publish the same GridControl command. The
                // receiver has to read all three values from Data.
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.GridControl, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnGridOverlayColumnChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data["GridOverlayColumn"] = GridOverlayColumn;
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.GridControl, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnGridOverlayCheck()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data["GridOverlayIsChecked"] = GridOverlayIsChecked;
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.GridControl, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Keeps offset plus size at or below 30 by moving the offset. Example: size 10 and offset
        /// 25 give 10 + 25 - 30 = 5 &gt; 0, so the offset becomes 30 - 10 = 20; a sum of exactly 30
        /// is left alone. If the size alone exceeds 30, the offset becomes negative.
        /// </summary>
        private void OnBrightnessOverlayOffsetChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                if (0 < BrightnessOverlaySize + BrightnessOverlayOffset - 30)
                {
                    // Assigning through the property raises PropertyChanged, so bound controls see
                    // the clamped value.
                    BrightnessOverlayOffset = 30 - BrightnessOverlaySize;
                }

                DeviceNode.Data["BrightnessOverlayOffset"] = BrightnessOverlayOffset;
                // All three brightness handlers publish BrightnessControl, so the receiver reads
                // offset, size and check state from Data.
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.BrightnessControl, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Uses the same bound as the offset handler, but here the size gives way. Example: offset
        /// 12 and size 25 are 7 over, so the size becomes 30 - 12 = 18.
        /// </summary>
        private void OnBrightnessOverlaySizeChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                if (0 < BrightnessOverlaySize + BrightnessOverlayOffset - 30)
                {
                    BrightnessOverlaySize = 30 - BrightnessOverlayOffset;
                }

                DeviceNode.Data["BrightnessOverlaySize"] = BrightnessOverlaySize;
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.BrightnessControl, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnBrightnessOverlayCheck()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data["BrightnessOverlayIsChecked"] = BrightnessOverlayIsChecked;
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.BrightnessControl, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Start and stop only publish. The recording rate and folder travel through Data, where
        /// the change handlers below store them.
        /// </summary>
        private void OnRecordStartClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.RecordStart, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnRecordStopClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.RecordStop, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Stores the value without publishing. nameof(RecordFPS) yields "RecordFPS", the same key
        /// ChangeDeviceNode reads, so the receiver sees the new rate only when it next reads Data.
        /// </summary>
        private void OnRecordFPSChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data[nameof(RecordFPS)] = RecordFPS;
            }
        }

        /// <summary>
        /// A null or empty result from the folder dialog keeps the old RecordPath. Setting
        /// RecordPath here does not touch Data; the value reaches Data when
        /// RecordPathChangedCommand runs OnRecordPathChanged.
        /// </summary>
        private void OnRecordSelectFolderClick()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                string path = FileDialog.OpenFolderBrowserDialog();
                if (!string.IsNullOrEmpty(path))
                {
                    RecordPath = path;
                }
            }
        }

        private void OnRecordPathChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data[nameof(RecordPath)] = RecordPath;
            }
        }

        /// <summary>
        /// Stores only; nameof gives the same "BufferCount" key that is read on selection.
        /// </summary>
        private void OnBufferCountChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data[nameof(BufferCount)] = BufferCount;
            }
        }

        /// <summary>
        /// Writes the enum under "BayerInterpolation", the key ChangeDeviceNode casts back, and
        /// publishes nothing.
        /// </summary>
        private void OnInterpolationChanged()
        {
            // 선택된 DeviceNode에 대해서만 Action 실행
            if (null != DeviceNode)
            {
                DeviceNode.Data["BayerInterpolation"] = SelectedBayerInterpolation;
            }
        }

        /// <summary>
        /// Needs no device: CommandTarget is left unset, and the command has no CanExecute.
        /// </summary>
        private void OnLayoutResetClick()
        {
            _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.LayoutReset });
        }

        /// <summary>
        /// The polarization handlers test IsPolarizationDevice instead of null. A true result also
        /// guarantees that DeviceNode is not null when Name is read.
        /// </summary>
        private void OnPolarizationStopClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationStop, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationDegreeClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationDegree, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationIntensityClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationIntensity, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationAopClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationAop, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationAopPseudoClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationAopPseudo, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationDolpClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationDolp, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationRemoveReflectionClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationRemoveReflection, CommandTarget = DeviceNode.Name });
            }
        }

        private void OnPolarizationDirectionOfPolarizationClick()
        {
            if (IsPolarizationDevice())
            {
                _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.PolarizationDirectionOfPolarization, CommandTarget = DeviceNode.Name });
            }
        }

        /// <summary>
        /// Treats a device as polarization-capable when the eighth character of its Name, at index
        /// 7, is 'P'. A name of seven or fewer characters returns false. A null Name throws inside
        /// the try and returns false through the catch. The result is recomputed from Name on every
        /// call.
        /// </summary>
        private bool IsPolarizationDevice()
        {
            try
            {
                if (DeviceNode != null)
                {
                    if (DeviceNode.Name.Length > 7)
                    {
                        if (DeviceNode.Name[7].Equals('P'))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
        #endregion

        #region [ICommand Can Execute]
        /// <summary>
        /// A missing IsDegreeMode key counts as not in degree mode; only a stored true blocks the
        /// command.
        /// </summary>
        private bool DefaultCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            if (DeviceNode.Data.ContainsKey("IsDegreeMode") && (bool)DeviceNode.Data["IsDegreeMode"] == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when GrabIsEnable exists and is true. GrabStopCanExecute returns the exact
        /// opposite when the key exists, and both return false when it is missing.
        /// </summary>
        private bool GrabGroupCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("GrabIsEnable") && (bool)DeviceNode.Data["GrabIsEnable"];
        }

        private bool GrabStopCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("GrabIsEnable") && (bool)DeviceNode.Data["GrabIsEnable"] == false;
        }

        /// <summary>
        /// Enabled by ImageIsEnable alone, with none of the degree-mode check used by the overlay
        /// group.
        /// </summary>
        private bool ImageGroupCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("ImageIsEnable") && (bool)DeviceNode.Data["ImageIsEnable"];
        }

        /// <summary>
        /// Degree mode wins over ImageIsEnable: with IsDegreeMode true, the overlay controls stay
        /// disabled even when an image is available.
        /// </summary>
        private bool OverlayGroupCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            if (DeviceNode.Data.ContainsKey("IsDegreeMode") && (bool)DeviceNode.Data["IsDegreeMode"] == true)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("ImageIsEnable") && (bool)DeviceNode.Data["ImageIsEnable"];
        }

        /// <summary>
        /// IsPolarizationDevice returns false for a null node, so the Data access below runs only
        /// with a selected node. IsDegreeMode is not consulted here.
        /// </summary>
        private bool PolarizationGrabGroupCanExecute()
        {
            if (IsPolarizationDevice() == false)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("GrabIsEnable") && (bool)DeviceNode.Data["GrabIsEnable"];
        }

        private bool PolarizationGrabStopCanExecute()
        {
            if (IsPolarizationDevice() == false)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("GrabIsEnable") && (bool)DeviceNode.Data["GrabIsEnable"] == false;
        }

        private bool RecordCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            if (DeviceNode.Data.ContainsKey("IsDegreeMode") && (bool)DeviceNode.Data["IsDegreeMode"] == true)
            {
                return false;
            }

            // Record start needs GrabIsEnable false, the same state that enables GrabStop, and
            // RecordIsEnable true. RecordStopCanExecute needs both flags false, so start and stop
            // are never enabled together. An IsDegreeMode of true disables both.
            return DeviceNode.Data.ContainsKey("GrabIsEnable")
                && (bool)DeviceNode.Data["GrabIsEnable"] == false
                && DeviceNode.Data.ContainsKey("RecordIsEnable")
                && (bool)DeviceNode.Data["RecordIsEnable"];
        }

        private bool RecordStopCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            if (DeviceNode.Data.ContainsKey("IsDegreeMode") && (bool)DeviceNode.Data["IsDegreeMode"] == true)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("GrabIsEnable")
                && (bool)DeviceNode.Data["GrabIsEnable"] == false
                && DeviceNode.Data.ContainsKey("RecordIsEnable")
                && (bool)DeviceNode.Data["RecordIsEnable"] == false;
        }

        /// <summary>
        /// The rate, folder and path controls depend only on RecordIsEnable, so they stay editable
        /// while grabbing, when RecordStart itself is disabled.
        /// </summary>
        private bool RecordPropertyCanExecute()
        {
            if (null == DeviceNode)
            {
                return false;
            }

            if (DeviceNode.Data.ContainsKey("IsDegreeMode") && (bool)DeviceNode.Data["IsDegreeMode"] == true)
            {
                return false;
            }

            return DeviceNode.Data.ContainsKey("RecordIsEnable") && (bool)DeviceNode.Data["RecordIsEnable"];
        }
        #endregion
    }
}
