/*
 * A timer that calls onTimedout every interval; PollNow calls it at once, and no two calls overlap.
 * Succeeded and Failed keep the count of failures in a row. Each poller made while ambient is set
 * belongs to that owner, and release(owner) stops and drops all of that owner's pollers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// ambient and owned are shared by every instance and guarded by locking owned. Set ambient
    /// before creating pollers to tie them to an owner, then call release(owner) to dispose them
    /// together.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public static object ambient = null;
        private static readonly Dictionary<object, List<SOLNOTECPolling>> owned = new Dictionary<object, List<SOLNOTECPolling>>();

        public Action onTimedout;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public int failures;

        private readonly object busy = new object();
        private readonly Timer timer;
        private int interval = Timeout.Infinite;

        public SOLNOTECPolling()
        {
            // The timer starts with no due time, so nothing fires until Start or PollNow is
            // called.
            timer = new Timer(tick);
            lock (owned)
            {
                if (ambient == null) { return; }
                if (!owned.ContainsKey(ambient)) { owned[ambient] = new List<SOLNOTECPolling>(); }
                owned[ambient].Add(this);
            }
        }

        public static void release(object owner)
        {
            List<SOLNOTECPolling> pollers;
            lock (owned)
            {
                // Clearing ambient stops pollers created afterwards from joining an owner that has
                // been released. The disposal loop runs after the lock is left, so other threads
                // creating pollers do not wait on it.
                if (ambient == owner) { ambient = null; }
                if (!owned.Remove(owner, out pollers)) { return; }
            }
            foreach (var poller in pollers) { poller.Dispose(); }
        }

        public void Start(int seconds)
        {
            if (onConsole != null) { onConsole($"Start({seconds})"); }
            // Example: Start(30) gives 30000 ms as both the first delay and the period.
            interval = seconds * 1000;
            timer.Change(interval, interval);
        }

        public void Stop()
        {
            if (onConsole != null) { onConsole("Stop()"); }
            interval = Timeout.Infinite;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Fires at once and keeps the current period. After Stop the interval is infinite, so this
        /// fires a single time.
        /// </summary>
        public void PollNow() { timer.Change(0, interval); }

        public void Succeeded() { failures = 0; }

        public void Failed()
        {
            failures++;
            if (onConsole != null) { onConsole($"Failed({failures} in a row)"); }
        }

        private void tick(object state)
        {
            // A tick that arrives while the previous callback still runs is dropped, not queued. A
            // slow onTimedout therefore skips beats rather than piling them up.
            if (!Monitor.TryEnter(busy)) { return; }
            try { if (onTimedout != null) { onTimedout(); } }
            catch (Exception e) { if (onException != null) { onException("onTimedout", e); } }
            finally { Monitor.Exit(busy); }
        }

        public void Dispose()
        {
            onTimedout = null;
            timer.Dispose();
        }
    }
}
