/*
 * Carries a device together with its transfer info as one pair, set once in the constructor and
 * never changed.
 */
namespace AuthoringTool
{
    public class DeviceTransferInfoArgs 
    {
        public Device Device { get; }
        public TransferInfo TransferInfo { get; }

        public DeviceTransferInfoArgs( Device device, TransferInfo info )
        {
            Device = device;
            TransferInfo = info;
        }
    }
}
