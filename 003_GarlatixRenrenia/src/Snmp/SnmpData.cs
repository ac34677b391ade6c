/*
 * Pairs the values parsed from one received SNMP datagram with the IP address it came from, as
 * passed to SnmpReceived handlers.
 */
using System.Collections.Generic;
using System.Net;

namespace Garlatix.Renrenia.Snmp
{
    internal class SnmpData
    {
        public List<AsnValue> Data
        {
            get;
            private set;
        }

        public IPAddress IpAddress
        {
            get;
            private set;
        }

        public SnmpData(List<AsnValue> data, IPAddress ipAddress)
        {
            Data = data;
            IpAddress = ipAddress;
        }
    }
}
