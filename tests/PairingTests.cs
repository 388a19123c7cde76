/*
 * Pairs relay, contact, light, list, model, appliance, button and cover devices through the driver
 * and drives each pairing the way the host would. Small device classes record what reaches them.
 * Commands go in through run, configuration through apply, and device changes come back through
 * driver.update. The tests check which commands exist, what reaches the device, which properties
 * follow an update and what stays still. A command that a pairing didn't build throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Owner;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// Jobs 10 and 11: the relay, light, model, appliance, button, list and cover pairings, paired
    /// through the platform as a driver pairs them. The tests act as the host; the platform stays
    /// unlicensed.
    /// </summary>
    public class PairingTests : IDisposable
    {
        /// <summary>
        /// Records each switch so a test can compare the order of on and off calls.
        /// </summary>
        class Relay : SOLNOTECRelayDevice
        {
            public readonly List<string> calls = new List<string>();
            public override void setOn() { calls.Add("on"); }
            public override void setOff() { calls.Add("off"); }
        }

        class Light : SOLNOTECLightDevice
        {
            public readonly List<double> levels = new List<double>();
            public override void setI() { levels.Add(I); }
        }

        class Model : SOLNOTECBaseDevice
        {
            /// <summary>
            /// Counts refreshes; the model test expects one for each aRefresh command.
            /// </summary>
            public int polls;
            public override void pollingUpdate() { polls++; }
        }

        class Button : SOLNOTECButtonDevice
        {
            public int presses;
            public override void setPress() { presses++; }
        }

        class Buttons : SOLNOTECListButtonsDevice
        {
            public readonly List<string> presses = new List<string>();
            /// <summary>
            /// Records the index and the values joined by '/', for example "2:Mode/Night".
            /// </summary>
            public override void setPress(int index, string[] values) { presses.Add(index + ":" + string.Join("/", values)); }
        }

        class Cover : SOLNOTECCoverDevice
        {
            public readonly List<string> calls = new List<string>();
            public override void setOpen() { calls.Add("open"); }
            public override void setClose() { calls.Add("close"); }
            public override void setStop() { calls.Add("stop"); }
        }

        /// <summary>
        /// xUnit creates the class anew for each test, so every test gets a fresh driver; Dispose
        /// releases it.
        /// </summary>
        readonly TestDriver driver = new TestDriver();

        public void Dispose()
        {
            driver.Dispose();
        }

        static object run(CPLLCSDKPlatformExtension paired, string command, string parameter = null, object value = null)
        {
            // With no parameter the command runs with empty arguments; otherwise the one named
            // value is passed.
            return paired.ExecuteCommand(command, parameter == null ? args() : args((parameter, value)));
        }

        [Fact]
        public void OutletSwitchesAndPublishesItsRelayAndPower()
        {
            var relay = new Relay { ID = "o1", Name = "Outlet", isAvailable = true };
            var outlet = driver.pair(new CPLLCSDKPairedOutlet(driver, relay));

            // cAsLight set in the configuration is published as pAsLight.
            Assert.Null(apply(outlet, (CPLLCIO.cAsLight, true)));
            Assert.Equal(true, outlet.GetPropertyValue(cRPower.pAsLight));

            run(outlet, CPLLCSDKDeviceRelay.aOn);
            run(outlet, CPLLCSDKDeviceRelay.aOff);
            // Setting the power state to true records a third "on" on the relay.
            run(outlet, "Set" + cRPower.pPowerState, "value", true);
            Assert.Equal(new[] { "on", "off", "on" }, relay.calls);

            relay.isOn = true;
            driver.update(relay);
            // The outlet's state follows the update, and its subtitle turns to YES.
            Assert.Equal(true, outlet.GetPropertyValue(CPLLCSDKDeviceRelay.pIsOn));
            Assert.Equal(true, outlet.GetPropertyValue(cRPower.pPowerState));
            Assert.Equal(TileOperations.YES, outlet.GetPropertyValue(CPLLCSDKProperties.pnUISubTitle));
        }

        [Fact]
        public void ConfigurationWithErrorsBuildsNoCommands()
        {
            var relay = new Relay { ID = "o2", Name = "Polled", hasPolling = true };
            var outlet = driver.pair(new CPLLCSDKPairedOutlet(driver, relay));

            // A polling time of -1 is rejected under the cPolling key. With errors present no
            // commands are built, so even aOn is unknown.
            Assert.True(apply(outlet, (CPLLCSDKPlatformExtension.cPolling, -1L)).Errors.ContainsKey(CPLLCSDKPlatformExtension.cPolling));
            Assert.Throws<KeyNotFoundException>(() => run(outlet, CPLLCSDKDeviceRelay.aOn));
        }

        [Fact]
        public void ContactsReportTheirStateAndTakeNoCommands()
        {
            var input = new Relay { ID = "i1", Name = "Input", isAvailable = true };
            var sensor = new Relay { ID = "s1", Name = "Sensor", isAvailable = true };
            // An input and a binary sensor go through the same checks: both report pIsOn, and
            // neither takes aOn.
            var pairings = new CPLLCSDKPlatformExtension[] { driver.pair(new CPLLCSDKPairedInputBoolean(driver, input)), driver.pair(new CPLLCSDKPairedBinarySensor(driver, sensor)) };

            foreach (var paired in pairings)
            {
                // Applying with no values succeeds, and the state starts out false.
                Assert.Null(apply(paired));
                Assert.Equal(false, paired.GetPropertyValue(CPLLCSDKDeviceRelay.pIsOn));
                Assert.Throws<KeyNotFoundException>(() => run(paired, CPLLCSDKDeviceRelay.aOn));
            }

            input.isOn = sensor.isOn = true;
            driver.update(input);
            driver.update(sensor);
            foreach (var paired in pairings)
            {
                Assert.Equal(true, paired.GetPropertyValue(CPLLCSDKDeviceRelay.pIsOn));
                Assert.Equal(TileOperations.YES, paired.GetPropertyValue(CPLLCSDKProperties.pnUISubTitle));
            }
        }

        [Fact]
        public void RelayAsLightSwitchesOnLevel()
        {
            var relay = new Relay { ID = "r1", Name = "Lamp", isOn = true, isAvailable = true };
            var light = driver.pair(new CPLLCSDKPairedLight(driver, new SOLNOTECRelayAsLight(relay)));

            // A relay that is on shows as full level, 1.0.
            Assert.Equal(1.0, light.GetPropertyValue(CPLLCSDKDeviceLight.pLevel));

            run(light, CPLLCSDKDeviceLight.aSetLevel, CPLLCSDKDeviceLight.paramLevel, 0.0);
            // Level 0.0 switches the relay off, and any higher level, here 0.4, switches it on.
            run(light, CPLLCSDKDeviceLight.aSetLevel, CPLLCSDKDeviceLight.paramLevel, 0.4);
            Assert.Equal(new[] { "off", "on" }, relay.calls);
        }

        [Fact]
        public void LightTakesLevelsAndStaysStillUnlicensed()
        {
            var device = new Light { ID = "l1", Name = "Light", isOn = true, I = 0.5, isAvailable = true };
            var light = driver.pair(new CPLLCSDKPairedLight(driver, device));

            Assert.Equal(0.5, light.GetPropertyValue(CPLLCSDKDeviceLight.pLevel));
            // Half level with the light on gives the BUTTON_ON subtitle.
            Assert.Equal(FeedbackOperations.BUTTON_ON, light.GetPropertyValue(CPLLCSDKProperties.pnUISubTitle));

            run(light, CPLLCSDKDeviceLight.aSetLevel, CPLLCSDKDeviceLight.paramLevel, 0.25);
            // 3.0 is clamped to 1.0 before it reaches the device.
            run(light, CPLLCSDKDeviceLight.aSetLevel, CPLLCSDKDeviceLight.paramLevel, 3.0);
            Assert.Equal(new[] { 0.25, 1.0 }, device.levels);

            device.I = 0.1;
            driver.update(device);
            // The update changes neither level nor availability here: the level stays 0.5 and
            // pAvailable reads false.
            Assert.Equal(0.5, light.GetPropertyValue(CPLLCSDKDeviceLight.pLevel));
            Assert.Equal(false, light.GetPropertyValue(CPLLCSDKDeviceLight.pAvailable));
        }

        [Fact]
        public void ListRelaysSwitchByIndexAndNameThem()
        {
            var pump = new Relay { ID = "p", Name = "Pump" };
            var fan = new Relay { ID = "f", Name = "Fan" };
            var device = new SOLNOTECBaseDevice { ID = "list", Name = "Relays" };
            var list = driver.pair(new CPLLCSDKPairedListRelays(driver, device));
            // Slots 0 and 2 are filled, and slot 1 stays empty.
            list.setRelay(0, pump);
            list.setRelay(2, fan);
            Assert.Null(apply(list));

            run(list, CPLLCSDKDeviceListRelays.aOn, CPLLCSDKDeviceListRelays.paramIndex, 2L);
            // Index 1 holds no relay, so aOff there reaches nothing, and the pump is never
            // touched.
            run(list, CPLLCSDKDeviceListRelays.aOff, CPLLCSDKDeviceListRelays.paramIndex, 1L);
            Assert.Equal(new[] { "on" }, fan.calls);
            Assert.Empty(pump.calls);

            fan.isOn = true;
            // Updating the list device reads each relay's state into its Relay_<index> property,
            // so the fan's change shows even though only the list was updated.
            driver.update(device);
            Assert.Equal(true, list.GetPropertyValue("Relay_2"));
            Assert.Equal(false, list.GetPropertyValue("Relay_0"));

            Assert.Equal("Fan", list.GetPropertyValue("Relay_2_Name"));
            Assert.True(list.setDeviceName(2, "Ceiling fan"));
            // setDeviceName reports false for the empty slot 1.
            Assert.False(list.setDeviceName(1, "Nothing"));
            Assert.Equal("Ceiling fan", list.GetPropertyValue("Relay_2_Name"));
        }

        [Fact]
        public void ModelRefreshesOnUpdateButNotOnUnlicensedUpdate()
        {
            var device = new Model { ID = "m1", Name = "Generator", Model = "G1", isAvailable = true };
            var model = driver.pair(new CPLLCSDKPairedModel(driver, device));
            Assert.Null(apply(model));
            Assert.Equal("G1", model.GetPropertyValue(CPLLCSDKDeviceModel.pModel));
            // The device is available, but the pairing reports false.
            Assert.Equal(false, model.GetPropertyValue(CPLLCSDKProperties.pnIsAvailable));

            run(model, CPLLCSDKDeviceModel.aRefresh);
            Assert.Equal(1, device.polls);

            device.Model = "G2";
            // The pairing's own Update leaves pModel at G1; only driver.update brings in G2.
            model.Update();
            Assert.Equal("G1", model.GetPropertyValue(CPLLCSDKDeviceModel.pModel));
            driver.update(device);
            Assert.Equal("G2", model.GetPropertyValue(CPLLCSDKDeviceModel.pModel));
        }

        [Fact]
        public void ApplianceRaisesItsAlertsAndStatus()
        {
            var device = new SOLNOTECApplianceDevice { ID = "a1", Name = "Washer", status = "Idle", alerts = { "Done" } };
            var appliance = driver.pair(new CPLLCSDKPairedAppliance(driver, device));
            var raised = new List<string>();
            appliance.EventRaised += raised.Add;

            // Alerts can't be raised before configuration. Afterwards only an alert listed on the
            // device raises. Leak is not listed, so it returns false and raises nothing.
            Assert.False(appliance.alert("Done"));
            Assert.Null(apply(appliance));
            Assert.True(appliance.alert("Done"));
            Assert.False(appliance.alert("Leak"));
            Assert.Equal(new[] { CPLLCSDKDeviceAppliance.eAlert + "Done" }, raised);

            device.status = "Washing";
            driver.update(device);
            // The status text follows the device update.
            Assert.Equal("Washing", appliance.GetPropertyValue(CPLLCSDKDeviceAppliance.pStatus));
        }

        [Fact]
        public void ButtonTriggersItsEventAndTakesPresses()
        {
            var device = new Button { ID = "b1", Name = "Doorbell" };
            var button = driver.pair(new CPLLCSDKPairedButton(driver, device));
            var raised = new List<string>();
            button.EventRaised += raised.Add;
            Assert.Null(apply(button));

            // Across the trigger and the press, exactly one ePressed is raised and one press
            // reaches the device.
            button.Trigger("user");
            run(button, CPLLCSDKDeviceButton.aPress);
            Assert.Equal(new[] { CPLLCSDKDeviceButton.ePressed }, raised);
            Assert.Equal(1, device.presses);

            device.isAvailable = true;
            driver.update(device);
            // Availability follows the device update.
            Assert.Equal(true, button.GetPropertyValue(CPLLCSDKProperties.pnIsAvailable));
        }

        [Fact]
        public void ButtonListPassesPressesToTheDevice()
        {
            var device = new Buttons { ID = "bl", Name = "Keypad", isAvailable = true };
            var list = driver.pair(new CPLLCSDKPairedButtonList(driver, device));
            var raised = new List<string>();
            list.EventRaised += raised.Add;
            Assert.Null(apply(list));

            // Index 1 reaches the device with its values. Index 10 is out of range, so it neither
            // reaches the device nor raises an event.
            run(list, "buttonList100_Press", "value", 1L);
            run(list, "buttonList100_Press", "value", 10L);
            // A press from code raises Pressed0 but doesn't call the device.
            list.press(0);
            Assert.Equal(new[] { "1:" + SOLNOTECDefsDevice.KIND_DRY_CONTACT + "/" + SOLNOTECDefsDevice.KIND_DRY_CONTACT + " 2" }, device.presses);
            Assert.Equal(new[] { "buttonList100_Pressed1", "buttonList100_Pressed0" }, raised);
        }

        [Fact]
        public void InterlockedListKeepsOneCurrentMode()
        {
            var device = new Buttons { ID = "il", Name = "Modes", isAvailable = true };
            // Home starts as the current mode.
            var list = driver.pair(new CPLLCSDKPairedButtonList(driver, device, "Mode", new[] { "Away", "Home", "Night" }, "Home", 3, false));
            Assert.Null(apply(list));
            Assert.Equal("Home", list.GetPropertyValue("listInterlock100_Current"));

            // Pressing index 2 sends Night together with the list's name, Mode. It also makes
            // Night current and moves the active flag from index 1 to index 2.
            run(list, "listInterlock100_Press", "value", 2L);
            Assert.Equal(new[] { "2:Mode/Night" }, device.presses);
            Assert.Equal("Night", list.GetPropertyValue("listInterlock100_Current"));
            Assert.Equal(true, list.GetPropertyValue("listInterlock100_Active2"));
            Assert.Equal(false, list.GetPropertyValue("listInterlock100_Active1"));

            // A press from code changes the current mode without reaching the device.
            list.press(0);
            Assert.Equal("Away", list.GetPropertyValue("listInterlock100_Current"));
            Assert.Single(device.presses);

            device.isAvailable = false;
            driver.update(device);
            // With the device unavailable, a press leaves the current mode at Away.
            run(list, "listInterlock100_Press", "value", 1L);
            Assert.Equal("Away", list.GetPropertyValue("listInterlock100_Current"));
        }

        [Fact]
        public void CoverOpensStopsClosesAndShowsItsState()
        {
            var device = new Cover { ID = "c1", Name = "Blind", hasStop = true, isAvailable = true };
            var cover = driver.pair(new CPLLCSDKPairedCover(driver, device));
            Assert.Null(apply(cover));

            run(cover, CPLLCSDKDeviceTriState.aOpen);
            run(cover, CPLLCSDKDeviceTriState.aStop);
            run(cover, CPLLCSDKDeviceTriState.aClose);
            Assert.Equal(new[] { "open", "stop", "close" }, device.calls);

            // For a cover, isOn true reads as closed, which the subtitle then describes.
            device.isOn = true;
            driver.update(device);
            Assert.Equal(true, cover.GetPropertyValue(CPLLCSDKDeviceTriState.pIsClosed));
            Assert.Equal("Current 'Shade' is closed, click to open", cover.GetPropertyValue(CPLLCSDKProperties.pnUISubTitle));

            // Without hasStop, the pairing builds no stop command.
            var still = driver.pair(new CPLLCSDKPairedCover(driver, new Cover { ID = "c2", Name = "Fixed" }));
            Assert.Null(apply(still));
            Assert.Throws<KeyNotFoundException>(() => run(still, CPLLCSDKDeviceTriState.aStop));
        }
    }
}
