// Stand-in for the Crestron host's entity value types (Crestron.DeviceDrivers.EntityModel.Data):
// a value handed between the host and a driver, a numeric range and an available value.
using System;
using System.Globalization;

namespace Crestron.DeviceDrivers.EntityModel.Data {

    public struct DriverEntityValue {

        public DriverEntityValue(object value) {
            Value = value;
        }

        public object Value { get; }

        /// <summary>
        /// The value converted to T: enums by name or number, numbers and booleans by
        /// Convert, strings by their invariant text.
        /// </summary>
        public T GetValue<T>() {
            if (Value == null) {
                return default(T);
            }
            if (Value is T same) {
                return same;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) {
                return (T)(Value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, Value));
            }
            if (type == typeof(string)) {
                return (T)(object)Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
        }

        public static implicit operator DriverEntityValue(bool value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(long value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(double value) => new DriverEntityValue(value);
        public static implicit operator DriverEntityValue(string value) => new DriverEntityValue(value);

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
    }

    public class DriverEntityValueRange {

        public DriverEntityValueRange(double min, double max, double step) {
            Min = min;
            Max = max;
            Step = step;
        }

        public double Min { get; }
        public double Max { get; }
        public double Step { get; }

        public override string ToString() => $"{Min}..{Max}/{Step}";
    }

    public class DriverEntityAvailableValue {

        public DriverEntityAvailableValue(string value, string label = null) {
            Value = value;
            Label = label ?? value;
        }

        public string Value { get; }
        public string Label { get; }

        public override string ToString() => Value;
    }
}
