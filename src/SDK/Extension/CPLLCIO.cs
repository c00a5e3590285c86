/*
 * Helpers of the configuration: whether a debugger is attached, labels for the host's items, and
 * the communication errors, each put on the items that nd lists for "CommunicationError" (or
 * under that kind's own name when it lists none), so that an apply never passes with one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Crestron.DeviceDrivers.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public static class CPLLCIO
    {
        public static bool isTesting() { return Debugger.IsAttached; }

        public static void fillIn(List<ConfigurationItem> items)
        {
            foreach (var item in items)
            {
                if (string.IsNullOrEmpty(item.Label)) { item.Label = item.Id; }
            }
        }

        public static void invalidIPAddress(Dictionary<string, string> eDict, CPLLCSDKAttributes nd) { communicationError(eDict, nd, "Invalid IP Address."); }

        public static void invalidUsernamePassword(Dictionary<string, string> eDict, CPLLCSDKAttributes nd) { communicationError(eDict, nd, "Invalid Username or Password."); }

        public static void invalidToken(Dictionary<string, string> eDict, CPLLCSDKAttributes nd) { communicationError(eDict, nd, "Invalid Token."); }

        public static void invalidURL(Dictionary<string, string> eDict, CPLLCSDKAttributes nd) { communicationError(eDict, nd, "Invalid URL."); }

        private static void communicationError(Dictionary<string, string> eDict, CPLLCSDKAttributes nd, string message)
        {
            string[] names = nd.errorItems("CommunicationError");
            if (names.Length == 0) { names = new string[] { "CommunicationError" }; }
            foreach (string name in names) { eDict[name] = message; }
        }
    }
}
