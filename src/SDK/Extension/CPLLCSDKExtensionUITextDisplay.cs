/*
 * The text is kept in a field and in the property prText: setText updates both, and
 * establishProperties declares the property from the field, so text set before the properties
 * exist still shows. The label and line count are fixed at construction and reach the page only
 * through createUI.
 */
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A line (or lines) of text on a page, bound to the property prText.
    /// </summary>
    public class CPLLCSDKExtensionUITextDisplay : CPLLCSDKExtensionUIBase
    {
        private string mLabel;
        private int mLines;
        private string mText = string.Empty;

        public CPLLCSDKExtensionUITextDisplay(ICPLLCOwner owner, string label, int id, int lines) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setId(id);
            Prefix = "textDisplay";
            mLabel = label ?? string.Empty;
            mLines = lines;
        }

        public string prText
        {
            get { return propertyPrefix() + "Text"; }
        }

        public void setText(string text)
        {
            // Null clears the text. No comparison is made, so the property is set on every call.
            mText = text ?? string.Empty;
            setProperty<string>(prText, mText);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(prText, null, null, false, mLabel).Value = mText;
        }

        public override string createUI(int indent = 12)
        {
            return CPLLCSDKUIX.uiBeginOfLine("textDisplay", indent) + CPLLCSDKUIX.uiId(Id) + string.Format(" label=\"{0}\" lines=\"{1}\"", mLabel, mLines)
                + CPLLCSDKUIX.uiBound("text", prText) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
