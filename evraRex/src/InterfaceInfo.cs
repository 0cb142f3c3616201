using System;
using System.Linq;
using Microsoft.Win32;

namespace evraRex
{
    /// <summary>
    /// The IPv4 settings Windows keeps for one adapter, read from the TCP/IP key named by the
    /// adapter's Id. For a static adapter these are the configured address, mask and gateway.
    /// </summary>
    public class InterfaceInfo
    {
        public InterfaceInfo(string nicId)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + nicId))
            {
                if (key == null)
                    return;
                EnableDHCP = Convert.ToInt32(key.GetValue("EnableDHCP", 0)) != 0;
                IPAddress = First(key, "IPAddress");
                SubnetMask = First(key, "SubnetMask");
                DefaultGateway = First(key, "DefaultGateway");
            }
        }

        public bool EnableDHCP { get; }
        public string IPAddress { get; }
        public string SubnetMask { get; }
        public string DefaultGateway { get; }

        // The address values are lists; the first entry is the adapter's main one.
        private static string First(RegistryKey key, string name)
        {
            return (key.GetValue(name) as string[])?.FirstOrDefault();
        }
    }
}
