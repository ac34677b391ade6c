/*
 * Describes a display device and its XML-persisted collection, keyed by Id, with NextId saved as
 * an attribute. Devices count as equal when their MAC addresses match, ignoring case, whatever
 * their Id. The password lives only in encrypted form, and only EncryptedPassword reaches the XML.
 * Transfer progress, status, date and firmware are XmlIgnore, so they are runtime-only and reset
 * on each load.
 */
using System;
using System.Xml.Serialization;
using Garlatix;

namespace AuthoringTool
{
	[Serializable]
	[XmlRoot]
	public class DeviceCollection : AutoIncrementCollection<Device>
	{
		[XmlAttribute]
		public override long NextId { get; set; }

		[XmlElement("Device")]
		public override System.Collections.ObjectModel.KeyedCollection<long, Device> Collection { get; set; }

		public DeviceCollection()
		{ }
	}

	[Serializable]
	[XmlRoot]
	public class Device : IIdentifiable
	{
		/// <summary>
		/// Holds the encrypted text. Password encrypts on set and decrypts on get, and a null set
		/// stores "".
		/// </summary>
		[XmlIgnore]
		private string _password;

		[XmlAttribute]
		public long Id { get; set; }

		[XmlAttribute]
		public string MACAddress { get; set; }
		
		[XmlElement]
		public string Name { get; set; }

		[XmlElement]
		public string IPAddress { get; set; }

		[XmlElement]
		public long ScheduleId { get; set; }

		[XmlIgnore]
		public string Password
		{
			get { return _password?.Decrypt() ?? ""; }
			set { _password = value?.Encrypt() ?? ""; }
		}

		/// <summary>
		/// Passes the backing value through unchanged, so saving writes ciphertext and loading
		/// restores it without encrypting twice.
		/// </summary>
		[XmlElement]
		public string EncryptedPassword
		{
			get { return _password; }
			set { _password = value; }
		}

		[XmlIgnore]
		public string FirmVersion
		{
			get;
			set;
		}

		[XmlIgnore]
		public double TransferProgress { get; set; }

		[XmlIgnore]
		public TransferInfo.TransferStatus Status { get; set; }

		[XmlIgnore]
		public DateTime TransferDate { get; set; }

		[XmlIgnore]
		public bool CanInitStorage { get; set; }

		public Device()
		{
			this.Id = -1;
			this.ScheduleId = -1;
			this.Name = string.Empty;
			this.MACAddress = string.Empty;
			this.IPAddress = string.Empty;
			this.TransferProgress = 0;
			this.Status = TransferInfo.TransferStatus.Nothing;
			this.TransferDate = DateTime.Now;
		}

		/// <summary>
		/// Only MACAddress decides equality, so a duplicate MAC under a different Id compares
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var device = obj as Device;
			if (device != null)
			{
				return string.Compare(MACAddress, device.MACAddress, true) == 0;
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return MACAddress.GetHashCode();
		}

		public bool IsReserved()
		{
			return (Status == TransferInfo.TransferStatus.Reserved);
		}

		public bool HasError()
		{
			// The failure statuses are numbered from InternalError (100) on.
			return Status >= TransferInfo.TransferStatus.InternalError;
		}
	}
}
