namespace SOLNOTEC.BaseClass
{
	using System;
	using Crestron.SimplSharp;

	public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
	{
		// constructor
		/// <summary>
		/// constructor
		/// </summary>
		public SOLNOTECListButtonsDevice()
		{
			// nop
		}

		private bool _hasActive;
		/// <summary>
		/// gets and sets whether the active state is used
		/// </summary>
		public bool hasActive
		{
			get
			{
				return this._hasActive;
			}
			set
			{
				this._hasActive = value;
			}
		}

		private bool _hasInactive;
		/// <summary>
		/// gets and sets whether the inactive state is used
		/// </summary>
		public bool hasInactive
		{
			get
			{
				return this._hasInactive;
			}
			set
			{
				this._hasInactive = value;
			}
		}

		private bool _usePress;
		/// <summary>
		/// gets and sets whether the press function is used instead of pulse (latch)
		/// </summary>
		public bool usePress
		{
			get
			{
				return this._usePress;
			}
			set
			{
				this._usePress = value;
			}
		}

		/// <summary>
		/// Performs implementation specific press function
		/// </summary>
		public virtual void setPress(int index, string[] values)
		{
			if (this.onConsole != null)
				this.onConsole(String.Format("SOLNOTECListButtons (id=\"{0}\").setPress(index = {1})", this.Name, index));

		}
	}
}
