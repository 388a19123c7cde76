/*
 * Pairs a light device with a platform entity through a CPLLCSDKDeviceLight. The device name
 * becomes the tile title, and the polling prompt is offered only when the device polls. Link and
 * Update wrap their wrapper calls in try/catch, so failures go to onException instead of
 * propagating. Licence changes flip the Auto_Available property, and Update does nothing while the
 * entity is unlicensed. On completed configuration, only polling devices are initialized and
 * polled, and then onApplied is raised.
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
	public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
	{
		SOLNOTECLightDevice _device;
		CPLLCSDKDeviceLight _light;

		/// <summary>
		/// Read-only view of _device, so it reflects any replacement made by updateDevice.
		/// </summary>
		public SOLNOTECLightDevice Light
		{
			get
			{
				return _device;
			}
		}

		public System.Action<CPLLCSDKPairedLight> onApplied;

		public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			// The lambda reads _light when disposal runs, not when the lambda is assigned.
			disposeWrapper = () => _light?.Dispose();
			_module = Tags.SOLNOTEC_SDK_SOURCE_LIGHT;

			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = SOLNOTEC.SDK.Definitions.DeviceUxCategory.Light;

			Settings.ui = FeedbackOperations.BUTTON;
			Settings.isDevice = true;
			Settings.uiTitle = device.Name;
			// The closed and open texts reuse the off and on button values.
			Settings.textClose = FeedbackOperations.BUTTON_OFF;
			Settings.textOpen = FeedbackOperations.BUTTON_ON;

			Settings.promptScreen = true;
			Settings.promptPolling = device.hasPolling;
			Settings.defRoom = true;

			// Built from the constructor argument, which is the same object as _device at this
			// point.
			_light = new CPLLCSDKDeviceLight(Base, device);

			_light.establishAttributes(ApplyConfigurationItems);
			_light.establishProperties();
		}

		SOLNOTECLightDevice _device_get() { return _device; }
		void _device_set(SOLNOTECLightDevice value) { _device = value; }

		CPLLCSDKDeviceLight _light_get() { return _light; }
		void _light_set(CPLLCSDKDeviceLight value) { _light = value; }

		public override string ToString()
		{
			return "CPLLCSDKLight: " + _device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKLight: " + _device.Name + " udpating device!");
			_device = (SOLNOTECLightDevice)device;
		}
		public override void Link()
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_SOURCE_LIGHT}: {_device.Name}: Natural linking. Dim: {_device.isDimmable} Color: {_device.isColor} CCT: {_device.isCCT}");
			// A failure while linking is reported through onException and does not propagate out
			// of Link.
			try
			{
				_light.onConsole = toConsole;
				_light.onException = onException;
				_light.Link();
			}
			catch (Exception e)
			{
				onException("Error Linking", e);
			}
		}

		/// <summary>
		/// Clears Auto_Available and onIsLicensed sets it again, so the property follows the
		/// licence state; the cast requires that entry to be a SOLNOTECProperty&lt;bool&gt;.
		/// </summary>
		public override void onLicenseExpired()
		{
			onConsole?.Invoke("CPLLCSDKLight: " + _device.Name + " License Expired!");
			((SOLNOTECProperty<bool>)Properties["Auto_Available"]).Value = false;
		}

		public override void onIsLicensed()
		{
			onConsole?.Invoke("CPLLCSDKLight: " + _device.Name + " Licensed!");
			((SOLNOTECProperty<bool>)Properties["Auto_Available"]).Value = true;
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_SOURCE_LIGHT}: {_device.Name}: Applying configuration : {action}: {stepId}");

			// Reconnect steps return null and skip everything below, including onApplied.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}

			base.ApplyConfigurationItems(action, stepId, values);

			if (eDict.Count == 0)
			{
				// Initialization runs only for polling devices, followed by an immediate poll;
				// lights that do not poll skip both.
				if (_device.hasPolling)
				{
					_light.handleInitialization();
					_device.pollingUpdate();
				}
			}

			// onApplied is raised whenever eDict is empty, whether or not the device polls.
			if (eDict.Count == 0)
			{
				onApplied?.Invoke(this);
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			onConsole?.Invoke($"{Tags.SOLNOTEC_SDK_SOURCE_LIGHT}: {_device.Name}: Natural Update. Licensed: {isLicensed} On: {_device.isOn} Available: {_device.isAvailable}");

			// While unlicensed, Update returns before touching the device, so neither sync nor the
			// wrapper update runs.
			if (isLicensed == false)
			{
				return;
			}
			// A device that is a SOLNOTECRelayAsLight is synced first; for any other light the
			// as-cast gives null and sync is skipped.
			try
			{
				(_device as SOLNOTECRelayAsLight)?.sync();
				_light.Update();
			}
			catch (Exception e)
			{
				onException("Error Updating", e);
			}
		}
	}
}
