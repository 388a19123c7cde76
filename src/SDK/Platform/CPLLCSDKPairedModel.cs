/*
 * Pairs any base device with a platform entity through a CPLLCSDKDeviceModel, held as
 * ICPLLCDeviceModel. Link hands the console and exception outputs to the wrapper via setOutput and
 * reports link failures instead of throwing them. refresh updates the wrapper and resends the
 * properties. It is the shared path for initialization, pairing updates, licensed updates, gaining
 * a licence and completed configuration. Configuration completion initializes the wrapper, raises
 * the definition change, refreshes, then polls devices that poll.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;


namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedModel : CPLLCSDKPlatformExtension
	{
		SOLNOTECBaseDevice _device;
		ICPLLCDeviceModel _wrapper;

		/// <summary>
		/// The wrapper is a CPLLCSDKDeviceModel of the device.
		/// </summary>
		public CPLLCSDKPairedModel(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			_module = Tags.SOLNOTEC_SDK_MODEL;

			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = SOLNOTEC.SDK.Definitions.DeviceUxCategory.Sensor;

			Settings.isDevice = true;
			Settings.uiTitle = device.Name;
			Settings.promptScreen = true;
			Settings.promptPolling = device.hasPolling;
			Settings.defRoom = true;

			// disposeWrapper is bound to this model instance's Dispose, so replacing _wrapper
			// later does not change what disposal reaches.
			CPLLCSDKDeviceModel model = new CPLLCSDKDeviceModel(Base, device);
			disposeWrapper = model.Dispose;

			model.establishAttributes(ApplyConfigurationItems);
			model.establishProperties();
			_wrapper = model;
		}

		/// <summary>
		/// Exposes the wrapper through its interface only.
		/// </summary>
		public ICPLLCDeviceModel Model
		{
			get
			{
				return _wrapper;
			}
		}


		SOLNOTECBaseDevice _device_get() { return _device; }
		void _device_set(SOLNOTECBaseDevice value) { _device = value; }

		ICPLLCDeviceModel _wrapper_get() { return _wrapper; }
		void _wrapper_set(ICPLLCDeviceModel value) { _wrapper = value; }

		public override string ToString()
		{
			return "CPLLCSDKSource: " + _device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKModel: " + _device.Name + " udpating device!");
			// Only the local field changes; the wrapper keeps the device it was constructed with
			// unless it reads it elsewhere.
			_device = device;
		}
		public override void Link()
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_MODEL}: {_device.Name}: " + "Natural linking. Testing: " + isTesting);
			_name = _device.Name;

			// Exceptions from setOutput or Link are reported through onException and do not leave
			// Link.
			try
			{
				_wrapper.setOutput(toConsole, onException);
				_wrapper.Link();
			}
			catch (Exception e)
			{
				onException("Error Linking", e);
			}
		}

		public override void onLicenseExpired()
		{
			onConsole?.Invoke("CPLLCSDKModel: " + _device.Name + " License Expired!");
			// Losing the licence only informs the wrapper, while regaining it also refreshes.
			_wrapper.licenseStateChanged(false);
		}

		public override void onIsLicensed()
		{
			onConsole?.Invoke("CPLLCSDKModel: " + _device.Name + " Licensed!");
			_wrapper.licenseStateChanged(true);
			refresh();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_MODEL}: {_device.Name}: Applying configuration : {action}: {stepId}");

			// Reconnect steps return null before any base handling.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}

			base.ApplyConfigurationItems(action, stepId, values);

			if (eDict.Count == 0)
			{
				// Completion consists of wrapper initialization, the definition change and a
				// refresh, followed by a poll for polling devices.
				_wrapper.handleInitialization();
				base.RaiseDefinitionChangedEvent();
				refresh();

				if (_device.hasPolling)
				{
					_device.pollingUpdate();
				}
			}

			return handleApplyConfigurationItemsReturn();
		}

		/// <summary>
		/// The wrapper is updated first, and then the properties are resent.
		/// </summary>
		void refresh()
		{
			onConsole?.Invoke("CPLLCSDKModel: " + _device.Name + " refreshing");
			_wrapper.Update();
			resendProperties();
		}
		public override void Update()
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_MODEL}: {_device.Name} Natural Update. Licensed: {isLicensed} Available: {_device.isAvailable}");
			// Unlicensed updates are logged and skipped.
			if (isLicensed)
			{
				refresh();
			}
		}

		/// <summary>
		/// Initialization and pairing updates refresh regardless of licence state, unlike Update.
		/// </summary>
		public override void onInitialize()
		{
			onConsole?.Invoke($"CPLLCSDKModel: {_device.Name} onInitialize!");
			refresh();
		}

		public override void onUpdate()
		{
			onConsole?.Invoke($"CPLLCSDKModel: {_device.Name} pairing updated!");
			refresh();
		}
	}
}
