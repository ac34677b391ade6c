/*
 * Turns a reply from the service pipe into a typed response object. Analyze reads the success flag
 * and the command id from the header through ServicePipeConstants, picks the subclass for that id
 * and passes it the payload. Every subclass hands the flag to the base, which exposes it as
 * IsSuccess. Six subclasses also keep the payload, as raw bytes, as a UTF-8 string or as an object
 * deserialized with XmlHelper; the rest discard it. Callers reach those extra properties through
 * the concrete type.
 */
using AuthoringTool.Data;
using Garlatix;
using System;
using System.Text;

namespace AuthoringTool.Service
{
    /// <summary>
    /// Base class of all typed replies. Each subclass fixes CommandId to the id that Analyze
    /// switched on to create it.
    /// </summary>
    public abstract class ServicePipeResponse
    {
        public abstract ServicePipeConstants.CommandId CommandId { get; }

        /// <summary>
        /// Set from the header's result in the constructor. The setter is protected, and no
        /// subclass here changes it afterwards.
        /// </summary>
        public bool IsSuccess { get; protected set; }

        protected ServicePipeResponse(bool result)
        {
            IsSuccess = result;
        }

        /// <summary>
        /// The header alone decides both the flag and the response type; data is interpreted only
        /// inside the chosen constructor. An id with no case here returns null, so callers must
        /// check for null before reading IsSuccess.
        /// </summary>
        public static ServicePipeResponse Analyze(byte[] header, byte[] data)
        {
            var result = ServicePipeConstants.GetResult(header);
            var commandId = ServicePipeConstants.GetCommandId(header);
            switch (commandId)
            {
                case ServicePipeConstants.CommandId.WriteLog:
                    return new WriteLogResponse(result, data);
                case ServicePipeConstants.CommandId.FindNodes:
                    return new FindNodesResponse(result, data);
                case ServicePipeConstants.CommandId.SendFiles:
                    return new SendFilesResponse(result, data);
                case ServicePipeConstants.CommandId.GetUserList:
                    return new GetUserListResponse(result, data);
                case ServicePipeConstants.CommandId.SaveUserList:
                    return new SaveUserListResponse(result, data);
                case ServicePipeConstants.CommandId.GetDeviceStatus:
                    return new GetDeviceStatusResponse(result, data);
                case ServicePipeConstants.CommandId.LoadProject:
                    return new LoadProjectResponse(result, data);
                case ServicePipeConstants.CommandId.SaveProject:
                    return new SaveProjectResponse(result, data);
                case ServicePipeConstants.CommandId.SetConfiguration:
                    return new SetConfigurationResponse(result, data);
                case ServicePipeConstants.CommandId.GetConfiguration:
                    return new GetConfigurationResponse(result, data);
                case ServicePipeConstants.CommandId.WriteControlLog:
                    return new WriteControlLogResponse(result, data);
                case ServicePipeConstants.CommandId.BeginReadControlLog:
                    return new BeginReadControlLogResponse(result, data);
                case ServicePipeConstants.CommandId.EndReadControlLog:
                    return new EndReadControlLogResponse(result, data);
                case ServicePipeConstants.CommandId.GetReservedList:
                    return new GetReservedListResponse(result, data);
                case ServicePipeConstants.CommandId.CancelReserve:
                    return new CancelReserveResponse(result, data);
                case ServicePipeConstants.CommandId.CheckVolumeBeforeSend:
                    return new CheckVolumeResponse(result, data);
                case ServicePipeConstants.CommandId.TryGetLock:
                    return new TryGetLockResponse(result, data);
                case ServicePipeConstants.CommandId.ReleaseLock:
                    return new ReleaseLockResponse(result, data);
                case ServicePipeConstants.CommandId.Polling:
                    return new PollingResponse(result, data);
                case ServicePipeConstants.CommandId.BackupProject:
                    // Backup and restore replies take only the flag; any payload is ignored.
                    return new BackupProjectResponse(result);
                case ServicePipeConstants.CommandId.RestoreProject:
                    return new RestoreProjectResponse(result);
                case ServicePipeConstants.CommandId.UpdateDeviceStatus:
                    return new UpdateDeviceStatusResponse(result, data);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A flag-only reply. The data argument keeps the constructor signature used by Analyze but is
    /// not stored. The same holds for every response below that has no property of its own.
    /// </summary>
    public class WriteLogResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.WriteLog;

        public WriteLogResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class FindNodesResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.FindNodes;

        public FindNodesResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class SendFilesResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SendFiles;

        public SendFilesResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class GetDeviceStatusResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetDeviceStatus;

        public string EthernetAddress { get; }

        public int Result { get; }

        public DateTime LastUpdated { get; }

        public string Tag { get; }

        /// <summary>
        /// Deserializes the payload as a DeviceStatusTag. If that yields null, the properties fall
        /// back: EthernetAddress and Tag become null, Result becomes 0, and LastUpdated becomes the
        /// local time at parsing rather than a time reported by the service.
        /// </summary>
        public GetDeviceStatusResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            var status = XmlHelper.Deserialize<DeviceStatusTag>(data);
            EthernetAddress = status?.EthernetAddress;
            Result = status?.ResultValue ?? 0;
            LastUpdated = status?.LastUpdated ?? DateTime.Now;
            Tag = status?.Tag;
        }
    }

