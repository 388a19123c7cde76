using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Where and how a device's page is shown: the owner's standard prompts (as its Settings
    /// offer them) and, once applied, their values in the Settings (home, room, click, title,
    /// tile only).
    /// </summary>
    public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase
    {
        public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setBaseDevice(device);
            setSettings(settings);
            setId(id);
            Prefix = "screen";
            hasVisible = false;
            hasEnable = false;
        }

        public override void establishAttributes()
        {
            getOwner().standardPromptsExtension();
        }

        /// <summary>
        /// Items not applied give their defaults.
        /// </summary>
        public override void retrieveAttributes()
        {
            CPLLCSDKDeviceSettings settings = getSettings();
            CPLLCIO config = getOwner().config;

            onConsole?.Invoke(string.Format("{0} {1} Screen", Id, deviceName()));

            if (settings.promptScreen)
            {
                settings.hasHome = config.getBool(CPLLCSDKPlatformExtension.cHome);
                settings.hasRoom = config.getBool(CPLLCSDKPlatformExtension.cRoom);
            }
            if (settings.promptClick)
            {
                settings.hasClick = config.getBool(CPLLCSDKPlatformExtension.cClick);
            }
            if (settings.promptFields)
            {
                settings.uiTitle = config.getString(CPLLCSDKPlatformExtension.cTitle) ?? settings.uiTitle;
            }
            if (settings.promptTileOnly)
            {
                settings.hasTileOnly = config.getBool(CPLLCSDKPlatformExtension.cTileOnly);
            }
        }
    }
}
