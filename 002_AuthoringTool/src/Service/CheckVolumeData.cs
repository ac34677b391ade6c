using System;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// 容量チェック完了のお知らせを受信したときのデータ。
	/// </summary>
	public class CheckVolumeData : ServiceEventData
	{
		public override ServiceEventConstants.EventId EventId
		{
			get
			{
				return ServiceEventConstants.EventId.CheckVolumeResult;
			}
		}

		public string EthernetAddress
		{
			get;
		}

		public long SendSize
		{
			get;
		}

		public long DeleteSize
		{
			get;
		}

		public long UseableSize
		{
			get;
		}

		public long TotalSize
		{
			get;
		}

		public int Status
		{
			get;
		}

		/// <summary>
		/// Throws InvalidCastException when the payload does not deserialize to
		/// CheckVolumeResultInfo.
		/// </summary>
		public CheckVolumeData(byte[] data)
		{
			// buffer をXMLデシリアライズ。
			var value = Garlatix.XmlHelper.Deserialize<CheckVolumeResultInfo>(data);
			if (value == null)
			{
				throw new InvalidCastException("CheckVolumeResultInfo でない応答データです。");
			}
			this.EthernetAddress = value.EthernetAddress;
			this.SendSize = value.SendSize;
			this.DeleteSize = value.DeleteSize;
			this.UseableSize = value.UseableSize;
			this.TotalSize = value.TotalSize;
			this.Status = value.Status;
		}

		/// <summary>
		/// A missing numeric element leaves 0, which looks the same as a reported 0.
		/// </summary>
		[XmlRoot]
		public class CheckVolumeResultInfo
		{
			[XmlElement]
			public string EthernetAddress { get; set; }

			[XmlElement]
			public long SendSize { get; set; }

			/// <summary>
			/// Even without [XmlElement], this is read from a DeleteSize element, the XmlSerializer
			/// default for a public read-write property.
			/// </summary>
			public long DeleteSize { get; set; }

			[XmlElement]
			public long UseableSize { get; set; }

			[XmlElement]
			public long TotalSize { get; set; }

			[XmlElement]
			public int Status { get; set; }
		}

	}
}
