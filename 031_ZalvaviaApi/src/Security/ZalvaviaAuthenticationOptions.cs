/*
 * Options for the ZALVAVIA authentication scheme; they carry the token validator that the
 * middleware hands to each handler.
 */
using Microsoft.Owin.Security;

namespace Zalvavia.Api.Security
{
    public class ZalvaviaAuthenticationOptions : AuthenticationOptions
    {
        public ZalvaviaAuthenticationOptions(IInternalAccessTokenValidator tokenValidator) : base("ZALVAVIA Authentication")
        {
            TokenValidator = tokenValidator;
        }

        public IInternalAccessTokenValidator TokenValidator { get;}
    }
}
