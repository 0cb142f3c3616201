/*
 * Shows a camera's frames as four images labelled degree 0, 45, 90 and 135, in a view reached
 * through Prism navigation. Frames pass through three stages: a grab thread takes raw frames from
 * the queue given at navigation and keeps only the newest in _receiveImage. A convert thread turns
 * that frame into 8-bit gray and asks the camera service for four angle images, stored together in
 * _receiveImages. A timer firing about every 33 ms copies those into four Gray8 bitmaps on the UI
 * dispatcher. Two locks guard the hand-offs, two AutoResetEvents end the loops, and ribbon
 * commands for this device stop, save or rotate only while the view is navigated to.
 */
using CamGuide.Core.Data;
using CamGuide.Core.Utils;
using velvaLix;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UI.Core.Events;

namespace UI.DisplayView.ViewModels
{
    /// <summary>
    /// One instance serves the device given on its first navigation, because OnNavigatedTo calls
    /// Init only while _deviceNode is still null.
    /// </summary>
    internal class DisplaySplitViewControlViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ICameraService _cameraService;
        private readonly ILogService _logService;

        private DeviceNode _deviceNode;
        private SolmetorDevice _solmetorDevice;
        /// <summary>
        /// Frame queue passed in as RawImageQueue; the grab thread dequeues from it and
        /// DegreeGrabStart drains it before each new grab.
        /// </summary>
        private ConcurrentQueue<RawImage> _rawImages;
        private Thread _degreeGrabThread;
        private Thread _convertThread;
        /// <summary>
        /// Accumulated rotation in degrees, changed by 90 per rotate command and shared by both
        /// rotate methods.
        /// </summary>
        private int _rotate;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so UpdateImage must hand the pixel
        /// copy to the UI dispatcher.
        /// </summary>
        private System.Timers.Timer _displayTimer;

        /// <summary>
        /// Newest raw frame from the grab thread; older frames are overwritten without being
        /// converted. Read by the convert thread under _receiveLock.
        /// </summary>
        private RawImage _receiveImage;
        /// <summary>
        /// Newest angle images, in the order 0, 45, 90, 135 that UpdateImage and SaveReceiveImage
        /// index by. The whole array is replaced at once under _convertLock.
        /// </summary>
        private RawImage[] _receiveImages;

        /// <summary>
        /// Tokens for the three subscriptions made in Init, disposed when the layout closes or the
        /// application exits.
        /// </summary>
        private readonly List<SubscriptionToken> _tokens = new List<SubscriptionToken>();
        /// <summary>
        /// Set to end the grab thread's loop; DegreeGrabStart resets it before starting a new
        /// thread.
        /// </summary>
        private readonly AutoResetEvent _closeResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// An AutoResetEvent clears itself when a WaitOne succeeds, so each Set ends one pass of
        /// the convert loop. A Set made with no convert thread waiting stays until
        /// DegreeGrabStart resets it.
        /// </summary>
        private readonly AutoResetEvent _convertResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards only the read and write of the _receiveImage reference, not the conversion
        /// itself.
        /// </summary>
        private readonly object _receiveLock = new object();
        /// <summary>
        /// Guards the _receiveImages reference between the convert thread, the UI copy and the save
        /// command.
        /// </summary>
        private readonly object _convertLock = new object();

        /// <summary>
        /// The four bitmaps stay null until CreateWriteableImage builds them at the device's Width
        /// and Height on the first grab start.
        /// </summary>
        private WriteableBitmap _imageSource0;
        private WriteableBitmap _imageSource45;
        private WriteableBitmap _imageSource90;
        private WriteableBitmap _imageSource135;
        /// <summary>
        /// Each overlay collection holds one label, rebuilt by CreateOverlays.
        /// </summary>
        private ObservableCollection<Control> _controlOverlays0;
        private ObservableCollection<Control> _controlOverlays45;
        private ObservableCollection<Control> _controlOverlays90;
        private ObservableCollection<Control> _controlOverlays135;
        /// <summary>
        /// Bound rotation for the view; replaced with a new group on each rotate command.
        /// </summary>
        private TransformGroup _layoutTransformGroup;