    public class UpdateDeviceStatusResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.UpdateDeviceStatus;

        public UpdateDeviceStatusResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class GetUserListResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetUserList;
        /// <summary>
        /// The raw payload exactly as passed to the constructor, not parsed.
        /// </summary>
        public byte[] UserListData { get; }

        public GetUserListResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            UserListData = data;
        }
    }

    public class SaveUserListResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SaveUserList;

        public SaveUserListResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class LoadProjectResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.LoadProject;
        /// <summary>
        /// The project bytes as received, not parsed here.
        /// </summary>
        public byte[] ProjectData { get; }
        public LoadProjectResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            ProjectData = data;
        }
    }

    public class SaveProjectResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SaveProject;

        public SaveProjectResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class BackupProjectResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.BackupProject;

        public BackupProjectResponse(bool isSuccess) : base(isSuccess)
        {
        }
    }

    public class RestoreProjectResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.RestoreProject;

        public RestoreProjectResponse(bool isSuccess) : base(isSuccess)
        {
        }

    }

    public class SetConfigurationResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SetConfiguration;

        public SetConfigurationResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class GetConfigurationResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetConfiguration;

        public ServiceConfiguration Config { get; }

        public GetConfigurationResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            // Stores whatever XmlHelper.Deserialize returns for the payload, with no further
            // check.
            Config = XmlHelper.Deserialize<ServiceConfiguration>(data);
        }
    }

    public class WriteControlLogResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.WriteControlLog;

        public WriteControlLogResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class BeginReadControlLogResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.BeginReadControlLog;

        public string MemoryName { get; }

        /// <summary>
        /// Decodes the payload as UTF-8. Null data leaves MemoryName null, while an empty array
        /// gives an empty string.
        /// </summary>
        public BeginReadControlLogResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            if (data != null)
            {
                MemoryName = Encoding.UTF8.GetString(data);
            }
        }
    }

    public class EndReadControlLogResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.EndReadControlLog;

        public EndReadControlLogResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class GetReservedListResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetReservedList;

        public ReservedListXml ReservedList { get; }

        public GetReservedListResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
            // Deserializes the reserved list from XML in the constructor, the same way Config is
            // read above.
            ReservedList = XmlHelper.Deserialize<ReservedListXml>(data);
        }
    }

    public class CancelReserveResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.CancelReserve;

        public CancelReserveResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class CheckVolumeResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.CheckVolumeBeforeSend;

        public CheckVolumeResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {
        }
    }

    public class TryGetLockResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.TryGetLock;

        public TryGetLockResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {

        }
    }

    public class ReleaseLockResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.ReleaseLock;

        public ReleaseLockResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {

        }
    }

    public class PollingResponse : ServicePipeResponse
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.Polling;

        /// <summary>
        /// Flag-only, like the lock and volume replies above.
        /// </summary>
        public PollingResponse(bool isSuccess, byte[] data) : base(isSuccess)
        {

        }
    }
}
