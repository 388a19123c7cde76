namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// An entry user as the host lists it (no pin); a null Schedule means always allowed.
    /// </summary>
    public class EntryUserManagementUser
    {
        public EntryUserManagementUser(string id, string name, bool enabled, EntryUserManagementSchedule schedule)
        {
            Id = id;
            Name = name;
            Enabled = enabled;
            Schedule = schedule;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public EntryUserManagementSchedule Schedule { get; set; }
    }
}
