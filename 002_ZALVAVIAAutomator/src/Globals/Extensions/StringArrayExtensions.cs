namespace ZALVAVIA.Automator.Globals.Extensions
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Utility extensions for String[]
    /// </summary>
    public static class StringArrayExtensions
    {
        /// <summary>
        /// Convert an array of strings into a dictionary of string pairs.
        /// </summary>
        /// <param name="args">String array containing the command line arguments.</param>
        /// <returns>A dictionary of string pairs, containing the command line arguments.</returns>
        public static Dictionary<string, string> ParseCommandLineArgs(this string[] args)
        {
            var arguments = new Dictionary<string, string>();

            foreach (string Parameter in args)
            {
                // "=" is tried before ":", so "/a=b:c" gives key "a" and value "b:c". A bare
                // flag's value group is unmatched and yields "". Arguments that do not match are
                // dropped, a repeated name keeps its last value, and the leading slash is removed
                // from the key.
                var RegularExpressionMatch = Regex.Match(Parameter, "(?<argname>/[\\w-#\\!]+)=(?<argvalue>.+)|(?<argname>/[\\w-#\\!]+):(?<argvalue>.+)|(?<argname>/[\\w-#\\!]+)");
                // First find out the type of parameter and split it into name and value, if necessary
                if (RegularExpressionMatch.Success)
                {
                    // Value found (flag or option)
                    arguments[RegularExpressionMatch.Groups["argname"].Value.Substring(1)] = RegularExpressionMatch.Groups["argvalue"]?.Value != null ? RegularExpressionMatch.Groups["argvalue"].Value : "";
                }
            }

            return arguments;
        }
    }
}
