/*
 * Holds a transfer status with two file paths, one for the schedule and one for the log file.
 */
namespace AuthoringTool
{
    public class DownloadInterruptScheduleResponse
    {
        public TransferStatus TransferStatus { get; }
        public string InterruptSchedulePath { get; }
        public string InterruptLogFilePath { get; }

        public DownloadInterruptScheduleResponse(TransferStatus status, string schedulePath, string logFilePath)
        {
            TransferStatus = status;
            InterruptSchedulePath = schedulePath;
            InterruptLogFilePath = logFilePath;
        }

        /// <summary>
        /// This status-only form leaves both paths null.
        /// </summary>
        public DownloadInterruptScheduleResponse(TransferStatus status) : this(status, null, null)
        {
        }
    }
}
