/*
 * Pairs a lock device with a platform entity through a CPLLCSDKDeviceLock, without a tile UI.
 * Before building the wrapper, the constructor turns off UI, enables actions and events, clears
 * the device's hasStop flag and removes the UI properties. Licence changes and updates are passed
 * to the wrapper. Trigger fires the event stored under the given user key. Configuration
 * completion sets up the wrapper, raises the definition change and polls devices that poll.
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
	public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
	{
		SOLNOTECLockDevice _device;
		CPLLCSDKDeviceLock _lock;

		public CPLLCSDKPairedLock(CPLLCSDKPlatform owner, SOLNOTECLockDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			disposeWrapper = this.Dispose;
			_module = Tags.SOLNOTEC_SDK_LOCK;
			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = SOLNOTEC.SDK.Definitions.DeviceUxCategory.Lock;

			Settings.hasUi = false;
			Settings.hasActions = true;
			Settings.hasEvents = true;
			// Written on the device object itself, so any other holder of this device sees hasStop
			// as false.
			_device.hasStop = false;
			// Runs before the wrapper exists and declares its properties.
			removePropertiesUI();

			_lock = new CPLLCSDKDeviceLock(Base, _device);

			_lock.establishAttributes(ApplyConfigurationItems);
			_lock.establishProperties();
		}

		SOLNOTECLockDevice _device_get() { return _device; }
		void _device_set(SOLNOTECLockDevice value) { _device = value; }

		CPLLCSDKDeviceLock _lock_get() { return _lock; }
		void _lock_set(CPLLCSDKDeviceLock value) { _lock = value; }

		public override string ToString()
		{
			return "CPLLCSDKLock: " + _device.Name;
		}

		public override void onLicenseExpired()
		{
			onConsole?.Invoke("CPLLCSDKLock: " + _device.Name + " License Expired!");
			// The licence state is forwarded to the wrapper as a boolean; gaining the licence
			// passes true.
			_lock.licenseStateChanged(false);
		}

		public override void onIsLicensed()
		{
			onConsole?.Invoke("CPLLCSDKLock: " + _device.Name + " Licensed!");
			_lock.licenseStateChanged(true);
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKLock: " + _device.Name + " udpating device!");
			// Only the local field changes; the wrapper and Device are not updated here.
			_device = (SOLNOTECLockDevice)device;
		}
		public override void Link()
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Natural linking. Testing: {2}", Tags.SOLNOTEC_SDK_LOCK, _device.Name, isTesting));
			_name = _device.Name;

			_lock.onConsole = toConsole;
			_lock.onException = onException;
			_lock.Link();
		}

		public override void Update()
		{
			_lock.Update();
		}

		/// <summary>
		/// The user string is the key into Events; a user with no event is logged and otherwise
		/// ignored.
		/// </summary>
		public override void Trigger(string user)
		{
			onConsole?.Invoke("CPLLCSDKLock: " + _device.Name + " triggered. user: " + user);
			if (Events.ContainsKey(user))
			{
				Events[user].Trigger();
			}
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Applying configuration : {2}: {3}", Tags.SOLNOTEC_SDK_LOCK, _device.Name, action, stepId));
			// Reconnect steps return null and skip the base handling.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}
			base.ApplyConfigurationItems(action, stepId, values);

			// Setup runs when eDict is empty: retrieval, actions, events and initialization, then
			// the definition change and onEnd.
			if (eDict.Count == 0)
			{

				_lock.RetrieveAttributes();
				_lock.establishActions();
				_lock.establishEvents();
				_lock.handleInitialization();

				base.RaiseDefinitionChangedEvent();
				onEnd();

				// Devices that poll are polled once setup has finished.
				if (_device.hasPolling)
				{
					_device.pollingUpdate();
				}
			}

			return handleApplyConfigurationItemsReturn();
		}

		/// <summary>
		/// Installed as disposeWrapper in the constructor.
		/// </summary>
		void Dispose()
		{
			_lock?.Dispose();
		}
	}
}
