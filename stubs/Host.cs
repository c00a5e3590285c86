/*
 * STAND-IN for the host's driver SDK (the Crestron driver SDK, which no package serves). It holds
 * only the types and members the driver names: the creation arguments with the configuration items
 * the host shows, the resources with the init logger's debug flag, the per-item errors, the
 * configuration controller through which the host applies values, and the value type.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>One configuration item the host shows; Type is String, Boolean or Number.</summary>
    public class ConfigurationItem
    {
        public string Id;
        public string Label;
        public string Description;
        public string Type;
        public object Default;
        public double? Min;
        public double? Max;
        public bool Required;
        public bool Hidden;
    }

    public class ConfigurationDefinition
    {
        public List<ConfigurationItem> Items = new List<ConfigurationItem>();
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    /// <summary>One value the host hands in: text, number or flag.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(string text) { Value = text; }
        public DriverEntityValue(double number) { Value = number; }
        public DriverEntityValue(bool flag) { Value = flag; }
        public object Value { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
        public ConfigurationDefinition Definition = new ConfigurationDefinition();
    }

    public class InitLogger
    {
        public bool DebugEnabled { get; set; }
    }

    public class DriverImplementationResources
    {
        public InitLogger InitLogger = new InitLogger();
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>Errors by item id, as the driver returns them to the host.</summary>
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors) { }
    }

    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { InitialExpansion, Final, Cancel }

        /// <summary>The host's call that applies the given values of one step.</summary>
        public abstract ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        private readonly ApplyConfigurationItemValuesFunc func;

        public DelegateDataDrivenConfigurationController(DriverControllerCreationArgs args, ApplyConfigurationItemValuesFunc func)
        {
            this.func = func;
        }

        public override ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return func(action, stepId, values);
        }
    }
}
