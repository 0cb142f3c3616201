using System.Collections.Generic;

namespace LanviNo
{
    /// <summary>
    /// A USB3 host controller and the USB3 Vision cameras on it, as SolmetorDriverManager.GetDeviceList
    /// reports them.
    /// </summary>
    public class SolmetorUSBHost
    {
        private readonly string _name;

        public List<SolmetorDeviceInfoU3V> Devices { get; } = new List<SolmetorDeviceInfoU3V>();

        public SolmetorUSBHost(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The host controller's name, shown as the host's node in the device tree.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
