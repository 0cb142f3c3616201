/*
 * Follows the document selected in the layout and keeps its DeviceNode, showing one of two
 * toolbars depending on that node's type. SelectLayoutDocumentEvent sets the node and the
 * toolbars. For a GigE or U3V node it also navigates FeatureViewRegion straight to the device
 * feature view. The device and stream commands navigate FeatureViewRegion with the node passed
 * under "DeviceNode", using the navigation names the module registers. ClosedLayoutDocumentEvent
 * for the same node clears it, hides both toolbars and returns the region to the default view.
 */
using CamGuide.Core.Data;
using CamGuide.Core.Data.Types;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Windows;
using UI.Core.Events;

namespace UI.FeatureView.ViewModels
{
    internal class FeatureMainViewModel : BindableBase
    {
        #region Variable Declaration
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogService _logService;

        /// <summary>
        /// Node of the selected document, passed as the navigation parameter; null before any
        /// selection and after its document closes.
        /// </summary>
        private DeviceNode _deviceNode;
        #endregion

        #region Property Declaration
        private Visibility _gigeu3vToolBar;
        public Visibility GigEU3VToolBar
        {
            get => _gigeu3vToolBar;
            set => SetProperty(ref _gigeu3vToolBar, value);
        }

        private Visibility _cxpToolBar;
        public Visibility CXPToolBar
        {
            get => _cxpToolBar;
            set => SetProperty(ref _cxpToolBar, value);
        }
        #endregion

        #region Command Declaration
        /// <summary>
        /// Each read of a command property builds a new DelegateCommand bound to its handler.
        /// </summary>
        public System.Windows.Input.ICommand GigEU3VDeviceClickCommand
        {
            get => new DelegateCommand(OnGigEU3VDeviceClick);
        }
        public System.Windows.Input.ICommand GigEU3VStreamClickCommand
        {
            get => new DelegateCommand(OnGigEU3VStreamClick);
        }
        public System.Windows.Input.ICommand CXPDeviceClickCommand
        {
            get => new DelegateCommand(OnCXPDeviceClick);
        }
        public System.Windows.Input.ICommand CXPRemoteDeviceClickCommand
        {
            get => new DelegateCommand(OnCXPRemoteDeviceClick);
        }
        public System.Windows.Input.ICommand CXPStreamClickCommand
        {
            get => new DelegateCommand(OnCXPStreamClick);
        }
        #endregion

        #region Constructor
        public FeatureMainViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ILogService logService)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _logService = logService;

            // Both toolbars stay hidden until a device document is selected.
            GigEU3VToolBar = Visibility.Collapsed;
            CXPToolBar = Visibility.Collapsed;

            _eventAggregator.GetEvent<SelectLayoutDocumentEvent>().Subscribe(ChangeDeviceNode);
            _eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(ClosedDeviceNode);
        }
        #endregion

        #region Function
        private void ChangeDeviceNode(DeviceNode node)
        {
            try
            {
                // Nodes are compared by name, so selecting the same document again changes neither
                // the toolbars nor the region.
                if (_deviceNode?.Name == node.Name) return;
                _deviceNode = node;

                // GigE and U3V share one toolbar and open the device view at once; CXP only
                // switches toolbars, and any other type hides both.
                if (_deviceNode.Type == DeviceNodeType.GigEDev
                    || _deviceNode.Type == DeviceNodeType.U3VDev)
                {
                    GigEU3VToolBar = Visibility.Visible;
                    CXPToolBar = Visibility.Collapsed;

                    // Runs after _deviceNode is assigned, because the handler passes that field as
                    // the navigation parameter.
                    OnGigEU3VDeviceClick();
                }
                else if (_deviceNode.Type == DeviceNodeType.CXPDev)
                {
                    GigEU3VToolBar = Visibility.Collapsed;
                    CXPToolBar = Visibility.Visible;
                }
                else
                {
                    GigEU3VToolBar = Visibility.Collapsed;
                    CXPToolBar = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {

            }
        }

        private void ClosedDeviceNode(string nodeName)
        {
            try
            {
                // Close events for documents other than the one shown are ignored.
                if (_deviceNode == null) return;
                if (_deviceNode.Name != nodeName) return;

                _deviceNode = null;
                GigEU3VToolBar = Visibility.Collapsed;
                CXPToolBar = Visibility.Collapsed;

                // Leaves the region on the same default view that the module opens at start-up.
                _regionManager.RequestNavigate("FeatureViewRegion", UI.Constant.RegionName.FeatureMenu.DefaultView);

            }
            catch (Exception)
            {

            }
        }

        private void OnGigEU3VDeviceClick()
        {
            try
            {
                // The target view model reads the node back under this exact key in OnNavigatedTo.
                NavigationParameters param = new NavigationParameters();
                param.Add("DeviceNode", _deviceNode);
                _regionManager.RequestNavigate("FeatureViewRegion", "DeviceFeatureViewContent", param);
            }
            catch (Exception)
            {

            }
        }

        private void OnGigEU3VStreamClick()
        {
            try
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("DeviceNode", _deviceNode);
                _regionManager.RequestNavigate("FeatureViewRegion", "StreamFeatureViewContent", param);
            }
            catch (Exception)
            {

            }
        }

        private void OnCXPDeviceClick()
        {

        }

        private void OnCXPRemoteDeviceClick()
        {

        }

        private void OnCXPStreamClick()
        {

        }
        #endregion
    }
}
