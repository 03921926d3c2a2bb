using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.Utils
{
    /// <summary>
    /// Replaces L10N[[tag|{def}default|arg...]] markers, nested ones included, with their
    /// translations.
    /// </summary>
    public class LocalizationHelper
    {
        public static string Localize(string i18NText, Func<string, string> localize, string defaultTranslation = null)
        {
            // Null or empty text comes back unchanged.
            if (string.IsNullOrEmpty(i18NText)) return i18NText;

            string str = i18NText;
            try
            {
                // the localization processing cannot be made via a regex as the number of arguments is not fixed

                // find the innermost L10N[[]] tag
                int lastIndexOfL10nLocalise = str.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
                // Text without markers is treated as one whole tag.
                if (lastIndexOfL10nLocalise >= 0)
                {
                    do
                    {
                        // The inner markers are resolved first, so each outer marker sees only
                        // finished text.
                        string s = str;

                        // remove leading "L10N[[" (the opening brackets should be part of the i18n tag)
                        s = s.Substring(lastIndexOfL10nLocalise + 6);

                        // remove trailing "]]" (the closing brackets should be part of the i18n tag)
                        s = s.Substring(0, s.IndexOf("]]", StringComparison.Ordinal));

                        // Kept so the whole marker can be removed: 6 for "L10N[[" plus 2 for "]]"
                        // makes the 8 used below.
                        string tag = s;

                        // split fields separated by '|' symbols, being the first one the translation tag,
                        // and optionally a default translation and argument separated by '|' symbols
                        string[] parts = s.Split('|');

                        // retrieve arguments excluding the first item (the translation tag)
                        string[] args = parts.Skip(1).ToArray();

                        // when the first argument after the translation tag starts by "{def}" then remove the "{def}" tag
                        // and set it as the default translation provided in the arguments, the rest should be considered as arguments for the translation
                        string? def = parts[0];
                        // Only the first argument can carry "{def}"; without it the tag itself is
                        // the fallback text.
                        if (args.FirstOrDefault()?.StartsWith("{def}") ?? false)
                        {
                            def = args.First().Substring(5);
                            args = args.Skip(1).ToArray();
                        }

                        // localize with the retrieved tag, translating with the default if exists and the tag is not found
                        string fit = LocalizeWithDefault(parts[0], localize, def);

                        // replace the arguments with their valid value
                        Regex r = new Regex(@"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|\[mod_param(_lc)?:.*?\]");
                        // Each {{...}} block or [mod_param...] in the translation becomes a
                        // numbered placeholder, skipping numbers the text already uses; e.g. "a
                        // {0} {{x}}" becomes "a {0} {1}".
                        int test = 0;
                        foreach (Match match in r.Matches(fit))
                        {
                            // adjust the next argument number to avoid clashes with the new translation
                            while (fit.Contains($"{{{test}}}"))
                            {
                                test++;
                            }

                            // Replace changes every copy of the match, so repeated copies share
                            // one number.
                            fit = fit.Replace(match.Value, $"{{{test++}}}");
                        }

                        // produce the final string
                        s = string.Format(fit, args);

                        // remove and insert the translated sub-portion
                        str = str.Remove(lastIndexOfL10nLocalise, tag.Length + 8).Insert(lastIndexOfL10nLocalise, s);

                        // find if there is another innermost L10N[[]] tag
                        lastIndexOfL10nLocalise = str.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
                    }
                    while (lastIndexOfL10nLocalise >= 0);
                }
                else
                {
                    str = LocalizeWithDefault(i18NText, localize, defaultTranslation);
                }
            }
            catch
            {
                // Any error, including malformed markers, returns the input unchanged rather than
                // half-translated text.
                return i18NText; // localization error, return the source text
            }

            return str;
        }

        public static string LocalizeWithDefault(string i18NTag, Func<string, string> localize, string? defaultTranslation = default)
        {
            string l10n = localize.Invoke(i18NTag);

            // The localizer signals a missing translation by returning the tag itself.
            return l10n == i18NTag
                ? (defaultTranslation ?? i18NTag) // default value: the i18n tag
                : l10n;
        }
    }
}
