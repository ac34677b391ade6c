/*
 * Hosts one named pipe endpoint that accepts a client, reads framed requests and raises them as
 * events, while callers answer through Response on the same stream. The constructor builds the
 * pipe and starts a background loop. That loop waits for a client, reads a fixed-size header,
 * validates it, reads the body the header announces and hands the parsed request to
 * RequestReceived subscribers. A bad header, an unparsable request, a Disconnect command or a read
 * error drops the client, and the loop waits again. Dispose sets the cancellation flag, closes the
 * pipe, pokes it with a throwaway client and blocks until the loop clears _isRunning.
 */
using System;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using Garlatix.AuthoringService.Log;

namespace Garlatix.AuthoringService.Pipe
{
    public class PipeServer : IDisposable
    {
        public const string PipeCommon = "Common";
        public const string PipeLog = "Log";

        private readonly string _name;
        public string Name => _name;

        private NamedPipeServerStream _pipe;

        private bool _isCancellationRequested;
        private bool _isRunning;

        public event EventHandler<PipeRequest> RequestReceived;

        public PipeServer(string pipeName)
        {
            // The full pipe name is the service path followed by the given name, such as
            // PipeCommon or PipeLog.
            _name = ServiceCore.ServicePipePath + pipeName;
            // The pipe must exist before the receive loop starts, because the loop uses _pipe
            // straight away.
            Connect();
            Task.Factory.StartNew(ReceiveRequestThread);
        }

        private void Connect()
        {
            // Pipe ACLs exist only on Windows; elsewhere the pipe is created without one.
            PipeSecurity security = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                security = new PipeSecurity();
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    security.AddAccessRule(new PipeAccessRule(identity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
                }
                security.AddAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, AccessControlType.Allow));
            }

            // The pipe allows up to 10 server instances and uses 64 KiB in and out buffers in byte
            // mode; security stays null off Windows.
            _pipe = new NamedPipeServerStream(_name, PipeDirection.InOut, 10, PipeTransmissionMode.Byte,PipeOptions.None, 65536, 65536, security);
            _isCancellationRequested = false;
            SystemLogManager.WriteDebug("Start PipeServer : {0}", _name);
        }

        public void Dispose()
        {
            _isCancellationRequested = true;
            _pipe?.Close();
            _pipe?.Dispose();
            _pipe = null;

            // Wakes a thread still waiting for a client; with the pipe already closed the connect
            // times out, which must not stop the teardown.
            try
            {
                using (var client = new NamedPipeClientStream(_name))
                {
                    client.Connect(100);
                }
            }
            catch (Exception)
            {
            }

            // Polls every 100 ms until the receive loop has left and cleared the flag, so the
            // caller returns only after the thread is done.
            while (_isRunning)
            {
                Task.Delay(100).Wait();
            }
        }

        public void Response(PipeResponse response)
        {
            // With no client connected nothing is written, so a reply after the client has left is
            // dropped silently.
            if (_pipe.IsConnected)
            {
                var bytes = PipeConstants.CreateResponse(response.CommandId, response.ResultCode, response.Data);
                _pipe.Write(bytes, 0, bytes.Length);
                SystemLogManager.WriteDebug("Response Length {0}", bytes.Length);
                _pipe.Flush();
            }
        }

        private void ReceiveRequestThread()
        {
            _isRunning = true;

            while (!_isCancellationRequested)
            {
                try
                {
                    _pipe.WaitForConnection();
                }
                catch (Exception ex)
                {
                    // A failed wait on a live server replaces the pipe through Connect; after
                    // Dispose the loop ends instead.
                    Console.WriteLine("Pipe[" + _name + "] WaitForConnection : " + ex.Message);
                    _pipe?.Close();

                    if (!_isCancellationRequested)
                    {
                        Connect();
                        continue;
                    }
                    break;
                }

                while (!_isCancellationRequested && _pipe.IsConnected)
                {
                    try
                    {
                        var header = new byte[PipeConstants.HeaderSize];
                        _pipe.Read(header, 0, header.Length);

                        // An invalid header drops the client without reading a body, since its
                        // length can't be relied on.
                        if (!PipeConstants.ValidateHeader(header))
                        {
                            _pipe.Disconnect();
                            break;
                        }

                        var dataSize = PipeConstants.GetDataSize(header);
                        // A size of zero or less leaves data null, and AnalyzeRequest receives it
                        // as is.
                        var data = dataSize > 0 ? new byte[dataSize] : null;
                        if (data != null)
                        {
                            var offset = 0;
                            // Pipe reads may return fewer bytes than asked, so the body is read in
                            // steps: for 100 bytes, a first read of 60 leaves 40 for the next
                            // call. A return of zero stops early and the partly filled buffer is
                            // still parsed.
                            while (offset < dataSize)
                            {
                                var read = _pipe.Read(data, offset, dataSize - offset);
                                if (read <= 0)
                                    break;
                                offset += read;
                            }
                        }

                        var request = PipeRequest.AnalyzeRequest(header, data);
                        if (request == null || request.CommandId == CommandId.Disconnect)
                        {
                            _pipe.Disconnect();
                            break;
                        }

                        // Handlers run on this receive thread, so the next request is read only
                        // after they return.
                        RequestReceived?.Invoke(this, request);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(_name + " : " + ex.Message);
                        Console.WriteLine(ex.StackTrace);

                        // After Dispose has closed the pipe there is nothing left to disconnect.
                        if (!_isCancellationRequested)
                            _pipe.Disconnect();
                        break;
                    }
                }
            }

            // Dispose waits on this flag before it returns.
            _isRunning = false;
            Console.WriteLine($"{DateTime.Now} [{_name}]ReceiveRequestThread End");
        }
    }
}
