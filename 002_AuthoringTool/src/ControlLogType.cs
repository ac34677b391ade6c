namespace AuthoringTool
{
    /// <summary>
    /// The operation a control log entry records; written by name in the control log.
    /// </summary>
    public enum ControlLogType
    {
        UserLogin,
        UserLogout,
        AddUserInfo,
        ModifyUserInfo,
        DeleteUserInfo,
        SendSchedule,
        ExportSchedule,
        CancelSchedule,
        SendInterrupt,
        ExportInterrupt,
        CancelInterrupt,
        SendSelectorSetting,
        ExportSelectorSetting,
        ExportProject,
        DeleteDeviceData,
    }
}
