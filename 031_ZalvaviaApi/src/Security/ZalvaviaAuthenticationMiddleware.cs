using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// OWIN middleware for creating a ZALVAVIA user identity from a token in the authorization header or a ZALVAVIA cookie.
    /// </summary>
    public class ZalvaviaAuthenticationMiddleware : AuthenticationMiddleware<ZalvaviaAuthenticationOptions>
    {
        public ZalvaviaAuthenticationMiddleware(OwinMiddleware next, ZalvaviaAuthenticationOptions options) 
            : base(next, options)
        {
        }

        /// <summary>
        /// OWIN calls this once per request. All handlers share the single validator held by the
        /// options, and with it its caches.
        /// </summary>
        protected override AuthenticationHandler<ZalvaviaAuthenticationOptions> CreateHandler()
        {
            return new ZalvaviaAuthenticationHandler(Options.TokenValidator);
        }
    }
}
