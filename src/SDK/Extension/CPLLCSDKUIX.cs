namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Builds the markup of the controls of a device's page, piece by piece: a control begins a
    /// line (uiBeginOfLine), takes its id and the properties it is bound to, and ends its line
    /// (uiEndofLine); a control spread over several lines closes on its last. A page is a header
    /// (uiHeader), the page (uiPageBegin .. uiPageEnd) with its groups of controls, and the footer
    /// with the alerts (uiFooter).
    /// </summary>
    public static class CPLLCSDKUIX
    {
        /// <summary>
        /// Opens a control (type, "control" when empty) at the indent given.
        /// </summary>
        public static string uiBeginOfLine(string type, int indent)
        {
            return new string(' ', System.Math.Max(0, indent)) + "<" + (string.IsNullOrEmpty(type) ? "control" : type);
        }

        /// <summary>
        /// Goes on with the open control on a line of its own.
        /// </summary>
        public static string uiBeginOfLine(int indent)
        {
            return new string(' ', System.Math.Max(0, indent));
        }

        public static string uiId(int id)
        {
            return string.Format(" id=\"{0}\"", id);
        }

        /// <summary>
        /// Binds the property: attribute (bound when empty) = property name.
        /// </summary>
        public static string uiBound(string attribute, string property)
        {
            return string.Format(" {0}=\"{1}\"", string.IsNullOrEmpty(attribute) ? "bound" : attribute, property);
        }

        /// <summary>
        /// Ends the line; last closes the control.
        /// </summary>
        public static string uiEndofLine(bool last)
        {
            return (last ? " />" : string.Empty) + "\n";
        }

        /// <summary>
        /// Opens the markup with the screen settings: shown on the home page and in the room,
        /// click on the tile, tile only, pin asked.
        /// </summary>
        public static string uiHeader(bool hasHome, bool hasRoom, bool hasClick = false, bool hasTileOnly = false, bool hasPin = false)
        {
            return string.Format("<ui home=\"{0}\" room=\"{1}\" click=\"{2}\" tileOnly=\"{3}\" pin=\"{4}\">\n", hasHome, hasRoom, hasClick, hasTileOnly, hasPin).Replace("True", "true").Replace("False", "false");
        }

        public static string uiPageBegin(string title, bool isMain)
        {
            return string.Format("   <page title=\"{0}\" main=\"{1}\">\n", title, isMain ? "true" : "false");
        }

        public static string uiPageEnd()
        {
            return "   </page>\n";
        }

        /// <summary>
        /// Closes the markup after the alerts (the pages a control opens over the page).
        /// </summary>
        public static string uiFooter(string alerts)
        {
            return alerts + "</ui>\n";
        }

        public static string uiControlGroupBegin(string title, int indent)
        {
            return string.Format("{0}<group title=\"{1}\">\n", uiBeginOfLine(indent), title);
        }

        public static string uiControlGroupBegin(int indent)
        {
            return uiBeginOfLine(indent) + "<group>\n";
        }

        public static string uiControlGroupEnd(int indent)
        {
            return uiBeginOfLine(indent) + "</group>\n";
        }

        public static string uiButtonGroupBegin(int indent)
        {
            return uiBeginOfLine(indent) + "<buttons>\n";
        }

        public static string uiButtonGroupEnd(int indent)
        {
            return uiBeginOfLine(indent) + "</buttons>\n";
        }
    }
}
