// Stand-in for the BestHTTP plugin: real HTTP through one HttpClient, only to the server named by GAME_SERVER_URL.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BestHTTP.Cookies;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only Get and Post exist in this stub, where BestHTTP's HTTPMethods also has Head, Put,
    /// Delete, Patch and other verbs.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post,
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// Every request goes to the scheme/host/port of the env var GAME_SERVER_URL (a loopback address)
    /// with its own path and query; when it is unset the request fails with a null response and no
    /// network. The callback runs on the frame loop.
    /// </summary>
    public class HTTPRequest
    {
        /// <summary>
        /// Redirects are not followed here, so a 3xx reply reaches the callback as it is, while
        /// BestHTTP follows redirects by default.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            UseCookies = false,
            UseProxy = false,
            AllowAutoRedirect = false,
        })
        {
            Timeout = TimeSpan.FromSeconds(20),
        };

        private readonly OnRequestFinishedDelegate callback;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HTTPRequest(string url, OnRequestFinishedDelegate callback)
            : this(new Uri(url), HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = method;
            this.callback = callback;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; private set; }

        public byte[] RawData { get; set; }

        public void SetHeader(string name, string value)
        {
            headers[name] = value;
        }

        public HTTPRequest Send()
        {
            Debug.Log("[HTTP] " + (MethodType == HTTPMethods.Post ? "POST " : "GET ") + Uri.AbsolutePath);
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            Engine.BeginPending();
            var generation = Engine.Generation;
            Task.Run(() => Run(server, generation));
            return this;
        }

        private async Task Run(string server, int generation)
        {
            HTTPResponse response = null;
            Exception error = null;
            try
            {
                response = await Fetch(server);
            }
            catch (Exception e)
            {
                // The failure is only logged. BestHTTP also records the exception and an error
                // state on the request, but this stub keeps neither, so the callback sees just a
                // null response.
                error = e;
            }
            Engine.Post(() =>
            {
                // A reply to a request of an earlier run of the host (before Engine.Reset) is dropped.
                if (generation != Engine.Generation)
                    return;
                Engine.EndPending();
                if (error != null)
                {
                    Debug.LogWarning("[HTTP] " + Uri.AbsolutePath + " failed: " + error.Message);
                }
                if (callback != null)
                {
                    callback(this, response);
                }
            });
        }

        private async Task<HTTPResponse> Fetch(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("GAME_SERVER_URL is not set, no request leaves the process");
            }
            Uri serverUri = new Uri(server);
            if (!serverUri.IsLoopback)
            {
                throw new InvalidOperationException("GAME_SERVER_URL must be a loopback address");
            }
            Uri target = new UriBuilder(Uri) { Scheme = serverUri.Scheme, Host = serverUri.Host, Port = serverUri.Port }.Uri;
            using (HttpRequestMessage message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, target))
            {
                string contentType = null;
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = header.Value;
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                string cookies = CookieJar.GetHeader();
                if (cookies != null && !headers.ContainsKey("Cookie"))
                {
                    message.Headers.TryAddWithoutValidation("Cookie", cookies);
                }
                if (RawData != null || MethodType == HTTPMethods.Post)
                {
                    message.Content = new ByteArrayContent(RawData ?? new byte[0]);
                    if (contentType != null)
                    {
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                }
                using (HttpResponseMessage reply = await Client.SendAsync(message))
                {
                    IEnumerable<string> setCookies;
                    if (reply.Headers.TryGetValues("Set-Cookie", out setCookies))
                    {
                        foreach (string setCookie in setCookies)
                        {
                            CookieJar.Set(setCookie);
                        }
                    }
                    return new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync());
                }
            }
        }
    }

    public class HTTPResponse
    {
        private string text;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; private set; }

        public byte[] Data { get; private set; }

        public string DataAsText
        {
            get
            {
                if (text == null && Data != null)
                {
                    text = Encoding.UTF8.GetString(Data);
                }
                return text;
            }
        }
    }
}
