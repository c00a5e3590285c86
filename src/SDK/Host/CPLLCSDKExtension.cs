/*
 * Ties a device, its settings, license checking, debug switching and configuration handling into
 * the SDK extension base. The constructor stores this instance as the polling helper's ambient
 * value, sets up the linker, then establishes the license and the debug switch in that order.
 * Logging goes through onConsole, which routes into the debug switch. ApplyConfigurationItems lets
 * the base validate into eDict, and only when eDict is empty applies the license key, the wrapper
 * device and the apply callback. Subclasses register either a wrapper device through useWrapper or
 * callbacks through useApply, and onInitialize and onUpdate forward to whichever is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Host
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        private LicenseKey license = null;
        private SOLNOTECDebugSwitch debugSwitch = null;
        /// <summary>
        /// True only when this assembly is the license manager itself; licensing is then skipped
        /// and no LicenseKey is created.
        /// </summary>
        private bool lic = false;
        private bool useNP = false;
        /// <summary>
        /// Starts true and is cleared by the first apply that is neither Cancel nor the summary
        /// step, so showPin can only be set on that first apply.
        /// </summary>
        private bool firstApply = true;
        private readonly CPLLCSDKLinker sLinker;
        /// <summary>
        /// Valid for the current apply only; lets handleApplyConfigurationItemsReturn drop 'Invalid
        /// Pin.' errors while the linker is retrying.
        /// </summary>
        private bool showPin = false;
        /// <summary>
        /// dWrapper and dWrapperExt hold the same object seen through two interfaces, both set by
        /// useWrapper.
        /// </summary>
        private ICPLLCDevice dWrapper = null;
        private ICPLLCDeviceExtension dWrapperExt = null;
        /// <summary>
        /// When true, ApplyConfigurationItems calls applyWrapper after a clean validation; a
        /// wrapper stored with apply false is still used by applyWrapper, onInitialize and
        /// onUpdate.
        /// </summary>
        private bool useWrap = false;
        /// <summary>
        /// doApply runs after a clean validation, followed by onEnd; doUpdate, when set, replaces
        /// all other onUpdate handling.
        /// </summary>
        private Action doApply = null;
        private Action doUpdate = null;

        /// <summary>
        /// Exceptions are passed to onException instead of escaping, so a failure partway leaves
        /// later steps unset, for example a null license.
        /// </summary>
        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string module) : base(args, resources, "1.0.0")
        {
            SOLNOTECPolling.ambient = this;
            sLinker = new CPLLCSDKLinker(this, "CPLLCSDKExtension Linker", module);
            // The lambda reads onConsole when it is called, so the linker sees the log delegate
            // assigned further down.
            sLinker.console = () => { return onConsole; };
            sLinker.onException = onException;
            try
            {
                //establish IDriver References
                Entity = this;
                Base = this;
                Device = device;
                Settings = settings;
                _module = module;

                setNativePools(nativePools(args));
                setDebugging(new SOLNOTECDebugSwitch(Assembly.GetExecutingAssembly(), module, CPLLCIO.isTesting()));
                // Assigned only after the debug switch exists, because log dereferences
                // fDebugging().
                onConsole = log;

                // isTesting comes from the switch's isOn and is copied into Settings so both
                // agree; onChanged keeps them in step later.
                isTesting = fDebugging().isOn;
                Settings.isTesting = isTesting;

                if (!Settings.hasUi) { removePropertiesUI(); }

                if (onConsole != null) { onConsole($"CPLLCSDKExtension(isTesting = {isTesting})"); }
                establishLicense();
                establishDebugging();
            }
            catch (Exception e) { onException("CPLLCSDKExtension", e); }
        }

        internal LicenseKey fLicense() { return license; }
        internal void setLicense(LicenseKey value) { license = value; }
        internal SOLNOTECDebugSwitch fDebugging() { return debugSwitch; }
        internal void setDebugging(SOLNOTECDebugSwitch key) { debugSwitch = key; }
        internal SOLNOTECLogger fLogger() { return fDebugging().Logger; }
        public bool isLicenseManager { get { return lic; } }
        private void licenseManager(bool on) { lic = on; }
        public bool useNativePools { get { return useNP; } }
        private void setNativePools(bool on) { useNP = on; }
        private void log(string text) { fDebugging().Log(text); }

        public override void Dispose()
        {
            if (onConsole != null) { onConsole("Dispose()...."); }

            // Null-conditional calls cover a constructor that stopped before creating the license
            // or debug switch.
            fLicense()?.Dispose();
            fDebugging()?.Dispose();
            nd?.stopSavedLater();
            sLinker.Dispose();
            
            // Hands back the ambient registration made first thing in the constructor.
            SOLNOTECPolling.release(this);

            base.Dispose();
        }



        /// <summary>
        /// Pass-throughs to the linker, which also owns the retry state read by
        /// handleApplyConfigurationItemsReturn.
        /// </summary>
        protected string linkedKey { get { return sLinker.linkedKey; } }
        protected void linkAgain(Action link) { sLinker.linkAgain(link); }
        protected void linkDone() { sLinker.linkDone(); }
        protected void linkInBackground(string key, Action link) { sLinker.linkInBackground(key, link); }



        //DEBUGGING
        protected void establishDebugging()
        {
            if (onConsole != null) { onConsole("establishDebugging()"); }

            fDebugging().onException = onException;
            fDebugging().onConsole = isTesting ? toConsole : null;
            // The incoming flag is overwritten with the switch's own isOn. isTesting, Settings,
            // the switch console, nd's console and the debuggingChanged hook therefore all follow
            // the switch's final state.
            fDebugging().onChanged = (on) =>
            {
                on =  fDebugging().isOn;
                isTesting = on;
                Settings.isTesting = on;

                fDebugging().onConsole = on ? toConsole : null;
                if (onConsole != null) { onConsole($"onChanged(isOn = {on}, nd is{((nd != null) ? " not" : "")} null)"); }
                if (nd != null) { nd.onConsole = on ? toConsole : null; }
                debuggingChanged(on);
            };
            // Yields true only when the host's init logger reports debugging enabled; a null
            // Resources or InitLogger yields false.
            fDebugging().alsoOn = () =>
            {
                return Resources?.InitLogger?.DebugEnabled == true;
            };

            // Started last so all callbacks above are in place first.
            fDebugging().Start();
        }
        /// <summary>
        /// Hook for subclasses, called after every flag and console in onChanged has been updated.
        /// </summary>
        public virtual void debuggingChanged(bool on) { }



        //LICENSING
        protected void establishLicense()
        {
            string licMgrModule = Assembly.GetExecutingAssembly().GetName().Name;
            // In the license manager, fLicense() stays null; ApplyConfigurationItems guards its
            // license use with !isLicenseManager.
            licenseManager(licMgrModule == "SOLNOTEC-SDK-License-Manager");
            if (onConsole != null) { onConsole($"establishLicense(licMgrModule = '{licMgrModule}', isLicenseManager = {isLicenseManager})"); }
            if (isLicenseManager) { isLicensed = true; return; }
            
            setLicense(new LicenseKey(Assembly.GetExecutingAssembly(), 7200));

            fLicense().setID(Settings.licenseKey);
            fLicense().setBundle(Settings.licenseBundle);

            // The initial state is read once; later changes arrive through onLicensed.
            isLicensed = fLicense().isLicensed;
            fLicense().onLicensed = licenseChecked;
        }
        /// <summary>
        /// Acts only on a real transition. If the driver is licensed and a callback reports
        /// licensed, nothing happens; a callback reporting unlicensed runs onLicenseExpired, then
        /// licenseStateChanged(false).
        /// </summary>
        private void licenseChecked()
        {
            if (onConsole != null) { onConsole($"licenseChecked(license.isLicensed = {fLicense().isLicensed}, isLicensed = {isLicensed})"); }
            if (isLicensed == fLicense().isLicensed) { return; }
            isLicensed = fLicense().isLicensed;

            if (isLicensed) { onIsLicensed(); } else { onLicenseExpired(); }
            licenseStateChanged(isLicensed);
        }
        public override void onEnd(bool reset)
        {
            if (onConsole != null) { onConsole($"onEnd(reset = {reset}, isLicensed = {isLicensed})"); }
            base.onEnd(reset);
            // Unlike licenseChecked, this repeats onLicenseExpired at every end while unlicensed,
            // not only on a transition.
            if (!isLicensed) { onLicenseExpired(); }
        }



        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            if (onConsole != null) { onConsole($"ApplyConfigurationItems(action = {action}, stepId = '{stepId}')"); }
            // showPin must be computed before firstApply is cleared on the next line; otherwise it
            // could never become true.
            showPin = firstApply && action == DataDrivenConfigurationController.ApplyConfigurationAction.InitialExpansion;
            if (action != DataDrivenConfigurationController.ApplyConfigurationAction.Cancel && stepId != "SOLNOTEC-Summary") { firstApply = false; }
            
            // The summary step returns null without any base processing.
            if (stepId == "SOLNOTEC-Summary") { return null; }
            
            try
            {
                // The base fills eDict with errors; every later step here runs only when eDict is
                // empty.
                base.ApplyConfigurationItems(action, stepId, values);

                if (eDict.Count == 0 && !isLicenseManager)
                {
                    // The key is re-read from nd only when EncryptedKey changed; otherwise the
                    // cached _licenseKey is passed, together with the have and changed flags.
                    bool have = Attributes.ContainsKey("EncryptedKey");
                    bool changed = have ? Attributes["EncryptedKey"].Changed : false;
                    if (changed) { _licenseKey = nd.getString("EncryptedKey"); }
                    fLicense().applyKey(have, changed, _licenseKey);
                }

                if (useWrap && eDict.Count == 0) { applyWrapper(); }
                
                if (doApply != null && eDict.Count == 0)
                {
                    doApply();
                    onEnd();
                }
            }
            catch (Exception e) when (useWrap || doApply != null)
            { onException("ApplyConfigurationItems", e); }
            
            if (onConsole != null) { onConsole("ApplyConfigurationItems(...) return trigger configuration.applyComplete()"); }
            // Returning through this method lets the 'Invalid Pin.' filter run.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// The constraint makes one object serve as both device and extension. With apply false,
        /// the wrapper is stored without scheduling automatic applyWrapper calls.
        /// </summary>
        protected void useWrapper<T>(T sdk, bool apply = true) where T : ICPLLCDevice, ICPLLCDeviceExtension
        {
            if (onConsole != null) { onConsole($"useWrapper(sdk is{((sdk != null) ? " not" : "")} null, apply = {apply})"); }
            dWrapper = sdk;
            dWrapperExt = sdk;
            useWrap = (apply && sdk != null);
        }

        /// <summary>
        /// Steps run in order: optional attribute retrieval, actions, events, initialization, a
        /// definition-changed event, the caller's hook, then onEnd. Returns false when there is no
        /// wrapper or any step throws, and onEnd is skipped in that case.
        /// </summary>
        protected bool applyWrapper(bool retrieve = true, Action beforeEnd = null)
        {
            if (onConsole != null) { onConsole($"applyWrapper(useWrap = {(dWrapper != null)}, retrieve = {retrieve}, beforeEnd is{((beforeEnd != null) ? " not" : "")} null)"); }
            if (dWrapper == null) { return false; }

            try
            {
                if (retrieve) { dWrapper.RetrieveAttributes(); }
                dWrapperExt.establishActions();
                dWrapperExt.establishEvents();
                dWrapperExt.handleInitialization();

                RaiseDefinitionChangedEvent();

                if (beforeEnd != null) { beforeEnd(); }
                onEnd();
                return true;
            }
            catch (Exception e) { onException("applyWrapper", e); }
            return false;
        }

        protected bool isLinkStep(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId)
        {
            if (onConsole != null) { onConsole($"isLinkStep(action = {action}, stepId = '{stepId}')"); }
            return step(action, stepId, "IPBasicCommunicationDefinition");
        }

        protected bool isTcpStep(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId)
        {
            if (onConsole != null) { onConsole($"isTcpStep(action = {action}, stepId = '{stepId}')"); }
            return step(action, stepId, "TCPServerDefinition");
        }

        protected bool isSerialStep(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId)
        {
            if (onConsole != null) { onConsole($"isSerialStep(action = {action}, stepId = '{stepId}')"); }
            return step(action, stepId, "SerialCommunicationDefinition");
        }

        /// <summary>
        /// True for any InitialExpansion, whatever the step, or for Final on the named step only;
        /// e.g. (Final, 'TCPServerDefinition') passes isTcpStep but not isLinkStep.
        /// </summary>
        static private bool step(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, string text)
        {
            return action == DataDrivenConfigurationController.ApplyConfigurationAction.InitialExpansion || (action == DataDrivenConfigurationController.ApplyConfigurationAction.Final && stepId == text);
        }

        protected void useApply(Action steps, Action update = null)
        {
            if (onConsole != null) { onConsole($"useApply(steps is{((steps != null) ? " not" : "")} null, update is{((update != null)?" not":"")} null)"); }
            doApply = steps;
            doUpdate = update;
        }

        public override void onInitialize()
        {
            if (onConsole != null) { onConsole($"onInitialize(dWrapperEx is{((dWrapperExt != null) ? " not" : "")} null)"); }
            if (dWrapperExt == null) { base.onInitialize(); return; }
            dWrapperExt.updateUIInitialize();   
        }

        /// <summary>
        /// Precedence runs doUpdate, then the wrapper, then the base.
        /// </summary>
        public override void onUpdate()
        {
            if (onConsole != null) { onConsole($"onUpdate(dWrapperEx is{((dWrapperExt != null)?" not":"")} null)"); }
            if (doUpdate != null) { doUpdate(); return; }
            if (dWrapperExt == null) { base.onUpdate(); return; }
            dWrapperExt.updateUI();
        }



        /// <summary>
        /// Requires nd to be set. The definition items go to CPLLCIO.fillIn before the controller
        /// is built from the same args, and the controller is stored on both this object and nd.
        /// </summary>
        protected void establishConfiguration(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            if (onConsole != null) { onConsole($"establishConfiguration()"); }
            CPLLCIO.fillIn(nd.Args.Definition.Items);
            ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func);
            nd.ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Ignores args and returns false, so useNativePools is false.
        /// </summary>
        public static bool nativePools(DriverControllerCreationArgs args) { return false; }

        public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            if (onConsole != null) { onConsole($"handleApplyConfigurationItemsReturn(showPin = {showPin})"); }
            // Applies only on the first initial expansion while the linker is retrying; the log
            // text says this removal lets the pin field show.
            if (showPin && sLinker.isRetrying)
            {
                // Keys are collected first because eDict cannot be modified while it is being
                // enumerated.
                List<string> bye = new List<string>();
                foreach (KeyValuePair<string, string> item in eDict)
                { 
                    if (item.Value == "Invalid Pin.") { bye.Add(item.Key); }
                }
                foreach (string item in bye) { eDict.Remove(item); }
                if (bye.Count > 0) { if (onConsole != null) { onConsole($"...removing 'Invalid Pin.' error to show the pin field.."); } }
            }
            return base.handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Each of these helpers records an error in eDict through CPLLCIO, which makes later
        /// eDict.Count == 0 checks fail.
        /// </summary>
        protected void invalidIPAddress()
        {
            if (onConsole != null) { onConsole($"invalidIPAddress()"); }
            CPLLCIO.invalidIPAddress(eDict, nd);
        }

        protected void invalidUsernamePassword()
        {
            if (onConsole != null) { onConsole($"invalidUsernamePassword()"); }
            CPLLCIO.invalidUsernamePassword(eDict, nd);
        }

        protected void invalidToken()
        {
            if (onConsole != null) { onConsole($"invalidToken()"); }
            CPLLCIO.invalidToken(eDict, nd);
        }

        protected void invalidURL()
        {
            if (onConsole != null) { onConsole($"invalidURL()"); }
            CPLLCIO.invalidURL(eDict, nd);
        }
    }
}
