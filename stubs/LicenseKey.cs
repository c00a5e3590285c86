/*
 * STAND-IN for the licence service. It always refuses: isLicensed is false whatever key is
 * applied, and applyKey only calls onLicensed so the driver reads the state again. It makes,
 * checks and decodes no key, and logs nothing of it.
 */
using System;
using System.Reflection;

namespace SOLNOTEC.License
{
    public class LicenseKey : IDisposable
    {
        public Action onLicensed;
        private string id;
        private string bundle;

        public LicenseKey(Assembly assembly, int seconds) { }

        public bool isLicensed { get { return false; } }

        public void setID(string value) { id = value; }
        public void setBundle(string value) { bundle = value; }

        public void applyKey(bool have, bool changed, string key)
        {
            if (onLicensed != null) { onLicensed(); }
        }

        public void Dispose() { onLicensed = null; }
    }
}
