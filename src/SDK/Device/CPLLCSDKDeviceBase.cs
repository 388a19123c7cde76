using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Owner;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Base of the device extensions of the relay, light, list, button, appliance, cover and model
    /// pairings: binds one device model to its owner's configuration, properties, actions and
    /// events. It publishes availability and the tile texts; subclasses publish their device's
    /// state (update) and turn the host's commands into calls on the device (actions).
    /// </summary>
    public abstract class CPLLCSDKDeviceBase<T> : ICPLLCDevice, ICPLLCDeviceExtension where T : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Replaced in the tile texts by Settings.coverType.
        /// </summary>
        public const string cKind = "_kind_";

        Action<string> onConsoleAction;

        /// <summary>
        /// Console output goes through only while the owner is testing, or when there is no owner.
        /// </summary>
        public Action<string> onConsole
        {
            get { return (this._owner?.isTesting ?? true) ? this.onConsoleAction : null; }
            set { this.onConsoleAction = value; }
        }

        public Action<string, Exception> onException;

        /// <summary>
        /// Adds the owner's own configuration items; runs inside establishAttributes.
        /// </summary>
        public Action addAttributes;

        private readonly ICPLLCOwner _owner;
        private readonly T _device;

        protected CPLLCSDKDeviceBase(ICPLLCOwner owner, T device)
        {
            this._owner = owner;
            this._device = device;
        }

        protected T deviceBase()
        {
            return this._device;
        }

        protected ICPLLCOwner este()
        {
            return this._owner;
        }

        protected CPLLCSDKDeviceSettings settings()
        {
            return this._owner.Settings;
        }

        protected string context
        {
            get { return $"{GetType().Name}.{this._device.Name}"; }
        }

        /// <summary>
        /// The property that tells the host whether the device is available.
        /// </summary>
        protected virtual string availableProperty
        {
            get { return CPLLCSDKProperties.pnIsAvailable; }
        }

        protected virtual bool available()
        {
            return this._device.isAvailable;
        }

        /// <summary>
        /// The state text of the tile (UISubTitle), before _kind_ is replaced.
        /// </summary>
        protected virtual string status()
        {
            return string.Empty;
        }

        protected string kind(string text)
        {
            return (text ?? string.Empty).Replace(cKind, this.settings().coverType);
        }

        #region Owner: properties, actions, events

        /// <summary>
        /// A property the host reads only.
        /// </summary>
        protected SOLNOTECProperty<TValue> addProperty<TValue>(string name, TValue value)
        {
            return new SOLNOTECProperty<TValue>(this._owner, name, viewOnly: true) { Value = value };
        }

        protected void setProperty<TValue>(string name, TValue value)
        {
            if (this._owner.Properties.TryGetValue(name, out object property) && property is SOLNOTECProperty<TValue> typed)
            {
                typed.Value = value;
            }
        }

        protected void addAction(string name, Action handler)
        {
            SOLNOTECAction action = newAction(name);
            action.onExecuted = (sValueNew, formats) => handler();
            action.Create();
        }

        /// <summary>
        /// A command with one parameter; handler gets its value (default when missing).
        /// </summary>
        protected void addAction<TValue>(string name, string parameter, Action<TValue> handler)
        {
            SOLNOTECAction action = newAction(name);
            action.AddParameter<TValue>(parameter);
            action.onExecuted = (sValueNew, formats) => handler(SOLNOTECAction.getType<TValue>(formats, parameter));
            action.Create();
        }

        private SOLNOTECAction newAction(string name)
        {
            SOLNOTECAction action = new SOLNOTECAction(this._owner, name);
            action.onConsole = this.onConsoleAction;
            action.onException = this.onException;
            this._owner.Actions[name] = action;
            return action;
        }

        /// <summary>
        /// Removed first, so a repeated configuration leaves one registration.
        /// </summary>
        protected void addEvent(string id, string label)
        {
            SOLNOTECEvent.Remove(this._owner, id);
            new SOLNOTECEvent(this._owner, id, label, true) { onConsole = this.onConsoleAction, onException = this.onException };
        }

        /// <summary>
        /// False when the event was not established.
        /// </summary>
        protected bool raiseEvent(string id)
        {
            if (this._owner.Events.TryGetValue(id, out SOLNOTECEvent e) == false)
            {
                return false;
            }
            e.Trigger();
            return true;
        }

        #endregion

        #region ICPLLCDevice

        public virtual void licenseStateChanged(bool state)
        {
            this.onConsole?.Invoke($"{context}.licenseStateChanged() State: {state}");

            setProperty<bool>(this.availableProperty, state && this._device.isAvailable);
        }

        /// <summary>
        /// The configuration: the standard prompts Settings asks for and the owner's own items.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                this.onConsole?.Invoke($"{context}.establishAttributes() Testing: {this._owner.isTesting}");

                this._owner.beginExtension();
                this._owner.standardPromptsExtension();
                this.addAttributes?.Invoke();
                this._owner.endExtension(func);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"{context}: Failure establishAttributes(): ", ex);
            }
        }

        /// <summary>
        /// The standard prompts are already in Settings (the owner's ApplyConfigurationItems).
        /// </summary>
        public virtual void RetrieveAttributes()
        {
            this.onConsole?.Invoke($"{context}.RetrieveAttributes()");
        }

        public virtual void establishProperties()
        {
            this.onConsole?.Invoke($"{context}.establishProperties()");

            this._owner.Base.establishPropertiesMain();
            addProperty<bool>(this.availableProperty, available());
        }

        #endregion

        public virtual void Link()
        {
            this.onConsole?.Invoke($"{context}.Link() Testing: {this._owner.isTesting}");
        }

        /// <summary>
        /// The commands, unless Settings.hasActions is off.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke($"{context}.establishActions() {this.settings().hasActions}");

            if (this.settings().hasActions)
            {
                actions();
            }
        }

        protected virtual void actions()
        {
        }

        /// <summary>
        /// The events, unless Settings.hasEvents is off.
        /// </summary>
        public void establishEvents()
        {
            this.onConsole?.Invoke($"{context}.establishEvents() {this.settings().hasEvents}");

            if (this.settings().hasEvents)
            {
                events();
            }
        }

        protected virtual void events()
        {
        }

        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke($"{context}.handleInitialization()");

                this._owner.startPolling();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"{context}: Failure handleInitialization(): ", ex);
            }
        }

        /// <summary>
        /// Publishes the device's state.
        /// </summary>
        public virtual void update()
        {
            this.onConsole?.Invoke($"{context}.update() Available: {this._device.isAvailable}");

            setProperty<bool>(this.availableProperty, available());
        }

        #region ICPLLCDeviceExtension

        public void updateUIInitialize()
        {
            this.onConsole?.Invoke($"{context}.updateUIInitialize() {this.settings().uiTitle}");

            setProperty<string>(CPLLCSDKProperties.pnUITitle, kind(this.settings().uiTitle));
            this._owner.isInitialized = true;
            updateUI();
        }

        /// <summary>
        /// Publishes the tile's state text and the device's availability.
        /// </summary>
        public virtual void updateUI()
        {
            setProperty<bool>(this.availableProperty, available());
            setProperty<string>(CPLLCSDKProperties.pnUISubTitle, kind(status()));
        }

        #endregion

        public virtual void Dispose()
        {
            this.onConsole?.Invoke($"{context}.Dispose()");
        }
    }
}
