/*
 * Records user actions as audit entries and reads them back through the ServiceMediator. Each
 * Record method builds one ControlLog subtype and hands it to WriteAsync. WriteAsync wraps the
 * entry in ControlLogXml, serializes it to XML, encrypts the bytes, puts a two-byte length in
 * front, and passes the frame to the mediator with the entry's Date. LoadControlLogAsync opens the
 * stored log through the mediator, and ReadFromStream reverses the framing one entry at a time.
 * The single instance is created lazily by GetControlLogManager, and write results are tri-state:
 * true for success, false for failure, null for a communication error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garlatix.Renrenia;
using Garlatix;
using System.Xml.Serialization;

namespace AuthoringTool
{
	/// <summary>
	/// 制御ログマネジャー
	/// </summary>
	public class ControlLogManager
	{
		/// <summary>
		/// 制御ログシリアライズデータ
		/// </summary>
		[XmlRoot("ctrl")]
		public class ControlLogXml
		{
			/// <summary>
			/// Each element tag is tied to one subtype, and the serializer uses the tag to choose
			/// the type when reading. For example, a stored log01 element is read back as
			/// AddUserInfoLog. Changing a tag or one of these pairings changes how entries already
			/// stored are read.
			/// </summary>
			[XmlElement("log01", typeof(AddUserInfoLog))]
			[XmlElement("log02", typeof(ModifyUserInfoLog))]
			[XmlElement("log03", typeof(DeleteUserInfoLog))]
			[XmlElement("log04", typeof(SendScheduleLog))]
			[XmlElement("log05", typeof(ExportScheduleLog))]
			[XmlElement("log06", typeof(CancelScheduleLog))]
			[XmlElement("log07", typeof(SendInterruptLog))]
			[XmlElement("log08", typeof(ExportInterruptLog))]
			[XmlElement("log09", typeof(CancelInterruptLog))]
			[XmlElement("log10", typeof(SendSelectorSettingLog))]
			[XmlElement("log11", typeof(ExportSelectorSettingLog))]
			[XmlElement("log12", typeof(UserLoginLog))]
			[XmlElement("log13", typeof(UserLogoutLog))]
			[XmlElement("log14", typeof(ExportProjectLog))]
			[XmlElement("log15", typeof(DeleteDeviceDataLog))]
			public ControlLog Log { get; set; }
		}

		/// <summary>
		/// Shared instance, created on the first call to GetControlLogManager and reused after
		/// that.
		/// </summary>
		private static ControlLogManager _instance;
		ServiceMediator _meditator;
		UserManager _userManager;

		/// <summary>
		/// The constructor is private, so instances come only from GetControlLogManager.
		/// </summary>
		private ControlLogManager()
		{
			_meditator = ServiceMediator.Mediator;
			_userManager = UserManager.GetUserManager(".ctor");
		}

		/// <summary>
		/// Runs on the thread pool. It returns false if serialization fails or encryption yields
		/// null or no bytes. It returns null when the mediator reports CommunicationError, true
		/// only for Success, and false for any other result code.
		/// </summary>
		private Task<bool?> WriteAsync(ControlLog log)
		{
			return Task.Run<bool?>(() =>
			 {
				 // The entry's own Date is passed to the mediator next to the framed bytes.
				 var dt = log.Date;
				 ControlLogXml cont = new ControlLogXml
				 {
					 Log = log
				 };
				 byte[] rawData;
				 if (!XmlHelper.Serialize(cont, out rawData))
					 return false;
				 Console.WriteLine("WriteAsync:");
				 Console.WriteLine(Encoding.UTF8.GetString(rawData));
				 byte[] encryptedData = ByteArrayObfuscationHelper.Encrypt(rawData);

				 if (encryptedData == null || encryptedData.Length == 0)
					 return false;
				 // The frame is two length bytes followed by the encrypted payload, and
				 // ReadFromStream expects exactly this layout.
				 byte[] data = new byte[encryptedData.Length + 2];
				 // BitConverter writes the length in the machine's byte order. On a little-endian
				 // machine, a 300-byte payload (0x012C) gets the prefix bytes 2C 01.
				 Buffer.BlockCopy(BitConverter.GetBytes((ushort)encryptedData.Length), 0, data, 0, 2);
				 Buffer.BlockCopy(encryptedData, 0, data, 2, encryptedData.Length);
				 // Result blocks this pool thread until the mediator has finished the write.
				 var result = _meditator.WriteControlLogAsync(dt, data).Result;
				 if (result == ServiceMediator.PipeResultCode.CommunicationError)
					 return null;
				 return result == ServiceMediator.PipeResultCode.Success ? true : false;
			 });
		}
		/// <summary>
		/// Reads frames until the consumed byte count reaches the stream length. It stops early on
		/// a zero length or on a payload that does not deserialize, and in both cases returns the
		/// entries read so far.
		/// </summary>
		private List<ControlLog> ReadFromStream(Stream reader)
		{
			Console.WriteLine($"Read from Stream : {reader.Length}");
			List<ControlLog> logs = new List<ControlLog>();
			// Counts the bytes consumed so far, including each two-byte prefix.
			var readed = 0;
			while (readed < reader.Length)
			{
				byte[] length = new byte[sizeof(ushort)];
				reader.Read(length, 0, sizeof(ushort));
				readed += sizeof(ushort);
				var len = BitConverter.ToUInt16(length, 0);

				Console.WriteLine($"Length {len} : {length[0]} {length[1]}");
				// A zero length prefix ends the read and is treated as the end of the stored
				// entries.
				if (len == 0)
					break;

				byte[] readBuf = new byte[len];
				reader.Read(readBuf, 0, len);

				byte[] decryptedData = ByteArrayObfuscationHelper.Decrypt(readBuf);
				var cont = XmlHelper.Deserialize<ControlLogXml>(decryptedData);
				// An entry that cannot be read stops the loop, and the later entries are not read.
				if (cont == null)
					break;
				Console.WriteLine("Read:");
				Console.WriteLine(Encoding.UTF8.GetString(decryptedData));
				logs.Add(cont.Log);
				// For example, two entries of 300 and 150 bytes consume 2+300+2+150 = 454 bytes,
				// which ends the loop on a 454-byte stream.
				readed += len;
			}
			return logs;
		}

		/// <summary>
		/// Lazy creation. The first caller constructs the manager, which also fetches the mediator
		/// and the user manager.
		/// </summary>
		public static ControlLogManager GetControlLogManager()
		{
			if(_instance == null)
			{
				_instance = new ControlLogManager();
			}
			return _instance;
		}
		/// <summary>
		/// Returns the parsed list on Success and an empty list on Failed. Any other result, such
		/// as CommunicationError, returns null, which lets callers tell "no entries" apart from
		/// "could not reach the service".
		/// </summary>
		public Task<List<ControlLog>> LoadControlLogAsync()
		{
			return Task.Run<List<ControlLog>>(() =>
			 {
				 List<ControlLog> logs = null;
				 // The callback fills logs once the mediator hands over the stream, and the code
				 // after this call waits for that to happen.
				 var result = _meditator.BeginReadControlLogAsync((stream) =>
				 {
					 logs = ReadFromStream(stream);
				 }).Result;
				 if(result == ServiceMediator.PipeResultCode.Success)
				 {
					 // Polls every 100 ms until the callback has assigned the list. ReadFromStream
					 // always returns a list, so a non-null value means parsing has finished.
					 while (logs == null)
					 {
						 Task.Delay(100).Wait();
					 }
					 // Closes the read begun above, only after the list has been built from the
					 // stream.
					 _meditator.EndReadControlLogAsync().Wait();
				 }
				 else if(result == ServiceMediator.PipeResultCode.Failed)
				 {
					 logs = new List<ControlLog>();
				 }
				 return logs;
			 });
		}

		public Task<bool?> RecordAddUserInfoAsync(User user)
		{
			var log = new AddUserInfoLog
			{
				NewUserName = user.UserName,
				AuthType = user.Authority
			};

			return WriteAsync(log);
		}
		public Task<bool?> RecordModifyUserNameAsync(string targetUserName, string newUserName)
		{
			var log = new ModifyUserInfoLog
			{
				TargetUserName = targetUserName,
				NewValue = newUserName,
				ModifyParameter = ModifyUserInfoLog.ParameterType.Name
			};
			return WriteAsync(log);
		}
		/// <summary>
		/// The new password is never received here, so the log stores a fixed mask in its place.
		/// </summary>
		public Task<bool?> RecordModifyUserPasswordAsync(string targetUserName)
		{
			var log = new ModifyUserInfoLog
			{
				TargetUserName = targetUserName,
				NewValue = "********",
				ModifyParameter = ModifyUserInfoLog.ParameterType.Password
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordModifyUserAuthorityAsync(string targetUserName, UserAuthority newAuthority)
		{
			var log = new ModifyUserInfoLog
			{
				TargetUserName = targetUserName,
				NewValue = newAuthority.ToString(),
				ModifyParameter = ModifyUserInfoLog.ParameterType.Authority
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordDeleteUserInfoAsync(string targetUser, UserAuthority authority)
		{
			var log = new DeleteUserInfoLog
			{
				TargetUser = targetUser,
				Authority = authority
			};
			return WriteAsync(log);
		}

		/// <summary>
		/// Resolves each device id (key) and schedule id (value) to names and addresses when the
		/// entry is recorded, so the log keeps readable values. Because the dictionary is keyed by
		/// device, each device appears once with one schedule.
		/// </summary>
		private List<SendInfo> ConvertToDeviceScheduleList(Dictionary<long, long> deviceSchedulePair)
		{
			var dm = ProjectManager.GetDeviceManager();
			var sm = ProjectManager.GetScheduleManager();
			var list = deviceSchedulePair.Select(kv =>
			{
				var device = dm.GetDevice(kv.Key);
				var schedule = sm.GetSchedule(kv.Value);
				return new SendInfo
				{
					DeviceName = device.Name,
					DeviceAddress = device.MACAddress,
					Ipaddress = device.IPAddress,
					ScheduleName = schedule.Name
				};
			}).ToList();
			return list;
		}
		/// <summary>
		/// Turns device ids into name, MAC and IP entries, keeping the order of the input list.
		/// </summary>
		private List<DeviceInfo> ConvertToDeviceInfoList(List<long> deviceList)
		{
			var dm = ProjectManager.GetDeviceManager();
			var list = deviceList.Select(id =>
			{
				var device = dm.GetDevice(id);
				return new DeviceInfo
				{
					DeviceName = device.Name,
					DeviceAddress = device.MACAddress,
					Ipaddress = device.IPAddress
				};
			}).ToList();
			return list;
		}

		/// <summary>
		/// The reserved time is optional and is stored exactly as given, including null.
		/// </summary>
		public Task<bool?> RecordSendScheduleAsync(Dictionary<long, long> deviceSchedulePair, DateTime? reservedTime = null)
		{
			var log = new SendScheduleLog
			{
				DeviceScheduleList = ConvertToDeviceScheduleList(deviceSchedulePair),
				ReservedTime = reservedTime
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordExportScheduleAsync(string scheduleName, string folderPath)
		{
			var log = new ExportScheduleLog
			{
				ScheduleName = scheduleName,
				DestinationPath = folderPath
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordCancelScheduleAsync(Dictionary<long, long> deviceSchedulePair, DateTime reservedTime)
		{
			var log = new CancelScheduleLog
			{
				DeviceScheduleList = ConvertToDeviceScheduleList(deviceSchedulePair),
				ReservedTime = reservedTime
			};
			return WriteAsync(log);
		}


		public Task<bool?> RecordSendInterruptAsync(string programName, DateTime startTime, DateTime endTime, List<long> deviceList)
		{
			var log = new SendInterruptLog
			{
				ProgramName = programName,
				DeviceList = ConvertToDeviceInfoList(deviceList),
				StartTime = startTime,
				EndTime = endTime
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordExportInterrupAsync(string programName, DateTime startTime, DateTime endTime, string folderPath)
		{
			var log = new ExportInterruptLog
			{
				ProgramName = programName,
				DestinationPath = folderPath,
				StartTime = startTime,
				EndTime = endTime
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordCancelInterruptAsync(string programName, DateTime startTime, DateTime endTime, List<long> deviceList)
		{
			var log = new CancelInterruptLog
			{
				ProgramName = programName,
				DeviceList = ConvertToDeviceInfoList(deviceList),
				StartTime = startTime,
				EndTime = endTime
			};
			return WriteAsync(log);
		}

		public Task<bool?> RecordSendSelectorSettingAsync(string settingName, List<long> deviceList)
		{
			var log = new SendSelectorSettingLog
			{
				SettingName = settingName,
				DeviceList = ConvertToDeviceInfoList(deviceList)
			};
			return WriteAsync(log);
		}
		public Task<bool?> RecordExportSelectorSettingAsync(string settingName, string folderPath)
		{
			var log = new ExportSelectorSettingLog
			{
				SettingName = settingName,
				DestinationPath = folderPath
			};
			return WriteAsync(log);
		}

		/// <summary>
		/// Login and logout entries are written with no fields set here.
		/// </summary>
		public Task<bool?> RecordUserLoginAsync()
		{
			return WriteAsync(new UserLoginLog());
		}
		public Task<bool?> RecordUserLogoutAsync()
		{
			return WriteAsync(new UserLogoutLog());
		}
		public Task<bool?> RecordExportProjectAsync(string folderPath)
		{
			return WriteAsync(new ExportProjectLog
			{
				DestinationPath = folderPath
			});
		}

		public Task<bool?> RecordDeleteDeviceDataAsync(List<long> deviceList)
		{
			var log = new DeleteDeviceDataLog
			{
				DeviceList = ConvertToDeviceInfoList(deviceList)
			};
			return WriteAsync(log);
		}
	}
}
