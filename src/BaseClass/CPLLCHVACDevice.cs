/*
 * The thermostat model that an HVAC device wrapper shows to the host: flags, setpoint ranges, the
 * current temperature, mode and fan mode with the choices for each, and the commands a concrete
 * thermostat carries out.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    public abstract class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        public bool hasThermostat;
        public bool hasCurrentTemp;
        public bool useSingleSetPoint;
        public bool isCentigrade;
        public bool isOn;
        public SOLNOTECRange heat = new SOLNOTECRange();
        public SOLNOTECRange cool = new SOLNOTECRange();
        public SOLNOTECRange auto = new SOLNOTECRange();
        public double currentTemp;
        public string currentMode;
        public string currentFanMode;
        /// <summary>The choices by name; the value is what the device is sent.</summary>
        public Dictionary<string, string> modes = new Dictionary<string, string>();
        public Dictionary<string, string> fanModes = new Dictionary<string, string>();

        public abstract void sendModeCommand(string mode);
        public abstract void sendFanCommand(string command);
        public abstract void setHeatTemp(double temp);
        public abstract void setCoolTemp(double temp);
        public abstract void setAutoTemp(double temp);
    }
}
