using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// サービスの設定用クラス。
	/// [x] ブロードキャスト
	/// [x] 特定アドレス
	///		[_____]
	/// </summary>
	[XmlRoot("config")]
	public class ServiceConfiguration
	{
		/// <summary>ブロードキャスト設定。無視するようになりました</summary>
		[System.Xml.Serialization.XmlElement("broadcast")]
		public bool UseBroadCastAddress
		{
			get;
			set;
		}
		/// <summary>特定アドレス設定</summary>
		[System.Xml.Serialization.XmlElement("specific")]
		public bool UseSpecificAddress
		{
			get;
			set;
		}

		/// <summary>ある意味初期化ワーニング対策でもある</summary>
		[XmlArray, XmlArrayItem("address")]
		public List<string> SpecificAddressList
		{
			// The initializer keeps the list non-null when the object is built in code or the XML
			// lacks the list element.
			get;
			set;
		} = new List<string>();
	}
}
