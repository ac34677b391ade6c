namespace AuthoringTool
{
    /// <summary>
    /// The transfer state of a device as the tool shows it (TransferInfo.ConvertRowStatus maps the
    /// service's states onto it).
    /// </summary>
    public enum TransferStatus
    {
        None,
        NotTransfer,
        NoSchedule,
        Reserved,
        Preparing,
        Processing,
        Complete,
        Offline,
        AuthenticationFail,
        FileNotFound,
        NotEnoughStorage,
        TransferFail,
    }
}
