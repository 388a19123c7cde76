/*
 * Binds a cover device to the host as a shade entity. The constructor decides once which view-only
 * properties exist. Availability and licence are always created. Native shades add state, plus
 * position and tilt when supported; other shades get the generic tile texts. It also registers the
 * commands, each forwarding to the current paired device. The platform then calls Link, which
 * takes the device name and publishes state. Later reports arrive through updateDevice followed by
 * Update, and licence changes set the licensed property.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Owner;

namespace SOLNOTEC.SDK.Platform {

    /// <summary>
    /// A shade or shade group. The host opens, closes and stops it, sets its position (when
    /// hasPosition) and tilts it (when the device hasTilt) through the commands below; position
    /// and tilt run 0 to 100 there. It reads availability and licence state, and, as a native
    /// shade, ShadeState, ShadePosition and ShadeTilt; otherwise the same as the tile texts of a
    /// generic cover (UITitle, UISubTitle, UISubText1).
    /// </summary>
    public class CPLLCSDKPairedShade : CPLLCSDKPlatformExtension {

        public const string cOpen = "Open";
        public const string cClose = "Close";
        public const string cStop = "Stop";
        public const string cSetPosition = "SetPosition";
        public const string cTiltOpen = "TiltOpen";
        public const string cTiltClose = "TiltClose";
        public const string cSetTilt = "SetTilt";

        public const string pnState = "ShadeState";
        public const string pnPosition = "ShadePosition";
        public const string pnTilt = "ShadeTilt";
        public const string pnIsLicensed = "IsLicensed";

        /// <summary>
        /// Backing field of paired; updateDevice replaces it with each new report of the device.
        /// </summary>
        private SOLNOTECCoverDevice _coverDevice;
        /// <summary>
        /// Fixed at construction; Update branches on it the same way, so the properties it writes
        /// are the ones created here.
        /// </summary>
        private readonly bool native;
        private readonly bool hasPosition;
        private readonly SOLNOTECProperty<bool> available;
        private readonly SOLNOTECProperty<bool> licensed;
        private readonly SOLNOTECProperty<string> state;
        private readonly SOLNOTECProperty<long> position;
        private readonly SOLNOTECProperty<long> tilt;

        public CPLLCSDKPairedShade(CPLLCSDKPlatform owner, SOLNOTECCoverDevice device, bool testing, bool useNativeShades, bool hasPosition) : base(owner, device.ID) {

            // Device
            this.Device = device;
            // The command lambdas read paired when they run, so after updateDevice they act on the
            // latest device object.
            this.paired = device;
            this.native = useNativeShades;
            this.hasPosition = hasPosition;

            // Bases
            Base = this;
            Entity = this;

            _module = $"CPLLCSDKPairedShade";
            isTesting = testing;
            // Settings keeps its own copy of the debug state.
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Shade;

            // Properties: Common
            Settings.ui = SOLNOTECDefsDevice.KIND_COVER;
            // The page kind is cover and its cover type is shade.
            Settings.coverType = SOLNOTECDefsDevice.KIND_SHADE;
            Settings.isDevice = true;
            Settings.hasOpen = true;
            Settings.hasClose = true;

            // Capabilities: Properties
            available = new SOLNOTECProperty<bool>(this, CPLLCSDKProperties.pnIsAvailable, viewOnly: true);
            licensed = new SOLNOTECProperty<bool>(this, pnIsLicensed, viewOnly: true);
            // Properties not created here stay null, which is why Update checks position and tilt
            // before writing them.
            if (native) {
                state = new SOLNOTECProperty<string>(this, pnState, viewOnly: true);
                if (hasPosition)
                    position = new SOLNOTECProperty<long>(this, pnPosition, viewOnly: true);
                // Tilt support is taken from the device given at construction; later reports do
                // not add or remove the property.
                if (device.hasTilt)
                    tilt = new SOLNOTECProperty<long>(this, pnTilt, viewOnly: true);
            } else {
                // Non-native shades show their state through the tile texts that Update fills in.
                establishPropertiesMain();
            }

            // Commands
            addCommand(cOpen, () => paired.setOpen());
            addCommand(cClose, () => paired.setClose());
            addCommand(cStop, () => paired.setStop());
            // SetPosition takes 0 to 100 and hands on a fraction, e.g. 40 becomes 0.4.
            if (hasPosition)
                addCommand(cSetPosition, true, f => paired.setPosition(f / 100.0));
            if (device.hasTilt) {
                addCommand(cTiltOpen, () => paired.setTiltOpen());
                addCommand(cTiltClose, () => paired.setTiltClose());
                addCommand(cSetTilt, true, f => paired.setTiltPosition(f / 100.0));
            }
        }

        private SOLNOTECCoverDevice paired {
            get { return _coverDevice; }
            set { _coverDevice = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedShade:{paired.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"CPLLCSDKPairedShade:updateDevice: {paired.Name}");

            // The cast needs a cover device; any other type throws InvalidCastException.
            paired = (SOLNOTECCoverDevice)device;

        }

        public override void Link() {

            onConsole?.Invoke($"CPLLCSDKPairedShade: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            // Publishes the first state right after linking.
            Update();

        }

        /// <summary>
        /// Publishes the device's state; the host is told only of values that changed.
        /// </summary>
        public override void Update() {

            available.Value = paired.isAvailable;
            // The device gives 0 to 1; Math.Round rounds halves to even, so 0.125 gives 12.5 and
            // then 12.
            long level = (long)Math.Round(paired.position * 100.0);
            long angle = (long)Math.Round(paired.tilt * 100.0);

            if (native) {
                state.Value = paired.state.ToString();
                if (position != null)
                    position.Value = level;
                if (tilt != null)
                    tilt.Value = angle;
                // Native shades return here, so the tile texts are never written for them.
                return;
            }

            SetPropertyValue(CPLLCSDKProperties.pnUITitle, paired.Name);
            // While unavailable the subtitle shows "unavailable" instead of the state name.
            SetPropertyValue(CPLLCSDKProperties.pnUISubTitle, paired.isAvailable ? paired.state.ToString() : "unavailable");
            // E.g. position 40 and tilt 25 give "position 40 tilt 25"; without position it is "
            // tilt 25", with a leading space.
            SetPropertyValue(CPLLCSDKProperties.pnUISubText1, (hasPosition ? $"position {level}" : string.Empty) + (paired.hasTilt ? $" tilt {angle}" : string.Empty));

        }

        public override void onIsLicensed() {
            // Reached through licenseStateChanged, which calls it only when the state changes.
            licensed.Value = true;
        }

        public override void onLicenseExpired() {
            licensed.Value = false;
        }

        private void addCommand(string name, Action action) {
            // Commands without a value ignore the number passed to the wrapper.
            addCommand(name, false, f => action());
        }

        /// <summary>
        /// With withValue the command takes the parameter "value", 0 to 100, handed to action.
        /// </summary>
        private void addCommand(string name, bool withValue, Action<long> action) {
            SOLNOTECAction command = new SOLNOTECAction(this, name) { onConsole = onConsole, onException = onException };
            if (withValue)
                command.AddParameter<long>(SOLNOTECAction.cValue);
            // The value is read from formats by the name "value"; for commands without that
            // parameter the wrapper discards it.
            command.onExecuted = (value, formats) => action(SOLNOTECAction.getLong(formats, SOLNOTECAction.cValue));
            // Registering a name again replaces the earlier command in Actions.
            Actions[name] = command;
            command.Create();
        }

    }

}
