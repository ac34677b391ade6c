/*
 * Public description of a discovered node: its address, model, host name, version and a
 * colon-separated Ethernet address. It is built either directly or from a cached NodeSystemInfo
 * plus the interface reply, and both constructors normalise the Ethernet text the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Garlatix.Renrenia
{
    public sealed class NodeInfo
    {
        public System.Net.IPAddress IpAddress { get; private set; }
        public string EthernetAddress { get; internal set; }
        public string SxftcVersion { get; internal set; }
        public string ModelName { get; internal set; }
        public string HostName { get; internal set; }

        public NodeInfo(IPAddress ipAddress, string etherAddress, string modelName, string hostName, string version)
        {
            this.IpAddress = ipAddress;
            this.EthernetAddress = ConvertEthernetString(etherAddress);
            this.ModelName = modelName;
            this.HostName = hostName;
            this.SxftcVersion = version;
        }

        internal NodeInfo(NodeSystemInfo systemInfo, string etherAddress)
        {
            this.IpAddress = systemInfo.IpAddress;
            this.EthernetAddress = ConvertEthernetString(etherAddress);
            this.ModelName = systemInfo.ModelName;
            this.HostName = systemInfo.HostName;
            this.SxftcVersion = systemInfo.SxftcVersion;
        }

        /// <summary>
        /// Text that already has six ':'-separated parts, or is not 12 characters long, is returned
        /// unchanged. A 12-character string is cut into pairs, so "0011AABBCCDD" becomes
        /// "00:11:AA:BB:CC:DD". A null argument throws at Split.
        /// </summary>
        private string ConvertEthernetString(string etherAddress)
        {
            if (etherAddress.Split(':').Length == 6)
            {
                return etherAddress;
            }

            if (etherAddress.Length != 12)
            {
                return etherAddress;
            }

            var list = new List<string>();
            for (int i = 0; i < 6; i++)
            {
                list.Add(etherAddress.Substring(i * 2, 2));
            }

            return string.Join(":", list);
        }
    }
}
