namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// When an entry user is allowed; the parts AccessType does not use are null.
    /// </summary>
    public class EntryUserManagementSchedule
    {
        public EntryUserManagementSchedule(EntryUserManagementAccessType accessType, EntryUserManagementWeeklyAccessTime weeklyAccessSchedule, EntryUserManagementTimeInterval timeInterval)
        {
            AccessType = accessType;
            WeeklyAccessSchedule = weeklyAccessSchedule;
            TimeInterval = timeInterval;
        }

        public EntryUserManagementAccessType AccessType { get; set; }
        public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule { get; set; }
        public EntryUserManagementTimeInterval TimeInterval { get; set; }
    }
}
