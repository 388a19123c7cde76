using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A relay as an outlet, an input or a contact sensor: IsOn follows the relay, and the tile
    /// shows textOpen when on and textClose when off. Unless the owner is a sensor (UxCategory
    /// Sensor), which only reports, the host switches it with On and Off.
    /// </summary>
    public class CPLLCSDKDeviceRelay : CPLLCSDKDeviceBase<SOLNOTECRelayDevice>
    {
        public const string pIsOn = "IsOn";
        public const string aOn = "On";
        public const string aOff = "Off";

        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) : base(owner, device)
        {
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<bool>(pIsOn, this.deviceBase().isOn);
        }

        protected override void actions()
        {
            if (this.este().Base?.UxCategory == DeviceUxCategory.Sensor)
            {
                return;
            }
            addAction(aOn, () => this.deviceBase().setOn());
            addAction(aOff, () => this.deviceBase().setOff());
        }

        public override void update()
        {
            base.update();
            setProperty<bool>(pIsOn, this.deviceBase().isOn);
        }

        protected override string status()
        {
            return this.deviceBase().isOn ? this.settings().textOpen : this.settings().textClose;
        }
    }
}
