using System.Collections.Generic;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Claim types of Zalvavia tokens, kept as they are in the JWT.
    /// </summary>
    public static class JwtMapping
    {
        /// <summary>
        /// Empty: inbound claim types are not renamed.
        /// </summary>
        public static IDictionary<string, string> InboundClaimMap => new Dictionary<string, string>();

        /// <summary>
        /// The JWT's registered time, issuer and audience claims are left out of the identity.
        /// </summary>
        public static ISet<string> InboundClaimFilter => new HashSet<string> { "nbf", "exp", "iat", "iss", "aud" };
    }
}
