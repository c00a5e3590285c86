/*
 * The extension as its devices and lists see it: its creation arguments, settings and
 * configuration, the UI state the host shows, the commands the host may call, and the calls that
 * tell the host the UI state changed or initialise it.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Extension
{
    public interface ICPLLCOwner
    {
        DriverControllerCreationArgs Args { get; }
        CPLLCSDKDeviceSettings Settings { get; }
        string _module { get; }
        CPLLCSDKAttributes nd { get; set; }
        DataDrivenConfigurationController ConfigurationController { get; set; }
        Dictionary<string, Action<string>> Actions { get; }
        void setProperty(string name, object value);
        void raiseUIChanged();
    }

    public interface ICPLLCDevice
    {
        void RetrieveAttributes();
    }

    public interface ICPLLCDeviceExtension
    {
        void establishActions();
        void establishEvents();
        void handleInitialization();
        void updateUIInitialize();
        void updateUI();
    }
}
