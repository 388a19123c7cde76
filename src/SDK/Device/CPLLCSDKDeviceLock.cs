/*
 * Connects one lock device object (the entry) to a converged-platform owner. It publishes owner
 * properties, actions and events for each capability the entry reports, and mirrors the polled
 * device state into those properties. Lock and unlock commands open a pending window: a request
 * timer and a short poll timer run until polling reports the requested state or the window lapses,
 * and polled states then become lock events. Users are managed either on the device or, when
 * keepLockUsers is set, kept locally. Local users are held in an id-to-pin map and saved as one
 * delimited string in owner config. The owner.Properties entries that Update and the setters cast
 * must already exist from establishProperties.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK;

using SOLNOTECAddUserResult = SOLNOTEC.SDK.Definitions.EntryUserManagementAddUserResult;
using SOLNOTECAccessType = SOLNOTEC.SDK.Definitions.EntryUserManagementAccessType;
using SOLNOTECUser = SOLNOTEC.SDK.Definitions.EntryUserManagementUser;
using SOLNOTECSchedule = SOLNOTEC.SDK.Definitions.EntryUserManagementSchedule;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Two monitors guard shared state. _toLock covers the pending-request fields, the timers and
    /// the disposed flag. The _users dictionary serves as the lock for both the pin map and
    /// entry.users.
    /// </summary>
    public class CPLLCSDKDeviceLock : ICPLLCDevice
    {
        /// <summary>
        /// The getter returns the stored handler only when the owner is null or its isTesting flag
        /// is true; otherwise every onConsole?.Invoke call in this class does nothing. The setter
        /// always stores the handler, whatever the testing state.
        /// </summary>
        public Action<string> onConsole
        { 
            get { return (this.owner?.isTesting ?? true) == false ? null : _onConsole; } 
            set { _onConsole = value; }
        }
        /// <summary>
        /// Receives a message built from Res.messageStart, the entry name and a context string,
        /// plus the caught exception; every try/catch in this class reports through it.
        /// </summary>
        public Action<string, Exception> onException;
        public Action<bool> onStateChanged;
        public Action<bool> onMoving;

        private Action<string> _onConsole;
        /// <summary>
        /// Device-side model this adapter reads and commands: capability flags, live state, ranges
        /// and the user list.
        /// </summary>
        private SOLNOTECLockDevice _entry;
        private ICPLLCOwner _owner;
        private CPLLCSDKDeviceSettings _settings;
        private SOLNOTECTimer _toTimer;
        /// <summary>
        /// Guards toActive, toState, toUntil, both timers and isDisposed, so that a timer callback,
        /// a poll and an incoming command do not interleave their changes.
        /// </summary>
        private readonly object _toLock = new object();
        private bool _toActive;
        /// <summary>
        /// Requested target while a change is pending: true for locked, false for unlocked, null
        /// when nothing is pending.
        /// </summary>
        private bool? _toState;
        private bool? _lastState;
        /// <summary>
        /// UTC deadline of the pending window; toUpdate treats a request as no longer active once
        /// this time has passed, even if the timer has not fired yet.
        /// </summary>
        private DateTime _toUntil;
        private SOLNOTECTimer _pollTimer;
        /// <summary>
        /// Pin codes of locally kept users keyed by user id. The pins live only here and in the
        /// saved string, never on the user objects, so usersModified never publishes them.
        /// </summary>
        private readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        /// <summary>
        /// Set once the saved users string has been read; while false with local users enabled,
        /// add, remove and modify return Other.
        /// </summary>
        private bool _usersLoaded;
        private bool _isDisposed;


        /// <summary>
        /// Caches the owner's settings and the device, and forces hasUi off on the shared settings
        /// object.
        /// </summary>
        public CPLLCSDKDeviceLock(ICPLLCOwner owner, SOLNOTECLockDevice device)
        {
            this._owner = owner;
            this._settings = owner.Settings;
            this._entry = device;
            this.settings.hasUi = false;

            // when users are kept locally, reload them once the owner has finished its setup
            if (this.settings.keepLockUsers == true && this.owner.Base != null)
            {
                // Assigns rather than adds a handler, so the owner's Base calls usersLoad when it
                // ends. usersLoad then retries the restore that usersRestore skips while
                // config.isRestored is not yet true.
                this.owner.Base.onEnded = this.usersLoad;
            }
        }

        internal SOLNOTECLockDevice entry { get { return this._entry; } set { this._entry = value; } }
        internal ICPLLCOwner owner { get { return this._owner; } set { this._owner = value; } }
        /// <summary>
        /// locking specific settings
        /// </summary>
        internal CPLLCSDKDeviceSettings settings { get { return this._settings; } set { this._settings = value; } }


        private SOLNOTECTimer toTimer { get { return this._toTimer; } set { this._toTimer = value; } }

        /// <summary>
        /// Starts a pending lock change after setLock or setUnlock has sent the command. It records
        /// the target and a 30-second UTC deadline, replaces the request timer, and replaces the
        /// poll timer so Update runs on the interval shown in the console message (250).
        /// </summary>
        private void toBegin(bool toState)
        {
            this.onConsole?.Invoke(String.Format(Res.toBegin, Res.prefix, this.entry.Name, toState, 250));

            // Checking isDisposed inside the same lock that Dispose takes means a command arriving
            // during disposal cannot create new timers after Dispose has cleared them.
            lock (this._toLock)
            {
                // once disposed, ignore further requests
                if (this.isDisposed == true) return;

                this.toActive = true;
                this.toState = toState;
                this.toUntil = DateTime.UtcNow.AddSeconds(30);
 
                // Any earlier pending request is dropped by disposing its timer, so the newest
                // lock or unlock request wins.
                this.toTimer?.Dispose();
                // The timer variable is declared before it is created so the callback can pass its
                // own instance to toEnd; toEnd uses that identity to ignore a timer that a newer
                // request has already replaced.
                SOLNOTECTimer timer = null;
                timer = new SOLNOTECTimer(() =>
                {
                    this.toEnd(timer, Res.toExpired);
                }, 30d, false, false);
                this.toTimer = timer;

                // begin poll timer that will poll the device while the delayed active state is attempting to change.
                this.pollTimer?.Dispose();
                // This poll timer is not cleared by toEnd or toUpdate; it is only replaced by the
                // next toBegin or disposed in Dispose.
                this.pollTimer = new SOLNOTECTimer(this.Update, 250d, false, true);
            }
        }
        /// <summary>
        /// when a delayed change is completed, make sure status is cleared so device will respond to changes normally (clear delayed callbacks).
        /// </summary>
        private void toEnd(SOLNOTECTimer t, string psCause)
        {
            this.onConsole?.Invoke(String.Format(Res.toEnd, Res.prefix, this.entry.Name, psCause, this.toActive, this.toState));
            lock (this._toLock)
            {
                // A callback from a superseded timer finds a different toTimer and returns without
                // touching the newer request. A null t is used by Update (device unavailable or
                // jammed) to force the end.
                if (t != null && t != this.toTimer) return;

                this.toActive = false;
                this.toState = null;
                this.toTimer?.Dispose();
                this.toTimer = null;
            }
        }

        /// <summary>
        /// set while a requested lock change is pending
        /// </summary>
        private bool toActive
        {
            get { return this._toActive; }
            set { this._toActive = value; }
        }

        /// <summary>
        /// while _toActive; maintain state until one of two scenarios occur
        /// - timer expires (_toUntil lapses)
        /// - the device reports the state that was requested
        /// </summary>
        private bool? toState
        {
            get { return this._toState; }
            set { this._toState = value; }
        }
        /// <summary>
        /// last state reported, used to suppress redundant lock events
        /// </summary>
        private bool? lastState
        {
            get { return this._lastState; }
            set { this._lastState = value; }
        }

        private DateTime toUntil
        {
            get { return this._toUntil; }
            set { this._toUntil = value; }
        }

        private SOLNOTECTimer pollTimer
        {
            get { return this._pollTimer; }
            set { this._pollTimer = value; }
        }

        /// <summary>
        /// Set only in Dispose and read only in toBegin, both under _toLock.
        /// </summary>
        private bool isDisposed
        {
            get { return this._isDisposed; }
            set { this._isDisposed = value; }
        }

        /// <summary>
        /// follows a delayed command executed. notification includes context of origin (remote request or local)
        /// </summary>
        /// <param name="toState">true if locked (door); false if unlocked (door)</param>
        private void toUpdate(bool toState)
        {
            // Decides whether a polled locked/unlocked state ends a pending request and whether it
            // is a new lock event. Example: setLock calls toBegin(true); a poll reporting false
            // while the window is open returns early and keeps waiting, and a later poll reporting
            // true clears the request and raises LockedRemotely. A change made at the door with
            // nothing pending goes from lastState false to true and raises Locked.
            this.onConsole?.Invoke(String.Format(Res.toUpdate, Res.prefix, this.entry.Name, toState, this.lastState, this.toActive));

            // The local copy keeps whether this state came from a pending request after the fields
            // are cleared below; the event type chosen after the lock depends on it.
            bool toActive;
            // The request fields, the timer and lastState are all read and changed in one critical
            // section so a timer expiry cannot clear the request halfway through.
            lock (this._toLock)
            {
                // if a toggle has already been triggered, ignore any additional feedback until after a possible timeout period
                toActive = this.toActive;

                // verify the timing window hasn't lapsed during timeout
                if (toActive && DateTime.UtcNow >= this.toUntil) toActive = false;

                // if delayed change still active, verify status matches
                if (toActive && this.toState != null && toState != this.toState)
                    return;

                // since toggling is no longer active, clear status and timer
                this.toActive = false;
                // Reaching this point means the request either matched, lapsed, or never existed,
                // so the pending state is cleared before any tracking check.
                this.toState = null;
                this.toTimer?.Dispose();
                this.toTimer = null;

                // make sure tracking is enabled
                if (this.entry.hasTracking != true) return;

                // not active via a delayed change; record the first state without raising an event
                if (toActive != true && this.lastState == null)
                {
                    // The first state seen after startup only seeds lastState and raises no event.
                    // Later, a state equal to lastState is dropped unless it completes a pending
                    // request; a completed request always raises LockedRemotely or
                    // UnlockedRemotely, even when lastState already held that value.
                    this.lastState = toState;
                    return;
                }

                // ignore redundant updates
                if (toActive != true && this.lastState == toState) return;

                // keep track of active state
                this.lastState = toState;
            }

            // store dependent values
            LockEventType lockEventType = toState == true ? (toActive == true ? LockEventType.LockedRemotely : LockEventType.Locked) : (toActive == true ? LockEventType.UnlockedRemotely : LockEventType.Unlocked);

            // update values over the converged platform to connected joins
            ((SOLNOTECProperty<LockEvent>)this.owner.Properties[Res.pLockEvent]).Value = new LockEvent(lockEventType, null);
        }

        /// <summary>
        /// Both the owner's licence and the pIsLicensed property must be true. Update and
        /// licenseStateChanged set that property from entry.isAvailable, so an unavailable device
        /// also makes every action answer NoLicense.
        /// </summary>
        private bool isLicensed { get { return this.owner.isLicensed == true && ((SOLNOTECProperty<bool>)this.owner.Properties[Res.pIsLicensed]).Value == true; } }

        /// <summary>
        /// The (long) casts truncate toward zero, and the step is raised to at least 1. Example:
        /// min 0, max 10, step 0.5 becomes 0..10 with step 1.
        /// </summary>
        private static DriverEntityValueRange rangeConvert(SOLNOTECRange range)
        {
            return new DriverEntityValueRange((long)range.min, (long)range.max, (long)Math.Max(1d, range.step));
        }

        /// <summary>
        /// Bounds a requested value to the entry range before it is sent. Example: range 0..180
        /// turns 300 into 180 and -5 into 0.
        /// </summary>
        private static long rangeClamp(long value, SOLNOTECRange range)
        {
            return (long)Math.Max(range.min, Math.Min(range.max, value));
        }

        /// <summary>
        /// Copies the entry's auto-lock, privacy, pin-attempt and volume values into owner
        /// properties. Each block uses the same capability flag that establishProperties used to
        /// create the property it casts, so a missing capability skips the write rather than
        /// looking up a key that does not exist.
        /// </summary>
        private void doorAutoLockUpdate()
        {
            this.onConsole?.Invoke(String.Format(Res.doorAutoLockUpdate, Res.prefix, this.entry.Name, this.entry.autoLockEnabled, this.entry.autoLockDelay.value, this.entry.privacyModeEnabled, this.entry.wrongPinCodeLimit.value, this.entry.volume.value));

            if (this.entry.hasAutoLock == true)
            {
                ((SOLNOTECProperty<bool>)this.owner.Properties[Res.pAutoLockEnabled]).Value = this.entry.autoLockEnabled;
                ((SOLNOTECProperty<long>)this.owner.Properties[Res.pDoorAutoLockDelay]).Value = (long)this.entry.autoLockDelay.value;
            }
            if (this.entry.hasPrivacyMode == true)
            {
                ((SOLNOTECProperty<bool>)this.owner.Properties[Res.pPrivacyModeEnabled]).Value = this.entry.privacyModeEnabled;
            }
            if (this.entry.hasPinCodes == true)
            {
                ((SOLNOTECProperty<long>)this.owner.Properties[Res.pAccessPinAllowedAttempts]).Value = (long)this.entry.wrongPinCodeLimit.value;
            }
            if (this.entry.hasVolume == true)
            {
                ((SOLNOTECProperty<long>)this.owner.Properties[Res.pVolume]).Value = (long)this.entry.volume.value;
            }
        }

        /// <summary>
        /// Registers actions and events, tells the platform the entity definition changed, and then
        /// pushes the current device state once. Any failure in these steps is reported through
        /// onException rather than thrown.
        /// </summary>
        public void Link()
        {
            this.onConsole?.Invoke(String.Format(Res.link, Res.prefix, this.entry.Name, this.settings.isTesting));

            try
            {
                establishActions();
                establishEvents();
                // Raised after actions and events are registered so the definition the platform
                // reads already includes them.
                this.owner.Entity.RaiseDefinitionChangedEvent();

                Update();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.handleInitialization, ex);
            }
        }

        #region ICPLLCDevice Members

        /// <summary>
        /// Licence state and device availability are combined; an unlicensed or unavailable device
        /// shows pIsLicensed false.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)this.owner.Properties[Res.pIsLicensed]).Value = state == true && this.entry.isAvailable == true;
        }

        /// <summary>
        /// Stops owner polling, then clears the pending request and both timers under _toLock. The
        /// isDisposed flag set here makes later toBegin calls return early.
        /// </summary>
        public void Dispose()
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.dispose);

            // stop polling the converged platform owner entity
            this.owner.stopPolling();

            lock (this._toLock)
            {
                // clear state variables
                this.isDisposed = true;
                this.toActive = false;
                this.toState = null;

                // clean up any active timers
                this.toTimer?.Dispose();
                this.pollTimer?.Dispose();
                this.toTimer = null;
                this.pollTimer = null;
            }
        }

        /// <summary>
        /// Builds the configuration extension between beginExtension and endExtension, which
        /// receives the caller's apply function. The saved users slot is declared only when
        /// useUsers is true.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                this.onConsole?.Invoke(String.Format(Res.enter + Res.contextAttributes, Res.prefix, this.entry.Name, this.owner.isTesting, this.entry.Model, this.entry.ID, this.owner));

                // Alerts on removal and status output are both turned off for this extension.
                this.owner.beginExtension(alertRemoval: false, includeStatus: false);
                this.owner.config.addStep(Res.mStep);

                // open generic action required input to store value in extension phase 0 
                this.owner.standardPromptsExtension();

                if (this.useUsers() == true)
                {
                    // The saved users slot exists only when users are kept locally; usersRestore and
                    // usersPersist read and write it.
                    this.owner.config.addSaved<string>(Res.sSavedUsers, String.Empty);
                }

                // Called last, after all steps, prompts and saved slots have been added.
                this.owner.endExtension(func);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.establishAttributes, ex);
            }
        }

        public void RetrieveAttributes()
        {
        }

        /// <summary>
        /// Creates the view-only owner properties this device exposes, gated by the same capability
        /// flags that doorAutoLockUpdate, Update and the setters check before writing them.
        /// </summary>
        public void establishProperties()
        {
            this.onConsole?.Invoke(String.Format(Res.enter + Res.contextProperties, Res.prefix, this.entry.Name, this.owner));

            // Licence and availability start as true and are corrected on the first Update or
            // licenseStateChanged.
            this.owner.Properties[Res.pIsLicensed] = new SOLNOTECProperty<bool>(this.owner, Res.pIsLicensed, viewOnly: true) { Value = true };
            this.owner.Properties[Res.pIsAvailable] = new SOLNOTECProperty<bool>(this.owner, Res.pIsAvailable, viewOnly: true) { Value = true };
            // Lock state starts without a value until Update reports jammed, moving, locked or
            // unlocked.
            this.owner.Properties[Res.pLockState] = new SOLNOTECProperty<LockState?>(this.owner, Res.pLockState, viewOnly: true);
            if (this.entry.hasAutoLock == true)
            {
                this.owner.Properties[Res.pAutoLockEnabled] = new SOLNOTECProperty<bool>(this.owner, Res.pAutoLockEnabled, viewOnly: true);
            }
            if (this.entry.hasPrivacyMode == true)
            {
                this.owner.Properties[Res.pPrivacyModeEnabled] = new SOLNOTECProperty<bool>(this.owner, Res.pPrivacyModeEnabled, viewOnly: true);
            }
            // Lock events and the list of the four supported event types exist only with tracking;
            // toUpdate returns before writing pLockEvent when tracking is off.
            if (this.entry.hasTracking == true)
            {
                this.owner.Properties[Res.pLockEvent] = new SOLNOTECProperty<LockEvent>(this.owner, Res.pLockEvent, viewOnly: true);
                this.owner.Properties[Res.pLockSupportedEvents] = new SOLNOTECProperty<ICollection<LockEventType>>(this.owner, Res.pLockSupportedEvents, viewOnly: true) { Value = new List<LockEventType> { LockEventType.Locked, LockEventType.LockedRemotely, LockEventType.Unlocked, LockEventType.UnlockedRemotely } };
            }
            if (this.entry.hasAutoLock == true)
            {
                this.owner.Properties[Res.pDoorAutoLockDelayRange] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner, Res.pDoorAutoLockDelayRange, viewOnly: true) { Value = rangeConvert(this.entry.autoLockDelay) };
                // The delay property names its range property by key, so the range is created just
                // before it.
                this.owner.Properties[Res.pDoorAutoLockDelay] = new SOLNOTECProperty<long>(this.owner, Res.pDoorAutoLockDelay, Res.pDoorAutoLockDelayRange, viewOnly: true);
            }
            // Scheduling is reported as unsupported, and the allowed pin attempts are bounded by
            // the wrongPinCodeLimit range.
            if (this.entry.hasPinCodes == true)
            {
                this.owner.Properties[Res.pSchedulingSupported] = new SOLNOTECProperty<bool>(this.owner, Res.pSchedulingSupported, viewOnly: true) { Value = false };
                this.owner.Properties[Res.pAccessPinRange] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner, Res.pAccessPinRange, viewOnly: true) { Value = rangeConvert(this.entry.wrongPinCodeLimit) };
                this.owner.Properties[Res.pAccessPinAllowedAttempts] = new SOLNOTECProperty<long>(this.owner, Res.pAccessPinAllowedAttempts, Res.pAccessPinRange, viewOnly: true);

                // Runs last in this block because it creates pUsers, which its closing
                // usersModified call writes.
                establishAccessPin();
            }
            if (this.entry.hasVolume == true)
            {
                this.owner.Properties[Res.pVolumeRange] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner, Res.pVolumeRange, viewOnly: true) { Value = rangeConvert(this.entry.volume) };
                this.owner.Properties[Res.pVolume] = new SOLNOTECProperty<long>(this.owner, Res.pVolume, Res.pVolumeRange, viewOnly: true);
            }
        }

        #endregion

        /// <summary>
        /// Registers lock and unlock actions, then capability-dependent setting and user actions.
        /// Lock-style actions report a LockErrorCode through returnedValue and an onExecuted
        /// handler.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke(String.Format(Res.enter + Res.contextActions, Res.prefix, this.entry.Name, this.owner));

            // The tryMove key marks that actions are already registered, so a repeated Link does
            // not duplicate actions or their handlers.
            if (this.owner.Actions.ContainsKey(Res.tryMove) == true) return;

            #region action - lock

            this.owner.Actions[Res.tryMove] = new SOLNOTECAction(this.owner, Res.tryMove);
            // Subscribes the stored _onConsole field directly, so these actions log even when the
            // onConsole getter would return null.
            this.owner.Actions[Res.tryMove].onConsole += this._onConsole;
            this.owner.Actions[Res.tryMove].onException += this.onException;

            this.owner.Actions[Res.tryMove].AddReturn<LockErrorCode>();

            this.owner.Actions[Res.tryMove].Create();
            // The handler is attached after Create; tryMove maps to setLock and tryHold to
            // setUnlock.
            this.owner.Actions[Res.tryMove].onExecuted += this.setLock;
            #endregion

            #region action - unlock

            this.owner.Actions[Res.tryHold] = new SOLNOTECAction(this.owner, Res.tryHold);
            this.owner.Actions[Res.tryHold].onConsole += this._onConsole;
            this.owner.Actions[Res.tryHold].onException += this.onException;

            this.owner.Actions[Res.tryHold].AddReturn<LockErrorCode>();

            this.owner.Actions[Res.tryHold].Create();
            this.owner.Actions[Res.tryHold].onExecuted += this.setUnlock;
            #endregion

            if (this.entry.hasAutoLock == true)
            {
                #region action - set auto lock enabled

                this.owner.Actions[Res.aSetAutoLockEnabled] = new SOLNOTECAction(this.owner, Res.aSetAutoLockEnabled);
                this.owner.Actions[Res.aSetAutoLockEnabled].AddParameter<bool>(Res.paramEnable);
                this.owner.Actions[Res.aSetAutoLockEnabled].AddReturn<LockErrorCode>();

                this.owner.Actions[Res.aSetAutoLockEnabled].Create();
                this.owner.Actions[Res.aSetAutoLockEnabled].onExecuted += this.setAutoLockEnabled;
                #endregion

                #region action - set auto lock delay

                this.owner.Actions[Res.aSetAutoLockDelay] = new SOLNOTECAction(this.owner, Res.aSetAutoLockDelay);
                // The delay parameter points to pDoorAutoLockDelayRange by key; setAutoLockDelay
                // still clamps the received value to the entry range.
                this.owner.Actions[Res.aSetAutoLockDelay].AddParameter<long>(Res.paramDelay, Res.pDoorAutoLockDelayRange, null, null, false, false, Res.paramDelayDescription);
                this.owner.Actions[Res.aSetAutoLockDelay].AddReturn<LockErrorCode>();

                this.owner.Actions[Res.aSetAutoLockDelay].Create();
                this.owner.Actions[Res.aSetAutoLockDelay].onExecuted += this.setAutoLockDelay;
                #endregion
            }
            if (this.entry.hasPrivacyMode == true)
            {
                #region action - set privacy mode enabled

                this.owner.Actions[Res.aSetPrivacyModeEnabled] = new SOLNOTECAction(this.owner, Res.aSetPrivacyModeEnabled);
                this.owner.Actions[Res.aSetPrivacyModeEnabled].AddParameter<bool>(Res.paramEnable);
                this.owner.Actions[Res.aSetPrivacyModeEnabled].AddReturn<LockErrorCode>();

                this.owner.Actions[Res.aSetPrivacyModeEnabled].Create();
                this.owner.Actions[Res.aSetPrivacyModeEnabled].onExecuted += this.setPrivacyModeEnabled;
                #endregion
            }
            if (this.entry.hasPinCodes == true)
            {
                #region action - set access pin allowed attempts

                this.owner.Actions[Res.aSetAccessPinAllowedAttempts] = new SOLNOTECAction(this.owner, Res.aSetAccessPinAllowedAttempts);
                this.owner.Actions[Res.aSetAccessPinAllowedAttempts].AddParameter<long>(Res.paramAttempts, Res.pAccessPinRange);
                this.owner.Actions[Res.aSetAccessPinAllowedAttempts].AddReturn<LockErrorCode>();

                this.owner.Actions[Res.aSetAccessPinAllowedAttempts].Create();
                this.owner.Actions[Res.aSetAccessPinAllowedAttempts].onExecuted += this.setAccessPinAllowedAttempts;
                #endregion

                // User actions are registered only for devices with pin codes, matching the pUsers
                // property created in establishProperties.
                establishAccessPinUser();
            }
            if (this.entry.hasVolume == true)
            {
                #region action - set volume

                this.owner.Actions[Res.aSetVolume] = new SOLNOTECAction(this.owner, Res.aSetVolume);
                this.owner.Actions[Res.aSetVolume].AddParameter<long>(Res.paramLevel, Res.pVolumeRange);
                this.owner.Actions[Res.aSetVolume].AddReturn<LockErrorCode>();

                this.owner.Actions[Res.aSetVolume].Create();
                this.owner.Actions[Res.aSetVolume].onExecuted += this.setVolume;
                #endregion
            }
        }

        /// <summary>
        /// Sets isOn locally and publishes Locked or Unlocked straight from it, without the jammed
        /// and moving handling that Update applies.
        /// </summary>
        private void setState(bool state)
        {
            this.onConsole?.Invoke(String.Format(Res.setState, Res.prefix, this.entry.Name, this.entry.isOn, this.entry.isMoving, state, this.owner.isLicensed));

            this.entry.isOn = state;
            ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = this.entry.isOn == true ? LockState.Locked : LockState.Unlocked;

            this.onConsole?.Invoke(String.Format(Res.stateSet, this.entry.isOn, ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value));
        }

        /// <summary>
        /// Publishes pin length range, maximum user count, supported access types and the user
        /// list. The access types are converted from the entry's schedule types by enum name.
        /// </summary>
        private void establishAccessPin()
        {
            this.onConsole?.Invoke(String.Format(Res.establishAccessPin, Res.prefix, this.entry.Name, this.entry.users.Count, this.entry.maxUsers));

            this.owner.Properties[Res.pPinRange] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner, Res.pPinRange, viewOnly: true) { Value = rangeConvert(this.entry.pinLength) };
            this.owner.Properties[Res.pMaxUsers] = new SOLNOTECProperty<long>(this.owner, Res.pMaxUsers, viewOnly: true) { Value = this.entry.maxUsers };
            this.owner.Properties[Res.pSupportedAccessTypes] = new SOLNOTECProperty<ICollection<SOLNOTECAccessType>>(this.owner, Res.pSupportedAccessTypes, viewOnly: true) { Value = this.entry.scheduleTypes.Select(a => accessTypeConvert(a)).ToList() };
            this.owner.Properties[Res.pUsers] = new SOLNOTECProperty<ICollection<SOLNOTECUser>>(this.owner, Res.pUsers, viewOnly: true);

            // pUsers is created without a value; this call fills it from entry.users and primes
            // usersCache.
            this.usersModified();
        }

        /// <summary>
        /// Registers add, remove and modify user actions. Unlike the lock actions, they return
        /// their result from the onExecute handler, and their console and exception handlers are
        /// assigned rather than added.
        /// </summary>
        private void establishAccessPinUser()
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.establishAccessPinUser);

            #region action - add user

            this.owner.Actions[Res.aAddUser] = new SOLNOTECAction(this.owner, Res.aAddUser);
            this.owner.Actions[Res.aAddUser].onConsole = this._onConsole;
            this.owner.Actions[Res.aAddUser].onException = this.onException;
            this.owner.Actions[Res.aAddUser].AddParameter<string>(Res.paramName, null, null, null, true);
            this.owner.Actions[Res.aAddUser].AddParameter<string>(Res.paramPin, Res.pPinRange);
            this.owner.Actions[Res.aAddUser].AddParameter<SOLNOTECSchedule>(Res.paramSchedule, null, null, null, true);
            this.owner.Actions[Res.aAddUser].AddParameter<bool>(Res.paramEnabled, null, null, null, true);
            this.owner.Actions[Res.aAddUser].AddReturn<SOLNOTECAddUserResult>();

            this.owner.Actions[Res.aAddUser].Create();
            // userAdd returns an add-user result carrying the new id only on success.
            this.owner.Actions[Res.aAddUser].onExecute = this.userAdd;
            #endregion

            #region action - remove user

            this.owner.Actions[Res.aRemoveUser] = new SOLNOTECAction(this.owner, Res.aRemoveUser);
            this.owner.Actions[Res.aRemoveUser].onConsole = this._onConsole;
            this.owner.Actions[Res.aRemoveUser].onException = this.onException;
            this.owner.Actions[Res.aRemoveUser].AddParameter<string>(Res.paramId);
            this.owner.Actions[Res.aRemoveUser].AddReturn<EntryUserManagementErrorCode>();

            this.owner.Actions[Res.aRemoveUser].Create();
            this.owner.Actions[Res.aRemoveUser].onExecute = this.userRemove;
            #endregion

            #region action - modify user

            this.owner.Actions[Res.aModifyUser] = new SOLNOTECAction(this.owner, Res.aModifyUser);
            this.owner.Actions[Res.aModifyUser].onConsole = this._onConsole;
            this.owner.Actions[Res.aModifyUser].onException = this.onException;
            this.owner.Actions[Res.aModifyUser].AddParameter<string>(Res.paramId);
            this.owner.Actions[Res.aModifyUser].AddParameter<string>(Res.paramName, null, null, null, true, true);
            this.owner.Actions[Res.aModifyUser].AddParameter<string>(Res.paramPin, Res.pPinRange, null, null, false, true);
            this.owner.Actions[Res.aModifyUser].AddParameter<SOLNOTECSchedule>(Res.paramSchedule, null, null, null, true, true);
            this.owner.Actions[Res.aModifyUser].AddParameter<bool>(Res.paramEnabled, null, null, null, true, true);
            this.owner.Actions[Res.aModifyUser].AddReturn<EntryUserManagementErrorCode>();

            this.owner.Actions[Res.aModifyUser].Create();
            this.owner.Actions[Res.aModifyUser].onExecute = this.userModify;
            #endregion
        }

        /// <summary>
        /// Recreates doorbell, override and one per-user event, removing any earlier instance first
        /// so repeated calls replace rather than duplicate. Per-user events use the user id as key
        /// and the name as label.
        /// </summary>
        public void establishEvents()
        {
            this.onConsole?.Invoke(String.Format(Res.establishEvents, Res.prefix, this.entry.Name, this.owner, this.entry.users.Count));

            if (this.entry.hasDoorbell == true)
            {
                SOLNOTECEvent.Remove(this.owner, Res.eDoorbell);
                this.owner.Events[Res.eDoorbell] = new SOLNOTECEvent(this.owner, Res.eDoorbell, Res.eDoorbellName, true);
            }
            if (this.entry.hasOverride == true)
            {
                SOLNOTECEvent.Remove(this.owner, Res.eOverride);
                this.owner.Events[Res.eOverride] = new SOLNOTECEvent(this.owner, Res.eOverride, Res.eOverrideName, true);
            }
            // Only users already in entry.users when this runs get events; users added later by
            // the user actions get none here.
            foreach (SOLNOTECLockUser user in this.entry.users)
            {
                SOLNOTECEvent.Remove(this.owner, user.id);
                this.owner.Events[user.id] = new SOLNOTECEvent(this.owner, user.id, user.name, true);
            }
        }

        /// <summary>
        /// Starts owner polling; failures are reported through onException.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.startPolling);

                this.owner.startPolling();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.startPolling, ex);
            }
        }

        /// <summary>
        /// Only writes the current isOn value to the console; it changes no state.
        /// </summary>
        public void update()
        {
            try
            {
                this.onConsole?.Invoke(String.Format(Res.updateState, Res.prefix, this.entry.Name, this.entry.isOn));
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.updateFailed, ex);
            }
        }

        /// <summary>
        /// Polling entry point, also run by Link and by the poll timer during a pending change. It
        /// publishes availability, settings, users and lock state, and feeds locked or unlocked
        /// states to toUpdate. Exceptions go to onException.
        /// </summary>
        public void Update()
        {
            this.onConsole?.Invoke(String.Format(Res.enter + Res.contextUpdate, Res.prefix, this.entry.Name, this.entry.Name, this.owner.isLicensed, this.entry.isOn, this.entry.isMoving, this.entry.isAvailable, this.entry.isJammed));

            // With no owner licence nothing is published at all, including availability.
            if (this.owner.isLicensed == false) return;

            try
            {
                ((SOLNOTECProperty<bool>)this.owner.Properties[Res.pIsLicensed]).Value = this.entry.isAvailable;

                // An unavailable device ends any pending request and skips every other property
                // update for this poll.
                if (this.entry.isAvailable == false)
                {
                    this.toEnd(null, Res.notAvailable);
                    return;
                }

                doorAutoLockUpdate();

                // usersRestore is a no-op after the first successful load, so calling it every
                // poll only costs the flag check.
                if (this.useUsers() == true)
                    this.usersRestore();
                // usersModified compares against usersCache, so an unchanged user list is not
                // republished on each poll.
                if (this.entry.hasPinCodes == true)
                    this.usersModified();

                // A jammed lock ends the pending request without raising a lock event.
                if (this.entry.isJammed == true)
                {
                    ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = LockState.Jammed;
                    this.toEnd(null, Res.requestJammed);
                }
                else if (this.entry.isMoving == true)
                {
                    // document isLocked as locking or unlocking
                    // unlocking = !isOn / locking = isOn
                    if (this.entry.isOn == true)
                        ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = LockState.Locking;
                    else
                        ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = LockState.Unlocking;
                }
                else
                {
                    // default to lock status
                    // unlocked = !isOn / locked = isOn
                    if (this.entry.isOn == true)
                    {
                        ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = LockState.Locked;
                        // Only settled states reach toUpdate; jammed and moving states never
                        // resolve or lapse a request here.
                        this.toUpdate(true);
                    }
                    else
                    {
                        ((SOLNOTECProperty<LockState?>)this.owner.Properties[Res.pLockState]).Value = LockState.Unlocked;
                        this.toUpdate(false);
                    }
                }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.update, ex);
            }
        }

        /// <summary>
        /// Sets the action's return code first, so an unlicensed request still answers NoLicense,
        /// then sends the lock command and opens a pending window expecting the locked state.
        /// </summary>
        private void setLock(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setLock);

            this.owner.Actions[Res.tryMove].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            // isLicensed is evaluated again here; both reads use the same two sources as the
            // returned code.
            if (this.isLicensed == false) return;

            // trigger entry command to lock
            this.entry.setLock();

            // (isOn)
            this.toBegin(true);
        }

        private void setUnlock(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setUnlock);

            this.owner.Actions[Res.tryHold].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            // trigger entry command to unlock
            this.entry.setUnlock();

            // (!isOn)
            this.toBegin(false);
        }

        /// <summary>
        /// Sets the entry field and sends the command, then republishes every setting from the
        /// entry so the properties show what the entry now holds.
        /// </summary>
        private void setAutoLockEnabled(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setAutoLockEnabled);

            bool enable = SOLNOTECAction.getBool(formats, Res.paramEnable);

            this.owner.Actions[Res.aSetAutoLockEnabled].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            this.entry.autoLockEnabled = enable;
            this.entry.setAutoLock(enable);

            // back fill here in cases where entry is modified outside of the converged platform submission
            this.doorAutoLockUpdate();
        }

        private void setAutoLockDelay(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setAutoLockDelay);

            // The clamp runs before the licence check, so an out-of-range value becomes the
            // nearest bound. Example: with range 0..180, 500 is stored and sent as 180.
            long seconds = rangeClamp(SOLNOTECAction.getLong(formats, Res.paramDelay), this.entry.autoLockDelay);

            this.owner.Actions[Res.aSetAutoLockDelay].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            this.entry.autoLockDelay.value = seconds;
            this.entry.setAutoLockDelay(seconds);

            // back fill here in cases where entry is modified outside of the converged platform submission
            this.doorAutoLockUpdate();
        }

        /// <summary>
        /// Same pattern as setAutoLockEnabled: return code, licence check, entry update and
        /// command, then a full republish.
        /// </summary>
        private void setPrivacyModeEnabled(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setPrivacyModeEnabled);

            bool isEnabled = SOLNOTECAction.getBool(formats, Res.paramEnable);

            this.owner.Actions[Res.aSetPrivacyModeEnabled].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            this.entry.privacyModeEnabled = isEnabled;
            this.entry.setPrivacyMode(isEnabled);

            // back fill here in cases where entry is modified outside of the converged platform submission
            this.doorAutoLockUpdate();
        }

        /// <summary>
        /// Clamps the attempt count to the wrongPinCodeLimit range, then stores, sends and
        /// republishes it.
        /// </summary>
        private void setAccessPinAllowedAttempts(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setAccessPinAllowedAttempts);

            long limit = rangeClamp(SOLNOTECAction.getLong(formats, Res.paramAttempts), this.entry.wrongPinCodeLimit);

            this.owner.Actions[Res.aSetAccessPinAllowedAttempts].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            this.entry.wrongPinCodeLimit.value = limit;
            this.entry.setWrongPinCodeLimit(limit);

            // back fill here in cases where entry is modified outside of the converged platform submission
            this.doorAutoLockUpdate();
        }

        /// <summary>
        /// Clamps the level to the volume range, then stores, sends and republishes it.
        /// </summary>
        private void setVolume(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.setVolume);

            long level = rangeClamp(SOLNOTECAction.getLong(formats, Res.paramLevel), this.entry.volume);

            this.owner.Actions[Res.aSetVolume].returnedValue = this.isLicensed == true ? LockErrorCode.None : LockErrorCode.NoLicense;

            if (this.isLicensed == false) return;

            this.entry.volume.value = level;
            this.entry.setVolume(level);

            // back fill here in cases where entry is modified outside of the converged platform submission
            this.doorAutoLockUpdate();
        }

        /// <summary>
        /// Last published user snapshot string built in usersModified; pUsers is written only when
        /// a new snapshot differs from it.
        /// </summary>
        private string usersCache;
        /// <summary>
        /// Builds the new user from the action parameters, with a missing name becoming empty and a
        /// missing enabled flag becoming true. The new id is returned only when the result is None.
        /// </summary>
        private object userAdd(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            SOLNOTECLockUser user = new SOLNOTECLockUser()
            {
                name = SOLNOTECAction.getType<string>(formats, Res.paramName) ?? string.Empty,
                enabled = SOLNOTECAction.getType<bool?>(formats, Res.paramEnabled) ?? true,
                schedule = scheduleConvert(SOLNOTECAction.getType<SOLNOTECSchedule>(formats, Res.paramSchedule))
            };

            EntryUserManagementErrorCode errorCode = userAdd(user, SOLNOTECAction.getType<string>(formats, Res.paramPin));

            return new SOLNOTECAddUserResult(errorCode == EntryUserManagementErrorCode.None ? user.id : null, errorCode);
        }
        /// <summary>
        /// Forwards the id parameter to the typed userRemove.
        /// </summary>
        private object userRemove(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            return userRemove(SOLNOTECAction.getType<string>(formats, Res.paramId));
        }
        /// <summary>
        /// Parameters not supplied arrive as null and leave that field unchanged in userModify.
        /// </summary>
        private object userModify(string sValueNew, IDictionary<string, DriverEntityValue> formats)
        {
            return userModify(
                 SOLNOTECAction.getType<string>(formats, Res.paramId),
                 SOLNOTECAction.getType<string>(formats, Res.paramName),
                 SOLNOTECAction.getType<string>(formats, Res.paramPin),
                 scheduleConvert(SOLNOTECAction.getType<SOLNOTECSchedule>(formats, Res.paramSchedule)),
                 SOLNOTECAction.getType<bool?>(formats, Res.paramEnabled));
        }

        /// <summary>
        /// Validates in order: local users loaded, licence, pin format, user count, schedule type.
        /// It then either adds locally or asks the device. On the device path the entry must fill
        /// user.id; the user is then added to entry.users unless one with that id is already there.
        /// </summary>
        private EntryUserManagementErrorCode userAdd(SOLNOTECLockUser user, string pin)
        {
            this.onConsole?.Invoke(String.Format(Res.userAddBegin, Res.prefix, this.entry.Name, user.name, pin?.Length, user.enabled, user.schedule?.access, this.entry.users.Count, this.entry.maxUsers, this.owner.isLicensed));

            try
            {
                // restore persisted users before validating against them
                if (this.useUsers() == true) this.usersRestore();

                // With local storage, nothing may change until the saved list has been read;
                // otherwise a later restore would skip ids that are already present.
                if (this.useUsers() == true && this._usersLoaded == false) return EntryUserManagementErrorCode.Other;
                if (this.isLicensed == false) return EntryUserManagementErrorCode.Other;
                if (this.isValidPin(pin) == false) return EntryUserManagementErrorCode.InvalidPin;
                // Example: maxUsers 10 with 10 users returns MaxUserLimitReached before any pin
                // duplicate check.
                if (this.entry.users.Count >= this.entry.maxUsers) return EntryUserManagementErrorCode.MaxUserLimitReached;
                if (this.isScheduleValid(user.schedule) == false) return EntryUserManagementErrorCode.Other;

                // users kept locally are not submitted to the device
                if (this.useUsers() == true) return this.userAddLocal(user, pin);

                // Device errors are mapped by enum name; a name with no match throws, and the
                // catch below returns Other.
                EntryUserManagementErrorCode errorCode = userErrorCode(this.entry.addUser(user, pin));
                if (errorCode != EntryUserManagementErrorCode.None) return errorCode;

                // A device-side success without an id is treated as a failure, since users are
                // keyed and looked up by id.
                if (String.IsNullOrEmpty(user.id) == true) return EntryUserManagementErrorCode.Other;

                lock (this._users)
                {
                    if (this.userWithId(user.id) == null) this.entry.users.Add(user);
                }

                this.usersModified();

                return errorCode;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.userAddFailed, ex);
                return EntryUserManagementErrorCode.Other;
            }
        }

        /// <summary>
        /// Checks loading, licence and that the id exists, then removes locally or through the
        /// device. A device removal drops every entry.users item with that id and republishes the
        /// list.
        /// </summary>
        private EntryUserManagementErrorCode userRemove(string id)
        {
            this.onConsole?.Invoke(String.Format(Res.userRemoveBegin, Res.prefix, this.entry.Name, id, this.owner.isLicensed));

            try
            {
                // restore persisted users before validating against them
                if (this.useUsers() == true) this.usersRestore();

                if (this.useUsers() == true && this._usersLoaded == false) return EntryUserManagementErrorCode.Other;
                if (this.isLicensed == false) return EntryUserManagementErrorCode.Other;
                if (this.userWithId(id) == null) return EntryUserManagementErrorCode.UserNotFound;

                // users kept locally are not submitted to the device
                if (this.useUsers() == true) return this.userRemoveLocal(id);

                // On a device error the local list is left unchanged.
                EntryUserManagementErrorCode errorCode = userErrorCode(this.entry.removeUser(id));
                if (errorCode != EntryUserManagementErrorCode.None) return errorCode;

                lock (this._users)
                {
                    this.entry.users.RemoveAll(a => a.id == id);
                }

                this.usersModified();

                return errorCode;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.userRemoveFailed, ex);
                return EntryUserManagementErrorCode.Other;
            }
        }

        /// <summary>
        /// only make changes to the parameters supplied
        /// </summary>
        private EntryUserManagementErrorCode userModify(string id, string name, string pin, SOLNOTECLockSchedule schedule, bool? enabled)
        {
            // The same gate order as userAdd, but pin and schedule are checked only when supplied.
            // On the device path, the cached user object gets the new name, schedule and enabled
            // values only after the device accepts them. The pin is not kept on that path.
            this.onConsole?.Invoke(String.Format(Res.userModifyBegin, Res.prefix, this.entry.Name, id, name, pin?.Length, schedule?.access, enabled, this.owner.isLicensed));

            try
            {
                // restore persisted users before validating against them
                if (this.useUsers() == true) this.usersRestore();

                if (this.useUsers() == true && this._usersLoaded == false) return EntryUserManagementErrorCode.Other;
                if (this.isLicensed == false) return EntryUserManagementErrorCode.Other;
                if (this.userWithId(id) == null) return EntryUserManagementErrorCode.UserNotFound;
                // A supplied pin goes through the same digits-and-length rule as on add.
                if (pin != null && this.isValidPin(pin) == false) return EntryUserManagementErrorCode.InvalidPin;
                if (schedule != null && this.isScheduleValid(schedule) == false) return EntryUserManagementErrorCode.Other;

                // users kept locally are not submitted to the device
                if (this.useUsers() == true) return this.userModifyLocal(id, name, pin, schedule, enabled);

                EntryUserManagementErrorCode errorCode = userErrorCode(this.entry.modifyUser(id, name, pin, schedule, enabled));
                if (errorCode != EntryUserManagementErrorCode.None) return errorCode;

                SOLNOTECLockUser user = this.userWithId(id);
                if (user != null)
                {
                    if (name != null) user.name = name;
                    if (schedule != null) user.schedule = schedule;
                    if (enabled != null) user.enabled = enabled.Value;
                }

                this.usersModified();

                return errorCode;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.userModifyFailed, ex);
                return EntryUserManagementErrorCode.Other;
            }
        }

        /// <summary>
        /// Local storage applies only when the setting is on and the device supports pin codes;
        /// every user path and Update branch on this.
        /// </summary>
        private bool useUsers()
        {
            // user storage (persistence from stepped extension to live states is not reliable via converged platform methods)
            // - users do not persist a restart of the system unless this property value has been submitted for restoration
            return this.settings.keepLockUsers == true && this.entry.hasPinCodes == true;
        }

        /// <summary>
        /// Owner end callback set in the constructor: restores saved users and publishes them,
        /// reporting failures instead of throwing.
        /// </summary>
        private void usersLoad()
        {
            this.onConsole?.Invoke(String.Format(Res.usersLoadContext, Res.prefix, this.entry.Name, this.useUsers()));

            if (this.useUsers() == false) return;

            try
            {
                this.usersRestore();

                this.usersModified();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(Res.messageStart + this.entry.Name + Res.usersLoad, ex);
            }
        }

        /// <summary>
        /// Parses the saved string once into _users and entry.users. Each record is id|escaped
        /// name|pin|enabled, and records are separated by ';'. Example: "2|Guest%20A|5678|False"
        /// adds user "2" named "Guest A", disabled, with pin 5678 stored only in _users.
        /// </summary>
        private void usersRestore()
        {
            // Returns without setting the loaded flag while config is not yet restored, so a later
            // call can still load.
            if (this._usersLoaded == true || this.owner.config.isRestored != true) return;

            // A missing saved value is treated as an empty list, which loads no users but still
            // sets _usersLoaded.
            string sValue = this.owner.config.getSaved<string>(Res.sSavedUsers, String.Empty) ?? String.Empty;

            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.usersLoaded + usersMask(sValue) + Res.quote);

            lock (this._users)
            {
                // only load persisted data once (converged platform will include restorations in local extension providers)
                if (this._usersLoaded == true) return;

                // Empty segments from a leading, trailing or doubled ';' are skipped.
                foreach (string sr in sValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] s = sr.Split(new char[] { '|' });
                    // Records without exactly four fields, with an empty id, or with an id already
                    // loaded are skipped; the first occurrence of an id wins.
                    if (s.Length != 4 || s[0].Length == 0 || this._users.ContainsKey(s[0]) == true) continue;

                    // The enabled field matches only the exact text of true.ToString(); any other
                    // value loads the user as disabled.
                    this._users[s[0]] = s[2];
                    this.entry.users.Add(new SOLNOTECLockUser()
                    {
                        id = s[0],
                        name = Uri.UnescapeDataString(s[1]),
                        enabled = s[3] == true.ToString()
                    });
                }

                // never load the users list again (dynamic changes throughout uptime are maintained locally)
                this._usersLoaded = true;
            }
        }

        /// <summary>
        /// Serialises users that have a stored pin into the saved users slot, in the same record
        /// format that usersRestore reads.
        /// </summary>
        private void usersPersist()
        {
            string sSave;
            lock (this._users)
            {
                // Names are escaped so a ';' or '|' in a name cannot split records or fields. Pins
                // are written as they are, and isValidPin admits only digits. Users whose id is
                // not in _users are left out.
                sSave = String.Join(";", this.entry.users.Where(a => a.id != null && this._users.ContainsKey(a.id) == true).Select(a => a.id + "|" + Uri.EscapeDataString(a.name ?? String.Empty) + "|" + this._users[a.id] + "|" + (a.enabled == true ? true.ToString() : false.ToString())));
            }

            // once a change is made to the list post the entire users list to converged platform entity property
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.usersPersist + usersMask(sSave) + Res.quote);

            // Written after the lock is released; this stores the whole list on every change.
            this.owner.config.storeSaved<string>(Res.sSavedUsers, sSave);
        }

        /// <summary>
        /// hides the pin field of a stored users list for console output
        /// </summary>
        private static string usersMask(string sValue)
        {
            // Replaces the third field of each record with "*" for logging. Example:
            // "2|Guest%20A|5678|False" becomes "2|Guest%20A|*|False"; records with fewer than
            // three fields are left as they are.
            return String.Join(";", (sValue ?? String.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a =>
            {
                string[] s = a.Split(new char[] { '|' });
                if (s.Length > 2) s[2] = "*";
                return String.Join("|", s);
            }));
        }

        /// <summary>
        /// checks whether a pin is already used by another locally kept user
        /// </summary>
        /// <param name="id">user to exclude from the check; null to check all users</param>
        /// <param name="pin">pin to look for</param>
        private bool isUserPin(string id, string pin)
        {
            lock (this._users)
            {
                // Excluding the given id lets a user keep its own pin on modify; with a null id,
                // every user is compared.
                return this._users.Any(a => a.Value == pin && a.Key != id);
            }
        }

        /// <summary>
        /// Adds a user to local storage only: it requires a non-blank name and a pin not held by
        /// another local user, assigns an id, saves the list and republishes it.
        /// </summary>
        private EntryUserManagementErrorCode userAddLocal(SOLNOTECLockUser user, string sPin)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.userAdd + user.name);

            if (String.IsNullOrWhiteSpace(user.name) == true) return EntryUserManagementErrorCode.Other;

            if (this.isUserPin(null, sPin) == true) return EntryUserManagementErrorCode.DuplicatePin;

            lock (this._users)
            {
                // assign the first free id and keep its pin
                int i = 1;
                // Picks the smallest positive integer id not in _users. Example: with ids "1" and
                // "3" stored, the new id is "2".
                for (; this._users.ContainsKey(i.ToString()) == true; i++) ;

                user.id = i.ToString();
                this._users[user.id] = sPin;
                this.entry.users.Add(user);
            }

            this.usersPersist();

            usersModified();

            return EntryUserManagementErrorCode.None;
        }

        /// <summary>
        /// The caller has already confirmed the id exists; the user is removed from both the pin
        /// map and entry.users before saving and republishing.
        /// </summary>
        private EntryUserManagementErrorCode userRemoveLocal(string id)
        {
            this.onConsole?.Invoke(Res.messageStart + this.entry.Name + Res.userRemove + id);

            lock (this._users)
            {
                this._users.Remove(id);
                this.entry.users.RemoveAll(a => a.id == id);
            }

            this.usersPersist();

            usersModified();

            return EntryUserManagementErrorCode.None;
        }

        /// <summary>
        /// only make changes to the parameters supplied
        /// - when pin is modified; update in the local list of pin codes
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="pin"></param>
        /// <param name="schedule"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        private EntryUserManagementErrorCode userModifyLocal(string id, string name, string pin, SOLNOTECLockSchedule schedule, bool? enabled)
        {
            // Changes only the supplied fields, then saves and republishes the list. A null name
            // leaves it unchanged; a blank one is rejected. A new pin must not belong to another
            // user.
            this.onConsole?.Invoke(String.Format(Res.userModify, Res.prefix, this.entry.Name, id, name, enabled));

            if (name != null && String.IsNullOrWhiteSpace(name)) return EntryUserManagementErrorCode.Other;

            if (pin != null && this.isUserPin(id, pin) == true) return EntryUserManagementErrorCode.DuplicatePin;

            // userModify has already confirmed this id exists, so the lookup is expected to find a
            // user.
            SOLNOTECLockUser user = this.userWithId(id);

            if (name != null) user.name = name;
            if (schedule != null) user.schedule = schedule;
            if (enabled != null) user.enabled = enabled.Value;

            // update pin code list against id
            if (pin != null)
            {
                lock (this._users)
                {
                    // The pin goes only into the local map; the user object carries no pin.
                    this._users[id] = pin;
                }
            }

            this.usersPersist();

            usersModified();

            return EntryUserManagementErrorCode.None;
        }

        /// <summary>
        /// Returns the first user with a matching id, or null when there is none.
        /// </summary>
        private SOLNOTECLockUser userWithId(string id)
        {
            return this.entry.users.FirstOrDefault(a => a.id == id);
        }

        /// <summary>
        /// A pin must be non-null, within the entry's pin length range and made of digits. Example:
        /// with range 4..8, "12345" passes while "123" and "12a4" fail.
        /// </summary>
        private bool isValidPin(string pin)
        {
            return pin != null && pin.Length >= this.entry.pinLength.min && pin.Length <= this.entry.pinLength.max && pin.All(Char.IsDigit);
        }

        /// <summary>
        /// A null schedule means the user is not scheduled and is always allowed; otherwise its
        /// access type must be one the entry supports.
        /// </summary>
        private bool isScheduleValid(SOLNOTECLockSchedule schedule)
        {
            return schedule == null || this.entry.scheduleTypes.Contains(schedule.access);
        }

        /// <summary>
        /// Publishes entry.users to pUsers only when their snapshot string changes. The snapshot
        /// covers id, name, enabled and schedule but not pins, so a pin-only change does not
        /// republish.
        /// </summary>
        private void usersModified()
        {
            string sUsers;
            List<SOLNOTECUser> users;

            lock (this._users)
            {
                // Both the snapshot and the converted list are built under the users lock so they
                // describe the same list.
                sUsers = String.Join(";", this.entry.users.Select(a => a.id + "|" + a.name + "|" + a.enabled + "|" + scheduleToString(a.schedule)));
                users = this.entry.users.Select(a => userConvert(a)).ToList();
            }

            this.onConsole?.Invoke(String.Format(Res.usersModified, Res.prefix, this.entry.Name, users.Count, sUsers != this.usersCache));

            // Returning early here keeps per-poll calls from Update from rewriting an unchanged
            // property.
            if (sUsers == this.usersCache) return;

            this.usersCache = sUsers;

            // update users over the converged platform to connected joins
            ((SOLNOTECProperty<ICollection<SOLNOTECUser>>)this.owner.Properties[Res.pUsers]).Value = users;
        }

        /// <summary>
        /// Formats a schedule for the snapshot comparison; an unscheduled user contributes an empty
        /// string.
        /// </summary>
        private static string scheduleToString(SOLNOTECLockSchedule schedule)
        {
            if (schedule != null)
                return String.Format(Res.scheduleFormat, schedule.access, String.Join(Res.comma, schedule.days), schedule.startMinutes, schedule.stopMinutes, schedule.start, schedule.stop);

            return String.Empty;
        }

        /// <summary>
        /// Maps a device error to the platform error code by case-insensitive name. Enum.Parse
        /// throws for a name with no match, and the calling user methods turn that into Other.
        /// </summary>
        private static EntryUserManagementErrorCode userErrorCode(SOLNOTECLockError error)
        {
            return (EntryUserManagementErrorCode)Enum.Parse(typeof(EntryUserManagementErrorCode), error.ToString(), ignoreCase: true);
        }
        /// <summary>
        /// Access types are converted in both directions by case-insensitive name, so each side
        /// needs matching member names.
        /// </summary>
        private static SOLNOTECAccessType accessTypeConvert(SOLNOTECLockAccess access)
        {
            return (SOLNOTECAccessType)Enum.Parse(typeof(SOLNOTECAccessType), access.ToString(), ignoreCase: true);
        }
        private static SOLNOTECLockAccess accessTypeConvert(SOLNOTECAccessType access)
        {
            return (SOLNOTECLockAccess)Enum.Parse(typeof(SOLNOTECLockAccess), access.ToString(), ignoreCase: true);
        }
        /// <summary>
        /// Produces the platform user with its id, name, enabled flag and converted schedule; no
        /// pin is included.
        /// </summary>
        private static SOLNOTECUser userConvert(SOLNOTECLockUser user)
        {
            return new SOLNOTECUser(user.id, user.name, user.enabled, userScheduleConvert(user.schedule));
        }
        /// <summary>
        /// Converts a device schedule for publishing. The weekly part is filled only for weekly and
        /// weeklyWithDuration, and the time interval only for weeklyWithDuration and temporary.
        /// </summary>
        private static SOLNOTECSchedule userScheduleConvert(SOLNOTECLockSchedule schedule)
        {
            // handle null values (always permited; means user isn't scheduled at all)
            if (schedule == null) return null;

            // handle known access types; validate required schedule parameters (not nullable)
            bool isWeeklyScheduleRequired = schedule.access == SOLNOTECLockAccess.weekly || schedule.access == SOLNOTECLockAccess.weeklyWithDuration;
            bool isTimeIntervalRequired = schedule.access == SOLNOTECLockAccess.weeklyWithDuration || schedule.access == SOLNOTECLockAccess.temporary;

            // Days are cast between the two DayOfWeek types by numeric value.
            List<Definitions.DayOfWeek> days = schedule.days.Select(a => (Definitions.DayOfWeek)a).ToList();

            return new SOLNOTECSchedule(
                accessTypeConvert(schedule.access),
                isWeeklyScheduleRequired ? new EntryUserManagementWeeklyAccessTime(days, schedule.startMinutes, schedule.stopMinutes) : null,
                isTimeIntervalRequired ? new EntryUserManagementTimeInterval(schedule.start, schedule.stop) : null
            );
        }
        /// <summary>
        /// Converts an incoming platform schedule to the device form. Parts that are not supplied
        /// keep their defaults on the new object, and isScheduleValid later checks only the access
        /// type.
        /// </summary>
        private static SOLNOTECLockSchedule scheduleConvert(SOLNOTECSchedule schedule)
        {
            // handle null values (always permited; means user isn't scheduled at all - or if manager was manually cleared)
            if (schedule == null) return null;

            // model the source object as received
            SOLNOTECLockSchedule source = new SOLNOTECLockSchedule()
            {
                access = accessTypeConvert(schedule.AccessType)
            };

            // back fill values received per access type (access types will be used to validate requirements)
            if (schedule.WeeklyAccessSchedule != null)
            {
                // Missing active days become an empty list, so the schedule gets no days instead
                // of a null.
                ICollection<Definitions.DayOfWeek> days = schedule.WeeklyAccessSchedule.ActiveDays ?? new List<Definitions.DayOfWeek>();
                source.days = days.Select(a => (System.DayOfWeek)a).ToList();
                source.startMinutes = schedule.WeeklyAccessSchedule.StartTimeInMinutes;
                source.stopMinutes = schedule.WeeklyAccessSchedule.StopTimeInMinutes;
            }

            if (schedule.TimeInterval != null)
            {
                // Missing start or stop times become empty strings.
                source.start = schedule.TimeInterval.StartTime ?? string.Empty;
                source.stop = schedule.TimeInterval.StopTime ?? string.Empty;
            }

            return source;
        }

    }
}
