/*
 * Exposes a device on the platform as a list of relays through a CPLLCSDKDeviceListRelays. Relays
 * and display names are added by index after construction, with setRelay and setDeviceName. Each
 * one is recorded in a local dictionary under the relays lock and also forwarded to the list
 * wrapper. copyTo snapshots both dictionaries under that lock, then replays them, together with
 * the callback and some settings, onto another instance. Configuration completion sets up the
 * wrapper, raises the definition change and then invokes onApplied.
 */
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;
namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedListRelays : CPLLCSDKPlatformExtension
	{
		SOLNOTECBaseDevice _device;
		CPLLCSDKDeviceListRelays _list;

		/// <summary>
		/// Receives this entity after a configuration pass ends with eDict empty; copyTo passes it
		/// on to the target.
		/// </summary>
		public System.Action<CPLLCSDKPairedListRelays> onApplied;

		/// <summary>
		/// Index to relay, as last given to setRelay; a later call for the same index replaces the
		/// entry, and a null relay is stored as given.
		/// </summary>
		readonly Dictionary<int, SOLNOTECRelayDevice> relays;
		/// <summary>
		/// Index to display name; writes and snapshots are guarded by the relays lock, not by a
		/// lock of its own.
		/// </summary>
		readonly Dictionary<int, string> names;

		/// <summary>
		/// The relays are added with setRelay.
		/// </summary>
		public CPLLCSDKPairedListRelays(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			relays = new Dictionary<int, SOLNOTECRelayDevice>();
			names = new Dictionary<int, string>();

			// The lambda reads _list when disposal runs.
			disposeWrapper = () => _list?.Dispose();
			_module = Tags.SOLNOTEC_SDK_SOURCE_LIST;

			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = SOLNOTEC.SDK.Definitions.DeviceUxCategory.Outlet;

			Settings.isDevice = true;
			Settings.uiTitle = device.Name;
			Settings.promptScreen = true;
			Settings.promptPolling = device.hasPolling;
			Settings.defRoom = true;
			Settings.hasActions = true;

			_list = new CPLLCSDKDeviceListRelays(Base, device);

			_list.establishAttributes(ApplyConfigurationItems);
			_list.establishProperties();
		}

		SOLNOTECBaseDevice _device_get() { return _device; }
		void _device_set(SOLNOTECBaseDevice value) { _device = value; }

		CPLLCSDKDeviceListRelays _list_get() { return _list; }
		void _list_set(CPLLCSDKDeviceListRelays value) { _list = value; }

		public override string ToString()
		{
			return "CPLLCSDKList: " + _device.Name;
		}
		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKList: " + _device.Name + " udpating device!");
			_device = device;
		}
		public override void Link()
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Natural linking. Testing: {2}", Tags.SOLNOTEC_SDK_SOURCE_LIST, _device.Name, isTesting));
			_name = _device.Name;

			_list.onConsole = toConsole;
			_list.onException = onException;
			_list.Link();
		}

		/// <summary>
		/// The dictionary is updated inside the lock, but the wrapper call is made after the lock
		/// is released.
		/// </summary>
		public void setRelay(int index, SOLNOTECRelayDevice relay)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Setting Relay {2}: {3}", Tags.SOLNOTEC_SDK_SOURCE_LIST, _device.Name, index, relay?.Name));
			lock (relays)
			{
				relays[index] = relay;
			}
			_list.setRelay(index, relay);
		}

		/// <summary>
		/// Snapshots are taken under the lock so the replay below runs without holding it, since
		/// target.setRelay and target.setDeviceName take the target's own lock. All relays are
		/// replayed before any name.
		/// </summary>
		void copyTo(CPLLCSDKPairedListRelays target)
		{
			onConsole?.Invoke("CPLLCSDKList: " + _device.Name + " udpating configuration!");
			List<KeyValuePair<int, SOLNOTECRelayDevice>> rEntries;
			List<KeyValuePair<int, string>> nEntries;
			lock (relays)
			{
				rEntries = new List<KeyValuePair<int, SOLNOTECRelayDevice>>(relays);
				nEntries = new List<KeyValuePair<int, string>>(names);
			}
			// Only onApplied and these five settings are copied; the target keeps its own device
			// and all other settings.
			target.onApplied = onApplied;
			target.Settings.uiTitle = Settings.uiTitle;
			target.Settings.eventItem = Settings.eventItem;
			target.Settings.iconClose = Settings.iconClose;
			target.Settings.isDevice = Settings.isDevice;
			target.Settings.hasEvents = Settings.hasEvents;
			foreach (var KVP in rEntries)
			{
				target.setRelay(KVP.Key, KVP.Value);
			}
			foreach (var KVP in nEntries)
			{
				target.setDeviceName(KVP.Key, KVP.Value);
			}
		}

		/// <summary>
		/// Returns the wrapper's result; the local name is stored first, whatever that result is.
		/// </summary>
		public bool setDeviceName(int index, string name)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Setting Device Name {2}: {3}", Tags.SOLNOTEC_SDK_SOURCE_LIST, _device.Name, index, name));
			lock (relays)
			{
				names[index] = name;
			}
			return _list.setDeviceName(index, name);
		}

		/// <summary>
		/// The definition change is raised right after the wrapper refresh, without waiting for a
		/// configuration pass.
		/// </summary>
		public void refreshNames()
		{
			onConsole?.Invoke("CPLLCSDKList: " + _device.Name + " refreshing names");
			_list.refreshNames();
			base.RaiseDefinitionChangedEvent();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Applying configuration : {2}: {3}", Tags.SOLNOTEC_SDK_SOURCE_LIST, _device.Name, action, stepId));
			// Reconnect steps return null with no base handling and no onApplied.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}
			base.ApplyConfigurationItems(action, stepId, values);

			// The wrapper is taken through retrieval, actions, events and initialization before
			// the definition change, onEnd and finally onApplied.
			if (eDict.Count == 0)
			{
				_list.RetrieveAttributes();
				_list.establishActions();
				_list.establishEvents();
				_list.handleInitialization();
				base.RaiseDefinitionChangedEvent();
				onEnd();
				onApplied?.Invoke(this);
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			_list.update();
		}

		public override void onInitialize()
		{
			_list.updateUIInitialize();
		}
		public override void onUpdate()
		{
			_list.updateUI();
		}
	}
}
