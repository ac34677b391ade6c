namespace AuthoringTool
{
    /// <summary>
    /// The folder layout of a project export, which project import reads back.
    /// ProjectDir holds the project files: the five project files and the users file as the
    /// managers' obfuscated data (Get…EncData), the settings file as the service configuration's
    /// XML. ContentsDir holds one folder per source file, named by its eight-hex-digit Guid: the
    /// file itself (a web content: its whole root folder; a split content: its split files too).
    /// </summary>
    public static class ProjectExportDefine
    {
        public const string ProjectDir = "project";
        public const string ContentsDir = "contents";
        public const string SourceFileXmlName = "sources.dat";
        public const string ProgramXmlName = "programs.dat";
        public const string ScheduleXmlName = "schedules.dat";
        public const string DeviceXmlName = "devices.dat";
        public const string SelectorSettingXmlName = "selectors.dat";
        public const string UsersXmlName = "users.dat";
        public const string SettingsXmlName = "settings.xml";
    }
}
