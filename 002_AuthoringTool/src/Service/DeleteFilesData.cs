using System;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// ファイル削除完了のお知らせを受信したときのデータ。
	/// </summary>
	public class DeleteFilesData : ServiceEventData
	{
		public override ServiceEventConstants.EventId EventId
		{
			get
			{
				return ServiceEventConstants.EventId.DeleteFilesResult;
			}
		}

		public string EthernetAddress
		{
			get;
		}

		public int Status
		{
			get;
		}

		/// <summary>
		/// Throws InvalidCastException when the payload does not deserialize to
		/// DeleteFilesResultInfo. The exception leaves Analyze.
		/// </summary>
		public DeleteFilesData(byte[] data)
		{
			// buffer をXMLデシリアライズ。
			var value = Garlatix.XmlHelper.Deserialize<DeleteFilesResultInfo>(data);
			if (value == null)
			{
				throw new InvalidCastException("DeleteFilesResultInfo でない応答データです。");
			}
			this.EthernetAddress = value.EthernetAddress;
			this.Status = value.Status;
		}

		/// <summary>
		/// Root and element names come from the class and property names, so renaming them changes
		/// the XML expected.
		/// </summary>
		[XmlRoot]
		public class DeleteFilesResultInfo
		{
			[XmlElement]
			public string EthernetAddress { get; set; }

			[XmlElement]
			public int Status { get; set; }
		}

	}
}
