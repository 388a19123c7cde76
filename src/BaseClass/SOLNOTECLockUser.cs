namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A pin user of a lock; id is given by the lock. A null schedule means always allowed.
	/// </summary>
	public class SOLNOTECLockUser
	{
		public string id { get; set; }
		public string name { get; set; } = string.Empty;
		public bool enabled { get; set; } = true;
		public SOLNOTECLockSchedule schedule { get; set; }
	}
}
