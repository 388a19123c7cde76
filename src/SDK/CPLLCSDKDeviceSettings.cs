namespace SOLNOTEC.SDK
{
    /// <summary>
    /// The settings bag of one paired device: what it shows (ui*, icon*, text*), what it can do
    /// (has*), which configuration prompts it offers (prompt*) and their defaults (def*). A
    /// pairing fills it in its constructor; its device and UI extensions read it.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        public bool isTesting;
        public bool isDevice;

        // Tile and page
        public string ui = string.Empty;
        public bool hasUi = true;
        public string uiTitle = string.Empty;
        public string coverType = string.Empty;
        public string eventItem = string.Empty;

        // Capabilities
        public bool hasActions = true;
        public bool hasEvents = true;
        public bool hasAuto;
        public bool hasClick;
        public bool hasClose;
        public bool hasOpen;
        public bool hasPin;
        public bool hasHome;
        public bool hasRoom;
        public bool hasTileOnly;
        public bool hasEnableDisable;
        public bool keepLockUsers;
        public bool useSaveState;
        public bool useOnlyFeedback;
        public bool forceFeedback;

        // Icons and texts
        public string iconClose = string.Empty;
        public string iconOpen = string.Empty;
        public string iconStop = string.Empty;
        public string textClose = string.Empty;
        public string textOpen = string.Empty;
        public string textStop = string.Empty;
        public string uiClose = string.Empty;
        public string uiCloseFeedback = string.Empty;
        public string uiClosing = string.Empty;
        public string uiOpen = string.Empty;
        public string uiOpenFeedback = string.Empty;
        public string uiOpening = string.Empty;
        public string uiStop = string.Empty;
        public string uiAutoMinutes = string.Empty;
        public string uiAutoSeconds = string.Empty;

        // Configuration prompts offered (CPLLCSDKPlatformExtension.standardPromptsExtension)
        public bool promptScreen;
        public bool promptClick;
        public bool promptFields;
        public bool promptPin;
        public bool promptAuto;
        public bool promptAutoSeconds;
        public bool promptFeedback;
        public bool promptTileOnly;
        public bool promptPolling;
        public bool promptIcons;
        public bool promptStop;

        // Prompt defaults
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
        public string defAuto = string.Empty;
    }
}
