namespace AuthoringTool
{
    /// <summary>
    /// The column of the interrupt log that InterruptSettingConverter fills (its parameter).
    /// </summary>
    public enum InterruptColumnType
    {
        Date,
        UserName,
        Detail,
        CanCancel,
    }
}
