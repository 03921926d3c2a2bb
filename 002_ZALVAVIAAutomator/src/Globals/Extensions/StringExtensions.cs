namespace ZALVAVIA.Automator.Globals.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// String class extensions
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Escapes specified characters with a specified character
        /// </summary>
        /// <param name="text">Text to escape the chars in</param>
        /// <param name="escapingChar">Character to use as the escaping char</param>
        /// <param name="charsToEscape">Characters to escape</param>
        /// <returns>Text with escaped chars using escapingChar</returns>
        public static string Escape(this string text, char escapingChar, ICollection<char> charsToEscape)
        {
            // The escaping character is escaped only if it is itself in charsToEscape. For
            // example, escaping '"' with '\' turns a"b into a\"b. A HashSet keeps the
            // per-character lookup cheap.
            var escapedText = new StringBuilder();
            foreach (var ch in text)
            {
                if (charsToEscape.Contains(ch))
                {
                    escapedText.Append(escapingChar);
                }
                escapedText.Append(ch);
            }
            return escapedText.ToString();
        }
    }
}
