namespace AuthoringTool
{
    /// <summary>
    /// The steps of the selector setting transfer dialog, in order.
    /// </summary>
    public enum SelectorTransferStatus
    {
        SelectTarget,
        Transfer,
        Transferring,
        AfterTransfer,
    }
}
