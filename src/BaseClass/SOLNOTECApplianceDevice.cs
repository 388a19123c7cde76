using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// An appliance that reports a status text and raises named alerts (CPLLCSDKPairedAppliance.alert).
	/// The alerts it can raise are listed before it is paired.
	/// </summary>
	public class SOLNOTECApplianceDevice : SOLNOTECBaseDevice
	{
		public string status { get; set; } = String.Empty;
		public List<string> alerts { get; set; } = new List<string>();
	}
}
