/*
 * Exposes a relay as two host properties: PowerState, which starts from the relay's state, and the
 * view-only PowerAsLight. When the host sets PowerState, onChanged calls setPower, which switches
 * the relay. update copies the relay's state back to the host, so call it after a switch or an
 * outside change. Console and exception output stay silent until setOutput is called.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The standard power properties of an outlet (CPLLCSDKPairedOutlet when the platform enables
    /// standard properties): PowerState follows the relay and the host switches the relay with
    /// SetPowerState; PowerAsLight tells the host to show the power output as a light.
    /// </summary>
    public class cRPower : IDisposable
    {
        public const string pPowerState = "PowerState";
        public const string pAsLight = "PowerAsLight";

        private Action<string> onConsole;
        private Action<string, Exception> onException;

        private readonly SOLNOTECRelayDevice device;
        private readonly SOLNOTECProperty<bool> power;
        private readonly SOLNOTECProperty<bool> asLight;

        public cRPower(ICPLLCOwner owner, SOLNOTECRelayDevice device)
        {
            this.device = device;

            this.power = new SOLNOTECProperty<bool>(owner, pPowerState) { Value = device.isOn };
            // Unlike asLight, this property registers a set command, and the host's value arrives
            // here.
            this.power.onChanged = setPower;
            this.asLight = new SOLNOTECProperty<bool>(owner, pAsLight, viewOnly: true);
        }

        public void setOutput(Action<string> onConsole, Action<string, Exception> onException)
        {
            this.onConsole = onConsole;
            this.onException = onException;
        }

        public void setAsLight(bool on)
        {
            this.onConsole?.Invoke($"cRPower: {this.device.Name} as light {on}");

            this.asLight.Value = on;
        }

        public void update()
        {
            this.power.Value = this.device.isOn;
        }

        private void setPower(bool on)
        {
            this.onConsole?.Invoke($"cRPower: {this.device.Name} power {on}");

            // The property already holds the requested value. If switching fails, the error goes
            // only to onException, and the relay's real state returns on the next update.
            try
            {
                if (on)
                {
                    this.device.setOn();
                }
                else
                {
                    this.device.setOff();
                }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke($"cRPower: {this.device.Name} power", ex);
            }
        }

        public void Dispose()
        {
            // After this, host sets still change the property value but no longer switch the
            // relay.
            this.power.onChanged = null;
        }
    }
}
