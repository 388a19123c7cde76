/*
 * Presents an intercom device to the control system as a set of UI extension objects: screen, pin
 * code, title, status drop-down, paging and monitoring toggles, dial keypad and station list. The
 * constructor creates only the extensions that the settings and device flags call for. Link then
 * wires their console, exception and value-change callbacks to the handlers here. The establish
 * methods register attributes, properties, actions and events with the owner in turn. update and
 * updateUIInitialize copy device state into properties and controls inside batched updates, and
 * rebuild the UI markup when the station list reports a change. User changes come back through the
 * handlers, which write to the device object and call its set methods only when settings.isDevice
 * is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Owner;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Expose SOLNOTECIntercomDevice to the Control System via AV Framework entities.
    /// </summary>
    public class CPLLCSDKDeviceIntercom : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Config key for the monitor capability. establishAttributes declares it as a boolean, and
        /// RetrieveAttributes reads it back to call device.setCanMonitor.
        /// </summary>
        public const string ioCanMonitor = "canMonitor";

        #region Variables

        /// <summary>
        /// Backing field for onConsole. Link hands this raw field to every extension, so the
        /// extensions get the callback even when the onConsole getter would return null.
        /// </summary>
        Action<string> onConsoleAction;

        /// <summary>
        /// Displays console log messages for plugin development.
        /// </summary>
        public Action<string> onConsole
        {
            get
            {
                // The getter returns null only when an owner is set and its isTesting is false.
                // With no owner, or in testing mode, the ?? true fallback leads to returning the
                // stored callback.
                if (!(this.owner?.isTesting ?? true))
                    return null;
                return this.onConsoleAction;
            }
            set
            {
                this.onConsoleAction = value;
            }
        }

        /// <summary>
        /// Displays message when exception error occurs in plugin.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Called when the device adds attributes during property establishment.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// The wrapped device object. Handlers write allowPaging, allowMonitoring and status here,
        /// and updateDevice reads them back to drive the controls.
        /// </summary>
        internal SOLNOTECIntercomDevice device { get; set; }
        internal ICPLLCOwner owner { get; set; }
        /// <summary>
        /// Taken from owner.Settings in the constructor, so flags such as isDevice, hasEvents,
        /// hasPin and uiTitle are read from the owner's shared settings object.
        /// </summary>
        internal CPLLCSDKDeviceSettings settings { get; set; }
        /// <summary>
        /// If the constructor completes, uiScreen, uiPinCode, uiTitle and uiStations always exist,
        /// and several methods call them without null checks. The remaining extensions stay null
        /// unless the matching settings or device flag is set.
        /// </summary>
        CPLLCSDKExtensionUIScreen uiScreen;
        CPLLCSDKExtensionUIEnableDisable uiEnableDisable;
        CPLLCSDKExtensionUIPinCode uiPinCode;
        CPLLCSDKExtensionUITextDisplay uiTitle;
        CPLLCSDKExtensionUIDropDown uiStatus;
        CPLLCSDKExtensionUIToggleSwitch uiPaging;
        CPLLCSDKExtensionUIToggleSwitch uiMonitoring;
        CPLLCSDKExtensionUIKeypad uiDial;
        CPLLCSDKExtensionUITextDisplay uiDialDisplay;
        CPLLCSDKExtensionUIButton uiDialCall;
        CPLLCSDKExtensionUIListStations uiStations;
        /// <summary>
        /// These are set only in establishEvents, when settings.hasEvents is true and the matching
        /// toggle exists. Otherwise they stay null and update skips them.
        /// </summary>
        SOLNOTECChangeEvent eventPaging;
        SOLNOTECChangeEvent eventMonitoring;
        /// <summary>
        /// callLast holds the last call state seen by triggerEventCall. callChange starts true so
        /// that the first triggerEventCall only records a baseline and fires nothing.
        /// handleInitialization also clears it.
        /// </summary>
        SOLNOTECIntercomCall callLast;
        bool callChange = true;

        /// <summary>
        /// Text shown for each call state in the title display and the extension sub-text. A call
        /// state with no entry here makes getUIExtensionCall return an empty string.
        /// </summary>
        static readonly Dictionary<SOLNOTECIntercomCall, string> CPLLCSDKIntercomCallUIValues = new Dictionary<SOLNOTECIntercomCall, string>() {
            { SOLNOTECIntercomCall.idle , "Available" },
            { SOLNOTECIntercomCall.ringing, "Ringing" },
            { SOLNOTECIntercomCall.connected, "In Call" },
        };
        /// <summary>
        /// Status text for the drop-down. establishProperties passes the values as the choice list,
        /// and CPLLCSDKIntercomStatusUIValueLookup maps chosen text back to a status.
        /// </summary>
        static readonly Dictionary<SOLNOTECIntercomStatus, string> CPLLCSDKIntercomStatusUIValues = new Dictionary<SOLNOTECIntercomStatus, string>() {
            { SOLNOTECIntercomStatus.enabled , "Enabled" },
            { SOLNOTECIntercomStatus.pagingDisabled, "Page Disabled" },
            { SOLNOTECIntercomStatus.disabled, "Disabled" },
        };

        /// <summary>
        /// Toggle switches present on this device.
        /// </summary>
        IEnumerable<CPLLCSDKExtensionUIToggleSwitch> uiPagingMonitoring
        {
            get
            {
                // Yields only the toggles that exist, paging before monitoring, so Dispose can
                // loop without null checks. The sequence is empty when the device has neither.
                if (this.uiPaging != null)
                    yield return this.uiPaging;
                if (this.uiMonitoring != null)
                    yield return this.uiMonitoring;
            }
        }
        #endregion Variables

        #region System

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Device owner.</param>
        /// <param name="device">Base device.</param>
        public CPLLCSDKDeviceIntercom(ICPLLCOwner owner, SOLNOTECIntercomDevice device)
        {
            try
            {
                this.device = device;
                this.owner = owner;
                // From here on, settings refers to the same object as owner.Settings, so later
                // changes such as hasPin are visible to the owner.
                this.settings = owner.Settings;

                // Without this extension, Link forces normal mode through enableDisableUI(true).
                // Every later State read falls back to true through ?? true.
                if (settings.hasEnableDisable)
                    this.uiEnableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner, "Enable Disable", 0);
                this.uiScreen = new CPLLCSDKExtensionUIScreen(this.owner, this.device, this.settings, 10);
                this.uiPinCode = new CPLLCSDKExtensionUIPinCode(this.owner, this.device, this.settings, 20);
                this.uiTitle = new CPLLCSDKExtensionUITextDisplay(this.owner, "Title", 30, 1);
                this.uiStations = new CPLLCSDKExtensionUIListStations(this.owner, "Stations", 100);

                // Created only when the device reports status support. Its three choices are
                // assigned in establishProperties through setAvailable.
                if (device.hasStatus)
                    this.uiStatus = new CPLLCSDKExtensionUIDropDown(this.owner, "Status", 31, this.settings)
                    {
                        SequenceName = "CPLLCSDKIntercomStatus",
                        hasChoiceEvents = true,
                        hasSave = false
                    };

                if (device.hasPaging)
                    this.uiPaging = new CPLLCSDKExtensionUIToggleSwitch(this.owner, "Paging", 40, "On", "Off")
                    {
                        hasSequence = true,
                        hasSave = true,
                    };

                if (device.hasMonitoring)
                    this.uiMonitoring = new CPLLCSDKExtensionUIToggleSwitch(this.owner, "Monitoring", 41, "On", "Off")
                    {
                        hasSequence = true,
                        hasSave = true,
                    };

                // The keypad, display and Dial button are created together. Link and getUIMain
                // test only uiDial and then use the other two without null checks.
                if (device.hasDial)
                {
                    this.uiDial = new CPLLCSDKExtensionUIKeypad(this.owner, $"Dial", 50, "Call", "Ex. extension");
                    this.uiDialDisplay = new CPLLCSDKExtensionUITextDisplay(this.owner, $"Dial Display", 51, 1);
                    // This button's press is bound to doDial in Link. It is constructed with a
                    // null name argument, unlike the other extensions, which receive a label.
                    this.uiDialCall = new CPLLCSDKExtensionUIButton(this.owner, null, 52,
                        new CPLLCSDKUIXButton()
                        {
                            text = "Dial",
                            uiText = "Dial",
                            icon = "icDial",
                            active = true,
                            hasAction = true,
                            noAttributes = true,
                        })
                    {
                        hasSequence = false,
                        hasEvent = false
                    };
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device?.Name}(): Constructor Failure: ", ex);
            }
        }

        /// <summary>
        /// Called when disposing of device.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.Dispose()");

            // Each null-conditional call skips an extension the constructor never created. The two
            // toggles are released through uiPagingMonitoring.
            this.uiEnableDisable?.Dispose();
            this.uiScreen?.Dispose();
            this.uiPinCode?.Dispose();
            this.uiTitle?.Dispose();
            this.uiStatus?.Dispose();
            foreach (var item in this.uiPagingMonitoring)
                item.Dispose();
            this.uiDial?.Dispose();
            this.uiDialDisplay?.Dispose();
            this.uiDialCall?.Dispose();
            this.uiStations?.Dispose();
        }

        /// <summary>
        /// Called when linking device to bridge.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.Link() Testing: {this.settings.isTesting}");

                // When the enable/disable control exists, its value changes drive enableDisableUI
                // through valueChangeEnableDisable.
                if (this.uiEnableDisable != null)
                {
                    this.uiEnableDisable.onConsole = this.onConsoleAction;
                    this.uiEnableDisable.onException += this.onException;
                    this.uiEnableDisable.onValueChanged += this.valueChangeEnableDisable;
                }
                else this.enableDisableUI(true);

                this.uiScreen.onConsole = this.onConsoleAction;
                this.uiScreen.onException += this.onException;

                this.uiTitle.onConsole = this.onConsoleAction;
                this.uiTitle.onException += this.onException;

                this.uiPinCode.onConsole = this.onConsoleAction;
                this.uiPinCode.onException += this.onException;
                // The pin code's Link runs after its console and exception callbacks are set. Its
                // lock and unlock events keep settings.hasPin in step with hasPinCode.
                this.uiPinCode.Link(this.settings.isTesting);
                this.uiPinCode.onPinLocked += this.uiPinLocked;
                this.uiPinCode.onPinUnLocked += this.uiPinUnlocked;

                this.uiStations.onConsole = this.onConsoleAction;
                this.uiStations.onException = onException;
                // The station list learns whether dialing is supported. Its call and dial requests
                // are routed to deviceSetCall and deviceSetDial, which pass them to the device
                // only in device mode.
                this.uiStations.hasDial = this.device.hasDial;
                this.uiStations.onCall = this.deviceSetCall;
                this.uiStations.onDial = this.deviceSetDial;
                this.uiStations.Link(this.settings.isTesting);

                if (this.uiStatus != null)
                {
                    this.uiStatus.onConsole = this.onConsoleAction;
                    this.uiStatus.onException = this.onException;
                    this.uiStatus.onValueChanged = this.valueChangeStatus;
                }

                // Both toggles share deviceLinkUI, which returns at once when a toggle was not
                // created.
                this.deviceLinkUI(this.uiPaging, this.valueChangePaging);
                this.deviceLinkUI(this.uiMonitoring, this.valueChangeMonitoring);

                if (this.uiDial != null)
                {
                    this.uiDial.onConsole = this.onConsoleAction;
                    this.uiDial.onException += this.onException;
                    this.uiDial.onValueChanged = this.valueChangeDial;

                    this.uiDialDisplay.onConsole = this.onConsoleAction;
                    this.uiDialDisplay.onException += this.onException;

                    this.uiDialCall.onConsole = this.onConsoleAction;
                    this.uiDialCall.onException += this.onException;
                    this.uiDialCall.onButtonPressed = this.doDial;
                }

                // updateUIInitialize sets owner.isInitialized at its end, so the updateUI call
                // that follows does not run the initialization a second time.
                this.updateUIInitialize();
                this.updateUI();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}: Failure Link(): ", ex);
            }
        }
        void deviceLinkUI(CPLLCSDKExtensionUIToggleSwitch ui, Action<bool> handler)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.deviceLinkUI()");

            // A missing toggle is skipped, so callers can pass either field without checking it
            // first.
            if (ui == null)
                return;

            ui.onConsole = this.onConsoleAction;
            ui.onException += this.onException;
            ui.onValueChanged += handler;
        }

        /// <summary>
        /// Lookup intercom status given lookup value.
        /// </summary>
        /// <param name="lookup"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        static bool CPLLCSDKIntercomStatusUIValueLookup(string lookup, out SOLNOTECIntercomStatus result)
        {
            // Linear, case-insensitive search by display text over the three entries. For example,
            // "page disabled" matches the value "Page Disabled" and yields pagingDisabled.
            foreach (var item in CPLLCSDKIntercomStatusUIValues)
                if (string.Equals(item.Value, lookup, StringComparison.OrdinalIgnoreCase))
                {
                    result = item.Key;
                    return true;
                }

            // On no match, result defaults to enabled and false is returned. valueChangeStatus
            // then ignores the change.
            result = SOLNOTECIntercomStatus.enabled;
            return false;
        }

        /// <summary>
        /// Called when license state changes.
        /// </summary>
        /// <param name="state"></param>
        public void licenseStateChanged(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.licenseStateChanged() State: {state}");

            // Availability requires both a true license state and an available device. For
            // example, state false with the device available gives false. The cast assumes the
            // pnIsAvailable entry created in establishProperties.
            var isAvailable = (state && this.device.isAvailable) ? true : false;
            ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCSDKProperties.pnIsAvailable]).Value = isAvailable;
        }


        #endregion System
        #region Implementation ICPLLCDevice

        /// <summary>
        /// Called when declaring entity attributes.
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishAttributes() Testing: {this.owner.isTesting}");

                // Attribute declarations are bracketed by beginExtension and endExtension.
                // Everything declared in between, including whatever the addAttributes callback
                // adds, is applied through func at endExtension.
                this.owner.beginExtension(true);

                this.uiScreen.establishAttributes();
                this.uiPinCode.establishAttributes();
                // Declares the canMonitor boolean that RetrieveAttributes reads with
                // config.getBool.
                this.owner.config.addBoolean(ioCanMonitor, "", "Can monitor for baby monitor call.", false, false, false);

                this.uiPaging?.establishAttributes(false);
                // Both toggles are declared with false as their argument, and only when they were
                // created.
                this.uiMonitoring?.establishAttributes(false);
                this.uiEnableDisable?.establishAttributes();

                this.addAttributes?.Invoke();

                this.owner.endExtension(func);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}: Failure establishAttributes(): ", ex);
            }
        }

        /// <summary>
        /// Called during initialization to retrieve entity property values and notify attributes that have changed.
        /// </summary>
        public void RetrieveAttributes()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.RetrieveAttributes()");

            this.uiPinCode?.retrieveAttributes();
            // hasPin is read after the pin code attributes are retrieved, and becomes false when
            // there is no pin code extension. getUIMain uses it for the header.
            this.settings.hasPin = this.uiPinCode?.hasPinCode ?? false;

            this.uiScreen?.retrieveAttributes();
            this.device.setCanMonitor(this.owner.config.getBool(ioCanMonitor));
            // The stored canMonitor value goes to the device first. The station list then copies
            // the device's resulting canMonitor value rather than the raw config value.
            this.uiStations.canMonitor = this.device.canMonitor;

            if (this.uiPaging != null)
            {
                this.uiPaging.retrieveAttributes();
                // Stored toggle values become the device's allow flags. When isDevice is true,
                // handleInitialization later pushes these same flags to the hardware.
                this.device.allowPaging = this.uiPaging.Value;
            }
            if (this.uiMonitoring != null)
            {
                this.uiMonitoring.retrieveAttributes();
                this.device.allowMonitoring = this.uiMonitoring.Value;
            }

            // The change events are reset after the stored toggle values have been applied to the
            // device.
            this.eventPaging?.Reset();
            this.eventMonitoring?.Reset();

            this.uiStations.setStations(this.device.stations);

            this.uiEnableDisable?.retrieveAttributes();
            // Restores normal or service mode from the stored enable/disable state, or normal mode
            // when there is no such control.
            this.enableDisableUI(this.uiEnableDisable?.State ?? true);
        }

        /// <summary>
        /// Called for property definition.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishProperties()");

                // The owner's base UI and main properties are established before this device's own
                // properties and the extension properties.
                this.owner.Base.establishPropertiesUI();
                this.owner.Base.establishPropertiesMain();

                // pnIsAvailable is recreated on every call, starting at true. updateDevice,
                // updateUI and licenseStateChanged overwrite it later.
                this.owner.Properties[CPLLCSDKProperties.pnIsAvailable] = new SOLNOTECProperty<bool>(this.owner, CPLLCSDKProperties.pnIsAvailable, null, null, null, null, false, true, false, null, null, null, null, null)
                {
                    Value = true
                };

                this.uiEnableDisable?.establishProperties();
                this.uiPinCode?.establishProperties();
                this.uiTitle.establishProperties();

                // The three status texts are set as choices before the drop-down establishes its
                // properties.
                this.uiStatus?.setAvailable(CPLLCSDKIntercomStatusUIValues.Values);
                this.uiStatus?.establishProperties();

                this.uiPaging?.establishProperties();
                this.uiMonitoring?.establishProperties();

                this.uiDial?.establishProperties();
                this.uiDialDisplay?.establishProperties();
                this.uiDialCall?.establishProperties();

                this.uiStations.establishProperties();
                // The station list is filled right after its properties exist, from the device's
                // current stations.
                this.uiStations.setStations(this.device.stations);

                // Both flags are seeded from the current call state. Because establishPropertyBool
                // keeps an existing property, a repeat call does not reset them.
                this.establishPropertyBool("PropertyIsRinging", "On when device is ringing.", this.device.call == SOLNOTECIntercomCall.ringing);
                this.establishPropertyBool("PropertyIsInCall", "On when in call. Can be pressed to terminate call.", this.device.call == SOLNOTECIntercomCall.connected);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}: Failure establishProperties(): ", ex);
            }
        }

        /// <summary>
        /// Define boolean property.
        /// </summary>
        /// <param name="name">Name property.</param>
        /// <param name="description">Description of property.</param>
        /// <param name="value">Initial value of property.</param>
        void establishPropertyBool(string name, string description, bool value)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishPropertyBool()");

            // An already registered name returns early, so the initial value passed in is ignored
            // in that case.
            if (this.owner.Properties.ContainsKey(name))
                return;

            this.owner.Properties[name] = new SOLNOTECProperty<bool>(this.owner, name, null, null, null, null, true, false, false, null, null, null, null, description)
            {
                Value = value
            };
        }

        /// <summary>
        /// Update property to value if existing.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void updatePropertyBool(string name, bool value)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updatePropertyBool()");

            // A property that was never established is skipped silently. Otherwise the value is
            // written only when it differs.
            if (this.owner.Properties.ContainsKey(name) == false)
                return;

            var property = (SOLNOTECProperty<bool>)this.owner.Properties[name];
            if (property.Value != value)
                property.Value = value;
        }

        /// <summary>
        /// Called for action definition.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishActions()");

            // uiScreen, uiTitle and uiDialDisplay register no actions here. The others do so only
            // when they were created.
            this.uiEnableDisable?.establishActions();
            this.uiPinCode?.establishActions();
            this.uiStatus?.establishActions();
            this.uiPaging?.establishActions();
            this.uiMonitoring?.establishActions();
            this.uiDial?.establishActions();
            this.uiDialCall?.establishActions();
            this.uiStations.establishActions();
        }

        /// <summary>
        /// Called for event definition.
        /// </summary>
        public void establishEvents()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishEvents()");

                this.uiEnableDisable?.establishEvents();
                this.uiPinCode?.establishEvents();

                // Every intercom event name is removed first, so re-running this method leaves no
                // stale events. When hasEvents is false, they stay removed.
                var names = new string[] {
                    "EventIntercomRinging",
                    "EventIntercomConnected",
                    "EventIntercomIdle",
                    "EventIntercomPagingOn", "EventIntercomPagingOff",
                    "EventIntercomMonitoringOn", "EventIntercomMonitoringOff",
                };
                foreach (var name in names)
                    SOLNOTECEvent.Remove(this.owner, name);
                // Cleared before the hasEvents check, so update stops feeding change events when
                // events are turned off.
                this.eventPaging = null;
                this.eventMonitoring = null;
                if (this.settings.hasEvents == false)
                    return;
                this.uiStatus?.establishEvents();
                // These three names must match the names triggerEventCall picks from the call
                // state.
                this.owner.Events["EventIntercomRinging"] = new SOLNOTECEvent(this.owner, "EventIntercomRinging", "Ringing", true);
                this.owner.Events["EventIntercomConnected"] = new SOLNOTECEvent(this.owner, "EventIntercomConnected", "In Call", true);
                this.owner.Events["EventIntercomIdle"] = new SOLNOTECEvent(this.owner, "EventIntercomIdle", "Available", true);
                if (this.uiPaging != null)
                    this.eventPaging = this.establishEventsOnOff("EventIntercomPaging", "Paging");
                if (this.uiMonitoring != null)
                    this.eventMonitoring = this.establishEventsOnOff("EventIntercomMonitoring", "Monitoring");
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}: Failure establishEvents(): ", ex);
            }
        }

        SOLNOTECChangeEvent establishEventsOnOff(string prefix, string label)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.establishEventsOnOff()");

            // For example, prefix "EventIntercomPaging" with label "Paging" gives
            // EventIntercomPagingOn, "Paging Enabled", and EventIntercomPagingOff, "Paging
            // Disabled". These match the names removed in establishEvents.
            return new SOLNOTECChangeEvent(this.owner, $"{prefix}On", $"{label} Enabled", $"{prefix}Off", $"{label} Disabled")
            {
                onConsole = this.onConsoleAction,
                onException = this.onException,
            };
        }

        /// <summary>
        /// Called when call state changes to announce event.
        /// </summary>
        void triggerEventCall()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.triggerEventCall() Call: {this.callLast} => {this.device.call}");

            // The first call while callChange is set only records the baseline state and fires no
            // event.
            if (this.callChange)
            {
                this.callChange = false;
                this.callLast = this.device.call;
                return;
            }
            // An unchanged state fires nothing. For example, two updates in a row while ringing
            // trigger Ringing once.
            if (this.device.call == this.callLast)
                return;
            this.callLast = this.device.call;
            // Any state other than ringing or connected maps to the Idle event.
            var eventName = this.device.call == SOLNOTECIntercomCall.ringing ?
                "EventIntercomRinging" :
                (this.device.call == SOLNOTECIntercomCall.connected ?
                    "EventIntercomConnected" : "EventIntercomIdle");
            // The Events dictionary lacks these names when hasEvents is false, so the trigger is
            // skipped.
            if (this.owner.Events.ContainsKey(eventName))
                this.owner.Events[eventName].Trigger();
        }

        /// <summary>
        /// Called after device is last through handle initialization.
        /// </summary>
        public void handleInitialization()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.handleInitialization() device: {this.settings.isDevice}");

            // In device mode, the allow flags loaded by RetrieveAttributes are sent to the
            // hardware, but only for features that have a toggle.
            if (this.settings.isDevice)
            {
                if (this.uiPaging != null)
                    this.device.setAllowPaging(this.device.allowPaging);
                if (this.uiMonitoring != null)
                    this.device.setAllowMonitoring(this.device.allowMonitoring);
            }

            // Takes the current call as the baseline and clears callChange, so the update below
            // fires call events only on a later change.
            this.callLast = this.device.call;
            this.callChange = false;

            this.update();
        }

        /// <summary>
        /// Enable or disable UI switching between normal and service mode pages.
        /// </summary>
        /// <param name="state">State of UI where true is normal mode.</param>
        public void enableDisableUI(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.enableDisableUI() State: {state}");

            // true selects the full main page. false selects an empty service page with an error
            // message.
            var ui = state ? this.getUIMain() : this.getUIService();
            var uiError = state ? string.Empty : "This control page is turned off.";
            // Both properties are written in one batch, so the page and its error text change
            // together.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUI]).Value = ui;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUIError]).Value = uiError;
            }

            // The extension summary follows the mode, reading "Disabled" while the page is off.
            this.updateUIExtensionDisableEnable(state);
        }

        /// <summary>
        /// Retrieve the UI for this device in normal mode.
        /// </summary>
        /// <returns></returns>
        string getUIMain()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.getUIMain() Homes: {this.settings.hasHome}, Rooms: {this.settings.hasRoom}, Tiles: {this.settings.hasTileOnly}, Pins: {this.settings.hasPin}, Count: {this.uiStations.Count}");

            // The dial section is empty when dialing is not supported. Otherwise it is keypad,
            // display, then the Dial button inside a button group.
            var uiCall = (this.uiDial == null) ? string.Empty :
                this.uiDial.createUI(15) +
                this.uiDialDisplay.createUI(15) +
                CPLLCSDKUIX.uiButtonGroupBegin(15) +
                    this.uiDialCall.createUI(18) +
                CPLLCSDKUIX.uiButtonGroupEnd(15);
            // A null-conditional createUI on a missing extension yields null, which C# string
            // concatenation treats as empty. Absent controls therefore simply drop out of the
            // markup.
            return
                CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom, false, this.settings.hasTileOnly, this.settings.hasPin) +
                CPLLCSDKUIX.uiPageBegin("Main Page", true) +
                    this.uiPinCode?.createUI(15) +
                    CPLLCSDKUIX.uiControlGroupBegin("Intercom", 12) +
                        this.uiTitle.createUI(15) +
                        this.uiStatus?.createUI(15) +
                        this.uiPaging?.createUI(15) +
                        this.uiMonitoring?.createUI(15) +
                        uiCall +
                    CPLLCSDKUIX.uiControlGroupEnd(12) +
                    this.uiStations.createUI(12) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter(this.uiStations.createAlerts(6));
        }

        /// <summary>
        /// Retrieve the UI for this device in service mode.
        /// </summary>
        /// <returns></returns>
        string getUIService()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.getUIService()");

            // The service page has a header built from the home and room flags only, an empty page
            // body and no alerts.
            return
                CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom) +
                CPLLCSDKUIX.uiPageBegin("Main Page", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter(string.Empty);
        }

        /// <summary>
        /// Populate additional UI information for this device.
        /// </summary>
        /// <param name="isOnline"></param>
        void updateUIExtensionDisableEnable(bool isOnline)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUIExtensionDisableEnable()");

            // The sub-text is the call text, such as "In Call", or "Disabled" when the page is
            // off.
            var ui = isOnline ? this.getUIExtensionCall() : "Disabled";
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUIExtensionDisableEnable() ui: {ui}");

            // One batch sets the title, the subtitle from settings and the same text in both
            // pnUISubText1 and pnUI2.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUITitle]).Value = "Intercom - Device";
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUISubTitle]).Value = this.settings.uiTitle;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUISubText1]).Value = ui;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUI2]).Value = ui;
            }
        }

        /// <summary>
        /// Retrieve the current call state of this device.
        /// </summary>
        /// <returns></returns>
        string getUIExtensionCall()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.getUIExtensionCall()");

            // "Not Responding" takes precedence over any call state while the device is
            // unavailable.
            if (this.device.isAvailable == false)
                return "Not Responding";
            if (!CPLLCSDKIntercomCallUIValues.TryGetValue(this.device.call, out var result))
                return string.Empty;
            return result;
        }

        /// <summary>
        /// Called to update the UI to reflect changes to properties and controls for sharing with other devices.
        /// </summary>
        public void update()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.update() Device: {this.device}");

            // Nothing is pushed while the owner reports an error, is still initializing or is
            // unlicensed.
            if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                return;
            try
            {
                var needsUIRefresh = false;
                // All property writes from updateDevice are grouped into one batch. Its result
                // tells whether the station list changed.
                using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    needsUIRefresh = this.updateDevice();
                // A changed station list rebuilds the page markup and raises a definition change
                // on the entity.
                if (needsUIRefresh)
                {
                    this.enableDisableUI(this.uiEnableDisable?.State ?? true);
                    this.owner.Entity.RaiseDefinitionChangedEvent();
                }

                // This runs after the batch closes, on every update, whether or not the stations
                // changed.
                this.updateUIExtensionDisableEnable(this.uiEnableDisable?.State ?? true);
                // Call events fire only after the properties reflect the new call state.
                this.triggerEventCall();

                // The current allow flags are passed to the change events on every update. The
                // events are null and skipped when events are off.
                this.eventPaging?.Update(this.device.allowPaging);
                this.eventMonitoring?.Update(this.device.allowMonitoring);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.update() Failure Update(): ", ex);
            }
        }

        bool updateDevice()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateDevice() Call: {this.device.call} Status: {this.device.status} Stations: {this.device.stations.Count}");

            ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCSDKProperties.pnIsAvailable]).Value = this.device.isAvailable;

            this.uiTitle.setText(this.getUIExtensionCall());
            this.updatePropertyBool("PropertyIsRinging", this.device.call == SOLNOTECIntercomCall.ringing);
            this.updatePropertyBool("PropertyIsInCall", this.device.call == SOLNOTECIntercomCall.connected);

            // A status missing from the map leaves the drop-down unchanged.
            if (this.uiStatus != null && CPLLCSDKIntercomStatusUIValues.TryGetValue(this.device.status, out var resultStatus))
                this.uiStatus.setValue(resultStatus);

            // Toggles are written only when they differ from the device flags. After a user
            // change, the handler has already set the flag, so no write occurs.
            if (this.uiPaging != null && this.uiPaging.Value != this.device.allowPaging)
                this.uiPaging.setValue(this.device.allowPaging);

            if (this.uiMonitoring != null && this.uiMonitoring.Value != this.device.allowMonitoring)
                this.uiMonitoring.setValue(this.device.allowMonitoring);

            // Each existing control is refreshed with the device's availability.
            this.uiStatus?.updateUI(true, this.device.isAvailable);
            this.uiPaging?.updateUI(true, this.device.isAvailable);
            this.uiMonitoring?.updateUI(true, this.device.isAvailable);

            // The bool returned by setStations becomes this method's result and serves as the
            // signal that the markup needs rebuilding.
            return this.uiStations.setStations(this.device.stations);
        }

        /// <summary>
        /// Refresh UI elements to prepair for showing.
        /// </summary>
        public void updateUIInitialize()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUIInitialize() {this.settings.uiTitle}");

            var needsUIRefresh = false;
            // Every extension's initializeUI and the first device sync share one batch.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCSDKProperties.pnUISubTitle]).Value = this.settings.uiTitle;
                this.uiEnableDisable?.initializeUI();
                this.uiPinCode?.initializeUI();
                this.uiTitle?.initializeUI();
                this.uiStatus?.initializeUI("Status");
                this.uiPaging?.initializeUI("Paging");
                this.uiMonitoring?.initializeUI("Monitoring");
                this.uiDial?.initializeUI();
                this.uiDialDisplay?.initializeUI();
                this.uiDialCall?.initializeUI();
                this.uiStations.initializeUI();
                needsUIRefresh = this.updateDevice();
            }

            if (needsUIRefresh)
                this.enableDisableUI(this.uiEnableDisable?.State ?? true);
            this.updateUIExtensionDisableEnable(this.uiEnableDisable?.State ?? true);
            // Marks initialization as complete. updateUI checks this flag so that it calls
            // updateUIInitialize only once.
            this.owner.isInitialized = true;
        }

        /// <summary>
        /// Called to update device UI to reflect changes to properties and controls for sharing now that the processor has booted.
        /// </summary>
        public void updateUI()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUI()");

            // Combines license and device availability. This is written before the guard below, so
            // it still updates when the rest is skipped, but only if the property exists and its
            // value differs.
            var isAvailable = this.owner.isLicensed && this.device.isAvailable;
            if (this.owner.Properties.ContainsKey(CPLLCSDKProperties.pnIsAvailable) && ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCSDKProperties.pnIsAvailable]).Value != isAvailable)
                ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCSDKProperties.pnIsAvailable]).Value = isAvailable;

            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUI() Error: {this.owner.Base._hasError} Initializing: {this.owner.initializing} isLicensed: {this.owner.isLicensed} isEnabled: {this.owner.isEnabled}");
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                    return;
                // Initializes on first use, when Link ran while the owner was not yet ready.
                if (!this.owner.isInitialized)
                    this.updateUIInitialize();

                using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    this.uiPinCode?.updateUI(true, true);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.updateUI(): ", ex);
            }
        }

        /// <summary>
        /// Handle for managing enable disable state changed.
        /// </summary>
        /// <param name="state"></param>
        void valueChangeEnableDisable(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.valueChangeEnableDisable() State: {state}");

            this.enableDisableUI(state);
        }

        /// <summary>
        /// Handle for managing lock pin when change.
        /// </summary>
        void uiPinLocked()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.uiPinLocked()");

            // Lock and unlock both re-read hasPinCode, so the next getUIMain header shows the
            // current pin state.
            this.settings.hasPin = this.uiPinCode.hasPinCode;
        }

        /// <summary>
        /// Handle for managing unlock pin when change.
        /// </summary>
        void uiPinUnlocked()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.uiPinUnlocked()");

            this.settings.hasPin = this.uiPinCode.hasPinCode;
        }

        /// <summary>
        /// Handle for managing call action.
        /// </summary>
        /// <param name="location">Location to place call.</param>
        /// <param name="action">Action to perform during call.</param>
        void deviceSetCall(string location, SOLNOTECIntercomAction action)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.deviceSetCall() Action: {action} Station: {location} Device: {this.settings.isDevice}");

            // Every user action from the station list calls timerExtend on the pin code extension
            // before acting.
            this.uiPinCode?.timerExtend();
            // Outside device mode, the call request goes no further than the timer call.
            if (this.settings.isDevice)
                this.device.setCall(location, action);
        }

        /// <summary>
        /// Handle for managing dial locations.
        /// </summary>
        /// <param name="location">Location to dial.</param>
        void deviceSetDial(string location)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.deviceSetDial() Location: {location} Device: {this.settings.isDevice}");

            this.uiPinCode?.timerExtend();
            if (this.settings.isDevice)
                this.device.setDial(location);
        }

        /// <summary>
        /// Handle for managing device status.
        /// </summary>
        /// <param name="action">SOLNOTECIntercomStatus value in text format.</param>
        void valueChangeStatus(string action)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.valueChangeStatus() Action: {action} Device: {this.settings.isDevice}");

            this.uiPinCode?.timerExtend();
            // Text that matches no status is ignored, and no update follows.
            if (!CPLLCSDKIntercomStatusUIValueLookup(action, out var status))
                return;
            // The status is stored on the device object even outside device mode. The update that
            // follows pushes it to the drop-down, title and events.
            this.device.status = status;
            if (this.settings.isDevice)
                this.device.setStatus(status);
            this.update();
        }

        /// <summary>
        /// Handle for managing paging.
        /// </summary>
        /// <param name="value">Boolean result of paging True = enable, False = disable.</param>
        void valueChangePaging(bool value)
        {
            // The flag is stored before any hardware call, so updateDevice finds the toggle
            // already matching and does not write it back.
            this.device.allowPaging = value;
            if (this.settings.isDevice)
                this.device.setAllowPaging(value);
        }

        /// <summary>
        /// Handle for managing monitoring.
        /// </summary>
        /// <param name="value">Boolean result of monitoring True = enable, False = disable.</param>
        void valueChangeMonitoring(bool value)
        {
            this.device.allowMonitoring = value;
            if (this.settings.isDevice)
                this.device.setAllowMonitoring(value);
        }

        /// <summary>
        /// Handle for managing dial when value has changed.
        /// </summary>
        /// <param name="value">Value of dial when in enter mode.</param>
        void valueChangeDial(string value)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.valueChangeDial() Value: {value}");

            this.uiPinCode?.timerExtend();
            // The display mirrors the keypad value as it is typed.
            this.uiDialDisplay.setText(value);
        }

        /// <summary>
        /// Handle for managing dialing.
        /// </summary>
        void doDial()
        {
            // Reads the keypad value and passes it to the station list's dial. The keypad and
            // display are then cleared, so each entry is used for one dial.
            var value = this.uiDial.Value;
            this.onConsole?.Invoke($"CPLLCSDKDeviceIntercom.{this.device.Name}.doDial() Dialing: {value}");

            this.uiPinCode?.timerExtend();
            this.uiStations.dial(value);
            this.uiDial.clear();
            this.uiDialDisplay.setText(string.Empty);
        }

        #endregion CPLLCSDKIntercom
    }
}
