using System;

namespace AuthoringTool.ExternalProgram
{
    /// <summary>
    /// 動画切り出しプログラムからの通知イベントの定数
    /// </summary>
    public static class CropperEventConstants
    {
        /// <summary>
        /// イベントヘッダー長
        /// </summary>
        public const int HeaderLength = 12;

        /// <summary>
        /// マジックナンバー
        /// </summary>
        private const ushort MagicNumber = 0x4D4B;

        /// <summary>
        /// マジックナンバーのオフセット
        /// </summary>
        private const int MagicNumberIndex = 0;

        /// <summary>
        /// マジックナンバーの長さ
        /// </summary>
        private const int MagicNumberLength = 2;

        /// <summary>
        /// EventId のオフセット
        /// </summary>
        private const int EventIdIndex = 4;

        /// <summary>
        /// イベント ID の長さ
        /// </summary>
        private const int EventIdLength = 2;

        /// <summary>
        /// データサイズのオフセット
        /// </summary>
        private const int DataSizeIndex = 8;

        /// <summary>
        /// データサイズの長さ
        /// </summary>
        private const int DataSizeLength = 4;

        /// <summary>
        /// 通知データのサイズを取得
        /// </summary>
        /// <param name="header">ヘッダー情報</param>
        /// <returns>データサイズ</returns>
        public static int GetDataSize(byte[] header)
        {
            // A header that is null or shorter than 12 bytes reports size 0 instead of throwing.
            if (header == null || header.Length < HeaderLength)
            {
                return 0;
            }

            // The 4 bytes at offset 8 are read in machine byte order, which on Windows is
            // little-endian.
            return BitConverter.ToInt32(header, DataSizeIndex);
        }

        /// <summary>
        /// 通知の EventId を取得する
        /// </summary>
        /// <param name="header">ヘッダー情報</param>
        /// <returns>EventId</returns>
        public static EventId GetEventId(byte[] header)
        {
            // Needs only 6 bytes, which covers the two-byte id at offset 4.
            if (null != header && header.Length >= EventIdIndex + EventIdLength)
            {
                ushort eventIdValue = BitConverter.ToUInt16(header, EventIdIndex);

                // Only ids defined in EventId are accepted; any other value, or a header that is
                // too short, gives None.
                if (Enum.IsDefined(typeof(EventId), eventIdValue))
                {
                    return (EventId)eventIdValue;
                }
            }

            return EventId.None;
        }

        /// <summary>
        /// EventID 一覧
        /// </summary>
        public enum EventId : ushort
        {
            /// <summary>無効</summary>
            None = 0,
            /// <summary>処理状況通知イベント</summary>
            Progress
        }
    }
}
