/*
 * The switch state lives in Value and in the property prValue. setValue is the one writer, and
 * change adds the onValueChanged call for host commands only. With hasSave, the caller declares
 * the saved value through establishAttributes(bool), retrieveAttributes reads it back, and every
 * setValue rewrites it. The on and off texts are fixed at construction and written into the markup
 * by createUI.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An on/off switch bound to the property prValue. The host switches it with that property's
    /// set command, which reaches onValueChanged; setValue follows the device without it. With
    /// hasSave the value is kept as a saved value of the owner.
    /// </summary>
    public class CPLLCSDKExtensionUIToggleSwitch : CPLLCSDKExtensionUIBase
    {
        public Action<bool> onValueChanged;
        private string mLabel;
        private string mOnText;
        private string mOffText;

        public CPLLCSDKExtensionUIToggleSwitch(ICPLLCOwner owner, string label, int id, string onText, string offText) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setId(id);
            Prefix = "toggleSwitch";
            mLabel = label ?? string.Empty;
            mOnText = onText ?? string.Empty;
            mOffText = offText ?? string.Empty;
        }

        public bool hasSave { get; set; }
        public bool Value { get; private set; }

        public string prValue
        {
            get { return propertyPrefix() + "Value"; }
        }

        /// <summary>
        /// Declares the saved value with its default.
        /// </summary>
        public void establishAttributes(bool value)
        {
            // Does nothing without hasSave, so hasSave has to be set before this is called.
            if (hasSave)
            {
                addSaved<bool>(prValue, value);
            }
        }

        public override void retrieveAttributes()
        {
            if (hasSave)
            {
                // If nothing was saved, the current Value is used, which is false unless it was
                // set earlier. The result goes through setValue, so it also reaches the property
                // and is stored again.
                setValue(getSaved<bool>(prValue, Value));
            }
        }

        public void setValue(bool value)
        {
            // There is no check for an unchanged value: each call logs, sets the property and,
            // with hasSave, stores the value.
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, mLabel, value));

            Value = value;
            setProperty<bool>(prValue, value);
            if (hasSave)
            {
                storeSaved<bool>(prValue, value);
            }
        }

        private void change(bool value)
        {
            setValue(value);
            onValueChanged?.Invoke(value);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            // mLabel is passed here as well, so the label in use when properties are established
            // goes with the property.
            addProperty<bool>(prValue, null, null, true, mLabel).Value = Value;
        }

        public override void establishActions()
        {
            removeAction(setCommand(prValue));
            addSetAction<bool>(prValue, change);
        }

        public void initializeUI(string label)
        {
            // A null label keeps the current one.
            mLabel = label ?? mLabel;
            initializeUI();
        }

        public override string createUI(int indent = 12)
        {
            return CPLLCSDKUIX.uiBeginOfLine("toggleSwitch", indent) + CPLLCSDKUIX.uiId(Id) + string.Format(" label=\"{0}\" on=\"{1}\" off=\"{2}\"", mLabel, mOnText, mOffText)
                + CPLLCSDKUIX.uiBound("value", prValue) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
