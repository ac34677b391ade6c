using System;
using System.Text;

namespace AuthoringTool.Service
{
	public class WriteLogRequest : ServicePipeRequest
	{
		private uint _dateTime;
		private byte _level;
		private string _message;

		public override ServicePipeConstants.CommandId CommandId
		{
			get
			{
				return ServicePipeConstants.CommandId.WriteLog;
			}
		}

		public WriteLogRequest(DateTime dateTime, byte logLevel, string message)
		{
			long time = this.ToLogTime(dateTime);
			this._dateTime = (uint)(time & 0xffffffff);
			this._level = logLevel;
			this._message = message;
		}

		protected override byte[] GetData()
		{
			byte[] message = Encoding.UTF8.GetBytes(this._message);
			// Layout: time at 0-3, kind at 4, level at 5, byte length at 6-7 (terminator not
			// counted), text from 8, then a zero byte. For example, "abc" gives 12 bytes.
			byte[] buffer = new byte[8 + message.Length + 1]; // サービスはNULLで終端されることを期待しているので、含めておくこと。
			System.Buffer.BlockCopy(BitConverter.GetBytes(this._dateTime), 0, buffer, 0, 4);
			buffer[4] = 0x01; // 標準ログ
			buffer[5] = this._level;
			System.Buffer.BlockCopy(BitConverter.GetBytes((ushort)message.Length), 0, buffer, 6, 2);
			System.Buffer.BlockCopy(message, 0, buffer, 8, message.Length);
			return buffer;
		}
	}
}
