namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Result of adding, changing or removing an entry user.
    /// </summary>
    public enum EntryUserManagementErrorCode
    {
        None,
        Other,
        InvalidPin,
        DuplicatePin,
        UserNotFound,
        MaxUserLimitReached
    }
}
