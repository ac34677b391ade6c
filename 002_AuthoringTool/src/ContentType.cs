namespace AuthoringTool
{
    /// <summary>
    /// The kind of a content file; saved as its number in the project files.
    /// </summary>
    public enum ContentType
    {
        Unknown = 0,
        Picture = 1,
        Video = 2,
        Audio = 3,
        Telop = 4,
        Html = 5,
        Url = 6,
        Blank = 7,
        MultiPicture = 8,
        MultiVideo = 9,
        CroppedPicture = 10,
        CroppedVideo = 11,
    }
}
