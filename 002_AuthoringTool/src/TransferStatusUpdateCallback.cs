namespace AuthoringTool
{
    /// <summary>
    /// Reports one device's progress (percent; -1 when unknown) and status during a transfer.
    /// </summary>
    public delegate void TransferStatusUpdateCallback(Device device, double progress, TransferInfo.TransferStatus status);
}
