/*
 * Defines two immutable event argument types about devices. One carries transfer progress with a
 * send type, a status and an optional time. The other carries a volume check with send, delete,
 * usable and total sizes plus a status. Values are set only in the constructors.
 */
using Garlatix.AuthoringService.Log;
using System;

namespace Garlatix.AuthoringService.Schedule
{
	public class DeviceProgressChangedEventArg
	{
		/// <summary>
		/// dateTime stays null when it is not passed.
		/// </summary>
		public DeviceProgressChangedEventArg(string ethernetAddress, byte sendType, double progress, int status, DateTime? dateTime = default(DateTime?))
		{
            EthernetAddress = ethernetAddress;
			Progress = progress;
			Status = status;
			DateTime = dateTime;
            SendType = sendType;
		}
        public string EthernetAddress { get; }
        public double Progress { get; }
        public int Status { get; }
        public DateTime? DateTime { get; }
        public byte SendType { get; }
	}

	public class DeviceVolumeCheckedEventArg
	{
		/// <summary>
		/// The ethernet parameter becomes EthernetAddress. The sizes are stored as given, with no
		/// check that they are consistent with each other.
		/// </summary>
		public DeviceVolumeCheckedEventArg(string ethernet, long sendSize, long deleteSize, long useableSize, long totalSize, int status)
		{
			EthernetAddress = ethernet;
			SendSize = sendSize;
			DeleteSize = deleteSize;
			UseableSize = useableSize;
			TotalSize = totalSize;
			Status = status;
		}

		public string EthernetAddress { get; }
		public long SendSize { get; }
		public long DeleteSize { get; }
		public long UseableSize { get; }
		public long TotalSize { get; }

		public int Status { get; }
	}
}
