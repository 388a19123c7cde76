namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Kinds of user schedule: weekly days and times, weekly within a start and stop, or only
    /// between a start and stop.
    /// </summary>
    public enum EntryUserManagementAccessType
    {
        Weekly,
        WeeklyWithDuration,
        Temporary
    }
}
