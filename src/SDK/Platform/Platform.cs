/*
 * Adapts SOLNOTEC device objects to the Crestron driver platform. SOLNOTECRelayAsLight presents a
 * relay as a non-dimmable light: it copies the relay's state in sync and forwards commands to it.
 * Each CPLLCSDKPaired class wraps one device in a platform extension. Its constructor fills
 * Settings for the tile UI, creates a matching device extension, registers attributes with
 * ApplyConfigurationItems as the callback, and then registers properties. When an apply leaves
 * eDict empty, the extension reads its attributes back, builds actions and events and initializes;
 * then the definition-changed event is raised and onEnd runs.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Definition.Features;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform {
    /// <summary>
    /// A relay shown as an on/off light. The light holds its own copies of the relay's state.
    /// Commands go straight to the relay, and the copies change only when sync runs.
    /// </summary>
    public class SOLNOTECRelayAsLight : SOLNOTECLightDevice {

        private SOLNOTECRelayDevice _relay;

        /// <summary>
        /// Identity and polling settings are copied once here; later, sync refreshes only the name
        /// and state. sync runs last, so the light starts with the relay's current name and state.
        /// </summary>
        public SOLNOTECRelayAsLight(SOLNOTECRelayDevice relay) {

            Relay = relay;

            ID = relay.ID;
            Name = relay.Name;
            Manufacturer = relay.Manufacturer;
            Model = relay.Model;
            SerialNumber = relay.SerialNumber;
            Address = relay.Address;

            hasPolling = relay.hasPolling;
            pollingSeconds = relay.pollingSeconds;
            pollingMin = relay.pollingMin;
            pollingMax = relay.pollingMax;

            isDimmable = false;

            isInitialized = true;

            onConsole = relay.onConsole;

            sync();

        }

        public SOLNOTECRelayDevice Relay {
            get { return _relay; }
            private set { _relay = value; }
        }

        /// <summary>
        /// Pulls name, on state and availability from the relay and derives the level I: on gives
        /// 1, off gives 0.
        /// </summary>
        public void sync() {

            onConsole?.Invoke($"pairedRelayAsLight::sync => {Relay.Name} => {Relay.isOn}");

            Name = Relay.Name;

            isOn = Relay.isOn;
            isAvailable = Relay.isAvailable;

            I = (Relay.isOn ? 1 : 0);

        }

        public override void setOn() {

            onConsole?.Invoke($"pairedRelayAsLight: setOn {Name}");

            // Forwarded to the relay; isOn here stays as it was until sync reads the relay again.
            Relay.setOn();

        }

        public override void setOff() {

            onConsole?.Invoke($"pairedRelayAsLight: setOff {Name}");

            Relay.setOff();

        }

        public override void setI() {

            onConsole?.Invoke($"pairedRelayAsLight: setI {Name} => {I}");

            if (I > 0) {
                Relay.setOn();
            } else
                Relay.setOff();

        }

        /// <summary>
        /// Polling is delegated to the relay; this light's copies change only when sync is called
        /// afterwards.
        /// </summary>
        public override void pollingUpdate() {

            onConsole?.Invoke($"pairedRelayAsLight: pollingUpdate {Name}");

            Relay.pollingUpdate();
        }
    }

    /// <summary>
    /// Wraps an appliance device as a sensor-category extension with actions and events but no
    /// polling settings.
    /// </summary>
    public class CPLLCSDKPairedAppliance : CPLLCSDKPlatformExtension {

        private SOLNOTECApplianceDevice _applianceDevice;
        private CPLLCSDKDeviceAppliance _applianceExtension;

        /// <summary>
        /// Called with this wrapper at the end of an apply that leaves eDict empty, after onEnd has
        /// run.
        /// </summary>
        public Action<CPLLCSDKPairedAppliance> onApplied;

        public CPLLCSDKPairedAppliance(CPLLCSDKPlatform owner, SOLNOTECApplianceDevice device, bool testing = false) : base(owner, device.ID) {

            // Device
            this.Device = device;
            paired = device;

            // Bases
            Base = this;
            // Base and Entity both point at this wrapper; Base is what the extension below is
            // built on.
            Entity = this;

            // Bases Calls
            disposeWrapper = () => extension?.Dispose();

            _module = $"CPLLCSDKPairedAppliance";
            isTesting = testing;
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Sensor;

            // Properties: Common
            Settings.isDevice = true;
            // The tile title is the device name as it stood at construction; Link later refreshes
            // _name from the device.
            Settings.uiTitle = device.Name;

            // SOLNOTECDeviceUI prompts
            Settings.promptScreen = true;
            Settings.promptFields = true;

            // SOLNOTECDeviceUI default
            Settings.defRoom = true;

            // Capabilities
            Settings.hasActions = true;
            Settings.hasEvents = true;

            // Commands
            extension = new CPLLCSDKDeviceAppliance(Base, paired);

            // Configuration: Attributes
            extension.establishAttributes(ApplyConfigurationItems);         // first

            // Capabilities: Properties
            extension.establishProperties();                                // last
        }

        private SOLNOTECApplianceDevice paired {
            get { return _applianceDevice; }
            set { _applianceDevice = value; }
        }

        private CPLLCSDKDeviceAppliance extension {
            get { return _applianceExtension; }
            set { _applianceExtension = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedAppliance:{paired.Name}";
        }

        /// <summary>
        /// Replaces the device reference. A device that is not a SOLNOTECApplianceDevice makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"solnotecPairedAppliance:updateDevice: {paired.Name}");

            paired = (SOLNOTECApplianceDevice)device;

        }

        public override void Link() {

            onConsole?.Invoke($"CPLLCSDKPairedAppliance: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            // The callbacks are handed over before extension.Link, so logging and errors from
            // linking already flow through this wrapper.
            extension.onConsole = toConsole;
            extension.onException = onException;
            extension.Link();
        }

        /// <summary>
        /// The reconnect step returns null without applying. Otherwise the base applies the values,
        /// and only when eDict is empty is the extension finished. The order is: attributes read
        /// back, actions and events built, initialization run, definition-changed event raised,
        /// onEnd called, and onApplied notified.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"CPLLCSDKPairedAppliance:{paired.Name}: {action}:{stepId}");

            // Link done
            if (stepId == Definitions.Step.RECONNECT) {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0) {
                extension.RetrieveAttributes();
                extension.establishActions();
                extension.establishEvents();
                extension.handleInitialization();

                RaiseDefinitionChangedEvent();

                onEnd();

                onApplied?.Invoke(this);
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Update, onInitialize and onUpdate each forward to the extension's update,
        /// updateUIInitialize and updateUI respectively.
        /// </summary>
        public override void Update() {

            extension.update();

        }

        public override void onInitialize() {
            extension.updateUIInitialize();
        }

        public override void onUpdate() {
            extension.updateUI();
        }

        /// <summary>
        /// Returns the extension's answer for the named alert, logging the name first.
        /// </summary>
        public bool alert(string name) {

            onConsole?.Invoke($"CPLLCSDKPairedAppliance:{paired.Name}: alert {name}");

            return extension.alert(name);

        }

    }

    /// <summary>
    /// Wraps a relay device as a read-only contact in the sensor category.
    /// </summary>
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension {

        private SOLNOTECRelayDevice _relayDevice;
        private CPLLCSDKDeviceRelay _relayExtension;

        /// <summary>
        /// A read-only contact: closed shows NO with the closed-contact icon, open YES with the
        /// open-contact icon.
        /// </summary>
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID) {

            // Device
            this.Device = device;
            paired = device;

            // Bases
            Base = this;
            Entity = this;

            // Bases Calls
            disposeWrapper = () => extension?.Dispose();

            _module = $"CPLLCSDKPairedBinarySensor";
            isTesting = testing;
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Sensor;

            // Properties: Common
            Settings.ui = FeedbackOperations.BUTTON;
            Settings.isDevice = true;

            // SOLNOTECDeviceUI capabilities
            Settings.coverType = TileOperations.STANDARD;
            Settings.uiTitle = TileOperations.CONTACT;
            Settings.iconClose = IconOperations.CONTACT_CLOSED;
            Settings.textClose = TileOperations.NO;
            Settings.iconOpen = IconOperations.CONTACT_OPEN;
            Settings.textOpen = TileOperations.YES;

            // SOLNOTECDeviceUI prompts
            Settings.promptScreen = true;
            Settings.promptFields = true;
            // The polling prompt appears only for relays that poll.
            Settings.promptPolling = device.hasPolling;
            Settings.promptIcons = true;

            // SOLNOTECDeviceUI default
            Settings.defRoom = true;

            // Commands
            extension = new CPLLCSDKDeviceRelay(Base, paired);

            // Configuration: Attributes
            extension.establishAttributes(ApplyConfigurationItems);         // first

            // Capabilities: Properties
            extension.establishProperties();                                // last
        }

        private SOLNOTECRelayDevice paired {
            get { return _relayDevice; }
            set { _relayDevice = value; }
        }

        private CPLLCSDKDeviceRelay extension {
            get { return _relayExtension; }
            set { _relayExtension = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedContactSensor:{paired.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"solnotecPairedBinarySensor:updateDevice: {paired.Name}");

            paired = (SOLNOTECRelayDevice)device;

        }

        public override void Link() {

            onConsole?.Invoke($"solnotecPairedBinarySensor: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            extension.onConsole = toConsole;
            extension.onException = onException;
            extension.Link();

        }

        /// <summary>
        /// Unlike the appliance, this runs the extension's update before the definition-changed
        /// event. A polling relay is also polled once right after onEnd, so the contact shows a
        /// fresh state after configuration.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"solnotecPairedBinarySensor:{paired.Name}: {action}:{stepId}");

            // Link done
            if (stepId == Definitions.Step.RECONNECT) {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0) {
                extension.RetrieveAttributes();
                extension.establishActions();
                extension.establishEvents();
                extension.handleInitialization();
                extension.update();

                RaiseDefinitionChangedEvent();

                onEnd();

                if (paired.hasPolling) {
                    paired.pollingUpdate();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        public override void Update() {

            extension.update();

        }

        public override void onInitialize() {
            extension.updateUIInitialize();
        }

        public override void onUpdate() {
            extension.updateUI();
        }

    }

    /// <summary>
    /// Wraps a button device as a sensor-category tile. Almost every prompt is off, click and
    /// tile-only are on by default, and triggering raises the button's event.
    /// </summary>
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension {

        private SOLNOTECButtonDevice _buttonDevice;
        private CPLLCSDKDeviceButton _buttonExtension;

        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID) {

            // Device
            this.Device = device;
            paired = device;

            // Bases
            Base = this;
            Entity = this;

            // Bases Calls
            disposeWrapper = disposeInternal;

            _module = $"CPLLCSDKPairedButton";
            isTesting = testing;
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Sensor;

            // Properties: Common
            Settings.ui = SOLNOTECDefsDevice.KIND_DRY_CONTACT;
            Settings.isDevice = true;

            // SOLNOTECDeviceUI capabilities
            Settings.coverType = string.IsNullOrEmpty(Settings.coverType) ? SOLNOTECDefsDevice.KIND_DRY_CONTACT : Settings.coverType;
            // Above, an empty coverType was given the dry-contact kind; textClose repeats
            // whichever kind coverType ended up with.
            Settings.textClose = Settings.coverType;

            // SOLNOTECDeviceUI prompts
            Settings.promptScreen = true;
            Settings.promptClick = false;
            Settings.promptFields = false;
            Settings.promptPin = false;
            Settings.promptAuto = false;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = false;

            // SOLNOTECDeviceUI default
            Settings.defClick = true;
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;
            Settings.defAuto = "05.00";

            // Capabilities
            Settings.hasActions = true;
            Settings.hasEvents = true;
            Settings.hasClick = true;
            Settings.hasTileOnly = true;
            Settings.hasPin = false;

            // Commands
            extension = new CPLLCSDKDeviceButton(Base, paired);

            // Configuration: Attributes
            extension.establishAttributes(ApplyConfigurationItems);         // first

            // Capabilities: Properties
            extension.establishProperties();                                // last
        }
        private SOLNOTECButtonDevice paired {
            get { return _buttonDevice; }
            set { _buttonDevice = value; }
        }

        private CPLLCSDKDeviceButton extension {
            get { return _buttonExtension; }
            set { _buttonExtension = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedButton:{paired.Name}";
        }

        /// <summary>
        /// A device other than a SOLNOTECButtonDevice makes the cast throw InvalidCastException.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"solnotecPairedShade:updateDevice: {paired.Name}");

            paired = (SOLNOTECButtonDevice)device;

        }

        public override void Link() {

            onConsole?.Invoke($"CPLLCSDKPairedButton: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            extension.onConsole = toConsole;
            extension.onException = onException;
            extension.Link();

        }

        /// <summary>
        /// The user name is only logged; the extension raises the button's event.
        /// </summary>
        public override void Trigger(string user) {

            onConsole?.Invoke($"solnotecPairedButton:trigger: {paired.Name} => {user}");

            extension.triggerEvent();

        }

        /// <summary>
        /// Same finishing sequence as the appliance, with one poll afterwards when the button
        /// device polls.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"CPLLCSDKPairedButton:{paired.Name}: {action}:{stepId}");

            // Link done
            if (stepId == Definitions.Step.RECONNECT) {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0) {
                extension.RetrieveAttributes();
                extension.establishActions();
                extension.establishEvents();
                extension.handleInitialization();

                RaiseDefinitionChangedEvent();

                onEnd();

                if (paired.hasPolling) {
                    paired.pollingUpdate();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// There is no Update override here, unlike the sensor, appliance and cover wrappers; only
        /// the UI refreshes are forwarded.
        /// </summary>
        public override void onInitialize() {
            extension.updateUIInitialize();
        }

        public override void onUpdate() {
            extension.updateUI();
        }

        /// <summary>
        /// Set as disposeWrapper; it disposes the extension only when one was created.
        /// </summary>
        private void disposeInternal() {
            extension?.Dispose();
        }

    }

    /// <summary>
    /// Wraps a device holding a list of buttons, either independent or interlocked, and passes
    /// button presses between the extension and the device.
    /// </summary>
    public class CPLLCSDKPairedButtonList : CPLLCSDKPlatformExtension {

        private SOLNOTECListButtonsDevice _listDevice;
        private CPLLCSDKDeviceButtonList _listExtension;

        /// <summary>
        /// Shorthand for a plain, non-interlocked list of 10 dry-contact buttons without labels.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, bool testing = false) : this(owner, device, SOLNOTECDefsDevice.KIND_DRY_CONTACT, null, null, 10, testing) {
        }

        /// <summary>
        /// number buttons of the kind, the first labelled by names when given. With a mode (empty
        /// for none yet) the list is interlocked (CPLLCSDKDeviceListInterlock) and mode is its
        /// current one.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, string kind, string[] names, string mode, int number, bool testing) : base(owner, device.ID) {

            // Device
            this.Device = device;
            // mode decides the extension type further down. null builds a plain
            // CPLLCSDKDeviceButtonList; any other value, even an empty string, builds a
            // CPLLCSDKDeviceListInterlock.
            paired = device;

            // Bases
            Base = this;
            Entity = this;

            // Bases Calls
            disposeWrapper = () => extension?.Dispose();

            _module = $"CPLLCSDKPairedButtonList";
            isTesting = testing;
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Sensor;

            // Properties: Common
            Settings.ui = SOLNOTECDefsDevice.KIND_DRY_CONTACT;
            Settings.isDevice = true;
            // The requested kind goes into coverType, while ui stays dry-contact for every list.
            Settings.coverType = kind;
            Settings.uiTitle = device.Name;

            // SOLNOTECDeviceUI prompts
            Settings.promptScreen = true;

            // SOLNOTECDeviceUI default
            Settings.defRoom = true;

            // Capabilities
            Settings.hasActions = true;
            Settings.hasEvents = true;

            // Commands
            extension = mode == null ? new CPLLCSDKDeviceButtonList(Base, paired, kind, number) : new CPLLCSDKDeviceListInterlock(Base, paired, kind, number);

            // Configuration: Attributes
            extension.establishAttributes(ApplyConfigurationItems);         // first

            // Capabilities: Properties
            extension.establishProperties();                                // last

            // Labels are applied only after properties exist, and a null names array gives no
            // iterations. For example, names {"A","B"} on 10 buttons labels buttons 0 and 1 and
            // leaves eight unlabelled. For an interlocked list, setMode then stores the current
            // mode; for a plain list the as-cast gives null and nothing happens.
            for (int i = 0; i < (names?.Length ?? 0); i++) {
                extension.setLabel(i, names[i]);
            }
            (extension as CPLLCSDKDeviceListInterlock)?.setMode(mode);
        }

        private SOLNOTECListButtonsDevice paired {
            get { return _listDevice; }
            set { _listDevice = value; }
        }

        /// <summary>
        /// Typed as the plain list so one field holds either variant. The interlocked one is
        /// reached by casting, as when its mode is set.
        /// </summary>
        private CPLLCSDKDeviceButtonList extension {
            get { return _listExtension; }
            set { _listExtension = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedButtonList:{paired.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device) {
            onConsole?.Invoke($"solnotecPairedButtonList:updateDevice: {paired.Name}");
            paired = (SOLNOTECListButtonsDevice)device;
        }

        public override void Link() {

            onConsole?.Invoke($"CPLLCSDKPairedButtonList: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            extension.onConsole = toConsole;
            extension.onException = onException;
            // Hooked before extension.Link, so presses reported by the extension reach the device.
            extension.onButtonPressed = onButtonPressed;

            extension.Link();

        }

        /// <summary>
        /// Hands the device the pressed index together with the extension's values for that index.
        /// </summary>
        private void onButtonPressed(int index) {

            onConsole?.Invoke($"CPLLCSDKPairedButtonList: onButtonPressed {paired.Name} => {index}");

            paired.setPress(index, extension.getValues(index));

        }

        /// <summary>
        /// Presses a button by index from code, going through the extension.
        /// </summary>
        public void press(int index) {

            onConsole?.Invoke($"CPLLCSDKPairedButtonList: press {paired.Name} => {index}");

            extension.press(index);

        }

        /// <summary>
        /// Same finishing sequence as the other wrappers, with no follow-up update or poll.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"CPLLCSDKPairedButtonList:{paired.Name}: {action}:{stepId}");

            // Link done
            if (stepId == Definitions.Step.RECONNECT) {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0) {
                extension.RetrieveAttributes();
                extension.establishActions();
                extension.establishEvents();
                extension.handleInitialization();

                RaiseDefinitionChangedEvent();

                onEnd();
            }

            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize() {
            extension.updateUIInitialize();
        }

        public override void onUpdate() {
            extension.updateUI();
        }

    }

    /// <summary>
    /// Wraps a tri-state device as a shade-category tile with close, stop and open controls and an
    /// auto option.
    /// </summary>
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension {

        private SOLNOTECTriStateDevice _triStateDevice;
        private CPLLCSDKDeviceTriState _triStateExtension;

        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID) {

            // Device
            this.Device = device;
            this.paired = device;

            // Bases
            Base = this;
            Entity = this;

            // Bases Calls
            disposeWrapper = disposeInternal;

            _module = $"CPLLCSDKPairedCover";
            isTesting = testing;
            Settings.isTesting = testing;

            // Custom: Inspector
            UxCategory = DeviceUxCategory.Shade;

            // Properties: Common
            Settings.ui = SOLNOTECDefsDevice.KIND_COVER;
            Settings.isDevice = true;

            // SOLNOTECDeviceUI capabilities
            Settings.hasAuto = true;
            // Shade defaults: down icon to close, up icon to open. The curtain branch below
            // overrides the kind, title and icons.
            Settings.coverType = SOLNOTECDefsDevice.KIND_SHADE;
            Settings.uiTitle = $"Lower the Shade";
            Settings.iconClose = SOLNOTECDefsDevice.ICON_DOWN;
            Settings.textClose = SOLNOTECDefsDevice.TEXT_DOWN;
            Settings.uiClose = $"Lower the _kind_";
            Settings.uiCloseFeedback = $"Current '_kind_' is closed, click to open";
            Settings.uiClosing = $"The _kind_ is closing";
            Settings.hasClose = true;
            Settings.iconStop = SOLNOTECDefsDevice.ICON_STOP;
            Settings.textStop = SOLNOTECDefsDevice.TEXT_STOP;
            Settings.uiStop = $"Stop the _kind_";
            Settings.uiOpening = $"The _kind_ is opening";
            Settings.iconOpen = SOLNOTECDefsDevice.ICON_UP;
            Settings.textOpen = SOLNOTECDefsDevice.TEXT_UP;
            Settings.uiOpen = $"Lift the _kind_";
            Settings.uiOpenFeedback = $"Current '_kind_' is opened, click to close";
            Settings.hasOpen = true;

            // Only a SOLNOTECCoverDevice in the curtain category switches to the curtain kind and
            // left/right icons. Any other tri-state device, or a cover in another category, keeps
            // the shade settings, and the down/stop/up text labels stay in both cases.
            if ((device as SOLNOTECCoverDevice)?.Category == SOLNOTECCoverCat.curtain) {
                Settings.coverType = SOLNOTECDefsDevice.KIND_CURTAIN;
                Settings.uiTitle = $"Open/Close the Curtain";
                Settings.iconClose = SOLNOTECDefsDevice.ICON_LEFT;
                Settings.iconOpen = SOLNOTECDefsDevice.ICON_RIGHT;
            }

            // SOLNOTECDeviceUI prompts
            Settings.uiAutoMinutes = $"Auto Minutes";
            Settings.uiAutoSeconds = $"Auto Seconds";
            Settings.promptFields = true;
            Settings.promptAuto = true;
            Settings.promptAutoSeconds = true;
            // The stop prompt is shown only when the device reports it supports stop.
            Settings.promptStop = device.hasStop;
            Settings.promptIcons = true;

            // SOLNOTECDeviceUI default
            Settings.defAuto = "05.00";

            // Commands
            extension = new CPLLCSDKDeviceTriState(Base, paired);

            // Configuration: Attributes
            extension.establishAttributes(ApplyConfigurationItems);         // first

            // Capabilities: Properties
            extension.establishProperties();                                // last

        }
        private SOLNOTECTriStateDevice paired {
            get { return _triStateDevice; }
            set { _triStateDevice = value; }
        }

        private CPLLCSDKDeviceTriState extension {
            get { return _triStateExtension; }
            set { _triStateExtension = value; }
        }

        public override string ToString() {
            return $"CPLLCSDKPairedCover:{paired.Name}";
        }

        /// <summary>
        /// A device other than a SOLNOTECTriStateDevice makes the cast throw InvalidCastException.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"solnotecPairedShade:updateDevice: {paired.Name}");

            paired = (SOLNOTECTriStateDevice)device;

        }

        public override void Link() {

            onConsole?.Invoke($"CPLLCSDKPairedCover: link {paired.Name} => testing? { isTesting }");

            // Use the device name
            _name = paired.Name;

            extension.onConsole = toConsole;
            extension.onException = onException;
            extension.Link();

        }

        /// <summary>
        /// Same finishing sequence as the button wrapper, polling the device once afterwards when
        /// it polls.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"CPLLCSDKPairedCover:{paired.Name}: {action}:{stepId}");

            // Link done
            if (stepId == Definitions.Step.RECONNECT) {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0) {
                extension.RetrieveAttributes();
                extension.establishActions();
                extension.establishEvents();
                extension.handleInitialization();

                RaiseDefinitionChangedEvent();

                onEnd();

                if (paired.hasPolling) {
                    paired.pollingUpdate();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        public override void Update() {

            extension.update();

        }

        public override void onInitialize() {
            extension.updateUIInitialize();
        }

        public override void onUpdate() {
            extension.updateUI();
        }

        /// <summary>
        /// Set as disposeWrapper; it disposes the extension only when one was created.
        /// </summary>
        private void disposeInternal() {
            extension?.Dispose();
        }

    }

}
