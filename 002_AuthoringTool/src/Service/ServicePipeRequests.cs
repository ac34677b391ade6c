/*
 * Builds the requests that the tool sends over the service pipe. Each class fixes its CommandId
 * and overrides GetData to turn its constructor arguments into a payload byte array; the command
 * id is not part of that array. Strings are encoded as UTF-8 with no length prefix or terminator,
 * numbers as BitConverter bytes in machine byte order, and objects as XML through XmlHelper.
 * Requests that take no arguments return null from GetData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AuthoringTool.Data;
using Garlatix;

namespace AuthoringTool.Service
{
    public class SendFilesRequest : ServicePipeRequest
    {
        private byte _type;
        private string _path;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SendFiles;

        public SendFilesRequest(byte type, string path)
        {
            _type = type;
            _path = path;
        }

        /// <summary>
        /// Layout: one type byte followed by the path bytes. For example, type 2 with path "ab"
        /// gives [2, 0x61, 0x62]. The path runs to the end of the array.
        /// </summary>
        protected override byte[] GetData()
        {
            List<byte> data = new List<byte>();
            data.Add(_type);
            data.AddRange(Encoding.UTF8.GetBytes(_path));

            return data.ToArray();
        }
    }

    public class GetDeviceStatusRequest : ServicePipeRequest
    {
        private string _ethernet;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetDeviceStatus;

        public GetDeviceStatusRequest(string ethernet)
        {
            _ethernet = ethernet;
        }

        protected override byte[] GetData()
        {
            // The payload is only the UTF-8 address. A null address makes Encoding.GetBytes throw.
            return Encoding.UTF8.GetBytes(_ethernet);
        }
    }

    public class UpdateDeviceStatusRequest : ServicePipeRequest
    {
        private readonly DeviceStatusTag _status;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.UpdateDeviceStatus;

        /// <summary>
        /// The timestamp is taken here with DateTime.Now (local time). It records when the request
        /// was built, not when it is sent.
        /// </summary>
        public UpdateDeviceStatusRequest(string ethernet, int result)
        {
            _status = new DeviceStatusTag
            {
                EthernetAddress = ethernet,
                LastUpdated = DateTime.Now,
                ResultValue = result
            };
        }

        protected override byte[] GetData()
        {
            // Serializes the DeviceStatusTag to XML bytes. GetDeviceStatusResponse deserializes
            // the same type.
            XmlHelper.Serialize(_status, out byte[] data);

            return data;
        }

    }

    public class GetUserListRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetUserList;

        protected override byte[] GetData()
        {
            // No payload bytes; this class contributes only its command id.
            return null;
        }
    }

    public class SaveUserListRequest : ServicePipeRequest
    {
        private readonly byte[] _userListData;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SaveUserList;

        public SaveUserListRequest(byte[] data)
        {
            _userListData = data;
        }

        protected override byte[] GetData()
        {
            // Returns the caller's array reference unchanged, without checking it.
            return _userListData;
        }
    }

    public class LoadProjectRequest : ServicePipeRequest
    {
        private readonly ProjectFileType _fileType;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.LoadProject;

        public LoadProjectRequest(ProjectFileType fileType)
        {
            _fileType = fileType;
        }

        protected override byte[] GetData()
        {
            // The payload is a single byte holding the ProjectFileType value.
            return new[] { (byte)_fileType };
        }
    }

    public class SaveProjectRequest : ServicePipeRequest
    {
        private readonly byte[] _data;
        private readonly ProjectFileType _fileType;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SaveProject;


        public SaveProjectRequest(ProjectFileType fileType, byte[] data)
        {
            _fileType = fileType;
            _data = data;
        }

        /// <summary>
        /// Puts the file type byte in front of the data, so 3 bytes of _data become 4 bytes with
        /// the type at index 0. _data must not be null, because its Length is read.
        /// </summary>
        protected override byte[] GetData()
        {
            var result = new byte[_data.Length + 1];
            result[0] = (byte)_fileType;
            Array.Copy(_data, 0, result, 1, _data.Length);

            return result;
        }
    }

    public class BackupProjectRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.BackupProject;
        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class RestoreProjectRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.RestoreProject;
        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class SetConfigurationRequest : ServicePipeRequest
    {
        private ServiceConfiguration _config;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.SetConfiguration;

        public SetConfigurationRequest(ServiceConfiguration config)
        {
            _config = config;
        }

        protected override byte[] GetData()
        {
            // The configuration is sent as XML bytes. GetConfigurationResponse deserializes the
            // same ServiceConfiguration type.
            XmlHelper.Serialize(_config, out byte[] data);

            return data;
        }
    }

    public class WriteControlLogRequest : ServicePipeRequest
    {
        private uint _date;
        private byte[] _logData;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.WriteControlLog;

        public WriteControlLogRequest(DateTime date, byte[] data)
        {
            // ToLogTime turns the date into a long, and only its low 32 bits are kept. For
            // example, 0x1_0000_0005 becomes 5.
            long nSecond = ToLogTime(date);
            _date = (uint)(nSecond & 0xFFFFFFFF);
            _logData = data;
        }

        protected override byte[] GetData()
        {
            // Layout: the 4 bytes of _date in machine byte order (little-endian on x86 and x64),
            // followed by the log bytes. _logData must not be null.
            byte[] data = new byte[4 + _logData.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(_date), 0, data, 0, 4);
            Buffer.BlockCopy(_logData, 0, data, 4, _logData.Length);

            return data;
        }
    }

    public class BeginReadControlLogRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.BeginReadControlLog;
        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class EndRedControlLogRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.EndReadControlLog;
        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class GetConfigurationRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetConfiguration;
        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class GetReservedListRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.GetReservedList;

        protected override byte[] GetData()
        {
            return null;
        }
    }

    public class CancelReserveRequest : ServicePipeRequest
    {
        private string _reservedPath;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.CancelReserve;

        public CancelReserveRequest(string reservedPath)
        {
            _reservedPath = reservedPath;
        }

        protected override byte[] GetData()
        {
            // The payload is the UTF-8 path alone. CheckVolumeBeforeSendRequest and
            // ReleaseLockRequest encode their strings the same way.
            return Encoding.UTF8.GetBytes(_reservedPath);
        }
    }

    public class CheckVolumeBeforeSendRequest : ServicePipeRequest
    {
        private readonly string _filePath;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.CheckVolumeBeforeSend;

        public CheckVolumeBeforeSendRequest(string sendingFilePath)
        {
            _filePath = sendingFilePath;
        }

        protected override byte[] GetData()
        {
            return Encoding.UTF8.GetBytes(_filePath);
        }
    }

    public class TryGetLockRequest : ServicePipeRequest
    {
        private int _lifeTime;
        private string _address;

        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.TryGetLock;

        public TryGetLockRequest(string ethernetAddress, int lifeTime)
        {
            _address = ethernetAddress;
            _lifeTime = lifeTime;
        }
        /// <summary>
        /// Layout: a 4-byte lifetime, then the address. For example, lifetime 30 gives 1E 00 00 00
        /// on a little-endian machine, followed by the UTF-8 address. The fixed-width number comes
        /// first, so the variable-length string runs to the end.
        /// </summary>
        protected override byte[] GetData()
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(_lifeTime));
            data.AddRange(Encoding.UTF8.GetBytes(_address));

            return data.ToArray();
        }
    }

    public class ReleaseLockRequest : ServicePipeRequest
    {
        private string _address;
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.ReleaseLock;

        public ReleaseLockRequest(string ethernetAddress)
        {
            _address = ethernetAddress;
        }
        protected override byte[] GetData()
        {
            return Encoding.UTF8.GetBytes(_address);
        }
    }

    public class PollingRequest : ServicePipeRequest
    {
        public override ServicePipeConstants.CommandId CommandId => ServicePipeConstants.CommandId.Polling;

        protected override byte[] GetData()
        {
            // Polling carries no payload, only its command id.
            return null;
        }
    }
}
