/*
 * Manages a fixed pool of status buttons, of which only the first Count are rendered. The
 * constructor creates all Maximum buttons up front, and setCount later chooses how many are shown
 * without creating or discarding any. Link routes each button's press through handlePress to
 * onButtonPressed with that button's index. The establish and initialize calls are forwarded to
 * every button, and actions and events are skipped when the list was built without actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.DeviceDrivers.EntityModel.Enums;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListStatusButton : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Pool size used when the caller gives none.
        /// </summary>
        public const int cMaximum = 25;
        public  Action<int>         onButtonPressed;
        private List<CPLLCSDKExtensionUIStatusButton> mButtons = new List<CPLLCSDKExtensionUIStatusButton>();
        /// <summary>
        /// Number of buttons shown, kept within 0..Maximum by setCount.
        /// </summary>
        private int                 mCount;
        private int mMaximum;

        public CPLLCSDKExtensionUIListStatusButton(ICPLLCOwner owner, string type, int id, int maximum = cMaximum, bool hasAction = false, bool hasStatusIcon = false) : base()
        {

            _SOLNOTECDebugRequireNotNull(owner);
            _SOLNOTECDebugRequireNotNull(owner != null ? owner.Settings : null);
            _SOLNOTECDebugRequireNotNull(type);
            _SOLNOTECDebugRequireNotNull(id);


            // A negative maximum is clamped to 0, which creates no buttons. Events follow the
            // hasAction flag, so a list without actions also sets up no events.
            privateMaximum(Math.Max(0, maximum));
            privateHasAction(hasAction);
            privateHasEvent(hasAction);
            Prefix     = "intercomStatuses";
            Maximum    = Math.Max(0, maximum);
            for (int i = 0; i < Maximum; i++)
            {
                CPLLCSDKUIXButton        button = new CPLLCSDKUIXButton { index = i, hasAction = hasAction, hasNavigation = false, hasStatusIcon = hasStatusIcon };
                // Button i gets id + i and type suffix i + 1; for example, index 0 of type t
                // becomes t_button_1.
                CPLLCSDKExtensionUIStatusButton ui = new CPLLCSDKExtensionUIStatusButton(owner,  string.Format("{0}_button_{1}", type, i + 1) , id + i, button);
                ui.hasSequence = hasAction;
                ui.hasEvent    = hasAction;
                ui.keepStatus  = true;
                Buttons.Add(ui);
            }
        }

        public List<CPLLCSDKExtensionUIStatusButton> Buttons
        {
            get                                   { return mButtons; }
            private                               set
            {
                mButtons = value;
            }
        }
        public int Count
        {
            get                                   { return mCount; }
            private                               set
            {
                mCount = value;
            }
        }
        public int Maximum
        {
            get                                   { return mMaximum; }
            private                               set
            {
                mMaximum = value;
            }
        }
        public override void Dispose()
        {
            onConsole?.Invoke(Id + " " + Index);
            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                statusButton.Dispose();
            }
        }
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(Id + " " + Index + " (" + isTesting + ")");
            base.Link(isTesting);
            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                // The index is read into a local before the lambda so each handler reports its own
                // button.
                int index = statusButton.Value.index;
                statusButton.onConsole       = SOLNOTECDebugConsole;
                statusButton.onException     = onException;
                statusButton.onButtonPressed = () =>
                {
                    onConsole?.Invoke(Id + " " + Index + " (" + index + ")");
                    handlePress(index);
                };
            }
        }
        public override void establishProperties()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, Index, Maximum));

            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                statusButton.establishProperties();
            }
        }
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, Index, hasAction));

            // Skipped entirely when the list was built without actions.
            if (!hasAction)
            {
                return;
            }
            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                statusButton.establishActions();
            }
        }
        /// <summary>
        /// The base version only forwards the index; subclasses may override it to handle a press
        /// differently.
        /// </summary>
        protected virtual void handlePress(int index)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, Index, index));

            onButtonPressed?.Invoke(index);
        }
        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2})", Id, Index, hasEvent));

            if (!hasEvent)
            {
                return;
            }
            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                statusButton.establishEvents();
            }
        }
        public override string createUI(int indent = 12)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3})", Id, Index, indent, Count));

            // Zero shown buttons give an empty string and one is rendered bare; two or more are
            // wrapped in a control group and indented three more columns.
            if (Count < 2)
            {
                return Count == 1 ? Buttons[0].createUI(indent) : string.Empty;
            }
            StringBuilder buttons = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                buttons.Append(Buttons[i].createUI((indent + 3)));
            }
            return CPLLCSDKUIX.uiControlGroupBegin((indent)) + buttons + CPLLCSDKUIX.uiControlGroupEnd((indent));
        }
        public void setCount(int count)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3})", Id, Index, count, Maximum));

            // With Maximum 50, setCount(60) shows 50 and setCount(-1) shows none.
            Count = Math.Max(0, Math.Min(count, Maximum));
        }
        public void setItem(int index, string label, string status, string button, string icon = "")
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} \"{3}\" \"{4}\" {5})", Id, Index, index, label, status, button));

            // Checked against Maximum rather than Count, so hidden buttons can be labelled before
            // they are shown.
            if (index < 0 || index >= Maximum)
            {
                return;
            }
            Buttons[index].setStatus(label, status, icon, button);
        }
        /// <summary>
        /// Initializes every button in the pool, shown or not.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(Id + " " + Index);
            foreach (CPLLCSDKExtensionUIStatusButton statusButton in Buttons)
            {
                statusButton.initializeUI();
            }
        }
    }
}
