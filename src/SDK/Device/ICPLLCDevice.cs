using System;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A device extension: binds one device model to its owner's configuration, properties,
    /// actions and events.
    /// </summary>
    public interface ICPLLCDevice : IDisposable
    {
        void licenseStateChanged(bool state);
        void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void RetrieveAttributes();
        void establishProperties();
    }
}
