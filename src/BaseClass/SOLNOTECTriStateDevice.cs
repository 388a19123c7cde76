using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A device that opens, closes and, when hasStop, stops between the two.
	/// </summary>
	public class SOLNOTECTriStateDevice : SOLNOTECSwitchDevice
	{
		public bool hasStop { get; set; }
		public bool isMoving { get; set; }

		/// <summary>
		/// Performs implementation specific open
		/// </summary>
		public virtual void setOpen()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific close
		/// </summary>
		public virtual void setClose()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific stop
		/// </summary>
		public virtual void setStop()
		{
			// nop
		}
	}
}
