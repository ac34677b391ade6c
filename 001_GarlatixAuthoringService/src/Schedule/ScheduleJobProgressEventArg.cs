/*
 * Carries one device's job progress as an IJobEventArgs. It holds the device address, send type,
 * progress, status and an optional date. All values are set once in the constructor and are
 * read-only after that.
 */
using Garlatix.Renrenia;
using System;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// スケジュールジョブの進捗を表すEventArg
    /// </summary>
    public class ScheduleJobProgressEventArg : IJobEventArgs
    {
        /// <summary>
        /// 端末アドレス
        /// </summary>
        public String EthernetAddress { get; }

        /// <summary>
        /// 進捗率
        /// </summary>
        public Double Progress { get; }

        /// <summary>
        /// ステータス
        /// </summary>
        public JobStatus Status { get; }

        /// <summary>
        /// 日付
        /// </summary>
        public DateTime? DateTime { get; }

        /// <summary>
        /// 送信の種類
        /// </summary>
        public Byte SendType { get; }

        /// <summary>
        /// The dateTime argument defaults to null for events that have no date. The type argument
        /// is stored as SendType.
        /// </summary>
        public ScheduleJobProgressEventArg(String ethernet, Byte type, Double progress, JobStatus status, DateTime? dateTime = null)
        {
            EthernetAddress = ethernet;
            SendType = type;
            Progress = progress;
            Status = status;
            DateTime = dateTime;
        }
    }
}
