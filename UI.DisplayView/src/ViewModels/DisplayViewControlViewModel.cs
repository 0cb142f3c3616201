/*
 * Drives one camera's live view: the device is opened on first navigation, frames arrive through
 * the device's event, a background thread converts them and a 33 ms timer writes them into a WPF
 * bitmap. Frames pass through two lock-guarded slots: the camera callback stores the newest raw
 * frame, the convert thread turns it into Gray8 or BGR and stores the result, and the display,
 * brightness, record and save code read that result. Ribbon commands filtered by device name start
 * and stop grabs, rotate the view, draw overlays, save frames and record video. While navigated
 * away, raw frames go to a queue handed to the next view, and ribbon commands are ignored.
 */
using CamGuide.Core.Data;
using CamGuide.Core.Events;
using CamGuide.Core.Utils;
using velvaLix;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Camera;
using Service.Core.Types.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using UI.Core.Events;

namespace UI.DisplayView.ViewModels
{
    /// <summary>
    /// View model for a single device's display document. Prism creates it with the event
    /// aggregator, camera service and log service; nothing touches the camera until OnNavigatedTo
    /// passes a DeviceNode to Init. Most members read _deviceNode and _solmetorDevice without null
    /// checks, so they expect Init to have run.
    /// </summary>
    internal class DisplayViewControlViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly ILogService _logService;
        /// <summary>
        /// Tokens for the three aggregator subscriptions made in Init; disposing them on close or
        /// exit stops this instance from receiving further ribbon, close and exit events.
        /// </summary>
        private readonly List<SubscriptionToken> _tokens = new List<SubscriptionToken>();
        private DeviceNode _deviceNode;
        private SolmetorDevice _solmetorDevice;
        private WriteableBitmap _imageSource;
        /// <summary>
        /// True while the view is navigated away (set in OnNavigatedFrom). In that state
        /// OnCameraEvent queues every raw frame into _rawImageDegreeQueue instead of replacing
        /// _receiveImage, and OnRibbonCommand ignores all commands.
        /// </summary>
        public bool IsDegreeMode { get; private set; }
        /// <summary>
        /// Reads the node's name directly, so reading it before Init has stored a node throws.
        /// </summary>
        public string DeviceName { get { return _deviceNode.Name; } }             
        /// <summary>
        /// Display surface the UI binds to. CreateWriteableImage replaces it with a black bitmap
        /// sized to the camera's Width and Height on every grab start, and UpdateImage writes
        /// converted frames into it on the dispatcher. Rotation and overlay drawing do nothing
        /// while it is null; SaveDisplayImage throws.
        /// </summary>
        public WriteableBitmap ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }
        /// <summary>
        /// Grid lines and brightness squares drawn over the image, in image pixel coordinates.
        /// DrawGridControl removes only Line items and DrawBrightnessControl only Rectangle items,
        /// so each overlay can be redrawn without disturbing the other.
        /// </summary>
        private ObservableCollection<Shape> _shapeOverlays;
        public ObservableCollection<Shape> ShapeOverlays
        {
            get { return _shapeOverlays; }
            set { SetProperty(ref _shapeOverlays, value); }
        }
        /// <summary>
        /// Labels showing the average brightness of each brightness square. A label is tied to its
        /// square only by having the same TranslateTransform offset, which TimerBrightness_Elapsed
        /// uses to find it again.
        /// </summary>
        private ObservableCollection<System.Windows.Controls.Control> _controlOverlays;
        public ObservableCollection<System.Windows.Controls.Control> ControlOverlays
        {
            get { return _controlOverlays; }
            set { SetProperty(ref _controlOverlays, value); }
        }
        /// <summary>
        /// Rotation applied to the displayed image; replaced by a new group holding one
        /// RotateTransform each time the view is rotated.
        /// </summary>
        private TransformGroup _layoutTransformGroup;
        public TransformGroup LayoutTransformGroup
        {
            get { return _layoutTransformGroup; }
            set { SetProperty(ref _layoutTransformGroup, value); }
        }       
        /// <summary>
        /// Newest raw frame from the camera callback, overwritten by each new frame so the convert
        /// thread only sees the latest one; guarded by _receiveLock and cleared at each grab start.
        /// </summary>
        private RawImage _receiveImage;
        /// <summary>
        /// Newest frame converted for display (Gray8 or 3-byte BGR), written by the convert thread
        /// under _convertLock and read by the display, brightness, record and save code.
        /// </summary>
        private RawImage _receiveConvertImage;
        /// <summary>
        /// Receives every raw frame while IsDegreeMode is true; the queue instance itself is handed
        /// to the next view through the navigation parameters. Nothing in this class dequeues from
        /// it.
        /// </summary>
        private readonly ConcurrentQueue<RawImage> _rawImageDegreeQueue = new ConcurrentQueue<RawImage>();       
        /// <summary>
        /// _receiveLock guards _receiveImage and _convertLock guards _receiveConvertImage; each
        /// lock is held only for the reference swap, never while converting or drawing.
        /// </summary>
        private readonly object _receiveLock = new object();
        private readonly object _convertLock = new object();
        /// <summary>
        /// Copied from the node's IsNoDisplay flag by NoDisplay. While true, the convert loop skips
        /// its work and the display tick returns at once, so recording and the brightness labels
        /// keep reusing the last converted frame.
        /// </summary>
        private bool _isNoDisplay;
        /// <summary>
        /// Accumulated rotation in degrees, kept between -270 and 270 by the two rotate methods.
        /// </summary>
        private int _rotate = 0;  
        private string _frameInfo;
        public string FrameInfo
        {
            get { return _frameInfo; }
            set { SetProperty(ref _frameInfo, value); }
        }
        /// <summary>
        /// Polls the device statistics every 100 ms from Init onward to refresh FrameInfo, whether
        /// or not a grab is running.
        /// </summary>
        private System.Timers.Timer _timerFrameInfo;
        /// <summary>
        /// Polarization output requested by the last grab; GetPixelFormat reads it, so each grab
        /// method sets it before CreateWriteableImage. Reset to None on navigating away.
        /// </summary>
        private PolarizedImageProcessingMode _polarizedImageProcessingMode;        
        /// <summary>
        /// Updates the brightness labels every 100 ms and runs only while the brightness overlay is
        /// drawn; _displayTimer below pushes converted frames to the bitmap roughly every 33 ms
        /// during a grab.
        /// </summary>
        private System.Timers.Timer _timerBrightness;
        private System.Timers.Timer _displayTimer;
        /// <summary>
        /// Stop signal for the record thread: set by RecordStop, reset by RecordStart before a new
        /// thread starts.
        /// </summary>
        private readonly AutoResetEvent _recordResetEvent = new AutoResetEvent(false);
        private Thread _recordImageThread;
        /// <summary>
        /// Stop signal for the convert thread: set by GrabStop and the close and exit handlers;
        /// only GrabStop resets it afterwards.
        /// </summary>
        private readonly AutoResetEvent _convertResetEvent = new AutoResetEvent(false);
        private Thread _convertThread;
        /// <summary>
        /// Counts display ticks that got past the no-display check; a full garbage collection runs
        /// whenever it is a multiple of 1000.
        /// </summary>
        private uint _displayCount = 0;
        /// <summary>
        /// Only stores the services and creates empty overlay collections; the device is opened
        /// later in Init, once navigation supplies a node.
        /// </summary>
        public DisplayViewControlViewModel(IEventAggregator eventAggregator, ICameraService cameraService, ILogService logService)
        {
            _eventAggregator = eventAggregator;          
            _cameraService = cameraService;
            _logService = logService;
            ShapeOverlays = new ObservableCollection<Shape>();
            ControlOverlays = new ObservableCollection<System.Windows.Controls.Control>();
        }       
        /// <summary>
        /// Opens the camera named by the node's SerialNumber, looks up the opened device in the
        /// service's SolmetorDevices map by the same key and hooks its CameraEvent. It then
        /// subscribes to close, ribbon and exit events and creates the three timers, starting only
        /// the frame-info timer. Any failure publishes CloseLayoutDocumentEvent with the device
        /// name and logs the error.
        /// </summary>
        private void Init(DeviceNode deviceNode)
        {
            try
            {                
                _deviceNode = deviceNode;
                _cameraService.CameraOpen(_deviceNode.Data["SerialNumber"].ToString());
                _solmetorDevice = _cameraService.SolmetorDevices[_deviceNode.Data["SerialNumber"].ToString()];
                // Frames, link errors and device errors reach this view only through this handler.
                _solmetorDevice.CameraEvent += OnCameraEvent;
                // Both filters take only this device's exact name, so a device whose name contains
                // this one is not handled here.
                _tokens.Add(_eventAggregator.GetEvent<ClosedLayoutDocumentEvent>().Subscribe(OnLayoutClosed, filter => { return filter == _deviceNode.Name; }));
                _tokens.Add(_eventAggregator.GetEvent<RibbonCommandEvent>().Subscribe(OnRibbonCommand, filter => { return filter.CommandTarget == _deviceNode.Name; }));
                // The exit subscription has no filter, so every open display view reacts to it.
                _tokens.Add(_eventAggregator.GetEvent<ExitApplicationEvent>().Subscribe(OnExitApplication));
                _logService.Write(LogType.Info, "Open : " + _deviceNode.Name);               
                _timerFrameInfo = new System.Timers.Timer();
                _timerFrameInfo.Interval = 100;
                _timerFrameInfo.Elapsed += TimerFrameInfo_Elapsed;
                _timerFrameInfo.Start();               
                _timerBrightness = new System.Timers.Timer();
                _timerBrightness.Interval = 100;
                _timerBrightness.Elapsed += TimerBrightness_Elapsed;           
                // Created stopped; the grab methods start it after GrabStart, because each tick
                // restarts it only while the device reports a grab in progress.
                _displayTimer = new System.Timers.Timer();
                _displayTimer.Interval = 33;
                _displayTimer.Elapsed += DisplayTimer_Elapsed;                   
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<CloseLayoutDocumentEvent>().Publish(_deviceNode.Name);
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        /// <summary>
        /// Returns true when the device name has at least eight characters and the eighth is 'P';
        /// shorter names, or any exception, give false. The result selects the polarization path in
        /// ConvertImage and GetPixelFormat and, in ContinuousGrab and SoftwareGrab, whether a
        /// polarization image is created.
        /// </summary>
        private bool IsPolarizationDevice()
        {
            try
            {
                if (_deviceNode.Name.Length > 7)
                {
                    if (_deviceNode.Name[7].Equals('P'))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the status line from the device's block count, acquisition rate, bandwidth, error
        /// count and last error. It runs on a thread-pool thread, so FrameInfo's change
        /// notification is raised off the UI thread. Bandwidth is divided by 1,000,000 and shown
        /// with two decimals next to the Mbps label, e.g. 125,000,000 shows as 125.00. Exceptions
        /// are swallowed, leaving the previous text in place.
        /// </summary>
        private void TimerFrameInfo_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ulong count = _solmetorDevice.GetBlockCount();
                double fps = _solmetorDevice.GetAcquisitionRate();
                double bandwidth = _solmetorDevice.GetBandwidth() / 1000000;
                ulong errorCount = _solmetorDevice.GetErrorCount();
                string lastError = _solmetorDevice.GetLastError();
                FrameInfo = string.Format(string.Format("Count: {0}   Fps: {1:F2}   Bandwidth: {2:F2}Mbps   ErrorCount: {3} LastError: {4}", count, fps, bandwidth, errorCount, lastError));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handles device notifications. For a new frame it stores or queues the raw image, then
        /// uses the AcquisitionMode parameter to keep the grab going: it fires the next software
        /// trigger, or stops the grab once a single frame or the requested number of frames has
        /// arrived. A disconnect is logged and asks for this device's document to close; an error
        /// logs the message carried in the event data. Exceptions are logged, not rethrown.
        /// </summary>
        private void OnCameraEvent(object sender, CameraEventArgs e)
        {
            try
            {
                switch (e.Event)
                {
                    case CameraEventType.NewImage:
                        if (_solmetorDevice.ReceiveImageType == ReceiveImageType.RawImage)
                        {
                            var image = _solmetorDevice.GetImage() as RawImage;
                            // In degree mode every frame is kept, in order, for the next view;
                            // otherwise only the newest frame matters, so it simply replaces the
                            // previous one.
                            if (IsDegreeMode)
                            {
                                _rawImageDegreeQueue.Enqueue(image);
                            }
                            else
                            {
                                lock (_receiveLock)
                                {
                                    _receiveImage = image;
                                }
                            }
                        }
                        else if (_solmetorDevice.ReceiveImageType == ReceiveImageType.Bitmap)
                        {
                            // In Bitmap mode the image is fetched and discarded. This view only
                            // keeps frames received as RawImage.
                            _solmetorDevice.GetImage();
                        }
                        // The acquisition-mode checks run after every received frame, including
                        // discarded Bitmap frames.
                        var acquisitionMode = (_solmetorDevice.Parameters.GetParamNode("AcquisitionMode") as IEnumParam).EnumStrValue;
                        if (acquisitionMode == "Continuous")
                        {
                            // With a software trigger in continuous mode each received frame fires
                            // the next trigger, so the single trigger sent by SoftwareGrab starts
                            // a chain that runs until the grab stops.
                            if (_solmetorDevice.GrabMode == GrabMode.SoftwareTrigger)
                            {
                                (_solmetorDevice.Parameters.GetParamNode("TriggerSoftware") as ICommandParam).Execute();
                            }
                        }
                        else if (acquisitionMode == "SingleFrame")
                        {
                            // GrabStop joins the convert thread and changes bindable state, so it
                            // is queued to the WPF dispatcher and runs on the UI thread rather
                            // than inside this handler; with no Application, nothing is stopped.
                            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    GrabStop();

                                }
                                catch (Exception ex)
                                {
                                    _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                                }
                            }));
                        }
                        else if (acquisitionMode == "MultiFrame")
                        {
                            // Stops once received blocks plus failed blocks reach
                            // AcquisitionFrameCount; with a count of 10, nine blocks and one error
                            // stop the grab. Below that count a software-triggered grab fires the
                            // next trigger.
                            if ((_solmetorDevice.StreamParameters.GetParamNode("BlockCount") as IIntParam).IntValue + (_solmetorDevice.StreamParameters.GetParamNode("ErrorCount") as IIntParam).IntValue
                                >= (_solmetorDevice.Parameters.GetParamNode("AcquisitionFrameCount") as IIntParam).IntValue)
                            {
                                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        GrabStop();
                                    }
                                    catch (Exception ex)
                                    {
                                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                                    }
                                }));
                            }
                            else if (_solmetorDevice.GrabMode == GrabMode.SoftwareTrigger)
                            {
                                (_solmetorDevice.Parameters.GetParamNode("TriggerSoftware") as ICommandParam).Execute();
                            }                          
                        }
                        break;
                    // Publishes the close request with this device's name; this class's own
                    // teardown happens in OnLayoutClosed, which listens to
                    // ClosedLayoutDocumentEvent.
                    case CameraEventType.Disconnected:
                        _logService.Write(LogType.Error, "Link Error : " + _deviceNode.Name);
                        _eventAggregator.GetEvent<CloseLayoutDocumentEvent>().Publish(_deviceNode.Name);
                        break;
                    case CameraEventType.Error:
                        // A payload that is not a string gives a null message.
                        string message = e.Data as string;
                        _logService.Write(LogType.Error, message);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);                
            }
        }
        /// <summary>
        /// Background loop started by each grab method. Every pass waits up to 10 ms for
        /// _convertResetEvent and exits when it is signalled; otherwise, while a grab runs, display
        /// is enabled and a raw frame exists, it converts the newest raw frame to the display
        /// format and publishes it in _receiveConvertImage. A failed conversion is logged and the
        /// loop carries on.
        /// </summary>
        private void ConvertImage()
        {
            try
            {
                while (true)
                {
                    // The 10 ms wait doubles as the idle poll interval when the checks below skip
                    // a pass.
                    if (_convertResetEvent.WaitOne(10)) break;
                    try
                    {
                        if (_solmetorDevice.IsGrabStarted == false) continue;
                        if (_isNoDisplay) continue;
                        // This null test is only a quick skip; the frame actually used is the one
                        // read under the lock below.
                        if (_receiveImage is null) continue;

                        // Holding the lock only to copy the reference lets the camera callback
                        // keep replacing _receiveImage while this frame converts.
                        RawImage image = null;
                        lock (_receiveLock)
                        {
                            image = _receiveImage;
                        }
                        Stopwatch convertWatch = new Stopwatch();
                        convertWatch.Start();
                        RawImage convertImage = null;
                        // Polarization devices are recognised by name before the pixel format is
                        // looked at: the frame is turned into 8-bit mono first and then processed
                        // by the camera service with the polarization image set up by the grab
                        // method.
                        if (IsPolarizationDevice())
                        {
                            var monoImage = SolmetorUtil.MonoToGray8(image);
                            convertImage = _cameraService.MonoToPolarization(_deviceNode.Data["SerialNumber"].ToString(), monoImage);

                        }
                        else if (image.PixelFormat.Contains("Mono"))
                        {
                            // Formats are matched by substring, so Mono8, Mono12 and Mono12Packed
                            // all take this branch and every Bayer variant the next one; each
                            // branch yields Gray8 or BGR data to match what GetPixelFormat chose
                            // for the bitmap.
                            convertImage = SolmetorUtil.MonoToGray8(image);
                        }
                        else if (image.PixelFormat.Contains("Bayer"))
                        {
                            // The interpolation is read from the node on every frame, so a change
                            // takes effect on the next conversion; the stored value must be a
                            // boxed BayerInterpolation.
                            convertImage = SolmetorUtil.BayerToBGR(image, (BayerInterpolation)_deviceNode.Data["BayerInterpolation"]);
                        }
                        else if (image.PixelFormat.Contains("RGB"))
                        {
                            convertImage = SolmetorUtil.RGBToBGR(image);
                        }
                        else if (image.PixelFormat.Contains("BGR"))
                        {
                            // Already in the display's Bgr24 order.
                            convertImage = image;
                        }
                        else if (image.PixelFormat.Contains("YUV422Packed"))
                        {
                            convertImage = SolmetorUtil.YUV422PackedToBGR(image);
                        }
                        else
                        {
                            // An unrecognised format is logged by the catch below and met again on
                            // the next pass, so it is reported once per pass.
                            throw new Exception("Invalid PixelFormat");
                        }
                        lock (_convertLock)
                        {
                            _receiveConvertImage = convertImage;
                        }

                        convertWatch.Stop();
                        // Pads conversion time to 33 ms: a 12 ms conversion sleeps 21 ms, one of
                        // 33 ms or more does not sleep. The 10 ms wait at the top of the loop
                        // comes on top of this, so a converting pass takes about 43 ms or more.
                        if (convertWatch.ElapsedMilliseconds < 33) System.Threading.Thread.Sleep(33 - Convert.ToInt32(convertWatch.ElapsedMilliseconds));
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}] : Convert Failed", ex, true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        /// <summary>
        /// Timer tick that pushes the newest converted frame to the bitmap. It stops the timer
        /// while it works, so ticks cannot overlap, then sets the next interval to what is left of
        /// a 33 ms period and restarts only while the grab is running, so the display loop also
        /// ends on its own when the device stops grabbing.
        /// </summary>
        private void DisplayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // In no-display mode the tick returns before stopping the timer, so the timer keeps
            // firing at its last interval and each tick does nothing.
            if (_isNoDisplay) return;
            try
            {
                _displayTimer.Stop();
                Stopwatch displayWatch = new Stopwatch();
                displayWatch.Start();
                // Forces a full collection with finalizers on the first tick that gets this far
                // and on every 1000th after it, about every 33 seconds at the nominal rate.
                if (_displayCount % 1000 == 0)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                if (_receiveConvertImage != null)
                {
                    UpdateImage();
                }
                displayWatch.Stop();
                // Keeps the period near 33 ms: a tick that took 10 ms schedules the next in 23 ms,
                // one that took 33 ms or more in 1 ms.
                if (displayWatch.ElapsedMilliseconds >= 33) _displayTimer.Interval = 1;
                else _displayTimer.Interval = 33 - Convert.ToInt32(displayWatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
            finally
            {
                // Restarting only during a grab lets the display loop die out when the grab ends.
                if (_solmetorDevice.IsGrabStarted)
                    _displayTimer.Start();
            }
            _displayCount++;
        }
        /// <summary>
        /// Queues a write of the converted frame into ImageSource on the UI thread. The frame is
        /// read under _convertLock when the queued action runs, not when it is queued, so it is the
        /// newest frame at that moment. The frame's width, height and stride must fit the bitmap
        /// built by CreateWriteableImage and its bytes per pixel match that bitmap's format;
        /// otherwise WritePixels throws and the error is logged inside the action.
        /// </summary>
        private void UpdateImage()
        {
            try
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // A null bitmap, before CreateWriteableImage's queued action has run,
                        // skips the write.
                        if (ImageSource is not null)
                        {
                            RawImage image = null;
                            lock (_convertLock)
                            {
                                image = _receiveConvertImage;
                            }
                            ImageSource.WritePixels(new System.Windows.Int32Rect(0, 0, image.Width, image.Height), image.RawImageData, image.Step, 0);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                    }
                }));
            }
            catch (Exception)
            {
                throw;
            }
        }        
        /// <summary>
        /// Tears the view down when its layout document closes: ends the convert thread, stops all
        /// timers, stops the grab and any recording, closes the camera and drops every aggregator
        /// subscription. It then writes the node's enable flags back to their closed-device values:
        /// grab and record enabled, image and receive-save disabled, display on.
        /// </summary>
        private void OnLayoutClosed(string deviceName)
        {
            try
            {
                // Signalled and joined first, so the convert loop has exited before the device is
                // stopped and closed.
                _convertResetEvent.Set();
                _convertThread?.Join();
                _timerFrameInfo.Stop();
                _timerBrightness.Stop();
                _displayTimer.Stop();
                _solmetorDevice?.GrabStop();
                RecordStop();
                _cameraService.CameraClose(_deviceNode.Data["SerialNumber"].ToString());
                foreach (SubscriptionToken token in _tokens)
                {
                    token.Dispose();
                }
                // These writes go straight to Data, so unlike UpdateDeviceNodeData they publish no
                // RefreshDeviceNodeDataEvent.
                _deviceNode.Data["GrabIsEnable"] = true;
                _deviceNode.Data["ImageIsEnable"] = false;
                _deviceNode.Data["ReceiveImageIsEnable"] = false;
                _deviceNode.Data["RecordIsEnable"] = true;
                _deviceNode.Data["IsNoDisplay"] = false;
                _logService.Write(LogType.Info, "Close : " + _deviceNode.Name);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        /// <summary>
        /// On application exit, ends the convert thread, stops the three timers and drops the
        /// aggregator subscriptions; exceptions are logged.
        /// </summary>
        private void OnExitApplication()
        {
            try
            {
                _convertResetEvent.Set();
                _convertThread?.Join();
                _timerFrameInfo.Stop();
                _timerBrightness.Stop();
                _displayTimer.Stop();
                foreach (SubscriptionToken token in _tokens)
                {
                    token.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        /// <summary>
        /// Entry point for ribbon commands addressed to this device; in degree mode every command
        /// is ignored. The handlers below rethrow their exceptions unchanged, so any failure in a
        /// command ends up logged by this method's catch. Command types not listed do nothing.
        /// </summary>
        private void OnRibbonCommand(CommandData commandData)
        {
            try
            {
                if (IsDegreeMode) return;
                switch (commandData.CommandType)
                {
                    case CommandType.ContinuousGrab:
                        ContinuousGrab();
                        break;
                    case CommandType.SoftwareGrab:
                        SoftwareGrab();
                        break;
                    case CommandType.GrabStop:
                        GrabStop();
                        break;
                    case CommandType.NoDisplay:
                        // NoDisplay changes nothing by itself; it copies whatever IsNoDisplay
                        // value the node holds when the command arrives.
                        NoDisplay();
                        break;
                    case CommandType.DisplaySave:
                        SaveDisplayImage();
                        break;
                    case CommandType.ReceiveSave:
                        SaveReceiveImage();
                        break;
                    case CommandType.LeftRotate:
                        LeftRotateImage();
                        break;
                    case CommandType.RightRotate:
                        RightRotateImage();
                        break;
                    case CommandType.GridControl:
                        DrawGridControl();
                        break;
                    case CommandType.BrightnessControl:
                        DrawBrightnessControl();
                        break;
                    case CommandType.RecordStart:
                        RecordStart();
                        break;
                    case CommandType.RecordStop:
                        RecordStop();
                        break;                    
                    case CommandType.PolarizationIntensity:
                        PolarizationIntensityGrab();
                        break;
                    case CommandType.PolarizationAop:
                        PolarizationAopGrab();
                        break;
                    case CommandType.PolarizationAopPseudo:
                        PolarizationAopPseudoGrab();
                        break;
                    case CommandType.PolarizationDolp:
                        PolarizationDolpGrab();
                        break;
                    case CommandType.PolarizationRemoveReflection:
                        PolarizationRemoveReflectionGrab();
                        break;
                    case CommandType.PolarizationDirectionOfPolarization:
                        PolarizationDirectionOfPolarizationGrab();
                        break;
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);                
            }
        }
        /// <summary>
        /// Reads Width, Height and PixelFormat from the device on the calling thread, then queues
        /// the bitmap work to the UI thread: a black WriteableBitmap of that size, in the format
        /// from GetPixelFormat, replaces ImageSource, the node is marked as having an image, and
        /// both overlays are redrawn for the new size. Because the work is queued, the bitmap may
        /// not exist yet when the caller goes on to start the grab.
        /// </summary>
        private void CreateWriteableImage()
        {
            try
            {                
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                PixelFormat pixelFormat = GetPixelFormat((_solmetorDevice.Parameters.GetParamNode("PixelFormat") as IEnumParam).EnumStrValue);                
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ImageSource = null;
                        var disp = new WriteableBitmap(width, height, 96, 96, pixelFormat, null);
                        // Stride is rounded up to whole bytes: 1920 pixels of Gray8 give 1920
                        // bytes, of Bgr24 (1920 * 24 + 7) / 8 = 5760. The zero-filled buffer of
                        // stride times height paints the bitmap black.
                        int rowBytes = (width * pixelFormat.BitsPerPixel + 7) / 8;
                        var black = new byte[rowBytes * height];
                        disp.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), black, rowBytes, 0);
                        ImageSource = disp;
                        UpdateDeviceNodeData("ImageIsEnable", true);
                        // Both overlays are redrawn here because they read the camera size and do
                        // nothing while ImageSource is null.
                        DrawGridControl();
                        DrawBrightnessControl();
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                    }
                }));                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Maps a camera pixel-format name to the WPF format of the converted frame. On a
        /// polarization device the AopPseudoProc and DirectionOfPolarizationProc modes give Bgr24
        /// whatever the camera format; otherwise mono names give Gray8, Bayer, YUV, RGB and BGR
        /// names give Bgr24, and any name not listed falls back to Gray8.
        /// </summary>
        private PixelFormat GetPixelFormat(string pixelFormat)
        { 
            try
            {
                PixelFormat result = PixelFormats.Gray8;
                if (IsPolarizationDevice())
                {
                    if (_polarizedImageProcessingMode == PolarizedImageProcessingMode.AopPseudoProc || _polarizedImageProcessingMode == PolarizedImageProcessingMode.DirectionOfPolarizationProc)
                    {
                        return PixelFormats.Bgr24;
                    }
                }

                switch (pixelFormat)
                {
                    case "Mono8":
                    case "Mono10":
                    case "Mono12":
                    case "Mono10Packed":
                    case "Mono12Packed":
                        result = PixelFormats.Gray8;
                        break;
                    case "YUV422Packed":                   
                    case "BayerBG8":
                    case "BayerGB8":
                    case "BayerGR8":
                    case "BayerRG8":
                    case "BayerBG10":
                    case "BayerBG12":
                    case "BayerGB10":
                    case "BayerGB12":
                    case "BayerGR10":
                    case "BayerGR12":
                    case "BayerRG10":
                    case "BayerRG12":
                    case "BayerBG10Packed":
                    case "BayerBG12Packed":
                    case "BayerGB10Packed":
                    case "BayerGB12Packed":
                    case "BayerGR10Packed":
                    case "BayerGR12Packed":
                    case "BayerRG10Packed":
                    case "BayerRG12Packed":
                    case "RGB8Packed":
                    case "BGR8Packed":
                    case "RGB8":
                    case "BGR8":
                        result = PixelFormats.Bgr24;
                        break;
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Picks a WPF format from a channel count: 3 gives Bgr24, while 1 and any other count give
        /// Gray8.
        /// </summary>
        private PixelFormat GetPixelFormat(int channel)
        {
            try
            {
                PixelFormat result = PixelFormats.Gray8;
                switch (channel)
                {
                    case 1:
                        result = PixelFormats.Gray8;
                        break;
                    case 3:
                        result = PixelFormats.Bgr24;
                        break;
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }            
        }
        /// <summary>
        /// Chooses the save dialog filter for a raw frame: 8-bit mono, Bayer, RGB and BGR formats
        /// get the image filter and are encoded as a picture, while deeper, packed and YUV formats
        /// get the raw filter and are written as bytes. Any unlisted format gives the empty string.
        /// </summary>
        private string GetFilterString(string pixelFormat)
        {
            try
            {
                switch (pixelFormat)
                {
                    case "Mono8":
                    case "BayerBG8":
                    case "BayerGB8":
                    case "BayerGR8":
                    case "BayerRG8":
                    case "RGB8Packed":
                    case "BGR8Packed":
                    case "RGB8":
                    case "BGR8":
                        return FileDialog.ImageFilter;
                    case "Mono10":
                    case "Mono12":
                    case "Mono10Packed":
                    case "Mono12Packed":
                    case "YUV422Packed":
                    case "BayerBG10":
                    case "BayerBG12":
                    case "BayerGB10":
                    case "BayerGB12":
                    case "BayerGR10":
                    case "BayerGR12":
                    case "BayerRG10":
                    case "BayerRG12":
                    case "BayerBG10Packed":
                    case "BayerBG12Packed":
                    case "BayerGB10Packed":
                    case "BayerGB12Packed":
                    case "BayerGR10Packed":
                    case "BayerGR12Packed":
                    case "BayerRG10Packed":
                    case "BayerRG12Packed":
                        return FileDialog.RawFilter;
                    default:
                        return string.Empty;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Empties both frame slots, each under its own lock, so a new grab does not convert or
        /// show a frame left from the previous one, which may differ in size or format.
        /// </summary>
        private void ClearImageData()
        {
            try
            {
                lock (_receiveLock)
                {
                    _receiveImage = null;
                }
                lock (_convertLock)
                {
                    _receiveConvertImage = null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Starts free-running acquisition. Frames are cleared and, on a polarization device, mode
        /// None and a polarization image of the camera size are set up before the display bitmap is
        /// made; the device is then configured and started; the convert thread and display timer
        /// come last, because both only work while the device reports a grab in progress. Finally
        /// the node's grab command is disabled.
        /// </summary>
        private void ContinuousGrab()
        {
            try
            {
                ClearImageData();                
                if (IsPolarizationDevice())
                {                    
                    _polarizedImageProcessingMode = PolarizedImageProcessingMode.None;
                    int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                    int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                    _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                }
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                // BufferCount comes from the node and must convert to a uint; a negative or
                // non-numeric value throws before GrabStart.
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();  
                // A new thread is created on every start; GrabStop joins the previous one and
                // resets _convertResetEvent, so the new loop does not see a stale stop signal.
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Starts acquisition in software-trigger mode with the same setup order as ContinuousGrab,
        /// then waits 80 ms and fires one TriggerSoftware command. Further triggers are fired from
        /// OnCameraEvent after each received frame, depending on AcquisitionMode.
        /// </summary>
        private void SoftwareGrab()
        {
            try
            {
                ClearImageData();
                if (IsPolarizationDevice())
                {
                    _polarizedImageProcessingMode = PolarizedImageProcessingMode.None;
                    int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                    int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                    _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                }
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.SoftwareTrigger;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                Thread.Sleep(80);
                (_solmetorDevice.Parameters.GetParamNode("TriggerSoftware") as ICommandParam).Execute(); 
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Stops acquisition, ends the convert thread and display timer, re-enables the node's grab
        /// command and, for a software-trigger grab, sets the device's TriggerMode back to Off.
        /// Called from the ribbon and, through the dispatcher, from OnCameraEvent when a single- or
        /// multi-frame acquisition completes.
        /// </summary>
        private void GrabStop()
        {
            try
            {
                _solmetorDevice.GrabStop();
                _convertResetEvent.Set();
                _convertThread?.Join();
                // With no convert thread left to take it, the Set would stay and end the next
                // grab's convert thread at once.
                _convertResetEvent.Reset();
                _displayTimer.Stop();
                UpdateDeviceNodeData("GrabIsEnable", true);
                // Stopping the grab also ends any recording (the record thread before the video
                // writer) and re-enables recording.
                RecordStop();
                // GrabMode still holds the mode of the grab just stopped, since only the grab
                // methods change it.
                if (_solmetorDevice.GrabMode == GrabMode.SoftwareTrigger)
                {                    
                    (_solmetorDevice.Parameters.GetParamNode("TriggerMode") as IEnumParam).EnumStrValue = "Off";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void NoDisplay()
        {
            try
            {
                // The cast needs IsNoDisplay to hold a boxed bool; anything else throws
                // InvalidCastException, which OnRibbonCommand logs.
                _isNoDisplay = (bool)_deviceNode.Data["IsNoDisplay"];
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Saves what is currently shown. The bitmap is cloned before the dialog opens, so frames
        /// written while the user picks a file do not change the saved picture; a cancelled dialog
        /// or empty path saves nothing. With no bitmap yet the clone throws and OnRibbonCommand
        /// logs it.
        /// </summary>
        private void SaveDisplayImage()
        {
            try
            {
                WriteableBitmap image = ImageSource.Clone();
                string saveFilePath = FileDialog.SaveFileDialog(FileDialog.ImageFilter);
                if (!string.IsNullOrEmpty(saveFilePath))
                {
                    SaveWriteableBitmapToFile(image, saveFilePath);
                }
            }
            catch (Exception)
            {
                throw;
            }            
        }
        /// <summary>
        /// Saves the newest raw frame rather than the displayed one, read under _receiveLock; with
        /// no frame yet it throws, and OnRibbonCommand logs it. The filter returned for the frame's
        /// format decides whether it is encoded as a picture or written as raw bytes.
        /// </summary>
        private void SaveReceiveImage()
        {
            try
            {
                RawImage image = null;
                lock (_receiveLock)
                {
                    image = _receiveImage;
                }
                if (image == null)
                {
                    throw new Exception("이미지가 존재하지 않습니다.");      
                }
                string filters = GetFilterString(image.PixelFormat);
                // A format for which GetFilterString returns empty saves nothing.
                if (filters == FileDialog.ImageFilter)
                {                    
                    // 8-bit formats are saved as an image built from the raw frame, RGB reordered
                    // to BGR as for display. Its channel count picks Gray8 or Bgr24.
                    image = SolmetorUtil.RGBToBGR(image);
                    WriteableBitmap saveBitmap = new WriteableBitmap(image.Width, image.Height, 96, 96, GetPixelFormat(image.Channels), null);
                    saveBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, image.Width, image.Height), image.RawImageData, image.Step, 0);
                    string saveFilePath = FileDialog.SaveFileDialog(filters);
                    if (!string.IsNullOrEmpty(saveFilePath))
                    {                     
                        SaveWriteableBitmapToFile(saveBitmap, saveFilePath);
                    }
                }
                else if (filters == FileDialog.RawFilter)
                {
                    string saveFilePath = FileDialog.SaveFileDialog(filters);
                    if (!string.IsNullOrEmpty(saveFilePath))
                    {
                        using (FileStream fs = new FileStream(saveFilePath, FileMode.Create, FileAccess.Write))
                        {
                            // Writes BufferSize bytes straight from RawImageData with no header,
                            // so width, height and format are not stored in the file.
                            fs.Write(image.RawImageData, 0, image.BufferSize);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Turns the view 90 degrees anticlockwise around the bitmap centre. _rotate steps 0, -90,
        /// -180, -270 and wraps from -360 back to 0; mixed with right turns it stays between -270
        /// and 270.
        /// </summary>
        private void LeftRotateImage()
        {
            try
            {
                if (ImageSource is not null)
                {
                    _rotate -= 90;
                    if (_rotate <= -360)
                    {
                        _rotate += 360;
                    }
                    TransformGroup transformGroup = new TransformGroup();
                    // The centre uses the bitmap's Width and Height in device-independent units,
                    // which equal pixels here because CreateWriteableImage builds the bitmap at 96
                    // dpi.
                    RotateTransform rotateTransform = new RotateTransform(_rotate, ImageSource.Width / 2, ImageSource.Height / 2);
                    transformGroup.Children.Add(rotateTransform);
                    LayoutTransformGroup = transformGroup;
                }
                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Clockwise counterpart: _rotate steps 90, 180, 270 and wraps from 360 back to 0. A new
        /// TransformGroup is assigned each time, so the LayoutTransformGroup change notification is
        /// raised.
        /// </summary>
        private void RightRotateImage()
        {
            try
            {
                if (ImageSource is not null)
                {
                    _rotate += 90;
                    if (_rotate >= 360)
                    {
                        _rotate -= 360;
                    }
                    TransformGroup transformGroup = new TransformGroup();
                    RotateTransform rotateTransform = new RotateTransform(_rotate, ImageSource.Width / 2, ImageSource.Height / 2);
                    transformGroup.Children.Add(rotateTransform);
                    LayoutTransformGroup = transformGroup;
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Redraws the red grid: every existing Line is removed and, if GridOverlayIsChecked is
        /// set, GridOverlayRow horizontal and GridOverlayColumn vertical lines are added across the
        /// camera's Width and Height. The counts are stored as boxed doubles and rounded to int;
        /// zero draws no lines in that direction.
        /// </summary>
        private void DrawGridControl()
        {
            try
            {
                if (ImageSource is not null)
                {
                    // Iterating over a ToList copy lets lines be removed from the bound collection
                    // during the loop.
                    foreach (Shape shape in ShapeOverlays.ToList())
                    {
                        if (shape is Line line)
                            ShapeOverlays.Remove(line);
                    }
                    if (!(bool)_deviceNode.Data["GridOverlayIsChecked"])
                        return;
                    int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                    int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                    int row = Convert.ToInt32((double)_deviceNode.Data["GridOverlayRow"]);
                    int column = Convert.ToInt32((double)_deviceNode.Data["GridOverlayColumn"]);
                    for (int i = 0; i < row; i++)
                    {
                        var line = new Line();
                        line.X1 = 0;
                        // Spacing uses integer division before multiplying: a height of 1000 with
                        // 2 rows gives 1000 / 3 = 333, so lines at 333 and 666, and the leftover
                        // pixels collect below the last line.
                        line.Y1 = height / (row + 1) * (i + 1);
                        line.X2 = width;
                        line.Y2 = height / (row + 1) * (i + 1);
                        line.Stroke = Brushes.Red;
                        line.StrokeThickness = 1;
                        ShapeOverlays.Add(line);
                    }
                    for (int i = 0; i < column; i++)
                    {
                        var line = new Line();
                        // Columns work the same way: a width of 1920 with 3 columns gives 1920 / 4
                        // = 480, so lines at 480, 960 and 1440.
                        line.X1 = width / (column + 1) * (i + 1);
                        line.Y1 = 0;
                        line.X2 = width / (column + 1) * (i + 1);
                        line.Y2 = height;
                        line.Stroke = Brushes.Red;
                        line.StrokeThickness = 1;
                        ShapeOverlays.Add(line);
                    }
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Redraws the brightness overlay: stops the brightness timer, removes every Rectangle and
        /// every label, and if BrightnessOverlayIsChecked is set, adds five blue squares (centre
        /// and four corners) and starts the timer again so it fills in new labels. When the overlay
        /// is unchecked the timer stays stopped.
        /// </summary>
        private void DrawBrightnessControl()
        {
            try
            {
                if (ImageSource is not null)
                {
                    _timerBrightness?.Stop();
                    foreach (Shape shape in ShapeOverlays.ToList())
                    {
                        if (shape is Rectangle rect)
                            ShapeOverlays.Remove(rect);
                    }
                    ControlOverlays.Clear();
                    if (!(bool)_deviceNode.Data["BrightnessOverlayIsChecked"])
                        return;
                    int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                    int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                    // Offset and size are percentages of the longer image side. For 1920 x 1080
                    // with offset 5 and size 10, padding = 96 and size = 192.
                    double paddingRatio = (double)_deviceNode.Data["BrightnessOverlayOffset"] / 100;
                    double ratio = (double)_deviceNode.Data["BrightnessOverlaySize"] / 100;
                    int padding = 0;
                    int size = 0;
                    if (width > height)
                    {
                        padding = Convert.ToInt32(width * paddingRatio);
                        size = Convert.ToInt32(width * ratio);
                    }
                    else
                    {
                        padding = Convert.ToInt32(height * paddingRatio);
                        size = Convert.ToInt32(height * ratio);
                    }
                    var center = new Rectangle();
                    center.Width = size;
                    center.Height = size;
                    center.Stroke = Brushes.Blue;
                    center.StrokeThickness = 1;
                    center.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    // With those numbers the centre square sits at ((1920 - 192) / 2, (1080 - 192)
                    // / 2) = (864, 444); integer division drops any half pixel.
                    center.RenderTransform = new TranslateTransform((width - size) / 2, (height - size) / 2);
                    ShapeOverlays.Add(center);

                    var lt = new Rectangle();
                    lt.Width = size;
                    lt.Height = size;
                    lt.Stroke = Brushes.Blue;
                    lt.StrokeThickness = 1;
                    lt.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    // Corner squares sit padding in from each edge: (96, 96), (96, 792), (1632,
                    // 96) and (1632, 792) in the example above.
                    lt.RenderTransform = new TranslateTransform(padding, padding);
                    ShapeOverlays.Add(lt);

                    var lb = new Rectangle();
                    lb.Width = size;
                    lb.Height = size;
                    lb.Stroke = Brushes.Blue;
                    lb.StrokeThickness = 1;
                    lb.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    lb.RenderTransform = new TranslateTransform(padding, height - size - padding);
                    ShapeOverlays.Add(lb);

                    var rt = new Rectangle();
                    rt.Width = size;
                    rt.Height = size;
                    rt.Stroke = Brushes.Blue;
                    rt.StrokeThickness = 1;
                    rt.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    rt.RenderTransform = new TranslateTransform(width - size - padding, padding);
                    ShapeOverlays.Add(rt);

                    var rb = new Rectangle();
                    rb.Width = size;
                    rb.Height = size;
                    rb.Stroke = Brushes.Blue;
                    rb.StrokeThickness = 1;
                    rb.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    rb.RenderTransform = new TranslateTransform(width - size - padding, height - size - padding);
                    ShapeOverlays.Add(rb);
                    // Started only here, so labels appear only after the squares exist.
                    _timerBrightness.Start();
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Every 100 ms, queues to the UI thread a pass over the brightness squares that computes
        /// each square's average and shows it in a red label. A label is found by matching its
        /// TranslateTransform offset to the square's; the first pass creates the labels, each using
        /// the square's own transform, and later passes only change their text. Exceptions outside
        /// the queued work are swallowed; inside it they are logged.
        /// </summary>
        private void TimerBrightness_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The branch depends on the converted frame's format, which is 3-byte BGR for
                // some polarization modes of a mono camera. Mono is read as one byte per pixel;
                // anything else, or no frame yet, as 3-byte BGR.
                if (_receiveConvertImage?.PixelFormat.Contains("Mono") == true)
                {                    
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            foreach (Shape shape in ShapeOverlays)
                            {
                                if (shape is Rectangle rect)
                                {
                                    double brightnessAverage = CalcBrightnessAverage(rect);
                                    // Labels share the square's transform object, so their X and Y
                                    // match exactly and the double comparison finds them; two
                                    // squares at the same offset would share one label.
                                    if (ControlOverlays.Any(x => (x.RenderTransform as TranslateTransform)?.X == (rect.RenderTransform as TranslateTransform)?.X &&
                                                             (x.RenderTransform as TranslateTransform)?.Y == (rect.RenderTransform as TranslateTransform)?.Y))
                                    {
                                        if (ControlOverlays.FirstOrDefault(x => (x.RenderTransform as TranslateTransform)?.X == (rect.RenderTransform as TranslateTransform)?.X &&
                                                                                (x.RenderTransform as TranslateTransform)?.Y == (rect.RenderTransform as TranslateTransform)?.Y) is Label label)
                                        {
                                            label.Content = $"{brightnessAverage:N1}";
                                        }
                                    }
                                    else
                                    {
                                        var label = new Label();
                                        label.Content = $"{brightnessAverage:N1}";
                                        // Font size is a quarter of the square's side, e.g. 48 for
                                        // a 192-pixel square, with a left margin of a fifth of
                                        // that, 9.6; the average is shown with one decimal.
                                        label.FontSize = rect.Width / 4;
                                        label.Margin = new Thickness(label.FontSize / 5, 0, 0, 0);
                                        label.RenderTransform = rect.RenderTransform;
                                        label.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                                        label.Foreground = Brushes.Red;
                                        ControlOverlays.Add(label);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                        }
                    }));
                }
                else
                {
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Same update as the mono branch, but each average is luma over 3-byte
                            // BGR pixels.
                            foreach (Shape shape in ShapeOverlays)
                            {
                                if (shape is Rectangle rect)
                                {
                                    double brightnessAverage = CalcColorBrightnessAverage(rect);
                                    if (ControlOverlays.Any(x => (x.RenderTransform as TranslateTransform)?.X == (rect.RenderTransform as TranslateTransform)?.X &&
                                                                 (x.RenderTransform as TranslateTransform)?.Y == (rect.RenderTransform as TranslateTransform)?.Y))
                                    {
                                        if (ControlOverlays.FirstOrDefault(x => (x.RenderTransform as TranslateTransform)?.X == (rect.RenderTransform as TranslateTransform)?.X &&
                                                                                (x.RenderTransform as TranslateTransform)?.Y == (rect.RenderTransform as TranslateTransform)?.Y) is Label label)
                                        {
                                            label.Content = $"{brightnessAverage:N1}";
                                        }
                                    }
                                    else
                                    {
                                        var label = new Label();
                                        label.Content = $"{brightnessAverage:N1}";
                                        label.FontSize = rect.Width / 4;
                                        label.Margin = new Thickness(label.FontSize / 5, 0, 0, 0);
                                        label.RenderTransform = rect.RenderTransform;
                                        label.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                                        label.Foreground = Brushes.Red;
                                        ControlOverlays.Add(label);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
                        }
                    }));

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Averages the bytes of the converted frame under a square, one byte per pixel, from the
        /// square's X and Y offset across its width and height. Returns 0 when the square has no
        /// TranslateTransform or no converted frame exists. The square must lie inside the frame;
        /// an index past the buffer throws to the caller, which logs it.
        /// </summary>
        private double CalcBrightnessAverage(Rectangle rect)
        {
            try
            {
                double width = rect.Width;
                double height = rect.Height;
                double startX = 0;
                double startY = 0;
                double sum = 0;
                double count = 0;
                if (rect.RenderTransform is TranslateTransform transform)
                {
                    startX = transform.X;
                    startY = transform.Y;
                    RawImage image = null;
                    lock (_convertLock)
                    {
                        image = _receiveConvertImage;
                    }
                    if (image is null)
                        return 0;

                    for (int j = (int)startX; j < (int)(startX + width); j++)
                    {
                        for (int k = (int)startY; k < (int)(startY + height); k++)
                        {
                            // Row k starts at k * Step, so the stride, not the width, advances
                            // rows; a 192 x 192 square at (96, 96) reads columns and rows 96 to
                            // 287, 36,864 bytes in all.
                            sum += image.RawImageData[k * image.Step + j];
                            count++;
                        }
                    }
                    return sum / count;
                }
                return 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Colour counterpart of CalcBrightnessAverage: each pixel spans 3 bytes in B, G, R order,
        /// so pixel j of row k starts at k * Step + j * 3, and its weighted luma is summed before
        /// averaging. A pure red pixel (B 0, G 0, R 255) contributes 255 * 0.299 = 76.245.
        /// </summary>
        private double CalcColorBrightnessAverage(Rectangle rect)
        {
            try
            {
                //0.299 x Red + 0.587 x Green + 0.114 x Blue
                double width = rect.Width;
                double height = rect.Height;
                double startX = 0;
                double startY = 0;
                double sum = 0;
                double count = 0;
                if (rect.RenderTransform is TranslateTransform transform)
                {
                    startX = transform.X;
                    startY = transform.Y;
                    RawImage image = null;
                    lock (_convertLock)
                    {
                        image = _receiveConvertImage;
                    }
                    if (image is null) 
                        return 0;

                    for (int j = (int)startX; j < (int)(startX + width); j++)
                    {
                        for (int k = (int)startY; k < (int)(startY + height); k++)
                        {
                            double r = 0, g = 0, b = 0;
                            b = image.RawImageData[k * image.Step + j * 3];
                            g = image.RawImageData[k * image.Step + j * 3 + 1];
                            r = image.RawImageData[k * image.Step + j * 3 + 2];
                            sum += r * 0.299 + g * 0.587 + b * 0.114;
                            count++;
                        }
                    }
                    return sum / count;
                }
                return 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Encodes one bitmap frame to a file, choosing BMP, JPEG or PNG from the extension,
        /// compared case-insensitively; any other extension, or none, is written as PNG.
        /// FileMode.Create replaces an existing file of that name.
        /// </summary>
        private void SaveWriteableBitmapToFile(WriteableBitmap writeableBitmap, string filePath)
        {
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    BitmapEncoder encoder;
                    string fileExtension = System.IO.Path.GetExtension(filePath).ToLower();
                    if (fileExtension == ".bmp")
                    {
                        encoder = new BmpBitmapEncoder();
                    }
                    else if (fileExtension == ".jpg" || fileExtension == ".jpeg")
                    {
                        encoder = new JpegBitmapEncoder();
                    }
                    else if (fileExtension == ".png")
                    {
                        encoder = new PngBitmapEncoder();
                    }
                    else
                    {
                        encoder = new PngBitmapEncoder();
                    }
                    encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
                    encoder.Save(fileStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Opens a video writer in the camera service sized to the camera's Width and Height at the
        /// node's RecordFPS, colour unless the converted frame is mono, then starts the Record
        /// thread and disables the node's record command. The colour choice reads
        /// _receiveConvertImage, so recording needs at least one converted frame.
        /// </summary>
        private void RecordStart()
        {
            try
            {
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                string pixelFormat = (_solmetorDevice.Parameters.GetParamNode("PixelFormat") as IEnumParam).EnumStrValue;
                int fps = Convert.ToInt32((double)_deviceNode.Data["RecordFPS"]);
                string path = (string)_deviceNode.Data["RecordPath"];
                if (_receiveConvertImage.PixelFormat.Contains("Mono"))
                {
                    _cameraService.CreateVideoWriter(_deviceNode.Data["SerialNumber"].ToString(), path, width, height, fps, false);
                }
                else
                {
                    _cameraService.CreateVideoWriter(_deviceNode.Data["SerialNumber"].ToString(), path, width, height, fps, true);
                }
                // Clears a stop signal left by an earlier RecordStop; GrabStop and OnLayoutClosed
                // call RecordStop even when nothing records, so the event may already be set and
                // would end the new thread at once.
                _recordResetEvent.Reset();
                _recordImageThread = new Thread(new ThreadStart(Record));
                _recordImageThread.IsBackground = true;
                _recordImageThread.Start();
                UpdateDeviceNodeData("RecordIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes the newest converted frame to the video writer about RecordFPS times a second
        /// until _recordResetEvent is set. It polls every 10 ms and writes once at least 1000 / fps
        /// milliseconds have passed since the last write, e.g. 40 ms at 25 fps; the same frame is
        /// written again if no new one has been converted. An exception ends the thread and is
        /// logged.
        /// </summary>
        private void Record()
        {
            try
            {
                int fps = Convert.ToInt32((double)_deviceNode.Data["RecordFPS"]);
                float interval = 1000f / fps;
                Stopwatch watch = new Stopwatch();
                watch.Start();
                long prev = watch.ElapsedTicks;
                // Stopwatch ticks per millisecond, so a tick difference divided by it gives
                // elapsed milliseconds.
                long unit = Stopwatch.Frequency / 1000;

                while (true)
                {
                    if (_recordResetEvent.WaitOne(10))
                    {
                        break;
                    }

                    long now = watch.ElapsedTicks;
                    float timeDelta = (float)(now - prev) / unit;

                    if (timeDelta >= interval)
                    {
                        // prev moves to the actual write time, so lateness from the 10 ms polling
                        // is not made up later.
                        prev = now;
                        if (_receiveConvertImage is not null)
                        {
                            RawImage image = null;
                            lock (_convertLock)
                            {
                                image = _receiveConvertImage;
                            }
                            _cameraService.VideoWrite(_deviceNode.Data["SerialNumber"].ToString(), image);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        /// <summary>
        /// Signals the record thread, waits for it to end, then closes the video writer and
        /// re-enables the node's record command; because of the join, VideoWrite cannot run after
        /// VideoClose. Called from GrabStop and OnLayoutClosed as well as the ribbon.
        /// </summary>
        private void RecordStop()
        {
            try
            {
                _recordResetEvent.Set();
                _recordImageThread?.Join();                
                _cameraService.VideoClose(_deviceNode.Data["SerialNumber"].ToString());
                UpdateDeviceNodeData("RecordIsEnable", true);
            }
            catch (Exception)
            {
                throw;
            }
        }       
        /// <summary>
        /// Starts a continuous grab processed as IntensityProc. The mode is stored first because
        /// both the polarization image created next and GetPixelFormat inside CreateWriteableImage
        /// read it; the rest matches ContinuousGrab. No device check is made here; ConvertImage
        /// uses the polarization path only when IsPolarizationDevice is true.
        /// </summary>
        private void PolarizationIntensityGrab()
        {
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.IntensityProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Same sequence as PolarizationIntensityGrab with AopProc; the display bitmap format still
        /// follows the camera format.
        /// </summary>
        private void PolarizationAopGrab()
        {           
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.AopProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Same sequence with AopPseudoProc, which on a polarization device makes GetPixelFormat
        /// return Bgr24 whatever the camera format.
        /// </summary>
        private void PolarizationAopPseudoGrab()
        {
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.AopPseudoProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Same sequence with DolpProc; the display bitmap format follows the camera format.
        /// </summary>
        private void PolarizationDolpGrab()
        {
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.DolpProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Same sequence with RemoveReflectionProc; the display bitmap format follows the camera
        /// format.
        /// </summary>
        private void PolarizationRemoveReflectionGrab()
        {
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.RemoveReflectionProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Same sequence with DirectionOfPolarizationProc, which like AopPseudoProc makes the
        /// display bitmap Bgr24 on a polarization device.
        /// </summary>
        private void PolarizationDirectionOfPolarizationGrab()
        {
            try
            {
                ClearImageData();
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.DirectionOfPolarizationProc;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;
                _cameraService.CreatePolarizationImage(_deviceNode.Data["SerialNumber"].ToString(), width, height, _polarizedImageProcessingMode);
                CreateWriteableImage();
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();
                _convertThread = new Thread(new ThreadStart(ConvertImage));
                _convertThread.IsBackground = true;
                _convertThread.Start();
                _displayTimer.Start();
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes one entry into the shared node data and publishes RefreshDeviceNodeDataEvent, one
        /// event per call; before Init has stored a node it does nothing.
        /// </summary>
        private void UpdateDeviceNodeData(object key, object value)
        {
            try
            {
                if (_deviceNode is not null)
                {
                    _deviceNode.Data[key] = value;
                    _eventAggregator.GetEvent<RefreshDeviceNodeDataEvent>().Publish();
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region INavigationAware
        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view, keeping
        /// the opened device and frame state across navigations.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {            
            return true;
        }
        /// <summary>
        /// On leaving the view, passes the node, the device and the raw-frame queue to the
        /// destination through the navigation parameters and enters degree mode, so OnCameraEvent
        /// starts queueing every frame. The polarization mode is reset to None. Degree mode is set
        /// in finally, so it is entered even if adding the parameters throws.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                _polarizedImageProcessingMode = PolarizedImageProcessingMode.None;
                NavigationParameters parameters = navigationContext.Parameters;
                if (parameters != null)
                {
                    parameters.Add("DeviceNode", _deviceNode);
                    parameters.Add("Device", _solmetorDevice);
                    parameters.Add("RawImageQueue", _rawImageDegreeQueue);
                }
            }
            catch (Exception) { }
            finally
            {
                IsDegreeMode = true;                
                UpdateDeviceNodeData("IsDegreeMode", true);
            }
        }
        /// <summary>
        /// Initialises the device only on the first arrival, when no node is stored yet. Every
        /// arrival then leaves degree mode and republishes whether an image and a received frame
        /// exist. A CommandType parameter, if present, starts the matching grab directly; other
        /// command types are ignored and failures are logged.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (_deviceNode == null)
                {
                    // Init catches its own errors, so a failed open still falls through to the
                    // finally block and the command handling below.
                    Init(navigationContext.Parameters.GetValue<DeviceNode>("DeviceNode"));
                }
            }
            catch (Exception) { }
            finally
            {
                // Degree mode ends before any command below runs, so frames from a grab started
                // here go to _receiveImage, not the queue.
                IsDegreeMode = false;                
                UpdateDeviceNodeData("IsDegreeMode", false);
                UpdateDeviceNodeData("ImageIsEnable", ImageSource != null);
                UpdateDeviceNodeData("ReceiveImageIsEnable", _receiveImage != null);
            }
            try
            {
                if (navigationContext.Parameters.ContainsKey("CommandType"))
                {
                    var commandType = navigationContext.Parameters.GetValue<CommandType>("CommandType");
                    if (commandType == CommandType.ContinuousGrab)
                    {
                        ContinuousGrab();
                    }
                    else if (commandType == CommandType.SoftwareGrab)
                    {
                        SoftwareGrab();
                    }
                    else if (commandType == CommandType.PolarizationIntensity)
                    {
                        PolarizationIntensityGrab();
                    }
                    else if (commandType == CommandType.PolarizationAop)
                    {
                        PolarizationAopGrab();
                    }
                    else if (commandType == CommandType.PolarizationAopPseudo)
                    {
                        PolarizationAopPseudoGrab();
                    }
                    else if (commandType == CommandType.PolarizationDolp)
                    {
                        PolarizationDolpGrab();
                    }
                    else if (commandType == CommandType.PolarizationRemoveReflection)
                    {
                        PolarizationRemoveReflectionGrab();
                    }
                    else if (commandType == CommandType.PolarizationDirectionOfPolarization)
                    {
                        PolarizationDirectionOfPolarizationGrab();
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
        #endregion     
    }
}
