/*
 * The driver's configuration attributes (nd). Each add puts an attribute and its item into the
 * host's definition; set checks a value against the attribute's type. errorsOn names the items
 * that show errors of a kind. With Settings.useSaveState, saveLater writes the applied values to
 * the module's state file a little later, and load reads them back when the driver starts again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// One configuration value: the host's item that describes it, the value last accepted for it,
    /// and whether the last set altered it.
    /// </summary>
    public class CPLLCSDKAttribute
    {
        public ConfigurationItem Item;
        public object Value;
        /// <summary>
        /// ApplyConfigurationItems clears Changed on every attribute before an apply, so afterwards
        /// it marks only the values that apply altered.
        /// </summary>
        public bool Changed;

        /// <summary>
        /// Stores the value when it fits the type and marks Changed when it differs; returns the
        /// error otherwise.
        /// </summary>
        public string set(DriverEntityValue? entry)
        {
            // A missing entry or an entry without a value is handled as empty.
            object value = entry?.Value;
            // The host may hand any item's value as text.
            if (value is string text && Item.Type != "String")
            {
                // Text is trimmed and converted by the item's type: blank text becomes null, " 2.5
                // " for a Number becomes 2.5 (invariant culture), "True" for a Boolean becomes
                // true; text that fails to parse stays a string and fails the type check below.
                text = text.Trim();
                if (text.Length == 0) { value = null; }
                else if (Item.Type == "Number" && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) { value = number; }
                else if (Item.Type == "Boolean" && bool.TryParse(text, out bool flag)) { value = flag; }
            }
            // An empty value passes unless the item is Required, and it is stored without a type
            // check.
            if (value == null || value as string == string.Empty)
            {
                if (Item.Required) { return "Required."; }
            }
            else if (!(Item.Type == "String" ? value is string : Item.Type == "Number" ? value is double : value is bool)) { return $"Not a valid {Item.Type.ToLowerInvariant()}."; }
            // Equals compares the boxed values by value, so storing 21.5 over 21.5 leaves Changed
            // false.
            Changed = !Equals(value, Value);
            Value = value;
            return null;
        }
    }

    /// <summary>
    /// Items added here go into Args.Definition, the same definition the host's configuration
    /// controller is built from.
    /// </summary>
    public class CPLLCSDKAttributes
    {
        /// <summary>
        /// Each saveLater within this time restarts the wait, so a burst of applies writes the file
        /// once, with the last values.
        /// </summary>
        private const int cSaveMilliseconds = 2000;

        public readonly DriverControllerCreationArgs Args;
        public readonly Dictionary<string, CPLLCSDKAttribute> Attributes = new Dictionary<string, CPLLCSDKAttribute>();
        public DataDrivenConfigurationController ConfigurationController;
        public Action<string> onConsole;

        /// <summary>
        /// Maps an error kind to the item ids that show it; a kind that was never set yields an
        /// empty array.
        /// </summary>
        private readonly Dictionary<string, string[]> errors = new Dictionary<string, string[]>();
        private readonly bool useSaveState;
        private readonly string stateFile;
        private Timer saver = null;

        public CPLLCSDKAttributes(ICPLLCOwner owner)
        {
            Args = owner.Args;
            useSaveState = owner.Settings.useSaveState;
            // The file sits beside the program's binaries and is named after the module, e.g.
            // module "HVAC" gives "HVAC.state.json".
            stateFile = Path.Combine(AppContext.BaseDirectory, owner._module + ".state.json");
        }

        private void add(string type, string name, string label, string description, object value, double? min, double? max, bool required, bool hidden)
        {
            if (onConsole != null) { onConsole($"add{type}('{name}')"); }
            var item = new ConfigurationItem { Id = name, Label = label, Description = description, Type = type, Default = value, Min = min, Max = max, Required = required, Hidden = hidden };
            Args.Definition.Items.Add(item);
            // Keyed by item id, which is the key ApplyConfigurationItems looks each applied value
            // up by.
            Attributes[name] = new CPLLCSDKAttribute { Item = item, Value = value };
        }

        public void addString(string name, string label, string description, string value, bool required, bool hidden) { add("String", name, label, description, value, null, null, required, hidden); }

        public void addBoolean(string name, string label, string description, bool value, bool required, bool hidden) { add("Boolean", name, label, description, value, null, null, required, hidden); }

        public void addNumber(string name, string label, string description, double value, double min, double max, bool required, bool hidden) { add("Number", name, label, description, value, min, max, required, hidden); }

        public void errorsOn(string kind, string[] names) { errors[kind] = names; }

        public string[] errorItems(string kind) { return errors.TryGetValue(kind, out var names) ? names : new string[0]; }

        /// <summary>
        /// A null value reads as an empty string and a number reads in invariant form, e.g. 2.5
        /// gives "2.5"; a name never added throws.
        /// </summary>
        public string getString(string name) { return Convert.ToString(Attributes[name].Value, CultureInfo.InvariantCulture) ?? string.Empty; }

        /// <summary>
        /// Only a stored true reads true; null, text or a number read false.
        /// </summary>
        public bool getBool(string name) { return Attributes[name].Value is bool flag && flag; }

        /// <summary>
        /// Null reads 0, and a double is rounded to the nearest integer with ties to even, so 2.5
        /// gives 2 and 3.5 gives 4.
        /// </summary>
        public long getLong(string name) { return Convert.ToInt64(Attributes[name].Value ?? 0d, CultureInfo.InvariantCulture); }

        public void saveLater()
        {
            if (!useSaveState) { return; }
            if (onConsole != null) { onConsole($"saveLater('{stateFile}')"); }
            var values = new Dictionary<string, object>();
            // The values are captured now, so the delayed write stores them as they were at this
            // call.
            foreach (var item in Attributes) { values[item.Key] = item.Value.Value; }
            var text = JsonConvert.SerializeObject(values);
            // Disposing the pending timer cancels its write if it has not run yet.
            stopSavedLater();
            // One-shot timer: it fires once after cSaveMilliseconds and writes on a thread-pool
            // thread.
            saver = new Timer(state => { File.WriteAllText(stateFile, text); }, null, cSaveMilliseconds, Timeout.Infinite);
        }

        public void stopSavedLater()
        {
            saver?.Dispose();
            saver = null;
        }

        /// <summary>
        /// Reads the saved values back into the attributes and their items' defaults.
        /// </summary>
        public void load()
        {
            if (!useSaveState || !File.Exists(stateFile)) { return; }
            if (onConsole != null) { onConsole($"load('{stateFile}')"); }
            var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(stateFile));
            foreach (var item in values)
            {
                // Saved names that are no longer defined are skipped.
                if (!Attributes.TryGetValue(item.Key, out var attribute)) { continue; }
                attribute.Value = item.Value;
                // Setting Default as well makes the saved value the item's starting value, which
                // is why establishAttributes calls load before it builds the configuration
                // controller.
                attribute.Item.Default = item.Value;
            }
        }
    }
}
