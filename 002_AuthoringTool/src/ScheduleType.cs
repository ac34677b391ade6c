namespace AuthoringTool
{
    /// <summary>
    /// How a repeat setting repeats; saved as its number (ScheduleType) in the schedules file.
    /// </summary>
    public enum ScheduleType
    {
        None = 0,
        EveryDay = 1,
        EveryWeek = 2,
    }
}
