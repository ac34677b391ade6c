/*
 * Connects the application to a service over named pipes in two directions. A
 * ServiceEventReceiver, started when the shared instance is first requested, turns pushed service
 * data into four .NET events. Each request method opens a pipe, sends one request and reports a
 * PipeResultCode. RequestPipeAsync is the common path: open, send, check the response, hand it to
 * an optional callback, then close. LogHandle instead keeps one pipe to the log endpoint open for
 * repeated writes, and Dispose stops the receiver and releases that handle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using AuthoringTool.Service;

namespace AuthoringTool
{
    public class ServiceMediator : IDisposable
    {
        /// <summary>
        /// Pipe names are this prefix followed by PipeCommon for requests or PipeLog for the log
        /// handle.
        /// </summary>
        const string PipeNameBase = @"garlatix\AuthoringService\";
        const string PipeCommon = @"Common";
        const string PipeLog = @"Log";

        //*************************************************/
        // File Send Type
        //*************************************************/
        public enum SendFileType : byte
        {
            /// <summary>
            /// SendFilesAsync casts these to byte, so the numeric values are what the service
            /// receives.
            /// </summary>
            Unknown = 0,
            Schedule = 1,
            Interrupt = 2,
            SelectInformation = 3,
        }

        //*************************************************/
        // Mediator Instance
        //*************************************************/
        static ServiceMediator _mediator = null;
        /// <summary>
        /// Created lazily on first access; that access also starts event listening, so reading
        /// Mediator is enough to start the receiver.
        /// </summary>
        public static ServiceMediator Mediator
        {
            get
            {
                if (_mediator == null)
                {
                    _mediator = new ServiceMediator();
                }
                return _mediator;
            }
        }

        //*************************************************/
        // Event Listener
        //*************************************************/
        ServiceEventReceiver _receiver = null;

        //*************************************************/
        // Event Handlers
        //*************************************************/
        public event EventHandler<DeviceNode> NodeFound;
        public event EventHandler<VolumeCheckedInfo> VolumeChecked;
        public event EventHandler<TransferInfo> TransferInfoUpdated;
        public event EventHandler<FilesDeletedInfo> DeviceFilesDeleted;

        //*************************************************/
        // Constructor
        //*************************************************/
        ServiceMediator()
        {
            //イベント待ち受け開始
            _receiver = new ServiceEventReceiver();
            // Subscribes before Start, so handling is in place when listening begins.
            _receiver.EventReceived += OnEventReceived;
            _receiver.Start();

            _handle = null;
        }

        //*************************************************/
        // Event Handle Methods
        //*************************************************/
        void OnEventReceived(object sender, ServiceEventData data)
        {
            // Chooses the event by the runtime type of the data and drops types not listed. Each
            // event is raised on whatever thread the receiver calls this handler from.
            switch (data)
            {
                case FoundNodeData nodeData:
                    NodeFound?.Invoke(this, new DeviceNode(nodeData.ModelName, nodeData.HostName, nodeData.Version, nodeData.EthernetAddress, nodeData.IpAddress, null));
                    break;

                case CheckVolumeData checkData:
                    VolumeChecked?.Invoke(this, new VolumeCheckedInfo(checkData.EthernetAddress, checkData.SendSize, checkData.DeleteSize, checkData.UseableSize, checkData.TotalSize, checkData.Status));
                    break;

                case TransferStatusData statusData:
                    TransferInfoUpdated?.Invoke(this, new TransferInfo(statusData.EthernetAddress, statusData.Progress, statusData.Status, statusData.DateTime, statusData.SendType));
                    break;

                case DeleteFilesData filesData:
                    DeviceFilesDeleted?.Invoke(this, new FilesDeletedInfo(filesData.EthernetAddress, filesData.Status));
                    break;
            }
        }

        //*************************************************/
        // Dispose
        //*************************************************/
        public void Dispose()
        {
            // Stops listening before the receiver is disposed, then releases the log handle if
            // GetLogHandle ever created one.
            _receiver.Stop();
            _receiver.Dispose();
            _receiver = null;

            _handle?.Dispose();
            _handle = null;
        }

        //*************************************************/
        // Pipe Result Code
        //*************************************************/
        public enum PipeResultCode
        {
            /// <summary>
            /// Success and Failed come from the response's IsSuccess. CommunicationError means the
            /// pipe could not be opened, and ReadError means no response came back.
            /// </summary>
            Success = 0,
            Failed,
            CommunicationError,
            ReadError,
        }

        //*************************************************/
        // Request For Pipe Class
        //*************************************************/
        Task<PipeResultCode> RequestPipeAsync(string pipeName, ServicePipeRequest request, Action<ServicePipeResponse> onResponsed, CancellationToken token)
        {
            // Every call gets its own pipe handle, so concurrent requests do not share a
            // connection.
            ServicePipeHandle pipe = new ServicePipeHandle(PipeNameBase + pipeName);

            // 3000 is passed as the open timeout. ContinueWith without options runs whatever the
            // outcome, so after a cancelled or faulted open, t.Result rethrows and the final step
            // still runs.
            return pipe.OpenAsync(3000, token)
                .ContinueWith(t =>
                {
                    if (!t.Result)
                    {
                        SystemLog.Error($"{request.CommandId} Cannot Open");
                        return PipeResultCode.CommunicationError;
                    }

                    // Blocks this continuation's thread until the response has been checked; the
                    // inner result code becomes the outer one.
                    var r = pipe.RequestAsync(request, token).ContinueWith(requestTask =>
                    {
                        //受信成否を確認
                        var response = requestTask.Result;
                        if (response == null)
                        {
                            SystemLog.Error($"{request.CommandId} Read Error");
                            return PipeResultCode.ReadError;
                        }

                        // 成功の場合はレスポンス処理を呼び出し
                        bool isSuccess = response?.IsSuccess == true;
                        if (isSuccess)
                        {
                            // The callback runs on a separate task that is not awaited. The
                            // returned task can therefore complete, and the pipe be closed, before
                            // the callback ends, and exceptions from the callback never reach the
                            // caller.
                            Task.Run(() => onResponsed?.Invoke(requestTask.Result));
                        }
                        else
                        {
                            // フラグの場合は別処理
                            if (request.CommandId == ServicePipeConstants.CommandId.Polling)
                            {
                                // A false response to Polling is logged at information level as
                                // finished; a false response to any other command is logged as a
                                // warning.
                                SystemLog.Information($"{request.CommandId} is Finish");
                            }
                            else
                            {
                                SystemLog.Warning($"{request.CommandId} is False");
                            }
                        }

                        return isSuccess ? PipeResultCode.Success : PipeResultCode.Failed;

                    }).Result;    // 受信はたかだか100msなので処理待ち

                    return r;
                })
                .ContinueWith(disconnectTask =>
                {
                    // 切断したら帰還
                    pipe.Close();
                    // This step runs after success, failure or an exception, so Close has already
                    // run in every case. Reading Result then passes on the code or rethrows the
                    // earlier exception.
                    pipe = null;
                    return disconnectTask.Result;
                });
        }

        //*************************************************/
        // Common APIs
        //*************************************************/
        public Task<PipeResultCode> PollingAsync(CancellationToken token = default)
        {
            // Wrappers with a null callback, like this one, only report the result code.
            return RequestPipeAsync(PipeCommon, new PollingRequest(), null, token);
        }

        public Task<PipeResultCode> RequestSearchAsync(uint[] searchAddressList = null, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new FindNodesRequest(searchAddressList), null, token);
        }

        public Task<PipeResultCode> WriteLogAsync(DateTime dateTime, byte level, string message, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new WriteLogRequest(dateTime, level, message), null, token);
        }

        public Task<PipeResultCode> SendFilesAsync(SendFileType type, string sendListFile, CancellationToken token = default)
        {
            // The send type is sent as its byte value together with the path of a send-list file.
            return RequestPipeAsync(PipeCommon, new SendFilesRequest((byte)type, sendListFile), null, token);
        }

        public Task<PipeResultCode> RequestDeviceStatusAsync(string ethernetAddress, Action<DeviceTransferStatus> onStatusGot, CancellationToken token = default)
        {
            // The callback receives a DeviceTransferStatus built from the typed response. Any
            // other response type leaves it uncalled, while the result code still says Success.
            return RequestPipeAsync(PipeCommon, new GetDeviceStatusRequest(ethernetAddress), response =>
            {
                if (response is GetDeviceStatusResponse deviceStatus)
                {
                    onStatusGot?.Invoke(new DeviceTransferStatus(deviceStatus.EthernetAddress, deviceStatus.LastUpdated, deviceStatus.Result, deviceStatus.Tag));
                }
            }, token);
        }

        public Task<PipeResultCode> UpdateDeviceStatusAsync(string ethernetAddress, TransferResult result, CancellationToken token = default)
        {
            // TransferResult is sent as its int value.
            return RequestPipeAsync(PipeCommon, new UpdateDeviceStatusRequest(ethernetAddress, (int)result), null, token);
        }

        //*************************************************/
        // Project Data Access
        //*************************************************/
        public Task<PipeResultCode> GetUserListAsync(Action<byte[]> onUserListGot, CancellationToken token = default)
        {
            // The user list arrives as raw bytes; decoding is left to the callback.
            return RequestPipeAsync(PipeCommon, new GetUserListRequest(), response =>
            {
                if (response is GetUserListResponse userListData)
                {
                    onUserListGot?.Invoke(userListData.UserListData);
                }
            }, token);
        }
        public Task<PipeResultCode> SaveUserListAsync(byte[] userListData, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new SaveUserListRequest(userListData), null, token);
        }
        /// <summary>
        /// The requested file type is passed back with the data, so one handler can serve several
        /// file types.
        /// </summary>
        public Task<PipeResultCode> LoadProjectAsync(ProjectFileType fileType, Action<ProjectFileType, byte[]> onProjectDataGot, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new LoadProjectRequest(fileType), response =>
            {
                if (response is LoadProjectResponse projectDataResponse)
                {
                    onProjectDataGot?.Invoke(fileType, projectDataResponse.ProjectData);
                }
            }, token);
        }
        public Task<PipeResultCode> SaveProjectAsync(ProjectFileType fileType, byte[] projectData, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new SaveProjectRequest(fileType, projectData), null, token);
        }

        /// <summary>
        /// Serializes a project file and saves it: true on success, false when serialization or the
        /// save fails, null on a communication error.
        /// </summary>
        public Task<bool?> SaveProjectXmlAsync<T>(ProjectFileType fileType, T xmlData)
        {
            return Task.Run(() =>
            {
                // If serialization fails, this returns false without contacting the service.
                if (!Garlatix.XmlHelper.Serialize(xmlData, out byte[] data))
                {
                    return false;
                }
                // Blocks the pool thread on the save. Example: ReadError and CommunicationError
                // both fall to default and give null.
                switch (SaveProjectAsync(fileType, data).Result)
                {
                    case PipeResultCode.Success:
                        return true;
                    case PipeResultCode.Failed:
                        return false;
                    default:
                        return (bool?)null;
                }
            });
        }
        public Task<PipeResultCode> BackupProjectAsync(CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new BackupProjectRequest(), null, token);
        }
        public Task<PipeResultCode> RestoreProjectAsync(CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new RestoreProjectRequest(), null, token);
        }

        //*************************************************/
        // Configuration
        //*************************************************/
        public Task<PipeResultCode> GetConfigurationAsync(Action<ServiceConfiguration> onConfigGot, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new GetConfigurationRequest(), response =>
            {
                if (response is GetConfigurationResponse configResponse)
                {
                    onConfigGot?.Invoke(configResponse.Config);
                }
            }, token);
        }
        public Task<PipeResultCode> SetConfigurationAsync(ServiceConfiguration config, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new SetConfigurationRequest(config), null, token);
        }

        //*************************************************/
        // Control Log
        //*************************************************/
        public Task<PipeResultCode> WriteControlLogAsync(DateTime date, byte[] logData, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new WriteControlLogRequest(date, logData), null, token);
        }

        public Task<PipeResultCode> BeginReadControlLogAsync(Action<Stream> onReaderGot, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new BeginReadControlLogRequest(), response =>
            {
                try
                {
                    if (response is BeginReadControlLogResponse readLogResponse)
                    {
                        // The response names an existing memory-mapped file, which is opened
                        // read-only. Because of the using blocks, the stream is valid only while
                        // onReaderGot runs.
                        using (var file = MemoryMappedFile.OpenExisting(readLogResponse.MemoryName, MemoryMappedFileRights.Read))
                        {
                            // A size of 0 makes the view run from offset 0 to the end of the
                            // mapping.
                            using (var stream = file.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                            {
                                onReaderGot?.Invoke(stream);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Open or read failures, including exceptions thrown by onReaderGot, are
                    // logged here and do not change the returned result code.
                    SystemLog.Error($"Read Control Log Error : {ex.Message}");
                }
            }, token);
        }

        public Task<PipeResultCode> CheckVolumeBeforeSendAsync(string sendingFilePath, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new CheckVolumeBeforeSendRequest(sendingFilePath), null, token);
        }

        public Task<PipeResultCode> EndReadControlLogAsync(CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new EndRedControlLogRequest(), null, token);
        }

        public Task<PipeResultCode> GetReservedListAsync(Action<List<ReservedTransferInfo>> onListGot, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new GetReservedListRequest(), response =>
            {
                if (response is GetReservedListResponse listResponse)
                {
                    var list = new List<ReservedTransferInfo>();

                    foreach (var item in listResponse.ReservedList.JobList)
                    {
                        // The creation time is read from the last folder name in the job path.
                        // That name must be 14 digits in yyyyMMddHHmmss form, or ParseExact throws
                        // inside the callback.
                        var dt = Path.GetDirectoryName(item.Path).Split('\\').Last();
                        // Maps each device address to its schedule id; a repeated address makes
                        // ToDictionary throw. ReservedDateTime must have a value, and every entry
                        // is marked Processed.
                        list.Add(new ReservedTransferInfo(
                            item.Path,
                            item.DeviceList.ToDictionary(
                                device => device.Address,
                                device => device.ScheduleId
                                ),
                                DateTime.ParseExact(dt, "yyyyMMddHHmmss", null), item.ReservedDateTime.Value, ReservedTransferInfo.ReservedTransferStatus.Processed));
                    }

                    onListGot?.Invoke(list);
                }
            }, token);
        }

        public Task<PipeResultCode> CancelReserveAsync(string reservedFilePath, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new CancelReserveRequest(reservedFilePath), null, token);
        }

        public Task<PipeResultCode> TryGetLockAsync(string ethernetAddress, int lifeTime, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new TryGetLockRequest(ethernetAddress, lifeTime), null, token);
        }

        public Task<PipeResultCode> ReleaseLockAsync(string ethernetAddress, CancellationToken token = default)
        {
            return RequestPipeAsync(PipeCommon, new ReleaseLockRequest(ethernetAddress), null, token);
        }

        //*************************************************/
        // LogHandle
        //*************************************************/
        public interface ILogHandle : IDisposable
        {
            /// <summary>
            /// WriteLog returns false until Open has succeeded; Close and Dispose drop the
            /// connection.
            /// </summary>
            bool Open();
            bool WriteLog(DateTime dateTime, byte level, string message);
            void Close();
        }

        /// <summary>
        /// Cached by GetLogHandle, so every caller shares one log connection.
        /// </summary>
        LogHandle _handle = null;
        class LogHandle : ILogHandle
        {
            ServicePipeHandle _pipe;
            /// <summary>
            /// Its token is passed to every open and write, and Dispose cancels it.
            /// </summary>
            CancellationTokenSource _tokenSource;

            public LogHandle()
            {
                _tokenSource = new CancellationTokenSource();
            }

            public void Dispose()
            {
                _tokenSource?.Cancel();
                _tokenSource = null;

                Close();
            }

            public bool Open()
            {
                // A second Open while a pipe exists returns false, even though a connection is
                // already up.
                if (_pipe != null)
                {
                    return false;
                }

                _pipe = new ServicePipeHandle(PipeNameBase + PipeLog);

                // Blocks the caller during the open. On failure, Close discards the unopened
                // handle so Open can be tried again.
                var isSuccess = _pipe.OpenAsync(3000, _tokenSource.Token).Result;
                if (!isSuccess)
                {
                    Close();
                }

                return isSuccess;
            }

            public bool WriteLog(DateTime dateTime, byte level, string message)
            {
                // Blocks until the response arrives. With no open pipe the request is skipped, and
                // the null result leads to false.
                var response = _pipe?.RequestAsync(new WriteLogRequest(dateTime, level, message), _tokenSource.Token).Result;

                return response?.IsSuccess ?? false;
            }

            public void Close()
            {
                // Closing, disposing and clearing the field lets a later Open create a fresh pipe.
                _pipe?.Close();
                _pipe?.Dispose(); _pipe = null;
            }
        }

        public ILogHandle GetLogHandle()
        {
            // Returns the same handle on every call; it is not opened here.
            if (_handle != null)
            {
                return _handle;
            }

            _handle = new LogHandle();
            return _handle;
        }
    }
}
