namespace AuthoringTool
{
    /// <summary>
    /// The buttons of the login view.
    /// </summary>
    public enum LoginControlButtons
    {
        Login,
        Close,
        Import,
    }
}
