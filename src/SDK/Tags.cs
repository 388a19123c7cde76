namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Module names of the paired device kinds, used as _module and in console output.
    /// </summary>
    public static class Tags
    {
        public const string SOLNOTEC_SDK_SOURCE_INTERCOM = "SOLNOTEC.SDK.Intercom";
        public const string SOLNOTEC_SDK_SOURCE_LIST = "SOLNOTEC.SDK.List";
        public const string SOLNOTEC_SDK_SOURCE_LIGHT = "SOLNOTEC.SDK.Light";
        public const string SOLNOTEC_SDK_INPUT_BOOLEAN = "SOLNOTEC.SDK.InputBoolean";
        public const string SOLNOTEC_SDK_LOCK = "SOLNOTEC.SDK.Lock";
        public const string SOLNOTEC_SDK_MODEL = "SOLNOTEC.SDK.Model";
        public const string SOLNOTEC_SDK_OUTLET = "SOLNOTEC.SDK.Outlet";
    }
}
