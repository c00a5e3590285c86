/*
 * Links a driver to its device off the caller's thread. linkInBackground runs the link on the
 * thread pool and keeps its key; linkAgain runs it again after a pause, and isRetrying stays true
 * until linkDone. Logging goes to whatever console the owner has when a line is written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKLinker : IDisposable
    {
        public const int cRetrySeconds = 5;

        public Func<Action<string>> console;
        public Action<string, Exception> onException;
        public string linkedKey;
        public bool isRetrying;

        private readonly ICPLLCOwner owner;
        private readonly string name;
        private readonly string module;
        private Timer retry = null;

        public CPLLCSDKLinker(ICPLLCOwner owner, string name, string module)
        {
            this.owner = owner;
            this.name = name;
            this.module = module;
        }

        private void log(string text)
        {
            Action<string> onConsole = console?.Invoke();
            if (onConsole != null) { onConsole($"{name} ({module}): {text}"); }
        }

        private void run(Action link)
        {
            try { link(); }
            catch (Exception e) { if (onException != null) { onException(name, e); } }
        }

        public void linkInBackground(string key, Action link)
        {
            log($"linkInBackground('{key}')");
            linkedKey = key;
            Task.Run(() => run(link));
        }

        public void linkAgain(Action link)
        {
            log($"linkAgain() in {cRetrySeconds} seconds");
            isRetrying = true;
            retry?.Dispose();
            retry = new Timer(state => run(link), null, cRetrySeconds * 1000, Timeout.Infinite);
        }

        public void linkDone()
        {
            log("linkDone()");
            isRetrying = false;
            retry?.Dispose();
            retry = null;
        }

        public void Dispose() { retry?.Dispose(); }
    }
}
