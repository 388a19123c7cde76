/*
 * Presents up to cLimit intercom stations as status buttons and lets the user call, page or
 * monitor one. A user can press a button and pick from a pop-up selector, or run a sequence action
 * that takes a station name. setStations sorts and truncates the incoming list, computes a two-bit
 * mask for each station (1 = page allowed, 2 = monitor allowed) and points each button at the
 * selector built for that mask. A button press stores the station in mChoice, and picking a
 * selector choice turns the choice index back into an action. command checks permissions before
 * raising onCall. The names property and the actions are rebuilt when the shown names change, but
 * actions exist only after establishActions has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel.Enums;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListStations : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Maximum number of stations shown as buttons; it also offsets the selector ids so they
        /// follow the button ids id..id+cLimit-1.
        /// </summary>
        public const  int    cLimit      = 50;
        public const  string caCall      = "callStation";
        public const  string caPage      = "pageStation";
        public const  string caMonitor   = "monitorStation";
        public const  string caDial      = "dial";
        public const  string prValues    = "stationNames";
        public Action<string, SOLNOTECIntercomAction> onCall;
        public Action<string>              onDial;
        private bool mCanMonitor;
        private bool mHasDial;

        private CPLLCSDKExtensionUIListStatusButton mButtons;

        /// <summary>
        /// Stations currently shown, at most cLimit, in button order; mPrivileges holds their masks
        /// at the same positions.
        /// </summary>
        private List<SOLNOTECIntercomStation> mStations = new List<SOLNOTECIntercomStation>();
        /// <summary>
        /// One selector per privilege mask 0..3, so a station's mask indexes straight into this
        /// array.
        /// </summary>
        private CPLLCSDKExtensionUIActionSelector[]   mSelectors = new CPLLCSDKExtensionUIActionSelector[4];
        /// <summary>
        /// Every non-null station from the last setStations, including those past cLimit, so find
        /// and the sequence actions can still reach them.
        /// </summary>
        private List<SOLNOTECIntercomStation>         mAllStations = new List<SOLNOTECIntercomStation>();
        private List<int>                             mPrivileges = new List<int>();
        /// <summary>
        /// Station from the last button press, which the selector choice handler acts on.
        /// </summary>
        private SOLNOTECIntercomStation               mChoice  = null;
        /// <summary>
        /// Set by establishActions; until then listStations only updates the names property and
        /// builds no actions.
        /// </summary>
        private bool                                  mReady   = false;

        public CPLLCSDKExtensionUIListStations(ICPLLCOwner owner, string type, int id) : base()
        {

            _SOLNOTECDebugRequireNotNull(owner);
            _SOLNOTECDebugRequireNotNull(owner != null ? owner.Settings : null);
            _SOLNOTECDebugRequireNotNull(type);
            _SOLNOTECDebugRequireNotNull(id);

            setOwner(owner);
            Prefix     = "intercomStations";
            hasVisible = false;
            hasEnable  = false;
            // Choices are added in the fixed order Call, Page, Monitor, keeping only those the
            // mask bits allow: selector 3 reads Call, Page, Monitor and selector 2 reads Call,
            // Monitor. listSelect(mask, action) relies on this order.
            for (int i = 0; i < mSelectors.Length; i++)
            {
                mSelectors[i] = new CPLLCSDKExtensionUIActionSelector(owner, type, id + cLimit + i, type);
                mSelectors[i].addChoice("Call", null);
                if ((i & 1) != 0)
                {
                    mSelectors[i].addChoice("Page", null);
                }
                if ((i & 2) != 0)
                {
                    mSelectors[i].addChoice("Monitor", null);
                }
            }

            // All cLimit buttons exist from the start; setStations only changes how many are
            // shown.
            mButtons = new CPLLCSDKExtensionUIListStatusButton(owner, type, id, ( (cLimit  ) ), true, false);

            // These buttons are not sequence or event targets; each opens a selector instead,
            // defaulting to mask 0 (Call only) until setStations assigns the station's own mask.
            foreach (CPLLCSDKExtensionUIStatusButton button in mButtons.Buttons)
            {
                button.hasSequence = false;
                button.hasEvent    = false;
                button.Value.hasNavigation = true;
                button.Value.navigation    = mSelectors[0].Show;
            }
        }
        public bool canMonitor
        {
            get                                   { return mCanMonitor; }
            set                                   { mCanMonitor = value; }
        }
        public bool hasDial
        {
            get                                   { return mHasDial; }
            set                                   { mHasDial = value; }
        }
        public int Count
        {
            get                                   { return mStations.Count; }
        }
        public override void Dispose()
        {
            onConsole?.Invoke(Id + " " + Index); 

            mButtons?.Dispose();
            foreach (CPLLCSDKExtensionUIActionSelector selector in mSelectors)
            {
                selector?.Dispose();
            }
        }
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(Id + " " + Index + " (" + isTesting + ")");

            base.Link(isTesting);

            mButtons.onConsole      = SOLNOTECDebugConsole;
            mButtons.onException    = onException;
            mButtons.onButtonPressed = listSelect;
            mButtons.Link(isTesting);

            for (int i = 0; i < mSelectors.Length; i++)
            {
                // The loop variable is copied so each lambda keeps its own selector mask rather
                // than sharing one captured variable.
                int  mask = i;
                mSelectors[ (i) ].onConsole       = SOLNOTECDebugConsole;
                mSelectors[ (i) ].onException     = onException;
                mSelectors[ (i) ].onButtonPressed = (choice) => listSelect(mask, choice);

                mSelectors[ (i) ].Link(isTesting);
            }
        }
        /// <summary>
        /// Searches mAllStations by display name first, then by raw id, both case-insensitively
        /// after trimming the input; blank input returns null. When names collide, the first
        /// station in sorted order wins.
        /// </summary>
        public SOLNOTECIntercomStation find(string name)
        {
            onConsole?.Invoke(Id + " " + Index + " " + name);

            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            return mAllStations.FirstOrDefault(x => name.Equals(getName(x), StringComparison.OrdinalIgnoreCase))
                ?? mAllStations.FirstOrDefault(x => name.Equals(x.id, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Display name: the trimmed name, or the id when the name is blank.
        /// </summary>
        private static string getName(SOLNOTECIntercomStation station)
        {
            return !string.IsNullOrWhiteSpace(station.name) ? station.name.Trim() : station.id;
        }
        /// <summary>
        /// Bit 1 when the station allows paging; bit 2 only when both this list and the station
        /// allow monitoring. For example, canPage true with monitoring off gives 1, and that
        /// station's button opens the Call/Page selector.
        /// </summary>
        private int Privilege(SOLNOTECIntercomStation station)
        {
            onConsole?.Invoke(Id + " " + Index + " " + station.id);

            return ( station.canPage ? 1 : 0 ) | ( mCanMonitor && station.canMonitor ? 2 : 0 );
        }
        /// <summary>
        /// Replaces the station list and returns true when the shown names, their count or their
        /// masks changed.
        /// </summary>
        public bool setStations(IEnumerable<SOLNOTECIntercomStation> stations)
        {
            // Drops nulls and moves stations with blank names after the named ones, keeping input
            // order within each group. For example, inputs A, (blank, id X), B become A, B, X.
            List<SOLNOTECIntercomStation> allStations = ( stations ?? Enumerable.Empty<SOLNOTECIntercomStation>() ).Where(x => x != null)
                    .Select((x, i) => new { Station = x, Index = i })
                    .OrderBy(a => string.IsNullOrWhiteSpace(a.Station.name) ? 1 : 0)
                    .ThenBy(a => a.Index)
                    .Select(a => a.Station)
                    .ToList();
            List<SOLNOTECIntercomStation> shown = allStations.Take(cLimit).ToList();
            List<int>  privileges = shown.Select(x => Privilege(x)).ToList();

            onConsole?.Invoke(string.Format("{0} {1} ({2} {3} {4})", Id, Index, shown.Count, mStations.Count, allStations.Count));

            if (allStations.Count > cLimit)
            {
                onConsole?.Invoke(string.Format("{0} {1} (Truncated {2} Of {3})", Id, Index, cLimit, allStations.Count));                
            }
            mAllStations = allStations;
            // Both flags compare against the previous state, so they must be computed before
            // mStations and mPrivileges are replaced.
            bool resetChoice = !shown.Select(x => getName(x)).SequenceEqual(mStations.Select(x => getName(x)));
            bool resetMenu   = shown.Count != mStations.Count || !privileges.SequenceEqual(mPrivileges);
            mStations = shown;
            mPrivileges = privileges;
            // Must come before the loop below, which indexes Buttons and mPrivileges by the shown
            // stations.
            mButtons.setCount(mStations.Count);
            for (int i = 0; i < mStations.Count; i++)
            {
                // Re-points each shown button to the selector that matches its station's mask.
                mButtons.Buttons[i].Value.navigation = mSelectors[mPrivileges[i] ].Show;
            }
            // Labels are refreshed on every call, so group changes reach the buttons even when the
            // names are unchanged.
            listStatuses();
            // The names property and actions are rebuilt only when the shown names change.
            if (resetChoice)
            {
                this.listStations();
            }
            return resetMenu || resetChoice;
        }
        /// <summary>
        /// Publishes the distinct shown names, compared case-insensitively, as the values of
        /// prValues by removing and re-adding the property. Once mReady is set, the actions are
        /// rebuilt too.
        /// </summary>
        private void listStations()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3})", Id, Index, mStations.Count, mReady));

            List<DriverEntityAvailableValue>  names
                    = new List<DriverEntityAvailableValue>(mStations.Select(x => getName(x)).Distinct(StringComparer.OrdinalIgnoreCase).Select(x => _DriverEntityCreateAvailableValue(x)));

            removeProperty(prValues);
            addProperty<IEnumerable<DriverEntityAvailableValue>>(prValues, null, null, false, null).Value = names;

            if (mReady)
            {
                createMenu();
            }        
        }
        public override void establishProperties()
        {
            onConsole?.Invoke(Id + " " + Index + " (Buttons)");
            mButtons.establishProperties();

            foreach (CPLLCSDKExtensionUIActionSelector selector in mSelectors)
            {
                selector.establishProperties();
            }
            listStations();
        }
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3} {4})", Id, Index, Count, canMonitor, hasDial));

            mButtons.establishActions();
            foreach (CPLLCSDKExtensionUIActionSelector selector in mSelectors)
            {
                selector.establishActions();
            }
            // After this, listStations also rebuilds the actions whenever the shown names change.
            mReady = true;
            createMenu();
        }
        /// <summary>
        /// Removes all four actions before adding those that apply, so repeated calls never
        /// duplicate them and a flag turned off drops its action. The station actions pass prValues
        /// as their last argument; dial passes null there.
        /// </summary>
        private void createMenu()
        {
            onConsole?.Invoke(Id + " " + Index);


            removeAction(caCall);
            removeAction(caPage);
            removeAction(caMonitor);
            removeAction(caDial);
            addSequenceAction<string>(caCall, "Call Station", "No Parameters", listCall, null, null, prValues);
            addSequenceAction<string>(caPage, "Page Station", "No Parameters", listPage, null, null, prValues);
            if(canMonitor)
            {
                addSequenceAction<string>(caMonitor, "Monitor Station", "No Parameters", ListMonitor, null, null, prValues);
            }
            if (hasDial)
            {
                   addSequenceAction<string>(caDial, "Dial Number", "No Parameters", dial, null, null, null);
            }
        }
        private void listSelect(int index)
        {
            onConsole?.Invoke(Id + " " + Index + " (" + index + " " + isActive + ")");

            // Presses are ignored while inactive or on a button past the shown stations; otherwise
            // the station is remembered and the selector that button opens gets its name as title.
            if (!isActive || index < 0 || index >= mStations.Count)
            {
                return;
            }
            mChoice = mStations[ (index) ];
            mSelectors[mPrivileges[ (index) ] ].setTitle(getName(mChoice));
        }
        /// <summary>
        /// Rebuilds the selector's choice list from its mask to turn a choice index into an action.
        /// For example, mask 2 gives [call, monitor], so action 1 is monitor; indexes outside the
        /// list are ignored.
        /// </summary>
        private void listSelect(int mask, int action)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3} {4})", Id, Index, mask, action, mChoice));

            if (mChoice == null)
            {
                return;
            }
            // mask is the selector's privilege mask. The list mirrors the choice order added in
            // the constructor, so action indexes into it.
            List<SOLNOTECIntercomAction> actions = new List<SOLNOTECIntercomAction> { SOLNOTECIntercomAction.call };
            {
                if ((mask & 1) != 0)
                {
                    actions.Add(SOLNOTECIntercomAction.page);
                }
                if ((mask & 2) != 0)
                {
                    actions.Add(SOLNOTECIntercomAction.monitor);
                }
            }
            if (action >= 0 && action < actions.Count)
            {
                command(mChoice, actions[action] );
            }
        }
        /// <summary>
        /// Resolves a sequence action's station name with find, which searches all stations, not
        /// only the shown ones.
        /// </summary>
        private void executeCommand(SOLNOTECIntercomAction action, string station)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3})", Id, Index, action, station));
            SOLNOTECIntercomStation found = find(station);
            if (found == null)
            {
                onConsole?.Invoke(Id + " " + Index + " Station not found: " + station);
                return;
            }
            command(found, action);
        }
        /// <summary>
        /// Gate for every call, page and monitor from this class. It does nothing while inactive or
        /// for a null station, refuses paging or monitoring that the station or this list does not
        /// allow, and logs each refusal. Only the station id is passed to onCall.
        /// </summary>
        public void command(SOLNOTECIntercomStation station, SOLNOTECIntercomAction action)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3} {4})", Id, Index, station, action, isActive));

            if (!isActive || station == null)
            {
                return;
            }
            if (action == SOLNOTECIntercomAction.page && !station.canPage)
            {
                onConsole?.Invoke(Id + " " + Index + " \u2018" + getName(station) + "\u2019 Paging Not Allowed");

                return;
            }
            if (action == SOLNOTECIntercomAction.monitor && ( !canMonitor || !station.canMonitor ))
            {
                onConsole?.Invoke(Id + " " + Index + " \u2018" + getName(station) + "\u2019 Piggyback Denied");

                return;
            }

            onCall?.Invoke(station.id, action);
        }
        /// <summary>
        /// Trims the number; onDial fires only when active, dialing is enabled and the trimmed text
        /// is non-empty.
        /// </summary>
        public void dial(string number)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3} {4})", Id, Index, number, isActive, hasDial));

            string dial = number?.Trim() ?? string.Empty;
            if (!isActive || !hasDial || dial.Length == 0)
            {
                return;
            }
            onDial?.Invoke(dial);

        }
        /// <summary>
        /// Only the buttons are rendered here; the selector pop-ups come from createAlerts.
        /// </summary>
        public override string createUI(int indent = 12)
        {
            onConsole?.Invoke(string.Format("{0} {1} ({2} {3})", Id, Index, indent, Count));

            return mButtons.createUI(indent) ;
        }
        /// <summary>
        /// Emits UI only for selectors whose mask belongs to at least one shown station.
        /// </summary>
        public string createAlerts(int indent = 6)
        {
            onConsole?.Invoke(Id + " " + Index + " (" + indent + ")");

            string create = string.Empty;
            for (int i = 0; i < mSelectors.Length; i++)
            {
                if (mPrivileges.Contains(i))
                {
                    create += mSelectors[i].createUI(indent);
                }
            }
            return create;
        }
        public override void initializeUI()
        {
            onConsole?.Invoke(Id + " " + Index + " (Buttons)");
            mButtons.initializeUI();

            foreach (CPLLCSDKExtensionUIActionSelector selector in mSelectors)
            {
                selector.initializeUI();
            }
            listStatuses();
        }
        /// <summary>
        /// Writes each shown station's name and group (empty when null) onto its button, with Call
        /// as the button text.
        /// </summary>
        private void listStatuses()
        {
            onConsole?.Invoke(Id + " " + Index);


            for (int i = 0; i < mStations.Count; i++)
            {
                mButtons.setItem(i, getName(mStations[i]), mStations[i].group ?? string.Empty, "Call", string.Empty);
            }
        }
        private void listCall(string station)
        {
            executeCommand(SOLNOTECIntercomAction.call, station);
        }
        private void listPage(string station)
        {
            executeCommand(SOLNOTECIntercomAction.page, station);
        }
        private void ListMonitor(string station)
        {
            executeCommand(SOLNOTECIntercomAction.monitor, station);
        }
    }
}
