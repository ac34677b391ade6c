/*
 * Turns a validated header and its payload into typed request objects, with one subclass per
 * command that parses its own byte layout in its constructor. AnalyzeRequest reads the command id
 * and picks the subclass, returning null for unlisted ids so the caller can drop the client. The
 * base class supplies the command id for replies and CreateResponse helpers that set Success or
 * Failed from a flag or from whether reply data exists. Constructors expect the payload to match
 * their layout; a shorter one makes an index or copy throw from the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garlatix.AuthoringService.Log;
using Garlatix.AuthoringService.Schedule;

namespace Garlatix.AuthoringService.Pipe
{
    public abstract class PipeRequest
    {
        /// <summary>
        /// Base instant for ToDateTime: payload timestamps count whole seconds from this fixed UTC
        /// value.
        /// </summary>
        protected static DateTime LOG_UNIX_EPOCH = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        public abstract CommandId CommandId { get; }

        public static PipeRequest AnalyzeRequest(byte[] header, byte[] data)
        {
            // The header has already passed ValidateHeader, so only the command id is read here.
            // data is null when the header's size field was zero or less.
            var commandId = PipeConstants.GetCommandId(header);
            SystemLogManager.WriteDebug("Pipe Server received command {0}", commandId);
            switch (commandId)
            {
                case CommandId.Disconnect:
                    return new DisconnectRequest();
                case CommandId.WriteLog:
                    return new WriteLogRequest(data);
                case CommandId.FindNodes:
                    return new FindNodesRequest(data);
                case CommandId.SendFiles:
                    return new SendFilesRequest(data);
                case CommandId.LoadProject:
                    return new LoadProjectRequest(data);
                case CommandId.SaveProject:
                    return new SaveProjectRequest(data);
                case CommandId.GetConfiguration:
                    return new GetConfigurationRequest(data);
                case CommandId.SetConfiguration:
                    return new SetConfigurationRequest(data);
                case CommandId.GetDeviceStatus:
                    return new GetDeviceStatusRequest(data);
                case CommandId.GetUserList:
                    return new GetUserListRequest(data);
                case CommandId.SaveUserList:
                    return new SaveUserListRequest(data);
                case CommandId.WriteControlLog:
                    return new WriteControlLogRequest(data);
                case CommandId.BeginReadControlLog:
                    return new BeginReadControlLogRequest(data);
                case CommandId.EndReadControlLog:
                    return new EndReadControlLogRequest(data);
                case CommandId.LoadProgramContent:
                    return new LoadProgramContentRequest(data);
                case CommandId.GetReservedList:
                    return new GetReservedListRequest(data);
                case CommandId.CancelReserve:
                    return new CancelReserveRequest(data);
                case CommandId.CheckVolumeBeforeSend:
                    return new CheckVolumeBeforeSendRequest(data);
                case CommandId.TryGetLock:
                    return new TryGetLockRequest(data);
                case CommandId.ReleaseLock:
                    return new ReleaseLockRequest(data);
                case CommandId.Polling:
                    return new PollingRequest(data);
                case CommandId.UpdateDeviceStatus:
                    return new UpdateDeviceStatusRequest(data);
                // Backup and restore take no payload, so any data sent with them is ignored.
                case CommandId.BackupProject:
                    return new BackupProjectRequest();
                case CommandId.RestoreProject:
                    return new RestoreProjectRequest();
                // Returning null makes PipeServer disconnect the client instead of raising
                // RequestReceived.
                default:
                    return null;
            }
        }

        protected static DateTime ToDateTime(UInt32 time)
        {
            // Adds the seconds to the UTC base and converts the result to local time. A value of
            // 90 becomes the base plus one minute thirty seconds, shown in the machine's time
            // zone.
            var result = LOG_UNIX_EPOCH.AddSeconds(time);
            return result.ToLocalTime();
        }

        public PipeResponse CreateResponse(bool isSuccess)
        {
            // Replies built here carry only a result code: Success for true, Failed for false, and
            // no payload.
            return new PipeResponse(CommandId, isSuccess ? ResultCode.Success : ResultCode.Failed);
        }

        public PipeResponse CreateResponse(byte[] data)
        {
            // A null data array is what signals failure; an empty but non-null array still reports
            // Success.
            return new PipeResponse(CommandId, data != null ? ResultCode.Success : ResultCode.Failed, data);
        }
    }

    public class DisconnectRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.Disconnect;
    }

    public class WriteLogRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.WriteLog;

        public SystemLog Log { get; private set; }

        /// <summary>
        /// Layout: bytes 0-3 hold seconds since the base, byte 4 the connection id, byte 5 the log
        /// level, bytes 6-7 the message length, and the message starts at byte 8. A length of 3
        /// copies bytes 8 to 10; a length of 0 leaves the message null.
        /// </summary>
        public WriteLogRequest(byte[] data)
        {
            var sec = BitConverter.ToUInt32(data, 0);
            var connectionId = data[4];
            var level = data[5];

            // Enum.ToObject accepts any byte, so an unlisted level is kept as an unnamed LogLevel
            // value.
            var logLevel = (LogLevel) Enum.ToObject(typeof (LogLevel), level);
            var messageSize = BitConverter.ToUInt16(data, 6);
            var message = messageSize > 0 ? new byte[messageSize] : null;
            if (message != null)
            {
                Buffer.BlockCopy(data, 8, message, 0, messageSize);
            }

            Log = new SystemLog(ToDateTime(sec), connectionId, logLevel, message);
        }
    }

    public class FindNodesRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.FindNodes;

        public List<uint> AddressList { get; }

        /// <summary>
        /// Byte 0 holds the device count and each 4-byte address follows it, so a count of 2 reads
        /// offsets 1 and 5 and needs 9 bytes. A count of 0 returns early and leaves AddressList
        /// null.
        /// </summary>
        public FindNodesRequest(byte[] data)
        {
            var deviceCount = data[0];
            if (deviceCount == 0)
                return;

            var addressList = new List<uint>();
            for (byte i = 0; i < deviceCount; i++)
            {
                addressList.Add(BitConverter.ToUInt32(data, 1 + i*4));
            }
            AddressList = addressList;
        }
    }

    public class SendFilesRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.SendFiles;

        public byte SendType { get; }

        public string FilePath { get; }

        public SendFilesRequest(byte[] data)
        {
            // Byte 0 is the send type and the rest is a UTF-8 path. The existence check only feeds
            // the debug log and does not reject a missing file.
            SendType = data[0];
            FilePath = Encoding.UTF8.GetString(data, 1, data.Length - 1);
            SystemLogManager.WriteDebug("Request for {0} is Exists {1}", FilePath, File.Exists(FilePath));
        }
    }

    public class LoadProjectRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.LoadProject;

        public ProjectFileType FileType { get; }

        public LoadProjectRequest(byte[] data)
        {
            // Only the first byte is read, and it is converted to ProjectFileType without checking
            // that it names a member.
            var type = data[0];
            FileType = (ProjectFileType) Enum.ToObject(typeof (ProjectFileType), type);
        }
    }

    public class SaveProjectRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.SaveProject;

        public ProjectFileType FileType { get; }
        public Byte[] ProjectData { get; }

        public SaveProjectRequest(byte[] data)
        {
            var type = data[0];
            FileType = (ProjectFileType) Enum.ToObject(typeof (ProjectFileType), type);
            // Everything after the type byte is the project content, so a 1-byte payload yields an
            // empty ProjectData.
            ProjectData = new byte[data.Length - 1];
            Array.Copy(data, 1, ProjectData, 0, data.Length - 1);
        }
    }

    public class BackupProjectRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.BackupProject;
    }

    public class RestoreProjectRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.RestoreProject;
    }

    public class GetConfigurationRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.GetConfiguration;

        public GetConfigurationRequest(byte[] data)
        {
        }
    }

    public class SetConfigurationRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.SetConfiguration;

        public Byte[] ConfigurationData { get; }

        public SetConfigurationRequest(byte[] data)
        {
            // Stores the payload array itself, which is null when the request had no payload.
            ConfigurationData = data;
        }
    }

    public class GetDeviceStatusRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.GetDeviceStatus;

        public String EthernetAddress { get; }

        public GetDeviceStatusRequest(byte[] data)
        {
            // The whole payload is the address as UTF-8 text. A request with no payload hands null
            // to GetString, which throws and makes the server drop the client.
            EthernetAddress = Encoding.UTF8.GetString(data);
        }
    }

    public class GetUserListRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.GetUserList;

        public GetUserListRequest(byte[] data)
        {
        }
    }

    public class SaveUserListRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.SaveUserList;

        public byte[] UserListData { get; }

        public SaveUserListRequest(byte[] data)
        {
            UserListData = data;
        }
    }

    public class WriteControlLogRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.WriteControlLog;

        public DateTime UpdateTime { get; }
        public byte[] LogData { get; }

        public WriteControlLogRequest(byte[] data)
        {
            // Bytes 0-3 are the timestamp and the remainder is the log, so a 10-byte payload
            // leaves 6 bytes of LogData.
            var timeStamp = BitConverter.ToUInt32(data, 0);
            var logData = new byte[data.Length - 4];
            Array.Copy(data, 4, logData, 0, logData.Length);

            UpdateTime = ToDateTime(timeStamp);
            LogData = logData;
        }
    }

    public class BeginReadControlLogRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.BeginReadControlLog;

        public BeginReadControlLogRequest(byte[] data)
        {
        }

        public PipeResponse CreateResponse(string name)
        {
            // A null or empty name yields no data and a Failed result; otherwise the UTF-8 bytes
            // of the name are sent with Success.
            var data = !string.IsNullOrEmpty(name) ? Encoding.UTF8.GetBytes(name) : null;
            return new PipeResponse(CommandId, data != null ? ResultCode.Success : ResultCode.Failed, data);
        }
    }

    public class EndReadControlLogRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.EndReadControlLog;

        public EndReadControlLogRequest(byte[] data)
        {
        }
    }

    public class LoadProgramContentRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.LoadProgramContent;

        public string DestinationPath { get; }

        public string TargetFile { get; }

        public LoadProgramContentRequest(byte[] data)
        {
            // The text is split on ';', with the first piece as TargetFile and the second as
            // DestinationPath. For "a;b;c" the c is ignored, and text without a ';' leaves both
            // properties null.
            var arg = Encoding.UTF8.GetString(data)?.Split(';');
            if (arg != null && arg.Length >= 2)
            {
                TargetFile = arg[0];
                DestinationPath = arg[1];
            }
        }
    }

    public class GetReservedListRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.GetReservedList;

        public GetReservedListRequest(byte[] data)
        {
        }
    }

    public class CancelReserveRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.CancelReserve;
        public string ReservedPath { get; }

        public CancelReserveRequest(byte[] data)
        {
            ReservedPath = Encoding.UTF8.GetString(data);
        }
    }

    public class CheckVolumeBeforeSendRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.CheckVolumeBeforeSend;

        public string FilePath { get; }

        public CheckVolumeBeforeSendRequest(byte[] data)
        {
            FilePath = Encoding.UTF8.GetString(data);
        }
    }

    public class TryGetLockRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.TryGetLock;

        public int LifeTime { get; }

        public string EthernetAddress { get; }

        public TryGetLockRequest(byte[] data)
        {
            // Bytes 0-3 give LifeTime as a signed 32-bit value and the remaining bytes are the
            // UTF-8 Ethernet address, so the payload needs at least 4 bytes.
            LifeTime = BitConverter.ToInt32(data, 0);
            EthernetAddress = Encoding.UTF8.GetString(data, 4, data.Length - 4);
        }
    }

    public class ReleaseLockRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.ReleaseLock;

        public string EthernetAddress { get; }

        public ReleaseLockRequest(byte[] data)
        {
            EthernetAddress = Encoding.UTF8.GetString(data);
        }
    }

    public class PollingRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.Polling;

        public PollingRequest(byte[] data)
        {
        }
    }

    public class UpdateDeviceStatusRequest : PipeRequest
    {
        public override CommandId CommandId => CommandId.UpdateDeviceStatus;

        public byte[] DeviceStatusData { get; }

        public UpdateDeviceStatusRequest(byte[] data)
        {
            // Kept as the raw payload; its format is left to whatever handles the request.
            DeviceStatusData = data;
        }
    }
}
