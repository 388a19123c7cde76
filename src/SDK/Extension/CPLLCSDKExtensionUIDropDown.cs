/*
 * The list of values and the current choice live in fields and are mirrored into the owner's
 * properties: the list as available values under prValues, the choice as a string under prValue. A
 * host command runs through choose, which maps the text to the list's own spelling. setValue then
 * publishes, saves and raises the per-value event, and only after that is onValueChanged called.
 * The establish methods read the fields as they stand, so setAvailable and the flags should be set
 * before they run, or properties and events come from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A choice among the available values (setAvailable), bound to the property prValue with
    /// the values in prValues. The host chooses with the set command of prValue or, when
    /// SequenceName is set, with that command; a choice reaches onValueChanged. setValue follows
    /// the device without it. hasChoiceEvents gives an event per value, raised when the value
    /// turns to it; hasSave keeps the value as a saved value of the owner.
    /// </summary>
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Called only from choose, after the value has been applied, with the value as spelled in
        /// the list.
        /// </summary>
        public Action<string> onValueChanged;
        private string mLabel;
        /// <summary>
        /// Order matters: a value's index here names its choice event, so the first value's event
        /// ends in Choice0.
        /// </summary>
        private List<string> mValues = new List<string>();

        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, string label, int id, CPLLCSDKDeviceSettings settings) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setSettings(settings);
            setId(id);
            Prefix = "dropDown";
            mLabel = label ?? string.Empty;
            Value = string.Empty;
        }

        public string SequenceName { get; set; } = string.Empty;
        public bool hasChoiceEvents { get; set; }
        public bool hasSave { get; set; }
        public string Value { get; private set; }

        public string prValue
        {
            get { return propertyPrefix() + "Value"; }
        }

        public string prValues
        {
            get { return propertyPrefix() + "Values"; }
        }

        private string prChoice(int index)
        {
            return propertyPrefix() + "Choice" + index;
        }

        private IEnumerable<DriverEntityAvailableValue> available()
        {
            return mValues.Select(x => _DriverEntityCreateAvailableValue(x)).ToList();
        }

        public void setAvailable(IEnumerable<string> values)
        {
            // A null list counts as empty; ToList takes a copy, so later changes to the caller's
            // collection don't reach the control.
            mValues = (values ?? Enumerable.Empty<string>()).ToList();
            setProperty<IEnumerable<DriverEntityAvailableValue>>(prValues, available());
        }

        public void setValue(string value)
        {
            value = value ?? string.Empty;
            // An unchanged value returns before logging, setting, saving or raising its event, so
            // a repeated device report raises nothing.
            if (value == Value)
            {
                return;
            }
            onConsole?.Invoke(string.Format("{0} {1} ({2} => {3})", Id, mLabel, Value, value));

            Value = value;
            setProperty<string>(prValue, value);
            if (hasSave)
            {
                storeSaved<string>(prValue, value);
            }
            // The event name comes from the value's position in the list: with values Low, Mid,
            // High, setting Mid raises the event ending in Choice1.
            raiseEvent(prChoice(mValues.IndexOf(value)));
        }

        /// <summary>
        /// A value not among the available ones (compared without case) is ignored.
        /// </summary>
        private void choose(string value)
        {
            // Trims the input and ignores case, then takes the list's own spelling: with values
            // Low and High, " high " chooses High. If entries differ only in case, the first one
            // wins.
            string choice = mValues.FirstOrDefault(x => string.Equals(x, value?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (choice == null)
            {
                onConsole?.Invoke(string.Format("{0} {1} Not available: {2}", Id, mLabel, value));
                return;
            }
            setValue(choice);
            // Runs even when setValue returned early on an unchanged value, so a repeated host
            // choice still reaches the handler.
            onValueChanged?.Invoke(choice);
        }

        public override void establishAttributes()
        {
            if (hasSave)
            {
                addSaved<string>(prValue, Value);
            }
        }

        public override void retrieveAttributes()
        {
            if (hasSave)
            {
                // Goes through setValue, so the restored value also reaches the property and, if
                // it differs, raises its choice event. When nothing was saved, the current Value
                // is the default.
                setValue(getSaved<string>(prValue, Value));
            }
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<IEnumerable<DriverEntityAvailableValue>>(prValues, null, null, false, null).Value = available();
            addProperty<string>(prValue, null, prValues, true, mLabel).Value = Value;
        }

        public override void establishActions()
        {
            // The old action of this name is removed first, so running this again leaves only the
            // current handler under the name.
            removeAction(setCommand(prValue));
            addSetAction<string>(prValue, choose);
            if (!string.IsNullOrEmpty(SequenceName))
            {
                removeAction(SequenceName);
                addSequenceAction<string>(SequenceName, mLabel, "Choose " + mLabel, choose, null, null, prValues);
            }
        }

        public override void establishEvents()
        {
            if (!hasChoiceEvents)
            {
                return;
            }
            // Events are declared from the list as it is now; values added later by setAvailable
            // get no event until events are established again.
            for (int i = 0; i < mValues.Count; i++)
            {
                addEvent(prChoice(i), mLabel + " " + mValues[i]);
            }
        }

        public void initializeUI(string label)
        {
            // A null label keeps the current one.
            mLabel = label ?? mLabel;
            initializeUI();
        }

        public override string createUI(int indent = 12)
        {
            return CPLLCSDKUIX.uiBeginOfLine("dropDown", indent) + CPLLCSDKUIX.uiId(Id) + string.Format(" label=\"{0}\"", mLabel)
                + CPLLCSDKUIX.uiBound("value", prValue) + CPLLCSDKUIX.uiBound("values", prValues) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
