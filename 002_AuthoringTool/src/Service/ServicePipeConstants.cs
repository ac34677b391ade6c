using System;
using System.Text;

namespace AuthoringTool.Service
{
	public static class ServicePipeConstants
	{
		/// <summary>
		/// Values count up from 0 in declaration order and are sent as-is, so inserting or
		/// reordering a member shifts every later id.
		/// </summary>
		public enum CommandId : ushort
		{
			Disconnect = 0,
			WriteLog,
			FindNodes,
			SendFiles,
			LoadProject,
			SaveProject,
			GetConfiguration,
			SetConfiguration,
			GetDeviceStatus,
			GetUserList,
			SaveUserList,
			WriteControlLog,
			BeginReadControlLog,
			EndReadControlLog,
			GetReservedList,
			CancelReserve,
			CheckVolumeBeforeSend,
			TryGetLock,
			ReleaseLock,
			UpdateDeviceStatus,
			LoadProgramContent,
			BackupProject,
			RestoreProject,
			// 通常使用してはだめだが、制御ＡＰＩからの呼び出しがないかチェックのために使用する。
			Polling = 0xfffe,
		};
		/// <summary>
		/// The header is 16 bytes: magic 0-1, format version 2-3, command id 4-5, result code 6-7,
		/// data size 12-15. Bytes 8-11 stay zero in requests.
		/// </summary>
		public const int HeaderLength = 16;
		/// <summary>
		/// Only the 2-byte magic number is read before the header is accepted.
		/// </summary>
		public const int ValidationLength = 2;
		/// <summary>返信判定用定数</summary>
		private const int MagicNumberIndex = 0;
		private const ushort RequestMagicNumber = 0x4175;
		private const ushort ResponseMagicNumber = 0x6155;
		private const int MagicNumberLength = 2;
		private const int FormatVersionIndex = 2;
		private const ushort FormatVersion = 0x0100;
		private const int FormatVersionLength = 2;
		private const int CommandIdIndex = 4;
		private const int CommandIdLength = 2;
		private const int ResultCodeIndex = 6;
		private const int ResultCodeLength = 2;
		private const int DataSizeIndex = 12;
		private const int DataSizeLength = 4;

		public static ushort ToUInt16(this CommandId commandId)
		{
			return (ushort)commandId;
		}

		public static bool ValidateHeader(byte[] buffer)
		{
			// A reply must start with ResponseMagicNumber, not the request value.
			return !(buffer == null || buffer.Length < ValidationLength)
				&& BitConverter.ToUInt16(buffer, MagicNumberIndex) == ResponseMagicNumber;
		}

		public static ushort GetFormatVersion(byte[] header)
		{
			return (header == null || header.Length < FormatVersionIndex + FormatVersionLength) ? (ushort)0 : BitConverter.ToUInt16(header, FormatVersionIndex);
		}

		public static bool GetResult(byte[] header)
		{
			// True only when the result code is exactly 1. A null or short header counts as
			// failure.
			return !(header == null || header.Length < ResultCodeIndex + ResultCodeLength) && BitConverter.ToUInt16(header, ResultCodeIndex) == 1;
		}

		public static CommandId GetCommandId(byte[] header)
		{
			if (header != null && header.Length >= 6)
			{
				ushort id = BitConverter.ToUInt16(header, CommandIdIndex);
				// Enum.ToObject accepts undefined ids, so an unknown id comes back as an unnamed
				// CommandId rather than Disconnect.
				return (CommandId)Enum.ToObject(typeof(CommandId), id);
			}
			else
			{
				return CommandId.Disconnect;
			}
		}

		/// <summary>データサイズを取得する。</summary>
		/// <param name="header">ヘッダオブジェクト</param>
		/// <returns>データサイズ。データサイズがない場合は、 0</returns>
		public static int GetDataSize(byte[] header)
		{
			return (header == null || header.Length < HeaderLength) ? 0 : BitConverter.ToInt32(header, DataSizeIndex);
		}

		/// <summary>通信に使用するパケットを生成する。</summary>
		/// <param name="commandId">送信するコマンドＩＤ</param>
		/// <param name="data">送信するデータ</param>
		/// <returns>送信パケットのシーケンス</returns>
		public static byte[] CreatePacket(CommandId commandId, byte[] data)
		{
			// For example, 14 data bytes give a 30-byte packet with 14 in bytes 12-15. Null data
			// gives the 16-byte header alone.
			var dataSize = data != null ? data.Length : 0;
			byte[] packet = new byte[HeaderLength + dataSize];
			System.Buffer.BlockCopy(BitConverter.GetBytes(RequestMagicNumber), 0, packet, 0, 2);
			System.Buffer.BlockCopy(BitConverter.GetBytes(FormatVersion), 0, packet, 2, 2);
			System.Buffer.BlockCopy(BitConverter.GetBytes(commandId.ToUInt16()), 0, packet, 4, 2);
			System.Buffer.BlockCopy(BitConverter.GetBytes(dataSize), 0, packet, DataSizeIndex, 4);
			if (data != null)
			{
				System.Buffer.BlockCopy(data, 0, packet, HeaderLength, dataSize);
			}
			return packet;
		}
	}

}
