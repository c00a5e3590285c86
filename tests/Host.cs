/*
 * What the tests share: the host's start of Extension with a clean saved state, the host's apply
 * of Name=value pairs, a wait for a condition, and a small HTTP server on 127.0.0.1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.UITile.HVAC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// All tests share one state file beside the test binaries, which is why the assembly turns off
    /// parallel test runs.
    /// </summary>
    public static class Host
    {
        public static readonly string stateFile = Path.Combine(AppContext.BaseDirectory, "Suite UI Tile HVAC.state.json");

        public static Extension start(DriverControllerCreationArgs args = null, DriverImplementationResources resources = null)
        {
            // Deleting the file first means each start begins with no saved values, so the item
            // defaults are the built-in ones.
            File.Delete(stateFile);
            return new Extension(args ?? new DriverControllerCreationArgs(), resources ?? new DriverImplementationResources());
        }

        public static ConfigurationItemErrors apply(CPLLCSDKExtensionBase driver, DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, params string[] pairs)
        {
            var values = new Dictionary<string, DriverEntityValue?>();
            foreach (var pair in pairs) { values[pair.Split('=')[0]] = new DriverEntityValue(pair.Substring(pair.IndexOf('=') + 1)); }
            return driver.ConfigurationController.ApplyConfigurationItemValues(action, stepId, values);
        }

        public static ConfigurationItemErrors apply(CPLLCSDKExtensionBase driver, params string[] pairs)
        {
            // The common case: a Final apply of the step named Configuration.
            return apply(driver, DataDrivenConfigurationController.ApplyConfigurationAction.Final, "Configuration", pairs);
        }

        public static bool until(Func<bool> condition)
        {
            // Checks up to 200 times, 50 ms apart, for about ten seconds in all. It then returns
            // one last check, so a condition met during the final sleep still counts.
            for (int i = 0; i < 200 && !condition(); i++) { Thread.Sleep(50); }
            return condition();
        }

        /// <summary>Answers every request with status and body; the last request's headers are kept.</summary>
        public static HttpListener serve(int status, string body, out string url, Action<System.Collections.Specialized.NameValueCollection> seen = null)
        {
            // Binding port 0 lets the system pick a free port. The port is closed again so
            // HttpListener can take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    // Once the returned listener is stopped or disposed, GetContext throws and
                    // IsListening turns false. The empty catch swallows that exception and the
                    // loop ends. The thread is a background thread, so it never keeps the test
                    // process alive.
                    try
                    {
                        var context = server.GetContext();
                        seen?.Invoke(context.Request.Headers);
                        context.Response.StatusCode = status;
                        using (var writer = new StreamWriter(context.Response.OutputStream)) { writer.Write(body); }
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return server;
        }
    }
}
