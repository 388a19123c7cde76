using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Access types a lock accepts for a user's schedule.
	/// </summary>
	public enum SOLNOTECLockAccess
	{
		weekly,
		weeklyWithDuration,
		temporary
	}

	/// <summary>
	/// Result of a user change on the lock.
	/// </summary>
	public enum SOLNOTECLockError
	{
		none,
		other,
		invalidPin,
		duplicatePin,
		userNotFound,
		maxUserLimitReached
	}

	/// <summary>
	/// A door lock: locked while isOn, locking or unlocking while isMoving. Optional auto-lock,
	/// privacy mode, pin codes with users, volume, doorbell and override events; the has* flags
	/// tell which the device offers.
	/// </summary>
	public class SOLNOTECLockDevice : SOLNOTECTriStateDevice
	{
		public bool hasTracking { get; set; }
		public bool isJammed { get; set; }

		public bool hasAutoLock { get; set; }
		public bool autoLockEnabled { get; set; }
		/// <summary>
		/// seconds before the door locks again
		/// </summary>
		public SOLNOTECRange autoLockDelay { get; set; } = new SOLNOTECRange();

		public bool hasPrivacyMode { get; set; }
		public bool privacyModeEnabled { get; set; }

		public bool hasPinCodes { get; set; }
		public SOLNOTECRange wrongPinCodeLimit { get; set; } = new SOLNOTECRange();
		/// <summary>
		/// number of digits a pin has
		/// </summary>
		public SOLNOTECRange pinLength { get; set; } = new SOLNOTECRange();
		public List<SOLNOTECLockUser> users { get; set; } = new List<SOLNOTECLockUser>();
		public long maxUsers { get; set; }
		public List<SOLNOTECLockAccess> scheduleTypes { get; set; } = new List<SOLNOTECLockAccess>();

		public bool hasVolume { get; set; }
		public SOLNOTECRange volume { get; set; } = new SOLNOTECRange();

		public bool hasDoorbell { get; set; }
		public bool hasOverride { get; set; }

		/// <summary>
		/// Performs implementation specific lock
		/// </summary>
		public virtual void setLock()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific unlock
		/// </summary>
		public virtual void setUnlock()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific auto-lock enabling
		/// </summary>
		public virtual void setAutoLock(bool enable)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific auto-lock delay setting
		/// </summary>
		public virtual void setAutoLockDelay(long seconds)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific privacy mode enabling
		/// </summary>
		public virtual void setPrivacyMode(bool enable)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific wrong pin attempt limit setting
		/// </summary>
		public virtual void setWrongPinCodeLimit(long limit)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific volume setting
		/// </summary>
		public virtual void setVolume(long level)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific user add; sets user.id on success
		/// </summary>
		public virtual SOLNOTECLockError addUser(SOLNOTECLockUser user, string pin)
		{
			// not supported
			return SOLNOTECLockError.other;
		}

		/// <summary>
		/// Performs implementation specific user removal
		/// </summary>
		public virtual SOLNOTECLockError removeUser(string id)
		{
			// not supported
			return SOLNOTECLockError.other;
		}

		/// <summary>
		/// Performs implementation specific user change; null parameters stay unchanged
		/// </summary>
		public virtual SOLNOTECLockError modifyUser(string id, string name, string pin, SOLNOTECLockSchedule schedule, bool? enabled)
		{
			// not supported
			return SOLNOTECLockError.other;
		}
	}
}
