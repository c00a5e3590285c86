/*
 * Writes log lines to the console, each with the time and the module it comes from.
 */
using System;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        private readonly string module;

        public SOLNOTECLogger(string module) { this.module = module; }

        public void Log(string text) { Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {module}: {text}"); }
    }
}
