using System.Linq;
using System.Text;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// UrlHelper static class.
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// Combines the specified segments.
        /// </summary>
        /// <param name="startingSlash">if set to <c>true</c> [starting slash].</param>
        /// <param name="trailingSlash">if set to <c>true</c> [trailing slash].</param>
        /// <param name="segments">The segments.</param>
        /// <returns></returns>
        public static string Combine(bool startingSlash, bool trailingSlash, params string[] segments)
        {
            var stringBuilder = new StringBuilder();
            // With both flags set and no segments the result is "//".
            if (startingSlash)
                stringBuilder.Append("/");
            // Null and empty segments are skipped and slashes are trimmed from both ends of each
            // segment, so ("a/", "/b") joins as "a/b" without doubled slashes.
            stringBuilder.Append(string.Join("/", segments.Where((segment) => !string.IsNullOrEmpty(segment)).Select((segment) => segment.Trim(new char[] { '/'}))));
            if (trailingSlash)
                stringBuilder.Append("/");
            return stringBuilder.ToString();
        }
    }
}
