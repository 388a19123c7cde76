namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// The lighting category of a light device (see SOLNOTECLightDevice.LightCategory).
	/// </summary>
	public enum SOLNOTECLightCat
	{
		switched,
		dimmable,
		dimmableTunable,
		colorHSV,
		colorHSVTunable
	}
}
