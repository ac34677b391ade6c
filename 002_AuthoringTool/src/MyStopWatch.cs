using System;
using System.Diagnostics;

namespace AuthoringTool
{
    /// <summary>
    /// ストップウォッチ
    /// </summary>
    public class MyStopwatch : Stopwatch
    {
        /// <summary>
        /// Offset
        /// </summary>
        private TimeSpan _offset;

        /// <summary>
        /// オフセットをセットする
        /// </summary>
        /// <param name="offset">オフセット値</param>
        public void SetOffset(TimeSpan offset)
        {
            _offset = offset;
        }

        /// <summary>
        /// 経過時間
        /// </summary>
        public new TimeSpan Elapsed
        {
            // The offset is added to the measured time, so a watch can resume from a prior
            // position; for example 5 s measured plus a 10 s offset reports 15 s.
            get { return (base.Elapsed + _offset); }
        }

        /// <summary>
        /// ミリ秒単位の経過時間
        /// </summary>
        public new long ElapsedMilliseconds
        {
            // The offset's milliseconds are truncated to a long before being added.
            get { return (base.ElapsedMilliseconds + (long)_offset.TotalMilliseconds); }
        }
    }
}
