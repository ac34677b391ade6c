namespace AuthoringTool
{
    /// <summary>
    /// The buttons of the multi-display group window.
    /// </summary>
    public enum MultiDisplayGroupButtonType
    {
        Create,
        Save,
        Undo,
        Remove,
        Schedule,
    }
}
