namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// What an intercom does with a station: call it, page it or monitor it.
	/// </summary>
	public enum SOLNOTECIntercomAction
	{
		call,
		page,
		monitor
	}
}
