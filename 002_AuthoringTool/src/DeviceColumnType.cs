namespace AuthoringTool
{
    /// <summary>
    /// The device column a device list search looks in.
    /// </summary>
    public enum DeviceColumnType
    {
        All,
        NickName,
        MACAddress,
        IPAddress,
    }

    /// <summary>
    /// A device shown on a map, at its position.
    /// </summary>
    public interface IMapDeviceModel
    {
        string Name { get; }
        decimal PosX { get; set; }
        decimal PosY { get; set; }
    }
}
