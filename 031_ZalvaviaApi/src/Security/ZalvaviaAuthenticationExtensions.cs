/*
 * Adds the authentication middleware to the OWIN pipeline with the given options; null options
 * throw ArgumentNullException.
 */
using System;
using Owin;

namespace Zalvavia.Api.Security
{
    public static class ZalvaviaAuthenticationExtensions 
    {
        public static IAppBuilder UseZalvaviaAuthentication(this IAppBuilder app, ZalvaviaAuthenticationOptions options)
        {
            app.Use<ZalvaviaAuthenticationMiddleware>(options ?? throw new ArgumentNullException(nameof(options)));
            return app;
        }
    }
}
