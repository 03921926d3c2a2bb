using System;
using System.Net.Http.Headers;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// The Authorization header value "Zalvavia &lt;token&gt;" that services send each other.
    /// </summary>
    public class ZalvaviaAuthHeader
    {
        public const string Scheme = "Zalvavia";

        public ZalvaviaAuthHeader(string token)
        {
            Token = token;
        }

        public string Token { get; }

        public override string ToString() => $"{Scheme} {Token}";

        /// <summary>
        /// True for a header of the Zalvavia scheme (any case) with a token.
        /// </summary>
        public static bool TryParse(string value, out AuthenticationHeaderValue header)
        {
            if (AuthenticationHeaderValue.TryParse(value, out header)
                && string.Equals(header.Scheme, Scheme, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(header.Parameter))
            {
                return true;
            }

            header = null;
            return false;
        }
    }
}
