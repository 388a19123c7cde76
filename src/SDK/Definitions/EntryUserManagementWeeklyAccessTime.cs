using System.Collections.Generic;

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Days of the week and the minutes of the day between which access is allowed.
    /// </summary>
    public class EntryUserManagementWeeklyAccessTime
    {
        public EntryUserManagementWeeklyAccessTime(ICollection<DayOfWeek> activeDays, long startTimeInMinutes, long stopTimeInMinutes)
        {
            ActiveDays = activeDays;
            StartTimeInMinutes = startTimeInMinutes;
            StopTimeInMinutes = stopTimeInMinutes;
        }

        public ICollection<DayOfWeek> ActiveDays { get; set; }
        public long StartTimeInMinutes { get; set; }
        public long StopTimeInMinutes { get; set; }
    }
}
