namespace AuthoringTool
{
    /// <summary>
    /// The project file a LoadProject or SaveProject request names. The byte goes to the service,
    /// so the numbers are those of the service's ProjectFileType (Sources, Programs, Schedules,
    /// Devices, Selectors).
    /// </summary>
    public enum ProjectFileType : byte
    {
        Source = 0,
        ProgramsXml = 1,
        Schedules = 2,
        Devices = 3,
        SelectorSettings = 4,
    }
}
