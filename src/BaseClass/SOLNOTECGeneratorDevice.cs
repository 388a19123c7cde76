namespace SOLNOTEC.BaseClass
{
	using System;
	using Crestron.SimplSharp;

	// Generator

	/// <summary>
	/// A SOLNOTEC Generator Device
	/// </summary>
	public class SOLNOTECGeneratorDevice : SOLNOTECBaseDevice
	{
		// ctor
		/// <summary>
		/// Creates a SOLNOTECGeneratorDevice
		/// </summary>
		public SOLNOTECGeneratorDevice()
		{
			// nop
		}

		private SOLNOTECGeneratorStatus _status;
		/// <summary>
		/// gets and sets the status
		/// </summary>
		public SOLNOTECGeneratorStatus status
		{
			get
			{
				return this._status;
			}
			set
			{
				this._status = value;
			}
		}

		private string _statusText = string.Empty;
		/// <summary>
		/// gets and sets the status text
		/// </summary>
		public string statusText
		{
			get
			{
				return this._statusText;
			}
			set
			{
				this._statusText = value;
			}
		}

		/// <summary>
		/// whether the device is running or not
		/// </summary>
		public bool isRunning
		{
			get
			{
				return this.status == SOLNOTECGeneratorStatus.running || this.status == SOLNOTECGeneratorStatus.exercising;
			}
		}

		private bool _hasUtility;
		/// <summary>
		/// gets and sets the hasUtility
		/// </summary>
		public bool hasUtility
		{
			get
			{
				return this._hasUtility;
			}
			set
			{
				this._hasUtility = value;
			}
		}
		private bool _isUtilityLost;
		/// <summary>
		/// gets and sets the isUtilityLost
		/// </summary>
		public bool isUtilityLost
		{
			get
			{
				return this._isUtilityLost;
			}
			set
			{
				this._isUtilityLost = value;
			}
		}

		private bool _hasFault;
		/// <summary>
		/// gets and sets the hasFault
		/// </summary>
		public bool hasFault
		{
			get
			{
				return this._hasFault;
			}
			set
			{
				this._hasFault = value;
			}
		}
		private string _faultCode = string.Empty;
		/// <summary>
		/// gets and sets the faultCode
		/// </summary>
		public string faultCode
		{
			get
			{
				return this._faultCode;
			}
			set
			{
				this._faultCode = value;
			}
		}
		private string _faultText = string.Empty;
		/// <summary>
		/// gets and sets the faultText
		/// </summary>
		public string faultText
		{
			get
			{
				return this._faultText;
			}
			set
			{
				this._faultText = value;
			}
		}

		private bool _hasMaintenance;
		/// <summary>
		/// gets and sets the hasMaintenance
		/// </summary>
		public bool hasMaintenance
		{
			get
			{
				return this._hasMaintenance;
			}
			set
			{
				this._hasMaintenance = value;
			}
		}
		private bool _maintenanceDue;
		/// <summary>
		/// gets and sets the maintenanceDue
		/// </summary>
		public bool maintenanceDue
		{
			get
			{
				return this._maintenanceDue;
			}
			set
			{
				this._maintenanceDue = value;
			}
		}
		private string _maintenanceText = string.Empty;
		/// <summary>
		/// gets and sets the maintenanceText
		/// </summary>
		public string maintenanceText
		{
			get
			{
				return this._maintenanceText;
			}
			set
			{
				this._maintenanceText = value;
			}
		}

		private bool _hasBattery;
		/// <summary>
		/// gets and sets the hasBattery
		/// </summary>
		public bool hasBattery
		{
			get
			{
				return this._hasBattery;
			}
			set
			{
				this._hasBattery = value;
			}
		}
		private double _batteryVolts;
		/// <summary>
		/// gets and sets the batteryVolts
		/// </summary>
		public double batteryVolts
		{
			get
			{
				return this._batteryVolts;
			}
			set
			{
				this._batteryVolts = value;
			}
		}

		private bool _hasRunHours;
		/// <summary>
		/// gets and sets the hasRunHours
		/// </summary>
		public bool hasRunHours
		{
			get
			{
				return this._hasRunHours;
			}
			set
			{
				this._hasRunHours = value;
			}
		}
		private double _runHours;
		/// <summary>
		/// gets and sets the runHours
		/// </summary>
		public double runHours
		{
			get
			{
				return this._runHours;
			}
			set
			{
				this._runHours = value;
			}
		}

		private bool _hasHoursProtected;
		/// <summary>
		/// gets and sets the hasHoursProtected
		/// </summary>
		public bool hasHoursProtected
		{
			get
			{
				return this._hasHoursProtected;
			}
			set
			{
				this._hasHoursProtected = value;
			}
		}
		private double _hoursProtected;
		/// <summary>
		/// gets and sets the hoursProtected
		/// </summary>
		public double hoursProtected
		{
			get
			{
				return this._hoursProtected;
			}
			set
			{
				this._hoursProtected = value;
			}
		}

		private bool _hasExerciseTime;
		/// <summary>
		/// gets and sets the hasExerciseTime
		/// </summary>
		public bool hasExerciseTime
		{
			get
			{
				return this._hasExerciseTime;
			}
			set
			{
				this._hasExerciseTime = value;
			}
		}
		private long _exerciseMinutes;
		/// <summary>
		/// gets and sets the exerciseMinutes
		/// </summary>
		public long exerciseMinutes
		{
			get
			{
				return this._exerciseMinutes;
			}
			set
			{
				this._exerciseMinutes = value;
			}
		}

		private bool _hasFuel;
		/// <summary>
		/// gets and sets the hasFuel
		/// </summary>
		public bool hasFuel
		{
			get
			{
				return this._hasFuel;
			}
			set
			{
				this._hasFuel = value;
			}
		}
		private double _fuelLevel;
		/// <summary>
		/// gets and sets the fuelLevel
		/// </summary>
		public double fuelLevel
		{
			get
			{
				return this._fuelLevel;
			}
			set
			{
				this._fuelLevel = value;
			}
		}

		private bool _hasUtilityVolts;
		/// <summary>
		/// gets and sets the hasUtilityVolts
		/// </summary>
		public bool hasUtilityVolts
		{
			get
			{
				return this._hasUtilityVolts;
			}
			set
			{
				this._hasUtilityVolts = value;
			}
		}
		private double _utilityVolts;
		/// <summary>
		/// gets and sets the utilityVolts
		/// </summary>
		public double utilityVolts
		{
			get
			{
				return this._utilityVolts;
			}
			set
			{
				this._utilityVolts = value;
			}
		}

		private bool _hasSignal;
		/// <summary>
		/// gets and sets the hasSignal
		/// </summary>
		public bool hasSignal
		{
			get
			{
				return this._hasSignal;
			}
			set
			{
				this._hasSignal = value;
			}
		}
		private long _signalStrength;
		/// <summary>
		/// gets and sets the signalStrength
		/// </summary>
		public long signalStrength
		{
			get
			{
				return this._signalStrength;
			}
			set
			{
				this._signalStrength = value;
			}
		}

		private DateTime _lastSeen = DateTime.MinValue;
		/// <summary>
		/// gets and sets when the device was last seen
		/// </summary>
		public DateTime lastSeen
		{
			get
			{
				return this._lastSeen;
			}
			set
			{
				this._lastSeen = value;
			}
		}

		/// <summary>
		/// Presents the contents of this instance as a single string, e.g. 'Generator(ID="x", Name="y", ...'
		/// </summary>
		public override string ToString()
		{
			return
				String.Format("Generator(ID=\"{0}\", Name=\"{1}\", status={2}, statusText=\"{3}\", hasUtility={4}", this.ID, this.Name, this.status,
					this.statusText, this.hasUtility ? String.Format("{0}", this.isUtilityLost) : "false") +
				", faultCode=\"" + (this.hasFault ? this.faultCode : "false") +
				"\", hasMaintenance=" + (this.hasMaintenance ? String.Format("{0}", this.maintenanceDue) : "false") +
				", " +
				String.Format("hasBattery={0}, hasRunHours={1}, isAvailable={2})", this.hasBattery ? String.Format("{0}", this.batteryVolts) : "false", this.hasRunHours ? String.Format("{0}", this.runHours) : "false", this.isAvailable);
		}
	}
}
