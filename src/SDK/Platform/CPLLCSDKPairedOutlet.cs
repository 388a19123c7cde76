/*
 * Pairs a relay device with a platform entity as an outlet, built on a CPLLCSDKDeviceRelay. A
 * cRPower helper is added when the owner's enableStandardProperties returns true. The constructor
 * makes that check twice: once to give the relay wrapper an addAttributes hook, and once after
 * attributes and properties exist, to create the power helper. Configuration completion sets up
 * the relay wrapper, raises the definition change and polls if needed. If the helper exists and
 * the as-light item was received, its value is passed to the helper. Updates and disposal reach
 * both parts, with null checks for the helper.
 */
using System;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Platform
{
	public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
	{
		SOLNOTECRelayDevice _device;
		/// <summary>
		/// Null unless the owner enables standard properties; each use here checks for null first.
		/// </summary>
		cRPower _power;
		CPLLCSDKDeviceRelay _relay;

		public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false)
			: base(owner, device.ID)
		{
			Device = device;
			_device = device;
			Base = this;
			Entity = this;

			disposeWrapper = this.Dispose;
			_module = Tags.SOLNOTEC_SDK_OUTLET;

			isTesting = testing;
			Settings.isTesting = testing;
			UxCategory = SOLNOTEC.SDK.Definitions.DeviceUxCategory.Outlet;

			Settings.ui = FeedbackOperations.BUTTON;

			Settings.coverType = TileOperations.OFF_ON;

			Settings.uiTitle = TileOperations.OUTLET;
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
			// The polling prompt is offered only when the device polls.
			Settings.promptPolling = _device.hasPolling;

			Settings.promptIcons = true;

			Settings.defClick = true;
			Settings.defFeedback = false;
			Settings.defHome = false;
			Settings.defRoom = true;
			Settings.defTileOnly = true;
			Settings.defAuto = TileOperations.YES;

			Settings.useOnlyFeedback = false;
			Settings.forceFeedback = false;

			Settings.hasActions = true;
			Settings.hasEvents = true;

			_relay = new CPLLCSDKDeviceRelay(Base, _device);

			// Assigned before establishAttributes, so the hook is already in place when the
			// wrapper declares its attributes.
			if (owner.enableStandardProperties())
			{
				_relay.addAttributes = addAttributes;
			}

			_relay.establishAttributes(ApplyConfigurationItems);
			_relay.establishProperties();

			// The power helper is created after the relay wrapper has established its attributes
			// and properties.
			if (owner.enableStandardProperties())
			{
				_power = new cRPower(this, device);
			}
		}

		SOLNOTECRelayDevice _device_get() { return _device; }
		void _device_set(SOLNOTECRelayDevice value) { _device = value; }

		CPLLCSDKDeviceRelay _relay_get() { return _relay; }
		void _relay_set(CPLLCSDKDeviceRelay value) { _relay = value; }

		public override string ToString()
		{
			return "CPLLCSDKOutlet: " + _device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKOutlet: " + _device.Name + " udpating device!");
			_device = (SOLNOTECRelayDevice)device;
		}
		public override void Link()
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Natural linking. Testing: {2}", Tags.SOLNOTEC_SDK_OUTLET, _device.Name, isTesting));
			_name = _device.Name;

			_relay.onConsole = toConsole;
			_relay.onException = onException;
			_relay.Link();

			// The relay is linked first; the helper's outputs are then set only if the helper
			// exists.
			_power?.setOutput(toConsole, onException);
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke(String.Format("{0}: {1}: Applying configuration : {2}: {3}", Tags.SOLNOTEC_SDK_OUTLET, _device.Name, action, stepId));

			// Reconnect steps return null and skip setup and the as-light handling.
			if (stepId == Definitions.Step.RECONNECT)
			{
				return null;
			}

			base.ApplyConfigurationItems(action, stepId, values);

			if (eDict.Count == 0)
			{
				// Relay setup, then the definition change and onEnd, then polling, then the
				// as-light value.
				_relay.RetrieveAttributes();
				_relay.establishActions();
				_relay.establishEvents();
				_relay.handleInitialization();
				_relay.update();

				base.RaiseDefinitionChangedEvent();
				onEnd();

				if (_device.hasPolling)
				{
					_device.pollingUpdate();
				}

				// The as-light value is applied only when the helper exists and this configuration
				// contained the item.
				if (_power != null)
				{
					if (config.wasReceived(CPLLCIO.cAsLight))
					{
						_power.setAsLight(config.getBool(CPLLCIO.cAsLight));
					}
				}
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			_relay.update();
			// The relay is updated before the helper, which is skipped when absent.
			_power?.update();
		}

		public override void onInitialize()
		{
			_relay.updateUIInitialize();
		}

		public override void onUpdate()
		{
			_relay.updateUI();

		}

		/// <summary>
		/// Disposes the relay wrapper first, then the power helper if one was created.
		/// </summary>
		void Dispose()
		{
			_relay?.Dispose();
			_power?.Dispose();
		}

		/// <summary>
		/// Adds the as-light configuration item with false as its argument; hooked in only when
		/// standard properties are enabled.
		/// </summary>
		void addAttributes()
		{
			config.addAsLight(false);
		}
	}
}
