namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Tile kinds and tile texts of a paired device.
    /// </summary>
    public static class TileOperations
    {
        public const string STANDARD = "Standard";
        public const string CONTACT = "Contact";
        public const string OUTLET = "Outlet";
        public const string OFF_ON = "Off/On";
        public const string YES = "Yes";
        public const string NO = "No";
    }
}
