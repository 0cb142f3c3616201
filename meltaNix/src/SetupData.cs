/*
 * Plain settings holder for role, stream destination, IP address and port, which SetupWindow
 * copies and writes back.
 */
using System;

namespace meltaNix
{
    public class SetupData
    {       
        public Role Role { get; set; }
        public StreamDestination StreamDestination { get; set; }
        public string IpAddress { get; set; } = "239.192.1.1";
        public UInt32 Port { get; set; } = 1042;
    }
}
