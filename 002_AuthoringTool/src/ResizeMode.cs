namespace AuthoringTool
{
    /// <summary>
    /// The edge or corner a ResizeBox drags (None: the box moves nothing, a drag moves the item).
    /// </summary>
    public enum ResizeMode
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        UpperLeft,
        UpperRight,
        LowerLeft,
        LowerRight,
    }
}
