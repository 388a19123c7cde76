namespace SOLNOTEC.Device.Lutron
{
    /// <summary>
    /// Lutron integration constants: the output types a database gives a shade output.
    /// </summary>
    public static class LutronConsts
    {
        public const string cWciDeviceShadeMotor = "SERENA_SHADE";
        public const string cWciDeviceShadeSingleTrim = "SERENA_TILT_ONLY";
        public const string cWciDeviceShadeDoubleTrim = "SERENA_VERTICAL_TILT_ONLY";
    }
}
