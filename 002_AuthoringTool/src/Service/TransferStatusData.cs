using System;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// 転送進捗状況のお知らせを受信したときの内容。
	/// </summary>
	public class TransferStatusData : ServiceEventData
	{
		public override ServiceEventConstants.EventId EventId
		{
			get
			{
				return ServiceEventConstants.EventId.TransferStatus;
			}
		}
		public string EthernetAddress { get; }
		public int Status { get; }
		public double Progress { get; }
		public DateTime DateTime { get; }
		public byte SendType { get; }

		/// <summary>
		/// Throws InvalidCastException when the payload does not deserialize to TransferStatusInfo.
		/// </summary>
		public TransferStatusData(byte[] data)
		{
			// buffer をXMLデシリアライズ。
			var value = Garlatix.XmlHelper.Deserialize<TransferStatusInfo>(data);
			if (value == null)
			{
				throw new InvalidCastException("TransferStatusInfo でない応答データです。");
			}
			this.EthernetAddress = value.EthernetAddress;
			this.Progress = value.Progress;
			this.Status = value.Status;
			this.DateTime = value.DateTime;
			this.SendType = value.SendType;
		}

		[XmlRoot]
		public class TransferStatusInfo
		{
			[XmlElement]
			public String EthernetAddress { get; set; }

			[XmlElement]
			public double Progress { get; set; }

			[XmlElement]
			public int Status { get; set; }

			/// <summary>
			/// XmlSerializer reads this element in xs:dateTime text form.
			/// </summary>
			[XmlElement]
			public DateTime DateTime { get; set; }

			/// <summary>
			/// The element text must be an integer from 0 to 255 to fit a byte.
			/// </summary>
			[XmlElement]
			public byte SendType { get; set; }
		}
	}
}
