using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A range from min to max in steps of step, with the current value.
	/// </summary>
	public class SOLNOTECRange
	{
		public double min { get; set; }
		public double max { get; set; }
		public double step { get; set; }
		public double value { get; set; }

		public override string ToString()
		{
			return String.Format("Range(min={0}, max={1}, step={2}, value={3})", this.min, this.max, this.step, this.value);
		}
	}
}
