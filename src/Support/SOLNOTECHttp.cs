/*
 * A small HTTP(S) client over System.Net.Http. Link sets the base address, the timeout and the
 * media type asked for; the default headers go with every request; getString issues a GET for a
 * path, trying up to the given number of times, and leaves the reply's status code in Status
 * (0 when no reply came).
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Holds one HttpClient at a time: Link replaces it, and the header methods and getString use
    /// whichever client is current. Before a successful Link the client is null, so those methods
    /// throw.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public int Status;

        private readonly bool useCookies;
        private readonly bool allowRedirect;
        private HttpClient client = null;

        public SOLNOTECHttp(bool useCookies, bool allowRedirect)
        {
            this.useCookies = useCookies;
            this.allowRedirect = allowRedirect;
        }

        public bool Link(string baseUrl, int seconds, string mediaType)
        {
            if (onConsole != null) { onConsole($"Link('{baseUrl}', {seconds}, '{mediaType}')"); }
            try
            {
                // The new client is built in full before the old one is touched. If the base URL
                // or media type makes this throw, the previous client and its headers stay in use.
                var next = new HttpClient(new HttpClientHandler { UseCookies = useCookies, AllowAutoRedirect = allowRedirect });
                next.BaseAddress = new Uri(baseUrl);
                next.Timeout = TimeSpan.FromSeconds(seconds);
                next.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
                // Replacing the client drops every header added to the old one, so add them again
                // after each Link.
                client?.Dispose();
                client = next;
                return true;
            }
            catch (Exception e) { if (onException != null) { onException("Link", e); } }
            return false;
        }

        public void ClearDefaultHeaders() { client.DefaultRequestHeaders.Clear(); }

        public void AddAcceptHeader(string mediaType) { client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType)); }

        /// <summary>
        /// TryAddWithoutValidation accepts names and values that the typed header collections would
        /// reject. It reports a refusal by returning false, and that result is ignored here.
        /// </summary>
        public void AddDefaultHeader(string name, string value) { client.DefaultRequestHeaders.TryAddWithoutValidation(name, value); }

        public void AddBearerAuthentication(string token) { client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token); }

        public string getString(string path, int tries)
        {
            // With tries of zero or less the loop never runs: null comes back and Status keeps its
            // last value. Any reply ends the loop, including one with an error status. Only a
            // thrown exception, such as a timeout or a refused connection, moves on to the next
            // try.
            for (int i = 1; i <= tries; i++)
            {
                try
                {
                    using (var reply = client.GetAsync(path).GetAwaiter().GetResult())
                    {
                        Status = (int)reply.StatusCode;
                        if (onConsole != null) { onConsole($"getString('{path}') status {Status}"); }
                        return reply.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }
                }
                catch (Exception e)
                {
                    Status = 0;
                    if (onException != null) { onException($"getString('{path}', try {i})", e); }
                }
            }
            return null;
        }

        public void Dispose()
        {
            client?.Dispose();
            client = null;
        }
    }
}
