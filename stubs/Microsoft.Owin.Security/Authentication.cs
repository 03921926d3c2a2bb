// Stand-in for the Microsoft.Owin.Security types (package not served).
using System.Collections.Generic;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Only AuthenticationType is kept; the real options also carry AuthenticationMode and
    /// Description.
    /// </summary>
    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; set; }
    }

    public class AuthenticationProperties
    {
        public IDictionary<string, string> Dictionary { get; } = new Dictionary<string, string>();
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }

        public AuthenticationProperties Properties { get; }
    }
}
