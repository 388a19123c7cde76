using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Root of the device models: identity, availability and polling. A driver sets these from
	/// its device and overrides the virtual methods to act on it.
	/// </summary>
	public class SOLNOTECBaseDevice
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		public string ID { get; set; } = String.Empty;
		public string Name { get; set; } = String.Empty;
		public string URL { get; set; } = String.Empty;
		public string Manufacturer { get; set; } = String.Empty;
		public string Model { get; set; } = String.Empty;
		public string SerialNumber { get; set; } = String.Empty;
		public string Address { get; set; } = String.Empty;

		public bool isAvailable { get; set; }
		public bool isInitialized { get; set; }

		public bool hasPolling { get; set; }
		public int pollingSeconds { get; set; }
		public int pollingMin { get; set; }
		public int pollingMax { get; set; }

		public SOLNOTECBaseDevice()
		{
		}

		/// <summary>
		/// Performs implementation specific polling
		/// </summary>
		public virtual void pollingUpdate()
		{
			// nop
		}

		public override string ToString()
		{
			return String.Format("Device(ID=\"{0}\", Name=\"{1}\", isAvailable={2})", this.ID, this.Name, this.isAvailable);
		}
	}
}
