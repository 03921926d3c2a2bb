// Stand-in for System.Net.Http.OwinHttpRequestMessageExtensions (Microsoft.AspNet.WebApi.Owin, not served).
using Microsoft.Owin;

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        /// <summary>
        /// The key under which an OWIN host puts its context into the request properties.
        /// </summary>
        public const string OwinContextKey = "MS_OwinContext";

        /// <summary>
        /// The OWIN context of a request, or null when the request did not come through an OWIN host.
        /// </summary>
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            return request.Properties.TryGetValue(OwinContextKey, out object context) ? context as IOwinContext : null;
        }
    }
}
