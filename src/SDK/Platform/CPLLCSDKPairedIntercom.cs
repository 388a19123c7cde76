/*
 * Pairs an intercom device with a platform entity by building a CPLLCSDKDeviceIntercom around it.
 * The constructor sets the title, turns on actions and events, and enables the screen, field,
 * tile-only and pin prompts. The wrapper then declares attributes, with ApplyConfigurationItems as
 * the callback, and declares its properties. Link gives the wrapper the console and exception
 * outputs before linking it. When a configuration pass ends with eDict empty, the wrapper is set
 * up and onApplied is told which entity finished.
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
	public class CPLLCSDKPairedIntercom : CPLLCSDKPlatformExtension
	{
		SOLNOTECIntercomDevice _device;
		CPLLCSDKDeviceIntercom _intercom;

		/// <summary>
		/// Receives this entity after a configuration pass that ends with eDict empty; nothing is
		/// raised while no callback is assigned.
		/// </summary>
		public System.Action<CPLLCSDKPairedIntercom> onApplied;

		public CPLLCSDKPairedIntercom(CPLLCSDKPlatform owner, SOLNOTECIntercomDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			disposeWrapper = this.Dispose;
			_module = Tags.SOLNOTEC_SDK_SOURCE_INTERCOM;
			isTesting = testing;
			Settings.isTesting = testing;

			Settings.uiTitle = "Intercom";
			Settings.isDevice = true;
			Settings.hasActions = true;
			Settings.hasEvents = true;
			// The screen's prompts (CPLLCSDKExtensionUIScreen) and the pin (CPLLCSDKExtensionUIPinCode).
			Settings.promptScreen = true;
			Settings.promptFields = true;
			Settings.promptTileOnly = true;
			Settings.promptPin = true;
			Settings.defRoom = true;

			// Built after Settings are filled; attributes are established before properties.
			_intercom = new CPLLCSDKDeviceIntercom(Base, _device);

			_intercom.establishAttributes(ApplyConfigurationItems);
			_intercom.establishProperties();
		}

		SOLNOTECIntercomDevice _device_get() { return _device; }
		void _device_set(SOLNOTECIntercomDevice value) { _device = value; }

		CPLLCSDKDeviceIntercom _intercom_get() { return _intercom; }
		void _intercom_set(CPLLCSDKDeviceIntercom value) { _intercom = value; }

		public override string ToString()
		{
			return "CPLLCSDKIntercom: " + _device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKIntercom: " + _device.Name + " udpating device!");
			// Only the local field changes; the wrapper and the base Device property are left as
			// they were.
			_device = (SOLNOTECIntercomDevice)device;
		}
		public override void Link()
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Natural linking. Testing: {2}", Tags.SOLNOTEC_SDK_SOURCE_INTERCOM, _device.Name, isTesting));
			_name = _device.Name;

			_intercom.onConsole = toConsole;
			_intercom.onException = onException;
			_intercom.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Applying configuration : {2}: {3}", Tags.SOLNOTEC_SDK_SOURCE_INTERCOM, _device.Name, action, stepId));

			// Reconnect steps return null before any base handling or wrapper setup.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}

			base.ApplyConfigurationItems(action, stepId, values);

			// Completion does not update the wrapper or poll the device.
			if (eDict.Count == 0)
			{
				_intercom.RetrieveAttributes();
				_intercom.establishActions();
				_intercom.establishEvents();
				_intercom.handleInitialization();

				// The definition change follows wrapper initialization.
				base.RaiseDefinitionChangedEvent();
				onEnd();

				// Invoked last, after the definition change and onEnd.
				onApplied?.Invoke(this);
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			_intercom.update();
		}

		public override void onInitialize()
		{
			_intercom.updateUIInitialize();
		}
		public override void onUpdate()
		{
			_intercom.updateUI();
		}

		void Dispose()
		{
			_intercom?.Dispose();
		}
	}
}
