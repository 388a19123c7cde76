using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Result of the link step as the host reads it (CPLLCSDKPlatform.LinkState).
    /// </summary>
    public enum CPLLCSDKLinkState
    {
        None,
        Linked,
        InvalidIPAddress,
        InvalidUsernamePassword
    }

    /// <summary>
    /// The root of a driver as the host creates it: its configuration (ConfigurationController,
    /// comms), the link step's result (LinkState, LinkError), its licence state (isLicensed,
    /// decided once from the License helpers) and the devices it pairs (PairedDevices, onPaired).
    /// The debug flag files switch its console output (handleDebug).
    /// </summary>
    public class CPLLCSDKPlatform : IDisposable
    {
        public Action<string> onConsole;

        /// <summary>
        /// Raised for each device the platform pairs, after it is linked.
        /// </summary>
        public Action<CPLLCSDKPlatformExtension> onPaired;

        /// <summary>
        /// Raised by onEnd, when the device has reported all its devices.
        /// </summary>
        public Action onEnded;

        protected string _name;
        protected const string _stepIP = CPLLCIO.cStepIP;

        private CPLLCIO _comms;
        private readonly ConcurrentDictionary<string, CPLLCSDKPlatformExtension> _paired = new ConcurrentDictionary<string, CPLLCSDKPlatformExtension>();
        private readonly SOLNOTECDebugSwitch _debug;

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice info, string manufacturer, string model)
        {
            Id = args?.Id ?? string.Empty;
            DataFolder = resources?.DataFolder;
            _name = string.IsNullOrEmpty(info?.Name) ? model : info.Name;

            isLicensed = decideLicensed(GetType().Assembly);

            try
            {
                _debug = new SOLNOTECDebugSwitch(GetType().Assembly, _name, false);
                _debug.onException = onException;
                _debug.onChanged = (on) => handleDebug();
                _debug.Start();
            }
            catch (Exception ex)
            {
                onException($"{_name}::debug", ex);
            }
        }

        public string Id { get; private set; }
        public string DataFolder { get; private set; }

        public bool isTesting { get; set; }
        public bool ipModeRS232 { get; set; }
        public bool ipModeInverted { get; set; }

        /// <summary>
        /// Decided once, at construction.
        /// </summary>
        public bool isLicensed { get; private set; }

        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>
        /// Errors of the configuration being applied: item id to text.
        /// </summary>
        public Dictionary<string, string> eDict { get; } = new Dictionary<string, string>();

        public CPLLCSDKLinkState LinkState { get; private set; }

        /// <summary>
        /// Text of the last link failure; null once linked.
        /// </summary>
        public string LinkError { get; private set; }

        /// <summary>
        /// The paired devices by device id.
        /// </summary>
        public IReadOnlyDictionary<string, CPLLCSDKPlatformExtension> PairedDevices
        {
            get { return _paired; }
        }

        /// <summary>
        /// From the native shades item (CPLLCIO.addNativeShades).
        /// </summary>
        public bool useNativeShades
        {
            get { return _comms?.getBool(CPLLCIO.cNativeShades) ?? false; }
        }

        public CPLLCIO comms()
        {
            return _comms;
        }

        /// <summary>
        /// Sets the configuration; its saved values are kept under DataFolder.
        /// </summary>
        public void comms(CPLLCIO io)
        {
            _comms = io;
            _comms?.restore(DataFolder, Id);
        }

        public virtual bool enableStandardProperties()
        {
            return true;
        }

        #region Console

        public void toConsole(string message)
        {
            CrestronConsole.PrintLine("{0} {1}", _name, message);
        }

        public void onException(string message, Exception ex)
        {
            CrestronConsole.PrintLine("{0} {1}: {2}", _name, message, ex?.Message);
        }

        public void onError(string message)
        {
            CrestronConsole.PrintLine("{0} error: {1}", _name, message);
        }

        /// <summary>
        /// Follows the debug switch: console output and isTesting on while it is on, off while it
        /// is off, for the platform and its paired devices. Start raises it at once when a flag
        /// file is there; off is how the platform starts.
        /// </summary>
        protected virtual void handleDebug()
        {
            bool on = _debug?.isOn ?? false;

            isTesting = on;
            onConsole = on ? toConsole : null;

            onConsole?.Invoke($"{_name}::handleDebug {on}");

            foreach (CPLLCSDKPlatformExtension paired in _paired.Values)
            {
                debug(paired, on);
            }
        }

        private static void debug(CPLLCSDKPlatformExtension paired, bool on)
        {
            paired.isTesting = on;
            paired.Settings.isTesting = on;
            paired.onConsole = on ? paired.toConsole : null;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Takes the host's values into comms and checks the IP step's: the address must be
        /// given and the port be 1 to 65535.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"{_name}::ApplyConfigurationItems base {action}:{stepId}");

            eDict.Clear();

            if (_comms == null)
            {
                return null;
            }

            _comms.apply(stepId, values);

            if (stepId == _stepIP || action == DataDrivenConfigurationController.ApplyConfigurationAction.Apply || _comms.wasReceived(CPLLCIO.cAddress) || _comms.wasReceived(CPLLCIO.cPort))
            {
                string address = (_comms.getString(CPLLCIO.cAddress) ?? string.Empty).Trim();
                if (address.Length == 0)
                {
                    eDict[CPLLCIO.cAddress] = "The IP address is required";
                }
                else if (Uri.CheckHostName(address) == UriHostNameType.Unknown)
                {
                    eDict[CPLLCIO.cAddress] = "The IP address is not valid";
                }

                string port = (_comms.getString(CPLLCIO.cPort) ?? string.Empty).Trim();
                if (!long.TryParse(port, out long number) || number < 1 || number > 65535)
                {
                    eDict[CPLLCIO.cPort] = "The port must be 1 to 65535";
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// What ApplyConfigurationItems returns: the errors in eDict, or null.
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return eDict.Count > 0 ? new ConfigurationItemErrors(eDict) : null;
        }

        #endregion

        #region Link step

        /// <summary>
        /// The link step is done: linked, no error.
        /// </summary>
        protected void linkDone()
        {
            onConsole?.Invoke($"{_name}::linkDone");

            LinkState = CPLLCSDKLinkState.Linked;
            LinkError = null;
        }

        /// <summary>
        /// Links again through action (which schedules the retry, e.g. with CPLLCIO.startLink).
        /// </summary>
        protected void linkAgain(Action action)
        {
            onConsole?.Invoke($"{_name}::linkAgain");

            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                onException($"{_name}::linkAgain", ex);
            }
        }

        protected void invalidUsernamePassword()
        {
            linkFailed(CPLLCSDKLinkState.InvalidUsernamePassword, CPLLCIO.cPassword, "Invalid username or password");
        }

        protected void invalidIPAddress()
        {
            linkFailed(CPLLCSDKLinkState.InvalidIPAddress, CPLLCIO.cAddress, "The device does not answer at this IP address");
        }

        /// <summary>
        /// Records the failure for the host: LinkState, LinkError and the item's error in eDict.
        /// </summary>
        private void linkFailed(CPLLCSDKLinkState state, string item, string text)
        {
            onConsole?.Invoke($"{_name}::linkFailed {state}");

            LinkState = state;
            LinkError = text;
            eDict[item] = text;
        }

        #endregion

        #region Paired devices

        /// <summary>
        /// Raises onEnded: the device has reported all its devices.
        /// </summary>
        public void onEnd()
        {
            onConsole?.Invoke($"{_name}::onEnd {_paired.Count}");

            onEnded?.Invoke();
        }

        /// <summary>
        /// Passes a device's update to its pairing: updateDevice, Update, onUpdate.
        /// </summary>
        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            if (device == null || !_paired.TryGetValue(device.ID, out CPLLCSDKPlatformExtension paired))
            {
                return;
            }

            paired.updateDevice(device);
            paired.Update();
            paired.onUpdate();
        }

        /// <summary>
        /// True when the device is already paired: it is then updated (as by onUpdate) rather
        /// than paired again.
        /// </summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            if (device == null || !_paired.ContainsKey(device.ID))
            {
                return false;
            }

            onConsole?.Invoke($"{_name}::filterPairedDevice {device.ID} already paired");

            onUpdate(device);
            return true;
        }

        /// <summary>
        /// Pairs the device: registers the pairing under the device id, hands it the licence
        /// state, links it, then raises onPaired.
        /// </summary>
        protected void establishPairedDevice(CPLLCSDKPlatformExtension paired, SOLNOTECBaseDevice device, DeviceUxCategory category)
        {
            onConsole?.Invoke($"{_name}::establishPairedDevice {device.ID}:{device.Name} {category}");

            paired.UxCategory = category;
            if (paired.Owner == null)
            {
                paired.Owner = this;
                paired.Id = device.ID;
                paired.config.restore(DataFolder, device.ID);
            }
            if (paired.Device == null)
            {
                paired.Device = device;
            }
            debug(paired, isTesting);

            _paired[device.ID] = paired;

            paired.licenseStateChanged(isLicensed);

            try
            {
                paired.Link();
            }
            catch (Exception ex)
            {
                onException($"{_name}::establishPairedDevice {device.ID}", ex);
            }

            onPaired?.Invoke(paired);
        }

        #endregion

        /// <summary>
        /// Licensed only when the manifest says LicenseEnabled false, or the extensions folder
        /// holds an entry for this assembly whose key is the (non-empty) key of this assembly
        /// and this machine. Anything unknown counts as not licensed.
        /// </summary>
        private bool decideLicensed(Assembly assembly)
        {
            try
            {
                if (SOLNOTECLicenseFiles.licenseRequired(assembly) == false)
                {
                    return true;
                }

                string name = assembly.GetName().Name;
                string key = SOLNOTECLicenseKey.getKey(name, SOLNOTECLicenseKey.MAC());
                if (string.IsNullOrEmpty(key))
                {
                    return false;
                }
                key = SOLNOTECLicenseFiles.fileKey(key);

                foreach (SkuKey entry in SOLNOTECLicenseFiles.list(SOLNOTECLicensePaths.cExtensions))
                {
                    if (entry.isEntry && entry.sku == name && string.Equals(entry.key, key, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                onException($"{_name}::license", ex);
            }

            return false;
        }

        public virtual void Dispose()
        {
            onConsole?.Invoke($"{_name}::Dispose");

            _debug?.Dispose();

            foreach (CPLLCSDKPlatformExtension paired in _paired.Values)
            {
                paired.Dispose();
            }
            _paired.Clear();
        }
    }
}
