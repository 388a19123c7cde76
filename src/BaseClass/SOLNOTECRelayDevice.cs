using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A relay or contact: on (closed) or off (open). A driver sets isOn from its device and
	/// overrides setOn and setOff to switch it.
	/// </summary>
	public class SOLNOTECRelayDevice : SOLNOTECSwitchDevice
	{
	}
}
