namespace AuthoringTool
{
    /// <summary>
    /// A monitor resolution (Define.ResolutionList gives the sizes). Saved by name in the XML
    /// files.
    /// </summary>
    public enum ResolutionKey
    {
        None,
        Invalid,
        FullHD,
        FourK,
        HD,
        _720p,
        _480p,
        XGA,
        SVGA,
        VGA,
        SP,
        _2shot4K,
        _8K,
    }
}
