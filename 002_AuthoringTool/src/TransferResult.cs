namespace AuthoringTool
{
    /// <summary>
    /// The result of the last transfer to a device, as the service keeps it. The int crosses the
    /// pipe both ways (GetDeviceStatus, UpdateDeviceStatus), so the numbers are those of the
    /// service's JobResult.
    /// </summary>
    public enum TransferResult
    {
        None = 0,
        Success = 1,
        Reserved = 2,
        InProgress = 3,
        FileNotFound = 4,
        InternalError = 5,
        DateTimeOver = 6,
        Aborted = 7,
        DeviceAuthFail = 8,
        DeviceNetworkError = 9,
        DeviceError = 10,
        NoSpace = 11,
    }
}
