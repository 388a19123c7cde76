using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The scaled view of an HVAC device, for a thermostat that shows other units than the
    /// device's own. The view's heat, cool and auto ranges are in the units shown; Device keeps
    /// its own ranges, values and unit flag. A value maps linearly from a device range to the
    /// view's range of the same setpoint (min to min, max to max): a Celsius device with heat
    /// 10 to 30 shown as 50 to 86 shows 20 as 68. pull copies the device's state into the view;
    /// pushHeat, pushCool and pushAuto hand the view's setpoint back to the device.
    /// </summary>
    public class CPLLCSDKHVACScaled : CPLLCHVACDevice
    {
        public CPLLCSDKHVACScaled(CPLLCHVACDevice device, SOLNOTECRange heat, SOLNOTECRange cool, SOLNOTECRange auto)
        {
            Device = device;
            this.heat = heat;
            this.cool = cool;
            this.auto = auto;
            pull();
        }

        /// <summary>
        /// The device itself, in its own units.
        /// </summary>
        public CPLLCHVACDevice Device { get; private set; }

        /// <summary>
        /// A value in the device range given, in the units shown.
        /// </summary>
        public double toShownSetpoint(double value, SOLNOTECRange range)
        {
            return map(value, range, shown(range));
        }

        /// <summary>
        /// A value shown, in the units of the device range given.
        /// </summary>
        public double toDevice(double value, SOLNOTECRange range)
        {
            return map(value, shown(range), range);
        }

        public void pushHeat()
        {
            Device.heat.value = toDevice(heat.value, Device.heat);
        }

        public void pushCool()
        {
            Device.cool.value = toDevice(cool.value, Device.cool);
        }

        public void pushAuto()
        {
            Device.auto.value = toDevice(auto.value, Device.auto);
        }

        /// <summary>
        /// Takes the device's identity, modes, mode, temperature and setpoints into the view.
        /// </summary>
        public void pull()
        {
            ID = Device.ID;
            Name = Device.Name;
            isAvailable = Device.isAvailable;
            modes = Device.modes;
            currentMode = Device.currentMode;
            useSingleSetPoint = Device.useSingleSetPoint;
            hasCurrentTemp = Device.hasCurrentTemp;
            currentTemp = toShownSetpoint(Device.currentTemp, Device.heat);
            heat.value = toShownSetpoint(Device.heat.value, Device.heat);
            cool.value = toShownSetpoint(Device.cool.value, Device.cool);
            auto.value = toShownSetpoint(Device.auto.value, Device.auto);
        }

        /// <summary>
        /// The view's range of the setpoint whose device range is given; heat for any other.
        /// </summary>
        private SOLNOTECRange shown(SOLNOTECRange range)
        {
            return range == Device.cool ? cool : (range == Device.auto ? auto : heat);
        }

        /// <summary>
        /// A range without width maps nothing: the value passes unchanged.
        /// </summary>
        private static double map(double value, SOLNOTECRange from, SOLNOTECRange to)
        {
            if (from.max == from.min)
            {
                return value;
            }
            return to.min + (value - from.min) * (to.max - to.min) / (from.max - from.min);
        }
    }
}
