using System.ComponentModel;

namespace LanviNo
{
    /// <summary>
    /// A USB3 Vision camera: its device instance ID and whether the USB3 driver is on it.
    /// </summary>
    public class SolmetorDeviceInfoU3V : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isEnabled;

        public string InstanceID { get; }

        /// <summary>
        /// True when the camera uses the USB3 driver. Setting it only updates what is shown; the
        /// driver is changed through SolmetorDriverManager.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        public SolmetorDeviceInfoU3V(string instanceID, bool isEnabled)
        {
            InstanceID = instanceID;
            _isEnabled = isEnabled;
        }
    }
}
