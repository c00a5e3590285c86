/*
 * Decides whether a module logs. It is on when created on, or while alsoOn says so; Start reads
 * the state, then checks alsoOn every second and calls onChanged when isOn flips. Log writes
 * through Logger while on.
 */
using System;
using System.Reflection;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onChanged;
        public Func<bool> alsoOn;
        public bool isOn;
        public readonly SOLNOTECLogger Logger;

        private readonly Assembly assembly;
        private readonly bool on;
        private Timer watch = null;

        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool on)
        {
            this.assembly = assembly;
            this.on = on;
            isOn = on;
            Logger = new SOLNOTECLogger(module);
        }

        public void Log(string text) { if (isOn) { Logger.Log(text); } }

        public void Start()
        {
            isOn = state();
            if (onConsole != null) { onConsole($"Start({assembly.GetName().Name}, isOn = {isOn})"); }
            watch = new Timer(check, null, 1000, 1000);
        }

        private bool state()
        {
            try { return on || (alsoOn != null && alsoOn()); }
            catch (Exception e) { if (onException != null) { onException("alsoOn", e); } }
            return on;
        }

        private void check(object ignored)
        {
            bool now = state();
            if (now == isOn) { return; }
            isOn = now;
            if (onConsole != null) { onConsole($"isOn = {isOn}"); }
            try { if (onChanged != null) { onChanged(isOn); } }
            catch (Exception e) { if (onException != null) { onException("onChanged", e); } }
        }

        public void Dispose() { watch?.Dispose(); }
    }
}
