/*
 * Base of every device model: its name, the URL it is reached at and its console.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDevice
    {
        public string Name;
        public string URL;
        public Action<string> onConsole;
    }
}
