using System;

namespace AuthoringTool.ExternalProgram
{
    /// <summary>
    /// 割込通知基底クラス
    /// </summary>
    public abstract class CropperEventData
    {
        /// <summary>割込通知の ID</summary>
        public abstract CropperEventConstants.EventId EventId
        {
            get;
        }

        /// <summary>
        /// バッファ内の割込通知データを解析して割込通知の具象クラスのインスタンスを生成する
        /// </summary>
        /// <param name="buffer">データを格納したバッファ</param>
        /// <returns>割込通知クラス。解析できなかった場合は null</returns>
        public static CropperEventData Analyze( byte[] buffer )
        {
            // Buffers under the 12-byte header length, null ones included, cannot hold a header
            // and give null.
            if ( ( buffer?.Length ?? 0 ) < CropperEventConstants.HeaderLength )
            {
                return null;
            }

            var eventId = CropperEventConstants.GetEventId( buffer );
            var size = CropperEventConstants.GetDataSize( buffer );
            // Rejects a declared size larger than the bytes after the header, so BlockCopy cannot
            // read past the end.
            if ( size > buffer.Length - CropperEventConstants.HeaderLength )
            {
                return null;
            }

            // A size of zero or less gives a null data buffer, and no ProgressData is created for
            // that size.
            var dataBuffer = size > 0 ? new byte[size] : null;
            if ( size > 0 )
            {
                Buffer.BlockCopy( buffer, CropperEventConstants.HeaderLength, dataBuffer, 0, size );
            }

            switch ( eventId )
            {
                case CropperEventConstants.EventId.Progress:
                    return size > 0 ? new ProgressData( dataBuffer, size ) : null;

                // None and any id with no handler give null, the same result as a parse failure.
                default:
                    return null;
            }
        }
    }
}
