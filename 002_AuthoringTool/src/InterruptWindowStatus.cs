namespace AuthoringTool
{
    /// <summary>
    /// The steps of the interrupt wizard (InterruptWindowPresenter), in order.
    /// </summary>
    public enum InterruptWindowStatus
    {
        SelectProgram,
        SelectTarget,
        Transfer,
        Transferring,
        AfterTransfer,
    }
}
