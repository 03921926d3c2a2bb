// Stand-in for the Microsoft.Owin request context types (package not served).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; set; }

        Uri Uri { get; set; }

        /// <summary>
        /// Header values by name, compared case-insensitively.
        /// </summary>
        IDictionary<string, string[]> Headers { get; }

        Stream Body { get; set; }

        RequestCookieCollection Cookies { get; }

        /// <summary>
        /// The authenticated user, set by authentication middleware.
        /// </summary>
        IPrincipal User { get; set; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        IDictionary<string, string[]> Headers { get; }

        Stream Body { get; set; }
    }

    /// <summary>
    /// Holds only a request and a response, with no environment dictionary, so the Environment, Get
    /// and Set members of Katana's OwinContext are absent and nothing is shared through OWIN keys.
    /// </summary>
    public class OwinContext : IOwinContext
    {
        public OwinContext()
        {
            Request = new OwinRequest();
            Response = new OwinResponse();
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }
    }

    public class OwinRequest : IOwinRequest
    {
        /// <summary>
        /// Defaults to GET, whereas a fresh Katana OwinRequest reads the method from its empty
        /// environment and gives null.
        /// </summary>
        public string Method { get; set; } = "GET";

        public Uri Uri { get; set; }

        public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public Stream Body { get; set; }

        /// <summary>
        /// Parsed from the Cookie headers on each read.
        /// </summary>
        public RequestCookieCollection Cookies
        {
            get
            {
                var cookies = new Dictionary<string, string>(StringComparer.Ordinal);
                if (Headers.TryGetValue("Cookie", out string[] values))
                {
                    foreach (var pair in string.Join(";", values).Split(';'))
                    {
                        var separator = pair.IndexOf('=');
                        if (separator > 0)
                        {
                            cookies[pair.Substring(0, separator).Trim()] = Uri.UnescapeDataString(pair.Substring(separator + 1).Trim());
                        }
                    }
                }

                return new RequestCookieCollection(cookies);
            }
        }

        public IPrincipal User { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;

        public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public Stream Body { get; set; }
    }

    public class RequestCookieCollection
    {
        private readonly IDictionary<string, string> _store;

        public RequestCookieCollection(IDictionary<string, string> store)
        {
            _store = store;
        }

        /// <summary>
        /// The cookie value, or null when the request has no such cookie.
        /// </summary>
        public string this[string key] => _store.TryGetValue(key, out var value) ? value : null;
    }
}
