using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Device.Lutron
{
    /// <summary>
    /// HomeWorks shade output or shade group: a motor, a single trim or a double trim output.
    /// Position and tilt run 0.0 (closed) to 1.0 (open); the device takes a level of 0 to 100
    /// and a tilt of 0 to 50.
    /// </summary>
    public class LutronShade : SOLNOTECCoverDevice
    {
        readonly private SOLNOTECLutron device;
        private int id;
        private bool isMotorized;
        private bool isBlindOutput;
        private bool isGrouped;
        private string outputType = String.Empty;
        private string area = String.Empty;
        private bool listed = true;
        private List<int> members = new List<int>();

        /// <summary>
        /// A group's ID is Shade-Group-NNN and a single output's is Light-NNN, padded to three
        /// digits, so integration ID 7 gives Shade-Group-007 or Light-007.
        /// </summary>
        internal LutronShade(SOLNOTECLutron device, int integrationId, bool grouped = false)
        {
            this.device = device;
            setIntegrationId(integrationId);
            setIsGrouped(grouped);

            ID = grouped ? string.Format("Shade-Group-{0:000}", integrationId) : string.Format("Light-{0:000}", integrationId);
            Manufacturer = "Lutron";
            Category = SOLNOTECCoverCat.shade;

            hasStop = true;
            hasTransition = true;

            isAvailable = false;     // until the first value arrives
        }

        public int IntegrationID
        {
            get { return id; }
        }

        /// <summary>
        /// The raw level, 0 to 100, that position was taken from.
        /// </summary>
        public double Lift => position * 100.0;

        private void setIntegrationId(int value)
        {
            this.id = value;
        }

        public string OutputType
        {
            get { return outputType; }
        }

        internal void setOutputType(string value)
        {
            this.outputType = value;
        }

        public string Area
        {
            get { return area; }
        }

        internal void setArea(string value)
        {
            this.area = value;
        }

        public bool isMotor
        {
            get { return isMotorized; }
        }

        internal void setIsMotorized(bool value)
        {
            this.isMotorized = value;
        }

        public bool isBlind
        {
            get { return isBlindOutput; }
        }

        internal void setIsBlindOutput(bool value)
        {
            this.isBlindOutput = value;
        }

        public bool isListed
        {
            get { return listed; }
        }

        internal void setIsListed(bool value)
        {
            this.listed = value;
        }

        public bool isGroup
        {
            get { return isGrouped; }
        }

        private void setIsGrouped(bool value)
        {
            this.isGrouped = value;
        }

        /// <summary>
        /// The integration IDs of the group's members.
        /// </summary>
        public List<int> Members
        {
            get { return members; }
        }

        /// <summary>
        /// The given list is stored as it is, so later changes the caller makes to it show through
        /// Members.
        /// </summary>
        internal void setMembers(List<int> value)
        {
            this.members = value;
        }

        public override string ToString()
        {
            return string.Format("Device: [{0}{1}, Name: {2}, Type: {3}, State: {4}, Level: {5}{6}, {7}]",
                isGroup ? "Shade-Group-" : string.Empty, IntegrationID, Name, OutputType, state, position,
                isBlind ? string.Format(", Tilt: {0}", tilt) : string.Empty,
                isAvailable ? "Available" : "Unavailable");
        }

        /// <summary>
        /// The attributes of a single shade output: its name, its area and its output type.
        /// </summary>
        internal void InitInformation(string name, string area, string outputType)
        {
            onConsole?.Invoke(string.Format("LutronShade({0}).InitInformation( '{1}', '{2}', '{3}' )", this.IntegrationID, name, area, outputType));

            // Null attributes become empty strings. An output type that matches no constant leaves
            // both flags false, keeps position enabled and gives the model "Shade PlaceHolder".
            setOutputType(outputType ?? string.Empty);
            setArea(area ?? string.Empty);
            setIsMotorized(OutputType == LutronConsts.cWciDeviceShadeMotor);
            setIsBlindOutput(OutputType == LutronConsts.cWciDeviceShadeDoubleTrim || OutputType == LutronConsts.cWciDeviceShadeSingleTrim);

            hasPosition = !isMotorized;  // a motor has no level
            hasTilt = isBlindOutput;
            Model = isMotorized ? "Motorized Shade" :
                OutputType == LutronConsts.cWciDeviceShadeSingleTrim ? "Blind" :
                OutputType == LutronConsts.cWciDeviceShadeDoubleTrim ? "Front Loading Motorized Shade" :
                "Shade PlaceHolder";
            Address = string.Format("SHD-ADDR-{0:000}", IntegrationID);
            // Area is set above first because the name is built from it.
            Name = getName(name, Area);
        }

        /// <summary>
        /// The attributes of a shade group: its name, its area, its members, whether it is
        /// listed and whether it is a blind group.
        /// </summary>
        internal void InitInformation(string name, string area, List<int> members, bool isListed, bool isBlindOutput)
        {
            onConsole?.Invoke(string.Format("LutronShade({0}).InitInformation( '{1}', '{2}', '{3}', '{4}', '{5}' )", this.IntegrationID, name, area, members?.Count, isListed, isBlindOutput));

            setOutputType(string.Empty);
            setArea(area ?? string.Empty);
            setMembers(members ?? new List<int>());
            setIsListed(isListed);
            setIsBlindOutput(isBlindOutput && !isListed);   // a listed group is never a blind group

            // In this class only the single-output overload sets isMotorized, so here hasPosition
            // follows the value already held.
            hasPosition = !isMotorized;
            hasTilt = isBlind;
            Model = "SHADE GROUP";
            Address = string.Format("SHD-ADDR-{0:000}", IntegrationID);
            Name = getName(name, Area);
        }

        /// <summary>
        /// Examples: name "Blind" in area "Kitchen" gives "Kitchen Blind". "kitchen blind" stays as
        /// it is, because the prefix test ignores case. A blank name for group 12 in that area
        /// gives "Kitchen SHADE GROUP 012".
        /// </summary>
        private string getName(string name, string area)
        {
            onConsole?.Invoke(string.Format("LutronShade({0}).getName( '{1}', '{2}' )", this.IntegrationID, name, area));

            // Blank name => "Shade NNN" or "SHADE GROUP NNN" with the integration number.
            // Otherwise the area goes in front, unless the name already starts with it.
            string raw = String.IsNullOrWhiteSpace(name) ?
                String.Format("{0} {1:000}", isGroup ? "SHADE GROUP" : "Shade", IntegrationID) :
                name.Trim();
            string space = (area ?? string.Empty).Trim();
            if (space.Length == 0 || raw.StartsWith(space, StringComparison.OrdinalIgnoreCase))
            {
                return raw;
            }
            return space + " " + raw;
        }

        /// <summary>
        /// The device's level, 0.0 (closed) to 1.0 (open), from raw 0 to 100.
        /// </summary>
        internal bool UpdateLift(double raw)
        {
            onConsole?.Invoke(string.Format("LutronShade.UpdateLift( {1} ) for {0}", Name, raw));

            double value = clampPosition(raw / 100.0);
            // The first value always counts as a change. After that, a step under 0.005, half a
            // raw unit, is not reported.
            bool changed = !isInitialized || (Math.Abs(value - this.position) >= 0.005);
            this.position = value;
            // Within 0.005 of either end counts as closed or open, and anything between counts as
            // stopped. Raw 42 gives 0.42 and stop, raw 0.3 gives closed, and raw 150 clamps to 1.0
            // and open.
            this.state = value <= 0.005 ? SOLNOTECMoveState.closed : value >= 0.995 ? SOLNOTECMoveState.open : SOLNOTECMoveState.stop;
            // isOn is true only in the closed state.
            this.isOn = (this.state == SOLNOTECMoveState.closed);
            this.isInitialized = true;
            return changed;
        }

        /// <summary>
        /// The device's tilt, 0.0 (closed) to 1.0 (open), from raw 0 to 50; a raw value above
        /// 50 counts down from 100.
        /// </summary>
        internal bool UpdateTilt(double raw)
        {
            onConsole?.Invoke(string.Format("LutronShade.UpdateTilt( {1} ) for {0}", Name, raw));

            // Raw 25 and raw 75 both give 0.5, raw 60 gives 0.8 and raw 100 gives 0.0. There is no
            // first-value rule here, so a first tilt equal to the held one reports no change.
            double value = clampPosition((raw <= 50.0 ? raw : 100.0 - raw) / 50.0);
            bool changed = (Math.Abs(value - this.tilt) >= 0.005);
            this.tilt = value;
            return changed;
        }

        /// <summary>
        /// Whether the device is available; returns true when that changed.
        /// </summary>
        internal bool OnlineTracking(bool value)
        {
            onConsole?.Invoke(string.Format("LutronShade.OnlineTracking( {1} ) for {0}", Name, value));

            bool changed = (value != isAvailable);
            isAvailable = value;
            return changed;
        }

        internal static double clampPosition(double value)
        {
            return value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

        public override void setOpen()
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setOpen() ...", Name, isMotor));
            // A motor moves by a motorized command, not a level. Every other output is sent level
            // 100 here and 0 in setClose.
            if (isMotorized)
            {
                device.setMotorized(this, SOLNOTECLutron.cRaise);
            }
            else
            {
                device.setLevel(this, 100);
            }
        }

        public override void setClose()
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setClose() ...", Name, isMotor));
            if (isMotorized)
            {
                device.setMotorized(this, SOLNOTECLutron.cLower);
            }
            else
            {
                device.setLevel(this, 0);
            }
        }

        public override void setStop()
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setStop() ...", Name, isBlind));
            // The stop command goes to every output type; a blind output then also gets
            // stopTilt.
            device.setMotorized(this, SOLNOTECLutron.cStop);
            if (isBlindOutput)
            {
                device.stopTilt(this);
            }
        }

        public override void setPosition(double value)
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setPosition( {1} ) ...", Name, value, isMotor));
            if (isMotorized)
            {
                return;      // a motor has no level axis
            }
            // Clamping comes first, so out-of-range input sends 0 or 100. Math.Round rounds halves
            // to even: 0.374 sends 37 and 0.125 sends 12.
            device.setLevel(this, (int)Math.Round(clampPosition(value) * 100.0));
        }

        public override void setTiltOpen()
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setTiltOpen() ...", Name, isBlind));
            // Tilt commands are ignored on anything but a blind output. 50 is the top of the
            // device's tilt range.
            if (isBlindOutput)
            {
                device.setTilt(this, 50);
            }
        }

        public override void setTiltClose()
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setTiltClose() ...", Name, isBlind));
            if (isBlindOutput)
            {
                device.setTilt(this, 0);
            }
        }

        public override void setTiltPosition(double value)
        {
            onConsole?.Invoke(string.Format("LutronShade<{0}>.setTiltPosition( {1} ) ...", Name, value, isBlind));
            if (isBlindOutput)
            {
                // The 0.0 to 1.0 tilt maps onto 0 to 50: 0.3 sends 15 and 0.5 sends 25.
                device.setTilt(this, (int)Math.Round(clampPosition(value) * 50.0));
            }
        }
    }
}
