using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace AuthoringTool.Service
{

	/// <summary>
	/// 名前付きパイプを使用して、サービスと通信するためのクラス。
	/// </summary>
	public class ServicePipeHandle : IDisposable
	{
		/// <summary>パイプオブジェクト</summary>
		NamedPipeClientStream _pipe;
		/// <summary>接続中か</summary>
		public bool IsConnected => _pipe?.IsConnected ?? false;

		/// <summary>
		/// パイプに接続する。
		/// </summary>
		public ServicePipeHandle(string pipeName)
		{
			// Only creates the stream; OpenAsync connects. "." is the local machine, and
			// Impersonation lets the service act as the caller.
			_pipe = new NamedPipeClientStream(
				".",
				pipeName,
				PipeDirection.InOut,
				PipeOptions.None,
				TokenImpersonationLevel.Impersonation
				);
		}

		/// <summary>リソースの解放をします。</summary>
		public void Dispose()
		{
			this.Close();
		}

		/// <summary>非同期でパイプを開く。</summary>
		/// <param name="timeout">タイムアウト(単位:ミリ秒)</param>
		/// <param name="token">キャンセルトークン</param>
		/// <returns>非同期処理成功(true)/失敗(false)</returns>
		/// <exception cref="TimeoutException">タイムアウト</exception>
		public Task<bool> OpenAsync(int timeout, CancellationToken token = default(CancellationToken))
		{
			// The continuation runs whether the connect succeeded, timed out or was cancelled, so
			// callers get false instead of an exception.
			return _pipe.ConnectAsync(timeout, token).ContinueWith(t =>
			{
				Console.WriteLine("Pipe OpenAsync : {0}", _pipe.IsConnected);
				return _pipe.IsConnected;
			});
		}

		/// <summary>
		/// 非同期でリクエストを送信する。
		/// </summary>
		/// <param name="request">リクエストオブジェクト</param>
		/// <param name="token">キャンセルトークン</param>
		/// <returns>レスポンスオブジェクト Disconnect ならば null</returns>
		public Task<ServicePipeResponse> RequestAsync(ServicePipeRequest request, CancellationToken token = default(CancellationToken))
		{
			if (!this.IsConnected)
			{
				// Returns a null Task, not a task with a null result, so callers must check for
				// null before awaiting.
				return null;
			}

			byte[] sendBuffer = request.GetBytes();
			// Write the request asynchronously.
			return this._pipe.WriteAsync(sendBuffer, 0, sendBuffer.Length, token).ContinueWith(t =>
			{
				// Cancellation is checked only once the write completes. After that, reading
				// ignores it.
				if (token.IsCancellationRequested)
				{
					return null;
				}
				try
				{
					_pipe.Flush();
					// Waits until the service has read the whole request before reading the reply.
					_pipe.WaitForPipeDrain();

					// Replies are read straight off the shared stream, so only one request may be
					// in flight at a time.
					byte[] header = new byte[ServicePipeConstants.HeaderLength];
					// Magic Numberの検証
					_pipe.Read(header, 0, ServicePipeConstants.ValidationLength);
					if (!ServicePipeConstants.ValidateHeader(header))
					{
						Console.WriteLine("Pipe : Header error");
						return null;
					}
					// Magic Number以降の部分を受信
					_pipe.Read(header, ServicePipeConstants.ValidationLength, ServicePipeConstants.HeaderLength - ServicePipeConstants.ValidationLength);
					// データサイズを取得し、データ部分を受信する。
					int dataSize = ServicePipeConstants.GetDataSize(header);
					// For example, a size field of 20 means 16 header bytes, then 20 data bytes,
					// are read.
					byte[] data = dataSize > 0 ? new byte[dataSize] : null;
					// A reply longer than the pipe's buffer arrives in several reads.
					for (int offset = 0, read; offset < dataSize && (read = _pipe.Read(data, offset, dataSize - offset)) > 0; offset += read)
					{
					}
					// 受信したデータからレスポンスデータを生成して、返す
					return ServicePipeResponse.Analyze(header, data);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.GetType());
					Console.WriteLine(ex.Message);
					Console.WriteLine(ex.StackTrace);
					// A read or parse failure yields null, the same as a bad magic number.
					return null;
				}
			});
		}

		/// <summary>パイプクローズの要求を行う。</summary>
		public Task DisconnectAsync()
		{
			byte[] sendBuffer = new DisconnectRequest().GetBytes();
			// Returns null when not connected or when the write cannot start. Close accepts that.
			if (!this.IsConnected)
			{
				return null;
			}
			try
			{
				return this._pipe.WriteAsync(sendBuffer, 0, sendBuffer.Length).ContinueWith(t =>
				{
					try
					{
						if (_pipe?.IsConnected ?? false)
						{
							_pipe.Flush();
						}
					}
					catch
					{
					}
				});
			}
			catch
			{
				//多重終了は、しても意味がないので、終了要求の段階で無視してしまう
				return null;
			}
		}

		/// <summary>パイプの接続を終了する。</summary>
		public void Close()
		{
			// Sends the disconnect request and waits for it before the stream is disposed.
			this.DisconnectAsync()?.Wait();

			this._pipe?.Dispose();
		}

	}
}
