namespace AuthoringTool
{
    /// <summary>
    /// What a user may do. Saved by name (Authority) in the users file.
    /// </summary>
    public enum UserAuthority
    {
        User,
        Administrator,
    }
}
