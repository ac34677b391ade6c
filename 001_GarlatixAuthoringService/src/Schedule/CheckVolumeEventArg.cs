/*
 * Carries the result of a volume check for one device, identified by its Ethernet address: a job
 * status plus send, delete, usable and total sizes, all set once through a constructor.
 */
namespace Garlatix.AuthoringService.Schedule
{
    public class CheckVolumeEventArg : IJobEventArgs
    {
        public string EthernetAddress { get; }
        public JobStatus Status { get; }

        public long SendSize { get; }

        public long DeleteSize { get; }

        public long UseableSize { get; }

        public long ToltalSize { get; }

        public CheckVolumeEventArg(string ethernet, long sendSize, long deleteSize, long useableSize, long toltalSize, JobStatus status)
        {
            this.EthernetAddress = ethernet;
            this.SendSize = sendSize;
            this.DeleteSize = deleteSize;
            this.UseableSize = useableSize;
            this.ToltalSize = toltalSize;
            this.Status = status;
        }
        /// <summary>
        /// Used when no sizes are known: send, usable and total sizes become -1, while DeleteSize
        /// keeps its default of 0.
        /// </summary>
        public CheckVolumeEventArg(string ethernet, JobStatus status)
        {
            this.EthernetAddress = ethernet;
            this.Status = status;
            this.SendSize = -1;
            this.UseableSize = -1;
            this.ToltalSize = -1;
        }
    }
}
