/*
 * Holds a thermostat's mode, fan mode and setpoints in memory; each command override only updates
 * fields here. Defaults use separate heat and cool setpoints, a non-centigrade scale matching
 * TileTemperature's Fahrenheit output, mode Off and fan Auto, with the current temperature marked
 * unavailable until the poller supplies one.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.UITile.HVAC
{
    public class TileThermostat : CPLLCHVACDevice
    {
        public TileThermostat()
        {
            hasThermostat = true;
            hasCurrentTemp = false;
            useSingleSetPoint = false;
            isCentigrade = false;

            // Each range gives min, max, step and the starting setpoint; e.g. heat starts at 68
            // within 45 to 90.
            heat = new SOLNOTECRange { min = 45, max = 90, step = 1, value = 68 };
            cool = new SOLNOTECRange { min = 50, max = 95, step = 1, value = 74 };
            auto = new SOLNOTECRange { min = 45, max = 95, step = 1, value = 71 };

            // hasCurrentTemp stays false, so this starting value is not marked valid.
            currentTemp = 68;
            currentMode = "Off";
            currentFanMode = "Auto";
            modes["Off"] = "Off";
            modes["Auto"] = "Auto";
            modes["Heat"] = "Heat";
            modes["Cool"] = "Cool";
            fanModes["Auto"] = "Auto";
            fanModes["Manual"] = "Manual";
        }

        /// <summary>
        /// An unknown mode falls back to Off. Matching ignores case and stores the canonical key,
        /// e.g. 'heat' becomes 'Heat', and isOn is true for every mode but Off.
        /// </summary>
        public override void sendModeCommand(string mode)
        {
            if (onConsole != null) { onConsole("sendModeCommand mode = " + mode); }
            currentMode = "Off";
            foreach (string key in modes.Keys)
            {
                if (string.Equals(key, mode, StringComparison.OrdinalIgnoreCase)) { currentMode = key; }
            }
            isOn = currentMode != "Off";
        }

        public override void sendFanCommand(string command)
        {
            if (onConsole != null) { onConsole("sendFanCommand command = " + command); }
            // Unlike modes, an unknown fan command leaves the current fan mode unchanged.
            foreach (string key in fanModes.Keys)
            {
                if (string.Equals(key, command, StringComparison.OrdinalIgnoreCase)) { currentFanMode = key; }
            }
        }

        /// <summary>
        /// The value is stored as given; this method does not compare it with the range's min or
        /// max.
        /// </summary>
        public override void setHeatTemp(double temp)
        {
            if (onConsole != null) { onConsole($"setHeatTemp({temp})"); }
            heat.value = temp;
        }

        public override void setCoolTemp(double temp)
        {
            if (onConsole != null) { onConsole($"setCoolTemp({temp})"); }
            cool.value = temp;
        }

        public override void setAutoTemp(double temp)
        {
            if (onConsole != null) { onConsole($"setAutoTemp({temp})"); }
            auto.value = temp;
        }
    }
}
