namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Result of adding an entry user: the id given, or null when ErrorCode is not None.
    /// </summary>
    public class EntryUserManagementAddUserResult
    {
        public EntryUserManagementAddUserResult(string id, EntryUserManagementErrorCode errorCode)
        {
            Id = id;
            ErrorCode = errorCode;
        }

        public string Id { get; private set; }
        public EntryUserManagementErrorCode ErrorCode { get; private set; }
    }
}
