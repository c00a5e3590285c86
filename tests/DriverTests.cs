/*
 * The HVAC tile as its host drives it: the start, the configuration apply and its errors, the saved
 * state, the thermostat commands and their rules, debug switching and the licence check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.UITile.HVAC;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// Each test drives Extension through the Host helpers. These delete the saved state file
    /// first, so values left by one test do not appear as defaults in the next.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// Records the last value passed to debuggingChanged, after the base handler has run, so a
        /// test can wait for the switch.
        /// </summary>
        private class Probe : Extension
        {
            public bool? debugging;
            public Probe(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources) { }
            public override void debuggingChanged(bool on) { base.debuggingChanged(on); debugging = on; }
        }

        [Fact]
        public void startDefinesTheItemsUnlicensed()
        {
            var args = new DriverControllerCreationArgs();
            using (var driver = Host.start(args))
            {
                // The test fixes both the set and the order of the configuration items the host
                // shows.
                Assert.Equal(new[] { "EncryptedKey", "PIN", "URL", "Value", "Celsius", "Token", "Seconds" }, args.Definition.Items.Select(i => i.Id));
                Assert.All(args.Definition.Items, i => Assert.False(string.IsNullOrEmpty(i.Label)));
                Assert.False(driver.isLicensed);
            }
        }

        [Fact]
        public void applyEstablishesTheTile()
        {
            using (var driver = Host.start())
            {
                int definitions = 0;
                driver.DefinitionChanged += () => definitions++;
                Assert.Null(Host.apply(driver, "URL=127.0.0.1:1/t", "Seconds=30", "PIN=1234"));
                // One successful apply (a null result means no item errors) is expected to raise
                // DefinitionChanged exactly once and to create the five actions checked next.
                Assert.Equal(1, definitions);
                Assert.Equal(new[] { "auto", "cool", "fan", "heat", "mode" }, driver.Actions.Keys.OrderBy(k => k));
                Assert.Equal("Off", driver.Properties["Mode"]);
                Assert.Equal("1234", driver.Properties["PIN"]);
            }
        }

        [Fact]
        public void applyErrorsStopTheApply()
        {
            using (var driver = Host.start())
            {
                foreach (var url in new[] { "ftp://127.0.0.1/x", "http://" })
                {
                    // Both a non-HTTP scheme and an HTTP URL with no host give the same error
                    // text.
                    Assert.Equal("Invalid URL.", Host.apply(driver, "URL=" + url)["URL"]);
                }
                Assert.Equal("Not a valid number.", Host.apply(driver, "Seconds=abc")["Seconds"]);
                Assert.Equal("Required.", Host.apply(driver, "Seconds=")["Seconds"]);
                Assert.Empty(driver.Actions);
                // A Final apply on the step named SOLNOTEC-Summary is expected to return no
                // errors, even for a value that fails on the Configuration step.
                Assert.Null(Host.apply(driver, DataDrivenConfigurationController.ApplyConfigurationAction.Final, "SOLNOTEC-Summary", "Seconds=abc"));
            }
        }

        [Fact]
        public void emptyUrlWithdrawsTheTemperature()
        {
            using (var server = Host.serve(200, "71.5", out string url))
            using (var driver = Host.start())
            {
                Assert.Null(Host.apply(driver, "URL=" + url));
                // The temperature arrives from a poll on another thread, so the test waits for it
                // instead of reading it at once.
                Assert.True(Host.until(() => driver.Properties.GetValueOrDefault("CurrentTemp") is double));
                Assert.Equal(71.5, driver.Properties["CurrentTemp"]);
                // Applying an empty URL is expected to mark the temperature as absent and remove
                // CurrentTemp, not keep the last reading.
                Assert.Null(Host.apply(driver, "URL="));
                Assert.Equal(false, driver.Properties["HasCurrentTemp"]);
                Assert.False(driver.Properties.ContainsKey("CurrentTemp"));
            }
        }

        [Fact]
        public void appliedValuesComeBackOnANewStart()
        {
            using (var driver = Host.start())
            {
                Assert.Null(Host.apply(driver, "URL=", "Value=data.0.t", "Seconds=120"));
                // The state is written in the background, so the test waits until the file exists
                // and is not empty before disposing.
                Assert.True(Host.until(() => new FileInfo(Host.stateFile) is { Exists: true, Length: > 0 }));
            }
            var args = new DriverControllerCreationArgs();
            // Constructed directly instead of through Host.start, so the state file just written
            // is kept and its values become the item defaults.
            using (new Extension(args, new DriverImplementationResources()))
            {
                Assert.Equal("data.0.t", args.Definition.Items.Single(i => i.Id == "Value").Default);
                // The saved Seconds is expected back as the double 120, not as the text that was
                // applied.
                Assert.Equal(120d, args.Definition.Items.Single(i => i.Id == "Seconds").Default);
            }
            using (var driver = Host.start())
            {
                // The test expects that this apply, made from a fresh start, leaves no state file
                // behind once the driver is disposed.
                Host.apply(driver, "Value=x");
            }
            Assert.False(File.Exists(Host.stateFile));
        }

        [Fact]
        public void commandsChangeTheUIState()
        {
            using (var driver = Host.start())
            {
                Host.apply(driver, "URL=");
                int changes = 0;
                driver.UIChanged += () => changes++;
                driver.Actions["mode"]("heat");
                driver.Actions["fan"]("manual");
                driver.Actions["heat"]("70");
                driver.Actions["cool"]("76");
                driver.Actions["auto"]("72.5");
                Assert.Equal(5, changes);
                Assert.Equal("Heat", driver.Properties["Mode"]);
                Assert.Equal(true, driver.Properties["IsOn"]);
                Assert.Equal("Manual", driver.Properties["FanMode"]);
                // Set points given as text come back as doubles: "72.5" is stored as the number
                // 72.5.
                Assert.Equal(new object[] { 70d, 76d, 72.5 }, new[] { driver.Properties["HeatSetPoint"], driver.Properties["CoolSetPoint"], driver.Properties["AutoSetPoint"] });
            }
        }

        [Fact]
        public void thermostatModeAndFanRules()
        {
            var thermostat = new TileThermostat();
            thermostat.sendModeCommand("COOL");
            // COOL matches the mode Cool regardless of case and turns the unit on. The unknown dry
            // then falls back to Off with the unit off.
            Assert.Equal(("Cool", true), (thermostat.currentMode, thermostat.isOn));
            thermostat.sendModeCommand("dry");
            Assert.Equal(("Off", false), (thermostat.currentMode, thermostat.isOn));
            thermostat.sendFanCommand("manual");
            thermostat.sendFanCommand("turbo");
            // The unknown fan mode turbo leaves the previous one, Manual, in place.
            Assert.Equal("Manual", thermostat.currentFanMode);
        }

        [Fact]
        public void hostDebugFlagSwitchesDebugging()
        {
            var resources = new DriverImplementationResources();
            var args = new DriverControllerCreationArgs();
            // Probe is built directly rather than through Host.start, so the state file is deleted
            // here by hand.
            File.Delete(Host.stateFile);
            using (var driver = new Probe(args, resources))
            {
                resources.InitLogger.DebugEnabled = true;
                // The driver notices the host's debug flag on its own schedule, so the test waits
                // for Probe to record each change.
                Assert.True(Host.until(() => driver.debugging == true));
                Assert.True(driver.isTesting && driver.Settings.isTesting);
                resources.InitLogger.DebugEnabled = false;
                Assert.True(Host.until(() => driver.debugging == false));
            }
        }

        [Fact]
        public void licenceKeyIsAppliedAndStaysRefused()
        {
            using (var driver = Host.start())
            {
                var lines = new List<string>();
                // Console lines can arrive from other threads, so the list is locked on every add.
                driver.onConsole = line => { lock (lines) { lines.Add(line); } };
                Assert.Null(Host.apply(driver, "URL=", "EncryptedKey=ABCD-1234"));
                // The licence check is expected to log its state, and that state stays False after
                // the key is applied.
                Assert.Contains(lines, l => l.StartsWith("licenseChecked(license.isLicensed = False"));
                Assert.False(driver.isLicensed);
                Assert.Equal("Unlicensed", driver.Properties["License"]);
            }
        }
    }
}
