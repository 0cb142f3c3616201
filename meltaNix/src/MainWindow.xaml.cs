/*
 * Builds a tree of camera interfaces and their devices, and opens a device window for a chosen
 * device. RefreshNode asks PvSystem for the interfaces. It keeps network adapters and USB host
 * controllers, and under each adds only devices whose vendor name contains a fixed filter text,
 * choosing icons through SetIconPath. The open-status dictionary and the setup data are handed to
 * every DeviceWindows. The list of those windows is used to close them when this window closes.
 * For network devices, JumboReader reads the adapter's jumbo packet size from the registry before
 * the device window is created.
 */
using Microsoft.Win32;
using PvDotNet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace meltaNix
{
    // TreeView Data      
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound as the tree's item source. It exposes the children of the hidden _root node, so
        /// clearing or adding to _root.Children updates the tree directly, and every top-level
        /// interface node gets _root as its Parent.
        /// </summary>
        public ObservableCollection<Node> Root
        {
            get { return _root.Children; }
        }
        private readonly Node _root = new Node();

        /// <summary>
        /// Maps a device serial number to whether it is marked open. Entries are added as false
        /// when a device is first found and are never removed here, so they survive a refresh. The
        /// same instance goes to each DeviceWindows, so changes made through it are read here on
        /// the next rebuild or open attempt.
        /// </summary>
        private readonly Dictionary<string, bool> _openStatusPairs = new Dictionary<string, bool>();

        /// <summary>
        /// Every device window created here, kept so Window_Closing can close them together.
        /// </summary>
        private readonly List<DeviceWindows> _deviceWindows = new List<DeviceWindows>();

        /// <summary>
        /// One SetupData instance shared by the setup dialog and every device window, so a value
        /// changed through one is seen by the others.
        /// </summary>
        private readonly SetupData _setupData = new SetupData();

        public MainWindow()
        {
            InitializeComponent();

            // Binding to this window makes the Root property reachable by the tree's XAML binding.
            this.DataContext = this;

            SplashScreen splashScreen = new SplashScreen("Image/evnedor_logo_v_n.png");
            // Passing false keeps the splash visible until it is closed below, so it stays up
            // while RefreshNode runs the device search synchronously.
            splashScreen.Show(false);

            RefreshNode();

            // Fades the splash out over one second once the tree is built.
            splashScreen.Close(new TimeSpan(0, 0, 0, 1));
        }

        //Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //Refresh button Click
        private void RefreshButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the existing interface nodes first, because RefreshNode only appends and
                // each refresh would otherwise duplicate the tree.
                _root.Children.Clear();
                RefreshNode();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        //Refresh Node
        private void RefreshNode()
        {
            // Any failure during search or enumeration is shown in a message box, and the nodes
            // added before the failure stay in the tree.
            try
            {
                using (PvSystem pvSystem = new PvSystem())
                {
                    // Find runs the discovery whose results the loops below walk.
                    pvSystem.Find();
                    foreach (PvInterface pvInterface in pvSystem)
                    {
                        if (pvInterface.Type == PvInterfaceType.NetworkAdapter)
                        {
                            // Name shows the display ID. ID keeps the interface Name, which is
                            // later passed to JumboReader as the adapter's NetCfgInstanceId when a
                            // device under it is opened.
                            Node nodeInterfaceGEV = new Node() { Name = pvInterface.DisplayID, ID = pvInterface.Name, ItemType = ItemType.InterfaceGEV };
                            SetIconPath(nodeInterfaceGEV);

                            foreach (PvDeviceInfo pvDeviceInfo in pvInterface)
                            {
                                // The vendor-name filter ignores case, so devices from any other
                                // vendor are skipped and never appear in the tree.
                                if (pvDeviceInfo.VendorName.ToLower().Contains("evnedor"))
                                {
                                    Node nodeDeviceGEV = new Node() { Name = pvDeviceInfo.DisplayID, ItemType = ItemType.DeviceGEV, DeviceInfo = pvDeviceInfo };
                                    SetIconPath(nodeDeviceGEV);

                                    try
                                    {
                                        // A device reported with an invalid configuration is shown
                                        // with the opened icon and gets no dictionary entry.
                                        if (!pvDeviceInfo.IsConfigurationValid)
                                        {
                                            nodeDeviceGEV.ItemType = ItemType.OpenedGEV;
                                            SetIconPath(nodeDeviceGEV);
                                        }
                                        else
                                        {
                                            // The first sighting of a serial number records it as
                                            // not open. On later refreshes the key already exists,
                                            // so Add throws ArgumentException and the catch below
                                            // reads the stored status instead.
                                            _openStatusPairs.Add(pvDeviceInfo.SerialNumber, false);
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        // Shows the opened icon only when the stored status is
                                        // true. For example, a serial recorded false on the first
                                        // refresh and then set true through the shared dictionary
                                        // shows as opened after the next refresh.
                                        if (_openStatusPairs[pvDeviceInfo.SerialNumber])
                                        {
                                            nodeDeviceGEV.ItemType = ItemType.OpenedGEV;
                                            SetIconPath(nodeDeviceGEV);
                                        }
                                    }

                                    nodeInterfaceGEV.AddChild(nodeDeviceGEV);
                                }
                            }

                            _root.AddChild(nodeInterfaceGEV);
                        }
                        else if (pvInterface.Type == PvInterfaceType.USBHostController)
                        {
                            // USB interface nodes get no ID, because only network devices need the
                            // adapter lookup when opened.
                            Node nodeInterfaceU3V = new Node() { Name = pvInterface.DisplayID, ItemType = ItemType.InterfaceU3V };
                            SetIconPath(nodeInterfaceU3V);

                            foreach (PvDeviceInfo pvDeviceInfo in pvInterface)
                            {
                                if (pvDeviceInfo.VendorName.ToLower().Contains("evnedor"))
                                {
                                    Node nodeDeviceU3V = new Node() { Name = pvDeviceInfo.DisplayID, ItemType = ItemType.DeviceU3V, DeviceInfo = pvDeviceInfo };
                                    SetIconPath(nodeDeviceU3V);

                                    try
                                    {
                                        // Follows the same open-status handling as the network
                                        // branch and uses the same dictionary, so serial numbers
                                        // from both interface kinds share one key space.
                                        if (!pvDeviceInfo.IsConfigurationValid)
                                        {
                                            nodeDeviceU3V.ItemType = ItemType.OpenedU3V;
                                            SetIconPath(nodeDeviceU3V);
                                        }
                                        else
                                        {
                                            _openStatusPairs.Add(pvDeviceInfo.SerialNumber, false);
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        if (_openStatusPairs[pvDeviceInfo.SerialNumber])
                                        {
                                            nodeDeviceU3V.ItemType = ItemType.OpenedU3V;
                                            SetIconPath(nodeDeviceU3V);
                                        }
                                    }

                                    nodeInterfaceU3V.AddChild(nodeDeviceU3V);
                                }
                            }

                            _root.AddChild(nodeInterfaceU3V);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Maps each ItemType to its icon path. Only IconPath raises a change notification, so
        /// callers that change ItemType call this again to refresh the shown icon.
        /// </summary>
        private void SetIconPath(Node node)
        {
            try
            {
                switch (node.ItemType)
                {
                    case ItemType.InterfaceGEV:
                        node.IconPath = @"\Image\ethernet.png";
                        break;
                    case ItemType.InterfaceU3V:
                        node.IconPath = @"\Image\usb.png";
                        break;
                    case ItemType.DeviceGEV:
                        node.IconPath = @"\Image\gige.png";
                        break;
                    case ItemType.DeviceU3V:
                        node.IconPath = @"\Image\u3v.png";
                        break;
                    case ItemType.OpenedGEV:
                        node.IconPath = @"\Image\gige_op.png";
                        break;
                    case ItemType.OpenedU3V:
                        node.IconPath = @"\Image\u3v_op.png";
                        break;
                    // Any other value leaves IconPath unchanged.
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        //Open button Click
        private void OpenButtonClick(object sender, RoutedEventArgs e)
        {
            // The as-cast yields the selected Node, or null when the selection is empty or not a
            // Node; any exception that follows is reported by the catch below.
            Node node = CameraTree.SelectedItem as Node;

            try
            {
                // Interface nodes carry no DeviceInfo, so they are turned away before it is read.
                if (node.ItemType == ItemType.InterfaceU3V ||
                    node.ItemType == ItemType.InterfaceGEV)
                {
                    return;
                }

                // A device already marked open in the shared dictionary is not opened again.
                // Serials with no entry, such as devices with an invalid configuration, pass this
                // check.
                if (_openStatusPairs.ContainsKey(node.DeviceInfo.SerialNumber) && _openStatusPairs[node.DeviceInfo.SerialNumber])
                {
                    return;
                }

                // Stays null for USB devices and for nodes of the opened kinds. Only a DeviceGEV
                // node looks up the jumbo size, using its parent interface's ID.
                long? jumboBytes = null;
                if (node.ItemType == ItemType.DeviceGEV)
                {
                    jumboBytes = JumboReader.GetJumboPacketBytesByInstanceId(node.Parent.ID);
                }

                // The dictionary and setup data are passed as the same instances this window
                // holds, not as copies.
                DeviceWindows deviceWindow = new DeviceWindows(node.DeviceInfo, _openStatusPairs, _setupData, jumboBytes);

                // Tracked before Show so Window_Closing can close it.
                _deviceWindows.Add(deviceWindow);
                deviceWindow.Show();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        //Setup button Click
        private void SetupButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SetupWindow setupWindow = new SetupWindow(_setupData);
                var result = setupWindow.ShowDialog();

                if (result.HasValue)
                {
                    if (result.Value == true)
                    {
                        //OK
                    }
                    else
                    {
                        //CANCEL
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        //Tree item double click
        private void TreeViewItemMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // The sender is the panel of the double-clicked item, and its DataContext is the bound
            // Node. The steps that follow match OpenButtonClick for that node.
            Node node = (sender as DoubleClickableStackPanel).DataContext as Node;
            try
            {
                if (node.ItemType == ItemType.InterfaceU3V ||
                    node.ItemType == ItemType.InterfaceGEV)
                {
                    return;
                }

                if (_openStatusPairs.ContainsKey(node.DeviceInfo.SerialNumber) && _openStatusPairs[node.DeviceInfo.SerialNumber])
                {
                    return;
                }

                long? jumboBytes = null;
                if (node.ItemType == ItemType.DeviceGEV)
                {
                    jumboBytes = JumboReader.GetJumboPacketBytesByInstanceId(node.Parent.ID);
                }

                DeviceWindows deviceWindow = new DeviceWindows(node.DeviceInfo, _openStatusPairs, _setupData, jumboBytes);

                _deviceWindows.Add(deviceWindow);
                deviceWindow.Show();
            }
            catch (PvException exc)
            {
                MessageBox.Show(exc.Message);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the caller's member name filled in by CallerMemberName, and
        /// does nothing when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]String propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigns and notifies only when the value differs under the default equality comparer,
        /// and returns whether it changed. Setting the same string twice raises one notification.
        /// </summary>
        protected virtual bool SetProperty<T>(
            ref T member, T value, [CallerMemberName]String propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value)) { return false; }

            member = value;
            this.NotifyPropertyChanged(propertyName);

            return true;
        }
        /// <summary>
        /// Asks each tracked device window to close when the main window is closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // closed all device windows
            foreach (DeviceWindows item in _deviceWindows)
            {
                item.Close();
            }
        }
        /// <summary>
        /// Reads a network adapter's jumbo packet setting from the local machine registry's adapter
        /// class key and converts it to a byte count.
        /// </summary>
        public static class JumboReader
        {
            // Class GUID: NetClient / Network Adapters
            private const string ClassGuid = "{4d36e972-e325-11ce-bfc1-08002be10318}";
            private const string ClassKeyPath =
                @"SYSTEM\CurrentControlSet\Control\Class\" + ClassGuid;

            /// <summary>
            /// NetCfgInstanceId(例: "{XXXXXXXX-...}")から、値名に jumbo を含む最初の値の
            /// 「バイト数」を返す。見つからなければ null。
            /// </summary>
            public static long? GetJumboPacketBytesByInstanceId(string netCfgInstanceId)
            {
                if (string.IsNullOrWhiteSpace(netCfgInstanceId))
                    return null;

                // 32/64bit 両ビュー
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    // Searches the 64-bit registry view first, then the 32-bit view, and skips a
                    // view that has no class key.
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var classKey = baseKey.OpenSubKey(ClassKeyPath))
                    {
                        if (classKey == null) continue;

                        // Each subkey is one adapter entry, and entries whose NetCfgInstanceId
                        // does not match are passed over.
                        foreach (var subKeyName in classKey.GetSubKeyNames())
                        {
                            using (var nicKey = classKey.OpenSubKey(subKeyName))
                            {
                                if (nicKey == null) continue;

                                // NIC識別
                                var id = nicKey.GetValue("NetCfgInstanceId") as string;
                                // The comparison ignores case, so GUID strings that differ only in
                                // letter case still match.
                                if (!string.Equals(id, netCfgInstanceId, StringComparison.OrdinalIgnoreCase))
                                    continue;

                                // 値名は "jumbo" を含む（例: windowsjumbo, windows jumbo packet…）
                                long? best = null;

                                // Only the first value whose name contains jumbo is tried. The
                                // break below ends the loop after one attempt, whether it parsed,
                                // failed or threw, so best ends up as that value's bytes or null.
                                foreach (var name in nicKey.GetValueNames())
                                {
                                    if (name == null) continue;
                                    if (name.IndexOf("jumbo", StringComparison.OrdinalIgnoreCase) < 0)
                                        continue;

                                    try
                                    {
                                        var kind = nicKey.GetValueKind(name);
                                        var raw = nicKey.GetValue(name);
                                        var parsed = ParseBytes(raw, kind);
                                        if (parsed.HasValue)
                                        {
                                            if (!best.HasValue || parsed.Value > best.Value)
                                                best = parsed;
                                        }
                                    }
                                    catch
                                    {
                                        // 読み取りに失敗した場合は打ち切り
                                    }
                                    break;
                                }

                                // Returns as soon as the matching adapter is found, even when the
                                // result is null. The 32-bit view is therefore searched only when
                                // no subkey matched in the 64-bit view.
                                return best; // この NIC の結果を返す（見つからなければ null）
                            }
                        }
                    }
                }
                // Reached only when no adapter in either view has the given instance id.
                return null;
            }

            /// <summary>
            /// レジストリ値をバイト数に変換
            /// </summary>
            private static long? ParseBytes(object raw, RegistryValueKind kind)
            {
                if (raw == null) return null;

                switch (kind)
                {
                    case RegistryValueKind.DWord:
                        // The DWord is converted through uint and widened into the long result.
                        return Convert.ToUInt32(raw); // 0〜0xFFFFFFFF → long
                    case RegistryValueKind.QWord:
                        return Convert.ToInt64(raw); // 格納値を64bitとして返す（通常は小さい値）
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        return ParseBytesFromString(raw as string);
                    case RegistryValueKind.MultiString:
                        // Takes the largest entry that parses, so {"1514", "9014"} gives 9014.
                        var arr = raw as string[];
                        if (arr == null || arr.Length == 0) return null;
                        long max = -1;
                        foreach (var s in arr)
                        {
                            var v = ParseBytesFromString(s);
                            if (v.HasValue && v.Value > max) max = v.Value;
                        }
                        // max starts at -1, so a list with no parsable entry, or with only zeros,
                        // gives null.
                        return max > 0 ? (long?)max : null;
                    default:
                        // Binary and other value kinds are not read.
                        return null;
                }
            }

            /// <summary>
            /// 文字列表現をバイト数に変換
            /// 例: "9014", "9014 bytes", "9KB", "9.0 KB", "9 MB"
            /// </summary>
            private static long? ParseBytesFromString(string s)
            {
                if (string.IsNullOrWhiteSpace(s)) return null;
                // Upper-casing makes the unit checks case-insensitive, so kb and Kb count as KB.
                string t = s.Trim().ToUpperInvariant();

                // 数値部分を抽出
                // 例: "9.0", "9", "9,014"
                var numeric = new string(t.Where(ch => char.IsDigit(ch) || ch == '.' || ch == ',').ToArray())
                                          .Replace(",", ""); // 3桁区切りは除去
                // Digits, dots and commas are joined wherever they appear, and commas are dropped.
                // "9.0 KB" becomes "9.0", which gives 9 × 1024 = 9216, and "9,014 bytes" becomes
                // 9014. Text with no digits fails TryParse and returns null.
                if (!decimal.TryParse(numeric, NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out decimal val))
                    return null;

                // 単位
                if (t.Contains("KB")) return (long)Math.Round(val * 1024m);
                // Units are binary multiples and KB is checked first, so "9 MB" gives 9 × 1048576
                // = 9437184.
                if (t.Contains("MB")) return (long)Math.Round(val * 1024m * 1024m);

                // 単位なしはバイト数として扱う
                return (long)Math.Round(val);
            }
        }
    }

    public enum Role
    {
        Both,
        Controller,
        DataReceiver
    }
    public enum StreamDestination
    {
        UnicastAutomatic,
        Multicast
    }

}
