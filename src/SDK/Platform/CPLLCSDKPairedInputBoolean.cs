/*
 * Presents a relay device on the platform as a contact-style sensor entity. The constructor fills
 * the tile and prompt settings and then builds a CPLLCSDKDeviceRelay. That wrapper declares its
 * configuration attributes with ApplyConfigurationItems as the callback, then declares its
 * properties. Link copies the device name and gives the wrapper this entity's console and
 * exception outputs before linking it. When eDict is empty after the base configuration handling,
 * the wrapper goes through retrieval, actions, events, initialization and an update before the
 * definition change is raised. Later updates and UI refreshes go straight to the wrapper.
 */
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
	{
		/// <summary>
		/// Typed copy of the device, so members can use relay members without a cast; updateDevice
		/// replaces this field and not the base Device property.
		/// </summary>
		SOLNOTECRelayDevice _device;
		CPLLCSDKDeviceRelay _source;

		public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			// Device, Base and Entity are set before the relay wrapper is built, because the
			// wrapper receives Base.
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			disposeWrapper = this.Dispose;
			_module = Tags.SOLNOTEC_SDK_INPUT_BOOLEAN;

			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = DeviceUxCategory.Sensor;

			// The closed state shows the contact-closed icon, the text NO and the off button; the
			// open state shows the contact-open icon, YES and the on button.
			Settings.ui = FeedbackOperations.BUTTON;
			Settings.hasAuto = false;

			Settings.coverType = TileOperations.STANDARD;

			Settings.uiTitle = TileOperations.CONTACT;
			Settings.isDevice = true;
			Settings.iconClose = IconOperations.CONTACT_CLOSED;
			Settings.textClose = TileOperations.NO;
			Settings.uiClose = FeedbackOperations.BUTTON_OFF;
			Settings.uiCloseFeedback = FeedbackOperations.BUTTON_OFF;
			Settings.hasClose = true;
			Settings.iconOpen = IconOperations.CONTACT_OPEN;
			Settings.textOpen = TileOperations.YES;
			Settings.uiOpen = FeedbackOperations.BUTTON_ON;
			Settings.uiOpenFeedback = FeedbackOperations.BUTTON_ON;
			Settings.hasOpen = true;

			Settings.promptScreen = true;
			Settings.promptClick = true;
			Settings.promptFields = true;
			Settings.promptPin = true;
			Settings.promptAuto = true;
			Settings.promptAutoSeconds = true;
			Settings.promptFeedback = false;
			Settings.promptTileOnly = true;
			Settings.promptPolling = false;
			Settings.promptIcons = true;
			Settings.defClick = true;
			Settings.defFeedback = false;
			Settings.defHome = false;
			Settings.defRoom = true;
			Settings.defTileOnly = true;
			Settings.defAuto = TileOperations.YES;

			// The wrapper is created only after Settings are filled, and attributes are
			// established before properties.
			_source = new CPLLCSDKDeviceRelay(Base, _device);

			_source.establishAttributes(ApplyConfigurationItems);
			_source.establishProperties();
		}

		SOLNOTECRelayDevice _device_get() { return _device; }
		void _device_set(SOLNOTECRelayDevice value) { _device = value; }

		CPLLCSDKDeviceRelay _source_get() { return _source; }
		void _source_set(CPLLCSDKDeviceRelay value) { _source = value; }

		public override string ToString()
		{
			return "CPLLCSDKInputBoolean: " + _device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKInputBoolean: " + _device.Name + " udpating device!");
			// Only this field is replaced; nothing here passes the new device to the relay wrapper
			// or to Device.
			_device = (SOLNOTECRelayDevice)device;
		}
		public override void Link()
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Natural linking. Testing: {2}", Tags.SOLNOTEC_SDK_INPUT_BOOLEAN, _device.Name, isTesting));
			_name = _device.Name;

			// Outputs are assigned before Link, so messages raised while linking reach this
			// entity's console and exception handlers.
			_source.onConsole = toConsole;
			_source.onException = onException;
			_source.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Applying configuration : {2}: {3}", Tags.SOLNOTEC_SDK_INPUT_BOOLEAN, _device.Name, action, stepId));

			// A reconnect step returns null at once and skips the base handling as well as the
			// wrapper setup.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}

			base.ApplyConfigurationItems(action, stepId, values);

			// Setup runs only when eDict is empty after the base call; otherwise the method just
			// returns the result of handleApplyConfigurationItemsReturn.
			if (eDict.Count == 0)
			{
				// Attributes are read back before actions and events are declared, and the
				// definition change is raised only after the wrapper has been initialized and
				// updated.
				_source.RetrieveAttributes();
				_source.establishActions();
				_source.establishEvents();
				_source.handleInitialization();
				(_source).update();

				base.RaiseDefinitionChangedEvent();
				onEnd();

				// A device that polls is polled once, immediately after setup completes.
				if (_device.hasPolling)
				{
					_device.pollingUpdate();
				}
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			_source.update();
		}

		public override void onInitialize()
		{
			_source.updateUIInitialize();
		}
		public override void onUpdate()
		{
			_source.updateUI();
		}

		/// <summary>
		/// Installed as disposeWrapper in the constructor, so disposing the entity disposes the
		/// relay wrapper.
		/// </summary>
		void Dispose()
		{
			_source?.Dispose();
		}
	}
}
