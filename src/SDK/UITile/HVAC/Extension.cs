/*
 * Implements an HVAC tile whose thermostat model holds modes and setpoints, while a
 * TileTemperature poller supplies the current temperature and a CPLLCSDKDeviceHVAC wrapper exposes
 * both to the host. The constructor wires the poller's callbacks to newTemperature and
 * thermometerLost, registers the wrapper without automatic apply, supplies the URL, Value,
 * Celsius, Token and Seconds attributes through the addAttributes hook, and links. Each
 * configuration apply validates, reconfigures the poller from those attributes, and applies the
 * wrapper only when no errors were recorded.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.UITile.HVAC;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.UITile.HVAC
{
    public class Extension : CPLLCSDKExtension
    {
        private const string device = "Suite UI Tile HVAC";

        private CPLLCSDKDeviceHVAC _dThermostat = null;
        private TileThermostat _tThermostat = null;
        private TileTemperature _dTemp = null;

        /// <summary>
        /// getDevice and getSettings are static because they run before the base constructor, which
        /// stores the device that is cast back below.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, getDevice(), getSettings(), device)
        {
            try
            {
                if (onConsole != null) { onConsole($"Extension(device = '{device}', isTesting = {isTesting})"); }

                // The cast holds because getDevice returns a TileThermostat.
                _tThermostat = (TileThermostat)Device;
                _dTemp = new TileTemperature();
                _dTemp.setConsole(isTesting ? toConsole : null);
                _dTemp.onException = onException;
                _dTemp.onTemperature = newTemperature;
                _dTemp.onLost = thermometerLost;
                
                _dThermostat = new CPLLCSDKDeviceHVAC(this, _tThermostat);
                _dThermostat.onConsole = toConsole;
                _dThermostat.onException = onException;
                _dThermostat.addAttributes = addTempAttributes;
                // With apply false, the base's exception filter is false, so exceptions from
                // base.ApplyConfigurationItems reach the catch in this class's override, which
                // calls applyWrapper itself after configuring the poller.
                useWrapper(_dThermostat, false);
                // The delegate binds to the virtual method, so this class's override handles
                // configuration.
                _dThermostat.establishAttributes(ApplyConfigurationItems);
                _dThermostat.establishProperties();
                _dThermostat.Link();
            }
            catch (Exception e) { onException("Extension", e); }
        }

        public override void Dispose()
        {
            if (onConsole != null) { onConsole("Dispose()"); }
            _dTemp?.Dispose();
            _dThermostat?.Dispose();
            base.Dispose();
        }

        public override void debuggingChanged(bool on)
        {
            if (onConsole != null) { onConsole($"debuggingChanged({device}, {on})"); }
            // Keeps the poller's console logging in step with the debug switch.
            _dTemp?.setConsole(on ? toConsole : null);
        }

        private static CPLLCHVACDevice getDevice()
        {
            return new TileThermostat { Name = device, URL = "http://192.168.0.13/my/tile.php" };
        }

        private static CPLLCSDKDeviceSettings getSettings()
        {
            return new CPLLCSDKDeviceSettings
            {
                isExtension = true,
                licenseKey = "YOUR_LICENSE_KEY",
                licenseBundle = "SOLNOTEC SDK - Suite UI Tile HVAC",
                isDevice = true,
                useSaveState = true,
                hasActions = true,
                hasEvents = true,
                coverType = "Temperature",
                uiTitle = "Temperature",
                promptScreen = true,
                promptClick = false,
                promptFields = false,
                promptPin = true,
                promptAuto = false,
                promptFeedback = false,
                promptTileOnly = false,
                promptPolling = false,
                promptIcons = false,
                promptTempScale = true,
                defClick = false,
                defFeedback = false,
                defHome = false,
                defRoom = true,
                defTileOnly = false,
                hasAuto = false
            };
        }

        private void addTempAttributes()
        {
            if (onConsole != null) { onConsole($"addTempAttributes(), adding PIN, URL, Value, and Token"); }
            nd.addString("URL", "", "The URL of the tile.php file serving the temperature value.", string.Empty, false, false);
            nd.errorsOn("CommunicationError", new string[] { "URL" });
            nd.addString("Value", "", "The name of the value in the JSON returned from the URL being used. Use a dot notation for nested elements, arrays are zero based. Use an empty value for a plain text value being returned.", string.Empty, false, false);
            nd.addBoolean("Celsius", "", "The temperature value is in celsius if checked, otherwise fahreneheit.", false, true, false);
            nd.addString("Token", "", "An optional JWT token used for the Authorization header, Bearer type.", string.Empty, false, false);
            // Range bounds come from TileTemperature's constants, so the UI range matches the
            // clamp applied in configure.
            nd.addNumber("Seconds","","The number of seconds between requesting a new temperature, between 30 and 3600 seconds.", TileTemperature.cDefSeconds, TileTemperature.cMinSeconds, TileTemperature.cMaxSeconds, true, false);
        }

        /// <summary>
        /// An empty URL returns ok but leaves the poller unconfigured, so any shown temperature is
        /// withdrawn through thermometerLost; an unusable URL returns false and the caller records
        /// invalidURL.
        /// </summary>
        private bool configureTempUsing()
        {
            if (onConsole != null) { onConsole($"configureTempUsing()"); }
            bool ok = _dTemp.configure(nd.getString("URL"), nd.getString("Value"), nd.getBool("Celsius"), nd.getString("Token"), (int)nd.getLong("Seconds"));
            if (ok && !_dTemp.isConfigured) { thermometerLost(); }
            return ok;
        }

        private void newTemperature(double temp)
        {
            try
            {
                if (onConsole != null) { onConsole($"newTemperature({device}, {temp})"); }
                // The value arrives already in Fahrenheit and rounded to one decimal.
                _tThermostat.currentTemp = temp;
                _tThermostat.hasCurrentTemp = true;
                _dThermostat.update();
            }
            catch (Exception e) { onException("newTemperature", e); }
        }

        private void thermometerLost()
        {
            try
            {
                if (onConsole != null) { onConsole($"thermometerLost"); }
                // Returns early when no temperature is held, so repeated losses cause no extra UI
                // updates.
                if (!_tThermostat.hasCurrentTemp) { return; }
                _tThermostat.hasCurrentTemp = false;
                _dThermostat.update();
            }
            catch (Exception e) { onException("thermometerLost", e); }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                if (onConsole != null) { onConsole($"ApplyConfigurationItems({device}, action = {action}, stepId = '{stepId}')"); }
                // The summary step is skipped before the base sees it.
                if (stepId == "SOLNOTEC-Summary") { return null; }

                
                base.ApplyConfigurationItems(action, stepId, values);
                // The poller is reconfigured only after base validation passes; a URL failure adds
                // an error, which then also blocks applyWrapper.
                if (eDict.Count == 0 && !configureTempUsing()) { invalidURL(); }

                if (eDict.Count == 0)
                {
                    applyWrapper();
                    if (onConsole != null) { onConsole("ApplyConfigurationItems(...) return trigger configuration.applyComplete()"); }
                }
            }
            catch (Exception e) { onException("ApplyConfigurationItems", e); }

            return handleApplyConfigurationItemsReturn();
        }


    }
}
