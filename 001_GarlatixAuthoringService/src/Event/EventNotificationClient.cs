/*
 * Sends encoded event notifications as UDP datagrams to a multicast group on
 * ServiceCore.EventPortNumber. The constructor sets up one socket for broadcast and multicast on
 * the loopback interface, SendEvent reuses it for every message, and Dispose closes it.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Garlatix.AuthoringService.Log;

namespace Garlatix.AuthoringService.Event
{
    public class EventNotificationClient :
        IDisposable
    {
        /// <summary>
        /// Winsock control code; passing four zero bytes with it stops an ICMP port-unreachable
        /// reply from surfacing as a reset error on later UDP calls.
        /// </summary>
        private const int SIO_UDP_CONNRESET = -1744830452;

        private UdpClient _client;
        private IPEndPoint _endPoint;

        public EventNotificationClient()
        {
            _client = new UdpClient();
            _client.EnableBroadcast = true;
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Multicast leaves through the loopback interface, and because loopback is enabled,
            // listeners on this machine receive the datagrams.
            _client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            // A TTL of 2 limits how many router hops the datagrams can cross.
            _client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
            _client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                _client.Client.IOControl(SIO_UDP_CONNRESET, new byte[4], null);

            _endPoint = new IPEndPoint(IPAddress.Parse("239.99.20.19"), ServiceCore.EventPortNumber);
        }

        public void Dispose()
        {
            _client?.Close();

            _client = null;
        }

        /// <summary>
        /// Returns false when sending throws, including after Dispose has set the client to null;
        /// GetBytes runs before the try, so its exceptions reach the caller.
        /// </summary>
        public bool SendEvent(EventNotification notification)
        {
            // メッセージ送信
            var buff = notification.GetBytes();

            try
            {
                _client.Send(buff, buff.Length, _endPoint);

                SystemLogManager.WriteDebug("SendEvent {0} Length {1}", notification.Event, buff.Length);
            }
            catch (Exception ex)
            {
                SystemLogManager.WriteError("{0}", ex.Message);
                SystemLogManager.WriteError("{0}", ex.StackTrace);

                return false;
            }

            return true;
        }

    }

}
