namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Configuration step ids every driver shares.
    /// </summary>
    public static class Step
    {
        /// <summary>
        /// The closing step that links (or links again); CPLLCIO.fillIn adds it last.
        /// </summary>
        public const string RECONNECT = "Link";
    }
}
