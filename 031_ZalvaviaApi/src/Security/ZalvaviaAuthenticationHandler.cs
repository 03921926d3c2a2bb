/*
 * Authenticates each OWIN request from a token taken from the Authorization header or, if the
 * header yields none, the zalvavia_user cookie. The token goes to the injected validator. A valid,
 * authenticated identity becomes an authentication ticket that also keeps the raw token. A missing
 * token, a failed validation or any exception gives a null ticket, which leaves the request
 * unauthenticated instead of failing it.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;

namespace Zalvavia.Api.Security
{
    public class ZalvaviaAuthenticationHandler : AuthenticationHandler<ZalvaviaAuthenticationOptions>
    {
        public ZalvaviaAuthenticationHandler(IInternalAccessTokenValidator tokenValidator)
        {
            _tokenValidator = tokenValidator;
        }

        protected override async Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            try
            {
                // Only the first Authorization header value is parsed. A value that
                // ZalvaviaAuthHeader does not accept counts as no header.
                AuthenticationHeaderValue authHeader = Request.Headers.TryGetValue("Authorization", out string[] values) 
                                                       && ZalvaviaAuthHeader.TryParse(values[0], out AuthenticationHeaderValue header)
                    ? header 
                    : null;
                // The zalvavia_user cookie is used only when no token was parsed from the header.
                string token = authHeader?.Parameter ?? Request.Cookies["zalvavia_user"];
                if (string.IsNullOrEmpty(token))
                {
                    Log.Debug("No matching authorization header or cookie found.");
                    return null;
                }
                
                var identity = _tokenValidator.Validate(token);
                // A returned identity that is not authenticated ends the same way as a failed
                // validation.
                if (identity == null || !identity.IsAuthenticated)
                {
                    Log.Debug("Validation failed.");
                    return null;
                }
                
                Log.Debug("Validation succeeded.");
                var properties = new AuthenticationProperties();
                // The raw token is kept in the ticket properties under "zalvavia" so it can be read
                // again later.
                properties.StoreTokens(new []{new AuthenticationToken
                {
                    Name = "zalvavia",
                    Value = token
                }});
                return new AuthenticationTicket(identity, properties);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the pipeline continues with the
                // request unauthenticated.
                Log.Error($"{nameof(AuthenticateCoreAsync)} failed.", ex);
                return null;
            }

        }
        
        private static readonly ILog Log = LogManager.GetLogger(typeof(ZalvaviaAuthenticationHandler));
        private readonly IInternalAccessTokenValidator _tokenValidator;
    }
}
