using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button of a page. With hasAction the host presses it through the command prPress; a
    /// press of an active button raises the event prPressed (when hasEvent) and onButtonPressed.
    /// </summary>
    public class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        public Action onButtonPressed;
        private string mName;

        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, string name, int id, CPLLCSDKUIXButton button) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);
            _SOLNOTECDebugRequireNotNull(button);

            setOwner(owner);
            setId(id);
            Prefix = "button";
            Value = button;
            // Without a name the button's action takes the button's label.
            mName = string.IsNullOrEmpty(name) ? button.uiText : name;
            privateHasAction(button.hasAction);
        }

        public CPLLCSDKUIXButton Value { get; private set; }

        public string prPress
        {
            get { return propertyPrefix() + "Press"; }
        }

        public string prPressed
        {
            get { return propertyPrefix() + "Pressed"; }
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, mName, hasAction));

            removeAction(prPress);
            if (hasAction)
            {
                addSequenceAction<bool>(prPress, mName, "Press", (value) => press(), null, null, null);
            }
        }

        public override void establishEvents()
        {
            if (hasEvent)
            {
                addEvent(prPressed, mName + " Pressed");
            }
        }

        public void press()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, mName, Value.active));

            if (!Value.active)
            {
                return;
            }
            raiseEvent(prPressed);
            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// The press command (with hasAction) and the navigation target (with hasNavigation).
        /// </summary>
        protected string uiButton()
        {
            return (hasAction ? CPLLCSDKUIX.uiBound("press", prPress) : string.Empty)
                + (Value.hasNavigation ? CPLLCSDKUIX.uiBound("navigation", Value.navigation) : string.Empty);
        }

        public override string createUI(int indent = 12)
        {
            return CPLLCSDKUIX.uiBeginOfLine("button", indent) + CPLLCSDKUIX.uiId(Id) + string.Format(" text=\"{0}\" icon=\"{1}\"", Value.text, Value.icon)
                + uiButton() + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
