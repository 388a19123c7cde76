namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A device extension with a UI page of its own.
    /// </summary>
    public interface ICPLLCDeviceExtension
    {
        void updateUIInitialize();
        void updateUI();
    }
}
