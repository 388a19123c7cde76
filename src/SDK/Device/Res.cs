/*
 * Holds only const strings. C# compiles a const's value into every place that uses it, so code
 * built against an older copy keeps the old text until it is rebuilt. The p, a, param and e values
 * are the names the host sees and calls by, and sSavedUsers is the key of a saved value. Renaming
 * any of them changes the published interface or the key the value is stored under. The console
 * texts can be reworded freely as long as each format keeps its placeholder numbering.
 */
namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Names and console texts of CPLLCSDKDeviceLock: the properties (p*), actions (a*, tryMove to
    /// lock, tryHold to unlock), their parameters (param*), events (e*), the configuration step
    /// (mStep) and saved value (sSavedUsers). Format strings take {0} prefix and {1} device name
    /// first; enter is joined with one of the context* texts.
    /// </summary>
    public static class Res
    {
        // properties
        public const string pIsLicensed = "IsLicensed";
        public const string pIsAvailable = "IsAvailable";
        public const string pLockState = "LockState";
        public const string pLockEvent = "LockEvent";
        public const string pLockSupportedEvents = "LockSupportedEvents";
        public const string pAutoLockEnabled = "AutoLockEnabled";
        public const string pDoorAutoLockDelay = "DoorAutoLockDelay";
        public const string pDoorAutoLockDelayRange = "DoorAutoLockDelayRange";
        public const string pPrivacyModeEnabled = "PrivacyModeEnabled";
        public const string pSchedulingSupported = "SchedulingSupported";
        public const string pAccessPinAllowedAttempts = "AccessPinAllowedAttempts";
        public const string pAccessPinRange = "AccessPinAllowedAttemptsRange";
        /// <summary>
        /// The published text AccessPinAllowedAttemptsRange differs from this field's name, so
        /// search by the text when matching what the host shows.
        /// </summary>
        public const string pPinRange = "PinRange";
        public const string pMaxUsers = "MaxUsers";
        public const string pSupportedAccessTypes = "SupportedAccessTypes";
        public const string pUsers = "Users";
        public const string pVolume = "Volume";
        public const string pVolumeRange = "VolumeRange";

        // actions
        public const string tryMove = "Lock";
        public const string tryHold = "Unlock";
        public const string aSetAutoLockEnabled = "SetAutoLockEnabled";
        public const string aSetAutoLockDelay = "SetDoorAutoLockDelay";
        public const string aSetPrivacyModeEnabled = "SetPrivacyModeEnabled";
        public const string aSetAccessPinAllowedAttempts = "SetAccessPinAllowedAttempts";
        public const string aSetVolume = "SetVolume";
        public const string aAddUser = "AddUser";
        public const string aRemoveUser = "RemoveUser";
        public const string aModifyUser = "ModifyUser";

        // parameters
        public const string paramEnable = "enable";
        public const string paramEnabled = "enabled";
        public const string paramDelay = "delay";
        /// <summary>
        /// A human-readable description shown with the delay parameter, not a parameter name.
        /// </summary>
        public const string paramDelayDescription = "Seconds before the door locks again";
        public const string paramAttempts = "attempts";
        public const string paramLevel = "level";
        public const string paramId = "id";
        public const string paramName = "name";
        public const string paramPin = "pin";
        public const string paramSchedule = "schedule";

        // events
        public const string eDoorbell = "Doorbell";
        public const string eDoorbellName = "Doorbell";
        public const string eOverride = "Override";
        public const string eOverrideName = "Manual Override";

        // configuration and saved values
        public const string mStep = "Lock";
        public const string sSavedUsers = "SavedUsers";

        // console: prefix, joining texts and causes
        public const string prefix = "CPLLCSDKDeviceLock";
        /// <summary>
        /// Built at compile time from prefix, giving "CPLLCSDKDeviceLock: ".
        /// </summary>
        public const string messageStart = prefix + ": ";
        public const string quote = "\"";
        public const string comma = ",";
        public const string toExpired = "expired";
        public const string notAvailable = "not available";
        public const string requestJammed = "jammed";

        // console: messageStart + name + one of these
        public const string dispose = ": Dispose";
        public const string handleInitialization = ": handleInitialization";
        public const string establishAttributes = ": establishAttributes";
        public const string establishAccessPinUser = ": establishAccessPinUser";
        public const string startPolling = ": startPolling";
        public const string update = ": Update";
        public const string updateFailed = ": update";
        public const string setLock = ": lock";
        public const string setUnlock = ": unlock";
        public const string setAutoLockEnabled = ": setAutoLockEnabled";
        public const string setAutoLockDelay = ": setAutoLockDelay";
        public const string setPrivacyModeEnabled = ": setPrivacyModeEnabled";
        public const string setAccessPinAllowedAttempts = ": setAccessPinAllowedAttempts";
        public const string setVolume = ": setVolume";
        /// <summary>
        /// These end in a space so that the user's name can follow directly.
        /// </summary>
        public const string userAdd = ": add local user ";
        public const string userRemove = ": remove local user ";
        public const string userAddFailed = ": add user";
        public const string userRemoveFailed = ": remove user";
        public const string userModifyFailed = ": modify user";
        public const string usersLoad = ": load users";
        /// <summary>
        /// These end with an opening quote; the quote constant is there to close it after the
        /// value.
        /// </summary>
        public const string usersLoaded = ": users loaded \"";
        public const string usersPersist = ": users saved \"";

        // console: formats
        public const string enter = "{0}: {1}: ";
        public const string contextProperties = "establishProperties (owner {2})";
        public const string contextActions = "establishActions (owner {2})";
        /// <summary>
        /// Needs six arguments in all, {0} to {5}.
        /// </summary>
        public const string contextAttributes = "establishAttributes testing {2}, model {3}, id {4} (owner {5})";
        /// <summary>
        /// Needs eight arguments, {0} to {7}.
        /// </summary>
        public const string contextUpdate = "Update {2}: licensed {3}, locked {4}, moving {5}, available {6}, jammed {7}";
        public const string link = "{0}: {1}: Link. Testing: {2}";
        public const string toBegin = "{0}: {1}: request {2} begins, refresh in {3} ms";
        public const string toEnd = "{0}: {1}: request ends ({2}), active {3}, state {4}";
        public const string toUpdate = "{0}: {1}: report {2}, last {3}, request active {4}";
        public const string doorAutoLockUpdate = "{0}: {1}: auto lock {2}, delay {3}, privacy {4}, pin attempts {5}, volume {6}";
        public const string setState = "{0}: {1}: setState isOn {2}, moving {3} => {4}, licensed {5}";
        /// <summary>
        /// Unlike the others, its placeholders start at {0} and it has no prefix or name. Joined
        /// after enter, its values would take the prefix and name slots.
        /// </summary>
        public const string stateSet = "state set: isOn {0}, lock state {1}";
        public const string establishAccessPin = "{0}: {1}: establishAccessPin users {2} of {3}";
        public const string establishEvents = "{0}: {1}: establishEvents (owner {2}) users {3}";
        public const string updateState = "{0}: {1}: update isOn {2}";
        /// <summary>
        /// Needs nine arguments, {0} to {8}.
        /// </summary>
        public const string userAddBegin = "{0}: {1}: add user '{2}', pin length {3}, enabled {4}, access {5}, users {6} of {7}, licensed {8}";
        public const string userRemoveBegin = "{0}: {1}: remove user {2}, licensed {3}";
        public const string userModifyBegin = "{0}: {1}: modify user {2}: name '{3}', pin length {4}, access {5}, enabled {6}, licensed {7}";
        public const string userModify = "{0}: {1}: modify local user {2}: name '{3}', enabled {4}";
        public const string usersLoadContext = "{0}: {1}: load users, kept locally {2}";
        public const string usersModified = "{0}: {1}: users {2}, changed {3}";
        /// <summary>
        /// Six values, also numbered from {0}, joined by spaces and dashes: the values a, b, c, d,
        /// e, f give "a b c-d e-f".
        /// </summary>
        public const string scheduleFormat = "{0} {1} {2}-{3} {4}-{5}";
    }
}
