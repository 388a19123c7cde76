using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Owner;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// One paired device as the host sees it: an entity with its own properties, commands and
    /// events, and its own configuration (config, ConfigurationController made by endExtension). The
    /// platform pairs it (CPLLCSDKPlatform.establishPairedDevice), hands it the licence state and
    /// links it; subclasses bind a device model through a device extension.
    /// </summary>
    public class CPLLCSDKPlatformExtension : BaseDriverEntity, ICPLLCOwner, IDisposable
    {
        // Items of standardPromptsExtension
        public const string cHome = "Home";
        public const string cRoom = "Room";
        public const string cClick = "Click";
        public const string cTitle = "Title";
        public const string cPin = "Pin";
        public const string cAuto = "Auto";
        public const string cFeedback = "Feedback";
        public const string cTileOnly = "TileOnly";
        public const string cPolling = "Polling";
        public const string cIconOpen = "IconOpen";
        public const string cIconClose = "IconClose";
        public const string cIconStop = "IconStop";

        public Action<string> onConsole;

        /// <summary>
        /// Runs on Dispose: the subclass's own clean-up.
        /// </summary>
        public Action disposeWrapper;

        /// <summary>
        /// Runs on onEnd, when a configuration has been applied.
        /// </summary>
        public Action onEnded;

        /// <summary>
        /// Set when the last configuration applied had errors.
        /// </summary>
        public bool _hasError;

        protected string _name = string.Empty;
        protected string _module = string.Empty;

        private bool? licensed;
        private Timer polling;
        private readonly object pollingLock = new object();

        public CPLLCSDKPlatformExtension()
        {
            Settings = new CPLLCSDKDeviceSettings();
            config = new CPLLCIO(false, false);
            Base = this;
            Entity = this;
            isEnabled = true;
        }

        public CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id) : this()
        {
            Id = id;
            Owner = owner;
            _name = id;
            config.restore(owner?.DataFolder, id);
        }

        public string Id { get; internal set; }

        public CPLLCSDKPlatform Owner { get; internal set; }

        public bool isTesting { get; set; }

        /// <summary>
        /// Errors of the configuration being applied: item id to text.
        /// </summary>
        public Dictionary<string, string> eDict { get; } = new Dictionary<string, string>();

        public SOLNOTECBaseDevice Device { get; set; }
        public CPLLCSDKPlatformExtension Base { get; set; }
        public BaseDriverEntity Entity { get; set; }
        public CPLLCSDKDeviceSettings Settings { get; set; }
        public DeviceUxCategory UxCategory { get; set; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public Dictionary<string, SOLNOTECEvent> Events { get; } = new Dictionary<string, SOLNOTECEvent>();
        public Dictionary<string, SOLNOTECAction> Actions { get; } = new Dictionary<string, SOLNOTECAction>();

        public CPLLCIO config { get; private set; }

        /// <summary>
        /// The pairing's configuration, made by endExtension; the host applies its steps here.
        /// </summary>
        public DataDrivenConfigurationController ConfigurationController { get; private set; }

        /// <summary>
        /// The licence state the platform handed over; false until it did.
        /// </summary>
        public bool isLicensed
        {
            get { return licensed == true; }
        }

        /// <summary>
        /// True while the host's values are being taken (the base ApplyConfigurationItems).
        /// </summary>
        public bool initializing { get; private set; }

        public bool isInitialized { get; set; }

        /// <summary>
        /// False once disposed.
        /// </summary>
        public bool isEnabled { get; private set; }

        /// <summary>
        /// Prints only while the pairing is in debug state (isTesting).
        /// </summary>
        public void toConsole(string message)
        {
            if (!isTesting)
            {
                return;
            }
            CrestronConsole.PrintLine("{0} {1}", _name, message);
        }

        public void onException(string message, Exception ex)
        {
            CrestronConsole.PrintLine("{0} {1}: {2}", _name, message, ex?.Message);
        }

        #region Licence

        /// <summary>
        /// Called by the platform with its licence state; a change (or the first state) calls
        /// onIsLicensed or onLicenseExpired.
        /// </summary>
        internal void licenseStateChanged(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::licenseStateChanged {_name} {licensed} => {state}");

            if (licensed == state)
            {
                return;
            }
            licensed = state;

            try
            {
                if (state)
                {
                    onIsLicensed();
                }
                else
                {
                    onLicenseExpired();
                }
            }
            catch (Exception ex)
            {
                onException($"CPLLCSDKPlatformExtension::licenseStateChanged {_name}", ex);
            }
        }

        public virtual void onIsLicensed()
        {
        }

        public virtual void onLicenseExpired()
        {
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Starts the pairing's configuration definition.
        /// </summary>
        public void beginExtension(bool alertRemoval = true, bool includeStatus = true)
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::beginExtension {_name} {alertRemoval} {includeStatus}");

            config.clear();
        }

        /// <summary>
        /// Closes the definition and makes the pairing's configuration controller; the host's
        /// values reach func.
        /// </summary>
        public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::endExtension {_name}");

            CPLLCIO.fillIn(config.Args.Definition.Items);
            ConfigurationController = new DelegateDataDrivenConfigurationController(config.Args, func);
            config.ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Adds the prompts Settings asks for (prompt*), with their defaults (def*).
        /// </summary>
        public void standardPromptsExtension()
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::standardPromptsExtension {_name}");

            if (Settings.promptScreen)
            {
                config.addItem(cHome, CPLLCIOKind.Boolean, "Home", "Show on the home page", Settings.defHome);
                config.addItem(cRoom, CPLLCIOKind.Boolean, "Room", "Show in the room", Settings.defRoom);
            }
            if (Settings.promptClick)
            {
                config.addItem(cClick, CPLLCIOKind.Boolean, "Click", "Operate the device with a click on the tile", Settings.defClick);
            }
            if (Settings.promptFields)
            {
                config.addItem(cTitle, CPLLCIOKind.Text, "Title", "Title of the tile", Settings.uiTitle);
            }
            if (Settings.promptPin)
            {
                config.addItem(cPin, CPLLCIOKind.Password, "Pin", "Pin asked before operating (empty for none)", string.Empty);
            }
            if (Settings.promptAuto)
            {
                config.addItem(cAuto, CPLLCIOKind.Text, "Auto", Settings.promptAutoSeconds ? Settings.uiAutoSeconds : Settings.uiAutoMinutes, Settings.defAuto);
            }
            if (Settings.promptFeedback)
            {
                config.addItem(cFeedback, CPLLCIOKind.Boolean, "Feedback", "Show the device's feedback", Settings.defFeedback);
            }
            if (Settings.promptTileOnly)
            {
                config.addItem(cTileOnly, CPLLCIOKind.Boolean, "Tile Only", "Show the tile only", Settings.defTileOnly);
            }
            if (Settings.promptPolling)
            {
                config.addItem(cPolling, CPLLCIOKind.Number, "Polling", "Seconds between polls", (long)(Device?.pollingSeconds ?? 0));
            }
            if (Settings.promptIcons)
            {
                config.addItem(cIconOpen, CPLLCIOKind.Text, "Icon Open", "Icon when open", Settings.iconOpen);
                config.addItem(cIconClose, CPLLCIOKind.Text, "Icon Close", "Icon when closed", Settings.iconClose);
            }
            if (Settings.promptStop)
            {
                config.addItem(cIconStop, CPLLCIOKind.Text, "Icon Stop", "Icon of stop", Settings.iconStop);
            }
        }

        /// <summary>
        /// Takes the host's values into config and the standard prompts received into Settings. The
        /// Link step (Definitions.Step.RECONNECT) carries no values.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::ApplyConfigurationItems {_name} {action}:{stepId}");

            initializing = true;
            eDict.Clear();

            config.apply(stepId, values);

            if (config.wasReceived(cHome)) Settings.hasHome = config.getBool(cHome);
            if (config.wasReceived(cRoom)) Settings.hasRoom = config.getBool(cRoom);
            if (config.wasReceived(cClick)) Settings.hasClick = config.getBool(cClick);
            if (config.wasReceived(cTitle)) Settings.uiTitle = config.getString(cTitle) ?? string.Empty;
            if (config.wasReceived(cPin)) Settings.hasPin = !string.IsNullOrEmpty(config.getString(cPin));
            if (config.wasReceived(cTileOnly)) Settings.hasTileOnly = config.getBool(cTileOnly);
            if (config.wasReceived(cIconOpen)) Settings.iconOpen = config.getString(cIconOpen) ?? string.Empty;
            if (config.wasReceived(cIconClose)) Settings.iconClose = config.getString(cIconClose) ?? string.Empty;
            if (config.wasReceived(cIconStop)) Settings.iconStop = config.getString(cIconStop) ?? string.Empty;

            if (config.wasReceived(cPolling))
            {
                long seconds = config.getLong(cPolling);
                if (seconds < 0)
                {
                    eDict[cPolling] = "Seconds must be 0 or more";
                }
                else if (Device != null)
                {
                    Device.pollingSeconds = (int)Math.Min(seconds, int.MaxValue);
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// What ApplyConfigurationItems returns: the errors in eDict, or null. Ends initializing.
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            initializing = false;
            _hasError = eDict.Count > 0;
            return _hasError ? new ConfigurationItemErrors(eDict) : null;
        }

        /// <summary>
        /// The configuration has been applied: runs onEnded, then onInitialize.
        /// </summary>
        public void onEnd()
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::onEnd {_name}");

            try
            {
                onEnded?.Invoke();
                onInitialize();
            }
            catch (Exception ex)
            {
                onException($"CPLLCSDKPlatformExtension::onEnd {_name}", ex);
            }
        }

        #endregion

        #region Life cycle

        public virtual void updateDevice(SOLNOTECBaseDevice device)
        {
            Device = device;
        }

        public virtual void Link()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void onInitialize()
        {
        }

        public virtual void onUpdate()
        {
        }

        public virtual void Trigger(string user)
        {
        }

        /// <summary>
        /// Polls Device every pollingSeconds (kept within pollingMin and pollingMax when set; 30
        /// when unset) while it has polling.
        /// </summary>
        public void startPolling()
        {
            SOLNOTECBaseDevice device = Device;
            if (device == null || !device.hasPolling)
            {
                return;
            }

            int seconds = device.pollingSeconds > 0 ? device.pollingSeconds : 30;
            if (device.pollingMin > 0)
            {
                seconds = Math.Max(seconds, device.pollingMin);
            }
            if (device.pollingMax > 0)
            {
                seconds = Math.Min(seconds, device.pollingMax);
            }

            onConsole?.Invoke($"CPLLCSDKPlatformExtension::startPolling {_name} {seconds}s");

            lock (pollingLock)
            {
                polling?.Dispose();
                polling = new Timer(_ =>
                {
                    try
                    {
                        device.pollingUpdate();
                    }
                    catch (Exception ex)
                    {
                        onException($"CPLLCSDKPlatformExtension::polling {_name}", ex);
                    }
                }, null, seconds * 1000, seconds * 1000);
            }
        }

        public void stopPolling()
        {
            lock (pollingLock)
            {
                polling?.Dispose();
                polling = null;
            }
        }

        public virtual void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKPlatformExtension::Dispose {_name}");

            isEnabled = false;
            stopPolling();
            try
            {
                disposeWrapper?.Invoke();
            }
            catch (Exception ex)
            {
                onException($"CPLLCSDKPlatformExtension::Dispose {_name}", ex);
            }
        }

        #endregion

        #region Standard properties

        /// <summary>
        /// The page properties: its markup and error text.
        /// </summary>
        public void establishPropertiesUI()
        {
            establishString(CPLLCSDKProperties.pnUI);
            establishString(CPLLCSDKProperties.pnUIError);
        }

        /// <summary>
        /// The tile properties: title, sub title, sub text and UI2.
        /// </summary>
        public void establishPropertiesMain()
        {
            establishString(CPLLCSDKProperties.pnUITitle);
            establishString(CPLLCSDKProperties.pnUISubTitle);
            establishString(CPLLCSDKProperties.pnUISubText1);
            establishString(CPLLCSDKProperties.pnUI2);
        }

        public void removePropertiesUI()
        {
            foreach (string name in new[] { CPLLCSDKProperties.pnUI, CPLLCSDKProperties.pnUIError })
            {
                Properties.Remove(name);
                RemoveProperty(name);
            }
        }

        /// <summary>
        /// Has the host read the whole definition, every property value included, again.
        /// </summary>
        public void resendProperties()
        {
            RaiseDefinitionChangedEvent();
        }

        private void establishString(string name)
        {
            if (!Properties.ContainsKey(name))
            {
                new SOLNOTECProperty<string>(this, name, viewOnly: true) { Value = string.Empty };
            }
        }

        #endregion
    }
}
