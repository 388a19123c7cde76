namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a button shows and does: its text (text on the page, uiText as its action's label),
    /// icon, whether it is active, has a press action, opens another page or alert (navigation,
    /// when hasNavigation) and shows a status icon. index is its place in a list of buttons.
    /// noAttributes: the button adds no configuration items.
    /// </summary>
    public class CPLLCSDKUIXButton
    {
        public int index { get; set; }
        public string text { get; set; } = string.Empty;
        public string uiText { get; set; } = string.Empty;
        public string icon { get; set; } = string.Empty;
        public bool active { get; set; } = true;
        public bool hasAction { get; set; }
        public bool hasNavigation { get; set; }
        public string navigation { get; set; } = string.Empty;
        public bool hasStatusIcon { get; set; }
        public bool noAttributes { get; set; }
    }
}
