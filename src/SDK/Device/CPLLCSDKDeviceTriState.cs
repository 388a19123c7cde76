using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// An open/stop/close device such as a shade or curtain. isOn means closed: IsClosed and
    /// IsMoving follow the device, and the host moves it with Open, Close and (when the device
    /// hasStop) Stop.
    /// </summary>
    public class CPLLCSDKDeviceTriState : CPLLCSDKDeviceBase<SOLNOTECTriStateDevice>
    {
        public const string pIsClosed = "IsClosed";
        public const string pIsMoving = "IsMoving";
        public const string aOpen = "Open";
        public const string aClose = "Close";
        public const string aStop = "Stop";

        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device) : base(owner, device)
        {
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<bool>(pIsClosed, this.deviceBase().isOn);
            addProperty<bool>(pIsMoving, this.deviceBase().isMoving);
        }

        protected override void actions()
        {
            addAction(aOpen, () => this.deviceBase().setOpen());
            addAction(aClose, () => this.deviceBase().setClose());
            if (this.deviceBase().hasStop)
            {
                addAction(aStop, () => this.deviceBase().setStop());
            }
        }

        public override void update()
        {
            base.update();
            setProperty<bool>(pIsClosed, this.deviceBase().isOn);
            setProperty<bool>(pIsMoving, this.deviceBase().isMoving);
        }

        /// <summary>
        /// Moving from closed is opening, from open closing.
        /// </summary>
        protected override string status()
        {
            CPLLCSDKDeviceSettings settings = this.settings();
            if (this.deviceBase().isMoving)
            {
                return this.deviceBase().isOn ? settings.uiOpening : settings.uiClosing;
            }
            return this.deviceBase().isOn ? settings.uiCloseFeedback : settings.uiOpenFeedback;
        }
    }
}
