/*
 * The host's side of every driver. It holds the device, settings and configuration (nd), the UI
 * state that the host shows (properties by name) and the commands the host may call (actions by
 * name), and tells the host through UIChanged and DefinitionChanged. ApplyConfigurationItems
 * stores each value in nd's attribute of that name and records in eDict the values that do not
 * fit; onEnd ends an apply by initialising and updating the UI, and saves the applied values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public abstract class CPLLCSDKExtensionBase : ICPLLCOwner, IDisposable
    {
        public CPLLCSDKExtensionBase Entity;
        public CPLLCSDKExtensionBase Base;
        public SOLNOTECBaseDevice Device;
        public CPLLCSDKDeviceSettings Settings { get; set; }
        public string _module { get; set; }
        public readonly string version;
        public Action<string> onConsole;
        public bool isTesting;
        public bool isLicensed;

        public DriverControllerCreationArgs Args { get; }
        public DriverImplementationResources Resources { get; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public CPLLCSDKAttributes nd { get; set; }
        /// <summary>The UI state the host shows; null once removePropertiesUI dropped it.</summary>
        public ConcurrentDictionary<string, object> Properties { get; private set; } = new ConcurrentDictionary<string, object>();
        public Dictionary<string, Action<string>> Actions { get; } = new Dictionary<string, Action<string>>();
        public event Action UIChanged;
        public event Action DefinitionChanged;

        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();
        protected string _licenseKey;
        protected Dictionary<string, CPLLCSDKAttribute> Attributes { get { return nd.Attributes; } }

        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string version)
        {
            Args = args;
            Resources = resources;
            this.version = version;
        }

        public void toConsole(string text) { Console.WriteLine($"{_module}: {text}"); }

        public void onException(string where, Exception e)
        {
            if (onConsole != null) { onConsole($"{where}: {e.GetType().Name}: {e.Message}"); }
        }

        /// <summary>A null value removes the property.</summary>
        public void setProperty(string name, object value)
        {
            if (Properties == null) { return; }
            if (value == null) { Properties.TryRemove(name, out _); } else { Properties[name] = value; }
        }

        protected void removePropertiesUI() { Properties = null; }

        public void raiseUIChanged() { UIChanged?.Invoke(); }

        protected void RaiseDefinitionChangedEvent()
        {
            if (onConsole != null) { onConsole("RaiseDefinitionChangedEvent()"); }
            DefinitionChanged?.Invoke();
        }

        public virtual void onIsLicensed()
        {
            if (onConsole != null) { onConsole("onIsLicensed()"); }
            setProperty("License", "Licensed");
            raiseUIChanged();
        }

        public virtual void onLicenseExpired()
        {
            if (onConsole != null) { onConsole("onLicenseExpired(), the driver is not licensed"); }
            setProperty("License", "Unlicensed");
            raiseUIChanged();
        }

        public virtual void licenseStateChanged(bool licensed)
        {
            if (onConsole != null) { onConsole($"licenseStateChanged({licensed})"); }
        }

        /// <summary>Ends an apply: with reset the UI is initialised first.</summary>
        public virtual void onEnd(bool reset)
        {
            if (reset) { onInitialize(); }
            onUpdate();
            nd?.saveLater();
        }

        public void onEnd() { onEnd(true); }

        public virtual void onInitialize()
        {
            if (onConsole != null) { onConsole("onInitialize()"); }
        }

        public virtual void onUpdate() { raiseUIChanged(); }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();
            foreach (var attribute in Attributes.Values) { attribute.Changed = false; }
            foreach (var value in values)
            {
                if (!Attributes.TryGetValue(value.Key, out var attribute))
                {
                    if (onConsole != null) { onConsole($"ApplyConfigurationItems() has no item '{value.Key}'"); }
                    continue;
                }
                string error = attribute.set(value.Value);
                if (error != null) { eDict[value.Key] = error; }
            }
            return handleApplyConfigurationItemsReturn();
        }

        public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        public virtual void Dispose()
        {
            Actions.Clear();
            UIChanged = null;
            DefinitionChanged = null;
        }
    }
}
