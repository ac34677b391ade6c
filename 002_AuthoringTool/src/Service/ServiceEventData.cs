using System;

namespace AuthoringTool.Service
{
	/// <summary>
	/// サービスから通知があるイベントデータの基底クラスです。
	/// </summary>
	public abstract class ServiceEventData
	{
		public abstract ServiceEventConstants.EventId EventId
		{
			get;
		}
		/// <summary>受信したデータからイベントデータを抽出します。</summary>
		/// <param name="buffer">受信データ</param>
		/// <returns>抽出したイベントデータ</returns>
		public static ServiceEventData Analyze(byte[] buffer)
		{
			if (buffer == null || buffer.Length < ServiceEventConstants.HeaderLength)
			{
				return null;
			}
			var eventId = ServiceEventConstants.GetEventId(buffer);
			var dataSize = ServiceEventConstants.GetDataSize(buffer);
			// The declared size must fit in what follows the 12-byte header. For example, a
			// 40-byte datagram allows at most 28. Extra trailing bytes are ignored.
			if (dataSize < 0 || dataSize > buffer.Length - ServiceEventConstants.HeaderLength)
			{
				return null;
			}
			// A size of 0 passes null to the event constructor, not an empty array.
			byte[] data = dataSize > 0 ? new byte[dataSize] : null;
			if (dataSize > 0)
				Buffer.BlockCopy(buffer, ServiceEventConstants.HeaderLength, data, 0, dataSize);

			Console.WriteLine("Service Event {0} Size {1}", eventId, dataSize);
			// Event constructors throw when the payload does not deserialize, and that exception
			// leaves Analyze.
			switch (eventId)
			{
			case ServiceEventConstants.EventId.NodeFound:
				return new FoundNodeData(data);
			case ServiceEventConstants.EventId.CheckVolumeResult:
				return new CheckVolumeData(data);
			case ServiceEventConstants.EventId.TransferStatus:
				return new TransferStatusData(data);
			case ServiceEventConstants.EventId.DeleteFilesResult:
				return new DeleteFilesData(data);
			}
			return null;
		}
	}
}
