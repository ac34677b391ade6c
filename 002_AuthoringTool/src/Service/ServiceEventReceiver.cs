using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace AuthoringTool.Service
{
	/// <summary>
	/// サービスから通知されるイベントを受信する。
	/// start でスレッドでイベント受信を開始し、
	/// stop でスレッドを終了させる。
	/// 受信したイベントは、 EventReceived イベントで通知する。
	/// </summary>
	public class ServiceEventReceiver : IDisposable
	{
		Socket _socket;
		CancellationTokenSource _cts;

		/// <summary>イベントを受信したことを通知します。</summary>
		public event EventHandler<ServiceEventData> EventReceived;

		/// <summary>リソースを解放します。</summary>
		public void Dispose()
		{
			this.Stop();
		}

		/// <summary>受信処理を開始する。</summary>
		/// <returns>実行指示成功(true)/失敗(false)</returns>
		/// <exception cref="SocketException">ソケット関連の例外</exception>
		public bool Start()
		{
			if (_socket != null)
			{
				return false;
			}

			try
			{
				_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// ReuseAddress only takes effect when set before Bind. It lets other listeners on
				// this machine share the port.
				_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				_socket.Bind(new IPEndPoint(IPAddress.Loopback, 57700));
				// Joining the group has to follow Bind. It uses the loopback interface.
				_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("239.99.20.19"), IPAddress.Loopback));

				_cts = new CancellationTokenSource();

				var token = _cts.Token;
				Task.Factory.StartNew(() => this.ReceiveThread(_socket, token), token);
			}
			catch (Exception ex)
			{
				// State is reset before rethrowing, so a later Start can try again.
				_socket?.Close();
				_socket = null;
				_cts = null;
				throw ex;
			}
			return true;
		}

		/// <summary>受信処理を終了する。</summary>
		/// <returns>成功(true)/失敗(false)</returns>
		public bool Stop()
		{
			if (_socket == null)
			{
				return false;
			}
			// Stop does not close the socket. The receive loop closes it after it sees
			// cancellation, which can take up to one poll.
			_cts.Cancel();
			_cts.Dispose();
			_cts = null;
			_socket = null;
			return true;
		}

		/// <summary>受信を行うスレッド。Startで開始されます。</summary>
		/// <param name="socket">受信用ソケット</param>
		/// <param name="token">キャンセルトークン</param>
		private void ReceiveThread(Socket socket, CancellationToken token)
		{
			byte[] buffer = new byte[1024];
			try
			{
				while (!token.IsCancellationRequested)
				{
					// The Poll timeout is in microseconds: 5000 * 1000 is 5 seconds, the longest
					// wait before a cancel is noticed.
					if (socket.Poll(5000 * 1000, SelectMode.SelectRead))
					{
						try
						{
							int received = socket.Receive(buffer);
							// Copying to the exact received length lets Analyze's length checks see
							// the real datagram size.
							byte[] packet = new byte[received];
							Buffer.BlockCopy(buffer, 0, packet, 0, received);
							// Handlers run inside this loop, so a slow handler delays the next read.
							var data = ServiceEventData.Analyze(packet);
							if (data != null)
								EventReceived?.Invoke(this, data);
						}
						catch (Exception ex) when (!(ex is ObjectDisposedException))
						{
							// A datagram that cannot be received or read is logged and skipped.
							Console.WriteLine(ex.Message);
							Console.WriteLine(ex.StackTrace);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An exception outside the handling of a single datagram ends the loop. Stop must still
				// be called before Start works again.
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
			socket.Close();
		}
	}
}
