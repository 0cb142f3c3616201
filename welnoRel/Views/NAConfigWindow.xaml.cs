/*
 * Lets the user pick a network adapter and view or change its driver, IP, jumbo packet and buffer
 * settings. Selecting an adapter calls ShowAdapter, which reads each value from the adapter into
 * the controls. Each button handler passes its change to Run, which reports any exception in a
 * message box and then calls ShowAdapter again. As a result the controls show the adapter's state
 * after the change, not what was typed.
 */
using LanviNo;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace welnoRel.Views
{
    /// <summary>
    /// Shows and changes the settings of each network adapter of the driver manager: filter driver
    /// enabled, IP addresses, jumbo packets, receive and transmit buffers, and opens the adapter's
    /// property dialogs. Every change is read back from the adapter afterwards.
    /// </summary>
    public partial class NAConfigWindow : Window
    {
        public NAConfigWindow(SolmetorDriverManager manager)
        {
            InitializeComponent();

            _adapters.ItemsSource = manager.GetNetworkAdapters();
            // Selecting the first adapter raises SelectionChanged, which fills the controls for
            // it.
            _adapters.SelectedIndex = 0;
        }

        private SolmetorNetworkAdapter Adapter
        {
            // This is null when nothing is selected, and Run and ShowAdapter then do nothing.
            get { return _adapters.SelectedItem as SolmetorNetworkAdapter; }
        }

        /// <summary>
        /// Runs one step on the selected adapter, shows its error, then shows the adapter again.
        /// </summary>
        private void Run(Action<SolmetorNetworkAdapter> action)
        {
            if (Adapter == null) return;
            try
            {
                action(Adapter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // This runs after a failure too, so a rejected value is replaced by the one the
            // adapter kept.
            ShowAdapter();
        }

        private void ShowAdapter()
        {
            SolmetorNetworkAdapter adapter = Adapter;
            if (adapter == null) return;
            try
            {
                _info.Text = string.Format("MAC {0}\nID {1}{2}", adapter.GetMacAddress(), adapter.ConnectionID,
                    adapter.IsRebootNeeded() ? "\nA reboot is needed for the driver change." : string.Empty);

                // Comparing with true treats a null result as off.
                _driverEnabled.IsEnabled = adapter.IsEBusDriverInstalled() == true;
                _driverEnabled.IsChecked = adapter.GetDriverEnabled() == true;

                var (ips, subnets) = adapter.GetIpAddresses();
                // Each line is an address and its mask separated by a space, the same form
                // OnStaticIpClick reads back.
                _ips.Text = string.Join(Environment.NewLine, ips.Select((ip, i) => ip + " " + subnets[i]));

                _jumbo.IsEnabled = adapter.IsJumboPacketAvailable();
                _jumbo.IsChecked = adapter.GetJumboPacketEnabled();
                // The size is read only when jumbo packets are available.
                _jumboValue.Text = _jumbo.IsEnabled ? adapter.GetJumboPacketValue() + " bytes" : "not available";

                ShowBuffers(adapter.IsReceiveBuffersAvailable(), adapter.GetReceiveBuffersValues, adapter.GetReceiveBuffersValue, _receive, _receiveSet, _receiveRange);
                ShowBuffers(adapter.IsTransmitBuffersAvailable(), adapter.GetTransmitBuffersValues, adapter.GetTransmitBuffersValue, _transmit, _transmitSet, _transmitRange);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The getters come in as delegates so they are called only when the buffers are available,
        /// since an adapter without them can throw NOT_SUPPORTED.
        /// </summary>
        private static void ShowBuffers(bool available, Func<(UInt32 defVal, UInt32 minVal, UInt32 maxVal)> values, Func<UInt32> value, TextBox box, Button set, TextBlock range)
        {
            box.IsEnabled = set.IsEnabled = available;
            box.Text = available ? value().ToString() : string.Empty;
            if (available)
            {
                var v = values();
                range.Text = string.Format("{0} to {1} (default {2})", v.minVal, v.maxVal, v.defVal);
            }
            else
            {
                range.Text = "not available";
            }
        }

        private void OnAdapterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowAdapter();
        }

        private void OnDriverEnabledClick(object sender, RoutedEventArgs e)
        {
            Run(a => a.SetDriverEnabled(_driverEnabled.IsChecked == true));
        }

        private void OnStaticIpClick(object sender, RoutedEventArgs e)
        {
            // Each line holds an address and its subnet mask, separated by blanks.
            string[][] pairs = _ips.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            Run(a => a.SetStaticIpAddresses(pairs.Select(p => p[0]).ToArray(), pairs.Select(p => p.Length > 1 ? p[1] : string.Empty).ToArray()));
        }

        private void OnDynamicIpClick(object sender, RoutedEventArgs e)
        {
            Run(a => a.SetDynamicIpAddress());
        }

        private void OnJumboClick(object sender, RoutedEventArgs e)
        {
            Run(a => a.SetJumboPacketEnabled(_jumbo.IsChecked == true));
        }

        private void OnReceiveBuffersClick(object sender, RoutedEventArgs e)
        {
            // UInt32.Parse runs inside Run, so text that is not a number or is too large is
            // reported in the message box instead of escaping the handler.
            Run(a => a.SetReceiveBuffersValue(UInt32.Parse(_receive.Text)));
        }

        private void OnTransmitBuffersClick(object sender, RoutedEventArgs e)
        {
            Run(a => a.SetTransmitBuffersValue(UInt32.Parse(_transmit.Text)));
        }

        private void OnDevicePropertiesClick(object sender, RoutedEventArgs e)
        {
            // Passes this window's native handle to the dialog call.
            Run(a => a.ShowDevicePropertiesDialog(new WindowInteropHelper(this).Handle));
        }

        private void OnIPv4PropertiesClick(object sender, RoutedEventArgs e)
        {
            Run(a => a.ShowIPv4PropertiesDialog(new WindowInteropHelper(this).Handle));
        }
    }
}
