using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// The owner of device and UI extensions: a pairing (CPLLCSDKPlatformExtension). The
    /// extensions publish their properties, actions and events to its Entity and keep them in its
    /// Properties, Actions and Events; config is its configuration.
    /// </summary>
    public interface ICPLLCOwner
    {
        CPLLCSDKDeviceSettings Settings { get; }
        bool isTesting { get; }

        Dictionary<string, object> Properties { get; }
        Dictionary<string, SOLNOTECEvent> Events { get; }
        Dictionary<string, SOLNOTECAction> Actions { get; }

        CPLLCIO config { get; }

        bool isLicensed { get; }
        bool initializing { get; }
        bool isInitialized { get; set; }
        bool isEnabled { get; }

        CPLLCSDKPlatformExtension Base { get; }
        BaseDriverEntity Entity { get; }

        void beginExtension(bool alertRemoval = true, bool includeStatus = true);
        void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void standardPromptsExtension();
        void startPolling();
        void stopPolling();
    }
}
