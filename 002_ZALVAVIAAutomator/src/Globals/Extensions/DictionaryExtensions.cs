namespace ZALVAVIA.Automator.Globals.Extensions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary extensions
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// If a key is present in a dictionary and it has no value it is by definition a flag
        /// and will be passed to <paramref name="setValueAction"/>
        /// </summary>
        /// <param name="args">Dictionary with potential key</param>
        /// <param name="key">Key to check</param>
        /// <param name="setValueAction">Action to pass flag to</param>
        public static void SetValueIfFlagIsInDictionary(this Dictionary<string, string> args, string key, Action<bool> setValueAction)
        {
            // The action runs only when the key is present. An absent key leaves the target
            // unchanged.
            var boolFromString = args.GetFlagIfPresent(key);
            if (boolFromString.HasValue)
            {
                setValueAction(boolFromString.Value);
            }
        }

        /// <summary>
        /// Tries to parse the key in the dictionary.
        /// If the key is not present, null is returned. If the key is present but has no value it is a flag and true is returned.
        /// If the key is present and has a value the value is parsed with <see cref="Misc.BoolFromString"/>.
        /// </summary>
        /// <param name="args">Dictionary with potential key</param>
        /// <param name="key">Key to check</param>
        /// <returns>The parsed value or null</returns>
        public static bool? GetFlagIfPresent(this Dictionary<string, string> args, string key)
        {
            if (!args.ContainsKey(key))
            {
                return null;
            }

            var value = args[key];
            // A null or empty value counts as true, so a bare "/verbose" parsed to "" yields true.
            // Any other value goes through Misc.BoolFromString. Lookup uses the dictionary's
            // comparer, which is case-sensitive for dictionaries from ParseCommandLineArgs.
            return string.IsNullOrEmpty(value) || Misc.BoolFromString(value);
        }
    }
}
