/*
 * Builds the byte messages that the service sends as events. GetBytes writes a fixed 12-byte
 * header of magic value, format version, event id and payload length, then appends the payload
 * that each subclass returns from GetData. Each subclass copies its constructor arguments into an
 * XML-attributed class and serializes it with XmlHelper inside GetData, so the payload is rebuilt
 * on every GetBytes call.
 */
using System;
using Garlatix.Renrenia;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService.Event
{
    /// <summary>
    /// イベント通知の基本クラス
    /// </summary>
    public abstract class EventNotification
    {
        private const ushort MagicId = 0x4175;	// 'u', 'A'
        private const ushort FormatVersion = 0x0100;  // 1.0

        /// <summary>
        /// イベントの種類
        /// </summary>
        public enum EventId : ushort
        {
            /// <summary>
            /// Each value is sent as the ushort at byte offset 4 of the header, so existing members
            /// must keep their positions.
            /// </summary>
            None,
            NodeFound,
            CheckVolumeResult,
            TransferStatus,
            DeleteFilesResult,
        }

        /// <summary>
        /// Magic (2) + version (2) + event id (2) + two bytes left zero + payload length (4) = 12.
        /// </summary>
        private const int HeaderSize = 12;

        /// <summary>
        /// イベント通知を送信用のエンコードする。
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // A null payload counts as length 0, giving a header-only message of 12 bytes.
            var data = GetData();
            var dataLength = data == null ? 0 : data.Length;

            var buffer = new byte[HeaderSize + dataLength];

            // BitConverter uses the machine's byte order, so on a little-endian host each field is
            // stored low byte first.
            Buffer.BlockCopy(BitConverter.GetBytes(MagicId), 0, buffer, 0, sizeof(ushort));
            Buffer.BlockCopy(BitConverter.GetBytes(FormatVersion), 0, buffer, sizeof(ushort), sizeof(ushort));
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)this.Event), 0, buffer, sizeof(ushort) + sizeof(ushort), sizeof(ushort));
            // The length goes at offset 8, skipping offsets 6 and 7, which stay zero. Example: a
            // 100-byte payload gives a 112-byte buffer with 100 in bytes 8 to 11.
            Buffer.BlockCopy(BitConverter.GetBytes((int)dataLength), 0, buffer, sizeof(ushort) + sizeof(ushort) + sizeof(ushort) + sizeof(ushort), sizeof(int));

            if (dataLength > 0)
            {
                Buffer.BlockCopy(data, 0, buffer, HeaderSize, dataLength);
            }

            return buffer;
        }

        /// <summary>
        /// イベントの種類を返す。
        /// </summary>
        public abstract EventId Event { get; }

        protected abstract byte[] GetData();
    }

    /// <summary>
    /// ノード検索イベント
    /// </summary>
    public class NodeFoundNotification : EventNotification
    {
        private NodeInfo _node;
        
        [XmlRoot]
        public class EventNodeInfo
        {
            [XmlElement]
            public string EthernetAddress { get; set; }
            [XmlElement]
            public string SxftcVersion { get; set; }
            [XmlElement]
            public string ModelName { get; set; }
            [XmlElement]
            public string HostName { get; set; }
            [XmlElement]
            public string IpAddress { get; set; }

            /// <summary>
            /// Copies the node fields into strings; IpAddress must be non-null because ToString is
            /// called on it.
            /// </summary>
            public EventNodeInfo(NodeInfo node)
            {
                EthernetAddress = node.EthernetAddress;
                SxftcVersion = node.SxftcVersion;
                ModelName = node.ModelName;
                HostName = node.HostName;
                IpAddress = node.IpAddress.ToString();
                Log.SystemLogManager.WriteDebug("Create EventNode : {0}/{1}/{2}", ModelName, HostName, IpAddress);
            }

            /// <summary>
            /// XmlSerializer requires a public parameterless constructor to handle this type.
            /// </summary>
            public EventNodeInfo()
            {

            }
        }

        public override EventId Event => EventId.NodeFound;

        public NodeFoundNotification(NodeInfo node)
        {
            _node = node;
        }

        protected override byte[] GetData()
        {
            byte[] data;

            // XmlHelper fills data through the out parameter; the debug line logs -1 when data
            // comes back null.
            XmlHelper.Serialize(new EventNodeInfo(_node), out data);

            Log.SystemLogManager.WriteDebug("NodeFoundNotification GetData {0}", data?.Length ?? -1);

            return data;
        }
    }

    /// <summary>
    /// ノードの空き容量確認結果イベント
    /// </summary>
    public class CheckVolumeResultNotification : EventNotification
    {
        [XmlRoot]
        public class CheckVolumeResultInfo
        {
            [XmlElement]
            public string EthernetAddress { get; set; }
            [XmlElement]
            public long SendSize { get; set; }

            /// <summary>
            /// There is no XmlElement attribute here, but XmlSerializer still writes public
            /// read-write properties as elements, so this value is included.
            /// </summary>
            public long DeleteSize { get; set; }
            [XmlElement]
            public long UseableSize { get; set; }
            [XmlElement]
            public long TotalSize { get; set; }
            [XmlElement]
            public int Status { get; set; }
        }

        private CheckVolumeResultInfo _info;

        public override EventId Event => EventId.CheckVolumeResult;

        /// <summary>
        /// Only stores the values; nothing is checked or computed.
        /// </summary>
        public CheckVolumeResultNotification(string ethernet, long sendSize, long deleteSize, long useableSize, long totalSize, int status)
        {

            _info = new CheckVolumeResultInfo
            {
                EthernetAddress = ethernet,
                SendSize = sendSize,
                DeleteSize = deleteSize,
                UseableSize = useableSize,
                TotalSize = totalSize,
                Status = status,
            };
        }

        protected override byte[] GetData()
        {
            byte[] data;

            XmlHelper.Serialize(_info, out data);

            return data;
        }
    }

    /// <summary>
    /// ノードへの送信進捗イベント
    /// </summary>
    public class TransferEventNotification : EventNotification
    {
        [XmlRoot]
        public class TransferStatusInfo
        {
            [XmlElement]
            public string EthernetAddress { get; set; }
            [XmlElement]
            public double Progress { get; set; }
            [XmlElement]
            public int Status { get; set; }
            [XmlElement]
            public DateTime DateTime { get; set; }
            [XmlElement]
            public byte SendType { get; set; }
        }

        private TransferStatusInfo _info;

        public override EventId Event => EventId.TransferStatus;

        /// <summary>
        /// A null dateTime is replaced by the local time at construction, not at send time.
        /// </summary>
        public TransferEventNotification(string ethernetAddress, double progress, int status, DateTime? dateTime, byte type)
        {
            _info = new TransferStatusInfo
            {
                EthernetAddress = ethernetAddress,
                Progress = progress,
                Status = status,
                DateTime = dateTime ?? DateTime.Now,
                SendType = type,
            };
        }

        protected override byte[] GetData()
        {
            byte[] data;

            XmlHelper.Serialize(_info, out data);

            return data;
        }
    }
}
