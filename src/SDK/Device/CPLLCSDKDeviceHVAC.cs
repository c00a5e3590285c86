/*
 * Shows a thermostat model (CPLLCHVACDevice) to the host. establishAttributes creates the driver's
 * configuration with the licence key, the PIN when the settings prompt for one and the driver's
 * own attributes, then builds the configuration controller over the driver's apply. The model is
 * pushed into the owner's UI state by update, and establishActions registers the host's thermostat
 * commands (mode, fan, heat, cool, auto), each carried out by the model and followed by update.
 */
using System;
using System.Globalization;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceHVAC : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action addAttributes;

        private readonly ICPLLCOwner _owner;
        private readonly CPLLCHVACDevice _device;

        public CPLLCSDKDeviceHVAC(ICPLLCOwner owner, CPLLCHVACDevice device)
        {
            _owner = owner;
            _device = device;
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            if (onConsole != null) { onConsole("establishAttributes()"); }
            var nd = new CPLLCSDKAttributes(_owner);
            _owner.nd = nd;
            nd.addString("EncryptedKey", "License Key", "The license key of this driver.", string.Empty, false, false);
            if (_owner.Settings.promptPin) { nd.addString("PIN", "PIN", "The PIN that the tile asks for.", string.Empty, false, false); }
            if (addAttributes != null) { addAttributes(); }
            nd.load();

            CPLLCIO.fillIn(nd.Args.Definition.Items);
            _owner.ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func);
            nd.ConfigurationController = _owner.ConfigurationController;
        }

        public void establishProperties()
        {
            if (onConsole != null) { onConsole("establishProperties()"); }
            _owner.setProperty("Title", _owner.Settings.uiTitle);
            _owner.setProperty("Thermostat", _device.hasThermostat);
            _owner.setProperty("SingleSetPoint", _device.useSingleSetPoint);
            _owner.setProperty("Centigrade", _device.isCentigrade);
            _owner.setProperty("Modes", string.Join("|", _device.modes.Keys));
            _owner.setProperty("FanModes", string.Join("|", _device.fanModes.Keys));
            _owner.setProperty("HeatRange", range(_device.heat));
            _owner.setProperty("CoolRange", range(_device.cool));
            _owner.setProperty("AutoRange", range(_device.auto));
        }

        private static string range(SOLNOTECRange r) { return FormattableString.Invariant($"{r.min}..{r.max} step {r.step}"); }

        public void Link()
        {
            if (onConsole != null) { onConsole($"Link({_device.Name})"); }
            update();
        }

        /// <summary>Pushes the model into the UI state and tells the host.</summary>
        public void update()
        {
            updateUIInitialize();
            _owner.raiseUIChanged();
        }

        public void RetrieveAttributes()
        {
            if (_owner.Settings.promptPin) { _owner.setProperty("PIN", _owner.nd.getString("PIN")); }
        }

        public void establishActions()
        {
            if (onConsole != null) { onConsole("establishActions()"); }
            command("mode", value => _device.sendModeCommand(value));
            command("fan", value => _device.sendFanCommand(value));
            command("heat", value => _device.setHeatTemp(double.Parse(value, CultureInfo.InvariantCulture)));
            command("cool", value => _device.setCoolTemp(double.Parse(value, CultureInfo.InvariantCulture)));
            command("auto", value => _device.setAutoTemp(double.Parse(value, CultureInfo.InvariantCulture)));
        }

        private void command(string name, Action<string> send)
        {
            _owner.Actions[name] = value =>
            {
                try
                {
                    send(value);
                    update();
                }
                catch (Exception e) { if (onException != null) { onException(name, e); } }
            };
        }

        /// <summary>The tile raises no events of its own; the owner tells the host of UI changes.</summary>
        public void establishEvents()
        {
            if (onConsole != null) { onConsole("establishEvents()"); }
        }

        public void handleInitialization() { establishProperties(); }

        /// <summary>Sets the model's state in the UI; the current temperature only while one is held.</summary>
        public void updateUIInitialize()
        {
            _owner.setProperty("Mode", _device.currentMode);
            _owner.setProperty("FanMode", _device.currentFanMode);
            _owner.setProperty("IsOn", _device.isOn);
            _owner.setProperty("HeatSetPoint", _device.heat.value);
            _owner.setProperty("CoolSetPoint", _device.cool.value);
            _owner.setProperty("AutoSetPoint", _device.auto.value);
            _owner.setProperty("HasCurrentTemp", _device.hasCurrentTemp);
            _owner.setProperty("CurrentTemp", _device.hasCurrentTemp ? _device.currentTemp : null);
        }

        public void updateUI() { update(); }

        public void Dispose()
        {
            if (onConsole != null) { onConsole("Dispose()"); }
        }
    }
}
