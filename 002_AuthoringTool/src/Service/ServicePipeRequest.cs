using System;

namespace AuthoringTool.Service
{
	/// <summary>
	/// サービスプロセスに送信するリクエストの基底クラスです。
	/// </summary>
	public abstract class ServicePipeRequest
	{
		/// <summary>ログ記録時間に使用するエポック</summary>
		protected static DateTime LOG_UNIX_EPOCH = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>コマンドID</summary>
		public abstract ServicePipeConstants.CommandId CommandId
		{
			get;
		}

		/// <summary>データ部を作成する。</summary>
		/// <returns>データ部：作成に失敗したときは null</returns>
		protected abstract byte[] GetData();

		/// <summary>バイト配列に変換する。</summary>
		/// <returns>バイト配列</returns>
		public byte[] GetBytes()
		{
			return ServicePipeConstants.CreatePacket(CommandId, GetData());
		}
		/// <summary>UTCの日時から時間を取得します</summary>
		/// <returns>ログ時間</returns>
		protected long ToLogTime(DateTime targetTime)
		{
			// Log times count whole seconds from 2000-01-01 UTC. For example, 2000-01-02 00:00:30
			// UTC gives 86430. Unspecified-kind input is taken as local time.
			targetTime = targetTime.ToUniversalTime();
			TimeSpan span = targetTime - LOG_UNIX_EPOCH;
			return (long)span.TotalSeconds;
		}
	}
}
