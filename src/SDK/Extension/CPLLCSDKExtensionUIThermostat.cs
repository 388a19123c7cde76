/*
 * Presents an HVAC device as a thermostat UI with heat, cool and auto setpoints, a mode, a current
 * temperature and on/off and condition events, holding values as T, where long gets whole-number
 * handling and every other T goes through Convert as a double. UI edits arrive through set actions
 * and sequence actions, pass the active-mode gate in handleSetAction, are written to the device,
 * pushed through a scaling wrapper when the device is one, saved in device units, and then shown
 * clamped to the limits from applyRange. Device readings flow the other way through
 * updateDeviceValues, which reloads the setpoints, reapplies the mode and raises rise or fall
 * events when the measured temperature crosses the mode's setpoint. The current mode, active
 * flags, limits and last-raised states are fields shared by these paths. establishProperties has
 * to run before establishActions and initializeUI, because only applyRange sets valueType.
 */
using System;
using System.Linq;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIThermostat<T> : CPLLCSDKExtensionUIBase, IThermostat
    {
        /// <summary>
        /// Hands owner, device, settings, cover type and id to the base, then keeps the device;
        /// ranges, properties, actions and events are set up later by the establish calls.
        /// </summary>
        public CPLLCSDKExtensionUIThermostat(
            ICPLLCOwner owner,
            CPLLCHVACDevice device,
            CPLLCSDKDeviceSettings settings,
            int id)
        {
            setOwner(owner);
            setBaseDevice(device);
            setSettings(settings);
            setCoverType(settings.coverType);
            setId(id);
            Prefix = ""
                + "ܐ" + "ܕ" + "Ü" + "Ø" + "Ü" + "ܐ" + "Ü" + "ؘ" + "Ü" + "א" + "ܐ" + "ܕ" + "Ü" + "Ø" + "Ü" + "ܐ"
                + "Ü" + "ؘ" + "Ü" + "ܐ" + "Ü" + "ܐ" + "ܛ" + "ܐ" + "Ü" + "֗" + "ܐ" + "ح" + "Ü" + "ܕ" + "ܐ" + "ܘ"
                + "Ü" + "ܐ" + "Ü" + "ܐ" + "ܕ" + "ܐ" + "Ü" + "؜" + "Ü" + "؛" + "Ü" + "Ý" + "Ü" + "ܙ" + "Ü" + "Þ"
                + "Ü" + "ܚ" + "Ü" + "Ý" + "Ü" + "ܗ" + "Ü" + "؝" + "Ü" + "֗" + "ܐ" + "ؙ" + "Ü" + "ܐ" + "ؙ" + "ܐ"
                + "Ü" + "ܐ" + "Ü" + "ܗ" + "Ü" + "ܐ" + "Ý" + "Ü" + "ܛ"
                + "ܐ" + "Ü" + "ܐ" + "Ü" + "ܐ" + "ؗ" + "ܐ" + "Ü" + "Ü" + "ؗ" + "ܐ" + "Ü" + "ؗ" + "Ü" + "ܐ" + "؛"
                + "Ü" + "ܐ" + "ؖ" + "Ü" + "ܐ" + "Ü" + "ܐ" + "Ø" + "Ü" + "ܕ" + "ܐ" + "ܙ" + "ܕ" + "Ü" + "Ý" + "ܐ"
                + "ܚ" + "Ü" + "ܐ" + "Ø" + "Ü" + "ܐ" + "ܕ" + "ܐ" + "ؘ"
                + "ܐ" + "Ü" + "ܐ" + "ܕ" + "Ü" + "ܗ" + "ܐ" + "ܙ" + "Ü"
                + "Ý" + "ܐ" + "Ü" + "ܕ" + "ܐ" + "Ü" + "ܐ" + "ؙ" + "ܐ"
                + "Ü" + "ܕ" + "Ü" + "ܐ" + "Ü" + "ܙ" + "Ü" + "֗" + "Ü"
                + "ܐ" + "Ü" + "ܐ" + "؜" + "Ü" + "؛" + "Ü" + "Þ" + "Ü"
                + "ؗ" + "Ü" + "ܕ" + "Ü" + "Ý";
            CreateThermostat(device);
        }
        public Action onHeatSetpointChanged { get; set; }
        public Action onCoolSetpointChanged { get; set; }
        public Action onAutoSetpointChanged { get; set; }
        public Action onSetpointChanged { get; set; }
        public Action<string> onModeChanged { get; set; }
        public Action<double> onAutoSetpointTo { get; set; }
        public int totalIDs { get; set; } = 1;
        public T Min { get; set; }
        public T Max { get; set; }
        public T Step { get; set; }
        public T Value { get; set; }
        public T currentTemp { get; set; }
        public string Label { get; set; } = string.Empty;
        public bool hasSave { get; set; } = true;
        public bool hasTile { get; set; } = true;
        public bool hasOnOff { get; set; } = true;
        /// <summary>
        /// Can be a CPLLCSDKHVACScaled wrapper. Mode, modes, flags and setpoint writes in this
        /// class mostly go through this reference, while the unit check and raw saved values go to
        /// the inner device from actualDevice.
        /// </summary>
        private CPLLCHVACDevice Device ;
        private void CreateThermostat(CPLLCHVACDevice device) => Device = device;
        private string valueType;
        private string iconName;
        private string modeLabel;
        /// <summary>
        /// Starts as NaN, which equals no double, so the first notifyCoolChange passes its
        /// comparison; it is set back to NaN wherever a fresh cool value must be pushed again.
        /// </summary>
        private double lastCoolValue = double.NaN;
        private T heatSetpoint;
        private T coolSetpoint;
        private T autoSetpoint;
        private string currentModeName;
        /// <summary>
        /// 0 until the first trigger, 2 after triggerOn and 3 after triggerOff, so each event is
        /// raised once per transition.
        /// </summary>
        private int onOffState;
        /// <summary>
        /// The last sign of current temperature minus setpoint: -1, 0 or 1. It is reset to 0
        /// whenever lastConditionMode no longer matches the current mode.
        /// </summary>
        private int lastCondition;
        private string lastConditionMode = string.Empty;
        private bool heatActive;
        private bool coolActive;
        private bool autoActive;
        /// <summary>
        /// The infinite defaults make clamp pass every value through unchanged until applyRange
        /// sets real limits.
        /// </summary>
        private double heatMin = double.NegativeInfinity;
        private double heatMax = double.PositiveInfinity;
        private double coolMin = double.NegativeInfinity;
        private double coolMax = double.PositiveInfinity;
        /// <summary>
        /// Each name is propertyPrefix plus a fixed suffix, so removeProperties can rebuild exactly
        /// the names that were added.
        /// </summary>
        private string storeHeatKey() => string.Format("{0}storeHeatSetpointState", propertyPrefix());
        private string storeCoolKey() => string.Format("{0}storeCoolSetpointState", propertyPrefix());
        private string storeAutoKey() => string.Format("{0}storeAutoSetpointState", propertyPrefix());
        private string storeModeKey() => string.Format("{0}storeModeState", propertyPrefix());
        private string heatRangeProperty() => string.Format("{0}heatRange", propertyPrefix());
        private string coolRangeProperty() => string.Format("{0}coolRange", propertyPrefix());
        private string heatSetpointProperty() => string.Format("{0}setHeat", propertyPrefix());
        private string coolSetpointProperty() => string.Format("{0}setCool", propertyPrefix());
        private string autoSetpointProperty() => string.Format("{0}setAuto", propertyPrefix());
        private string currentTempProperty() => string.Format("{0}currentTemp", propertyPrefix());
        private string modLabelProperty() => string.Format("{0}modLabel", propertyPrefix());
        private string heatActiveProperty() => string.Format("{0}useHeat", propertyPrefix());
        private string coolActiveProperty() => string.Format("{0}isCool", propertyPrefix());
        private string autoActiveProperty() => string.Format("{0}isAuto", propertyPrefix());
        private string tileIconProperty() => string.Format("{0}tileIcon", propertyPrefix());
        private string tileSubIconProperty() => string.Format("{0}tileSubIcon", propertyPrefix());
        private string tileLabelProperty() => string.Format("{0}tileLabel", propertyPrefix());
        private string tileLabel2Property() => string.Format("{0}tileLabel2", propertyPrefix());
        private string heatActionName() => string.Format("{0}saveHeatSetpoint", propertyPrefix());
        private string coolActionName() => string.Format("{0}saveCoolSetpoint", propertyPrefix());
        private string autoActionName() => string.Format("{0}saveAutoSetpoint", propertyPrefix());
        private string onEventName() => string.Format("{0}onButton", propertyPrefix());
        private string offEventName() => string.Format("{0}offButton", propertyPrefix());
        private string conditionRiseEventName()
        {
            return string.Format("{0}onConditionRise", propertyPrefix());
        }
        private string conditionFallEventName()
        {
            return string.Format("{0}onConditionFall", propertyPrefix());
        }
        public string getIcon() => iconName;
        public string getLabel() => modeLabel;
        public double getDouble() => Convert.ToDouble(Value);
        public long getLong() => Convert.ToInt64(Value);
        private bool isLongType()
        {
            return typeof(T) == typeof(long);
        }
        private string trimmedLabel()
        {
            return (Label ?? string.Empty).Trim();
        }
        private string withLabel(string text)
        {
            // Example: a Label of " Zone " gives "Zone Heat Setpoint"; a null or blank Label gives
            // the text alone.
            return (trimmedLabel().Length == 0) ? text : trimmedLabel() + " " + text;
        }
        private string tileWithLabel(string text)
        {
            // Same prefixing with a leading "Tile ": "Tile Zone Cool Setpoint", or "Tile Cool
            // Setpoint" with no label.
            return (trimmedLabel().Length == 0) ? ("Tile " + text) : ("Tile " + trimmedLabel() + " " + text);
        }
        /// <summary>
        /// Null when Device is a plain device, so every ?. call on it is skipped and the unscaled
        /// value is used instead.
        /// </summary>
        private CPLLCSDKHVACScaled scaledDevice()
        {
            return Device as CPLLCSDKHVACScaled;
        }
        /// <summary>
        /// The wrapped inner device when Device is a wrapper, otherwise Device itself.
        /// </summary>
        private CPLLCHVACDevice actualDevice()
        {
            return scaledDevice()?.Device ?? Device;
        }
        /// <summary>
        /// Decides whether saved setpoints are long (Fahrenheit) or double; establishAttributes,
        /// readSavedSetpoint and storeSetpoint all branch on it, so the stored type and the read
        /// type match.
        /// </summary>
        private bool isFahrenheit()
        {
            return !actualDevice().isCentigrade;
        }
        /// <summary>
        /// Only logs; it releases nothing.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: Disposing...", Id, deviceName()));
        }
        /// <summary>
        /// Saves the inner device's raw setpoints and its mode as attributes. In Fahrenheit the
        /// (long) casts truncate, so 72.9 saves as 72.
        /// </summary>
        public override void establishAttributes()
        {
            CPLLCHVACDevice device = actualDevice();
            double heatValue = device.heat.value;
            double coolValue = device.cool.value;
            double autoValue = device.auto.value;
            string currentMode = device.currentMode;
            onConsole?.Invoke(string.Format("{0}-{1}: ECF positionHeatValue= {2} positionCoolValue= {3} positionAutoValue= {4} currentMode= {5} hasSave= {6}", Id, deviceName(), heatValue, coolValue, autoValue, currentMode, hasSave));
            // With hasSave false nothing is saved, and retrieveAttributes then ignores saved state
            // as well.
            if (!hasSave)
            {
                return;
            }
            if (isFahrenheit())
            {
                this.addSaved<long>(storeHeatKey(), (long)heatValue);
                this.addSaved<long>(storeCoolKey(), (long)coolValue);
                this.addSaved<long>(storeAutoKey(), (long)autoValue);
            }
            else
            {
                this.addSaved<double>(storeHeatKey(), heatValue);
                this.addSaved<double>(storeCoolKey(), coolValue);
                this.addSaved<double>(storeAutoKey(), autoValue);
            }
            this.addSaved<string>(storeModeKey(), currentMode);
        }
        /// <summary>
        /// Restores the setpoints and mode from saved attributes when both the settings and hasSave
        /// allow it, and otherwise from Device. Saved values are in raw device units. With a
        /// wrapper they are converted to shown units for the fields and the wrapper, while the
        /// inner device gets the raw values.
        /// </summary>
        public override void retrieveAttributes()
        {
            bool useSaveState = getSettings().useSaveState && hasSave;
            // A missing saved mode reads as an empty string, which setMode at the end ignores.
            string currentMode = useSaveState ? base.getSaved<string>(storeModeKey(), string.Empty) : Device.currentMode;
            onConsole?.Invoke(string.Format("{0}-{1}: ECF useSaveState= {2} ECF currentMode= {3}", Id, deviceName(), useSaveState, currentMode));
            if (!useSaveState)
            {
                heatSetpoint = toValue(Device.heat.value);
                coolSetpoint = toValue(Device.cool.value);
                autoSetpoint = toValue(Device.auto.value);
            }
            else
            {
                double heatValue = readSavedSetpoint(storeHeatKey());
                double coolValue = readSavedSetpoint(storeCoolKey());
                double autoValue = readSavedSetpoint(storeAutoKey());
                // The raw value goes through toShownSetpoint with the inner device's range for
                // that setpoint, then through toValue; without a wrapper the raw value is used as
                // is.
                heatSetpoint = toValue(scaledDevice()?.toShownSetpoint(heatValue, actualDevice().heat) ?? heatValue);
                coolSetpoint = toValue(scaledDevice()?.toShownSetpoint(coolValue, actualDevice().cool) ?? coolValue);
                autoSetpoint = toValue(scaledDevice()?.toShownSetpoint(autoValue, actualDevice().auto) ?? autoValue);
                actualDevice().heat.value = heatValue;
                actualDevice().cool.value = coolValue;
                actualDevice().auto.value = autoValue;
                // The wrapper gets the values read back from the T fields, so for long T it
                // receives the whole numbers.
                if (scaledDevice() != null)
                {
                    scaledDevice().heat.value = Convert.ToDouble(heatSetpoint);
                    scaledDevice().cool.value = Convert.ToDouble(coolSetpoint);
                    scaledDevice().auto.value = Convert.ToDouble(autoSetpoint);
                }
                // Matches the saved mode to a device mode key ignoring case, so "HEAT" is stored
                // on the devices as their own "heat". With no match the device modes stay as they
                // were, and only setMode below acts on the saved text.
                string mode = Device.modes.Keys.FirstOrDefault(key => string.Equals(key, currentMode, StringComparison.OrdinalIgnoreCase));
                if (mode != null)
                {
                    actualDevice().currentMode = mode;
                    Device.currentMode = mode;
                }
            }
            // trigger is false, so onModeChanged is not fired. setMode still saves the mode and
            // raises the on or off event if the state changes.
            setMode(currentMode, false);
        }
        /// <summary>
        /// For long, Convert.ChangeType rounds to nearest with ties to even, so 72.5 gives 72 and
        /// 73.5 gives 74. clamp and updateDeviceValues use this path, not toValue.
        /// </summary>
        private static T convertTo(object value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }
        /// <summary>
        /// For long T the double is cast first, truncating toward zero: 72.9 gives 72. convertTo
        /// alone would round it to 73. It is rounded to six places first, so a converted 91.99999999
        /// stays 92.
        /// </summary>
        private T toValue(double value)
        {
            return (!isLongType()) ? convertTo(value) : convertTo((long)Math.Round(value, 6));
        }
        /// <summary>
        /// A missing key yields 0; the double comes back from a long read in Fahrenheit and from a
        /// double read otherwise.
        /// </summary>
        private double readSavedSetpoint(string key)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF Attribute {2} isFahrenheit= {3}", Id, deviceName(), key, isFahrenheit()));
            return (!isFahrenheit()) ? base.getSaved<double>(key, 0.0) : base.getSaved<long>(key, 0L);
        }
        /// <summary>
        /// Converts the shown value back to device units through the wrapper, using the inner
        /// device's range, before saving. In Fahrenheit halves round away from zero: 72.5 saves as
        /// 73.
        /// </summary>
        private void storeSetpoint(string key, T value, SOLNOTECRange range)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: Set Attribute {2} value= {3} hasSave= {4}", Id, deviceName(), key, value, hasSave));
            if (!hasSave)
            {
                return;
            }
            double deviceValue = scaledDevice()?.toDevice(Convert.ToDouble(value), range) ?? Convert.ToDouble(value);
            if (isFahrenheit())
            {
                this.storeSaved<long>(key, (long)Math.Round(deviceValue, MidpointRounding.AwayFromZero));
            }
            else
            {
                this.storeSaved<double>(key, deviceValue);
            }
        }
        /// <summary>
        /// Registers the two range properties first, because the setpoint properties below name
        /// them as their ranges. applyRange then fills them and sets valueType, which
        /// establishActions and initializeUI read.
        /// </summary>
        public void establishProperties(SOLNOTECRange heat, SOLNOTECRange cool)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: Add Properties Builder= {2} Cooler= {3}", Id, deviceName(), heat, cool));
            base.addProperty<DriverEntityValueRange>(heatRangeProperty(), null, null, false, null);
            base.addProperty<DriverEntityValueRange>(coolRangeProperty(), null, null, false, null);
            applyRange(heat, cool);
            base.addProperty<string>(tileIconProperty(), null, null, false, null);
            base.addProperty<string>(tileSubIconProperty(), null, null, false, null);
            base.addProperty<string>(tileLabelProperty(), null, null, false, null);
            // With a label and a single setpoint, only the auto setpoint gets true for
            // addProperty's flag; otherwise heat and cool get true and auto false. The auto
            // setpoint and current temp both use the heat range.
            bool listAuto = trimmedLabel().Length > 0 && Device.useSingleSetPoint;
            base.addProperty<T>(heatSetpointProperty(), heatRangeProperty(), null, !listAuto, withLabel("Heat Setpoint"));
            base.addProperty<T>(coolSetpointProperty(), coolRangeProperty(), null, !listAuto, withLabel("Cool Setpoint"));
            base.addProperty<T>(autoSetpointProperty(), heatRangeProperty(), null, listAuto, withLabel("Auto Setpoint"));
            base.addProperty<bool>(heatActiveProperty(), null, null, false, null);
            base.addProperty<bool>(coolActiveProperty(), null, null, false, null);
            base.addProperty<bool>(autoActiveProperty(), null, null, false, null);
            base.addProperty<T>(currentTempProperty(), heatRangeProperty(), null, true, withLabel("Current Temp"));
            base.addProperty<string>(tileLabel2Property(), null, null, false, null);
            // modLabel is the only property added after base.establishProperties runs.
            base.establishProperties();
            base.addProperty<string>(modLabelProperty(), null, null, false, null);
        }
        /// <summary>
        /// Removes the three set commands, the three sequence actions and every property
        /// establishProperties added, plus prVisible and prEnable.
        /// </summary>
        public void removeProperties()
        {
            onConsole?.Invoke(Id + "-" + deviceName() + ": Remove Properties");
            foreach (string actionProp in new[] { heatSetpointProperty(), coolSetpointProperty(), autoSetpointProperty() })
            {
                removeAction(CPLLCSDKExtensionUIBase.setCommand(actionProp));
            }
            removeAction(heatActionName());
            removeAction(coolActionName());
            removeAction(autoActionName());
            foreach (string propertyName in new[]
            {
                heatRangeProperty(), coolRangeProperty(), tileIconProperty(), tileSubIconProperty(), tileLabelProperty(),
                heatSetpointProperty(), coolSetpointProperty(), autoSetpointProperty(), heatActiveProperty(), coolActiveProperty(), autoActiveProperty(), currentTempProperty(), tileLabel2Property(), prVisible, prEnable, modLabelProperty()
            })
            {
                removeProperty(propertyName);
            }
        }
        private T clampHeat(T value)
        {
            return clamp(value, heatMin, heatMax);
        }
        private T clampCool(T value)
        {
            return clamp(value, coolMin, coolMax);
        }
        /// <summary>
        /// A value out of range snaps to the nearest limit converted to T: with min 60 and max 89,
        /// 95 gives 89. If max is below min, the limits are ignored and the value comes back
        /// unchanged.
        /// </summary>
        private static T clamp(T value, double min, double max)
        {
            double n = Convert.ToDouble(value);
            if (max < min)
            {
                return value;
            }
            if (n < min)
            {
                return convertTo(min);
            }
            if (n > max)
            {
                return convertTo(max);
            }
            return value;
        }
        /// <summary>
        /// Reapplies limits and range properties after they have been established, for example when
        /// the device reports new ranges.
        /// </summary>
        public void updateRange(SOLNOTECRange heat, SOLNOTECRange cool)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: Update Range Heater= {2} Cooler= {3}", Id, deviceName(), heat, cool));
            applyRange(heat, cool);
        }
        /// <summary>
        /// Stores the limits the clamps use and publishes the range properties. With separate
        /// setpoints heat must stay below cool: heat 60–90 and cool 60–90 with step 1 give a heat
        /// max of 89 and a cool min of 61.
        /// </summary>
        private void applyRange(SOLNOTECRange heat, SOLNOTECRange cool)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF Set Range Heater= {2} Cooler= {3}", Id, deviceName(), heat, cool));
            double limitedHeatMax = heat.max;
            double limitedCoolMin = cool.min;
            // With a single setpoint the two ranges are used exactly as given.
            if (!Device.useSingleSetPoint)
            {
                if (limitedHeatMax >= cool.max)
                {
                    limitedHeatMax = cool.max - heat.step;
                }
                if (limitedCoolMin <= heat.min)
                {
                    limitedCoolMin = heat.min + cool.step;
                }
            }
            heatMin = heat.min;
            heatMax = limitedHeatMax;
            coolMin = limitedCoolMin;
            coolMax = cool.max;
            // For long T the published limits are truncated, so a max of 89.5 shows as 89, while
            // the clamp fields keep the unrounded doubles.
            if (isLongType())
            {
                this.setProperty<DriverEntityValueRange>(heatRangeProperty(), new DriverEntityValueRange((double)(long)heat.min, (double)(long)limitedHeatMax, (double)(long)heat.step));
                this.setProperty<DriverEntityValueRange>(coolRangeProperty(), new DriverEntityValueRange((double)(long)limitedCoolMin, (double)(long)cool.max, (double)(long)cool.step));
                valueType = "longint";
            }
            else
            {
                this.setProperty<DriverEntityValueRange>(heatRangeProperty(), new DriverEntityValueRange(heat.min, limitedHeatMax, heat.step));
                this.setProperty<DriverEntityValueRange>(coolRangeProperty(), new DriverEntityValueRange(limitedCoolMin, cool.max, cool.step));
                valueType = "double";
            }
        }
        /// <summary>
        /// Rebuilds the sequence actions, removing each one by name before it may be added again.
        /// Heat and cool actions exist only when the device lists that mode and setpoints are
        /// separate. The auto action exists when the device lists an auto mode or uses a single
        /// setpoint. The three set actions for the setpoint properties are added on every call.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF SetActions singleSetPoint = {2}", Id, deviceName(), Device.useSingleSetPoint));
            bool singleSetPoint = Device.useSingleSetPoint;
            removeAction(heatActionName());
            if (Device.modes.ContainsKey("heat") && !singleSetPoint)
            {
                this.addSequenceAction<T>(heatActionName(), tileWithLabel("Heat Setpoint"), "Stores the most recent Heat Setpoint", handleHeatSetpoint, valueType, heatRangeProperty(), null);
            }
            removeAction(coolActionName());
            if (Device.modes.ContainsKey("cool") && !singleSetPoint)
            {
                this.addSequenceAction<T>(coolActionName(), tileWithLabel("Cool Setpoint"), "Stores the most recent Cool Setpoint", handleCoolSetpoint, valueType, coolRangeProperty(), null);
            }
            removeAction(autoActionName());
            if (Device.modes.ContainsKey("auto") | singleSetPoint)
            {
                // Takes the heat range and the auto handler in both cases; only the label depends
                // on singleSetPoint.
                this.addSequenceAction<T>(autoActionName(), tileWithLabel(singleSetPoint ? "Auto Setpoint" : "Heat"), "Stores the most recent Setpoint", handleAutoSetpoint, valueType, heatRangeProperty(), null);
            }
            this.addSetAction<T>(heatSetpointProperty(), setHeatFromUI);
            this.addSetAction<T>(coolSetpointProperty(), setCoolFromUI);
            this.addSetAction<T>(autoSetpointProperty(), setAutoFromUI);
        }
        /// <summary>
        /// Gate for edits: when the setpoint's mode is active the handler applies the new value,
        /// otherwise the property is set back to the current clamped setpoint, undoing the edit on
        /// screen. Example: in heat mode coolActive is false, so a cool edit reverts.
        /// </summary>
        private void handleSetAction(bool active, string property, T shownValue, T value, System.Action<T> handler)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: Set Save State prop= {2}, value= {3}, saveState= {4}", Id, deviceName(), property, value, active));
            if (active)
            {
                handler(value);
            }
            else
            {
                this.setProperty<T>(property, shownValue);
            }
        }
        /// <summary>
        /// Applies a heat setpoint: it keeps the value in the field and in Value, writes it to
        /// Device, pushes it through a wrapper, and saves it in device units. The property and
        /// callbacks are then updated in one batch. Nothing happens while isActive is false.
        /// </summary>
        protected virtual void handleHeatSetpoint(T value)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: handleHeatSetpoint value= {2}, isActive= {3}", Id, deviceName(), value, isActive));
            if (!isActive)
            {
                return;
            }
            heatSetpoint = value;
            Value = value;
            // getDouble reads Value, so Value must be assigned first.
            Device.heat.value = getDouble();
            scaledDevice()?.pushHeat();
            storeSetpoint(storeHeatKey(), heatSetpoint, actualDevice().heat);
            using (IDisposable disposableBatch = getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                // The device and saved values stay unclamped; only the shown property is clamped,
                // so 95 with a heat max of 89 shows 89.
                this.setProperty<T>(heatSetpointProperty(), clampHeat(heatSetpoint));
                onSetpointChanged?.Invoke();
                onHeatSetpointChanged?.Invoke();
                showSetpointAsTemp();
            }
        }
        /// <summary>
        /// Same flow as the heat handler, for the cool setpoint and the cool limits.
        /// </summary>
        protected virtual void handleCoolSetpoint(T value)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: handleCoolSetpoint value= {2}, isActive= {3}", Id, deviceName(), value, isActive));
            if (!isActive)
            {
                return;
            }
            coolSetpoint = value;
            Value = value;
            // Clears the last notified cool value, so a later dual-mode correction in
            // notifyCoolChange is pushed even if it equals an earlier one.
            lastCoolValue = double.NaN;
            Device.cool.value = getDouble();
            scaledDevice()?.pushCool();
            storeSetpoint(storeCoolKey(), coolSetpoint, actualDevice().cool);
            using (IDisposable disposableBatch = getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<T>(coolSetpointProperty(), clampCool(coolSetpoint));
                onSetpointChanged?.Invoke();
                onCoolSetpointChanged?.Invoke();
                showSetpointAsTemp();
            }
        }
        /// <summary>
        /// Same flow for the auto setpoint. Its property is clamped with the heat limits, while
        /// onAutoSetpointTo receives the unclamped value.
        /// </summary>
        protected virtual void handleAutoSetpoint(T value)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: handleAutoSetpoint value= {2}, isActive= {3}", Id, deviceName(), value, isActive));
            if (!isActive)
            {
                return;
            }
            autoSetpoint = value;
            Value = value;
            Device.auto.value = getDouble();
            scaledDevice()?.pushAuto();
            storeSetpoint(storeAutoKey(), autoSetpoint, actualDevice().auto);
            using (IDisposable disposableBatch = getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<T>(autoSetpointProperty(), clampHeat(autoSetpoint));
                onSetpointChanged?.Invoke();
                onAutoSetpointChanged?.Invoke();
                onAutoSetpointTo?.Invoke(Convert.ToDouble(value));
                showSetpointAsTemp();
            }
        }
        /// <summary>
        /// Without a temperature sensor, the current-temp property shows the active mode's
        /// setpoint. Off, fan and unknown modes keep Value as it was.
        /// </summary>
        private void showSetpointAsTemp()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF setSetpointHeatOrAuto mode= {2} hasCurrentTemp= {3}", Id, deviceName(), currentModeName, Device.hasCurrentTemp));
            if (Device.hasCurrentTemp)
            {
                return;
            }
            bool singleSetPoint = Device.useSingleSetPoint;
            switch (currentModeName)
            {
                case "heat":
                case "dry":
                    Value = (singleSetPoint ? autoSetpoint : heatSetpoint);
                    break;
                case "cool":
                    Value = (singleSetPoint ? autoSetpoint : coolSetpoint);
                    break;
                case "auto":
                    Value = autoSetpoint;
                    break;
                default:
                    break;
            }
            this.setProperty<T>(currentTempProperty(), Value);
        }
        /// <summary>
        /// On and off events are added only with hasOnOff, while condition events are always added.
        /// The flag set here gates raising in triggerOn, triggerOff and checkCondition.
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke(Id + "-" + deviceName() + ": ECF  establishEvents");
            if (hasOnOff)
            {
                addEvent(onEventName(), withLabel("OnEvent"));
                addEvent(offEventName(), withLabel("OffEvent"));
            }
            addEvent(conditionRiseEventName(), withLabel("onConditionRiseEvent"));
            addEvent(conditionFallEventName(), withLabel("onConditionFallEvent"));
            setEventsEstablished(true);
        }
        /// <summary>
        /// Raises rise when the temperature moves above the mode's setpoint and fall when it moves
        /// below it. Example with setpoint 72 and readings 71, 72, 73: 71 gives -1 and a fall
        /// event, 72 is equal and changes nothing, and 73 gives 1 and a rise event. Nothing happens
        /// without a sensor or in off, fan and unknown modes.
        /// </summary>
        private void checkCondition()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF ShortCircuit mode= {2} currentTemp= {3} lastCondition ={4} hasCurrentTemp= {5}", Id, deviceName(), currentModeName, currentTemp, lastCondition, Device.hasCurrentTemp));
            if (!Device.hasCurrentTemp)
            {
                return;
            }
            // A mode change resets the last sign, so the first unequal reading in the new mode
            // raises an event for whichever side it falls on.
            if (currentModeName != lastConditionMode)
            {
                lastConditionMode = currentModeName;
                lastCondition = 0;
            }
            bool singleSetPoint = Device.useSingleSetPoint;
            double setpoint;
            switch (currentModeName)
            {
                case "heat":
                case "dry":
                    {
                        setpoint = Convert.ToDouble(singleSetPoint ? autoSetpoint : heatSetpoint);
                        break;
                    }
                case "cool":
                    {
                        setpoint = Convert.ToDouble(singleSetPoint ? autoSetpoint : coolSetpoint);
                        break;
                    }
                case "auto":
                    setpoint = Convert.ToDouble(autoSetpoint);
                    break;
                default:
                    return;
            }
            double temperature = Convert.ToDouble(currentTemp);
            int newCondition = (temperature > setpoint) ? 1 : ((temperature < setpoint) ? -1 : 0);
            // An equal reading keeps the old sign, so hovering at the setpoint does not raise
            // again.
            if (newCondition == 0 || newCondition == lastCondition)
            {
                return;
            }
            // The sign is recorded even before events exist, so the first event after that needs a
            // new crossing.
            lastCondition = newCondition;
            if (eventsEstablished())
            {
                raiseEvent((newCondition > 0) ? conditionRiseEventName() : conditionFallEventName());
            }
        }
        /// <summary>
        /// Raises the on event only when the state is not already on. The state becomes on either
        /// way, so with hasOnOff false or events not yet established the transition passes without
        /// an event.
        /// </summary>
        public void triggerOn()
        {
            onConsole?.Invoke(Id + "-" + deviceName() + ": ECF eventButtonOn");
            if (onOffState != 2 && eventsEstablished() && hasOnOff)
            {
                raiseEvent(onEventName());
            }
            onOffState = 2;
        }
        /// <summary>
        /// Mirror of triggerOn for the off state and off event.
        /// </summary>
        public void triggerOff()
        {
            onConsole?.Invoke(Id + "-" + deviceName() + ": ECF eventButtonOff");
            if (onOffState != 3 && eventsEstablished() && hasOnOff)
            {
                raiseEvent(offEventName());
            }
            onOffState = 3;
        }
        /// <summary>
        /// Builds the layout text: a top line at indent with the id, tile icon and tile label, then
        /// rows at indent + 3 for each setpoint with its active flag, for current temp with both
        /// labels, and for the sub icon with uiCommon. Only the last row passes true to
        /// uiEndofLine.
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF createUI indent= {2} device= {3}", Id, deviceName(), indent, valueType));
            return ""
                + CPLLCSDKUIX.uiBeginOfLine("", indent) + CPLLCSDKUIX.uiId(Id) + CPLLCSDKUIX.uiBound("", tileIconProperty()) + CPLLCSDKUIX.uiBound("", tileLabelProperty()) + CPLLCSDKUIX.uiEndofLine(false)
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3) + CPLLCSDKUIX.uiBound("", heatSetpointProperty()) + CPLLCSDKUIX.uiBound("", heatActiveProperty()) + CPLLCSDKUIX.uiEndofLine(false)
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3) + CPLLCSDKUIX.uiBound("", coolSetpointProperty()) + CPLLCSDKUIX.uiBound("", coolActiveProperty()) + CPLLCSDKUIX.uiEndofLine(false)
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3) + CPLLCSDKUIX.uiBound("", autoSetpointProperty()) + CPLLCSDKUIX.uiBound("", autoActiveProperty()) + CPLLCSDKUIX.uiEndofLine(false)
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3) + CPLLCSDKUIX.uiBound("", currentTempProperty()) + CPLLCSDKUIX.uiBound("", modLabelProperty()) + CPLLCSDKUIX.uiBound("", tileLabel2Property()) + CPLLCSDKUIX.uiEndofLine(false)
                + CPLLCSDKUIX.uiBeginOfLine(indent + 3) + CPLLCSDKUIX.uiBound("", tileSubIconProperty()) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
        /// <summary>
        /// Sets icon, label, the shown Value and the active flags for the mode, then saves the
        /// mode, reports it when trigger is true, and raises off for "off" and on for any other
        /// mode. Null or empty input is ignored.
        /// </summary>
        public void setMode(string mode, bool trigger = true)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF setMode mode= {2} trigger = {3}", Id, deviceName(), mode, trigger));
            if (string.IsNullOrEmpty(mode))
            {
                return;
            }
            bool singleSetPoint = Device.useSingleSetPoint;
            // Cases compare lower-case text, so "Heat" and "HEAT" both select heat, and the
            // lower-case name is what gets saved and reported.
            currentModeName = mode.ToLower();
            switch (currentModeName)
            {
                case "off":
                    iconName = "off";
                    modeLabel = "Mode Off";
                    setActiveStates(false, false, false);
                    break;
                case "heat":
                    iconName = "heat";
                    modeLabel = "HVAC Heat";
                    Value = (singleSetPoint ? autoSetpoint : heatSetpoint);
                    setActiveStates(true, false, false);
                    break;
                case "cool":
                    iconName = "cool";
                    modeLabel = "HVAC Cool";
                    Value = (singleSetPoint ? autoSetpoint : coolSetpoint);
                    setActiveStates(false, true, false);
                    break;
                case "fan":
                    iconName = "normal";
                    modeLabel = "Hold numeric";
                    setActiveStates(false, false, false);
                    break;
                case "dry":
                    iconName = "dry";
                    modeLabel = "Mode Dry";
                    Value = (singleSetPoint ? autoSetpoint : heatSetpoint);
                    setActiveStates(true, false, false);
                    break;
                case "auto":
                    iconName = "auto";
                    modeLabel = "auto";
                    Value = autoSetpoint;
                    setActiveStates(false, false, true);
                    break;
                case "dual":
                    // Dual needs cool above heat: heat 72 and cool 70 give a cool of 73. That
                    // value is saved, shown clamped and pushed to the device through
                    // notifyCoolChange.
                    if (Convert.ToDouble(heatSetpoint) >= Convert.ToDouble(coolSetpoint))
                    {
                        coolSetpoint = convertTo(Convert.ToDouble(heatSetpoint) + 1.0);
                        storeSetpoint(storeCoolKey(), coolSetpoint, actualDevice().cool);
                        this.setProperty<T>(coolSetpointProperty(), clampCool(coolSetpoint));
                        notifyCoolChange();
                    }
                    iconName = "auto";
                    modeLabel = "Mode Dual";
                    setActiveStates(true, true, false);
                    break;
                // An unknown mode shows its original text as the label, with all flags off.
                default:
                    iconName = "auto";
                    modeLabel = mode;
                    setActiveStates(false, false, false);
                    break;
            }
            if (hasSave)
            {
                this.storeSaved<string>(storeModeKey(), currentModeName);
            }
            if (trigger)
            {
                onModeChanged?.Invoke(currentModeName);
            }
            // Fan, dry, dual and unknown modes all count as on.
            if (currentModeName == "off")
            {
                triggerOff();
            }
            else
            {
                triggerOn();
            }
        }
        /// <summary>
        /// Pushes a corrected dual-mode cool value to the device and the callbacks, once per
        /// distinct value and only while isActive. Value is swapped to the cool setpoint while the
        /// callbacks run, so handlers reading Value see it, and it is then restored.
        /// </summary>
        private void notifyCoolChange()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF notifyTileMessage positionCoolValue = {2}, lastValue ={3} isActive ={4}", Id, deviceName(), coolSetpoint, lastCoolValue, isActive));
            double cool = Convert.ToDouble(coolSetpoint);
            if (isActive && cool != lastCoolValue)
            {
                lastCoolValue = cool;
                Device.cool.value = cool;
                scaledDevice()?.pushCool();
                T value = Value;
                Value = coolSetpoint;
                onSetpointChanged?.Invoke();
                onCoolSetpointChanged?.Invoke();
                Value = value;
            }
        }
        /// <summary>
        /// With a single setpoint the heat and cool flags are forced false, and auto turns on
        /// whenever any flag is on: heat mode gives false, false, true. With separate setpoints
        /// auto is on only in auto mode, and dual gives heat and cool true.
        /// </summary>
        private void setActiveStates(bool heat, bool cool, bool auto)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF setModSubIcon RiseActive = {2}, FallActive = {3}, EmergencyActive = {4}", Id, deviceName(), heat, cool, auto));
            bool singleSetPoint = Device.useSingleSetPoint;
            bool autoOn = (heat | cool | auto) && (auto | singleSetPoint);
            heatActive = heat && !singleSetPoint;
            coolActive = cool && !singleSetPoint;
            autoActive = autoOn;
            using (IDisposable disposableBatch = getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<bool>(heatActiveProperty(), heat && !singleSetPoint);
                this.setProperty<bool>(coolActiveProperty(), cool && !singleSetPoint);
                this.setProperty<bool>(autoActiveProperty(), autoOn);
            }
        }
        /// <summary>
        /// Shows valueType, set by applyRange, in both label properties, then the current Value and
        /// the clamped setpoints. It marks the UI initialized, so updateUI calls it only once.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF initializeUI Mode= {2} value= {3}", Id, deviceName(), valueType, Value));
            this.setProperty<string>(modLabelProperty(), valueType);
            this.setProperty<string>(tileLabel2Property(), valueType);
            this.setProperty<T>(currentTempProperty(), Value);
            this.setProperty<T>(heatSetpointProperty(), clampHeat(heatSetpoint));
            this.setProperty<T>(coolSetpointProperty(), clampCool(coolSetpoint));
            this.setProperty<T>(autoSetpointProperty(), clampHeat(autoSetpoint));
            setUiInitialized(true);
        }
        /// <summary>
        /// Reloads the sensor temperature and setpoints from Device with convertTo, then reapplies
        /// the mode without onModeChanged and checks for condition events against the new values.
        /// </summary>
        public override void updateDeviceValues()
        {
            onConsole?.Invoke(Id + "-" + deviceName() + ": ECF updateDeviceValues");
            currentTemp = convertTo(Device.currentTemp);
            autoSetpoint = convertTo(Device.auto.value);
            heatSetpoint = convertTo(Device.heat.value);
            coolSetpoint = convertTo(Device.cool.value);
            // The device's cool replaces the last one notified, so a dual correction reaches it again.
            lastCoolValue = double.NaN;
            // setMode takes Value from the fresh setpoints and, in dual mode, can raise cool;
            // checkCondition then compares against these values.
            setMode(Device.currentMode, false);
            checkCondition();
        }
        /// <summary>
        /// Only stores the value. It is shown by the next updateUI, but updateDeviceValues
        /// overwrites it with Device.currentTemp.
        /// </summary>
        public void setCurrentTemp(T value)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF setCurrentTemp {2}", Id, deviceName(), value));
            currentTemp = value;
        }
        /// <summary>
        /// Shows the measured temperature when the device has a sensor and Value otherwise. The
        /// mode label is the mode text with a sensor and "1" without one. "Device Icon", "Device
        /// Label" and "Tile 1 Label" are written only when tiles are not skipped and hasTile is
        /// true.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0}-{1}: ECF updateUI value= {2} visible= {3}", Id, deviceName(), Value, visible));
            if (!uiInitialized())
            {
                initializeUI();
            }
            base.updateUI(visible, enabled);
            if (Device.hasCurrentTemp)
            {
                this.setProperty<T>(currentTempProperty(), currentTemp);
            }
            else
            {
                this.setProperty<T>(currentTempProperty(), Value);
            }
            this.setProperty<T>(heatSetpointProperty(), clampHeat(heatSetpoint));
            this.setProperty<T>(coolSetpointProperty(), clampCool(coolSetpoint));
            this.setProperty<T>(autoSetpointProperty(), clampHeat(autoSetpoint));
            string icon = getIcon();
            string label = getLabel();
            this.setProperty<string>(tileIconProperty(), icon);
            this.setProperty<string>(tileSubIconProperty(), icon);
            if (Device.hasCurrentTemp)
            {
                this.setProperty<string>(modLabelProperty(), label);
            }
            else
            {
                this.setProperty<string>(modLabelProperty(), "1");
            }
            this.setProperty<string>(tileLabelProperty(), label);
            if (skipTile() || !hasTile)
            {
                return;
            }
            this.setProperty<string>("Device Icon", icon);
            this.setProperty<string>("Device Label", label);
            this.setProperty<string>("Tile 1 Label", label);
        }
        /// <summary>
        /// Set-action handlers: each passes its own active flag and its current clamped value to
        /// fall back to, and auto uses the heat limits.
        /// </summary>
        private void setHeatFromUI(T value)
        {
            handleSetAction(heatActive, heatSetpointProperty(), clampHeat(heatSetpoint), value, handleHeatSetpoint);
        }
        private void setCoolFromUI(T value)
        {
            handleSetAction(coolActive, coolSetpointProperty(), clampCool(coolSetpoint), value, handleCoolSetpoint);
        }
        private void setAutoFromUI(T value)
        {
            handleSetAction(autoActive, autoSetpointProperty(), clampHeat(autoSetpoint), value, handleAutoSetpoint);
        }
    }
}
