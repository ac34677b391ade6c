namespace AuthoringTool
{
    /// <summary>
    /// Where a telop's text runs inside its layer.
    /// </summary>
    public enum TelopPosition
    {
        Top,
        Middle,
        Bottom,
    }
}
