using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A thermostat control whatever the type of its setpoints (CPLLCSDKExtensionUIThermostat of
    /// long or double): its owner sets its ranges and mode and reads what it shows.
    /// </summary>
    public interface IThermostat
    {
        void establishProperties(SOLNOTECRange heat, SOLNOTECRange cool);
        void updateRange(SOLNOTECRange heat, SOLNOTECRange cool);
        void removeProperties();
        void setMode(string mode, bool trigger = true);
        void triggerOn();
        void triggerOff();
        string getIcon();
        string getLabel();
        double getDouble();
        long getLong();
    }
}
