namespace AuthoringTool
{
    /// <summary>
    /// The buttons of the selector setting window (ContentsSelectorWindowModel.SettingButton).
    /// </summary>
    public enum ContentSelectorWomdowCommand
    {
        Add,
        Save,
        Undo,
        Remove,
        Export,
        Transfer,
    }
}
