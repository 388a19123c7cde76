using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The model pairing's wrapper (CPLLCSDKPairedModel) for any device: Name, Manufacturer and
    /// Model follow the device, IsAvailable shows it available only while the owner is licensed,
    /// and the host asks the device to poll with Refresh. The command is made at Link.
    /// </summary>
    public class CPLLCSDKDeviceModel : CPLLCSDKDeviceBase<SOLNOTECBaseDevice>, ICPLLCDeviceModel
    {
        public const string pName = "Name";
        public const string pManufacturer = "Manufacturer";
        public const string pModel = "Model";
        public const string aRefresh = "Refresh";

        public CPLLCSDKDeviceModel(ICPLLCOwner owner, SOLNOTECBaseDevice device) : base(owner, device)
        {
        }

        public void setOutput(Action<string> onConsole, Action<string, Exception> onException)
        {
            this.onConsole = onConsole;
            this.onException = onException;
        }

        protected override bool available()
        {
            return this.este().isLicensed && this.deviceBase().isAvailable;
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(pName, this.deviceBase().Name);
            addProperty<string>(pManufacturer, this.deviceBase().Manufacturer);
            addProperty<string>(pModel, this.deviceBase().Model);
        }

        public override void Link()
        {
            base.Link();

            establishActions();
        }

        protected override void actions()
        {
            addAction(aRefresh, () => this.deviceBase().pollingUpdate());
        }

        public override void update()
        {
            base.update();
            setProperty<string>(pName, this.deviceBase().Name);
            setProperty<string>(pManufacturer, this.deviceBase().Manufacturer);
            setProperty<string>(pModel, this.deviceBase().Model);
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
