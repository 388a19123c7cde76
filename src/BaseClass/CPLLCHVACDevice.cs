using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SOLNOTEC.BaseClass
{	
	public enum CPLLCHVACMode
	{
		auto,off,emergencyHeat,cool,heat,dry,fanOnly
	};

	public enum CPLLCHVACFanMode
	{
		auto,on,silent
	};

	public enum CPLLCHVACSwingMode
	{
		off, on
	};

	public enum CPLLCHVACSmartMode
	{
		off, on
	};

	/// <summary>
	/// A HVAC Device
	/// </summary>
	public class CPLLCHVACDevice: SOLNOTECBaseDevice
	{
		public const string cOff = "Off";
		public const string cOn = "On";
		public const string cAuto = "Auto";
		public const string cCool = "Cool";
		public const string cHeat = "Heat";
		public const string cFan = "Fan";
		public const string cDry = "Dry";
		public const string cDual = "Dual";

		private string _acMode = string.Empty;

		/// <summary>
        /// gets and sets the acMode. This is the air con mode, e.g. cool, heat, auto, off
		/// </summary>
		public string acMode
		{
			get
			{
				return this._acMode;
			}
			set
			{
				this._acMode = value;
			}
		}

		private bool _isCentigrade;
		/// <summary>
        /// gets and sets the isCentigrade
		/// </summary>
		public bool isCentigrade
		{
			get
			{
				return this._isCentigrade;
			}
			set
			{
				this._isCentigrade = value;
			}
		}
		private double _currentTemp;
		/// <summary>
        /// gets and sets the currentTemp
		/// </summary>
		public double currentTemp
		{
			get
			{
				return this._currentTemp;
			}
			set
			{
				this._currentTemp = value;
			}
		}
		private string _currentMode = string.Empty;
		/// <summary>
        /// gets and sets the currentMode
		/// </summary>
		public string currentMode
		{
			get
			{
				return this._currentMode;
			}
			set
			{
				this._currentMode = value;
			}
		}
		private string _currentFanMode = string.Empty;
		/// <summary>
        /// gets and sets the currentFanMode
		/// </summary>
		public string currentFanMode
		{
			get
			{
				return this._currentFanMode;
			}
			set
			{
				this._currentFanMode = value;
			}
		}

		private string _currentSwing = string.Empty;
		/// <summary>
        /// gets and sets the currentSwing
		/// </summary>
		public string currentSwing
		{
			get
			{
				return this._currentSwing;
			}
			set
			{
				this._currentSwing = value;
			}
		}

        private string _currentSmart = string.Empty;
        /// <summary>
        /// gets and sets the currentSmart
        /// </summary>
        public string currentSmart
        {
            get
            {
                return this._currentSmart;
            }
            set
            {
                this._currentSmart = value;
            }
        }

        private int _fanSpeed;
        /// <summary>
        /// gets and sets the fanSpeed number, where 1..n and 0 is Auto
        /// </summary>
        public int fanSpeed
        {
            get
            {
                return this._fanSpeed;
            }
            set
            {
                this._fanSpeed = value;
            }
        }

		private bool _hasCurrentTemp=true;
		/// <summary>
        /// gets and sets the hasCurrentTemp
		/// </summary>
		public bool hasCurrentTemp
		{
			get
			{
				return this._hasCurrentTemp;
			}
			set
			{
				this._hasCurrentTemp = value;
			}
		}

		private bool _hasHumidity;
		/// <summary>
        /// gets and sets the hasHumidity
		/// </summary>
		public bool hasHumidity
		{
			get
			{
				return this._hasHumidity;
			}
			set
			{
				this._hasHumidity = value;
			}
		}
		private double _humidity;
		/// <summary>
        /// gets and sets the humidity
		/// </summary>
		public double humidity
		{
			get
			{
				return this._humidity;
			}
			set
			{
				this._humidity = value;
			}
		}


		private bool _hasSlab;
		/// <summary>
        /// gets and sets the hasSlab
		/// </summary>
		public bool hasSlab
		{
			get
			{
				return this._hasSlab;
			}
			set
			{
				this._hasSlab = value;
			}
		}
		private bool _hasSlabSwitch;
		/// <summary>
        /// gets and sets the hasSlabSwitch
		/// </summary>
		public bool hasSlabSwitch
		{
			get
			{
				return this._hasSlabSwitch;
			}
			set
			{
				this._hasSlabSwitch = value;
			}
		}
		private bool _slabOn;
		/// <summary>
        /// gets and sets the slabOn
		/// </summary>
		public bool slabOn
		{
			get
			{
				return this._slabOn;
			}
			set
			{
				this._slabOn = value;
			}
		}
		private bool _hasFloorTemp;
		/// <summary>
        /// gets and sets the hasFloorTemp
		/// </summary>
		public bool hasFloorTemp
		{
			get
			{
				return this._hasFloorTemp;
			}
			set
			{
				this._hasFloorTemp = value;
			}
		}
		private double _floorTemp;
		/// <summary>
        /// gets and sets the floorTemp
		/// </summary>
		public double floorTemp
		{
			get
			{
				return this._floorTemp;
			}
			set
			{
				this._floorTemp = value;
			}
		}

        private bool _useSingleSetPoint;
        /// <summary>
        /// gets and sets whether a single SP should be used even if Auto has a range defined (won't allow AUTO setting to be changed; just used in change over if needed)
        /// </summary>
        public bool useSingleSetPoint
        {
            get
            {
                return this._useSingleSetPoint;
            }
            set
            {
                this._useSingleSetPoint = value;
            }
        }

        private SOLNOTECRange _heat = new SOLNOTECRange();
        /// <summary>
        /// gets and sets the heat
        /// </summary>
        public SOLNOTECRange heat
		{
			get
			{
				return this._heat;
			}
			set
			{
				this._heat = value;
			}
		}

		private SOLNOTECRange _cool = new SOLNOTECRange();
		/// <summary>
        /// gets and sets the cool
		/// </summary>
		public SOLNOTECRange cool
		{
			get
			{
				return this._cool;
			}
			set
			{
				this._cool = value;
			}
		}

		private SOLNOTECRange _auto = new SOLNOTECRange();
		/// <summary>
        /// gets and sets the auto
		/// </summary>
		public SOLNOTECRange auto
		{
			get
			{
				return this._auto;
			}
			set
			{
				this._auto = value;
			}
		}

		private SOLNOTECRange _slab = new SOLNOTECRange();
		/// <summary>
        /// gets and sets the slab
		/// </summary>
		public SOLNOTECRange slab
		{
			get
			{
				return this._slab;
			}
			set
			{
				this._slab = value;
			}
		}

		private Dictionary<string,string> _modes = new Dictionary<string,string>();
		/// <summary>
        /// gets and sets the modes
		/// </summary>
		public Dictionary<string,string> modes
		{
			get
			{
				return this._modes;
			}
			set
			{
				this._modes = value;
			}
		}

		private Dictionary<string,string> _fanModes = new Dictionary<string,string>();
		/// <summary>
        /// gets and sets the fanModes
		/// </summary>
		public Dictionary<string,string> fanModes
		{
			get
			{
				return this._fanModes;
			}
			set
			{
				this._fanModes = value;
			}
		}

		private Dictionary<string,string> _swingModes = new Dictionary<string,string>();
		/// <summary>
        /// gets and sets the swingModes
		/// </summary>
		public Dictionary<string,string> swingModes
		{
			get
			{
				return this._swingModes;
			}
			set
			{
				this._swingModes = value;
			}
		}

        private Dictionary<string, string> _smartModes = new Dictionary<string, string>();
        /// <summary>
        /// gets and sets the smartModes
        /// </summary>
        public Dictionary<string, string> smartModes
        {
            get
            {
                return this._smartModes;
            }
            set
            {
                this._smartModes = value;
            }
        }

        /// <summary>
        /// True if there are modes
        /// </summary>
        public bool hasModes
		{
			get
			{
				return this.modes.Count > 0;
			}
		}

		/// <summary>
        /// True if there are fan modes
		/// </summary>
		public bool hasFan
		{
			get
			{
				return this.fanModes.Count > 0;
			}
		}

		/// <summary>
        /// True if there are swing modes
		/// </summary>
		public bool hasSwing
		{
			get
			{
				return this.swingModes.Count > 0;
			}
		}

        /// <summary>
        /// True if there are smart modes
        /// </summary>
        public bool hasSmart
        {
            get
            {
                return this.smartModes.Count > 0;
            }
        }

        /// <summary>
        /// True if the device has a thermostat
        /// </summary>
        public bool hasThermostat { get; set; }

        /// <summary>
        /// True if the device has mode synchronization, e.g. can request for mode to sync to group
        /// </summary>
        public bool hasSync { get; set; }

		/// <summary>
        /// Presents the contents of this instance as a single string, e.g. 'HVAC(ID="x", Name="y", ...'
		/// </summary>
		public override string ToString()
		{
			return String.Format("HVAC(ID=\"{0}\", Name=\"{1}\", Limit heat={2}, cool={3}, auto={4}, C={5}, Mode={6}, Fan={7}, Swing={8}, Smart={9})", this.ID, this.Name, this.heat, this.cool, this.auto, this.currentTemp, this.currentMode, this.currentFanMode, this.currentSwing, this.currentSmart);
		}

        /// <summary>
        /// Send mode command 
        /// </summary>
        /// <param name="mode">desired mode to send</param>
        public virtual void sendModeCommand(string mode)
		{
			// nop
		}

		/// <summary>
		/// Send the fan command 
		/// </summary>
		/// <param name="command"></param>
		public virtual void sendFanCommand(string command)
		{
			// nop
		}

		/// <summary>
		/// Send the swing command
		/// </summary>
		/// <param name="command">swing command</param>
		public virtual void sendSwingCommand(string command)
		{
			// nop
		}

        /// <summary>
        /// Send the smart command
        /// </summary>
        /// <param name="command">smart command</param>
        public virtual void sendSmartCommand(string command)
        {
            // nop
        }

        /// <summary>
        /// Set heat setpoint to specific temp
        /// </summary>
        /// <param name="temp">temperature to set heat setpoint to</param>
        public virtual void setHeatTemp(double temp)
		{
			// nop
		}

		/// <summary>
		/// Set cool setpoint to specific temp
		/// </summary>
		/// <param name="temp">temperature to set cool setpoint to</param>
		public virtual void setCoolTemp(double temp)
		{
			// nop
		}

        /// <summary>
		/// Set auto setpoint to specific temp
		/// </summary>
		/// <param name="temp">temperature to set auto setpoint to</param>
		public virtual void setAutoTemp(double temp)
        {
            // nop
        }

        /// <summary>
		/// Set slab heating setpoint to specific temp
		/// </summary>
		/// <param name="temp">temperature to set slab setpoint to</param>
		public virtual void setSlabTemp(double temp)
		{
			// nop
		}

		/// <summary>
		/// Set slab switch on or off
		/// </summary>
		/// <param name="on">on if true</param>
		public virtual void setSlabOn(bool on)
		{
			// nop
		}

		/// <summary>
		/// Set fan speed up to 100%
		/// </summary>
		/// <param name="speed">speed%</param>
		public virtual void setFanSpeed(int speed)
		{
			// nop
		}

        /// <summary>
        /// Sync thermostat mode from device to all other thermostats in group
        /// </summary>
        public virtual void sync()
        {
            // nop
        }
    }
}
