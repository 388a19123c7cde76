using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A button or dry contact: a press reported by the driver is raised to the host as the event
    /// Pressed (triggerEvent), and the host presses the device with Press.
    /// </summary>
    public class CPLLCSDKDeviceButton : CPLLCSDKDeviceBase<SOLNOTECButtonDevice>
    {
        public const string ePressed = "Pressed";
        public const string aPress = "Press";

        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device) : base(owner, device)
        {
        }

        protected override void actions()
        {
            addAction(aPress, () => this.deviceBase().setPress());
        }

        protected override void events()
        {
            addEvent(ePressed, this.deviceBase().Name);
        }

        /// <summary>
        /// Raises Pressed; nothing happens before the events are established.
        /// </summary>
        public void triggerEvent()
        {
            this.onConsole?.Invoke($"{context}.triggerEvent()");

            raiseEvent(ePressed);
        }
    }
}
