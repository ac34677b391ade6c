using System;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// ノードの発見のお知らせを受信したときの、内容。
	/// </summary>
	public class FoundNodeData : ServiceEventData
	{
		public override ServiceEventConstants.EventId EventId
		{
			get
			{
				return ServiceEventConstants.EventId.NodeFound;
			}
		}
		/// <summary>モデル名</summary>
		public string ModelName
		{
			get;
		}
		/// <summary>ホスト名</summary>
		public string HostName
		{
			get;

		}
		/// <summary>バージョン</summary>
		public string Version
		{
			get;
		}
		/// <summary>MACアドレス</summary>
		public string EthernetAddress
		{
			get;
		}
		/// <summary>IPアドレス</summary>
		public string IpAddress
		{
			get;
		}

		/// <summary>
		/// Throws InvalidCastException when the payload does not deserialize to EventNodeInfo. The
		/// caller of Analyze receives it.
		/// </summary>
		public FoundNodeData(byte[] data)
		{
			// buffer をXMLデシリアライズ。
			var value = Garlatix.XmlHelper.Deserialize<EventNodeInfo>(data);
			if (value == null)
			{
				throw new InvalidCastException("EventNodeInfo でない応答データです。");
			}
			this.ModelName = value.ModelName;
			this.HostName = value.HostName;
			// Version is taken from the SxftcVersion element.
			this.Version = value.SxftcVersion;
			this.EthernetAddress = value.EthernetAddress;
			this.IpAddress = value.IpAddress;
		}
		/// <summary>
		/// Element names must match the property names exactly. A missing element leaves that
		/// property null.
		/// </summary>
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
		}
	}
}
