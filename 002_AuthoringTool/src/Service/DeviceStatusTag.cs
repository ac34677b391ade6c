using System;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// Every value is an attribute of one DeviceStatus element. LastUpdated uses xs:dateTime text
	/// form.
	/// </summary>
	[XmlRoot("DeviceStatus")]
	public class DeviceStatusTag
	{
		/// <summary>アドレス</summary>
		[XmlAttribute]
		public string EthernetAddress
		{
			get;
			set;
		}

		/// <summary>最終更新時刻</summary>
		[XmlAttribute]
		public DateTime LastUpdated
		{
			get;
			set;
		}

		/// <summary>結果値</summary>
		[XmlAttribute]
		public int ResultValue
		{
			get;
			set;
		}

		/// <summary>タグ</summary>
		[XmlAttribute]
		public string Tag
		{
			get;
			set;
		}
	}
}
