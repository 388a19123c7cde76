namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Builds the markup of the controls of a device's page, piece by piece: a control begins a
    /// line (uiBeginOfLine), takes its id and the properties it is bound to, and ends its line
    /// (uiEndofLine); a control spread over several lines closes on its last.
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
    }
}
