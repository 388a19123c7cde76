namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Feedback kinds and texts of a paired device's button.
    /// </summary>
    public static class FeedbackOperations
    {
        public const string BUTTON = "Button";
        public const string BUTTON_ON = "On";
        public const string BUTTON_OFF = "Off";
    }
}
