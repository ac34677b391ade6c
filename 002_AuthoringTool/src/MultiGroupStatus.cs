namespace AuthoringTool
{
    /// <summary>
    /// The transfer state of a multi-display group, worked out from its devices
    /// (MultiGroupListItem.Status).
    /// </summary>
    public enum MultiGroupStatus
    {
        NotTransfer,
        NoSchedule,
        IncompleteDevices,
        Impossible,
        Reserved,
        Processing,
        Complete,
        TransferFail,
    }
}
