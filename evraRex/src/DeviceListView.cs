using System.Collections.ObjectModel;

namespace evraRex
{
    /// <summary>
    /// One tree row as shown: an adapter with its cameras as Children, or a camera. The columns
    /// of mainwindow.xaml bind to these properties.
    /// </summary>
    public class DeviceListView
    {
        public string Name { get; set; }
        public string UserID { get; set; }
        public string Serial { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string MAC { get; set; }
        public string IP { get; set; }
        public string Subnet { get; set; }
        public string Configuration { get; set; }
        public DeviceInfoState State { get; set; }
        public ObservableCollection<DeviceListView> Children { get; } = new ObservableCollection<DeviceListView>();
    }
}
