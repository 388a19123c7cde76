namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// How the host presents a paired device.
    /// </summary>
    public enum DeviceUxCategory
    {
        Sensor,
        Shade,
        Lock,
        Outlet
    }
}
