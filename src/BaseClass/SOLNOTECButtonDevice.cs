using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A button or dry contact input. A driver reports a press through its pairing
	/// (CPLLCSDKPairedButton.Trigger) and overrides setPress to press it from the host.
	/// </summary>
	public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
	{
		/// <summary>
		/// Performs implementation specific press
		/// </summary>
		public virtual void setPress()
		{
			if (this.onConsole != null)
				this.onConsole(String.Format("SOLNOTECButtonDevice (id=\"{0}\").setPress()", this.Name));
		}
	}
}
