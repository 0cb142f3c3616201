/*
 * Opens one camera in its own window, connects to it over GigE Vision or USB3 Vision according to
 * the device type, and shows its images and stream statistics. Load picks the connect path. The
 * connect path builds the device, stream, pipeline and acquisition manager, which the rest of the
 * form shares through fields, then adds parameter-browser tabs and starts the display thread. For
 * GigE devices the setup role decides what is built: control and reception, control only, or
 * reception only from a multicast address. The buttons drive acquisition, two timers poll
 * statistics and refresh the browsers, and Disconnect tears everything down; library callbacks are
 * posted to the UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using PvDotNet;
using PvGUIDotNet;

namespace meltaNix
{
	public class DeviceWindows : System.Windows.Forms.Form
	{
		private const ushort _cBufferCount = 16;
		private readonly PvDeviceInfo _deviceInfo;
		private PvDevice _device;
		private PvStream _stream;
		private PvPipeline _pipeline;
		private readonly SetupData _setupData;
		/// <summary>
		/// Created by StartStreaming or by the controller branch of ConnectGEV, and nulled by
		/// StopStreaming; EnableControls treats null as stopped.
		/// </summary>
		private PvAcquisitionStateManager _acquisitionManager;
		/// <summary>
		/// Created once per form and reused across connects; its IsRunning flag tells StopStreaming
		/// whether streaming was set up.
		/// </summary>
		private readonly PvDisplayThread _displayThread;
		private readonly GenericHandler _disconnectedHandler;
		private readonly GenericHandler _acquisitionStateChangedHandler;
		/// <summary>
		/// Shared with the caller and keyed by serial number: set to true when this window loads
		/// and to false while it closes, so the map shows which devices have an open window.
		/// </summary>
		private readonly Dictionary<string, bool> _openStatusPairs;
		private PvGenBrowserControl _deviceBrowserControl;
		private PvGenBrowserControl _streamBrowserControl;
		/// <summary>
		/// Packet-size hint for unicast GigE streaming; the three-argument constructor leaves it at
		/// 1424, the four-argument one overwrites it, possibly with null.
		/// </summary>
		private readonly long? _jumboPacket = 1424;
		/// <summary>
		/// Parameterless callback used with BeginInvoke to run disconnect and state-change handling
		/// on the UI thread.
		/// </summary>
		private delegate void GenericHandler();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private PvGUIDotNet.PvDisplayControl displayControl;
		private System.Windows.Forms.Button btnPlay;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelCount;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelFPS;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelBandwidth;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel6;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel7;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelErrorCount;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel9;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLastError;
		private System.Windows.Forms.Timer statusTimer;
		private System.Windows.Forms.Timer refreshTimer;
		private System.Windows.Forms.TabControl tabControl1;

		/// <summary>
		/// Designer-only constructor: no device, setup data, status map or handlers are set.
		/// </summary>
		public DeviceWindows()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public DeviceWindows(PvDeviceInfo aDeviceInfo, Dictionary<string, bool> aOpenStatusPairs, SetupData setupData)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Handlers are wrapped in delegates once so the library callbacks can post them to the
			// UI thread.
			_disconnectedHandler += OnDisconnected;
			_acquisitionStateChangedHandler += OnAcquisitionStateChanged;
			_displayThread = new PvDisplayThread();
			_displayThread.OnBufferDisplay += OnBufferDisplay;

			_deviceInfo = aDeviceInfo;
			_openStatusPairs = aOpenStatusPairs;
			_setupData = setupData;
		}
		public DeviceWindows(PvDeviceInfo aDeviceInfo, Dictionary<string, bool> aOpenStatusPairs, SetupData setupData, long? jumboPacket)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_disconnectedHandler += OnDisconnected;
			_acquisitionStateChangedHandler += OnAcquisitionStateChanged;
			_displayThread = new PvDisplayThread();
			_displayThread.OnBufferDisplay += OnBufferDisplay;

			_deviceInfo = aDeviceInfo;
			_openStatusPairs = aOpenStatusPairs;
			_setupData = setupData;
			_jumboPacket = jumboPacket;
		}

		/// <summary>
		/// Marks the device as open, titles the window, then connects by transport type. The title
		/// is model and serial, plus role and multicast address:port when streaming to multicast; a
		/// multicast setup with a role outside the three checked keeps the designer title.
		/// </summary>
		private void DeviceWindows_Load(object sender, System.EventArgs e)
		{
			_openStatusPairs[_deviceInfo.SerialNumber] = true;

			if (_setupData.StreamDestination != StreamDestination.Multicast)
			{
				Text = _deviceInfo.ModelName + "_" + _deviceInfo.SerialNumber;
			}
			else if (_setupData.Role == Role.Both)
			{
				Text = _deviceInfo.ModelName + "_" + _deviceInfo.SerialNumber + "(Controller and data receiver)";
			}
			else if (_setupData.Role == Role.Controller)
			{
				Text = _deviceInfo.ModelName + "_" + _deviceInfo.SerialNumber + "(Controller - " +
					_setupData.IpAddress + ":" + _setupData.Port + ")";
			}
			else if (_setupData.Role == Role.DataReceiver)
			{
				Text = _deviceInfo.ModelName + "_" + _deviceInfo.SerialNumber + "(Data receiver - " +
					_setupData.IpAddress + ":" + _setupData.Port + ")";
			}

			// Any type other than GEV or U3V shows an error and closes; Close runs FormClosing,
			// which calls Disconnect and marks the device as not open.
			if (_deviceInfo.Type == PvDeviceInfoType.GEV)
			{
				ConnectGEV();
			}
			else if (_deviceInfo.Type == PvDeviceInfoType.U3V)
			{
				ConnectU3V();
			}
			else
			{
				MessageBox.Show("Unsupported device type: " + _deviceInfo.Type, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}
		}

		/// <summary>
		/// Scales a height given for 96 DPI to the screen's vertical DPI and truncates; at 144 DPI,
		/// 657 becomes 657 × 1.5 = 985.5, returned as 985.
		/// </summary>
		private int GetScaledHeight(int defaultHeight)
		{
			using (Graphics graphics = CreateGraphics())
			{
				float dpiScaleY = graphics.DpiY / 96;
				return (int)( defaultHeight * dpiScaleY );
			}
		}

		/// <summary>
		/// Disconnect copes with nothing being connected, as after a failed connect attempt.
		/// </summary>
		private void DeviceWindows_FormClosing(object sender, FormClosingEventArgs e)
		{
			Disconnect();
			_openStatusPairs[_deviceInfo.SerialNumber] = false;
		}

		/// <summary>
		/// Connects a GigE Vision device according to the role. Disconnect runs first so any
		/// earlier device, stream and pipeline are released. On a PvException the message is shown,
		/// everything is torn down and the form closes.
		/// </summary>
		private void ConnectGEV()
		{
			Disconnect();
			try
			{
				_device = new PvDeviceGEV();
				PvDeviceGEV gevDevice = _device as PvDeviceGEV;
				if (_setupData.Role == Role.Both)
				{
					_device.Connect(_deviceInfo.ConnectionID);

					//
					// Open stream - have the PvDevice do it for us.
					//
					PvStreamGEV streamGEV;
					_stream = new PvStreamGEV();
					streamGEV = _stream as PvStreamGEV;
					if (_setupData.StreamDestination == StreamDestination.Multicast)
					{
						// Multicast: the stream listens on the configured group address and port,
						// the device is told to send there, and the packet size is fixed at 1424
						// whatever the hint.
						streamGEV.Open(_deviceInfo, _setupData.IpAddress, (ushort)_setupData.Port);
						_device.Parameters.SetIntegerValue("GevSCPSPacketSize", 1424);
						gevDevice.SetStreamDestination(_setupData.IpAddress, (ushort)_setupData.Port);
					}
					else
					{
						_stream.Open(_deviceInfo);
						// Above 8192 gives 8192, above 4096 gives 4096, anything else gives 1424,
						// including a null hint, since lifted comparisons with null are false; for
						// example 9000 selects 8192 and 5000 selects 4096.
						if (_jumboPacket > 8192)
						{
							_device.Parameters.SetIntegerValue("GevSCPSPacketSize", 8192);
						}
						else if (_jumboPacket > 4096)
						{
							_device.Parameters.SetIntegerValue("GevSCPSPacketSize", 4096);
						}
						else
						{
							_device.Parameters.SetIntegerValue("GevSCPSPacketSize", 1424);
						}
						// The destination is the local IP and port the stream obtained when
						// opened, so the stream must be opened before this call.
						gevDevice.SetStreamDestination(streamGEV.LocalIPAddress, streamGEV.LocalPort);
					}

					//
					// Get all the params we need to set
					//
					PvGenParameterArray streamParams = _stream.Parameters;

					streamParams.SetIntegerValue("MaximumPendingResends", 128);
					streamParams.SetIntegerValue("MaximumResendRequestRetryByPacket", 3);

					//
					// 15 packets per request *3 retries is well below the 256 pending
					// maximum. Timeout must be large enough to wait for 15 packets plus
					// network delay.
					//
					streamParams.SetIntegerValue("MaximumResendGroupSize", 15);
					streamParams.SetIntegerValue("ResendRequestTimeout", 8000);

					//
					// Create the PvPipeline object
					//
					_pipeline = new PvPipeline(_stream)
					{
						HandleBufferTooSmall = true
					};
					// With HandleBufferTooSmall set, OnBufferTooSmall decides how the pipeline
					// reacts when a frame exceeds its buffers.
					_pipeline.OnBufferTooSmall += OnBufferTooSmall;

					// Link loss is reported on a library thread; OnLinkDisconnected forwards it to
					// the UI thread.
					_device.OnLinkDisconnected += OnLinkDisconnected;


					// create device controls
					var deviceTab = new TabPage()
					{
						Text = "Device control"
					};
					// Shows parameters up to Guru visibility; the height is 657 scaled to the
					// screen DPI.
					_deviceBrowserControl = new PvGenBrowserControl
					{
						Dock = DockStyle.Top,
						Height = GetScaledHeight(657),
						GenParameterArray = _device.Parameters,
						Visibility = PvGenVisibility.Guru
					};
					deviceTab.Controls.Add(_deviceBrowserControl);
					tabControl1.TabPages.Add(deviceTab);

					// create stream controls
					var streamTab = new TabPage()
					{
						Text = "Image stream control"
					};
					_streamBrowserControl = new PvGenBrowserControl
					{
						Dock = DockStyle.Top,
						Height = GetScaledHeight(657),
						GenParameterArray = _stream.Parameters
					};
					streamTab.Controls.Add(_streamBrowserControl);
					tabControl1.TabPages.Add(streamTab);

					// Starts the display thread and pipeline; acquisition itself begins only when
					// Play is pressed.
					StartStreaming();
					EnableControls();
				}
				else if (_setupData.Role == Role.Controller)
				{
					// Control-only access: the camera is told to send to the multicast address,
					// but this window opens no stream, pipeline or display thread.
					gevDevice.Connect(_deviceInfo.ConnectionID, PvAccessType.Control);
					_device.Parameters.SetIntegerValue("GevSCPSPacketSize", 1424);
					gevDevice.SetStreamDestination(_setupData.IpAddress, (ushort)_setupData.Port);

					_device.OnLinkDisconnected += OnLinkDisconnected;

					// Built without a stream, so Play and Stop here drive the camera alone;
					// StopStreaming disposes it through its early return, because the display
					// thread never runs in this role.
					_acquisitionManager = new PvAcquisitionStateManager(_device);
					_acquisitionManager.OnAcquisitionStateChanged += OnAcquisitionStateChanged;

					// create device controls
					var deviceTab = new TabPage
					{
						Text = "Device control"
					};
					_deviceBrowserControl = new PvGenBrowserControl
					{
						Dock = DockStyle.Top,
						Height = GetScaledHeight(657),
						GenParameterArray = _device.Parameters,
						Visibility = PvGenVisibility.Guru
					};
					deviceTab.Controls.Add(_deviceBrowserControl);
					tabControl1.TabPages.Add(deviceTab);

					EnableControls();
				}
				else if (_setupData.Role == Role.DataReceiver)
				{
					// Read-only access: the device is only watched for link loss while the stream
					// joins the multicast group a controller directs the camera to.
					gevDevice.Connect(_deviceInfo.ConnectionID, PvAccessType.ReadOnly);

					//
					// Open stream - have the PvDevice do it for us.
					//
					_stream = new PvStreamGEV();
					(_stream as PvStreamGEV).Open(_deviceInfo, _setupData.IpAddress, (ushort)_setupData.Port);
					// Lost packets are not requested again by this receiver.
					_stream.Parameters.SetBooleanValue("RequestMissingPackets", false);

					//
					// Create the PvPipeline object
					//
					_pipeline = new PvPipeline(_stream)
					{
						HandleBufferTooSmall = true
					};
					_pipeline.OnBufferTooSmall += OnBufferTooSmall;

					_device.OnLinkDisconnected += OnLinkDisconnected;

					// create stream controls
					var streamTab = new TabPage()
					{
						Text = "Image stream control"
					};
					_streamBrowserControl = new PvGenBrowserControl
					{
						Dock = DockStyle.Top,
						Height = GetScaledHeight(657),
						GenParameterArray = _stream.Parameters
					};
					streamTab.Controls.Add(_streamBrowserControl);
					tabControl1.TabPages.Add(streamTab);

					StartStreaming();
					EnableControls();
					// Both buttons stay disabled in this role, so the timers are started here
					// instead of by Play.
					statusTimer.Start();
					refreshTimer.Start();
				}
				else
				{
					MessageBox.Show("Invalid role specified in setup data.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					Disconnect();
					Close();
				}
			}
			catch (PvException ex)
			{
				// A busy GigE device is recognised by the text of the result description and gets
				// a short message instead of the full exception text.
				if (ex.Result.Description.Contains("The device is probably already in use."))
				{
					MessageBox.Show("The device is probably already in use.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Disconnect();
				Close();
			}
		}

		/// <summary>
		/// Connects a USB3 Vision device with a stream opened on it; the role is not consulted.
		/// Failure handling matches ConnectGEV, except that a busy device is recognised by the
		/// ACCESS_DENIED result code.
		/// </summary>
		private void ConnectU3V()
		{
			Disconnect();
			try
			{
				//
				// Connect to device- display access will be granted.
				//
				_device = PvDevice.CreateAndConnect(_deviceInfo.ConnectionID);

				//
				// Open stream - have the PvDevice do it for us.
				//
				_stream = PvStream.CreateAndOpen(_deviceInfo);

				var u3VDeviceInfo = _deviceInfo as PvDeviceInfoU3V;
				PvGenParameterArray deviceParams = _device.Parameters;
				// Only high-speed links get a custom payload transfer size of 16384; low, full and
				// other speeds keep the library default.
				switch (u3VDeviceInfo.Speed)
				{
					case PvUSBSpeed.Low:
					case PvUSBSpeed.Full:
						break;
					case PvUSBSpeed.High:
						// Sets the size of the largest packet we can receive from the host controller.
						// The GenTL standard PvStreamU3V "PayloadTransferSize" must still be updated by the appli cation
						// if using a GenTL producer supporting automatic negociation.
						// This setting can be modified to improve the performances but must not exceed the value defined
						// by the host controller.
						_device.CommunicationParameters.SetIntegerValue("SICustomPayloadTransferSize", 16384);
						break;
					default:
						break;
				}

				//
				// Create the PvPipeline object
				//
				_pipeline = new PvPipeline(_stream)
				{
					HandleBufferTooSmall = true
				};
				_pipeline.OnBufferTooSmall += OnBufferTooSmall;

				_device.OnLinkDisconnected += OnLinkDisconnected;

				// create device controls
				var deviceTab = new TabPage()
				{
					Text = "Device control"
				};
				_deviceBrowserControl = new PvGenBrowserControl
				{
					Dock = DockStyle.Top,
					Height = GetScaledHeight(657),
					GenParameterArray = _device.Parameters,
					Visibility = PvGenVisibility.Guru
				};
				deviceTab.Controls.Add(_deviceBrowserControl);
				tabControl1.TabPages.Add(deviceTab);

				// create stream controls
				var streamTab = new TabPage()
				{
					Text = "Image stream control"
				};
				_streamBrowserControl = new PvGenBrowserControl
				{
					Dock = DockStyle.Top,
					Height = GetScaledHeight(657),
					GenParameterArray = _stream.Parameters
				};
				streamTab.Controls.Add(_streamBrowserControl);
				tabControl1.TabPages.Add(streamTab);

				StartStreaming();
				EnableControls();
			}
			catch (PvException ex)
			{
				if (ex.Result.Code == PvResultCode.ACCESS_DENIED)
				{
					MessageBox.Show("The device is probably already in use.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				Disconnect();
				Close();
			}
		}

		private void StartStreaming()
		{
			// Requires _device, _stream and _pipeline to be set. The display thread starts on the
			// pipeline first, then the acquisition manager is created for device and stream, then
			// the pipeline starts.
			_displayThread.Start(_pipeline, _device.Parameters);
			_displayThread.Priority = PvThreadPriority.Normal;

			//
			// Tell the device to start streaming to us.
			//
			_acquisitionManager = new PvAcquisitionStateManager(_device, _stream);
			_acquisitionManager.OnAcquisitionStateChanged += OnAcquisitionStateChanged;

			//
			// Start pipeline
			//
			_pipeline.Start();
		}

		private void OnBufferDisplay(PvDisplayThread aDisplayThread, PvBuffer aBuffer)
		{
			// Runs for each buffer the display thread hands over.
			displayControl.Display(aBuffer);
		}

		private void OnBufferTooSmall(PvPipeline aPipeline, ref bool aReallocAll, ref bool aResetStats)
		{
			// Asks the pipeline to reallocate every buffer and reset its statistics whenever a
			// received frame does not fit.
			aReallocAll = true;
			aResetStats = true;
		}

		/// <summary>
		/// Tears down in a fixed order: display thread told to stop, camera stopped if locked,
		/// manager disposed, pipeline stopped, then the wait for the display thread. A second call
		/// after teardown finds the display thread not running and returns early.
		/// </summary>
		private void StopStreaming()
		{
			//
			// The device - send a message...
			//
			if (!_displayThread.IsRunning)
			{
				// The Controller role has an acquisition manager but no display thread.
				_acquisitionManager?.Dispose();
				_acquisitionManager = null;
				return;
			}
			_displayThread.Stop(false);

			// A failure to stop the camera is ignored so the rest of the teardown still runs.
			try
			{
				//
				// Are we in acquisition state?
				//
				if (_acquisitionManager.State == PvAcquisitionState.Locked)
				{
					//
					// Yes - stop it...
					//
					_acquisitionManager.Stop();
				}
			}
			catch (PvException)
			{
			}

			_acquisitionManager.Dispose();
			_acquisitionManager = null;

			//
			// Stop the pipeline
			//
			if (_pipeline.IsStarted)
			{
				_pipeline.Stop();
			}

			//
			// Wait for thread exit
			//
			_displayThread.WaitComplete();
		}

		/// <summary>
		/// Sizes pipeline buffers to the device's current payload and resets the pipeline before
		/// starting, so a payload changed in the device browser since the last run is honoured;
		/// stream packet statistics and display counters restart at zero.
		/// </summary>
		private void StartAcquisition()
		{
			//
			// Get the payload size of the device.
			//
			uint lSize = _device.PayloadSize;

			//
			// If the buffer size has changed...
			//
			_pipeline.BufferSize = lSize;
			_pipeline.Reset();

			PvGenParameterArray streamParams = _stream.Parameters;

			//
			// We are sending images now - reset all packet stats...
			//
			streamParams.GetCommand("Reset").Execute();

			//
			// Reset frame rates, counts etc
			//
			_displayThread.ResetStatistics();

			//
			// Start the acquisition.
			//
			_acquisitionManager.Start();
		}


		private void StopAcquisition()
		{
			//
			// Tell the device to stop acquistion - may generate exception, but polling
			// will cause the state display to be updated.
			//
			_acquisitionManager.Stop();
		}

		/// <summary>
		/// Stops timers, streaming, pipeline, stream and device in that order and nulls each field,
		/// so it can run repeatedly: before each connect, on connect failure, on link loss and
		/// again on closing.
		/// </summary>
		private void Disconnect()
		{
			statusTimer.Stop();
			refreshTimer.Stop();

			//
			// Stop the streaming thread.
			//
			StopStreaming();

			//
			// Stop and free the PvPipeline object
			//
			_pipeline?.Dispose();
			_pipeline = null;

			//
			// Close the opened stream
			//
			_stream?.Close();
			_stream?.Dispose();
			_stream = null;

			//
			// Disconnect from device.
			//
			// A device whose connection failed or whose link was lost is released as well.
			if (_device != null)
			{
				// The link handler is removed before disconnecting so no further loss event is
				// forwarded for this device.
				_device.OnLinkDisconnected -= OnLinkDisconnected;

				if (_device.IsConnected)
					_device.Disconnect();
				_device.Dispose();
				_device = null;
			}

			// Clears the last image and resets the buttons to the stopped state.
			displayControl.Clear();

			EnableInterface();
		}

		private void BtnPlay_Click(object sender, System.EventArgs e)
		{
			// Roles with a stream resize buffers, start acquisition and start both timers; the
			// controller only starts the camera, since it has no stream for the status timer to
			// read.
			if (_setupData.Role != Role.Controller)
			{
				try
				{
					StartAcquisition();
					statusTimer.Start();
					refreshTimer.Start();
				}
				catch (PvException ex)
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				try
				{
					_acquisitionManager.Start();
				}
				catch (PvException ex)
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void BtnStop_Click(object sender, System.EventArgs e)
		{
			// Timers stop before acquisition so no statistics poll runs during stopping; button
			// states update later from the acquisition state callback.
			if (_setupData.Role != Role.Controller)
			{
				refreshTimer.Stop();
				statusTimer.Stop();

				//
				// StopStreaming the image - may generate exception, but polling
				// will cause the state display to be updated.
				//
				try
				{
					StopAcquisition();
				}
				catch (PvException ex)
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				try
				{
					_acquisitionManager.Stop();
				}
				catch (PvException ex)
				{
					MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Polls stream statistics every 200 ms into the status bar; the bandwidth value is divided
		/// by one million for the Mbps label, so 250000000 shows as 250.00. Timers run only in
		/// roles that have a stream.
		/// </summary>
		private void StatusTimer_Tick(object sender, System.EventArgs e)
		{
			PvGenParameterArray streamParams = _stream.Parameters;

			//
			// Get data from the stream - we may want to update our display...
			//
			var blocks = streamParams.GetIntegerValue("BlockCount");
			var fps = streamParams.GetFloatValue("AcquisitionRate");
			var bandwidth = streamParams.GetFloatValue("Bandwidth");
			var lErrors = streamParams.GetIntegerValue("ErrorCount");
			var lastError = streamParams.GetEnumValueAsString("LastError");

			toolStripStatusLabelCount.Text = blocks.ToString();
			toolStripStatusLabelFPS.Text = fps.ToString("F2");
			toolStripStatusLabelBandwidth.Text = (bandwidth / 1.0E6).ToString("F2");
			toolStripStatusLabelErrorCount.Text = lErrors.ToString();
			toolStripStatusLabelLastError.Text = lastError;
		}

		//
		// PvDevice event callback - called from our thread...
		//
		private void OnLinkDisconnected(PvDevice aDevice)
		{
			// Called on a library thread, so the handling is posted to the UI thread instead of
			// touching the form here.
			BeginInvoke(_disconnectedHandler);
		}

		private void OnDisconnected()
		{
			// Runs on the UI thread after link loss; Close then runs FormClosing and Disconnect
			// again, which finds everything already released.
			MessageBox.Show("Connection to device lost.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

			StopStreaming();
			Disconnect();
			Close();
		}

		private void EnableInterface()
		{
			EnableControls();
		}

		private void EnableControls()
		{
			// Data receivers never get Play or Stop; otherwise no manager counts as stopped, and
			// with a manager Play is enabled only while the camera is unlocked and Stop only while
			// it is not.
			if (_setupData.Role == Role.DataReceiver)
			{
				btnPlay.Enabled = false;
				btnStop.Enabled = false;
			}
			else if (_acquisitionManager == null)
			{
				btnPlay.Enabled = true;
				btnStop.Enabled = false;
			}
			else
			{
				bool lIsStopped = (_acquisitionManager.State == PvAcquisitionState.Unlocked);

				btnPlay.Enabled = lIsStopped;
				btnStop.Enabled = !lIsStopped;
			}
		}

		//
		// Invoked by PvAquisitionStateManager
		//
		private void OnAcquisitionStateChanged(PvDevice aDevice, PvStream aStream, UInt32 aSource, PvAcquisitionState aState)
		{
			//
			// PvAquisitionStateManager callback - from a different thread - deal 
			// with it in our thread after the current loop has exited - 
			// otherwise the object can be deleted before we get the callback...
			//
			BeginInvoke(_acquisitionStateChangedHandler);
		}

		//
		// Invoked by PvAquisitionStateManager
		//
		private void OnAcquisitionStateChanged()
		{
			// Brings the buttons in line with the new acquisition state.
			EnableControls();
		}

		/// <summary>
		/// Every second, invalidates the cached values of both browsers so they re-read parameters
		/// the camera may have changed; either browser may be absent depending on role.
		/// </summary>
		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			// device controls
			_deviceBrowserControl?.GenParameterArray.InvalidateCache();

			// stream controls
			_streamBrowserControl?.GenParameterArray.InvalidateCache();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only designer components are disposed here; camera, stream and pipeline are released
			// by Disconnect during FormClosing.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the image view, an empty tab control that the connect methods fill, the buttons
		/// and the status bar; the 200 ms status and 1000 ms refresh timers are created here but
		/// not started.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceWindows));
			this.displayControl = new PvGUIDotNet.PvDisplayControl();
			this.btnPlay = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelCount = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelFPS = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelBandwidth = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel6 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel7 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelErrorCount = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel9 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelLastError = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusTimer = new System.Windows.Forms.Timer(this.components);
			this.refreshTimer = new System.Windows.Forms.Timer(this.components);
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// displayControl
			// 
			this.displayControl.BackgroundColor = System.Drawing.Color.DarkGray;
			this.displayControl.Location = new System.Drawing.Point(17, 87);
			this.displayControl.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
			this.displayControl.Name = "displayControl";
			this.displayControl.ROI = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.displayControl.Size = new System.Drawing.Size(1151, 1017);
			this.displayControl.TabIndex = 0;
			this.displayControl.TextOverlay = "";
			this.displayControl.TextOverlayColor = System.Drawing.Color.Lime;
			this.displayControl.TextOverlayOffsetX = 10;
			this.displayControl.TextOverlayOffsetY = 10;
			this.displayControl.TextOverlaySize = 18;
			// 
			// btnPlay
			// 
			this.btnPlay.FlatAppearance.BorderSize = 0;
			this.btnPlay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnPlay.Image = global::meltaNix.Properties.Resources.play;
			this.btnPlay.Location = new System.Drawing.Point(17, 18);
			this.btnPlay.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.Size = new System.Drawing.Size(57, 60);
			this.btnPlay.TabIndex = 2;
			this.btnPlay.UseVisualStyleBackColor = true;
			this.btnPlay.Click += new System.EventHandler(this.BtnPlay_Click);
			// 
			// btnStop
			// 
			this.btnStop.FlatAppearance.BorderSize = 0;
			this.btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnStop.Image = global::meltaNix.Properties.Resources.stop_button;
			this.btnStop.Location = new System.Drawing.Point(83, 18);
			this.btnStop.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(57, 60);
			this.btnStop.TabIndex = 3;
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.Click += new System.EventHandler(this.BtnStop_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripStatusLabelCount,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabelFPS,
            this.toolStripStatusLabel4,
            this.toolStripStatusLabelBandwidth,
            this.toolStripStatusLabel6,
            this.toolStripStatusLabel7,
            this.toolStripStatusLabelErrorCount,
            this.toolStripStatusLabel9,
            this.toolStripStatusLabelLastError});
			this.statusStrip1.Location = new System.Drawing.Point(0, 1110);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 20, 0);
			this.statusStrip1.Size = new System.Drawing.Size(1691, 32);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 4;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel
			// 
			this.toolStripStatusLabel.Margin = new System.Windows.Forms.Padding(10, 3, 0, 2);
			this.toolStripStatusLabel.Name = "toolStripStatusLabel";
			this.toolStripStatusLabel.Size = new System.Drawing.Size(73, 27);
			this.toolStripStatusLabel.Text = "Stream:";
			// 
			// toolStripStatusLabelCount
			// 
			this.toolStripStatusLabelCount.Name = "toolStripStatusLabelCount";
			this.toolStripStatusLabelCount.Size = new System.Drawing.Size(22, 25);
			this.toolStripStatusLabelCount.Text = "0";
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(61, 25);
			this.toolStripStatusLabel2.Text = "imges";
			// 
			// toolStripStatusLabelFPS
			// 
			this.toolStripStatusLabelFPS.Margin = new System.Windows.Forms.Padding(15, 3, 0, 2);
			this.toolStripStatusLabelFPS.Name = "toolStripStatusLabelFPS";
			this.toolStripStatusLabelFPS.Size = new System.Drawing.Size(45, 27);
			this.toolStripStatusLabelFPS.Text = "N/A";
			// 
			// toolStripStatusLabel4
			// 
			this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
			this.toolStripStatusLabel4.Size = new System.Drawing.Size(37, 25);
			this.toolStripStatusLabel4.Text = "fps";
			// 
			// toolStripStatusLabelBandwidth
			// 
			this.toolStripStatusLabelBandwidth.Margin = new System.Windows.Forms.Padding(15, 3, 0, 2);
			this.toolStripStatusLabelBandwidth.Name = "toolStripStatusLabelBandwidth";
			this.toolStripStatusLabelBandwidth.Size = new System.Drawing.Size(45, 27);
			this.toolStripStatusLabelBandwidth.Text = "N/A";
			// 
			// toolStripStatusLabel6
			// 
			this.toolStripStatusLabel6.Name = "toolStripStatusLabel6";
			this.toolStripStatusLabel6.Size = new System.Drawing.Size(59, 25);
			this.toolStripStatusLabel6.Text = "Mbps";
			// 
			// toolStripStatusLabel7
			// 
			this.toolStripStatusLabel7.Margin = new System.Windows.Forms.Padding(15, 3, 0, 2);
			this.toolStripStatusLabel7.Name = "toolStripStatusLabel7";
			this.toolStripStatusLabel7.Size = new System.Drawing.Size(106, 27);
			this.toolStripStatusLabel7.Text = "Error count:";
			// 
			// toolStripStatusLabelErrorCount
			// 
			this.toolStripStatusLabelErrorCount.Name = "toolStripStatusLabelErrorCount";
			this.toolStripStatusLabelErrorCount.Size = new System.Drawing.Size(22, 25);
			this.toolStripStatusLabelErrorCount.Text = "0";
			// 
			// toolStripStatusLabel9
			// 
			this.toolStripStatusLabel9.Margin = new System.Windows.Forms.Padding(15, 3, 0, 2);
			this.toolStripStatusLabel9.Name = "toolStripStatusLabel9";
			this.toolStripStatusLabel9.Size = new System.Drawing.Size(93, 27);
			this.toolStripStatusLabel9.Text = "Last error:";
			// 
			// toolStripStatusLabelLastError
			// 
			this.toolStripStatusLabelLastError.Name = "toolStripStatusLabelLastError";
			this.toolStripStatusLabelLastError.Size = new System.Drawing.Size(57, 25);
			this.toolStripStatusLabelLastError.Text = "None";
			// 
			// statusTimer
			// 
			this.statusTimer.Interval = 200;
			this.statusTimer.Tick += new System.EventHandler(this.StatusTimer_Tick);
			// 
			// refreshTimer
			// 
			this.refreshTimer.Interval = 1000;
			this.refreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
			// 
			// tabControl1
			// 
			this.tabControl1.Location = new System.Drawing.Point(1177, 87);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(502, 1017);
			this.tabControl1.TabIndex = 5;
			// 
			// DeviceWindows
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1691, 1142);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.btnPlay);
			this.Controls.Add(this.displayControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeviceWindows";
			this.Text = "DeviceWindows";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeviceWindows_FormClosing);
			this.Load += new System.EventHandler(this.DeviceWindows_Load);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
