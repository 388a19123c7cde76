using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using Xunit;
using static SOLNOTEC.Tests.TestDriver;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// Job 14: the thermostat UI extension, in a pairing made by a driver (unlicensed: the
    /// thermostat does not ask for the licence). The tests act as the host.
    /// </summary>
    public class ThermostatTests : IDisposable
    {
        /// <summary>
        /// Runs the thermostat's life cycle as a device extension would when linked.
        /// </summary>
        private class Pairing<V> : CPLLCSDKPlatformExtension
        {
            public CPLLCSDKExtensionUIThermostat<V> T;

            public Pairing(CPLLCSDKPlatform owner, string id) : base(owner, id)
            {
            }

            public override void Link()
            {
                CPLLCHVACDevice device = (CPLLCHVACDevice)Device;
                T = new CPLLCSDKExtensionUIThermostat<V>(this, device, Settings, 1);
                T.Link();
                T.establishAttributes();
                T.establishProperties(device.heat, device.cool);
                T.establishActions();
                T.establishEvents();
                T.retrieveAttributes();
                T.updateUI();
            }
        }

        private class Pairing : Pairing<double>
        {
            public Pairing(CPLLCSDKPlatform owner, string id) : base(owner, id)
            {
            }
        }

        private TestDriver driver = new TestDriver();
        private readonly List<string> events = new List<string>();
        private readonly Dictionary<string, object> seen = new Dictionary<string, object>();

        public void Dispose()
        {
            driver.Dispose();
        }

        private static CPLLCHVACDevice hvac()
        {
            return new CPLLCHVACDevice()
            {
                ID = "hvac1",
                Name = "Zone",
                currentMode = "heat",
                currentTemp = 70,
                heat = new SOLNOTECRange() { min = 60, max = 90, step = 1, value = 68 },
                cool = new SOLNOTECRange() { min = 55, max = 85, step = 1, value = 76 },
                auto = new SOLNOTECRange() { min = 60, max = 90, step = 1, value = 72 },
                modes = new Dictionary<string, string>() { ["off"] = "Off", ["heat"] = "Heat", ["cool"] = "Cool", ["auto"] = "Auto", ["dual"] = "Dual" },
            };
        }

        private Pairing pair(CPLLCHVACDevice device, bool useSaveState = false)
        {
            Pairing paired = new Pairing(driver, device.ID);
            paired.Settings.useSaveState = useSaveState;
            driver.pair(paired, device);
            paired.EventRaised += (name) => events.Add(name.Substring(p(paired).Length));
            paired.PropertyChanged += (name, value) => seen[name] = value;
            return paired;
        }

        /// <summary>
        /// Start of the thermostat's names (its Prefix is hidden text, used as it is).
        /// </summary>
        private static string p(Pairing paired)
        {
            return paired.T.Prefix + "1_";
        }

        private static object get(Pairing paired, string name)
        {
            return paired.GetPropertyValue(p(paired) + name);
        }

        private static void set(Pairing paired, string setpoint, double value)
        {
            paired.ExecuteCommand(CPLLCSDKExtensionUIBase.setCommand(p(paired) + setpoint), args((SOLNOTECAction.cValue, value)));
        }

        [Fact]
        public void HeatAndCoolRangesKeptApartWithSeparateSetpoints()
        {
            CPLLCHVACDevice device = hvac();
            Pairing paired = pair(device);

            // Heat 60-90 and cool 55-85: heat max one step below cool max, cool min one above heat min.
            DriverEntityValueRange heat = (DriverEntityValueRange)get(paired, "heatRange");
            DriverEntityValueRange cool = (DriverEntityValueRange)get(paired, "coolRange");
            Assert.Equal((60.0, 84.0), (heat.Min, heat.Max));
            Assert.Equal((61.0, 85.0), (cool.Min, cool.Max));
            Assert.Equal(p(paired) + "heatRange", ((SOLNOTECProperty<double>)paired.Properties[p(paired) + "setHeat"]).RangeProperty);
            Assert.Equal(p(paired) + "coolRange", ((SOLNOTECProperty<double>)paired.Properties[p(paired) + "setCool"]).RangeProperty);

            paired.T.setMode("dual");
            set(paired, "setHeat", 70);
            set(paired, "setCool", 80);
            Assert.Equal((70.0, 80.0), (device.heat.value, device.cool.value));

            // Beyond the heat range: the device gets it, the host is shown the range's end.
            set(paired, "setHeat", 88);
            Assert.Equal(88.0, device.heat.value);
            Assert.Equal(84.0, get(paired, "setHeat"));

            // Dual with heat not below cool puts cool one above heat.
            set(paired, "setHeat", 81);
            paired.T.setMode("dual");
            Assert.Equal(82.0, device.cool.value);
            Assert.Equal(82.0, get(paired, "setCool"));

            // The device reports other setpoints; the same correction reaches it again.
            device.currentMode = "dual";
            device.heat.value = 70;
            device.cool.value = 75;
            paired.T.updateDeviceValues();
            set(paired, "setHeat", 81);
            paired.T.updateDeviceValues();
            Assert.Equal(82.0, device.cool.value);
        }

        [Fact]
        public void HostSetpointReachesDeviceOnlyWhileActiveAndIsSaved()
        {
            CPLLCHVACDevice device = hvac();
            Pairing paired = pair(device);
            int changed = 0;
            paired.T.onHeatSetpointChanged = () => changed++;

            // Heat mode: cool is not active, so the host's cool is refused and shown back.
            set(paired, "setCool", 74);
            Assert.Equal(76.0, device.cool.value);
            Assert.Equal(76.0, get(paired, "setCool"));

            set(paired, "setHeat", 71);
            Assert.Equal(71.0, device.heat.value);
            Assert.Equal(1, changed);
            Assert.Equal(71.0, seen[p(paired) + "setHeat"]);
            Assert.Equal(71L, paired.config.getSaved<long>(p(paired) + "storeHeatSetpointState", 0L));
            Assert.Equal(76L, paired.config.getSaved<long>(p(paired) + "storeCoolSetpointState", 0L));

            // Disabled, or off: nothing reaches the device.
            paired.T.updateUI(true, false);
            set(paired, "setHeat", 65);
            paired.T.updateUI(true, true);
            paired.T.setMode("off");
            set(paired, "setHeat", 66);
            Assert.Equal(71.0, device.heat.value);
            Assert.Equal(1, changed);
        }

        [Fact]
        public void SavedSetpointsAndModeComeBackOnRestart()
        {
            Pairing first = pair(hvac());
            set(first, "setHeat", 71);
            first.T.setMode("cool");
            set(first, "setCool", 74);
            driver = driver.restart();

            CPLLCHVACDevice device = hvac();
            Pairing paired = pair(device, useSaveState: true);

            Assert.Equal((71.0, 74.0, "cool"), (device.heat.value, device.cool.value, device.currentMode));
            Assert.Equal((71.0, 74.0), (get(paired, "setHeat"), get(paired, "setCool")));
            Assert.Equal("cool", get(paired, "tileIcon"));
        }

        [Fact]
        public void ScaledDeviceIsSavedInItsOwnUnitsAndShownInTheView()
        {
            // A Celsius device (heat 10-30, cool 15-35) shown in Fahrenheit (50-86, 59-95); its auto
            // (10-30) is shown in a range of its own (40-80).
            CPLLCHVACDevice celsius = hvac();
            celsius.isCentigrade = true;
            celsius.heat = new SOLNOTECRange() { min = 10, max = 30, step = 0.5, value = 20 };
            celsius.cool = new SOLNOTECRange() { min = 15, max = 35, step = 0.5, value = 25 };
            celsius.auto = new SOLNOTECRange() { min = 10, max = 30, step = 0.5, value = 20 };
            Func<CPLLCSDKHVACScaled> view = () => new CPLLCSDKHVACScaled(celsius, new SOLNOTECRange() { min = 50, max = 86, step = 1 }, new SOLNOTECRange() { min = 59, max = 95, step = 1 }, new SOLNOTECRange() { min = 40, max = 80, step = 1 });

            Pairing paired = pair(view());
            Assert.Equal(68.0, get(paired, "setHeat"));
            set(paired, "setHeat", 77);
            Assert.Equal(25.0, celsius.heat.value, 6);
            Assert.Equal(25.0, paired.config.getSaved<double>(p(paired) + "storeHeatSetpointState", 0.0), 6);
            paired.T.setMode("auto");
            set(paired, "setAuto", 60);
            Assert.Equal(20.0, paired.config.getSaved<double>(p(paired) + "storeAutoSetpointState", 0.0), 6);
            driver = driver.restart();

            celsius.heat.value = 20;
            Pairing again = pair(view(), useSaveState: true);
            Assert.Equal(77.0, (double)get(again, "setHeat"), 6);
            Assert.Equal(25.0, celsius.heat.value, 6);
            Assert.Equal(60.0, (double)get(again, "setAuto"), 6);

            // Whole-number setpoints: cool 92 is saved as 33.33 and comes back as 92.
            again.T.setMode("cool");
            set(again, "setCool", 92);
            driver = driver.restart();
            Pairing<long> whole = new Pairing<long>(driver, "hvac1");
            whole.Settings.useSaveState = true;
            driver.pair(whole, view());
            Assert.Equal(92L, whole.GetPropertyValue(whole.T.Prefix + "1_setCool"));
        }

        [Fact]
        public void ModeChangeSetsIconAndLabelAndRaisesOnOff()
        {
            Pairing paired = pair(hvac());
            List<string> modes = new List<string>();
            paired.T.onModeChanged = modes.Add;
            events.Clear();

            paired.T.setMode("Cool");
            paired.T.updateUI();
            Assert.Equal(("cool", "HVAC Cool", "cool"), (get(paired, "tileIcon"), get(paired, "tileLabel"), paired.GetPropertyValue("Device Icon")));
            Assert.Equal((true, false), (seen[p(paired) + "isCool"], seen[p(paired) + "useHeat"]));
            Assert.Empty(events);

            paired.T.setMode("off");
            paired.T.updateUI();
            Assert.Equal(("off", "Mode Off"), (get(paired, "tileIcon"), get(paired, "tileLabel")));
            Assert.Equal(false, seen[p(paired) + "isCool"]);
            paired.T.setMode("heat");

            Assert.Equal(new[] { "offButton", "onButton" }, events);
            Assert.Equal(new[] { "cool", "off", "heat" }, modes);
        }

        [Fact]
        public void TemperatureCrossingSetpointRaisesRiseAndFall()
        {
            CPLLCHVACDevice device = hvac();
            Pairing paired = pair(device);
            events.Clear();

            // Heat setpoint 68: below, on, above, further above, below again.
            foreach (double temp in new[] { 66.0, 68.0, 70.0, 71.0, 67.0 })
            {
                device.currentTemp = temp;
                paired.T.updateDeviceValues();
            }

            Assert.Equal(new[] { "onConditionFall", "onConditionRise", "onConditionFall" }, events);
        }
    }
}
