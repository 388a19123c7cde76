using System;

namespace SOLNOTEC.BaseClass
{
	public enum SOLNOTECCoverCat
	{
		shade,
		curtain
	}

	public enum SOLNOTECMoveState
	{
		open,
		closed,
		stop
	}

	/// <summary>
	/// A shade or curtain. Position and tilt run 0.0 (closed) to 1.0 (open).
	/// </summary>
	public class SOLNOTECCoverDevice : SOLNOTECTriStateDevice
	{
		public SOLNOTECCoverCat Category { get; set; }
		public SOLNOTECMoveState state { get; set; } = SOLNOTECMoveState.stop;
		public double position { get; set; }
		public double tilt { get; set; }
		public bool hasPosition { get; set; }
		public bool hasTilt { get; set; }
		public bool hasTransition { get; set; }

		/// <summary>
		/// Performs implementation specific positioning
		/// </summary>
		public virtual void setPosition(double value)
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific tilt open
		/// </summary>
		public virtual void setTiltOpen()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific tilt close
		/// </summary>
		public virtual void setTiltClose()
		{
			// nop
		}

		/// <summary>
		/// Performs implementation specific tilt positioning
		/// </summary>
		public virtual void setTiltPosition(double value)
		{
			// nop
		}
	}
}
