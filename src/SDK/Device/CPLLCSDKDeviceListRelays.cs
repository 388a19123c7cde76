using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A list of relays by index: Relay_{index} follows each relay's on state and
    /// Relay_{index}_Name its name (the name set for the index, else the relay's). The host
    /// switches the relay of an index with On and Off and the parameter index.
    /// </summary>
    public class CPLLCSDKDeviceListRelays : CPLLCSDKDeviceBase<SOLNOTECBaseDevice>
    {
        public const string pRelay = "Relay_{0}";
        public const string pRelayName = "Relay_{0}_Name";
        public const string aOn = "On";
        public const string aOff = "Off";
        public const string paramIndex = "index";

        private readonly Dictionary<int, SOLNOTECRelayDevice> relays = new Dictionary<int, SOLNOTECRelayDevice>();
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECBaseDevice device) : base(owner, device)
        {
        }

        /// <summary>
        /// A null relay takes the index out of the list.
        /// </summary>
        public void setRelay(int index, SOLNOTECRelayDevice relay)
        {
            this.onConsole?.Invoke($"{context}.setRelay() {index}: {relay?.Name}");

            lock (this.relays)
            {
                if (relay == null)
                {
                    this.relays.Remove(index);
                    return;
                }
                this.relays[index] = relay;
            }
            addProperty<bool>(string.Format(pRelay, index), relay.isOn);
            addProperty<string>(string.Format(pRelayName, index), name(index, relay));
        }

        /// <summary>
        /// False when no relay is set at the index; the name is kept for it all the same.
        /// </summary>
        public bool setDeviceName(int index, string name)
        {
            SOLNOTECRelayDevice relay;
            lock (this.relays)
            {
                this.names[index] = name;
                if (this.relays.TryGetValue(index, out relay) == false)
                {
                    return false;
                }
            }
            setProperty<string>(string.Format(pRelayName, index), this.name(index, relay));
            return true;
        }

        public void refreshNames()
        {
            foreach (KeyValuePair<int, SOLNOTECRelayDevice> relay in entries())
            {
                setProperty<string>(string.Format(pRelayName, relay.Key), name(relay.Key, relay.Value));
            }
        }

        /// <summary>
        /// An index without a relay is ignored.
        /// </summary>
        protected override void actions()
        {
            addAction<long>(aOn, paramIndex, (index) => relay((int)index)?.setOn());
            addAction<long>(aOff, paramIndex, (index) => relay((int)index)?.setOff());
        }

        public override void update()
        {
            base.update();
            foreach (KeyValuePair<int, SOLNOTECRelayDevice> relay in entries())
            {
                setProperty<bool>(string.Format(pRelay, relay.Key), relay.Value.isOn);
            }
        }

        private SOLNOTECRelayDevice relay(int index)
        {
            lock (this.relays)
            {
                return this.relays.TryGetValue(index, out SOLNOTECRelayDevice relay) ? relay : null;
            }
        }

        private List<KeyValuePair<int, SOLNOTECRelayDevice>> entries()
        {
            lock (this.relays)
            {
                return new List<KeyValuePair<int, SOLNOTECRelayDevice>>(this.relays);
            }
        }

        private string name(int index, SOLNOTECRelayDevice relay)
        {
            lock (this.relays)
            {
                return this.names.TryGetValue(index, out string name) && string.IsNullOrEmpty(name) == false ? name : relay.Name;
            }
        }
    }
}
