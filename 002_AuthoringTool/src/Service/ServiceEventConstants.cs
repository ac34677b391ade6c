using System;

namespace AuthoringTool.Service
{
	/// <summary>
	/// The event header is 12 bytes: magic number at 0-1, event id at 4-5 and data size at 8-11,
	/// all in BitConverter byte order.
	/// </summary>
	public static class ServiceEventConstants
	{
		/// <summary>
		/// These numbers are the ids on the wire. Unknown ids become None, and Analyze drops them.
		/// </summary>
		public enum EventId : ushort
		{
			None = 0,
			NodeFound = 1,
			CheckVolumeResult = 2,
			TransferStatus = 3,
			DeleteFilesResult = 4,
		};
		/// <summary>イベントデータヘッダ長</summary>
		public const int HeaderLength = 12;
		/// <summary>返信識別データ</summary>
		private const ushort MagicNumber = 0x4175;
		private const int MagicNumberIndex = 0;
		private const int MagicNumberLength = 2;
		private const int EventIdIndex = 4;
		private const int EventIdLength = 2;
		private const int DataSizeIndex = 8;
		private const int DataSizeLength = 4;

		/// <summary>データサイズを取得する。</summary>
		/// <param name="header">ヘッダオブジェクト</param>
		/// <returns>データサイズ。データサイズがない場合は、 0</returns>
		public static int GetDataSize(byte[] header)
		{
			// Read as signed, so a size with the top bit set comes out negative. Analyze rejects
			// that.
			return (header == null || header.Length < HeaderLength) ? 0 : BitConverter.ToInt32(header, DataSizeIndex);
		}
		/// <summary>
		/// イベントIDを取得します。
		/// </summary>
		/// <param name="header">ヘッダオブジェクト</param>
		/// <returns></returns>
		public static EventId GetEventId(byte[] header)
		{
			if (header != null && header.Length >= 6)
			{
				ushort id = BitConverter.ToUInt16(header, EventIdIndex);
				if (Enum.IsDefined(typeof(EventId), id))
				{
					return (EventId)id;
				}
			}
			return EventId.None;
		}

	}
}
