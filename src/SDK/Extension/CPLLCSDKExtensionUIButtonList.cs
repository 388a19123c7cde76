using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A list of buttons, labelled item 1, item 2... until set otherwise. The host presses one
    /// with the command Press and its index: the press is passed on (onButtonPressed) and raised
    /// as that button's event. press shows a press from the device the other way, as the event
    /// only.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList : CPLLCSDKExtensionUIBase
    {
        public const string pLabel = "Label";
        public const string aPress = "Press";
        public const string ePressed = "Pressed";

        public Action<int> onButtonPressed;

        private readonly string item;
        private readonly string[] labels;

        /// <param name="type">The kind of the buttons; item defaults to it.</param>
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string type, int id, string item, int number) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setId(id);
            Prefix = "buttonList";

            this.item = string.IsNullOrEmpty(item) ? type : item;
            this.labels = new string[Math.Max(0, number)];
            for (int i = 0; i < this.labels.Length; i++)
            {
                this.labels[i] = string.Format("{0} {1}", this.item, i + 1);
            }
        }

        public int Count
        {
            get { return this.labels.Length; }
        }

        /// <summary>
        /// Null for an index outside the list.
        /// </summary>
        public string label(int index)
        {
            return index >= 0 && index < this.labels.Length ? this.labels[index] : null;
        }

        protected string itemName(string name, int index)
        {
            return propertyPrefix() + name + index;
        }

        public void setLabel(int index, string label)
        {
            if (this.label(index) == null)
            {
                return;
            }
            this.labels[index] = label;
            setProperty<string>(itemName(pLabel, index), label);
        }

        /// <summary>
        /// The item and the label of the button; empty for an index outside the list.
        /// </summary>
        public string[] getValues(int index)
        {
            return label(index) == null ? new string[0] : new string[] { this.item, this.labels[index] };
        }

        public override void establishProperties()
        {
            base.establishProperties();
            for (int i = 0; i < Count; i++)
            {
                addProperty<string>(itemName(pLabel, i), null, null, true, this.labels[i]).Value = this.labels[i];
            }
        }

        public override void establishActions()
        {
            addSequenceAction<long>(propertyPrefix() + aPress, aPress, "Press the button of this index", (index) => handlePress((int)index), null, null, null);
        }

        public override void establishEvents()
        {
            if (!hasEvent)
            {
                return;
            }
            for (int i = 0; i < Count; i++)
            {
                addEvent(itemName(ePressed, i), this.labels[i]);
            }
        }

        /// <summary>
        /// A press from the host; ignored while the list is not active or outside the list.
        /// </summary>
        protected virtual void handlePress(int index)
        {
            onConsole?.Invoke(string.Format("{0} {1} press {2} active {3}", Prefix, Id, index, isActive));

            if (!isActive || label(index) == null)
            {
                return;
            }
            onButtonPressed?.Invoke(index);
            raiseEvent(itemName(ePressed, index));
        }

        public virtual void press(int index)
        {
            onConsole?.Invoke(string.Format("{0} {1} pressed {2}", Prefix, Id, index));

            if (label(index) != null)
            {
                raiseEvent(itemName(ePressed, index));
            }
        }
    }
}
