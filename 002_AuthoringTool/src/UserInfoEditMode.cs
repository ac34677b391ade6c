namespace AuthoringTool
{
    /// <summary>
    /// What the user info control edits: a new user, or one item of an existing user (a user's
    /// own password asks for the current one, another user's does not).
    /// </summary>
    public enum UserInfoEditMode
    {
        AddUser,
        EditUserName,
        EditPassword,
        EditOtherPassword,
        EditAuth,
    }
}
