namespace AuthoringTool
{
    /// <summary>
    /// The OK and Cancel buttons of a dialog whose buttons go through one command.
    /// </summary>
    public enum DialogButtonType
    {
        OK,
        Cancel,
    }
}
