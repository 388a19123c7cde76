namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An interlocked button list: one button at a time is the current mode. setMode, or a press
    /// from the host or the device, makes its button current; Current holds its label and each
    /// button's Active property shows whether it is the one.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public const string pCurrent = "Current";
        public const string pActive = "Active";

        private string current = string.Empty;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string type, int id, string item, int number) : base(owner, type, id, item, number)
        {
            Prefix = "listInterlock";
        }

        /// <summary>
        /// Empty until a mode is set.
        /// </summary>
        public string Current
        {
            get { return this.current; }
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<string>(propertyPrefix() + pCurrent, null, null, true, pCurrent).Value = this.current;
            for (int i = 0; i < Count; i++)
            {
                addProperty<bool>(itemName(pActive, i), null, null, false, null).Value = label(i) == this.current;
            }
        }

        /// <summary>
        /// A mode that is no button's label is ignored.
        /// </summary>
        public void setMode(string mode)
        {
            int index = -1;
            for (int i = 0; i < Count; i++)
            {
                if (mode != null && label(i) == mode)
                {
                    index = i;
                }
            }

            onConsole?.Invoke(string.Format("{0} {1} mode {2} => {3}", Prefix, Id, mode, index));

            if (index < 0)
            {
                return;
            }
            this.current = mode;
            setProperty<string>(propertyPrefix() + pCurrent, mode);
            for (int i = 0; i < Count; i++)
            {
                setProperty<bool>(itemName(pActive, i), i == index);
            }
        }

        protected override void handlePress(int index)
        {
            if (isActive)
            {
                setMode(label(index));
            }
            base.handlePress(index);
        }

        public override void press(int index)
        {
            setMode(label(index));
            base.press(index);
        }
    }
}
