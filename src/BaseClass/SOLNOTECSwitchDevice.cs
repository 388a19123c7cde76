using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A device that is switched on and off and, when dimmable, set to a level I of 0.0 to 1.0
	/// over a transition of TT.
	/// </summary>
	public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
	{
		public bool isOn { get; set; }
		public bool isDimmable { get; set; }
		public double I { get; set; }
		public Int64 TT { get; set; }

		public void setI(double i, Int64 fade)
		{
			if (this.onConsole != null)
				this.onConsole(String.Format("SOLNOTECSwitchDevice (id={0}).setI(i={1}, fade={2})", this.Name, i, fade));
			this.I = i;
			this.TT = fade;
			setI();
		}

		/// <summary>
		/// Performs implementation specific on
		/// </summary>
		public virtual void setOn()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific off
		/// </summary>
		public virtual void setOff()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific level setting
		/// </summary>
		public virtual void setI()
		{
			// nop
		}
	}
}
