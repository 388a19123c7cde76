namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Icon names of a paired device's tile.
    /// </summary>
    public static class IconOperations
    {
        public const string CONTACT_CLOSED = "contact-closed";
        public const string CONTACT_OPEN = "contact-open";
    }
}
