// Stand-in for BestHTTP's cookie jar: cookies by name, filled from Set-Cookie, sent back as one Cookie header.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BestHTTP.Cookies
{
    public static class CookieJar
    {
        /// <summary>
        /// Cookies are keyed by name alone, and Domain, Path and Secure are ignored, so every
        /// stored cookie goes with every request, unlike BestHTTP, which matches cookies by domain
        /// and path.
        /// </summary>
        private static readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();

        public static void Clear()
        {
            lock (Cookies)
            {
                Cookies.Clear();
            }
        }

        /// <summary>Stores one Set-Cookie value; Max-Age=0 or a past Expires removes the cookie.</summary>
        internal static void Set(string setCookie)
        {
            string[] parts = setCookie.Split(';');
            int eq = parts[0].IndexOf('=');
            if (eq <= 0)
            {
                return;
            }
            string name = parts[0].Substring(0, eq).Trim();
            string value = parts[0].Substring(eq + 1).Trim();
            bool expired = false;
            for (int i = 1; i < parts.Length; i++)
            {
                string attribute = parts[i].Trim();
                int maxAge;
                DateTime expires;
                if (attribute.StartsWith("max-age=", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(attribute.Substring(8), out maxAge) && maxAge <= 0)
                {
                    expired = true;
                }
                else if (attribute.StartsWith("expires=", StringComparison.OrdinalIgnoreCase)
                    && DateTime.TryParse(attribute.Substring(8), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out expires)
                    && expires < DateTime.UtcNow)
                {
                    expired = true;
                }
            }
            lock (Cookies)
            {
                if (expired)
                {
                    Cookies.Remove(name);
                }
                else
                {
                    Cookies[name] = value;
                }
            }
        }

        /// <summary>"a=1; b=2", or null when the jar is empty.</summary>
        internal static string GetHeader()
        {
            lock (Cookies)
            {
                if (Cookies.Count == 0)
                {
                    return null;
                }
                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, string> cookie in Cookies)
                {
                    pairs.Add(cookie.Key + "=" + cookie.Value);
                }
                return string.Join("; ", pairs);
            }
        }
    }
}
