/*
 * Pairs a device with the schedule to upload; MultiDisplayGroupId starts at -1 until it is set.
 */
using System;

namespace AuthoringTool
{
    public class UploadDeviceInfo
    {
        public Device Device { get; set; }
        public Schedule Schedule { get; set; }
        public Int64 MultiDisplayGroupId { get; set; }
        public UploadDeviceInfo()
        {
            this.MultiDisplayGroupId = -1;
        }
    }
}
