using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

namespace Garlatix
{
    public static class IPAddressHelper
    {
        public static IEnumerable<uint> GetBroadcastAddresses()
        {
            var result = new List<uint>();
            foreach (var addressInfo in NetworkInterface.GetAllNetworkInterfaces()
                .Where(v => v.OperationalStatus == OperationalStatus.Up)
                .SelectMany(v => v.GetIPProperties().UnicastAddresses))
            {
                var ipAddress = addressInfo.Address.ToString();
                var subnetMask = addressInfo.IPv4Mask.ToString();
                if (!string.IsNullOrEmpty(ipAddress) && !ipAddress.StartsWith("127"))
                {
                    try
                    {
                        // IPv6 addresses do not split into four dotted parts and yield 0, which is
                        // dropped; parse errors drop only that address.
                        var s = GetLimitedBroadcastAddress(ipAddress, subnetMask);
                        if (s != 0)
                        {
                            result.Add(s);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The broadcast addresses of <see cref="GetBroadcastAddresses"/> in dotted form.
        /// </summary>
        public static List<string> GetBroadcastAddressList()
        {
            return GetBroadcastAddresses().Select(v => new IPAddress(v).ToString()).ToList();
        }

        private static uint GetLimitedBroadcastAddress(string ipAddress, string subnetMask)
        {
            var broadcastIp = new byte[4];
            var ipNum = ipAddress.Split('.');
            uint result = 0;
            if (ipNum != null && ipNum.Length == 4)
            {
                var submaskNum = subnetMask.Split('.');
                for (var i = 0; i < 4; i++)
                {
                    // ~ promotes the byte to int; the cast keeps the low 8 bits. Example: 10 |
                    // ~255 gives 10, 10 | ~0 gives 255.
                    broadcastIp[i] = (byte)((byte.Parse(ipNum[i])) | (~byte.Parse(submaskNum[i])));
                }
                result = BitConverter.ToUInt32(broadcastIp, 0);
            }
            return result;
        }


        /// <summary>
        /// IPアドレスを数値に変換する
        /// </summary>
        public static uint ToIpAddressValue(this string ipAddress)
        {
            // Uses the same byte layout as the broadcast values; unparsable input returns
            // uint.MaxValue.
            if (IPAddress.TryParse(ipAddress, out var ipAddressBase))
            {
                return BitConverter.ToUInt32(ipAddressBase.GetAddressBytes(), 0);
            }
            return uint.MaxValue;
        }
    }
}
