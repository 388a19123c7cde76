/*
 * The pin is read from the owner's config in retrieveAttributes, which also sets the starting
 * lock; establishProperties publishes prLocked as it then stands. A correct entry unlocks the page
 * and starts a one-shot timer whose callback relocks it as long as a pin exists. While unlocked,
 * timerExtend pushes the timer's due time back. Every lock change goes through setLocked, which
 * updates the property each time but signals onPinLocked only on a change from unlocked to locked.
 */
using System;
using System.Threading;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The pin that guards a device's page: the owner's Pin item (CPLLCSDKPlatformExtension.cPin,
    /// offered with Settings.promptPin). With a pin the page starts locked (prLocked); the right
    /// pin entered with the command prEnter unlocks it (onPinUnLocked) until cTimeout passes
    /// without timerExtend, when it locks again (onPinLocked).
    /// </summary>
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Due time of the relock timer in milliseconds, so two minutes.
        /// </summary>
        public const int cTimeout = 120000;
        public Action onPinLocked;
        public Action onPinUnLocked;
        private string mPin = string.Empty;
        /// <summary>
        /// False until retrieveAttributes finds a pin, so a page without a pin stays unlocked.
        /// </summary>
        private bool mLocked;
        private Timer mTimer;

        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id) : base()
        {
            _SOLNOTECDebugRequireNotNull(owner);

            setOwner(owner);
            setBaseDevice(device);
            setSettings(settings);
            setId(id);
            Prefix = "pinCode";
        }

        public bool hasPinCode
        {
            get { return mPin.Length > 0; }
        }

        public string prLocked
        {
            get { return propertyPrefix() + "Locked"; }
        }

        public string prEnter
        {
            get { return propertyPrefix() + "Enter"; }
        }

        public override void retrieveAttributes()
        {
            mPin = getOwner().config.getString(CPLLCSDKPlatformExtension.cPin) ?? string.Empty;
            setLocked(hasPinCode);
        }

        public override void establishProperties()
        {
            base.establishProperties();
            addProperty<bool>(prLocked, null, null, false, null).Value = mLocked;
        }

        public override void establishActions()
        {
            removeAction(prEnter);
            addSequenceAction<string>(prEnter, "Pin", "Pin that unlocks the page", enter, null, null, null);
        }

        private void enter(string pin)
        {
            onConsole?.Invoke(string.Format("{0} {1} Enter ({2})", Id, deviceName(), mLocked));

            // Entries made while unlocked are ignored, and the comparison is exact and
            // case-sensitive. With no pin the page is never locked, so every entry ends here.
            if (!mLocked || pin != mPin)
            {
                return;
            }
            setLocked(false);
            // Disposes the timer left from an earlier unlock before a new one is made.
            mTimer?.Dispose();
            // An infinite period makes the timer fire once; its callback runs on a thread-pool
            // thread.
            mTimer = new Timer((state) => setLocked(hasPinCode), null, cTimeout, Timeout.Infinite);
            onPinUnLocked?.Invoke();
        }

        private void setLocked(bool locked)
        {
            bool was = mLocked;
            mLocked = locked;
            setProperty<bool>(prLocked, locked);
            // Fires only on a change to locked, so locking at startup with a pin fires it once and
            // locking an already locked page does not.
            if (locked && !was)
            {
                onPinLocked?.Invoke();
            }
        }

        /// <summary>
        /// The page was used: it stays unlocked cTimeout from now.
        /// </summary>
        public void timerExtend()
        {
            if (!mLocked)
            {
                // Does nothing before the first unlock, when no timer exists; once locked,
                // extensions are ignored until the next correct pin.
                mTimer?.Change(cTimeout, Timeout.Infinite);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            mTimer?.Dispose();
            mTimer = null;
        }

        public override string createUI(int indent = 12)
        {
            // With no pin the control adds nothing to the page.
            if (!hasPinCode)
            {
                return string.Empty;
            }
            return CPLLCSDKUIX.uiBeginOfLine("pinCode", indent) + CPLLCSDKUIX.uiId(Id) + CPLLCSDKUIX.uiBound("locked", prLocked)
                + CPLLCSDKUIX.uiBound("enter", prEnter) + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
