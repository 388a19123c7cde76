namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Days of a weekly access schedule, numbered as System.DayOfWeek.
    /// </summary>
    public enum DayOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }
}
