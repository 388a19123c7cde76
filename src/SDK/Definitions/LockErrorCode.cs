namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Result of a lock command.
    /// </summary>
    public enum LockErrorCode
    {
        None,
        NoLicense
    }
}
