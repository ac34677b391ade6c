using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace AuthoringTool.ExternalProgram
{
    /// <summary>
    /// クロッパーからのイベントを受け取る
    /// </summary>
    public class CropperEventReceiver : IDisposable
    {
        public event EventHandler<CropperEventData> EventReceived;


        private Socket _socket;
        private CancellationTokenSource _cts;


        public void Dispose()
        {
            this.Stop();
        }

        public bool Start()
        {
            // Returns false without binding again while a socket is held.
            if (_socket != null) { return false; }

            try
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Must be set before Bind so other listeners can share the port.
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _socket.Bind(new IPEndPoint(IPAddress.Loopback, 57701));
                // The group is joined on the loopback interface, matching the bind address.
                _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, 
                    new MulticastOption(IPAddress.Parse("239.99.20.19"), IPAddress.Loopback));

                _cts = new CancellationTokenSource();
                CancellationToken token = _cts.Token;

                // The receive loop closes the socket when it exits, and Stop only cancels the
                // token.
                Task.Factory.StartNew(() => this.ReceiveThread(_socket, token), token);
            }
            catch (Exception e)
            {
                // Resets the state so a later Start can try again.
                _socket?.Close();
                _socket = null;
                _cts = null;
                throw e;
            }

            return true;
        }

        public bool Stop()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            return true;
        }


        private void ReceiveThread(Socket socket, CancellationToken token)
        {
            byte[] buffer = new byte[1024];
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Poll takes microseconds, so this is five seconds, and cancellation can take
                    // that long to be seen.
                    if (socket.Poll(5 * 1000 * 1000, SelectMode.SelectRead))
                    {
                        int dataSize = socket.Receive(buffer);
                        CropperEventData data = CropperEventData.Analyze(buffer);
                        if (data != null)
                        {
                            // Raised on the background thread, so WPF handlers must move to the
                            // dispatcher themselves.
                            this.EventReceived?.Invoke(this, data);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any receive error ends the loop, and the socket is still closed below.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            socket.Close();
        }
    }
}
