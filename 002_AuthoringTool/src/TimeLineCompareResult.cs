namespace AuthoringTool
{
    /// <summary>
    /// How a time line lies against another (TimeLine.PeriodCompare). No overlap is 0: the repeat
    /// settings compare the result with 0, and the time line manager names it NoOverlap.
    /// </summary>
    public enum TimeLineCompareResult
    {
        None = 0,
        NoOverlap = None,
        Cover,
        CoverFront,
        CoverBehind,
        Include,
    }
}