        /// <summary>
        /// Overlay collections are created here so bindings have non-null collections before the
        /// first navigation; the bitmaps are not.
        /// </summary>
        public DisplaySplitViewControlViewModel(IEventAggregator eventAggregator, ICameraService cameraService, ILogService logService)
        {
            _eventAggregator = eventAggregator;
            _cameraService = cameraService;
            _logService = logService;

            ControlOverlays0 = new ObservableCollection<Control>();
            ControlOverlays45 = new ObservableCollection<Control>();
            ControlOverlays90 = new ObservableCollection<Control>();
            ControlOverlays135 = new ObservableCollection<Control>();
        }

        public WriteableBitmap ImageSource0
        {
            get => _imageSource0;
            set => SetProperty(ref _imageSource0, value);
        }
        public WriteableBitmap ImageSource45
        {
            get => _imageSource45;
            set => SetProperty(ref _imageSource45, value);
        }
        public WriteableBitmap ImageSource90
        {
            get => _imageSource90;
            set => SetProperty(ref _imageSource90, value);
        }
        public WriteableBitmap ImageSource135
        {
            get => _imageSource135;
            set => SetProperty(ref _imageSource135, value);
        }
        public ObservableCollection<Control> ControlOverlays0
        {
            get => _controlOverlays0;
            set => SetProperty(ref _controlOverlays0, value);
        }
        public ObservableCollection<Control> ControlOverlays45
        {
            get => _controlOverlays45;
            set => SetProperty(ref _controlOverlays45, value);
        }
        public ObservableCollection<Control> ControlOverlays90
        {
            get => _controlOverlays90;
            set => SetProperty(ref _controlOverlays90, value);
        }
        public ObservableCollection<Control> ControlOverlays135
        {
            get => _controlOverlays135;
            set => SetProperty(ref _controlOverlays135, value);
        }
        public TransformGroup LayoutTransformGroup
        {
            get => _layoutTransformGroup;
            set => SetProperty(ref _layoutTransformGroup, value);
        }

        /// <summary>
        /// True while the view is navigated to; OnRibbonCommand ignores every command while it is
        /// false.
        /// </summary>
        public bool IsDegreeMode { get; private set; } = false;

        /// <summary>
        /// Reads the node stored by Init, so it needs a first navigation before use.
        /// </summary>
        public string DeviceName => _deviceNode.Name;

