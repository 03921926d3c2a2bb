using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Owin.Security;

namespace Zalvavia.Api.Security
{
    public static class AuthenticationPropertiesExtensions
    {
        /// <summary>
        /// Keeps the tokens in the properties under ".Token.&lt;name&gt;", with their names in ".TokenNames";
        /// tokens stored before are replaced.
        /// </summary>
        public static void StoreTokens(this AuthenticationProperties properties, IEnumerable<AuthenticationToken> tokens)
        {
            foreach (var key in properties.Dictionary.Keys.Where(k => k.StartsWith(".Token.", StringComparison.Ordinal)).ToArray())
            {
                properties.Dictionary.Remove(key);
            }

            var names = new List<string>();
            foreach (var token in tokens)
            {
                properties.Dictionary[".Token." + token.Name] = token.Value;
                names.Add(token.Name);
            }

            properties.Dictionary[".TokenNames"] = string.Join(";", names);
        }
    }
}
