/*
 * A WPF window that checks and switches camera drivers through one SolmetorDriverManager. The
 * window binds to itself, so the flag and list properties below reach the XAML through
 * PropertyChanged. After loading, it checks network adapters and the filter driver, then loads the
 * USB host list into a tree and checks the U3V driver, enabling each button to match what it
 * found. Each click handler calls the manager, updates the flags and buttons only on success, and
 * turns a false result into an error box. The manager lives from the constructor until the window
 * closes.
 */
using LanviNo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace welnoRel.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by NotifyPropertyChanged; the XAML bindings listen to it because DataContext is
        /// the window itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created once in the constructor, shared by every check and click handler, passed to
        /// NAConfigWindow, and disposed when the window closes.
        /// </summary>
        private readonly SolmetorDriverManager _solmetorDriverManager;

        private bool _isGigEInstalled;
        private bool _isU3VInstalled;
        /// <summary>
        /// Backing field for U3VRoot. Refreshes replace the whole collection rather than editing
        /// it, so the setter's notification is what makes the tree rebind.
        /// </summary>
        private ObservableCollection<SolmetorUSBHost> _u3vRoot;

        // WPF property notification
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Does nothing when nothing is subscribed. The CallerMemberName default fills in the
            // calling property's name, for example "IsU3VInstalled" when called from that setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value raises no notification and returns false. For U3VRoot the default
            // comparer is reference equality, so every newly built collection counts as a change.
            if (EqualityComparer<T>.Default.Equals(member, value))
                return false;

            member = value;
            NotifyPropertyChanged(propertyName);

            return true;
        }

        public bool IsGigEInstalled
        {
            get { return _isGigEInstalled; }
            set { SetProperty(ref _isGigEInstalled, value); }
        }

        public bool IsU3VInstalled
        {
            get { return _isU3VInstalled; }
            set { SetProperty(ref _isU3VInstalled, value); }
        }

        public ObservableCollection<SolmetorUSBHost> U3VRoot
        {
            get { return _u3vRoot; }
            set { SetProperty(ref _u3vRoot, value); }
        }

        /// <summary>
        /// Readonly, so it can be set only here or in the constructor; it stays empty if the
        /// constructor fails before reading the environment.
        /// </summary>
        private readonly string _solmetorCamRoot = string.Empty;

        public MainWindow()
        {
            try
            {
                // Must run first, because the handlers and checks use the named controls it
                // creates.
                InitializeComponent();

                // Makes bindings resolve against this window's own properties.
                this.DataContext = this;

                _solmetorDriverManager = new SolmetorDriverManager();

                // These fields already default to false, so SetProperty sees no change and no
                // notification is raised.
                IsGigEInstalled = false;
                IsU3VInstalled = false;

                U3VRoot = new ObservableCollection<SolmetorUSBHost>();

                // The CVSCAM_ROOT environment variable wins when it is defined; if it is
                // undefined, the call returns null and the fixed install path is used instead.
                _solmetorCamRoot = Environment.GetEnvironmentVariable("CVSCAM_ROOT") ?? "C:\\Program Files\\EVNEDOR\\solmetorCam";
            }
            catch (Exception ex)
            {
                // Any failure during construction, including creating the manager, shows its
                // message and then ends the whole process.
                MessageBox.Show(ex.Message);
                Environment.Exit(0);
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two checks sit in separate try blocks, so a failure in the network check
                // still lets the U3V check run.
                CheckNetworkAdapter();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                CheckU3VDevices();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void CheckNetworkAdapter()
        {
            try
            {
                // With no adapters, all three GigE buttons are disabled and IsGigEInstalled keeps
                // its earlier value.
                if (_solmetorDriverManager.GetNetworkAdapterCount() == 0)
                {
                    _gigeInstall.IsEnabled = false;
                    _gigeUninstall.IsEnabled = false;
                    _gigeAdvanced.IsEnabled = false;

                    return;
                }

                // Install and Uninstall are always set to opposite states that follow the
                // installed flag; the Advanced button is left as it was.
                if (_solmetorDriverManager.IsFilterDriverInstalled())
                {
                    IsGigEInstalled = true;
                    _gigeInstall.IsEnabled = false;
                    _gigeUninstall.IsEnabled = true;
                }
                else
                {
                    IsGigEInstalled = false;
                    _gigeInstall.IsEnabled = true;
                    _gigeUninstall.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Check Network Adapter", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CheckU3VDevices()
        {
            try
            {
                // UpdateU3VDevices rethrows its errors, so they land in this method's catch and
                // show under the "Check U3V Devices" title.
                UpdateU3VDevices();

                // Count is the number of USB hosts, not cameras. With no hosts, both buttons are
                // disabled, and _u3vEnable keeps whatever state the XAML gave it.
                if (U3VRoot.Count == 0)
                {
                    _u3vInstall.IsEnabled = false;
                    _u3vUninstall.IsEnabled = false;
                    return;
                }

                // The per-device Enable button is usable only while the U3V driver is installed.
                if (_solmetorDriverManager.IsU3VDriverInstalled())
                {
                    IsU3VInstalled = true;
                    _u3vInstall.IsEnabled = false;
                    _u3vUninstall.IsEnabled = true;
                    _u3vEnable.IsEnabled = true;
                }
                else
                {
                    IsU3VInstalled = false;
                    _u3vInstall.IsEnabled = true;
                    _u3vUninstall.IsEnabled = false;
                    _u3vEnable.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Check U3V Devices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateU3VDevices()
        {
            try
            {
                // Builds a new collection from the manager's list and assigns it through the
                // property, so the tree rebinds before ExpandAll walks it.
                U3VRoot = new ObservableCollection<SolmetorUSBHost>(_solmetorDriverManager.GetDeviceList());
                // ExpandAll generates the new containers before it expands them.
                ExpandAll(_u3vTree);
            }
            catch (Exception)
            {
                // Rethrows with the stack intact; each caller decides how to report the error
                // (message box, or silence for F5).
                throw;
            }
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            try
            {
                // Errors while disposing are swallowed so that closing the window is never
                // interrupted.
                _solmetorDriverManager.Dispose();
            }
            catch (Exception)
            {

            }
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F5 does the same as the Refresh button, but any error is ignored here instead of
                // shown.
                if(e.Key == Key.F5)
                {
                    UpdateU3VDevices();
                }
            }
            catch (Exception)
            {

            }
        }

        // GigE Driver Install
        private void OnGigEDriverInstallClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result is turned into an exception so that the single catch shows the
                // failure in the same kind of error box.
                if (_solmetorDriverManager.InstallFilterDriver())
                {
                    IsGigEInstalled = true;
                    _gigeInstall.IsEnabled = false;
                    _gigeUninstall.IsEnabled = true;
                }
                else
                {
                    throw new Exception("GigE Filter Driver Install Failed.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GigE Filter Driver Install", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // GigE Driver Uninstall
        private void OnGigEDriverUninstallClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_solmetorDriverManager.RemoveFilterDriver())
                {
                    IsGigEInstalled = false;
                    _gigeInstall.IsEnabled = true;
                    _gigeUninstall.IsEnabled = false;
                }
                else
                {
                    throw new Exception("GigE Filter Driver Uninstall Failed.");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GigE Filter Driver Uninstall", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        // GigE Driver Advanced
        private void OnGigEDriverAdvancedClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal dialog that shares this window's manager instance; any error while opening
                // it is silently ignored.
                NAConfigWindow win = new NAConfigWindow(_solmetorDriverManager);
                win.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        private void OnGigEDriverFirewallClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FirewallWindow win = new FirewallWindow();
                win.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        // U3V Driver Install
        private void OnU3VDriverInstallClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_solmetorDriverManager.InstallU3VDriver())
                {
                    IsU3VInstalled = true;
                    _u3vInstall.IsEnabled = false;
                    _u3vUninstall.IsEnabled = true;
                    _u3vEnable.IsEnabled = true;
                }
                else
                {
                    throw new Exception("U3V Driver Install Failed.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "U3V Driver Install", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // U3V Driver Uninstall
        private void OnU3VDriverUninstallClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_solmetorDriverManager.RemoveU3VDriver())
                {
                    IsU3VInstalled = false;
                    _u3vInstall.IsEnabled = true;
                    _u3vUninstall.IsEnabled = false;
                    _u3vEnable.IsEnabled = false;

                    // After removal, each listed camera's IsEnabled is cleared locally; the
                    // manager is not asked for a new list.
                    foreach (SolmetorUSBHost host in U3VRoot)
                    {
                        foreach (SolmetorDeviceInfoU3V device in host.Devices)
                        {
                            device.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    throw new Exception("U3V Driver Uninstall Failed.");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "U3V Driver Uninstall", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // U3V Device Driver Set
        private void OnU3VDriverEnableClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected item may be a host rather than a camera; the cast then gives null,
                // which leads to the "Please select a camera." error.
                SolmetorDeviceInfoU3V selectedDevice = _u3vTree.SelectedItem as SolmetorDeviceInfoU3V;

                if(selectedDevice != null)
                {
                    // A camera that is already enabled returns at once, without calling the
                    // manager again.
                    if (selectedDevice.IsEnabled == true) return;

                    // The camera's InstanceID tells the manager which device gets the driver;
                    // IsEnabled is set only after the manager reports success.
                    if (_solmetorDriverManager.UpdateU3VDriver(selectedDevice.InstanceID))
                    {
                        selectedDevice.IsEnabled = true;
                    }
                    else
                    {
                        throw new Exception("U3V Driver Install Failed.");
                    }
                }
                else
                {
                    throw new Exception("Please select a camera.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "U3V Driver Enable", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // U3V Device Driver Refresh
        private void OnU3VDriverRefreshClick(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateU3VDevices();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "U3V Driver Refresh", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Main Treeview Expand
        private void ExpandAll(TreeView treeView)
        {
            // Expands every host and its cameras after the list is replaced. The layout pass
            // generates the top-level containers, which do not exist yet after the rebind.
            treeView.UpdateLayout();
            // ContainerFromIndex returns null for any item whose container has not been generated,
            // and such items are skipped.
            for (int i = 0; i < treeView.Items.Count; ++i)
            {
                TreeViewItem tvi = treeView.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (tvi != null)
                    ExpandAllItems(tvi);
            }
        }
        private void ExpandAllItems(TreeViewItem item)
        {
            // Expanding and then calling UpdateLayout generates this item's child containers, so
            // the loop below can reach them. The recursion goes depth-first, expanding every level
            // from hosts down to cameras.
            item.IsExpanded = true;
            item.UpdateLayout();

            for (int i = 0; i < item.Items.Count; ++i)
            {
                TreeViewItem tvi = item.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (tvi != null)
                    ExpandAllItems(tvi);
            }
        }
    }
}
