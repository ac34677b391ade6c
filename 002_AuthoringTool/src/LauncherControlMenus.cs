namespace AuthoringTool
{
    /// <summary>
    /// The menus of the launcher. Close comes first: it is the default value, which
    /// MainWindowPresenter also uses for "no content window open".
    /// </summary>
    public enum LauncherControlMenus
    {
        Close,
        Minimize,
        Logout,
        Help,
        Settings,
        Schedule,
        Program,
        Users,
        Transfer,
        ProgramGroup,
        DeviceGroup,
        Interrupt,
        Selector,
        ControlLog,
        ContentSplit,
        MultiDisplayGroup,
    }
}
