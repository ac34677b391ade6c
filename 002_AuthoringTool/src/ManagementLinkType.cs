namespace AuthoringTool
{
    /// <summary>
    /// The links of the user management control.
    /// </summary>
    public enum ManagementLinkType
    {
        AddUser,
        UpdateName,
        UpdatePassword,
        UpdateAuth,
        DeleteUser,
    }
}
