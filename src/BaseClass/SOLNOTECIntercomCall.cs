namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// The call state of an intercom.
	/// </summary>
	public enum SOLNOTECIntercomCall
	{
		idle,
		ringing,
		connected
	}
}
