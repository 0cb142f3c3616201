using CamGuide.Core.Data;
using CamGuide.Core.Data.Types;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UI.Core.Events;
using velvaLix;

namespace CamGuide.ViewModels
{
    /// <summary>
    /// The device explorer: the cameras that discovery finds, under a GigE and a U3V category. A
    /// double-clicked camera opens in a document; a GigE camera whose configuration is not valid
    /// goes to the ForceIP dialog instead.
    /// </summary>
    public class DeviceViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly IDialogService _dialogService;
        private readonly ILogService _logService;

        private DeviceNode _selectedNode;
        private string _forceIpAddress;

        public ObservableCollection<DeviceNode> Nodes { get; } = new ObservableCollection<DeviceNode>();

        /// <summary>The camera that the ForceIP dialog gives a new address.</summary>
        public DeviceNode SelectedNode
        {
            get { return _selectedNode; }
            set { SetProperty(ref _selectedNode, value); }
        }

        public string ForceIpAddress
        {
            get { return _forceIpAddress; }
            set { SetProperty(ref _forceIpAddress, value); }
        }

        /// <summary>Asks for a new discovery through CameraDiscoveryEvent, which this view model handles.</summary>
        public ICommand RefreshCommand => new DelegateCommand(() => _eventAggregator.GetEvent<CameraDiscoveryEvent>().Publish());

        public ICommand ForceIpCommand => new DelegateCommand(ForceIp);

        public DeviceViewModel(IEventAggregator eventAggregator, ICameraService cameraService, IDialogService dialogService, ILogService logService)
        {
            _eventAggregator = eventAggregator;
            _cameraService = cameraService;
            _dialogService = dialogService;
            _logService = logService;

            _eventAggregator.GetEvent<CameraDiscoveryEvent>().Subscribe(Refresh);
            Refresh();
        }

        /// <summary>
        /// Discovers the cameras again and rebuilds the tree. Each device node is named model_serial
        /// (the polarization check reads the model's eighth character) and carries the serial
        /// number that the views open the camera by.
        /// </summary>
        public void Refresh()
        {
            try
            {
                Nodes.Clear();
                DeviceNode gige = new DeviceNode(DeviceNodeType.GigECategory, "GigE");
                DeviceNode u3v = new DeviceNode(DeviceNodeType.U3VCategory, "U3V");
                foreach (ICameraInfo info in _cameraService.CameraDiscovery())
                {
                    bool isGigE = info.CamInterface == CameraInterface.GigE;
                    DeviceNode node = new DeviceNode(isGigE ? DeviceNodeType.GigEDev : DeviceNodeType.U3VDev, info.ModelName + "_" + info.SerialNumber, info);
                    node.Data["SerialNumber"] = info.SerialNumber;
                    (isGigE ? gige : u3v).Children.Add(node);
                }
                Nodes.Add(gige);
                Nodes.Add(u3v);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, "Camera discovery", ex);
            }
        }

        /// <summary>Opens the device's document, or the ForceIP dialog for a misconfigured GigE camera.</summary>
        public void Open(DeviceNode node)
        {
            if (node.Type != DeviceNodeType.GigEDev && node.Type != DeviceNodeType.U3VDev)
            {
                return;
            }

            if (node.Type == DeviceNodeType.GigEDev && !node.CameraInfo.IsConfigurationValid)
            {
                SelectedNode = node;
                ForceIpAddress = node.CameraInfo.IpAddress;
                _dialogService.ShowDialog(ContentNames.ForceIPDeviceDialogContent);
                return;
            }

            _eventAggregator.GetEvent<AddLayoutDocumentEvent>().Publish(node);
        }

        /// <summary>Gives the selected camera the entered address, then discovers again.</summary>
        private void ForceIp()
        {
            try
            {
                _cameraService.CameraForceIp(SelectedNode.CameraInfo, ForceIpAddress);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{SelectedNode?.Name}] ForceIP", ex);
            }
            Refresh();
        }
    }
}
