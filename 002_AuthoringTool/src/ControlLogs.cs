///////////////////////////////////////////////////////////////////////////////
//
// 概要
//	ControlLog.xml要素作成のための定義クラス群
//
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// 制御ログ基底定義
    /// </summary>
    public abstract class ControlLog
    {
        /// <summary>
        /// Not serialized. It has no setter, so only the subclass constructor fixes it; after
        /// XmlSerializer reads an element, ControlType is right only if that element was mapped to
        /// the matching subclass.
        /// </summary>
        [XmlIgnore]
        public ControlLogType    ControlType
        {
            get;
        }

        [XmlAttribute("user")]
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// 処理日
        /// </summary>
        [XmlIgnore]
        public DateTime Date
        {
            get;
            private set;
        }

        /// <summary>
        /// Date travels as a 14-digit string: a four-digit year, then two digits each for month,
        /// day, 24-hour hour, minute and second. The setter accepts exactly that pattern and throws
        /// on anything else, including an empty attribute. Fractions of a second are lost on a
        /// round trip.
        /// </summary>
        [XmlAttribute("date")]
        public string DateString
        {
            get
            {
                return this.Date.ToString("yyyyMMddHHmmss");
            }
            set
            {
                this.Date = DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        /// <summary>
        /// Every instance reads the logged-in user and the current time, including instances
        /// XmlSerializer creates through the subclasses' parameterless constructors. So a logged-in
        /// user must exist whenever a log is created, and when reading XML the user and date
        /// attributes then overwrite these defaults.
        /// </summary>
        protected ControlLog(ControlLogType type)
        {
            ControlType = type;
            UserName    = UserManager.GetUserManager().LoginedUser.UserName;
            Date        = DateTime.Now;
        }
    }

    public class AddUserInfoLog : ControlLog
    {
        /// <summary>
        /// 追加するユーザー名
        /// </summary>
        [XmlAttribute("new_user")]
        public string NewUserName
        {
            get;
            set;
        }

        /// <summary>
        /// 追加するユーザー権限
        /// </summary>
        [XmlAttribute("new_type")]
        public UserAuthority AuthType    { get; set; }

        /// <summary>
        /// AuthType is an enum attribute, so XmlSerializer writes it by member name, whereas
        /// DeleteUserInfoLog stores its authority as a number.
        /// </summary>
        public AddUserInfoLog() : base( ControlLogType.AddUserInfo ) { }
    }

    public class ModifyUserInfoLog : ControlLog
    {
        /// <summary>
        /// 変更対象のユーザー名
        /// </summary>
        [XmlAttribute("target")]
        public string TargetUserName
        {
            get;
            set;
        }

        /// <summary>
        /// 変更内容
        /// </summary>
        [XmlAttribute("type")]
        public int MotifyType
        {
            // Written as the enum's number (Name 0, Password 1, Authority 2), so reordering
            // ParameterType changes the meaning of stored logs.
            get
            {
                return (int)ModifyParameter;
            }
            set
            {
                // Enum.ToObject does not check the number, so a value outside 0 to 2 is kept as an
                // undefined ParameterType. The presenter then shows no label and the raw value.
                ModifyParameter = (ParameterType)Enum.ToObject(typeof(ParameterType), value);
            }
        }

        [XmlIgnore]
        public ParameterType ModifyParameter { get; set; }

        public enum ParameterType
        {
            Name,
            Password,
            Authority
        }

        private string _newValue;

        /// <summary>
        /// 新しい値
        /// </summary>
        [XmlAttribute("new_value")]
        public string NewValue
        {
            // Masking happens on read, not on write. The value given stays in _newValue, but the
            // getter returns eight asterisks for a non-empty password change, and that mask is
            // what the XML output and the detail view get. An empty or null password value is
            // returned as is.
            get
            {
                if (ModifyParameter == ParameterType.Password && !string.IsNullOrEmpty(_newValue))
                {
                    return "********";
                }
                return _newValue;
            }
            set
            {
                _newValue = value;
            }
        }
  
        public ModifyUserInfoLog() : base( ControlLogType.ModifyUserInfo ) { }
    }

    public class DeleteUserInfoLog : ControlLog
    {
        /// <summary>
        /// 削除ユーザー名
        /// </summary>
        [XmlAttribute("target")]
        public string TargetUser  { get; set; }

        /// <summary>
        /// 削除ユーザー権限
        /// </summary>
        [XmlAttribute("auth")]
        public int AuthorityValue
        {
            // Stored as the UserAuthority number. Like MotifyType, the setter accepts any int
            // without checking that it is a defined member.
            get
            {
                return (int)Authority;
            }
            set
            {
                Authority = (UserAuthority)Enum.ToObject(typeof(UserAuthority), value);
            }
        }

        [XmlIgnore]
        public UserAuthority Authority { get; set; }

        public DeleteUserInfoLog() : base( ControlLogType.DeleteUserInfo ) { }
    }

    /// <summary>
    /// スケジュール送信情報
    /// </summary>
    public class SendScheduleLog : ControlLog
    {
        

        /// <summary>
        /// 送信情報リスト
        /// </summary>
        [XmlElement("pair")]
        public List<SendInfo> DeviceScheduleList
        {
            // Serialized as repeated pair child elements with no wrapper element. The initializer
            // keeps the list non-null for a log that has no pairs.
            get;
            set;
        } = new List<SendInfo>();

        /// <summary>
        /// 予約時間
        /// </summary>
        [XmlIgnore]
        public DateTime? ReservedTime
        {
            get;
            set;
        }

        [XmlAttribute("reserved")]
        public string ReservedDateTimeString
        {
            // A null ReservedTime gives a null string, which the Specified property below uses to
            // leave the attribute out.
            get
            {
                return ReservedTime?.ToString("yyyyMMddHHmmss");
            }
            set
            {
                // A missing or empty attribute reads back as null rather than as a date.
                ReservedTime = string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        [XmlIgnore]
        public bool ReservedDateTimeStringSpecified
        {
            // Follows XmlSerializer's XxxSpecified convention: while this is false, the reserved
            // attribute is not written. It has no setter, so it plays no part when reading.
            get
            {
                return string.IsNullOrEmpty(this.ReservedDateTimeString) == false;
            }
        }

        public SendScheduleLog() : base( ControlLogType.SendSchedule ) { }
    }

    public class ExportScheduleLog : ControlLog
    {
        /// <summary>
        /// 書き出し対象スケジュール名
        /// </summary>
        [XmlAttribute("schedule")]
        public string ScheduleName
        {
            get;
            set;
        }

        /// <summary>
        /// 出力先
        /// </summary>
        [XmlAttribute("path")]
        public string DestinationPath
        {
            get;
            set;
        }

        public ExportScheduleLog() : base( ControlLogType.ExportSchedule ) { }
    }

    public class CancelScheduleLog : ControlLog
    {
        /// <summary>
        /// 予約キャンセル対象リスト
        /// </summary>
        [XmlElement("pair")]
        public List<SendInfo> DeviceScheduleList
        {
            // The same pair elements as SendScheduleLog, one per device and schedule.
            get;
            set;
        } = new List<SendInfo>();

        /// <summary>
        /// 予約時間
        /// </summary>
        [XmlIgnore]
        public DateTime ReservedTime
        {
            get;
            set;
        }

        [XmlAttribute("reserved")]
        public string ReservedDateTimeString
        {
            get
            {
                return ReservedTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                // Unlike SendScheduleLog, the time is not nullable. An empty attribute becomes
                // DateTime.MinValue, and the getter always produces a string, so every serialized
                // cancel log has a reserved attribute.
                ReservedTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        public CancelScheduleLog() : base( ControlLogType.CancelSchedule ) { }
    }

    public class SendInterruptLog : ControlLog
    {
        /// <summary>
        /// プログラム名
        /// </summary>
        [XmlAttribute("program")]
        public string ProgramName
        {
            get;
            set;
        }

        /// <summary>
        /// 送信対象デバイスリスト
        /// </summary>
        [XmlElement("device")]
        public List<DeviceInfo> DeviceList
        {
            // Each DeviceInfo becomes a repeated device child element carrying DeviceInfo's
            // attributes.
            get;
            set;
        } = new List<DeviceInfo>();

        /// <summary>
        /// 開始時間
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime
        {
            get;
            set;
        }

        [XmlAttribute("start")]
        public string StartTimeString
        {
            get
            {
                return StartTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                // A missing or empty start reads as DateTime.MinValue. On writing, that value
                // comes out as a full timestamp rather than being left out; the end time below
                // follows the same rule.
                StartTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        /// <summary>
        /// 終了時間
        /// </summary>
        [XmlIgnore]
        public DateTime EndTime
        {
            get;
            set;
        }

        [XmlAttribute("end")]
        public string EndTimeString
        {
            get
            {
                return EndTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                EndTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }


        public SendInterruptLog() : base( ControlLogType.SendInterrupt ) { }
    }

    public class ExportInterruptLog : ControlLog
    {
        /// <summary>
        /// プログラム名
        /// </summary>
        [XmlAttribute("program")]
        public string ProgramName
        {
            get;
            set;
        }

        /// <summary>
        /// 出力先
        /// </summary>
        [XmlAttribute("path")]
        public string DestinationPath
        {
            get;
            set;
        }

        /// <summary>
        /// 開始時間
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime
        {
            get;
            set;
        }

        [XmlAttribute("start")]
        public string StartTimeString
        {
            get
            {
                return StartTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                // Same start and end conversions as SendInterruptLog, with DateTime.MinValue
                // standing for an empty attribute.
                StartTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        /// <summary>
        /// 終了時間
        /// </summary>
        [XmlIgnore]
        public DateTime EndTime
        {
            get;
            set;
        }

        [XmlAttribute("end")]
        public string EndTimeString
        {
            get
            {
                return EndTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                EndTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }


        public ExportInterruptLog() : base( ControlLogType.ExportInterrupt ) { }
    }

    public class CancelInterruptLog : ControlLog
    {
        /// <summary>
        /// プログラム名
        /// </summary>
        [XmlAttribute("program")]
        public string ProgramName
        {
            get;
            set;
        }

        /// <summary>
        /// 送信対象デバイスリスト
        /// </summary>
        [XmlElement("device")]
        public List<DeviceInfo> DeviceList
        {
            get;
            set;
        } = new List<DeviceInfo>();

        /// <summary>
        /// 開始時間
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime
        {
            get;
            set;
        }

        [XmlAttribute("start")]
        public string StartTimeString
        {
            get
            {
                return StartTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                // Same conversion rules as the other interrupt logs. The presenter shows these
                // times in the send-interrupt view.
                StartTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        /// <summary>
        /// 終了時間
        /// </summary>
        [XmlIgnore]
        public DateTime EndTime
        {
            get;
            set;
        }

        [XmlAttribute("end")]
        public string EndTimeString
        {
            get
            {
                return EndTime.ToString("yyyyMMddHHmmss");
            }
            set
            {
                EndTime = string.IsNullOrEmpty(value) ? DateTime.MinValue : DateTime.ParseExact(value, "yyyyMMddHHmmss", null);
            }
        }

        public CancelInterruptLog() : base( ControlLogType.CancelInterrupt ) { }
    }

    public class SendSelectorSettingLog : ControlLog
    {
        /// <summary>
        /// 送信対象デバイスリスト
        /// </summary>
        [XmlElement("device")]
        public List<DeviceInfo> DeviceList
        {
            // The presenter shows only the device names from this list; the Ethernet and IP
            // attributes stay in the XML.
            get;
            set;
        } = new List<DeviceInfo>();

        /// <summary>
        /// セレクター設定名
        /// </summary>
        [XmlAttribute("setting")]
        public string SettingName
        {
            get;
            set;
        }

        public SendSelectorSettingLog() : base( ControlLogType.SendSelectorSetting ) { }
    }

    public class ExportSelectorSettingLog : ControlLog
    {
        /// <summary>
        /// セレクター設定名
        /// </summary>
        [XmlAttribute("setting")]
        public string SettingName
        {
            get;
            set;
        }

        /// <summary>
        /// 出力先
        /// </summary>
        [XmlAttribute("path")]
        public string DestinationPath
        {
            get;
            set;
        }

        public ExportSelectorSettingLog() : base( ControlLogType.ExportSelectorSetting ) { }
    }

    public class UserLoginLog : ControlLog
    {
        /// <summary>
        /// Carries only the base user and date, which is why the presenter gives login and logout
        /// entries no detail command.
        /// </summary>
        public UserLoginLog() : base( ControlLogType.UserLogin ) { }
    }

    public class UserLogoutLog : ControlLog
    {
        public UserLogoutLog() : base( ControlLogType.UserLogout ) { }
    }

    public class ExportProjectLog : ControlLog
    {
        /// <summary>
        /// 出力先
        /// </summary>
        [XmlAttribute("path")]
        public string DestinationPath
        {
            get;
            set;
        }
        /// <summary>
        /// Only the output path is recorded, and the presenter shows it with the item label hidden.
        /// </summary>
        public ExportProjectLog() : base( ControlLogType.ExportProject ) { }
    }

    public class DeleteDeviceDataLog : ControlLog
    {
        /// <summary>
        /// 送信対象デバイスリスト
        /// </summary>
        [XmlElement("device")]
        public List<DeviceInfo> DeviceList
        {
            // The presenter passes this list unchanged to its DetailDevices view.
            get;
            set;
        } = new List<DeviceInfo>();

        public DeleteDeviceDataLog() : base( ControlLogType.DeleteDeviceData ) { }
    }
}
