/*
 * Runs the main WPF window of a tool that lists Ethernet adapters and the PvDotNet GEV devices
 * behind them, and changes their IP settings. GetNetworkInterface scans for devices on a worker
 * task, then builds a two-level tree of adapter rows, each followed by its filtered devices. It
 * also fills deviceInfoList with one entry per row in the same order, so every handler that reads
 * treeListView.SelectedIndex uses that index as a position in the list. Selecting a row fills the
 * info panel, the radio buttons and twelve octet boxes: the radio Checked handlers prefill the
 * boxes through SetDefaultAddress, and GetCurrentNetAddress then overwrites them with current
 * values. btn_save_Click and btn_auto_Click check the address, move an unreachable device to a
 * temporary address with SetForceIP, apply the chosen mode (WMI for adapters, the configuration
 * calls for devices) and rescan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using evraRex.TreeListview;
using PvDotNet;
using static evraRex.CameraIPConfiguration;

namespace evraRex
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound from XAML through DataContext = this. The setter raises PropertyChanged, so
        /// assigning a new BitmapImage shows the warning icon and assigning null clears it.
        /// </summary>
        public BitmapImage WarningImage
        {
            get
            {
                return this._image;
            }
            set
            {
                this._image = value;
                this.OnPropertyChanged("WarningImage");
            }
        }

        /// <summary>
        /// Replaced on every scan. It holds all interfaces, but only the Ethernet ones become rows.
        /// </summary>
        NetworkInterface[] networkInterfaces;
        BitmapImage _image;
        /// <summary>
        /// Keyed by row position: 0 is the first adapter, then its devices, then the next adapter,
        /// and so on. Selection handlers read Values[SelectedIndex], so the keys must stay in tree
        /// row order with no gaps. GetNetworkInterface keeps this by clearing the list and counting
        /// idx up from 0.
        /// </summary>
        SortedList<int, DeviceInfo> deviceInfoList = new SortedList<int, DeviceInfo>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// InitializeComponent must run first so the named controls exist. GetNetworkInterface is
        /// async void: it runs up to its first await, returns, and finishes the scan later on the
        /// UI thread. DataContext is set after that call.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            GetNetworkInterface();

            DataContext = this;
        }

        /// <summary>
        /// Runs on a worker thread from GetNetworkInterface and touches no UI. Each result pairs a
        /// device with the Name of the library adapter it was found on. Interfaces that are not
        /// PvNetworkAdapter are skipped.
        /// </summary>
        private static List<DeviceInfoGEV> EnumerateDevices()
        {
            var list = new List<DeviceInfoGEV>();
            // Find blocks while detection runs, which is why the caller wraps this method in
            // Task.Run.
            var sys = new PvSystem { DetectionTimeout = 500 };
            sys.Find();

            foreach (var itf in sys)
            {
                if (itf is PvNetworkAdapter adapter)
                {
                    for (uint i = 0; i < adapter.DeviceCount; i++)
                    {
                        var info = itf.GetDeviceInfo(i) as PvDeviceInfoGEV;
                        // InterfaceID is later compared with NetworkInterface.Id, so a device
                        // appears only under the Windows adapter whose Id equals this adapter
                        // name.
                        list.Add(new DeviceInfoGEV { InterfaceID = adapter.Name, DeviceInfo = info });
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Rebuilds the whole tree and deviceInfoList from a fresh scan. It is called at startup,
        /// on Refresh or F5, and after every save. Devices are filtered by vendor name and marked
        /// DuplicateIP when they share an address with an earlier device on the same adapter.
        /// Afterwards it reports the first IP conflict it finds.
        /// </summary>
        public async void GetNetworkInterface()
        {
            int idx = 0;
            Boolean deviceFound = false;

            // Shows the wait cursor for the whole scan; it is cleared at the end of the method.
            Mouse.OverrideCursor = Cursors.Wait;

            // The await resumes on the UI thread, so the control updates below are allowed.
            var devices = await Task.Run(() => EnumerateDevices());

            // Hidden because no row is selected after a rebuild; an adapter selection shows it
            // again.
            tb_hyperlink.Visibility = Visibility.Hidden;

            networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            DeviceListViewModel viewModel = new DeviceListViewModel();
            // Cleared so keys restart at 0 and match the new tree's rows.
            deviceInfoList.Clear();

            if (networkInterfaces == null)
                return;


            foreach (var nicInfo in networkInterfaces)
            {
                // Wi-Fi, loopback and other interface types get no row, and devices found on them
                // are not shown.
                if (nicInfo.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                    continue;

                // The adapter row. Its state is NetworkAdaptor, which selection and save handlers
                // use to tell adapter rows from device rows.
                DeviceInfo deviceInfo = new DeviceInfo(nicInfo.Id, nicInfo.Name, nicInfo.Description, DeviceInfoState.NetworkAdaptor);

                UnicastIPAddressInformationCollection unicastAddresses = nicInfo.GetIPProperties().UnicastAddresses;

                //Ethernet 정보 읽기
                var interfaceInfo = new InterfaceInfo(deviceInfo.NIC_ID);
                // Only IPv4 entries are used; if an adapter has several, the last one processed
                // wins. DHCP adapters take address and mask from the live unicast entry. Static
                // adapters take address, mask and gateway from interfaceInfo.
                foreach (var ip in unicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // DHCP status comes from interfaceInfo, built from the adapter Id, and not
                        // from the unicast entry. It is set only when an IPv4 entry exists, so an
                        // adapter with no IPv4 address keeps the DeviceInfo constructor's value.
                        deviceInfo.NIC_EnableDHCP = interfaceInfo.EnableDHCP;
                        if (deviceInfo.NIC_EnableDHCP)
                        {
                            deviceInfo.NIC_IPAddress = ip.Address.ToString();

                            if (ip.IPv4Mask != null)
                            {
                                deviceInfo.NIC_SubnetMask = ip.IPv4Mask.ToString();
                            }
                        }
                        else
                        {
                            deviceInfo.NIC_IPAddress = interfaceInfo.IPAddress;
                            deviceInfo.NIC_SubnetMask = interfaceInfo.SubnetMask;
                            deviceInfo.NIC_DefaultGateway = interfaceInfo.DefaultGateway;
                        }
                    }
                }

                // Saved before the loop below reuses the deviceInfo variable for device rows.
                // Every device row under this adapter gets a copy of these NIC values, which later
                // checks and range calculations use.
                string nicIp = deviceInfo.NIC_IPAddress;
                string nicSubnet = deviceInfo.NIC_SubnetMask;
                bool isDHCP = deviceInfo.NIC_EnableDHCP;

                // A null parent marks a top-level row.
                deviceInfo.Device_ParentID = null;
                DeviceListView deviceListview = new DeviceListView { Name = deviceInfo.Name, State = deviceInfo.State };
                viewModel.Root.Children.Add(deviceListview);
                // The adapter row is added even when no device is found under it, so each Ethernet
                // adapter takes one key.
                deviceInfoList.Add(idx, deviceInfo);
                idx++;

                // Created per adapter, so duplicates are found only among devices on the same
                // adapter, not across adapters.
                var seenIPs = new HashSet<string>();

                for (int i = 0; i < devices.Count; i++)
                {
                    // Devices found on other adapters are left for their own adapter's pass.
                    if (nicInfo.Id != devices[i].InterfaceID)
                        continue;

                    var info = devices[i].DeviceInfo;

                    // Only devices whose VendorName contains this text, ignoring case, are listed.
                    // All others are skipped and get no key.
                    bool isVendor = info.VendorName.IndexOf("evnedor", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!isVendor)
                        continue;

                    // The DeviceInfo constructor sets State. This method changes it only for
                    // duplicate addresses.
                    deviceInfo = new DeviceInfo(info);
                    deviceInfo.Device_ParentID = nicInfo.Id;
                    deviceInfo.Device_ParentName = nicInfo.Name;
                    deviceInfo.NIC_IPAddress = nicIp;
                    deviceInfo.NIC_SubnetMask = nicSubnet;
                    deviceInfo.NIC_EnableDHCP = isDHCP;


                    bool isDup = !seenIPs.Add(deviceInfo.Device_Info.IPAddress);
                    if (isDup) deviceInfo.State = DeviceInfoState.DuplicateIP;

                    // Any state not handled below, such as a state the constructor may give, shows
                    // an empty Status column.
                    string strState = "";
                    switch (deviceInfo.State)
                    {
                        case DeviceInfoState.Success: strState = "OK"; break;
                        case DeviceInfoState.AlreadyOpen: strState = "In use"; break;
                        case DeviceInfoState.NotSameSubnet:
                        case DeviceInfoState.DuplicateIP: strState = "Not Reachable"; break;
                    }

                    deviceListview.Children.Add(new DeviceListView
                    {
                        Name = deviceInfo.Name,
                        UserID = deviceInfo.Device_Info.UserDefinedName,
                        Serial = deviceInfo.Device_Info.SerialNumber,
                        Status = strState,
                        Version = deviceInfo.Device_Info.Version,
                        MAC = deviceInfo.Device_Info.MACAddress,
                        IP = deviceInfo.Device_Info.IPAddress,
                        Subnet = deviceInfo.Device_Info.SubnetMask,
                        Configuration = deviceInfo.Cam_StrIpConfiguration,
                        State = deviceInfo.State
                    });
                    // Uses the same idx counter as the adapter rows, so this device's key equals
                    // its row position right after its adapter.
                    deviceInfoList.Add(idx, deviceInfo);

                    idx++;
                    // Set only for devices that pass the vendor filter, so an adapter list with no
                    // matching devices shows the no-device message.
                    deviceFound = true;
                }
                // Runs once per Ethernet adapter. It clears the panel and disables the edit
                // controls, because the previous selection no longer means anything after a
                // rebuild.
                ResetControlUI();

            }
            treeListView.Model = viewModel;

            // Cleared before the checks below, which may set it again.
            WarningImage = null;

            // Expands every adapter so each device is a visible row and the row numbers used by
            // SelectedIndex line up with the deviceInfoList keys.
            foreach (var node in treeListView.Nodes)
            {
                node.IsExpanded = true;
            }

            //검색된 device 전무
            if (!deviceFound)
            {
                WarningImage = new BitmapImage(new Uri("pack://application:,,,/Images/warning3.png"));
                lbl_status.Content = "No device Found!!\n\nClick \"Refresh\" or press \"F5\"\nto search for devices.";
            }
            // Walks rows in key order and reports only the first conflict: the break stops the
            // loop after one dialog. The Device_Info check skips adapter rows.
            foreach (var item in deviceInfoList)
            {
                if (item.Value.Device_Info != null)
                {
                    //IP 충돌
                    if (item.Value.NIC_IPAddress == item.Value.Device_Info.IPAddress)
                    {
                        WarningImage = new BitmapImage(new Uri("pack://application:,,,/Images/warning3.png"));
                        var msg = "Detected an IP address conflict.";
                        lbl_inofBody.Text = "Device IP address was the same as the IP address of the Network adapter." + "\n\nPlease check the IP address of \"" + item.Value.Name + "_" + item.Value.Device_Info.SerialNumber + "\"";
                        lbl_status.Content = "";
                        MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    }
                    else
                    {
                        //중복 IP 충돌
                        if (item.Value.State == DeviceInfoState.DuplicateIP)
                        {
                            WarningImage = new BitmapImage(new Uri("pack://application:,,,/Images/warning3.png"));
                            var msg = "Detected an IP address conflict.";
                            lbl_inofBody.Text = "Device with same IP address was existed in network." + "\n\nPlease check the IP address of \"" + item.Value.Name + "_" + item.Value.Device_Info.SerialNumber + "\"";
                            lbl_status.Content = "";
                            MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        }
                    }
                }
            }
            // Not reached if the method returns early above.
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Puts the side panel back to its no-selection state. Labels stay enabled, while the text
        /// boxes, radio buttons and both buttons are disabled and emptied. Selection handlers turn
        /// the needed controls back on.
        /// </summary>
        private void ResetControlUI()
        {
            lbl_status.Content = "";
            lbl_infoHeader.Text = "";
            lbl_name.Content = "";
            lbl_userID.IsEnabled = true;
            tb_userID.IsEnabled = false;
            tb_userID.Text = "";

            rb_LLA.IsChecked = false;
            rb_LLA.IsEnabled = false;
            rb_DHCP.IsChecked = false;
            rb_DHCP.IsEnabled = false;
            rb_Persistent.IsChecked = false;
            rb_Persistent.IsEnabled = false;
            lbl_ip.IsEnabled = true;
            octet_ip0.IsEnabled = false; octet_ip0.Text = "";
            octet_ip1.IsEnabled = false; octet_ip1.Text = "";
            octet_ip2.IsEnabled = false; octet_ip2.Text = "";
            octet_ip3.IsEnabled = false; octet_ip3.Text = "";
            lbl_subnet.IsEnabled = true;
            octet_subnet0.IsEnabled = false; octet_subnet0.Text = "";
            octet_subnet1.IsEnabled = false; octet_subnet1.Text = "";
            octet_subnet2.IsEnabled = false; octet_subnet2.Text = "";
            octet_subnet3.IsEnabled = false; octet_subnet3.Text = "";
            lbl_gateway.IsEnabled = true;
            octet_gateway0.IsEnabled = false; octet_gateway0.Text = "";
            octet_gateway1.IsEnabled = false; octet_gateway1.Text = "";
            octet_gateway2.IsEnabled = false; octet_gateway2.Text = "";
            octet_gateway3.IsEnabled = false; octet_gateway3.Text = "";
            btn_save.IsEnabled = false;
            btn_auto.IsEnabled = false;
        }


        /// <summary>
        /// IP Binary를 string으로 변화해서 return하는 메소드
        /// </summary>
        /// <param name="value">IP Binary</param>
        /// <param name="isLittleEndian"></param>
        /// <returns></returns>
        private static string ToIPString(uint value, bool isLittleEndian = false)
        {
            // Starts at the top byte. Each pass shifts the mask right by one byte and shifts the
            // masked byte down to the low end.
            uint octetMask = 0b11111111_00000000_00000000_00000000;
            string[] segments = new string[4];

            for (int i = 0; i < 4; i++)
            {
                uint octet = (value & octetMask) >> ((3 - i) * 8);
                octetMask >>= 8;
                segments[i] = octet.ToString(CultureInfo.InvariantCulture);
            }

            if (isLittleEndian)
            {
                Array.Reverse(segments);
            }

            return string.Join(".", segments);
        }
        public static uint IpStrToInt(string ipStr)
        {
            byte[] ipBytes = IPAddress.Parse(ipStr).GetAddressBytes(); // e.g. [192,168,1,100]
            Array.Reverse(ipBytes);
            return BitConverter.ToUInt32(ipBytes, 0);
        }
        private uint[] GetIPRange(string strIP, string strSubnet)
        {
            uint ip = IpStrToInt(strIP);
            uint subnet = IpStrToInt(strSubnet);

            uint networkAddr = ip & subnet;
            // ~subnet sets the host bits. ORing them onto the network gives the broadcast address.
            uint broadcastAddr = networkAddr | (~subnet & 0xFFFFFFFF);
            return new uint[] { networkAddr + 1, broadcastAddr - 1 };
        }

        
        /// <summary>
        /// Rebuilds the side panel for the newly selected row. Adapter rows show NIC details, the
        /// hyperlink and only DHCP or Persistent. Device rows show device details and status, allow
        /// LLA, and enable buttons by state.
        /// </summary>
        private void TreeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbl_status.Content = "";
            lbl_inofBody.Text = "";
            WarningImage = null;
            // SelectedIndex is -1 after the model is replaced. The panel then stays cleared apart
            // from the lines above.
            if (treeListView.SelectedIndex >= 0)
            {
                rb_DHCP.IsEnabled = true;
                rb_Persistent.IsEnabled = true;
                // Row position equals key position because of how GetNetworkInterface builds the
                // list.
                DeviceInfo device = deviceInfoList.Values[treeListView.SelectedIndex];
                if (device.State == DeviceInfoState.NetworkAdaptor)
                {
                    LabelContentNetInfo(device);
                    tb_hyperlink.Visibility = Visibility.Visible;
                    lbl_userID.IsEnabled = false;
                    tb_userID.IsEnabled = false;
                    tb_userID.Text = "";
                    lbl_name.Content = device.Name;

                    // NIC_EnableDHCP true means the adapter uses DHCP.
                    if (device.NIC_EnableDHCP)
                    {
                        rb_DHCP.IsChecked = true;
                    }
                    else
                    {
                        rb_Persistent.IsChecked = true;
                    }
                    // Save is always offered for an adapter. Auto addressing applies only to
                    // devices, and adapters are never put into LLA.
                    btn_save.IsEnabled = true;
                    btn_auto.IsEnabled = false;
                    rb_LLA.IsEnabled = false;
                    // Setting IsChecked above can run the radio Checked handlers, which prefill
                    // the boxes through SetDefaultAddress. This call comes last so the current
                    // addresses overwrite that prefill.
                    GetCurrentNetAddress(device);
                    lbl_status.Content = "";
                }
                else
                {
                    // Fills the info text and, for problem states, the warning icon and status
                    // advice.
                    LabelContentDeviceInfo(device);
                    LabelContentDeviceStatus(device);
                    tb_hyperlink.Visibility = Visibility.Hidden;
                    lbl_userID.IsEnabled = true;
                    tb_userID.IsEnabled = true;

                    tb_userID.Text = device.Device_Info.UserDefinedName;
                    lbl_name.Content = device.Name;

                    rb_LLA.IsEnabled = true;
                    // Compares exact text. Any other value unchecks all three radios, leaving
                    // every box as ResetControlUI or the last handler left it.
                    switch (device.Cam_StrIpConfiguration)
                    {
                        case "DHCP":
                            rb_DHCP.IsChecked = true;
                            break;
                        case "Persistent":
                            rb_Persistent.IsChecked = true;
                            break;
                        case "LLA":
                            rb_LLA.IsChecked = true;
                            break;
                        default:
                            rb_DHCP.IsChecked = false;
                            rb_Persistent.IsChecked = false;
                            rb_LLA.IsChecked = false;
                            break;
                    }
                    // In AlreadyOpen the device can be changed only when its adapter uses DHCP.
                    // The unreachable states stay editable, because saving first moves the device
                    // with SetForceIP.
                    switch (device.State)
                    {
                        case DeviceInfoState.Success:
                            btn_save.IsEnabled = true;
                            btn_auto.IsEnabled = true;
                            break;
                        case DeviceInfoState.AlreadyOpen:
                            if (device.NIC_EnableDHCP)
                            {
                                btn_save.IsEnabled = true;
                                btn_auto.IsEnabled = true;
                            }
                            else
                            {
                                btn_save.IsEnabled = false;
                                btn_auto.IsEnabled = false;
                            }
                            break;
                        case DeviceInfoState.NotSameSubnet:
                        case DeviceInfoState.DuplicateIP:
                            btn_save.IsEnabled = true;
                            btn_auto.IsEnabled = true;
                            break;
                    }
                    // Runs last, after the radio handlers, so the boxes show the device's current
                    // settings and not the prefill.
                    lbl_userID.IsEnabled = true;
                    GetCurrentNetAddress(device);
                }
            }
        }

        /// <summary>
        /// Writes current addresses into the twelve boxes. Adapter rows on DHCP and devices on DHCP
        /// show empty boxes. Static adapters and Persistent devices show their stored values and
        /// have the IP and mask boxes enabled.
        /// </summary>
        private void GetCurrentNetAddress(DeviceInfo deviceInfo)
        {
           
            string[] deviceIPAddress = new string[4];
            string[] deviceSubnetMask = new string[4];
            string[] deviceDefaultGateway = new string[4];

            if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
            {
                if (deviceInfo.NIC_EnableDHCP)
                {
                    deviceIPAddress[0] = ""; deviceIPAddress[1] = ""; deviceIPAddress[2] = ""; deviceIPAddress[3] = "";
                    deviceSubnetMask[0] = ""; deviceSubnetMask[1] = ""; deviceSubnetMask[2] = ""; deviceSubnetMask[3] = "";
                    deviceDefaultGateway[0] = ""; deviceDefaultGateway[1] = ""; deviceDefaultGateway[2] = ""; deviceDefaultGateway[3] = "";
                }
                else
                {
                    if (!(deviceInfo.NIC_EnableDHCP))
                    {
                        string nicIpAddress = deviceInfo.NIC_IPAddress;
                        string nicSubnetMask = deviceInfo.NIC_SubnetMask;
                        if (string.IsNullOrEmpty(deviceInfo.NIC_IPAddress))
                        {
                            // Splitting "..." gives four empty strings, so the indexed assignments
                            // below still find four elements when the address is missing.
                            nicIpAddress = "...";
                        }
                        if (string.IsNullOrEmpty(deviceInfo.NIC_SubnetMask))
                        {
                            nicSubnetMask = "...";
                        }
                        deviceIPAddress = nicIpAddress.Split('.');
                        deviceSubnetMask = nicSubnetMask.Split('.');
                        // With no gateway, the array stays as four nulls from its creation.
                        if (!(string.IsNullOrEmpty(deviceInfo.NIC_DefaultGateway)))
                        {
                            deviceDefaultGateway = deviceInfo.NIC_DefaultGateway.Split('.');
                        }
                        enableControlOctet();
                    }
                }
            }
            else
            {
                if (deviceInfo.Cam_StrIpConfiguration == "DHCP")
                {
                    deviceIPAddress[0] = ""; deviceIPAddress[1] = ""; deviceIPAddress[2] = ""; deviceIPAddress[3] = "";
                    deviceSubnetMask[0] = ""; deviceSubnetMask[1] = ""; deviceSubnetMask[2] = ""; deviceSubnetMask[3] = "";
                    deviceDefaultGateway[0] = ""; deviceDefaultGateway[1] = ""; deviceDefaultGateway[2] = ""; deviceDefaultGateway[3] = "";
                }
                else if (deviceInfo.Cam_StrIpConfiguration == "Persistent")
                {
                    deviceIPAddress = deviceInfo.Device_Info.IPAddress.Split('.');
                    deviceSubnetMask = deviceInfo.Device_Info.SubnetMask.Split('.');
                    deviceDefaultGateway = deviceInfo.Device_Info.DefaultGateway.Split('.');

                    if (deviceInfo.State == DeviceInfoState.Success)
                    {
                       
                        var ipRange = GetIPRange(deviceInfo.NIC_IPAddress, deviceInfo.NIC_SubnetMask);

                        lbl_status.Content = "Possible address are :\n" + ToIPString(ipRange[0]) + " - " + ToIPString(ipRange[1]);
                    }
                    enableControlOctet();
                }
            }
            // Every index up to 3 is read, so each branch above must leave arrays of at least four
            // elements.
            octet_ip0.Text = deviceIPAddress[0];
            octet_ip1.Text = deviceIPAddress[1];
            octet_ip2.Text = deviceIPAddress[2];
            octet_ip3.Text = deviceIPAddress[3];

            octet_subnet0.Text = deviceSubnetMask[0];
            octet_subnet1.Text = deviceSubnetMask[1];
            octet_subnet2.Text = deviceSubnetMask[2];
            octet_subnet3.Text = deviceSubnetMask[3];


            octet_gateway0.Text = deviceDefaultGateway[0];
            octet_gateway1.Text = deviceDefaultGateway[1];
            octet_gateway2.Text = deviceDefaultGateway[2];
            octet_gateway3.Text = deviceDefaultGateway[3];
        }

        /// <summary>
        /// Fills the info panel for an adapter row and puts the adapter name on the hyperlink that
        /// opens its settings.
        /// </summary>
        private void LabelContentNetInfo(DeviceInfo deviceInfo)
        {
            lbl_infoHeader.Text = deviceInfo.Name;
            // A true NIC_EnableDHCP is shown as DHCP, false as Persistent.
            string ipConfiguration = (deviceInfo.NIC_EnableDHCP ? "DHCP" : "Persistent");
            lbl_inofBody.Text = "-  " + deviceInfo.NIC_Description +
                "\n\n" + "   IP Address :\t\t" + deviceInfo.NIC_IPAddress +
                "\n" + "   Subnet Mask :\t\t" + deviceInfo.NIC_SubnetMask +
                "\n" + "   IP Configuration :\t" + ipConfiguration +
                "\n\n-  Configure network adapter ";
            hyperlink_config.Text = deviceInfo.Name;
        }
        /// <summary>
        /// The header joins name, serial and user name, for example Model_12345( line1 ). The body
        /// lists every device field from the last scan.
        /// </summary>
        private void LabelContentDeviceInfo(DeviceInfo deviceInfo)
        {
            lbl_infoHeader.Text = deviceInfo.Name + "_" + deviceInfo.Device_Info.SerialNumber + "( " + deviceInfo.Device_Info.UserDefinedName + " )";
            lbl_inofBody.Text = "\n" + "   Vendor :\t\t" + deviceInfo.Device_Info.VendorName +
                "\n" + "   Model Name :\t\t" + deviceInfo.Name +
                "\n" + "   Device User ID :\t" + deviceInfo.Device_Info.UserDefinedName +
                "\n" + "   Serial Nuber :\t\t" + deviceInfo.Device_Info.SerialNumber +
                "\n" + "   Device Version :\t" + deviceInfo.Device_Info.Version +
                "\n" + "   Mac Address :\t\t" + deviceInfo.Device_Info.MACAddress +
                "\n" + "   IP Configuration :\t" + deviceInfo.Cam_StrIpConfiguration +
                "\n" + "   IP Address :\t\t" + deviceInfo.Device_Info.IPAddress +
                "\n" + "   Subnet Mask :\t\t" + deviceInfo.Device_Info.SubnetMask +
                "\n" + "   Gateway :\t\t" + deviceInfo.Device_Info.DefaultGateway + "\n";
        }

        /// <summary>
        /// Sets the icon and advice for a device row. Success leaves the lines cleared by the
        /// selection handler.
        /// </summary>
        private void LabelContentDeviceStatus(DeviceInfo deviceInfo)
        {
            switch (deviceInfo.State)
            {
                case DeviceInfoState.NetworkAdaptor:
                    WarningImage = null;
                    lbl_status.Content = "";
                    break;
                case DeviceInfoState.AlreadyOpen:
                    WarningImage = new BitmapImage(new Uri("pack://application:,,,/Images/warning3.png"));
                    lbl_status.Content = "The device is currently in use." + "\n\n" +
                        "Please close any application" + "\n" +
                        "in use and click \"Refresh\" or" + "\n" +
                        "press \"F5\" to check the status.";
                    break;
                case DeviceInfoState.NotSameSubnet:
                case DeviceInfoState.DuplicateIP:
                    WarningImage = new BitmapImage(new Uri("pack://application:,,,/Images/warning3.png"));
                    // With a DHCP adapter no range is computed, so only general advice is shown.
                    if (deviceInfo.NIC_EnableDHCP)
                    {
                        lbl_status.Content = "There are different subnet" + "\n" +
                            "between network adapter and" + "\n" +
                            "the device." + "\n" +
                            "As a result the device can not" + "\n" +
                            "work properly." + "\n\n" +
                            "Please make sure that device" + "\n" +
                            "and network adapter have the" + "\n" +
                            "same prefix and subnet mask.";
                    }
                    else
                    {
                        // With a static adapter, the advice includes the host range of the
                        // adapter's subnet.
                        var ipRange = GetIPRange(deviceInfo.NIC_IPAddress, deviceInfo.NIC_SubnetMask);
                        lbl_status.Content = "You can not use the device because" + "\n" +
                                             "it is unreachable." + "\n\n" +
                                             "Please make sure that IP address" + "\n" +
                                             "has same subnet when the device" + "\n" +
                                             "is connected to between camera" + "\n" +
                                             "and adapter." + "\n\n" +
                                             "Possible address are :\n" + ToIPString(ipRange[0]) + " - " + ToIPString(ipRange[1]);
                    }
                    break;
                case DeviceInfoState.Success:
                    break;
            }
        }
        /// <summary>
        /// Applies the radio choice and the typed addresses to the selected row. Adapters are
        /// changed through WMI. Devices are checked for duplicate or unreachable addresses, moved
        /// by SetForceIP when not reachable, then set to DHCP, Persistent or LLA. Any exception
        /// ends the work and is shown as an error; on success the list is rescanned.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            if (treeListView.SelectedIndex < 0)
                return;
            try
            {
                
                Mouse.OverrideCursor = Cursors.Wait;

                // Each address is built from four boxes, so empty boxes give text like "...",
                // which the parsing in later checks rejects.
                string ip = octet_ip0.Text + "." + octet_ip1.Text + "." + octet_ip2.Text + "." + octet_ip3.Text;
                string subnet = octet_subnet0.Text + "." + octet_subnet1.Text + "." + octet_subnet2.Text + "." + octet_subnet3.Text;
                string gateway = "0.0.0.0";
                DeviceInfo deviceInfo = deviceInfoList.Values[treeListView.SelectedIndex];
                if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
                {
                    // The SettingID in Win32_NetworkAdapterConfiguration is the adapter's Id, so
                    // only the selected adapter is changed. These WMI methods need administrator
                    // rights to take effect.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'True'");
                    string nicID = deviceInfo.NIC_ID;
                    // Only the configuration whose SettingID matches the selected adapter's Id,
                    // ignoring case, is changed. If none matches, nothing is changed and the
                    // success message below still appears.
                    foreach (ManagementObject adapter in searcher.Get())
                    {
                        if (adapter["SettingID"] != null && string.Equals(adapter["SettingID"].ToString(), nicID, StringComparison.OrdinalIgnoreCase))
                        {
                            ManagementBaseObject result;
                            if (rb_DHCP.IsChecked == true)
                            {
                                // EnableDHCP takes no arguments here, and the typed boxes are
                                // ignored.
                                result = adapter.InvokeMethod("EnableDHCP", null, null);
                            }
                            else
                            {
                                // Only one address and one mask are passed, and no gateway is set.
                                ManagementBaseObject enableStatic = adapter.GetMethodParameters("EnableStatic");
                                enableStatic["IPAddress"] = new string[] { ip };
                                enableStatic["SubnetMask"] = new string[] { subnet };
                                result = adapter.InvokeMethod("EnableStatic", enableStatic, null);
                            }
                            // 0 is done and 1 is done after a restart; any other code is a failure,
                            // for example 91 without administrator rights.
                            if ((uint)result["ReturnValue"] > 1)
                            {
                                throw new Exception("The network adapter information was not updated. (error " + result["ReturnValue"] + ")");
                            }
                        }
                    }
                    MessageBox.Show("The network adapter information has been updated.\nAfter a while, please click the refresh button.", "Inforamtiton", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    if (rb_Persistent.IsChecked == true)
                    {
                        // The duplicate check runs only when the address differs from the device's
                        // current one, so saving the same address again does not count as a clash
                        // with itself.
                        if (deviceInfo.Device_Info.IPAddress != ip)
                        {
                            // Collects the address of every row, both adapters and devices, from
                            // the last scan.
                            List<string> addresses = new List<string>();
                            foreach (var item in deviceInfoList)
                            {
                                if (item.Value.State == DeviceInfoState.NetworkAdaptor)
                                    addresses.Add(item.Value.NIC_IPAddress);
                                else
                                    addresses.Add(item.Value.Device_Info.IPAddress);
                            }
                            addresses.Sort();
                            // Clears the ARP cache on the device's adapter before the checks that
                            // follow.
                            ARPTableReset(deviceInfo.NIC_IPAddress);
                            HashSet<string> uniqueIPs = new HashSet<string>(addresses);
                            // HashSet.Add returns false when the typed address already belongs to
                            // any listed adapter or device.
                            if (!uniqueIPs.Add(ip))
                            {
                                throw new Exception("The IP address is already in use. Please check the IP address.");
                            }
                        }
                        // Also pings the address and checks that the mask is contiguous and that
                        // the address is in the adapter's network; any failure throws and stops
                        // the save.
                        VerificationAddress(deviceInfo, ip, subnet);
                    }
                    // A device that is not in the Success state is first given a temporary address
                    // by SetForceIP, before the chosen mode is applied.
                    if (deviceInfo.State != DeviceInfoState.Success)
                    {
                        SetForceIP(deviceInfo, ip);
                    }

                    // Only one mode is applied, checked in this order. With no radio checked,
                    // nothing is sent and the message still appears.
                    if (rb_DHCP.IsChecked == true)
                    {
                        SetDHCP(deviceInfo);
                    }
                    else if (rb_Persistent.IsChecked == true)
                    {
                        SetPersistent(deviceInfo, ip, subnet, gateway);
                    }
                    else if (rb_LLA.IsChecked == true)
                    {
                        SetLLA(deviceInfo);
                    }
                    MessageBox.Show("Camera setting was complete.\nAfter a while, please click the refresh button.", "Inforamtiton", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Rescans so the tree and deviceInfoList show the new settings. This also runs
                // after an adapter save.
                GetNetworkInterface();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on error, because GetNetworkInterface clears the cursor only
                // at the end of its own run.
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Picks settings for a device without typed input. Behind a DHCP adapter the device is set
        /// to DHCP. Behind a static adapter it gets the lowest free host address in the adapter's
        /// subnet as a Persistent address.
        /// </summary>
        private void btn_auto_Click(object sender, RoutedEventArgs e)
        {
            if (treeListView.SelectedIndex < 0)
                return;

            try
            {
                DeviceInfo deviceInfo = deviceInfoList.Values[treeListView.SelectedIndex];
                // Adapter rows are ignored. This return comes before the wait cursor is set, and
                // the finally block resets it anyway.
                if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
                    return;

                Mouse.OverrideCursor = Cursors.Wait;

                if (deviceInfo.NIC_EnableDHCP)
                {
                    if (deviceInfo.State != DeviceInfoState.Success)
                    {
                        // The adapter's own address is passed as the one to avoid, so SetForceIP
                        // skips it when picking the temporary address.
                        SetForceIP(deviceInfo, deviceInfo.NIC_IPAddress);
                    }

                    SetDHCP(deviceInfo);
                }
                else
                {
                    uint cam_ip = GetIPRange(deviceInfo.NIC_IPAddress, deviceInfo.NIC_SubnetMask)[0];

                    List<uint> addresses = new List<uint>();
                    // IpStrToInt throws on an empty or unparsable address from any row, which ends
                    // the action with an error message.
                    foreach (var item in deviceInfoList)
                    {
                        if (item.Value.State == DeviceInfoState.NetworkAdaptor)
                            addresses.Add(IpStrToInt(item.Value.NIC_IPAddress));
                        else
                            addresses.Add(IpStrToInt(item.Value.Device_Info.IPAddress));
                    }
                    addresses.Sort();
                    ARPTableReset(deviceInfo.NIC_IPAddress);
                    HashSet<uint> uniqueIPs = new HashSet<uint>(addresses);
                    while (uniqueIPs.Contains(cam_ip))
                    {
                        cam_ip++;
                    }
                    // Uses the adapter's mask, so the subnet check always compares the same
                    // network; the ping catches hosts outside the list.
                    VerificationAddress(deviceInfo, ToIPString(cam_ip), deviceInfo.NIC_SubnetMask);

                    if (deviceInfo.State != DeviceInfoState.Success)
                    {
                        SetForceIP(deviceInfo, deviceInfo.NIC_IPAddress);
                    }
                    // The device gets the adapter's mask and a gateway of 0.0.0.0.
                    SetPersistent(deviceInfo, ToIPString(cam_ip), deviceInfo.NIC_SubnetMask, "0.0.0.0");
                }
                MessageBox.Show("Camera setting was complete.\nAfter a while, please click the refresh button.", "Inforamtiton", MessageBoxButton.OK, MessageBoxImage.Information);
                GetNetworkInterface();
                // The finally block still runs after these returns and clears the wait cursor.
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Runs arp to delete every ARP entry (the * argument) on the interface with the given
        /// address. If the text does not parse, the interface part is empty. Errors, such as arp
        /// failing to start, are written to the console and never reach the caller.
        /// </summary>
        private void ARPTableReset(String nicIpAddress)
        {
            try
            {
                IPAddress nicIp;
                string arpArguments = "-d * " + (IPAddress.TryParse(nicIpAddress, out nicIp) ? nicIp.ToString() : "");
                ProcessStartInfo startInfo = new ProcessStartInfo("arp", arpArguments)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process process = Process.Start(startInfo);
                // The whole output is read before WaitForExit, so a full output pipe cannot block
                // the child process while this thread waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("오류 발생: " + ex.Message);
            }
        }
        /// <summary>
        /// Reports whether the text of arp -a contains the address as a whole token.
        /// </summary>
        private bool IsIPInARPTable(string ipAddress)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("arp", "-a")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process process = Process.Start(startInfo);
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // ARP 테이블 출력 파싱
                string pattern = @"\b" + Regex.Escape(ipAddress) + @"\b";
                return Regex.IsMatch(output, pattern);
            }
            catch (Exception ex)
            {
                Console.WriteLine("오류 발생: " + ex.Message);
                return false;
            }
        }
        public static string GetClassfulMaskIPv4(string ip1, string ip2)
        {
            byte[] a = ParseIPv4OrThrow(ip1, nameof(GetClassfulMaskIPv4));
            byte[] b = ParseIPv4OrThrow(ip2, nameof(GetClassfulMaskIPv4));
            // 옥텟별로 얼마나 같은지 판단하여, 마스크 반환
            switch (CountSameLeadingOctets(a, b))
            {
                case 0: return "0.0.0.0";
                case 1: return "255.0.0.0";
                case 2: return "255.255.0.0";
                case 3: return "255.255.255.0";
                case 4: return "255.255.255.255";
                default: return "0.0.0.0";
            }
        }

        /// <summary>
        /// Rejects IPv6 text as well as text that does not parse, naming the caller in the
        /// exception message.
        /// </summary>
        private static byte[] ParseIPv4OrThrow(string ip, string caller)
        {
            if (!IPAddress.TryParse(ip, out var addr) || addr.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException($"{caller}: invalid IPv4 address: {ip}");
            return addr.GetAddressBytes();
        }
        /// <summary>
        /// Both arrays come from IPv4 parsing, so they always hold four bytes.
        /// </summary>
        private static int CountSameLeadingOctets(byte[] a, byte[] b)
        {
            int same = 0;
            for (int i = 0; i < 4; i++)
            {
                if (a[i] != b[i]) break;
                same++;
            }
            return same;
        }

        /// <summary>
        /// Gives the device, by MAC address, a temporary address so it can be reached before the
        /// real setting is sent. It starts at the last host address of the adapter's subnet and
        /// walks down to the first address not in the ARP table, skipping the top address if it is
        /// the adapter's own or the requested address. The mask comes from GetClassfulMaskIPv4
        /// against the adapter address.
        /// </summary>
        private void SetForceIP(DeviceInfo deviceInfo, string ip)
        {
            var ipRange = GetIPRange(deviceInfo.NIC_IPAddress, deviceInfo.NIC_SubnetMask);

            // The step count is taken before the top address is lowered, so the walk below makes
            // at most this many checks. For a /24 it is 254 - 1 = 253.
            uint range = ipRange[1] - ipRange[0];
            //현재 해당 디바이스의 ip부터 ARP에서 찾기
            //ip 범위의 마지막에 있다면, 앞으로 오는 디바이스가 없으므로 에러방지

            if (ToIPString(ipRange[1]) == deviceInfo.NIC_IPAddress)
                ipRange[1] -= 1;

            if (ToIPString(ipRange[1]) == ip)
                ipRange[1] -= 1;

            // Each pass runs arp -a once. The first address missing from the table is kept in
            // ipRange[1].
            for (var i = 0U; i < range; i++)
            {
                if (!this.IsIPInARPTable(ToIPString(ipRange[1])))
                {
                    break;
                }
                ipRange[1] -= 1;
            }

            string subnet = GetClassfulMaskIPv4(ToIPString(ipRange[1]), deviceInfo.NIC_IPAddress);

            try
            {
                // The gateway is always 0.0.0.0.
                PvDeviceGEV.SetIPConfiguration(deviceInfo.Device_Info.MACAddress, ToIPString(ipRange[1]), subnet, "0.0.0.0");
            }
            catch (PvException pvec)
            {
                // Rewraps the library error with its result code in hex, so the save or auto
                // handler shows it.
                throw new Exception("Error GEVForceIp[ 0x" + pvec.Result.Code.ToString("X") + " ] : " + pvec.Message);
            }
        }
        /// <summary>
        /// Refreshes the WMI object every 100 ms until NetEnabled equals the target. It returns
        /// only when the state matches.
        /// </summary>
        private void WaitForAdapterStatus(ManagementObject adapter, bool targetStatus)
        {
            while ((bool)adapter["NetEnabled"] != targetStatus)
            {
                Thread.Sleep(100);
                adapter.Get();
            }
        }
        /// <summary>
        /// Disables and re-enables the Windows adapter of the selected row: the adapter itself, or
        /// the parent of a device row. It is found by matching NetConnectionID to the stored name.
        /// An adapter that is already disabled is left alone. Any failure becomes one generic
        /// error.
        /// </summary>
        private void NetworkAdapterReConnect()
        {
            string nicName = "";
            if (treeListView.SelectedIndex < 0)
                return;
            DeviceInfo deviceInfo = deviceInfoList.Values[treeListView.SelectedIndex];
            if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
            {
                nicName = deviceInfo.Name;
            }
            else
            {
                nicName = deviceInfo.Device_ParentName;
            }
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionStatus != NULL");
                foreach (ManagementObject adapter in searcher.Get())
                {
                    //disable adaptor
                    if (adapter["NetConnectionID"] != null && adapter["NetConnectionID"].ToString() == nicName)
                    {
                        // Each WMI call waits for the state change before the next, so Enable
                        // never runs while Disable is still going on.
                        if ((bool)adapter["NetEnabled"])
                        {
                            adapter.InvokeMethod("Disable", null);
                            WaitForAdapterStatus(adapter, false);
                            adapter.InvokeMethod("Enable", null);
                            WaitForAdapterStatus(adapter, true);
                        }
                        return;
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Camera setting was not complete.");
            }
        }
        /// <summary>
        /// Throws with a user-facing message at the first failed rule: the address must parse; it
        /// must not answer a ping unless it is the row's current address; the mask must have
        /// contiguous ones; and for device rows, the address must be in the same network as the
        /// adapter.
        /// </summary>
        private void VerificationAddress(DeviceInfo deviceInfo, string ip, string subnet)
        {
            bool isNewAddress = true;
            if (IsValidIPAddress(ip))
            {
                if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
                {
                    if (deviceInfo.NIC_IPAddress == ip)
                        isNewAddress = false;
                }
                else
                {
                    if (deviceInfo.Device_Info.IPAddress == ip)
                        isNewAddress = false;
                }

                // IsIPInUse is reached only for a new address, so a device keeping its own address
                // is not rejected for answering a ping.
                if (isNewAddress && IsIPInUse(ip))
                {
                    throw new Exception("The IP address is already in use. Please check the IP address.");
                }
            }
            else
            {
                throw new Exception("The IP address is invalid. Please check the IP address.");
            }
            // IsValidSubnetMask uses IPAddress.Parse, so a mask that does not parse throws a
            // FormatException here, which the caller shows as an error.
            if (!(IsValidSubnetMask(subnet)))
            {
                throw new Exception("The subnet mask is invalid. Please check the subnet mask.");
            }
            if (deviceInfo.State != DeviceInfoState.NetworkAdaptor)
            {
                uint ipValue = IpStrToInt(ip);
                uint subValue = IpStrToInt(subnet);
                uint nicIpValue = IpStrToInt(deviceInfo.NIC_IPAddress);
                uint nicSubValue = IpStrToInt(deviceInfo.NIC_SubnetMask);

                uint network = (ipValue & subValue);
                uint nicNetwork = (nicIpValue & nicSubValue);
                if (network != nicNetwork)
                {
                    throw new Exception("The subnet mask is invalid. Please check the subnet mask.");
                }
            }
        }
        private bool IsValidSubnetMask(string subnetMask)
        {
            byte[] subnetMaskBytes = IPAddress.Parse(subnetMask).GetAddressBytes();
            Array.Reverse(subnetMaskBytes);
            uint subnetMaskInt = BitConverter.ToUInt32(subnetMaskBytes, 0);

            bool foundNonContigZero = false;
            for (int i = 31; i >= 0; --i)
            {
                // 1 << 31 is a negative int. In the & with the uint, both sides become long, and
                // the result is still nonzero exactly when bit 31 of the mask is set.
                if ((subnetMaskInt & (1 << i)) == 0)
                {
                    foundNonContigZero = true;
                }
                else if (foundNonContigZero)
                {
                    return false; // Invalid subnet mask
                }
            }
            return true;
        }
        /// <summary>
        /// Same rescan as F5 in Window_KeyDown.
        /// </summary>
        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            GetNetworkInterface();
        }

        /// <summary>
        /// Opens the Windows properties dialog for the selected adapter through a shell path that
        /// ends with the adapter's Id. If starting it throws, the Id is shown in an error box.
        /// </summary>
        private void hyperlink_config_Click(object sender, RoutedEventArgs e)
        {
            var nicID = deviceInfoList.Values[treeListView.SelectedIndex].NIC_ID;
            try
            {
                // The fixed shell path prefix is used as given; only the adapter Id at the end
                // changes.
                string guidStr = @"::{208D2C60-3AEA-1069-A2D7-08002B30309D}\::{7007ACC7-3202-11D1-AAD2-00805FC1270E}\::" + nicID;

                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = guidStr;
                info.UseShellExecute = true;
                info.WorkingDirectory = guidStr;
                info.Verb = "properties";
                var proc = new Process();
                proc.StartInfo = info;
                proc.Start();
            }
            catch
            {
                MessageBox.Show(nicID + " is not available.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DHCP locks all octet boxes and clears them through SetDefaultAddress. rb_LLA has no Checked
        /// handler, so choosing LLA leaves the boxes as they were.
        /// </summary>
        private void rb_DHCP_Checked(object sender, RoutedEventArgs e)
        {
            octet_ip0.IsEnabled = false;
            octet_ip1.IsEnabled = false;
            octet_ip2.IsEnabled = false;
            octet_ip3.IsEnabled = false;
            octet_subnet0.IsEnabled = false;
            octet_subnet1.IsEnabled = false;
            octet_subnet2.IsEnabled = false;
            octet_subnet3.IsEnabled = false;
            octet_gateway0.IsEnabled = false;
            octet_gateway1.IsEnabled = false;
            octet_gateway2.IsEnabled = false;
            octet_gateway3.IsEnabled = false;

            lbl_ip.IsEnabled = false;
            lbl_subnet.IsEnabled = false;
            lbl_gateway.IsEnabled = false;
            // rb_DHCP is already checked when this runs, so SetDefaultAddress blanks all boxes for
            // both adapter and device rows.
            SetDefaultAddress();
        }
        /// <summary>
        /// Unlocks the IP and mask boxes; the gateway stays locked, because saves send a gateway of
        /// 0.0.0.0. The boxes are then prefilled from the adapter's network.
        /// </summary>
        private void rb_Persistent_Checked(object sender, RoutedEventArgs e)
        {
            lbl_ip.IsEnabled = true;
            octet_ip0.IsEnabled = true;
            octet_ip1.IsEnabled = true;
            octet_ip2.IsEnabled = true;
            octet_ip3.IsEnabled = true;
            lbl_subnet.IsEnabled = true;
            octet_subnet0.IsEnabled = true;
            octet_subnet1.IsEnabled = true;
            octet_subnet2.IsEnabled = true;
            octet_subnet3.IsEnabled = true;
            lbl_gateway.IsEnabled = false;
            octet_gateway0.IsEnabled = false;
            octet_gateway1.IsEnabled = false;
            octet_gateway2.IsEnabled = false;
            octet_gateway3.IsEnabled = false;
            SetDefaultAddress();
        }
        /// <summary>
        /// Same enable pattern as rb_Persistent_Checked without the prefill. GetCurrentNetAddress
        /// uses it so its own values are not overwritten.
        /// </summary>
        private void enableControlOctet()
        {
            lbl_ip.IsEnabled = true;
            octet_ip0.IsEnabled = true;
            octet_ip1.IsEnabled = true;
            octet_ip2.IsEnabled = true;
            octet_ip3.IsEnabled = true;
            lbl_subnet.IsEnabled = true;
            octet_subnet0.IsEnabled = true;
            octet_subnet1.IsEnabled = true;
            octet_subnet2.IsEnabled = true;
            octet_subnet3.IsEnabled = true;
            lbl_gateway.IsEnabled = false;
            octet_gateway0.IsEnabled = false;
            octet_gateway1.IsEnabled = false;
            octet_gateway2.IsEnabled = false;
            octet_gateway3.IsEnabled = false;
        }
        /// <summary>
        /// Prefills the boxes from the selected row and the checked radio. With neither DHCP nor
        /// Persistent checked on a device row, the arrays stay as nulls.
        /// </summary>
        private void SetDefaultAddress()
        {
            string[] deviceIPAddress = new string[4];
            string[] deviceSubnetMask = new string[4];
            string[] deviceDefaultGateway = new string[4];
            // The arrays are created before this check, but nothing is written when no row is
            // selected.
            if (treeListView.SelectedIndex < 0)
                return;
            DeviceInfo deviceInfo = deviceInfoList.Values[treeListView.SelectedIndex];
            if (deviceInfo.State == DeviceInfoState.NetworkAdaptor)
            {
                deviceIPAddress[0] = ""; deviceIPAddress[1] = ""; deviceIPAddress[2] = ""; deviceIPAddress[3] = "";
                deviceSubnetMask[0] = ""; deviceSubnetMask[1] = ""; deviceSubnetMask[2] = ""; deviceSubnetMask[3] = "";
                deviceDefaultGateway[0] = ""; deviceDefaultGateway[1] = ""; deviceDefaultGateway[2] = ""; deviceDefaultGateway[3] = "";
            }
            else
            {
                if (rb_DHCP.IsChecked == true)
                {
                    deviceIPAddress[0] = ""; deviceIPAddress[1] = ""; deviceIPAddress[2] = ""; deviceIPAddress[3] = "";
                    deviceSubnetMask[0] = ""; deviceSubnetMask[1] = ""; deviceSubnetMask[2] = ""; deviceSubnetMask[3] = "";
                    deviceDefaultGateway[0] = ""; deviceDefaultGateway[1] = ""; deviceDefaultGateway[2] = ""; deviceDefaultGateway[3] = "";
                }
                else if (rb_Persistent.IsChecked == true)
                {
                    deviceIPAddress = deviceInfo.NIC_IPAddress.Split('.');
                    deviceIPAddress[3] = "";
                    deviceSubnetMask = deviceInfo.NIC_SubnetMask.Split('.');
                    deviceDefaultGateway = ("0.0.0.0").Split('.');
                }
            }
            octet_ip0.Text = deviceIPAddress[0];
            octet_ip1.Text = deviceIPAddress[1];
            octet_ip2.Text = deviceIPAddress[2];
            octet_ip3.Text = deviceIPAddress[3];
            octet_subnet0.Text = deviceSubnetMask[0];
            octet_subnet1.Text = deviceSubnetMask[1];
            octet_subnet2.Text = deviceSubnetMask[2];
            octet_subnet3.Text = deviceSubnetMask[3];
            octet_gateway0.Text = deviceDefaultGateway[0];
            octet_gateway1.Text = deviceDefaultGateway[1];
            octet_gateway2.Text = deviceDefaultGateway[2];
            octet_gateway3.Text = deviceDefaultGateway[3];
        }

        /// <summary>
        /// Selecting all lets typing replace the whole octet.
        /// </summary>
        private void octet_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.SelectAll();
        }
        /// <summary>
        /// Keeps only digits in the first IP octet. After three digits, focus moves to the next
        /// box. If the value is over 223 or is 127, the method returns before writing back, so the
        /// box keeps the typed text for ip0_LostFocus to correct.
        /// </summary>
        private void ip0_TextChanged(object sender, TextChangedEventArgs e)
        {
            string nextText = string.Empty;
            // Splitting on the empty pattern yields each character, plus empty strings at the
            // ends; the empty strings pass the test and add nothing.
            foreach (string str in Regex.Split(((TextBox)sender).Text, ""))
            {
                if (!Regex.IsMatch(str, "[^0-9]"))
                {
                    nextText = nextText + str;
                }
            }

            if (string.IsNullOrEmpty(nextText))
            {
                nextText = "";
            }
            else
            {
                if (nextText.Length > 2)
                {
                    var focusNavigationDirection = FocusNavigationDirection.Next;
                    TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }

                    // The focus move above has already run, so these returns only skip the
                    // write-back.
                    if (int.Parse(nextText) > 223)
                    {
                        return;
                    }
                    else if (int.Parse(nextText) == 127)
                    {
                        return;
                    }
                }
            }
            ((TextBox)sender).Text = nextText;
        }
        /// <summary>
        /// Moves between octet boxes on keys: numpad Decimal always goes to the next box, Right at
        /// the end of the text goes forward, and Left at the start goes back. On device rows
        /// forward stops at octet_ip3; on adapter rows it stops at octet_subnet3. Backward stops at
        /// octet_ip0 in both cases.
        /// </summary>
        private void octet_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Reads the selected row's state to choose which box ends the forward chain.
            if (deviceInfoList.Values[treeListView.SelectedIndex].State != DeviceInfoState.NetworkAdaptor)
            {
                if (e.Key == Key.Decimal)
                {
                    var focusNavigationDirection = FocusNavigationDirection.Next;
                    TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Right && ((TextBox)sender).Name != "octet_ip3")
                {
                    // Right jumps only when the caret is already past the last character, so it
                    // still moves within the text first.
                    if (((TextBox)sender).CaretIndex == ((TextBox)sender).Text.Length)
                    {
                        var focusNavigationDirection = FocusNavigationDirection.Next;
                        TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                        UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(tRequest);
                        }
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.Key == Key.Left && ((TextBox)sender).Name != "octet_ip0" && ((TextBox)sender).CaretIndex == 0)
                {
                    var focusNavigationDirection = FocusNavigationDirection.Previous;
                    TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // Adapter rows edit the IP and mask boxes, so forward movement is allowed up to
                // octet_subnet3.
                if (e.Key == Key.Decimal)
                {
                    var focusNavigationDirection = FocusNavigationDirection.Next;
                    TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Right && ((TextBox)sender).Name != "octet_subnet3")
                {
                    if (((TextBox)sender).CaretIndex == ((TextBox)sender).Text.Length)
                    {
                        var focusNavigationDirection = FocusNavigationDirection.Next;
                        TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                        UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus != null)
                        {
                            keyboardFocus.MoveFocus(tRequest);
                        }
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.Key == Key.Left && ((TextBox)sender).Name != "octet_ip0" && ((TextBox)sender).CaretIndex == 0)
                {
                    var focusNavigationDirection = FocusNavigationDirection.Previous;
                    TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Checks the first IP octet when it loses focus. 0 and 127 become 1 and values over 223
        /// become 223, then a warning is shown and focus goes back to octet_ip0. An empty box is
        /// left alone.
        /// </summary>
        private void ip0_LostFocus(object sender, RoutedEventArgs e)
        {
            string nextText = string.Empty;
            foreach (string str in Regex.Split(((TextBox)sender).Text, ""))
            {
                if (!Regex.IsMatch(str, "[^0-9]"))
                {
                    nextText = nextText + str;
                }
            }

            if (string.IsNullOrEmpty(nextText))
            {
                return;
            }

            // The text is reduced to digits first, so "2a5" parses as 25.
            int inputNumber = int.Parse(nextText);
            try
            {
                // Each case writes the corrected value, then throws with the original number as
                // the message so the catch block picks the warning text. For 250 the box becomes
                // 223 and the message starts "250 is not a valid entry".
                if (inputNumber == 0)
                {
                    ((TextBox)sender).Text = "1";
                    throw new Exception(inputNumber.ToString());
                }
                else if (inputNumber > 223)
                {
                    ((TextBox)sender).Text = "223";
                    throw new Exception(inputNumber.ToString());
                }
                else if (inputNumber == 127)
                {
                    ((TextBox)sender).Text = "1";
                    throw new Exception(inputNumber.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only 127 gets the loopback wording; every other value gets the range message.
                string strEx = "Error";
                if (ex.Message != "127")
                {
                    strEx = ex.Message + " is not a valid entry. Please specify a value between 1 and 223.";
                }
                else if (ex.Message == "127")
                {
                    strEx = "IP addresses starting with " + ex.Message + " are not valid because they are reserved for loopback addresses. Please specify some other valid value between 1 and 223.";
                }
                MessageBox.Show(strEx, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Sends focus back to the first octet so the user sees the corrected value.
                octet_ip0.Focus();
            }
        }
        /// <summary>
        /// Used for every octet box except the first IP octet: it keeps digits, caps the value at
        /// 255 and moves focus after three digits.
        /// </summary>
        private void octet_TextChanged(object sender, TextChangedEventArgs e)
        {
            string nextText = string.Empty;
            foreach (string str in Regex.Split(((TextBox)sender).Text, ""))
            {
                if (!Regex.IsMatch(str, "[^0-9]"))
                {
                    nextText = nextText + str;
                }
            }

            if (string.IsNullOrEmpty(nextText))
            {
                nextText = "";
            }
            else if (int.Parse(nextText) > 255)
            {
                // Over 255 the value is replaced and focus stays, so "300" becomes "255" in the
                // same box. The focus branch below runs only for three-digit values of 255 or
                // less.
                nextText = "255";
            }
            else if (nextText.Length > 2)
            {
                // Three digits such as "192" complete an octet, so focus moves to the next box.
                var focusNavigationDirection = FocusNavigationDirection.Next;
                TraversalRequest tRequest = new TraversalRequest(focusNavigationDirection);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
            }
            ((TextBox)sender).Text = nextText;
        }

        /// <summary>
        /// F5 rescans from anywhere in the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
                GetNetworkInterface();
        }
        /// <summary>
        /// Any text IPAddress.TryParse accepts passes, including IPv6 text. VerificationAddress
        /// uses this as its first check.
        /// </summary>
        private bool IsValidIPAddress(string ipAddress)
        {
            IPAddress ip;
            return IPAddress.TryParse(ipAddress, out ip);
        }
        /// <summary>
        /// Counts the address as in use only when a ping succeeds within the timeout. Timeouts and
        /// other reply statuses return false, and so does a PingException.
        /// </summary>
        private bool IsIPInUse(string ipAddress)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    PingReply reply = pingSender.Send(ipAddress, 1000);  // 타임아웃 1초
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
