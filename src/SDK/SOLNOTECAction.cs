using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// A command of the owner's entity. Create registers it; the host runs it with
    /// ExecuteCommand(Name, parameters). onExecute returns the command's result; without it the
    /// result is returnedValue, which onExecuted may set.
    /// </summary>
    public class SOLNOTECAction
    {
        /// <summary>
        /// Name of the parameter of set commands and sequence actions.
        /// </summary>
        public const string cValue = "value";

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// (first parameter's value as text, parameters)
        /// </summary>
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;
        public Func<string, IDictionary<string, DriverEntityValue>, object> onExecute;

        public object returnedValue;

        private readonly ICPLLCOwner owner;
        private readonly List<string> parameters = new List<string>();

        public SOLNOTECAction(ICPLLCOwner owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The command name that sets property.
        /// </summary>
        internal static string setCommand(string property)
        {
            return "Set" + property;
        }

        /// <summary>
        /// Declares a parameter; the first one's value is the text execute hands on.
        /// </summary>
        public void AddParameter<T>(string name, string rangeProperty = null, object p2 = null, object p3 = null, bool isOptional = false, bool isNullable = false, string description = null)
        {
            if (!parameters.Contains(name))
            {
                parameters.Add(name);
            }
        }

        /// <summary>
        /// Nothing keeps the declared type: the result is what execute returns.
        /// </summary>
        public void AddReturn<T>()
        {
        }

        /// <summary>
        /// Registers the command on the owner's entity (again after a change).
        /// </summary>
        public void Create()
        {
            onConsole?.Invoke($"SOLNOTECAction::Create {Name} ({string.Join(",", parameters)})");

            owner.Entity.AddCommand(Name, execute);
        }

        private object execute(IDictionary<string, DriverEntityValue> formats)
        {
            formats = formats ?? new Dictionary<string, DriverEntityValue>();
            string sValueNew = parameters.Count > 0 && formats.TryGetValue(parameters[0], out DriverEntityValue first) ? first.ToString() : string.Empty;

            onConsole?.Invoke($"SOLNOTECAction::execute {Name} '{sValueNew}'");

            try
            {
                returnedValue = null;
                object result = onExecute?.Invoke(sValueNew, formats);
                onExecuted?.Invoke(sValueNew, formats);
                return onExecute != null ? result : returnedValue;
            }
            catch (Exception ex)
            {
                onException?.Invoke($"SOLNOTECAction::execute {Name}", ex);
            }
            return returnedValue;
        }

        public static bool getBool(IDictionary<string, DriverEntityValue> formats, string name)
        {
            return getType<bool>(formats, name);
        }

        public static long getLong(IDictionary<string, DriverEntityValue> formats, string name)
        {
            return getType<long>(formats, name);
        }

        /// <summary>
        /// default(T) when the parameter is missing or does not convert to T.
        /// </summary>
        public static T getType<T>(IDictionary<string, DriverEntityValue> formats, string name)
        {
            try
            {
                if (formats != null && formats.TryGetValue(name, out DriverEntityValue value))
                {
                    return value.GetValue<T>();
                }
            }
            catch (Exception)
            {
            }
            return default(T);
        }
    }
}
