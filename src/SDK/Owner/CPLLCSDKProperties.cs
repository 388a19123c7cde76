namespace SOLNOTEC.SDK.Owner
{
    /// <summary>
    /// Names of the standard properties a paired device publishes (see
    /// CPLLCSDKPlatformExtension.establishPropertiesUI and establishPropertiesMain).
    /// </summary>
    public static class CPLLCSDKProperties
    {
        public const string pnIsAvailable = "IsAvailable";

        // UI: the page markup and its error text
        public const string pnUI = "UI";
        public const string pnUIError = "UIError";

        // Main: the tile texts
        public const string pnUI2 = "UI2";
        public const string pnUITitle = "UITitle";
        public const string pnUISubTitle = "UISubTitle";
        public const string pnUISubText1 = "UISubText1";
    }
}
