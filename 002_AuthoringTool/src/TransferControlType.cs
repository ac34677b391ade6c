namespace AuthoringTool
{
    /// <summary>
    /// The view the transfer window shows: the device list, the device map or the multi-display
    /// groups.
    /// </summary>
    public enum TransferControlType
    {
        List,
        Map,
        MultiDisplay,
    }

    /// <summary>
    /// The send buttons of the transfer window.
    /// </summary>
    public enum TransferButtonType
    {
        All,
    }

    /// <summary>
    /// The buttons of the transfer window's device list and multi-display group views.
    /// </summary>
    public enum TransferListControlButtonType
    {
        AddDevices,
        RemoveDevices,
        Export,
        Schedule,
        Log,
        DeleteData,
        Management,
    }
}
