namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Kinds, icons and texts of the device tiles. A kind also replaces the _kind_ token in the
    /// tile texts.
    /// </summary>
    public static class SOLNOTECDefsDevice
    {
        public const string KIND_DRY_CONTACT = "Dry Contact";
        public const string KIND_COVER = "Cover";
        public const string KIND_SHADE = "Shade";
        public const string KIND_CURTAIN = "Curtain";

        public const string ICON_UP = "up";
        public const string ICON_DOWN = "down";
        public const string ICON_STOP = "stop";
        public const string ICON_LEFT = "left";
        public const string ICON_RIGHT = "right";

        public const string TEXT_UP = "Up";
        public const string TEXT_DOWN = "Down";
        public const string TEXT_STOP = "Stop";
    }
}
