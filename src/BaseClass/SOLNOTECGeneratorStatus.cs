namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// The run state of a generator; running and exercising count as running.
	/// </summary>
	public enum SOLNOTECGeneratorStatus
	{
		off,
		running,
		exercising
	}
}
