using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A light: IsOn and Level (0.0 to 1.0) follow the device, and Auto_Available shows it
    /// available only while the owner is licensed. The host switches it with On and Off and sets
    /// its level with SetLevel. The commands are made at Link, since the light pairing's
    /// configuration makes none.
    /// </summary>
    public class CPLLCSDKDeviceLight : CPLLCSDKDeviceBase<SOLNOTECLightDevice>
    {
        public const string pAvailable = "Auto_Available";
        public const string pIsOn = "IsOn";
        public const string pLevel = "Level";
        public const string aOn = "On";
        public const string aOff = "Off";
        public const string aSetLevel = "SetLevel";
        public const string paramLevel = "level";

        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device) : base(owner, device)
        {
        }

        protected override string availableProperty
        {
            get { return pAvailable; }
        }

        protected override bool available()
        {
            return this.este().isLicensed && this.deviceBase().isAvailable;
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<bool>(pIsOn, this.deviceBase().isOn);
            addProperty<double>(pLevel, this.deviceBase().I);
        }

        /// <summary>
        /// Makes the commands and publishes the light as it is.
        /// </summary>
        public override void Link()
        {
            base.Link();

            establishActions();
            this.este().Base.RaiseDefinitionChangedEvent();
            Update();
        }

        /// <summary>
        /// A level outside 0.0 to 1.0 is clamped.
        /// </summary>
        protected override void actions()
        {
            addAction(aOn, () => this.deviceBase().setOn());
            addAction(aOff, () => this.deviceBase().setOff());
            addAction<double>(aSetLevel, paramLevel, (level) => this.deviceBase().setI(Math.Max(0.0, Math.Min(1.0, level)), 0));
        }

        public override void update()
        {
            base.update();
            setProperty<bool>(pIsOn, this.deviceBase().isOn);
            setProperty<double>(pLevel, this.deviceBase().I);
        }

        protected override string status()
        {
            return this.deviceBase().isOn ? this.settings().textOpen : this.settings().textClose;
        }

        /// <summary>
        /// Publishes the state and the tile with its title.
        /// </summary>
        public void Update()
        {
            update();
            updateUIInitialize();
        }
    }
}
