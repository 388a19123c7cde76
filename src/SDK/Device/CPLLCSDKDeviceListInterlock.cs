/*
 * Makes a button-list device use an interlock UI list: the base class gets its list from newList,
 * and Current and setMode pass through to that list, giving an empty string or doing nothing when
 * _list is not an interlock list.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
	{
		public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }

		protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			onConsole?.Invoke(string.Format("{0} creating CPLLCSDKExtensionUIListInterlock: {1}/{2}", deviceBase().Name, item, number));
			return new CPLLCSDKExtensionUIListInterlock(este(), settings().coverType, 100, item, number);
		}

		public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

		public void setMode(string mode)
		{
			// The switch is logged even when _list is not an interlock list, and then the call
			// below does nothing.
			onConsole?.Invoke(deviceBase().Name + " mode switching to " + mode);
			(_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
		}
	}
}
