using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// When a lock user is allowed: weekly on days between startMinutes and stopMinutes (minutes
	/// of the day), and/or from start to stop (date and time texts), per access.
	/// </summary>
	public class SOLNOTECLockSchedule
	{
		public SOLNOTECLockAccess access { get; set; }
		public List<System.DayOfWeek> days { get; set; } = new List<System.DayOfWeek>();
		public long startMinutes { get; set; }
		public long stopMinutes { get; set; }
		public string start { get; set; } = string.Empty;
		public string stop { get; set; } = string.Empty;
	}
}
