/*
 * The four texts live in fields and in four string properties, and setStatus is the only writer,
 * keeping them equal. establishProperties declares the properties from the fields, and
 * initializeUI blanks them unless keepStatus is set. createUI writes the label as a fixed
 * attribute but binds the status, the button text and, when the button's Value reports a status
 * icon, the icon. Only these bound parts follow later setStatus calls on a built page.
 */
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button of a list with a label, a status line, an icon and its own button text, each a
    /// property. The page is built with the label it has then; keepStatus keeps them when the UI
    /// is initialized again.
    /// </summary>
    public class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIButton
    {
        private string mLabel = string.Empty;
        private string mStatus = string.Empty;
        private string mIcon = string.Empty;
        private string mButton = string.Empty;

        public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, string name, int id, CPLLCSDKUIXButton button) : base(owner, name, id, button)
        {
            Prefix = "statusButton";
        }

        public bool keepStatus { get; set; }

        public string prLabel
        {
            get { return propertyPrefix() + "Label"; }
        }

        public string prStatus
        {
            get { return propertyPrefix() + "Status"; }
        }

        public string prIcon
        {
            get { return propertyPrefix() + "Icon"; }
        }

        public string prButton
        {
            get { return propertyPrefix() + "Button"; }
        }

        public void setStatus(string label, string status, string icon, string button)
        {
            // Null parts become empty strings, and all four properties are rewritten even when
            // only one changed.
            mLabel = label ?? string.Empty;
            mStatus = status ?? string.Empty;
            mIcon = icon ?? string.Empty;
            mButton = button ?? string.Empty;

            setProperty<string>(prLabel, mLabel);
            setProperty<string>(prStatus, mStatus);
            setProperty<string>(prIcon, mIcon);
            setProperty<string>(prButton, mButton);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(prLabel, null, null, false, null).Value = mLabel;
            addProperty<string>(prStatus, null, null, false, null).Value = mStatus;
            addProperty<string>(prIcon, null, null, false, null).Value = mIcon;
            addProperty<string>(prButton, null, null, false, null).Value = mButton;
        }

        public override void initializeUI()
        {
            // The base initialization runs first and the blanking after it, so a rebuilt page
            // without keepStatus starts with empty texts.
            base.initializeUI();
            if (!keepStatus)
            {
                setStatus(string.Empty, string.Empty, string.Empty, string.Empty);
            }
        }

        public override string createUI(int indent = 12)
        {
            // The label is escaped for XML here, so a label such as A & B is written as A &amp; B.
            return CPLLCSDKUIX.uiBeginOfLine("statusButton", indent) + CPLLCSDKUIX.uiId(Id)
                + string.Format(" label=\"{0}\"", System.Security.SecurityElement.Escape(mLabel))
                + CPLLCSDKUIX.uiBound("status", prStatus)
                + CPLLCSDKUIX.uiBound("button", prButton)
                + (Value.hasStatusIcon ? CPLLCSDKUIX.uiBound("icon", prIcon) : string.Empty)
                + uiButton() + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
