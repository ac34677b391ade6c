/*
 * Pairs a transfer status with an optional multi-display flag, both fixed at construction and
 * returned together.
 */
namespace AuthoringTool
{
    public class CheckDisplayModeResponse
    {
        public TransferStatus TransferStatus { get; }
        public bool? UseMultiDisplay { get; }

        public CheckDisplayModeResponse( TransferStatus status, bool? useMultiDisplay )
        {
            TransferStatus = status;
            UseMultiDisplay = useMultiDisplay;
        }
    }
}
