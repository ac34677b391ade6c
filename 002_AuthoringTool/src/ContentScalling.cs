namespace AuthoringTool
{
    /// <summary>
    /// How a layer shows its contents; saved as its number (ScaleType) in Programs.xml.
    /// </summary>
    public enum ContentScalling
    {
        FitLayer = 0,
        KeepAspect = 1,
    }
}
