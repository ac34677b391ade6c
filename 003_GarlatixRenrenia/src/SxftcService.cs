/*
 * An asynchronous front end over one shared SxftcClient. Each method builds the matching request
 * object, sends it with RequestAsync and maps the response into the operation's result type in a
 * continuation. The continuations read requestTask.Result, so a failed or cancelled request comes
 * back as a faulted task carrying an AggregateException rather than as a cancelled task. File
 * transfer requests are disposed in their continuation once the request has finished.
 */
using Garlatix.Renrenia.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.Renrenia
{
    public class SxftcService
    {
        /// <summary>
        /// One client is shared by every call on this service instance.
        /// </summary>
        private SxftcClient _client;

        public SxftcService()
        {
            _client = new SxftcClient();
        }

        public Task<GetStatusResult> GetStatusAsync(string ipAddress, CancellationToken token = default(CancellationToken))
        {
            // The token reaches RequestAsync only; ContinueWith runs the mapping whatever the
            // outcome.
            return _client.RequestAsync(new GetStatusRequest(ipAddress), token).ContinueWith(requesTask => new GetStatusResult(requesTask.Result));
        }

        public Task<GetFileListResult> GetFileListAsync(string ipAddress, string password, ParameterBuilder.GetFiLeList param = null, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new GetFileListRequest(ipAddress, password, param), token).ContinueWith(requesTask => new GetFileListResult(requesTask.Result));
        }
  
        public Task<StartTransferResult> StartTransferAsync(string ipAddress, string password, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new StartTransferRequest(ipAddress, password), token).ContinueWith(requestTask => new StartTransferResult(requestTask.Result));
        }

        public Task<EndTransferResult> EndTransferAsync(string ipAddress, string password, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new EndTransferRequest(ipAddress, password), token).ContinueWith(requestTask => new EndTransferResult(requestTask.Result));
        }

        public Task<GetFileResult> GetFileAsync(string ipAddress, string password, string filePath, string storePath, CancellationToken token = default(CancellationToken))
        {
            var request = new GetFileRequest(ipAddress, password, filePath, storePath);
            // The request is disposed before Result is read, so it is released even when the
            // request failed.
            return _client.RequestAsync(request, token).ContinueWith(requestTask => { request?.Dispose(); return new GetFileResult(requestTask.Result);});
        }

        /// <summary>
        /// Same as the overload below, with no progress callback.
        /// </summary>
        public Task<SendFileResult> SendFileAsync(string ipAddress, string password, string filePath, string destPath, CancellationToken token = default(CancellationToken))
        {
            return SendFileAsync(ipAddress, password, filePath, destPath, null, token);
        }

        public Task<SendFileResult> SendFileAsync(string ipAddress, string password, string filePath, string destPath, NotifyFileSizeSentDelegate notify, CancellationToken token = default(CancellationToken))
        {
            // notify may be null; it is passed to SendFileRequest unchanged.
            var request = new SendFileRequest(ipAddress, password, filePath, destPath, notify);
            return _client.RequestAsync(request, token).ContinueWith(requestTask => { request?.Dispose(); return new SendFileResult(requestTask.Result);});
        }

        /// <summary>
        /// forceRemove defaults to false and is passed through to DeleteFileRequest.
        /// </summary>
        public Task<DeleteFileResult> DeleteFileAsync(string ipAddress, string password, string filePath, bool forceRemove = false, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new DeleteFileRequest(ipAddress, password, filePath, forceRemove), token).ContinueWith(requestTask => new DeleteFileResult(requestTask.Result));
        }

        /// <summary>
        /// Unlike most other operations here, this one takes no password.
        /// </summary>
        public Task<SetTimeResult> SetSysTimeAsync(string ipAddress, DateTime dateTime, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new SetSysTimeRequest(ipAddress, dateTime), token).ContinueWith(requestTask => new SetTimeResult(requestTask.Result));
        }

        public Task<InitStorageResult> InitStorageAsync(string ipAddress, string password, CancellationToken token = default(CancellationToken))
        {
            return _client.RequestAsync(new InitStorageRequest(ipAddress, password), token).ContinueWith(requestTask => new InitStorageResult(requestTask.Result));
        }
    }
}
