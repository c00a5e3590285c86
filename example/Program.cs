/*
 * The host's part, for trying the HVAC tile by hand. It creates Extension as the host does, lists
 * the configuration items the driver defined, applies the Name=value arguments as one Final step,
 * then reads commands (mode, fan, heat, cool, auto with a value; debug on|off; quit) and prints the
 * tile's UI state whenever the driver says it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.UITile.HVAC;

var creation = new DriverControllerCreationArgs();
var resources = new DriverImplementationResources();
var driver = new Extension(creation, resources);
foreach (var item in creation.Definition.Items) { Console.WriteLine($"item {item.Id}: '{item.Label}' ({item.Type})"); }

void show()
{
    lock (driver)
    {
        Console.WriteLine($"UI state (licensed = {driver.isLicensed}): " + string.Join(", ", driver.Properties.OrderBy(p => p.Key).Select(p => $"{p.Key}={p.Value}")));
    }
}
driver.UIChanged += show;

var values = new Dictionary<string, DriverEntityValue?>();
foreach (var arg in args)
{
    int at = arg.IndexOf('=');
    if (at > 0) { values[arg.Substring(0, at)] = new DriverEntityValue(arg.Substring(at + 1)); }
}
var errors = driver.ConfigurationController.ApplyConfigurationItemValues(DataDrivenConfigurationController.ApplyConfigurationAction.Final, "Configuration", values);
if (errors != null) { foreach (var error in errors) { Console.WriteLine($"error {error.Key}: {error.Value}"); } }

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) { continue; }
    string value = words.Length > 1 ? words[1] : string.Empty;
    if (words[0] == "debug") { resources.InitLogger.DebugEnabled = value == "on"; }
    else if (driver.Actions.TryGetValue(words[0], out var action)) { action(value); }
    else { Console.WriteLine($"unknown command '{words[0]}'"); }
}
driver.Dispose();
