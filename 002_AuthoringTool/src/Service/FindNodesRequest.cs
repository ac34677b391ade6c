using System;
using System.Text;

namespace AuthoringTool.Service
{
	public class FindNodesRequest : ServicePipeRequest
	{
		private uint[] _addressList;

		public override ServicePipeConstants.CommandId CommandId
		{
			get
			{
				return ServicePipeConstants.CommandId.FindNodes;
			}
		}

		public FindNodesRequest(uint[] addressList)
		{
			this._addressList = addressList;
		}

		protected override byte[] GetData()
		{
			// One count byte, then four bytes per address, so at most 255 fit. Two addresses give
			// 9 bytes; null gives one zero byte.
			byte num = (byte)(this._addressList != null ? this._addressList.Length : 0);
			byte[] buffer = new byte[1 + 4 * num];
			buffer[0] = num;
			for (byte i = 0; i < num; i++)
			{
				System.Buffer.BlockCopy(BitConverter.GetBytes(this._addressList[i]), 0, buffer, 1 + 4 * i, 4);
			}
			return buffer;
		}
	}

}
