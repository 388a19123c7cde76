using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Base of the UI extensions: one control of a device's page. It publishes its properties,
    /// actions and events through its owner (setOwner) under names that start with
    /// propertyPrefix(), keeps saved values in owner.config, and gives its markup with createUI. The
    /// owner runs its life cycle: Link, establishAttributes, retrieveAttributes,
    /// establishProperties, establishActions, establishEvents, initializeUI, updateUI, Dispose.
    /// </summary>
    public class CPLLCSDKExtensionUIBase : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private ICPLLCOwner _owner;
        private SOLNOTECBaseDevice _device;
        private CPLLCSDKDeviceSettings _settings;
        private bool _linked;
        private bool _enabled = true;
        private bool _eventsEstablished;
        private bool _uiInitialized;

        public CPLLCSDKExtensionUIBase()
        {
        }

        public string Prefix { get; set; } = string.Empty;
        public int Id { get; private set; }
        public int Index { get; set; }

        /// <summary>
        /// The control has a visible property (prVisible) and an enable property (prEnable).
        /// </summary>
        public bool hasVisible { get; set; } = true;
        public bool hasEnable { get; set; } = true;

        public bool hasAction { get; private set; }
        public bool hasEvent { get; set; }
        public bool hasSequence { get; set; }

        /// <summary>
        /// Linked and last updated as enabled; presses and sets are ignored otherwise.
        /// </summary>
        public bool isActive
        {
            get { return _linked && _enabled; }
        }

        public string prVisible
        {
            get { return propertyPrefix() + "Visible"; }
        }

        public string prEnable
        {
            get { return propertyPrefix() + "Enable"; }
        }

        /// <summary>
        /// The command name that sets property.
        /// </summary>
        public static string setCommand(string property)
        {
            return SOLNOTECAction.setCommand(property);
        }

        public void SOLNOTECDebugConsole(string message)
        {
            onConsole?.Invoke(message);
        }

        protected static void _SOLNOTECDebugRequireNotNull(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
        }

        #region Setup

        /// <summary>
        /// The list keeps its own Maximum; the base needs none.
        /// </summary>
        protected void privateMaximum(int value)
        {
        }

        protected void privateHasAction(bool value)
        {
            hasAction = value;
        }

        protected void privateHasEvent(bool value)
        {
            hasEvent = value;
        }

        protected void setOwner(ICPLLCOwner owner)
        {
            _owner = owner;
        }

        protected ICPLLCOwner getOwner()
        {
            return _owner;
        }

        protected void setBaseDevice(SOLNOTECBaseDevice device)
        {
            _device = device;
        }

        protected void setSettings(CPLLCSDKDeviceSettings settings)
        {
            _settings = settings;
        }

        protected CPLLCSDKDeviceSettings getSettings()
        {
            return _settings ?? _owner?.Settings;
        }

        /// <summary>
        /// The base's markup does not depend on the cover type.
        /// </summary>
        protected void setCoverType(string coverType)
        {
        }

        protected void setId(int id)
        {
            Id = id;
        }

        protected string deviceName()
        {
            return _device?.Name ?? string.Empty;
        }

        /// <summary>
        /// Start of the names of the control's properties, actions, events and saved values:
        /// Prefix, Id and an underscore.
        /// </summary>
        protected string propertyPrefix()
        {
            return string.Format("{0}{1}_", Prefix, Id);
        }

        #endregion

        #region Owner: saved values, properties, actions, events

        protected void addSaved<T>(string name, T value)
        {
            _owner.config.addSaved<T>(name, value);
        }

        protected T getSaved<T>(string name, T defaultValue)
        {
            return _owner.config.getSaved<T>(name, defaultValue);
        }

        protected void storeSaved<T>(string name, T value)
        {
            _owner.config.storeSaved<T>(name, value);
        }

        /// <summary>
        /// A property the host reads; the host sets it only through addSetAction.
        /// </summary>
        protected SOLNOTECProperty<T> addProperty<T>(string name, string rangeProperty, object valuesProperty, bool isListed, string label)
        {
            return new SOLNOTECProperty<T>(_owner, name, rangeProperty, valuesProperty, null, null, isListed, true, false, null, null, null, null, label);
        }

        /// <summary>
        /// Sets the property's value; a name not made by addProperty is published as it is.
        /// </summary>
        protected void setProperty<T>(string name, T value)
        {
            if (_owner.Properties.TryGetValue(name, out object property) && property is SOLNOTECProperty<T> typed)
            {
                typed.Value = value;
            }
            else
            {
                _owner.Entity.SetPropertyValue(name, value);
            }
        }

        protected void removeProperty(string name)
        {
            _owner.Properties.Remove(name);
            _owner.Entity.RemoveProperty(name);
            _owner.Entity.RemoveCommand(setCommand(name));
        }

        protected void removeAction(string name)
        {
            _owner.Actions.Remove(name);
            _owner.Entity.RemoveCommand(name);
        }

        /// <summary>
        /// A command id with the one parameter "value" of type T; handler gets the value.
        /// </summary>
        protected void addSequenceAction<T>(string id, string label, string description, Action<T> handler, string valueType, string rangeProperty, string valuesProperty)
        {
            addAction<T>(id, handler);
        }

        /// <summary>
        /// The command setCommand(property) with the parameter "value"; handler gets the value
        /// and decides what the property becomes.
        /// </summary>
        protected void addSetAction<T>(string property, Action<T> handler)
        {
            addAction<T>(setCommand(property), handler);
        }

        private void addAction<T>(string id, Action<T> handler)
        {
            onConsole?.Invoke($"{Prefix}{Id}: addAction {id}");

            SOLNOTECAction action = new SOLNOTECAction(_owner, id);
            action.onConsole = onConsole;
            action.onException = onException;
            action.AddParameter<T>(SOLNOTECAction.cValue);
            action.onExecuted = (sValue, formats) => handler(SOLNOTECAction.getType<T>(formats, SOLNOTECAction.cValue));
            _owner.Actions[id] = action;
            action.Create();
        }

        protected void addEvent(string name, string label)
        {
            SOLNOTECEvent.Remove(_owner, name);
            new SOLNOTECEvent(_owner, name, label, true) { onConsole = onConsole, onException = onException };
        }

        protected void raiseEvent(string name)
        {
            if (_owner.Events.TryGetValue(name, out SOLNOTECEvent e))
            {
                e.Trigger();
            }
        }

        protected void setEventsEstablished(bool value)
        {
            _eventsEstablished = value;
        }

        protected bool eventsEstablished()
        {
            return _eventsEstablished;
        }

        protected void setUiInitialized(bool value)
        {
            _uiInitialized = value;
        }

        protected bool uiInitialized()
        {
            return _uiInitialized;
        }

        /// <summary>
        /// True when the owner shows no tile (Settings.hasUi false).
        /// </summary>
        protected bool skipTile()
        {
            return getSettings()?.hasUi != true;
        }

        protected DriverEntityAvailableValue _DriverEntityCreateAvailableValue(string value)
        {
            return new DriverEntityAvailableValue(value, value);
        }

        #endregion

        #region Markup

        /// <summary>
        /// The markup binding the control's visible and enable properties.
        /// </summary>
        protected string uiCommon()
        {
            return (hasVisible ? string.Format(" visible=\"{0}\"", prVisible) : string.Empty)
                + (hasEnable ? string.Format(" enable=\"{0}\"", prEnable) : string.Empty);
        }

        /// <summary>
        /// One line of markup: the control with its id and the property prefix it is bound to.
        /// </summary>
        public virtual string createUI(int indent = 12)
        {
            return string.Format("{0}<control id=\"{1}\" type=\"{2}\" bound=\"{3}\"{4} />\n", new string(' ', Math.Max(0, indent)), Id, Prefix, propertyPrefix(), uiCommon());
        }

        #endregion

        #region Life cycle

        public virtual void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{Prefix}{Id}: Link {isTesting}");
            _linked = true;
        }

        public virtual void establishAttributes()
        {
        }

        public virtual void retrieveAttributes()
        {
        }

        /// <summary>
        /// The visible and enable properties, both true.
        /// </summary>
        public virtual void establishProperties()
        {
            if (hasVisible)
            {
                addProperty<bool>(prVisible, null, null, false, null).Value = true;
            }
            if (hasEnable)
            {
                addProperty<bool>(prEnable, null, null, false, null).Value = true;
            }
        }

        public virtual void establishActions()
        {
        }

        public virtual void establishEvents()
        {
        }

        public virtual void initializeUI()
        {
            updateUI(true, true);
            setUiInitialized(true);
        }

        public virtual void updateDeviceValues()
        {
        }

        /// <summary>
        /// Publishes visible and enabled; a disabled control is not active.
        /// </summary>
        public virtual void updateUI(bool visible = true, bool enabled = true)
        {
            _enabled = enabled;
            if (hasVisible)
            {
                setProperty<bool>(prVisible, visible);
            }
            if (hasEnable)
            {
                setProperty<bool>(prEnable, enabled);
            }
        }

        public virtual void Dispose()
        {
            _linked = false;
        }

        #endregion
    }
}
