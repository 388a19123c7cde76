namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// The device's own full-scale value for a quantity held as 0.0 to 1.0 (hue 360 degrees, for example).
	/// </summary>
	public class SOLNOTECScale
	{
		public double deviceMax { get; set; } = 1.0;
	}
}
