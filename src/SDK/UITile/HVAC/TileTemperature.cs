/*
 * Polls one HTTP or HTTPS endpoint for a temperature and reports it in Fahrenheit. configure
 * normalises and validates the URL, links the HTTP client to its scheme and authority, sets the
 * headers and starts polling. Each poll timeout issues a GET for the saved path and query,
 * extracts a number with parse, converts from Celsius if configured, and calls onTemperature.
 * Failures are counted, and onLost fires once, when a run of failures reaches three.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.SDK.UITile.HVAC
{
    public class TileTemperature : IDisposable
    {
        public const int cMinSeconds = 30;
        public const int cMaxSeconds = 3600;
        public const int cDefSeconds = 60;

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<double> onTemperature;
        public Action onLost;
        
        private bool celsiusValue;
        private int failed;
        private string savedConfig;
        /// <summary>
        /// savedConfig holds the whole configuration signature; null means polling
        /// is stopped.
        /// </summary>
        public bool isConfigured { get { return savedConfig != null; } }
        private readonly SOLNOTECHttp http = new SOLNOTECHttp(false, true);
        private readonly SOLNOTECPolling polling = new SOLNOTECPolling();
        private string savedPath = String.Empty;
        private string savedValue = String.Empty;

        public TileTemperature()
        {
            polling.onTimedout = pollTimeout;
        }

        public void Dispose()
        {
            if (onConsole != null) { onConsole("Dispose()"); }
            polling.Dispose();
            http.Dispose();
        }

        public void setConsole(Action<string> console)
        {
            onConsole = console;
            http.onConsole = console;
            polling.onConsole = console;
        }

        public bool configure(string url, string value, bool celsius, string token, int seconds)
        {
            if (onConsole != null) { onConsole($"configure('{url}','{value}',{celsius},{seconds})"); }
            url = (url ?? string.Empty).Trim();
            value = (value ?? string.Empty).Trim();
            token = (token ?? string.Empty).Trim();
            // An empty URL stops polling and clears the signature, yet still counts as success.
            if (url.Length == 0) { polling.Stop(); savedConfig = null; return true; }
            if (!url.Contains("://")) { url = "http://" + url; }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) { return false; }
            // Clamps the interval, e.g. 10 becomes 30 and 7200 becomes 3600.
            seconds = Math.Min(cMaxSeconds, Math.Max(cMinSeconds, seconds));
            string config = $"{uri.AbsoluteUri}|{value}|{celsius}|{token}|{seconds}";
            // An identical signature returns without re-linking or restarting polling; a change to
            // any part, including the token, reconfigures.
            if (config == savedConfig) { return true; }
            
            http.onException = onException;
            if (!http.Link(uri.GetLeftPart(UriPartial.Authority), 10, "application/json")) { return false; }

            // Clearing first keeps a previous configuration's headers, including a bearer token,
            // from carrying over.
            http.ClearDefaultHeaders();
            http.AddAcceptHeader("application/json");
            http.AddDefaultHeader("Cache-Control", "no-cache");
            if (token.Length > 0) { http.AddBearerAuthentication(token); }

            savedPath = uri.PathAndQuery;
            savedValue = value;
            celsiusValue = celsius;
            failed = 0;
            savedConfig = config;
            polling.onException = onException;
            polling.Start(seconds);
            // Polls at once instead of waiting a full interval.
            polling.PollNow();
            return true;
        }

        private void pollTimeout()
        {
            try
            {
                if (onConsole != null) { onConsole("pollTimeout GET " + savedPath + "..."); }

                var reply = http.getString(savedPath, 1);
                // A non-200 status and an unparsable body both count as failures.
                if (http.Status != 200 || !parse(reply, savedValue, out var temp))
                {
                    pollFailed();
                    return;
                }

                // e.g. 21.5 C gives 21.5 * 9 / 5 + 32 = 70.7 F.
                if (celsiusValue) { temp = (temp * 9d) / 5d + 32d; }

                failed = 0;
                polling.Succeeded();
                onTemperature?.Invoke(Math.Round(temp, 1));
            }
            catch (Exception e)
            {
                onException?.Invoke("pollTimeout", e);
                // An exception counts as a failure as well.
                pollFailed();
            }
        }

        private void pollFailed()
        {
            if (onConsole != null) { onConsole($"pollFailed({failed + 1})"); }

            polling.Failed();
            failed++;
            // Fires only when the count equals exactly 3, so it is raised once per run of failures
            // until a success resets the counter.
            if (failed == 3) { onLost?.Invoke(); }
        }

        /// <summary>
        /// An empty name scans the whole reply for a number. Otherwise the name is a dot path using
        /// object keys and zero-based array indexes; e.g. {"data":[{"t":"21.5 C"}]} with 'data.0.t'
        /// walks object, array, object and yields 21.5.
        /// </summary>
        public static bool parse(string reply, string name, out double value)
        {
            value = 0d;
            if (string.IsNullOrWhiteSpace(reply)) { return false; }

            if (string.IsNullOrEmpty(name)) { return number(reply, out value); }

            JToken node;
            try { node = JToken.Parse(reply); }
            catch (Exception) { return false; }

            foreach (var part in name.Split('.'))
            {
                // A missing key leaves node null, which fails on the next segment or after the
                // loop.
                if (node == null) { return false; }
                if (node is JArray arr)
                {
                    if (!int.TryParse(part, out int i) || i < 0 || i >= arr.Count) { return false; }
                    node = arr[i];
                }
                else if (node is JObject obj) { node = obj[part]; }
                else { return false; }
            }

            if (node == null) { return false; }
            // Scalars are converted with the invariant culture; objects and arrays fall back to
            // their JSON text, whose first number is used.
            return number(node is JValue jv ? Convert.ToString(jv.Value, CultureInfo.InvariantCulture) : node.ToString(), out value);
        }

        private static bool number(string text, out double value)
        {
            value = 0d;
            // Takes the first optionally negative integer or decimal in the text, e.g. 'temp:
            // -3.25F' gives -3.25, and '+5' matches '5'.
            var match = Regex.Match(text ?? string.Empty, "-?\\d+(?:[.,]\\d+)?");
            return match.Success && double.TryParse(match.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
