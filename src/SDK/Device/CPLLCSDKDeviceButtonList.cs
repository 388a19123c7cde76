/*
 * Wraps a button-list UI extension as a device. The constructor makes the list, Link wires its
 * callbacks, and the properties, actions, events, tile state and presses are all passed on to it.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A list of buttons (newList makes it, 100 its id): the host's presses reach onButtonPressed
    /// with the button's index, and press shows a press from the device.
    /// </summary>
    public class CPLLCSDKDeviceButtonList : CPLLCSDKDeviceBase<SOLNOTECListButtonsDevice>
    {
        public System.Action<int> onButtonPressed;

        protected CPLLCSDKExtensionUIButtonList _list;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device)
        {
            // newList is virtual and runs during construction, so an override runs before the
            // subclass's own constructor body.
            _list = newList(item, number);
        }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(string.Format("{0} creating CPLLCSDKExtensionUIButtonList: {1}/{2}", deviceBase().Name, item, number));
            return new CPLLCSDKExtensionUIButtonList(este(), settings().coverType, 100, item, number);
        }

        public override void Link()
        {
            base.Link();

            // Wrapped in a lambda so the owner's testing state is checked at each message, not
            // once at Link.
            _list.onConsole = (message) => onConsole?.Invoke(message);
            _list.onException = onException;
            // Reads onButtonPressed at each press, so a handler assigned after Link still receives
            // the index.
            _list.onButtonPressed = (index) => onButtonPressed?.Invoke(index);
            _list.Link(este().isTesting);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            _list.establishProperties();
        }

        protected override void actions()
        {
            _list.establishActions();
        }

        protected override void events()
        {
            // Set just before establishing, so the list makes its events only when
            // Settings.hasEvents lets events() run.
            _list.hasEvent = true;
            _list.establishEvents();
        }

        /// <summary>
        /// An unavailable device disables the list, so the host's presses are ignored.
        /// </summary>
        public override void updateUI()
        {
            base.updateUI();
            // Passes the device's own availability to the list.
            _list.updateUI(true, deviceBase().isAvailable);
        }

        public void setLabel(int index, string label)
        {
            _list.setLabel(index, label);
        }

        public string[] getValues(int index)
        {
            return _list.getValues(index);
        }

        public void press(int index)
        {
            _list.press(index);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The list is disposed after the base logs.
            _list.Dispose();
        }
    }
}
