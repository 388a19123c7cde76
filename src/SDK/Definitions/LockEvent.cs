namespace SOLNOTEC.SDK.Definitions
{
    public enum LockEventType
    {
        Locked,
        LockedRemotely,
        Unlocked,
        UnlockedRemotely
    }

    /// <summary>
    /// A lock or unlock the lock reports: remotely when the host asked for it, else locally
    /// (at the door). User is who did it, when known.
    /// </summary>
    public class LockEvent
    {
        public LockEvent(LockEventType type, string user)
        {
            Type = type;
            User = user;
        }

        public LockEventType Type { get; private set; }
        public string User { get; private set; }
    }
}
