namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Start and stop (date and time texts) between which access is allowed.
    /// </summary>
    public class EntryUserManagementTimeInterval
    {
        public EntryUserManagementTimeInterval(string startTime, string stopTime)
        {
            StartTime = startTime;
            StopTime = stopTime;
        }

        public string StartTime { get; set; }
        public string StopTime { get; set; }
    }
}
