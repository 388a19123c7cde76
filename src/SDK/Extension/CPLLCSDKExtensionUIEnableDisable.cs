using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Turns a device's page on (State true, the default) or off, kept as a saved value of the
    /// owner. The host sets it with the set command of prState, which reaches onValueChanged.
    /// </summary>
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        public Action<bool> onValueChanged;
        private string mLabel;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner, string label, int id) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setId(id);
            Prefix = "enableDisable";
            mLabel = label ?? string.Empty;
            State = true;
        }

        public bool State { get; private set; }

        public string prState
        {
            get { return propertyPrefix() + "State"; }
        }

        public override void establishAttributes()
        {
            addSaved<bool>(prState, true);
        }

        public override void retrieveAttributes()
        {
            State = getSaved<bool>(prState, true);
        }

        private void change(bool state)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, mLabel, state));

            State = state;
            setProperty<bool>(prState, state);
            storeSaved<bool>(prState, state);
            onValueChanged?.Invoke(state);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<bool>(prState, null, null, true, mLabel).Value = State;
        }

        public override void establishActions()
        {
            removeAction(setCommand(prState));
            addSetAction<bool>(prState, change);
        }
    }
}
