/*
 * Hosts a single display and sends ribbon zoom commands to it. The constructor subscribes two
 * event-aggregator handlers and keeps their tokens. When a layout-close event names this control's
 * device, every token is disposed and the control stops receiving events. A ribbon command is
 * handled only if the DataContext is a DisplayViewControlViewModel not in degree mode and its
 * DeviceName equals the command target. The matching private method then calls one centered zoom
 * operation on _display, and any exception is logged with the device name.
 */
using Prism.Events;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using UI.Core.Events;
using UI.DisplayView.ViewModels;

namespace UI.DisplayView.Views
{
    /// <summary>
    /// DisplayViewControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DisplayViewControl : UserControl
    {
        #region Private Fields
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly ILogService _logService;

        /// <summary>
        /// These tokens are disposed together in OnLayoutClosed; nothing else reads or removes
        /// them.
        /// </summary>
        private List<SubscriptionToken> _tokens = new List<SubscriptionToken>();
        #endregion

        #region Constructors
        public DisplayViewControl(IEventAggregator eventAggregator, ICameraService cameraService, ILogService logService)
        {
            // The display element is created here, before the subscriptions, so no command can
            // reach _display before it exists.
            InitializeComponent();

            // Inject from Prism
            _eventAggregator = eventAggregator;
            _cameraService = cameraService;
            _logService = logService;

            // Event Aggregator
            _tokens.Add(_eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(OnLayoutClosed));
            _tokens.Add(_eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(OnRibbonCommand));
        }
        #endregion

        #region Event Arggregator Event
        // 닫기 버튼 클릭 시
        private void OnLayoutClosed(string deviceName)
        {
            if (DataContext is DisplayViewControlViewModel viewModel)
            {
                // The close event reaches every open control, so only the one whose DeviceName
                // matches drops its subscriptions; a null or other DataContext leaves them in
                // place.
                if (viewModel.DeviceName == deviceName)
                {
                    try
                    {
                        foreach (SubscriptionToken item in _tokens)
                        {
                            // Once disposed, neither handler is called again for this control.
                            item.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Disposal errors are logged with the device name in brackets and not
                        // rethrown to the publisher.
                        _logService.Write(LogType.Error, $"[{viewModel.DeviceName}]", ex);
                    }
                }
            }
        }

        private void OnRibbonCommand(CommandData commandData)
        {
            // With degree mode on, the command is left to DisplaySplitViewControl, which handles
            // exactly that case.
            if (DataContext is DisplayViewControlViewModel viewModel)
            {
                // 동축카메라를 사용할 경우 패스
                if (viewModel.IsDegreeMode == true)
                    return;

                // 해당 카메라로 명령한 명령인지 구분
                if (viewModel.DeviceName == commandData.CommandTarget)
                {
                    // Errors from the zoom methods arrive here unchanged and are logged rather
                    // than passed back to the publisher.
                    try
                    {
                        // 명령에 따른 디스플레이 제어
                        switch (commandData.CommandType)
                        {
                            case CommandType.ZoomIn:
                                this.ZoomIn();
                                break;
                            case CommandType.ZoomOut:
                                this.ZoomOut();
                                break;
                            case CommandType.ZoomFit:
                                this.ZoomFit();
                                break;
                            case CommandType.ZoomOrigin:
                                this.ZoomOrigin();
                                break;
                            // Command types other than the four zoom kinds fall through without
                            // effect.
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{viewModel.DeviceName}]", ex);
                    }
                }
            }
        }
        #endregion

        #region Private Method
        private void ZoomIn()
        {
            try
            {
                _display.CenterZoomIn();
            }
            catch (Exception)
            {
                // The bare throw keeps the stack trace of the _display call for the log entry in
                // OnRibbonCommand.
                throw;
            }
        }

        private void ZoomOut()
        {
            try
            {
                _display.CenterZoomOut();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ZoomFit()
        {
            try
            {
                _display.CenterZoomFit();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as the other zoom methods, calling CenterZoomOrigin on the single display.
        /// </summary>
        private void ZoomOrigin()
        {
            try
            {
                _display.CenterZoomOrigin();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
