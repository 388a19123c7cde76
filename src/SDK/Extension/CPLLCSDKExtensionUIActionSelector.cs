using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An alert over the page with a title and a list of choices. A button opens it by naming
    /// Show as its navigation; the host picks a choice with the command prSelect and its index,
    /// which reaches onButtonPressed.
    /// </summary>
    public class CPLLCSDKExtensionUIActionSelector : CPLLCSDKExtensionUIBase
    {
        public Action<int> onButtonPressed;
        private List<KeyValuePair<string, string>> mChoices = new List<KeyValuePair<string, string>>();
        private string mTitle;

        public CPLLCSDKExtensionUIActionSelector(ICPLLCOwner owner, string type, int id, string title) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);
            _SOLNOTECDebugRequireNotNull(type);

            setOwner(owner);
            setId(id);
            Prefix = "actionSelector";
            hasVisible = false;
            hasEnable = false;
            mTitle = title ?? string.Empty;
        }

        /// <summary>
        /// The name of the alert in the page's markup.
        /// </summary>
        public string Show
        {
            get { return Prefix + Id; }
        }

        public string prTitle
        {
            get { return propertyPrefix() + "Title"; }
        }

        public string prSelect
        {
            get { return propertyPrefix() + "Select"; }
        }

        public void addChoice(string label, string icon)
        {
            mChoices.Add(new KeyValuePair<string, string>(label ?? string.Empty, icon ?? string.Empty));
        }

        public void setTitle(string title)
        {
            onConsole?.Invoke(Id + " " + title);

            mTitle = title ?? string.Empty;
            setProperty<string>(prTitle, mTitle);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(prTitle, null, null, false, null).Value = mTitle;
        }

        public override void establishActions()
        {
            removeAction(prSelect);
            addSequenceAction<long>(prSelect, Show, "Index of the choice", select, null, null, null);
        }

        private void select(long index)
        {
            onConsole?.Invoke(string.Format("{0} ({1} {2})", Id, index, isActive));

            // Ignored until linked, and for an index past the choices.
            if (!isActive || index < 0 || index >= mChoices.Count)
            {
                return;
            }
            onButtonPressed?.Invoke((int)index);
        }

        public override string createUI(int indent = 12)
        {
            string create = CPLLCSDKUIX.uiBeginOfLine("alert", indent) + CPLLCSDKUIX.uiId(Id) + CPLLCSDKUIX.uiBound("name", Show)
                + CPLLCSDKUIX.uiBound("title", prTitle) + CPLLCSDKUIX.uiBound("select", prSelect) + ">\n";
            for (int i = 0; i < mChoices.Count; i++)
            {
                create += CPLLCSDKUIX.uiBeginOfLine("choice", indent + 3) + string.Format(" index=\"{0}\" label=\"{1}\" icon=\"{2}\"", i, mChoices[i].Key, mChoices[i].Value) + CPLLCSDKUIX.uiEndofLine(true);
            }
            return create + CPLLCSDKUIX.uiBeginOfLine(indent) + "</alert>\n";
        }
    }
}
