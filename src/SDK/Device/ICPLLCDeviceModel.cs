using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The device extension behind a model pairing (CPLLCSDKPairedModel).
    /// </summary>
    public interface ICPLLCDeviceModel
    {
        void setOutput(Action<string> onConsole, Action<string, Exception> onException);
        void Link();
        void licenseStateChanged(bool state);
        void handleInitialization();
        void Update();
    }
}
