using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// An appliance: Status follows its status text, and each of its alerts is an event
    /// (Alert_ and the alert's name) that alert raises.
    /// </summary>
    public class CPLLCSDKDeviceAppliance : CPLLCSDKDeviceBase<SOLNOTECApplianceDevice>
    {
        public const string pStatus = "Status";
        public const string eAlert = "Alert_";

        public CPLLCSDKDeviceAppliance(ICPLLCOwner owner, SOLNOTECApplianceDevice device) : base(owner, device)
        {
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(pStatus, this.deviceBase().status);
        }

        protected override void events()
        {
            foreach (string alert in this.deviceBase().alerts)
            {
                addEvent(eAlert + alert, alert);
            }
        }

        public override void update()
        {
            base.update();
            setProperty<string>(pStatus, this.deviceBase().status);
        }

        protected override string status()
        {
            return this.deviceBase().status;
        }

        /// <summary>
        /// False when the device has no such alert or its events are not established.
        /// </summary>
        public bool alert(string name)
        {
            this.onConsole?.Invoke($"{context}.alert() {name}");

            return raiseEvent(eAlert + name);
        }
    }
}
