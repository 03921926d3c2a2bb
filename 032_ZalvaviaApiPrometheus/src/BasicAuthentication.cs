/*
 * Checks an HTTP Basic credential parameter against an expected user and password. Validate
 * decodes the Base64 text with each encoding from a lazily built list and hands the result to
 * ValidateCore, returning true at the first match. The list holds ISO-8859-1 first, when the
 * platform supports it, and then UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalvavia.Api.Prometheus
{
    public static class BasicAuthentication
    {
        public const string Scheme = "Basic";

        public static bool Validate(string parameter, string user, string pwd)
        {
            if (parameter == null) throw new ArgumentNullException("parameter");
            if (user == null) throw new ArgumentNullException("user");
            if (pwd == null) throw new ArgumentNullException("pwd");

            // A parameter that is not valid Base64 throws on every pass and is caught, so Validate
            // returns false instead of throwing.
            foreach (var encoding in EncodingsLazy.Value)
            {
                try
                {
                    if (ValidateCore(encoding.GetString(Convert.FromBase64String(parameter)), user, pwd)) return true;
                }
                catch
                {
                    // failure due to unexcepted encoding
                }
            }

            return false;
        }

        private static bool ValidateCore(string decodedParam, string user, string pwd)
        {
            if (decodedParam == null) return false;

            // Splitting at the first colon lets the password contain colons: "admin:a:b" gives
            // user "admin" and password "a:b". The user comparison ignores case and the password
            // comparison is exact.
            var separatorIndex = decodedParam.IndexOf(':');
            if (separatorIndex < 0) return false;

            var foundUser = decodedParam.Substring(0, separatorIndex);
            var foundPwd = decodedParam.Substring(separatorIndex + 1);
            return user.Equals(foundUser, StringComparison.InvariantCultureIgnoreCase) && pwd.Equals(foundPwd);
        }

        private static readonly Lazy<List<Encoding>> EncodingsLazy = new Lazy<List<Encoding>>(GetEncodings);

        private static List<Encoding> GetEncodings()
        {
            var list = new List<Encoding>();
            try
            {
                list.Add(Encoding.GetEncoding("iso-8859-1"));
            }
            catch
            {
                // failure due to iso-8859-1 is not supported by current framework.
            }
            list.Add(Encoding.UTF8);
            return list;
        }
    }
}
