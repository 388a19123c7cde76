// Stand-in for the Crestron host's data-driven configuration (Crestron.DeviceDrivers.SDK.EntityModel):
// the host shows a driver's steps and items and hands the values entered back to it.
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.EntityModel {

    public class DataDrivenConfigurationControllerArgs {

        public DataDrivenConfigurationControllerArgs(ConfigurationDefinition definition) {
            Definition = definition;
        }

        public ConfigurationDefinition Definition { get; }
    }

    /// <summary>
    /// Item id to error text; the host shows each beside its item.
    /// </summary>
    public class ConfigurationItemErrors {

        public ConfigurationItemErrors(IDictionary<string, string> errors) {
            Errors = new Dictionary<string, string>(errors);
        }

        public IReadOnlyDictionary<string, string> Errors { get; }
    }

    public abstract class DataDrivenConfigurationController {

        public enum ApplyConfigurationAction {
            Apply,
            Next
        }

        protected DataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args) {
            Args = args;
        }

        public DataDrivenConfigurationControllerArgs Args { get; }

        /// <summary>
        /// Called by the host when the user applies a step or moves to the next one.
        /// </summary>
        public abstract ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController {

        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        private readonly ApplyConfigurationItemValuesFunc func;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args, ApplyConfigurationItemValuesFunc func) : base(args) {
            this.func = func;
        }

        public override ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            return func(action, stepId, values);
        }
    }
}
