namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// State of a lock as the host shows it.
    /// </summary>
    public enum LockState
    {
        Locked,
        Unlocked,
        Locking,
        Unlocking,
        Jammed
    }
}
