/*
 * Drives a HomeWorks QS processor as a Crestron platform driver. It builds configuration steps for
 * address, port, username and password, checks the login when those settings are applied, and then
 * links the SOLNOTECLutron client. The client reports devices back through onAdd and onUpdate.
 * checkLogin and initializeNow share the ipCurrent and ipChecked keys under lockCheck, so a link
 * started for older settings gives up once newer settings have been accepted. Of the devices the
 * client reports, only shades become paired extensions. Setting isEnded in Dispose makes the
 * device callbacks and any pending link return early.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SOLNOTEC.Device.Lutron;
using SOLNOTEC.SDK.Platform;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Definition.Features;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Lutron.HomeWorksQS {

    public partial class Platform : CPLLCSDKPlatform {

        /// <summary>
        /// Key (address:port@user:pass) of the settings the newest link is meant for; initializeNow
        /// stops as soon as this no longer equals its own key.
        /// </summary>
        private string ipCurrent;
        /// <summary>
        /// Key of the last settings whose login check did not fail. An apply with the same key
        /// skips the check, and onInvalidLogin clears it so those settings are checked again.
        /// </summary>
        private string ipChecked;
        /// <summary>
        /// Volatile because it is read from thread-pool and link callbacks while Dispose writes it
        /// from another thread.
        /// </summary>
        private volatile bool isEnded = false;
        /// <summary>
        /// Held around client.Link, so only one link attempt runs at a time.
        /// </summary>
        private readonly object lockLink = new object();
        /// <summary>
        /// Guards ipCurrent and ipChecked. It is taken inside lockLink in initializeNow, and this
        /// file never takes lockLink while holding it.
        /// </summary>
        private readonly object lockCheck = new object();
        private readonly SOLNOTECLutron client = new SOLNOTECLutron();

        /// <summary>
        /// Comms are built before the client callbacks are wired. A failure in either is reported
        /// through onException instead of escaping the constructor.
        /// </summary>
        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _solnotec, _manufacturer, _model) {
            try {
                initializeComs();
                initializeClient();
            }
            catch (Exception ex) {
                onException($"{_name}", ex);
            }
        }

        // HomeWorks QS Lighting Base
        private static SOLNOTECBaseDevice _solnotec = new SOLNOTECBaseDevice() {
            Name = $"HomeWorks",
            URL = $"www.lutron.com",
        };

        public override void Dispose() {

            onConsole?.Invoke($"Platform::Dispose");

            // Set before the base and the client are disposed, so onAdd, onUpdate and a pending
            // initializeNow return instead of working on disposed objects.
            isEnded = true;

            base.Dispose();

            client.Dispose();

        }

        protected override void handleDebug() {

            onConsole?.Invoke($"Platform::handleDebug");

            base.handleDebug();

            // After the base refreshes its debug state, the client is given the current console
            // callback and testing flag.
            client.setConsole(onConsole);
            client.setTesting(isTesting);

        }

        /// <summary>
        /// Sets up the wizard: TCP with empty address and credentials and port 23, a "Login" step
        /// that ApplyConfigurationItems tests for, the manufacturer link, and the native-shade
        /// option. It then creates a controller whose apply callback is this class's
        /// ApplyConfigurationItems.
        /// </summary>
        private void initializeComs() {

            onConsole?.Invoke($"Platform::initializeComs");

            comms(new CPLLCIO(ipModeRS232, ipModeInverted));

            if (isTesting) {
                comms().onConsole = toConsole;
            }

            comms().onException = onException;

            comms().establishIP(String.Empty, 23, String.Empty, String.Empty);

            comms().addStep("Login");

            comms().addLM(_solnotec.URL);

            comms().addNativeShades();

            CPLLCIO.fillIn(comms().Args.Definition.Items);

            ConfigurationController = new DelegateDataDrivenConfigurationController(comms().Args, ApplyConfigurationItems);

            comms().ConfigurationController = ConfigurationController;

        }

        /// <summary>
        /// Routes each client callback into this platform. An invalid IP is only logged, an invalid
        /// login clears the checked key, and the end callback goes through onEndLutron so its
        /// exceptions are caught.
        /// </summary>
        private void initializeClient() {

            onConsole?.Invoke($"Platform::initializeClient");

            client.onException      = onException;
            client.onError          = onError;
            client.onInvalidIP      = onInvalidIP;
            client.onInvalidLogin   = onInvalidLogin;
            client.onAdd            = onAdd;
            client.onUpdate         = onUpdate;
            client.onEnd            = onEndLutron;
            client.setConsole(onConsole);
            client.setTesting(isTesting);
        }

        /// <summary>
        /// The reconnect step returns null without applying anything. Other steps let the base
        /// apply the values first and may then run the login check. Exceptions are logged, and the
        /// normal result from handleApplyConfigurationItemsReturn is still returned.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {

            onConsole?.Invoke($"{_name}::ApplyConfigurationItems {action}:{stepId}");

            try {

                // Link done
                if (stepId == Definitions.Step.RECONNECT) {
                    return null;
                }

                base.ApplyConfigurationItems(action, stepId, values);

                // && binds tighter than ||, so Apply from any step qualifies, while Next needs the
                // IP or Login step. The whole condition also requires eDict to be empty.
                if ((action == DataDrivenConfigurationController.ApplyConfigurationAction.Apply || action == DataDrivenConfigurationController.ApplyConfigurationAction.Next && (stepId == _stepIP || stepId == "Login")) && eDict.Count == 0) {
                    checkLogin();
                }

            } catch (Exception ex) {
                onException($"{_name}::ApplyConfigurationItems", ex);
            }

            return handleApplyConfigurationItemsReturn();
        }

        private void checkLogin() {

            onConsole?.Invoke($"{_name}::checkLogin");

            // The address is trimmed and null values become empty strings, so equal settings
            // always build an equal key below.
            string ipAddress = (comms().getString("IP_Address") ?? String.Empty).Trim();

            int ipPort = (int)comms().getLong("IP_Port");

            string ipUser = comms().getString("Username") ?? String.Empty;

            string ipPass = comms().getString("Password") ?? String.Empty;

            // A missing or zero port falls back to 23, the same default given to establishIP. For
            // example, IP_Port 0 yields a key ending in ":23@user:pass".
            if (ipPort <= 0)
                ipPort = 23;

            string ipCheck = $"{ipAddress}:{ipPort}@{ipUser}:{ipPass}";

            // Same key as the last accepted check: re-applying unchanged settings does not relink.
            lock (lockCheck) {

                if (ipCheck == ipChecked) {
                    // IP address already checked
                    return;
                }

            }

            // false means the credentials were rejected; null is handled below as a bad address;
            // true is a successful login.
            bool? loginResult = client.checkLogin(ipAddress, ipPort, ipUser, ipPass);

            onConsole?.Invoke($"{_name}::checkLogin({ipAddress}:{ipPort}@{ipUser}) => {loginResult}");

            // A rejected login leaves both keys untouched, so the same settings are checked again
            // on the next apply.
            if (loginResult == false) {
                //Fail: Invalid username or password
                linkDone();
                invalidUsernamePassword();
                return;
            }

            // Recording ipCurrent here makes any initializeNow still running for older settings
            // abort at its next key comparison.
            lock (lockCheck) {

                ipChecked = ipCheck;

                ipCurrent = ipCheck;

            }

            linkDone();

            // Even for a bad address a link is scheduled, deferred through linkAgain and
            // CPLLCIO.startLink instead of running at once.
            if (loginResult == null) {
                invalidIPAddress();

                //Lutron uses the connection when bad IP is entered and keeps going after restart so linking again should be successful.
                linkAgain(
                    () => {
                        CPLLCIO.startLink(
                            () => {
                                initializeNow(ipAddress, ipPort, ipUser, ipPass);
                            }
                        );
                    }
                );
            } else {
                // A good login links on a thread-pool thread, so this configuration callback
                // returns without waiting for client.Link.
                ThreadPool.QueueUserWorkItem(
                    _ => {
                        initializeNow(ipAddress, ipPort, ipUser, ipPass);
                    }
                );
            }

        }

        /// <summary>
        /// Links the client for one set of settings and schedules itself again through linkAgain
        /// when Link returns false. The key is compared with ipCurrent before and after Link,
        /// because checkLogin may record newer settings while Link runs. A stale run then stops
        /// without calling linkDone or retrying.
        /// </summary>
        private void initializeNow(string ipAddress, int ipPort, string ipUser, string ipPass) {

            onConsole?.Invoke($"{_name}::initializeNow {ipAddress}:{ipPort}@{ipUser}");

            try {
                if (isEnded)
                    return;

                string ipStart = $"{ipAddress}:{ipPort}@{ipUser}:{ipPass}";

                bool checkLink;

                lock (lockLink) {

                    lock (lockCheck) {

                        if (ipCurrent != ipStart) {
                            // Check is started, aborting previous link
                            return;
                        }

                    }

                    // Called while lockLink is held, so a second initializeNow waits here until
                    // the first Link returns.
                    checkLink = client.Link(ipAddress, ipPort, ipUser, ipPass, isTesting);

                }

                if (isEnded)
                    return;

                lock (lockCheck) {

                    if (ipCurrent != ipStart) {
                        // Check is started, aborting previous link
                        return;
                    }

                }

                if (checkLink) {
                    //Success: Pulling lighting now
                    linkDone();
                } else {
                    //Then something seriously wrong so try again in a bit
                    linkAgain(() => {
                        CPLLCIO.startLink(
                            () => {
                                initializeNow(ipAddress, ipPort, ipUser, ipPass);
                            }
                        );
                    });
                }
            } catch (Exception ex) {
                onException($"{_name}::initializeNow", ex);
            }

        }

        /// <summary>
        /// Wraps the platform's onEnd so an exception from it is logged instead of thrown back into
        /// the client.
        /// </summary>
        private void onEndLutron() {

            onConsole?.Invoke($"{_name}::onEnd");

            try {

                onEnd();

            } catch (Exception ex) {
                onException($"{_name}::onEnd", ex);
            }

        }
        /// <summary>
        /// Returns early once the platform has ended, and skips devices that filterPairedDevice
        /// rejects. Only LutronShade devices become CPLLCSDKPairedShade extensions, built with the
        /// shade's hasPosition and the native-shade setting; other device types are ignored.
        /// </summary>
        private void onAdd(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"{_name}::onAdd {device.ID}:{device.Name}");

            try {
                if (isEnded)
                    return;
                //Filter devices that were created on last load that are no longer reported back from the device
                if (filterPairedDevice(device))
                    return;

                LutronShade lutronShade = device as LutronShade;

                if (lutronShade == null) {
                    return;
                }

                CPLLCSDKPairedShade manageShade = new CPLLCSDKPairedShade(this, lutronShade, isTesting, useNativeShades, lutronShade.hasPosition);

                establishPairedDevice(manageShade, device, manageShade.UxCategory);
            }
            catch (Exception ex) {
                onException($"{_name}::onAdd", ex);
            }

        }

        private void onUpdate(SOLNOTECBaseDevice device) {

            onConsole?.Invoke($"{_name}::onUpdate {device.ID}");

            try {
                // Updates arriving after Dispose are dropped; the rest go to the base, with
                // exceptions logged.
                if (isEnded)
                    return;

                base.onUpdate(device);

            }
            catch (Exception ex) {
                onException($"{_name}::onUpdate", ex);
            }

        }
        private void onInvalidIP() {
            onConsole?.Invoke($"{_name}::onInvalidIP");
        }

        /// <summary>
        /// Clearing ipChecked lets the next apply run checkLogin again, even with unchanged
        /// settings.
        /// </summary>
        private void onInvalidLogin() {
            onConsole?.Invoke($"{_name}::onInvalidLogin");

            lock (lockCheck) {

                ipChecked = null;

            }

        }

    }

}
