namespace AuthoringTool
{
    /// <summary>
    /// The monitor orientation; saved as its number (DirectionType) in the project files.
    /// </summary>
    public enum LayoutDirection
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
