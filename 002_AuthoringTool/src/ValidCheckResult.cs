namespace AuthoringTool
{
    /// <summary>
    /// The result of checking a schedule or program before it is sent
    /// (ValidCheckResultHelper gives the message).
    /// </summary>
    public enum ValidCheckResult
    {
        OK,
        NoProgram,
        NoContent,
        NotExistSource,
        InvalidSource,
        InvalidHtmlSubItem,
    }
}
