using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	/// <summary>
	/// 予約ジョブ
	/// </summary>
	public class ReservedJobTag
	{
		[XmlAttribute]
		public string Path
		{
			get;
			set;
		}
		[XmlAttribute("DateTime")]
		public string DateTimeString { get; set; }
		[XmlIgnore]
		public bool DateTimeSpecified { get { return !string.IsNullOrEmpty(DateTimeString); } }
		/// <summary>
		/// Empty text gives null. The value is written in the current culture's default format and
		/// parsed back under that culture, so fractions of a second are lost.
		/// </summary>
		[XmlIgnore]
		public DateTime? ReservedDateTime
		{
			get
			{
				return string.IsNullOrEmpty(DateTimeString) ? (DateTime?)null : DateTime.Parse(DateTimeString);
			}
			set
			{
				DateTimeString = value.HasValue ? value.Value.ToString() : null;
			}
		}

		/// <summary>
		/// Device elements sit directly under Job, with no wrapper element.
		/// </summary>
		[XmlElement("Device")]
		public List<DeviceSchedulePair> DeviceList
		{
			get;
			set;
		}
	}
	/// <summary>装置のスケジュール情報</summary>
	public class DeviceSchedulePair
	{
		/// <summary>装置アドレス</summary>
		[XmlAttribute]
		public string Address
		{
			get;
			set;
		}
		/// <summary>装置スケジュールのID</summary>
		[XmlAttribute]
		public long ScheduleId
		{
			get;
			set;
		}
	}
}
