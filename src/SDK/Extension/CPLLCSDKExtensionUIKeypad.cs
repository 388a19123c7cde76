/*
 * Holds the last text the host entered and mirrors it into the property prValue. change is the
 * only path from the host and clear the only reset from code, and neither compares with the
 * previous text. The label, button text and placeholder are fixed at construction and appear only
 * in the markup that createUI builds.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A keypad whose entry is the property prValue; the host enters text with its set command,
    /// which reaches onValueChanged.
    /// </summary>
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        public Action<string> onValueChanged;
        private string mLabel;
        private string mButton;
        private string mPlaceholder;

        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, string label, int id, string button, string placeholder) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setId(id);
            Prefix = "keypad";
            mLabel = label ?? string.Empty;
            mButton = button ?? string.Empty;
            mPlaceholder = placeholder ?? string.Empty;
            Value = string.Empty;
        }

        public string Value { get; private set; }

        public string prValue
        {
            get { return propertyPrefix() + "Value"; }
        }

        /// <summary>
        /// Resets the text without calling onValueChanged, so the handler learns only of entries
        /// made by the host.
        /// </summary>
        public void clear()
        {
            Value = string.Empty;
            setProperty<string>(prValue, Value);
        }

        private void change(string value)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, mLabel, value));

            // A null entry is stored and passed on as empty, while the console line above still
            // shows the raw value.
            Value = value ?? string.Empty;
            setProperty<string>(prValue, Value);
            onValueChanged?.Invoke(Value);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            // Declared with the current text, so an entry set before the properties exist is still
            // shown.
            addProperty<string>(prValue, null, null, false, mLabel).Value = Value;
        }

        public override void establishActions()
        {
            removeAction(setCommand(prValue));
            addSetAction<string>(prValue, change);
        }

        public override string createUI(int indent = 12)
        {
            return CPLLCSDKUIX.uiBeginOfLine("keypad", indent) + CPLLCSDKUIX.uiId(Id) + string.Format(" label=\"{0}\" button=\"{1}\" placeholder=\"{2}\"", mLabel, mButton, mPlaceholder)
                + CPLLCSDKUIX.uiBound("value", prValue) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