        /// <summary>
        /// Stores the three navigation values, prepares the display timer without starting it, and
        /// subscribes to the close, ribbon and exit events.
        /// </summary>
        private void Init(DeviceNode deviceNode, SolmetorDevice device, ConcurrentQueue<RawImage> queue)
        {
            try
            {
                _deviceNode = deviceNode;
                _solmetorDevice = device;
                _rawImages = queue;

                _displayTimer = new System.Timers.Timer();
                // 33 ms gives roughly 30 updates per second (1000 / 33 ≈ 30.3); the Elapsed
                // handler adjusts the interval after each pass.
                _displayTimer.Interval = 33;
                _displayTimer.Elapsed += DisplayTimer_Elapsed;

                // The filters take only this device's exact name, so a device whose name
                // contains this one is not handled here.
                _tokens.Add(_eventAggregator.GetEvent<ClosedLayoutDocumentEvent>()
                    .Subscribe((deviceName) => { OnLayoutClosed(deviceName); }, (filter) => { return filter == _deviceNode.Name; }));

                // Ribbon commands are taken only when their CommandTarget equals this device's
                // name exactly.
                _tokens.Add(_eventAggregator.GetEvent<RibbonCommandEvent>()
                    .Subscribe((commandData) => { OnRibbonCommand(commandData); }, (filter) => { return filter.CommandTarget == _deviceNode.Name; }));

                // The exit event has no filter, so every instance of this view model reacts to it.
                _tokens.Add(_eventAggregator.GetEvent<CamGuide.Core.Events.ExitApplicationEvent>()
                    .Subscribe(() => { OnExitApplication(); }));
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Disposes the subscriptions first so no further commands arrive, stops a running grab,
        /// then makes sure the convert thread has ended.
        /// </summary>
        private void OnLayoutClosed(string deviceName)
        {
            try
            {
                foreach (SubscriptionToken token in _tokens)
                {
                    token.Dispose();
                }

                if (_solmetorDevice.IsGrabStarted)
                {
                    DegreeGrabStop();
                }

                // Signals the convert thread again for the case where no grab was running; joining
                // a thread that has already ended returns at once, and a null thread is skipped.
                _convertResetEvent.Set();
                _convertThread?.Join();
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Ends the convert thread, display timer and grab thread in the same order as
        /// DegreeGrabStop, but without stopping the device grab or updating the device node.
        /// </summary>
        private void OnExitApplication()
        {
            try
            {
                _convertResetEvent.Set();
                _convertThread?.Join();

                _displayTimer.Stop();
                _closeResetEvent.Set();
                _degreeGrabThread?.Join();
                // Clearing the reference is what lets a later DegreeGrabStart pass its guard and
                // start a new grab thread.
                _degreeGrabThread = null;

                foreach (SubscriptionToken token in _tokens)
                {
                    token.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Loop of the convert thread: each pass waits up to 10 ms for the stop signal, then
        /// converts the newest frame if the device is grabbing and one has arrived.
        /// </summary>
        private void ConvertImage()
        {
            try
            {
                while (true)
                {
                    // WaitOne returns true only when the event was set, and the AutoResetEvent
                    // clears itself on that return.
                    if (_convertResetEvent.WaitOne(10))
                    {
                        break;
                    }

                    try
                    {
                        // While the device is not grabbing, or no frame has arrived yet, a pass
                        // does nothing but the 10 ms wait.
                        if (_solmetorDevice.IsGrabStarted)
                        {
                            if (_receiveImage != null)
                            {
                                RawImage receiveImage = null;

                                // Only the reference is taken under the lock, so the grab thread
                                // is never blocked for the length of a conversion.
                                lock (_receiveLock)
                                {
                                    receiveImage = _receiveImage;
                                }

                                Stopwatch convertStopwatch = new Stopwatch();
                                convertStopwatch.Start();

                                // The camera service is keyed by the device's SerialNumber, the
                                // same key DegreeGrabStart passes to CreatePolarizationDegreeImage
                                // before this thread is started.
                                RawImage monoRawImage = SolmetorUtil.MonoToGray8(receiveImage);
                                RawImage[] degreeImages = _cameraService.MonoToDegree(_deviceNode.Data["SerialNumber"].ToString(), monoRawImage);

                                // Readers holding the old array keep a whole set of four, since
                                // the array is swapped rather than filled in place.
                                lock (_convertLock)
                                {
                                    _receiveImages = degreeImages;
                                }

                                convertStopwatch.Stop();
                                // Paces conversions to at least 33 ms: a 12 ms conversion sleeps
                                // 21 ms, and with the 10 ms wait at the top a pass takes about 43
                                // ms.
                                if (convertStopwatch.ElapsedMilliseconds < 33)
                                {
                                    Thread.Sleep(33 - Convert.ToInt32(convertStopwatch.ElapsedMilliseconds));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in one pass are logged and the loop goes on, so a bad frame does
                        // not end the thread.
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}] : Split Convert Failed", ex, true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Stops the timer so passes never overlap, then sets the next interval from the time
        /// taken: a 5 ms pass gives 28 ms.
        /// </summary>
        private void DisplayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _displayTimer.Stop();

                System.Diagnostics.Stopwatch displayStopwatch = new System.Diagnostics.Stopwatch();
                displayStopwatch.Start();

                if (_receiveImages != null)
                {
                    // UpdateImage only queues work on the dispatcher, so the time measured here
                    // covers the queueing, not the drawing.
                    UpdateImage();
                }

                displayStopwatch.Stop();
                if (displayStopwatch.ElapsedMilliseconds >= 33)
                {
                    // A System.Timers.Timer interval must be above zero, so 1 ms is the shortest
                    // wait used when a pass took 33 ms or more.
                    _displayTimer.Interval = 1;
                }
                else
                {
                    _displayTimer.Interval = 33 - Convert.ToInt32(displayStopwatch.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
            finally
            {
                // The timer restarts only while the device reports grabbing, so after a grab stop
                // it is left off.
                if (_solmetorDevice.IsGrabStarted)
                {
                    _displayTimer.Start();
                }
            }
        }

        /// <summary>
        /// Checks for a full set of four images, then copies them into the bitmaps on the UI
        /// thread, which owns the WriteableBitmaps. Nothing is queued when there is no current
        /// application.
        /// </summary>
        private void UpdateImage()
        {
            try
            {
                if (_receiveImages == null) return;
                if (_receiveImages.Length != 4) return;

                System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        RawImage[] display = null;
                        // The reference is read again under the lock because the convert thread
                        // may have swapped the array between the check and the dispatched run.
                        lock (_convertLock)
                        {
                            display = _receiveImages;
                        }

                        // Copies each image whole, using its Step as stride; the bitmap must have
                        // the same size and Gray8 format, or WritePixels throws and the catch
                        // below logs it.
                        this.ImageSource0.WritePixels(new System.Windows.Int32Rect(0, 0, display[0].Width, display[0].Height), display[0].RawImageData, display[0].Step, 0);
                        this.ImageSource45.WritePixels(new System.Windows.Int32Rect(0, 0, display[1].Width, display[1].Height), display[1].RawImageData, display[1].Step, 0);
                        this.ImageSource90.WritePixels(new System.Windows.Int32Rect(0, 0, display[2].Width, display[2].Height), display[2].RawImageData, display[2].Step, 0);
                        this.ImageSource135.WritePixels(new System.Windows.Int32Rect(0, 0, display[3].Width, display[3].Height), display[3].RawImageData, display[3].Step, 0);
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
                    }
                }));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Acts only in degree mode; GrabStop and PolarizationStop both end the grab, and command
        /// types not listed are ignored.
        /// </summary>
        private void OnRibbonCommand(CommandData commandData)
        {
            try
            {
                if (!IsDegreeMode) return;

                switch (commandData.CommandType)
                {
                    case CommandType.GrabStop: DegreeGrabStop(); break;
                    case CommandType.PolarizationStop: DegreeGrabStop(); break;
                    case CommandType.DisplaySave: SaveDisplayImage(); break;
                    case CommandType.ReceiveSave: SaveReceiveImage(); break;
                    case CommandType.LeftRotate: LeftRotateImage(); break;
                    case CommandType.RightRotate: RightRotateImage(); break;
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Starts a grab unless a grab thread already exists. It clears the previous frames, resets
        /// both stop events and creates the bitmaps, then starts the grab thread, configures and
        /// starts the device, and finally starts the convert thread and the display timer.
        /// </summary>
        private void DegreeGrabStart()
        {
            try
            {
                if (_degreeGrabThread != null) return;

                // The count is read once, so every frame queued at the start is dropped.
                for (int i = _rawImages.Count; i > 0; i--)
                {
                    _rawImages.TryDequeue(out RawImage rawImage);
                }

                // Clearing both frames keeps the converter and timer from showing the previous
                // session's images.
                lock (_receiveLock)
                {
                    _receiveImage = null;
                }

                lock (_convertLock)
                {
                    _receiveImages = null;
                }

                // DegreeGrabStop leaves this event signalled, so it must be reset before the new
                // grab thread starts; otherwise the thread would see the signal and exit on its
                // first pass. A second stop or a close leaves the convert event signalled alike.
                _closeResetEvent.Reset();
                _convertResetEvent.Reset();
                // The bitmaps are built on the dispatcher, so this call returns before they exist.
                CreateWriteableImage();

                _degreeGrabThread = new Thread(DegreeGrab);
                _degreeGrabThread.IsBackground = true;
                _degreeGrabThread.Start();

                // Continuous mode and the buffer count are set before GrabStart so the device
                // starts with them.
                _solmetorDevice.GrabMode = GrabMode.ContinuousGrab;
                int width = (int)(_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue;
                int height = (int)(_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue;

                // Prepares the service's angle images for this serial number at the current size
                // before the convert thread can ask for them.
                _cameraService.CreatePolarizationDegreeImage(_deviceNode.Data["SerialNumber"].ToString(), width, height);

                // BufferCount comes from the device node's data and is converted to an unsigned
                // count.
                _solmetorDevice.NumberOfBuffers = Convert.ToUInt32(_deviceNode.Data["BufferCount"]);
                _solmetorDevice.GrabStart();

                _convertThread = new Thread(ConvertImage);
                _convertThread.IsBackground = true;
                _convertThread.Start();

                // Started after GrabStart because the timer handler restarts itself only while the
                // device reports grabbing.
                _displayTimer.Start();
                // Marks grabbing as not allowed while this grab runs; DegreeGrabStop sets it back
                // to true.
                UpdateDeviceNodeData("GrabIsEnable", false);
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }


        /// <summary>
        /// Reads the size on the calling thread, then on the UI thread builds one 96 dpi Gray8
        /// template and gives each angle its own clone, so the four views never share a pixel
        /// buffer.
        /// </summary>
        private void CreateWriteableImage()
        {
            try
            {
                int width = (int)((_solmetorDevice.Parameters.GetParamNode("Width") as IIntParam).IntValue);
                int height = (int)((_solmetorDevice.Parameters.GetParamNode("Height") as IIntParam).IntValue);

                System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ImageSource0 = null;
                        ImageSource45 = null;
                        ImageSource90 = null;
                        ImageSource135 = null;

                        WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Gray8, null);

                        ImageSource0 = writeableBitmap.Clone();
                        ImageSource45 = writeableBitmap.Clone();
                        ImageSource90 = writeableBitmap.Clone();
                        ImageSource135 = writeableBitmap.Clone();

                        // Marks images as available once the four bitmaps exist.
                        UpdateDeviceNodeData("ImageIsEnable", true);
                        // Runs here on the UI thread because the overlays are Label controls.
                        CreateOverlays(width);

                        // Asks for a zoom reset on this device; this instance's own ribbon handler
                        // has no case for ZoomOrigin, so it is left to other subscribers.
                        _eventAggregator.GetEvent<RibbonCommandEvent>().Publish(new CommandData() { CommandType = CommandType.ZoomOrigin, CommandTarget = _deviceNode.Name });
                    }
                    catch (Exception ex)
                    {
                        _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
                    }
                }));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds each overlay as one red label whose font size is width / 16 in integer division
        /// and whose left margin is a fifth of that: width 1280 gives font 80 and margin 16.
        /// </summary>
        private void CreateOverlays(int width)
        {
            try
            {
                ControlOverlays0.Clear();
                System.Windows.Controls.Label overlayLabel0 = new System.Windows.Controls.Label();
                overlayLabel0.Content = "degree 0";
                overlayLabel0.FontSize = width / 16;
                overlayLabel0.Margin = new System.Windows.Thickness(overlayLabel0.FontSize / 5, 0, 0, 0);
                overlayLabel0.Foreground = System.Windows.Media.Brushes.Red;
                ControlOverlays0.Add(overlayLabel0);

                ControlOverlays45.Clear();
                System.Windows.Controls.Label overlayLabel45 = new System.Windows.Controls.Label();
                overlayLabel45.Content = "degree 45";
                overlayLabel45.FontSize = width / 16;
                overlayLabel45.Margin = new System.Windows.Thickness(overlayLabel45.FontSize / 5, 0, 0, 0);
                overlayLabel45.Foreground = System.Windows.Media.Brushes.Red;
                ControlOverlays45.Add(overlayLabel45);

                ControlOverlays90.Clear();
                System.Windows.Controls.Label overlayLabel90 = new System.Windows.Controls.Label();
                overlayLabel90.Content = "degree 90";
                overlayLabel90.FontSize = width / 16;
                overlayLabel90.Margin = new System.Windows.Thickness(overlayLabel90.FontSize / 5, 0, 0, 0);
                overlayLabel90.Foreground = System.Windows.Media.Brushes.Red;
                ControlOverlays90.Add(overlayLabel90);

                ControlOverlays135.Clear();
                System.Windows.Controls.Label overlayLabel135 = new System.Windows.Controls.Label();
                overlayLabel135.Content = "degree 135";
                overlayLabel135.FontSize = width / 16;
                overlayLabel135.Margin = new System.Windows.Thickness(overlayLabel135.FontSize / 5, 0, 0, 0);
                overlayLabel135.Foreground = System.Windows.Media.Brushes.Red;
                ControlOverlays135.Add(overlayLabel135);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loop of the grab thread: each pass waits up to 1 ms for the close signal, then moves one
        /// queued frame into _receiveImage.
        /// </summary>
        private void DegreeGrab()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        if (_closeResetEvent.WaitOne(1))
                        {
                            break;
                        }

                        // Each new frame overwrites the last, so the converter always works on the
                        // newest frame and skips the rest.
                        if (_rawImages.Count > 0)
                        {
                            _rawImages.TryDequeue(out RawImage rawImage);

                            lock (_receiveLock)
                            {
                                _receiveImage = rawImage;
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex, false);
            }
        }

        /// <summary>
        /// Stops the device, then ends the convert thread, the display timer and the grab thread,
        /// joining each thread so it has left its loop before the next step. Exceptions go back to
        /// the caller, which logs them.
        /// </summary>
        private void DegreeGrabStop()
        {
            try
            {
                _solmetorDevice?.GrabStop();

                _convertResetEvent.Set();
                _convertThread?.Join();

                _displayTimer.Stop();
                _closeResetEvent.Set();
                _degreeGrabThread?.Join();
                // Clearing the reference lets the next DegreeGrabStart pass its guard.
                _degreeGrabThread = null;

                // Allows grabbing again and publishes the change through UpdateDeviceNodeData.
                UpdateDeviceNodeData("GrabIsEnable", true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clones the four shown bitmaps before opening the dialog, so the saved pixels are those
        /// shown when the command arrived. If the bitmaps were never created, the exception reaches
        /// OnRibbonCommand, which logs it.
        /// </summary>
        private void SaveDisplayImage()
        {
            try
            {
                var img0 = ImageSource0.Clone();
                var img45 = ImageSource45.Clone();
                var img90 = ImageSource90.Clone();
                var img135 = ImageSource135.Clone();

                string filePath = FileDialog.SaveFileDialog(FileDialog.ImageFilter);
                if (!string.IsNullOrEmpty(filePath))
                {
                    string directory = Path.GetDirectoryName(filePath);
                    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                    string extension = Path.GetExtension(filePath);

                    // The angle is appended to the chosen name: "shot.png" gives shot0.png,
                    // shot45.png, shot90.png and shot135.png in the same folder.
                    SaveWriteableBitmapToFile(img0, Path.Combine(directory, fileNameWithoutExtension + "0" + extension));
                    SaveWriteableBitmapToFile(img45, Path.Combine(directory, fileNameWithoutExtension + "45" + extension));
                    SaveWriteableBitmapToFile(img90, Path.Combine(directory, fileNameWithoutExtension + "90" + extension));
                    SaveWriteableBitmapToFile(img135, Path.Combine(directory, fileNameWithoutExtension + "135" + extension));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves the newest converted images rather than the displayed bitmaps, building a fresh
        /// Gray8 bitmap from each; nothing happens without a full set of four or when the dialog
        /// returns no path.
        /// </summary>
        private void SaveReceiveImage()
        {
            try
            {
                if (_receiveImages != null)
                {
                    if (_receiveImages.Length == 4)
                    {
                        RawImage[] save = null;
                        lock (_convertLock)
                        {
                            save = _receiveImages;
                        }

                        RawImage rawImage0 = save[0];
                        RawImage rawImage45 = save[1];
                        RawImage rawImage90 = save[2];
                        RawImage rawImage135 = save[3];

                        string filePath = FileDialog.SaveFileDialog(FileDialog.ImageFilter);
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            string directory = Path.GetDirectoryName(filePath);
                            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                            string extension = Path.GetExtension(filePath);

                            WriteableBitmap writeableBitmap0 = new WriteableBitmap(rawImage0.Width, rawImage0.Height, 96, 96, PixelFormats.Gray8, null);
                            writeableBitmap0.WritePixels(new System.Windows.Int32Rect(0, 0, rawImage0.Width, rawImage0.Height), rawImage0.RawImageData, rawImage0.Step, 0);

                            WriteableBitmap writeableBitmap45 = new WriteableBitmap(rawImage45.Width, rawImage45.Height, 96, 96, PixelFormats.Gray8, null);
                            writeableBitmap45.WritePixels(new System.Windows.Int32Rect(0, 0, rawImage45.Width, rawImage45.Height), rawImage45.RawImageData, rawImage45.Step, 0);

                            WriteableBitmap writeableBitmap90 = new WriteableBitmap(rawImage90.Width, rawImage90.Height, 96, 96, PixelFormats.Gray8, null);
                            writeableBitmap90.WritePixels(new System.Windows.Int32Rect(0, 0, rawImage90.Width, rawImage90.Height), rawImage90.RawImageData, rawImage90.Step, 0);

                            WriteableBitmap writeableBitmap135 = new WriteableBitmap(rawImage135.Width, rawImage135.Height, 96, 96, PixelFormats.Gray8, null);
                            writeableBitmap135.WritePixels(new System.Windows.Int32Rect(0, 0, rawImage135.Width, rawImage135.Height), rawImage135.RawImageData, rawImage135.Step, 0);

                            SaveWriteableBitmapToFile(writeableBitmap0, Path.Combine(directory, fileNameWithoutExtension + "0" + extension));
                            SaveWriteableBitmapToFile(writeableBitmap45, Path.Combine(directory, fileNameWithoutExtension + "45" + extension));
                            SaveWriteableBitmapToFile(writeableBitmap90, Path.Combine(directory, fileNameWithoutExtension + "90" + extension));
                            SaveWriteableBitmapToFile(writeableBitmap135, Path.Combine(directory, fileNameWithoutExtension + "135" + extension));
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
        /// Picks the encoder from the lower-cased extension; any other extension, or none, still
        /// gets PNG data. FileMode.Create replaces an existing file, and the using block closes the
        /// stream even when encoding fails.
        /// </summary>
        private void SaveWriteableBitmapToFile(WriteableBitmap writeableBitmap, string filePath)
        {
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    BitmapEncoder bitmapEncoder;
                    string extension = Path.GetExtension(filePath).ToLower();
                    if (extension == ".bmp")
                    {
                        bitmapEncoder = new BmpBitmapEncoder();
                    }
                    else if (extension == ".jpg" || extension == ".jpeg")
                    {
                        bitmapEncoder = new JpegBitmapEncoder();
                    }
                    else if (extension == ".png")
                    {
                        bitmapEncoder = new PngBitmapEncoder();
                    }
                    else
                    {
                        bitmapEncoder = new PngBitmapEncoder();
                    }

                    bitmapEncoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
                    bitmapEncoder.Save(fileStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns left by 90 degrees about the centre of the first bitmap. From 0 the angle runs
        /// -90, -180, -270, -360, then -450 wraps to -90.
        /// </summary>
        private void LeftRotateImage()
        {
            try
            {
                if (ImageSource0 != null)
                {
                    _rotate -= 90;
                    if (_rotate < -360) _rotate += 360;

                    TransformGroup transformGroup = new TransformGroup();
                    RotateTransform rotateTransform = new RotateTransform(_rotate, ImageSource0.Width / 2, ImageSource0.Height / 2);
                    transformGroup.Children.Add(rotateTransform);
                    // A new group is assigned each time so SetProperty sees a new reference and
                    // raises the change.
                    LayoutTransformGroup = transformGroup;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns right by 90 degrees; from 0 the angle runs 90, 180, 270, 360, then 450 wraps to
        /// 90.
        /// </summary>
        private void RightRotateImage()
        {
            try
            {
                if (ImageSource0 != null)
                {
                    _rotate += 90;
                    if (_rotate > 360) _rotate -= 360;

                    TransformGroup transformGroup = new TransformGroup();
                    RotateTransform rotateTransform = new RotateTransform(_rotate, ImageSource0.Width / 2, ImageSource0.Height / 2);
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
        /// Writes the value into the device node's data and publishes a refresh so other views read
        /// it again; does nothing before Init has stored the node.
        /// </summary>
        private void UpdateDeviceNodeData(object key, object value)
        {
            try
            {
                if (_deviceNode != null)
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
        /// Always true, so Prism reuses this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Only turns degree mode off; a running grab keeps going while ribbon commands are
        /// ignored.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsDegreeMode = false;
        }

        /// <summary>
        /// Initializes on the first navigation and calls DegreeGrabStart on each one; its guard
        /// makes the call a no-op while a grab thread exists. Degree mode is turned on in finally
        /// even when setup fails, and any exception is swallowed.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (_deviceNode == null)
                {
                    Init(navigationContext.Parameters.GetValue<DeviceNode>("DeviceNode"),
                         navigationContext.Parameters.GetValue<SolmetorDevice>("Device"),
                         navigationContext.Parameters.GetValue<ConcurrentQueue<RawImage>>("RawImageQueue"));
                }

                if (_solmetorDevice != null)
                {
                    DegreeGrabStart();
                }
            }
            catch (Exception)
            { }
            finally
            {
                IsDegreeMode = true;
            }
        }
        #endregion
    }
}
