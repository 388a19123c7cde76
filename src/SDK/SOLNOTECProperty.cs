using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// A property of the owner's entity, kept in owner.Properties under its name. Each Value set
    /// is published to the host (owner.Entity.SetPropertyValue). Unless viewOnly, the host can
    /// set it with the command SOLNOTECAction.setCommand(name) and parameter "value"; onChanged
    /// then gets the new value.
    /// </summary>
    public class SOLNOTECProperty<T>
    {
        public Action<T> onChanged;

        private readonly ICPLLCOwner owner;
        private T value;

        /// <param name="viewOnly">The host reads it only.</param>
        public SOLNOTECProperty(ICPLLCOwner owner, string name, string rangeProperty = null, object valuesProperty = null, object p4 = null, object p5 = null, bool isListed = false, bool viewOnly = false, bool p8 = false, object p9 = null, object p10 = null, object p11 = null, object p12 = null, string description = null)
        {
            this.owner = owner;
            Name = name;
            RangeProperty = rangeProperty;

            owner.Properties[name] = this;
            owner.Entity.SetPropertyValue(name, value);

            if (!viewOnly)
            {
                owner.Entity.AddCommand(SOLNOTECAction.setCommand(name), set);
            }
        }

        public string Name { get; private set; }
        public string RangeProperty { get; private set; }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                owner.Entity.SetPropertyValue(Name, value);
            }
        }

        private object set(IDictionary<string, DriverEntityValue> formats)
        {
            Value = SOLNOTECAction.getType<T>(formats, SOLNOTECAction.cValue);
            onChanged?.Invoke(Value);
            return null;
        }
    }
}
