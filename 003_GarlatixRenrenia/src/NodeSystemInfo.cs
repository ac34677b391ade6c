/*
 * Holds the system values from the first SNMP reply, cached by address in NodeFinder until the
 * interface reply supplies the Ethernet address needed to build a NodeInfo.
 */
using System.Net;

namespace Garlatix.Renrenia
{
    class NodeSystemInfo
    {
        public System.Net.IPAddress IpAddress { get; private set; }
        public string SxftcVersion { get; internal set; }
        public string ModelName { get; internal set; }
        public string HostName { get; private set; }

        public NodeSystemInfo(IPAddress ipAddress, string modelName, string hostName, string version)
        {
            this.IpAddress = ipAddress;
            this.ModelName = modelName;
            this.HostName = hostName;
            this.SxftcVersion = version;
        }
    }
}
