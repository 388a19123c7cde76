namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Whether an intercom takes calls and pages.
	/// </summary>
	public enum SOLNOTECIntercomStatus
	{
		enabled,
		pagingDisabled,
		disabled
	}
}
