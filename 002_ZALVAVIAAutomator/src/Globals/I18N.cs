/*
 * Keeps translated texts in memory as ResX resource sets, each keyed by scope, resource name and
 * culture, and translates i18n codes against them. Init or LoadResources read the "General" and
 * "Extensions" files for a culture from the Resources folder under Config.ConfigPath, always
 * adding the en-US set as fallback; other sets can be loaded by name, path or stream and dropped
 * again by key or scope. L10N and its variants search the sets of the requested culture first and
 * then en-US, returning the code itself when nothing matches. AddWrapper and L10NWrapper pair up:
 * the first encodes a code and its arguments as an "L10N[[code|arg|...]]" marker, the second finds
 * such markers in text and replaces each with its formatted translation. All state is static and
 * guarded by one lock object; because C# locks are reentrant, the methods can call each other
 * while holding it.
 */
using Common.Logging;
using ZALVAVIA.Automator;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Icon = System.Drawing.Icon;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    ///     Static class for handling internationalization, mainly getting and setting texts used in the forms of the
    ///     application
    /// </summary>
    public static class I18N
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(I18N)));

        private static ILog Logger => LoggerLazy.Value;

        private static readonly object Lock = new object();

        /// <summary>
        /// Dictionary key for a loaded resource set; two keys are equal when scope, name and
        /// culture match ignoring case, and a null part equals only another null.
        /// </summary>
        private class ResourceIdentifier
        {

            #region Properties

            public string Scope { get; }
            public string Name { get; }
            public string Culture { get; }
            public string FileName { get; }
            #endregion

            #region CTOR

            public ResourceIdentifier(string scope, string name, string culture)
            {
                Scope = scope;
                Name = name;
                Culture = culture;
                // For example name "General" and culture "de-DE" give
                // "ZALVAVIA.Automator.General.de-DE.resources.resx".
                FileName = "ZALVAVIA.Automator." + Name + "." + Culture + ".resources.resx";
            }

            #endregion

            #region Methods

            private bool Equals(ResourceIdentifier other)
            {
                return string.Equals(Scope, other.Scope, StringComparison.InvariantCultureIgnoreCase)
                       && string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase)
                       && string.Equals(Culture,
                           other.Culture,
                           StringComparison
                               .InvariantCultureIgnoreCase);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj.GetType() == GetType() && Equals((ResourceIdentifier)obj);
            }

            /// <summary>
            /// Hashes with the same case-insensitive comparer that Equals uses, so keys differing
            /// only in case land in the same bucket; null parts count as 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Scope != null
                        ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Scope)
                        : 0;
                    hashCode = (hashCode * 397) ^ (Name != null
                        ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name)
                        : 0);
                    hashCode = (hashCode * 397) ^ (Culture != null
                        ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Culture)
                        : 0);
                    return hashCode;
                }
            }

            #endregion

        }

        /// <summary>
        /// Culture used when a caller passes none; set by Init and ChangeResourceCulture, always in
        /// the form returned by MapLanguageToDefaultCulture.
        /// </summary>
        public static string DefaultCulture { get; set; }

        /// <summary>
        /// Null until the first load; every loader creates it on demand, but some readers
        /// (LoadAllTranslations, the purge-by-key methods, ChangeResourceCulture) expect it to
        /// exist already.
        /// </summary>
        private static Dictionary<ResourceIdentifier, ResXResourceSet> LoadedResources { get; set; }
        
        /// <summary>
        ///     Initializes the I18N class with default values, if not done previously
        /// </summary>
        /// <param name="culture">Culture to use by default, e.g. "de-DE"</param>
        public static void Init(string culture)
        {
            // Once any set is loaded, later calls return here, so the culture of the first
            // successful Init stays in force until the resources are purged or
            // ChangeResourceCulture is used.
            lock (Lock)
            {

                //Do not overwrite existing resources with the same culture
                if (LoadedResources != null && LoadedResources.Any())
                {
                    return;
                }

                // Loading reads from ConfigPath, so a default is filled in before any file access.
                if (string.IsNullOrEmpty(Config.ConfigPath))
                {
                    Config.ConfigPath = Config.GetDefaultConfigPath();
                }

                if (string.IsNullOrEmpty(culture))
                {
                    culture = "en-US";
                }

                // A two-letter language is widened to an available culture, e.g. "de" becomes
                // "de-DE" when that file exists.
                DefaultCulture = MapLanguageToDefaultCulture(culture);

                //Delete resources to make sure the langugae gets changed
                LoadedResources = null;

                // Goes through LoadResources, which maps the culture again; that second mapping
                // leaves an already full culture name unchanged.
                LoadResources(DefaultCulture);
            }

        }

        #region Loading Resources

        /// <summary>
        ///     Forces the loading of the resource files related to the GUI.
        /// </summary>
        /// <param name="culture"></param>
        public static void LoadResources(string culture)
        {
            lock (Lock)
            {

                // Each of the two sets also pulls in its en-US counterpart, so a "de-DE" call
                // normally leaves four sets loaded.
                culture = MapLanguageToDefaultCulture(culture);
                LoadCustomResources("General", culture);
                LoadCustomResources("Extensions", culture);
            }
        }

        /// <summary>
        ///     Loads *all* existing resource file translations, even if culture is not active.
        /// </summary>
        public static Dictionary<string, string> LoadAllTranslations()
        {
            lock (Lock)
            {

                // Cultures come from the "General" files only, so a culture that exists just for
                // another module is not offered.
                var allCultures = GetAvailableLocalizations();
                var newResources = new List<ResourceIdentifier>();

                foreach (var culture in allCultures.Keys)
                {
                    // Requires sets to be loaded already (e.g. by Init), since LoadedResources is
                    // enumerated directly; the new keys are collected first because loading while
                    // enumerating would change the dictionary under the loop.
                    foreach (var name in LoadedResources.Keys)
                    {
                        if (culture == name.Culture)
                        {
                            continue;
                        }

                        // Duplicate entries are harmless: LoadCustomResources returns at once for
                        // keys that are already loaded.
                        newResources.Add(new ResourceIdentifier(name.Scope, name.Name, culture));
                    }
                }

                foreach (var newResource in newResources)
                {
                    // Errors are not logged here, so a culture that lacks a file for some module
                    // is skipped without noise.
                    LoadCustomResources(newResource.Name, newResource.Culture, false, newResource.Scope);
                }

                return allCultures;
            }
        }

        /// <summary>
        ///     Clear all (if resToPurge is null) or certain (if resToPurge is not null) loaded resource(s).
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="resToPurge"></param>
        public static void PurgeResources(string culture, string resToPurge, string scope = null)
        {
            lock (Lock)
            {

                // Null clears every culture and scope; an empty string, by contrast, is treated as
                // a resource name.
                if (resToPurge == null)
                {
                    LoadedResources?.Clear();
                    return;
                }

                if (string.IsNullOrEmpty(culture))
                {
                    culture = DefaultCulture;
                }

                culture = MapLanguageToDefaultCulture(culture);

                // The key must match the scope used when loading; a set loaded with a scope is not
                // removed when scope is omitted here.
                var resourceKey = new ResourceIdentifier(scope, resToPurge, culture);
                if (LoadedResources.ContainsKey(resourceKey))
                {
                    LoadedResources.Remove(resourceKey);
                }
            }

        }

        public static bool PurgeResourcesBool(string culture, string resToPurge, string scope = null)
        {
            lock (Lock)
            {

                // Unlike PurgeResources, an empty name also clears everything and reports true.
                if (string.IsNullOrEmpty(resToPurge))
                {
                    LoadedResources?.Clear();
                    return true;
                }

                bool purgeResult = false;

                if (string.IsNullOrEmpty(culture))
                {
                    culture = DefaultCulture;
                }

                culture = MapLanguageToDefaultCulture(culture);

                var resourceKey = new ResourceIdentifier(scope, resToPurge, culture);
                if (LoadedResources.ContainsKey(resourceKey))
                {
                    // True only when a set with exactly this scope, name and mapped culture was
                    // present and removed.
                    purgeResult = LoadedResources.Remove(resourceKey);
                }

                return purgeResult;
            }
        }

        public static void PurgeResourceScope(string scope)
        {
            lock (Lock)
            {

                if (LoadedResources == null || scope == null)
                {
                    return;
                }

                // Matching is case-insensitive, and sets loaded without a scope are never removed
                // here; the keys are copied to an array before removing so the enumeration is not
                // invalidated.
                var keysToRemove = LoadedResources.Keys.Where(key => key.Scope != null && key.Scope.Equals(scope, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                foreach (var key in keysToRemove)
                {
                    LoadedResources.Remove(key);
                }
            }
        }

        public static bool LoadCustomResourceFromStream(string resName, Stream resStream, string culture = null, bool forceReload = true, string scope = null)
        {
            lock (Lock)
            {
                try
                {
                    if (LoadedResources == null)
                    {
                        LoadedResources = new Dictionary<ResourceIdentifier, ResXResourceSet>();
                    }

                    if (string.IsNullOrEmpty(culture))
                    {
                        culture = DefaultCulture;
                    }

                    culture = MapLanguageToDefaultCulture(culture);
                    // Rewinds the stream so a stream that was already read or written is parsed
                    // from its start; streams that cannot seek fail here and land in the catch.
                    resStream.Position = 0;

                    var resourceKey = new ResourceIdentifier(scope, resName, culture);
                    // forceReload defaults to true, replacing any set under the same key; false
                    // keeps the existing set and still reports success.
                    if (!forceReload && LoadedResources.ContainsKey(resourceKey))
                    {
                        return true;
                    }

                    // No en-US fallback is loaded for sets read from a stream, unlike the
                    // file-based loaders.
                    LoadedResources[resourceKey] = new ResXResourceSet(resStream);
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error reading resx from stream: {0}", resName), ex);
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Uses DefaultCulture, which is null before Init has run.
        /// </summary>
        public static void LoadCustomResources(string resName, bool logErrors = true, string scope = null)
        {
            LoadCustomResources(resName, DefaultCulture, logErrors, scope);
        }

        public static void LoadCustomResources(string resName, string culture, bool logErrors = true, string scope = null)
        {
            LoadCustomResources(resName, culture, null, logErrors, scope);
        }

        /// <summary>
        /// The key is built from the mapped culture, so "de" and "de-DE" resolve to the same entry
        /// once the "de-DE" file exists.
        /// </summary>
        public static void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            lock (Lock)
            {

                try
                {
                    culture = MapLanguageToDefaultCulture(culture);

                    //Default resource for this module
                    //Skip loading a resource, if it has been loaded already
                    var resourceKey = new ResourceIdentifier(scope, resName, culture);

                    if (LoadedResources == null)
                    {
                        LoadedResources = new Dictionary<ResourceIdentifier, ResXResourceSet>();
                    }

                    // Already loaded sets are never reread from disk; purge the key first to force
                    // a reload.
                    if (LoadedResources.ContainsKey(resourceKey))
                    {
                        return;
                    }

                    string path = Path.Combine(Config.ConfigPath, "Resources");
                    if (!string.IsNullOrEmpty(resxPath))
                    {
                        path = resxPath;
                    }

                    //Load culture-specific resource set according to filename, if possible
                    if (File.Exists(Path.Combine(path, resourceKey.FileName)))
                    {
                        // The recursive call below loads the en-US file from the same folder; it
                        // stops after one level because its culture is en-US.
                        LoadedResources[resourceKey] = new ResXResourceSet(Path.Combine(path, resourceKey.FileName));

                        //Always, also load English resource, needed for fallback for missing translations
                        if (!"en-US".Equals(culture))
                        {
                            LoadCustomResources(resName, "en-US", path, logErrors, scope);
                        }
                    }
                    else
                    {
                        //Load default language (en-US) for fallback when default culture file does not exist
                        var enKey = new ResourceIdentifier(scope, resName, "en-US");
                        // Only the en-US key is filled when the requested file is missing, so the
                        // requested key stays absent and each later call for it checks the disk
                        // again.
                        LoadedResources[enKey] = new ResXResourceSet(Path.Combine(path, enKey.FileName));
                    }
                }
                catch (Exception ex)
                {
                    // Errors are swallowed either way; callers learn nothing about the failure
                    // from this method.
                    if (logErrors)
                    {
                        Logger.Error("Error loading resource file!", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loads like LoadCustomResources but reports whether the requested key ended up loaded.
        /// </summary>
        public static bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            lock (Lock)
            {

                bool loadingSuccess = false;

                try
                {
                    culture = MapLanguageToDefaultCulture(culture);

                    // Default resource for this module
                    // Skip loading a resource, if it has been loaded already
                    var resourceKey = new ResourceIdentifier(scope, resName, culture);

                    if (LoadedResources == null)
                    {
                        LoadedResources = new Dictionary<ResourceIdentifier, ResXResourceSet>();
                    }

                    if (LoadedResources.ContainsKey(resourceKey))
                    {
                        return true;
                    }

                    string path = Path.Combine(Config.ConfigPath, "Resources");
                    if (!string.IsNullOrEmpty(resxPath))
                    {
                        path = resxPath;
                    }

                    // Load culture-specific resource set according to filename, if possible
                    if (File.Exists(Path.Combine(path, resourceKey.FileName)))
                    {
                        LoadedResources[resourceKey] = new ResXResourceSet(Path.Combine(path, resourceKey.FileName));

                        // Always, also load English resource, needed for fallback for missing translations
                        if (!"en-US".Equals(culture))
                        {
                            LoadCustomResources(resName, "en-US", path, logErrors, scope);
                        }
                    }
                    else
                    {
                        // Load default language (en-US) for fallback when default culture file does not exist
                        var enKey = new ResourceIdentifier(scope, resName, "en-US");
                        LoadedResources[enKey] = new ResXResourceSet(Path.Combine(path, enKey.FileName));
                    }

                    // Checks the requested key, not the en-US fallback: asking for "fr-FR" without
                    // its file loads en-US yet returns false.
                    loadingSuccess = LoadedResources.ContainsKey(resourceKey);
                }
                catch (Exception ex)
                {
                    if (logErrors)
                    {
                        Logger.Error("Error loading resource file!", ex);
                    }
                }

                return loadingSuccess;
            }
        }

        #endregion Loading Resources

        #region Exceptions

        #region Setting default culture and making language resources available by culture name for L10N

        /// <summary>
        ///     Replaces the culture for new pages
        /// </summary>
        public static void ChangeResourceCulture(string newCulture)
        {
            lock (Lock)
            {

                // Makes sure resources exist; when sets are already loaded this call returns at
                // once and changes nothing.
                Init(null);
                if (string.IsNullOrEmpty(newCulture))
                {
                    return;
                }

                // Compared before mapping, so "de" versus a current "de-DE" still goes on, reloads
                // nothing new and sets DefaultCulture to the mapped value.
                if (newCulture.Equals(DefaultCulture))
                {
                    return;
                }

                newCulture = MapLanguageToDefaultCulture(newCulture);

                // Only sets in the current default culture are switched; the array copy avoids
                // changing the dictionary while it is enumerated, and the old sets stay loaded
                // alongside the new ones.
                var keysToReplace = LoadedResources.Keys.Where(k => k.Culture == DefaultCulture).ToArray();

                foreach (var key in keysToReplace)
                {
                    LoadCustomResources(key.Name, newCulture, true, key.Scope);
                }

                // Updated last so that the selection above still sees the previous default
                // culture.
                DefaultCulture = newCulture;
            }
        }

        #endregion

        #region Using Language resource for L10N

        /// <summary>
        ///     Applies Translation to a certain string
        /// </summary>
        /// <param name="i18nCode">Raw i18n code to be translated.</param>
        /// <returns>Translated code.</returns>
        public static string L10N(this string i18nCode)
        {
            return L10N(i18nCode, DefaultCulture);
        }

        public static string L10NEx(this string i18nCode, string defaultTranslation)
        {
            string translated = L10N(i18nCode, DefaultCulture);
            // A result equal to the code means no translation was found; only then, and only if a
            // default text is given, is that default returned.
            if (!translated.Equals(i18nCode) || string.IsNullOrEmpty(defaultTranslation))
            {
                return translated;
            }
            return defaultTranslation;
        }

        /// <summary>
        ///     Applies Translation to a certain string
        /// </summary>
        /// <param name="i18nCode">Raw i18n code to be translated.</param>
        /// <param name="culture">Culture for translation context.</param>
        /// <returns>Translated code.</returns>
        public static string L10N(string i18nCode, string culture)
        {
            lock (Lock)
            {

                // Null stays null; any other code that finds no translation, or throws while
                // searching, is returned unchanged.
                if (i18nCode == null)
                {
                    return null;
                }

                culture = MapLanguageToDefaultCulture(culture);

                try
                {
                    string custom = TryCustomLocalizations(i18nCode, culture);
                    // Only found translations are passed through XmlHelper.RestoreNonXmlChars; the
                    // untranslated code is returned as is.
                    return custom != null ? XmlHelper.RestoreNonXmlChars(custom) : i18nCode;
                }
                catch
                {
                    return i18nCode;
                }
            }
        }

        /// <summary>
        /// Same as L10N, but only sets whose resource name starts with context are searched, e.g.
        /// context "Ext" limits the search to "Extensions".
        /// </summary>
        public static string L10NwithContext(string i18nCode, string culture, string context)
        {
            lock (Lock)
            {

                if (i18nCode == null)
                {
                    return null;
                }

                culture = MapLanguageToDefaultCulture(culture);

                try
                {
                    string custom = TryCustomLocalizations(i18nCode, culture, context);
                    return custom != null ? XmlHelper.RestoreNonXmlChars(custom) : i18nCode;
                }
                catch
                {
                    return i18nCode;
                }
            }
        }

        /// <summary>
        /// Resolves every "L10N[[code|arg|...]]" marker, e.g. "Hi L10N[[i18n_x|Bob]]" with
        /// translation "Hello {0}" becomes "Hi Hello Bob". Markers are taken from the last one
        /// backwards, so a marker nested inside another is resolved before the one that contains
        /// it.
        /// </summary>
        public static string L10NWrapper(string wrappedI18NCode)
        {
            if (string.IsNullOrEmpty(wrappedI18NCode))
            {
                return wrappedI18NCode;
            }

            var result = wrappedI18NCode;

            try
            {
                // "L10N[[" is found ignoring case; the closing "]]" below is the first one after
                // it.
                var startSearchIndex = result.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);

                while (startSearchIndex >= 0)
                {

                    var wrapperString = result;
                    wrapperString = wrapperString.Substring(startSearchIndex + 6);
                    wrapperString = wrapperString.Substring(0, wrapperString.IndexOf("]]", StringComparison.Ordinal));

                    string wrapperStringWithoutL10N = wrapperString;

                    // The first part is the code, the rest are format arguments, e.g.
                    // "i18n_x|{def}Hi {0}|Bob" gives code "i18n_x", default text "Hi {0}" and
                    // arguments ["Bob"].
                    var parameters = wrapperString.Split('|');
                    var fillParameters = parameters.Skip(1).ToArray();

                    // Get fallback parameter from wrapped I18N code
                    var defaultTranslation = parameters[0];
                    // A "{def}" prefix on the first argument marks a default text and is removed
                    // from the arguments; without it the code itself serves as the default.
                    if (fillParameters.FirstOrDefault()?.StartsWith("{def}") == true)
                    {
                        defaultTranslation = fillParameters.First().Substring(5);
                        fillParameters = fillParameters.Skip(1).ToArray();
                    }

                    // Translation runs in DefaultCulture, not in a culture carried by the marker.
                    string translation = L10NEx(parameters[0], defaultTranslation);

                    // Because the culture is passed in by wrapper string, we must ensure that no indicies are doubled (in case parameters already contain indicies)
                    var regex = new Regex("\\{\\{(?>\\{\\{(?<c>)|[^{}]+|\\}\\}(?<-c>))*(?(c)(?!))\\}\\}|" + // remove indicies with nested '{}' characters
                        @"\[mod_param:.*?\]|" + // remove indicies within mod_params
                        @"\[mod_param_lc:.*?\]"); // remove indicies within mod_param_lc params

                    // Remove it
                    var index = 0;
                    // Each "{{...}}" block or mod_param segment in the translation becomes the
                    // next unused placeholder, so string.Format does not collapse "{{" and "}}"
                    // into braces. For "Hi {0}, {{user}}" index 0 is taken, giving "Hi {0}, {1}";
                    // AddWrapper appended "{{user}}" as that argument, so formatting with ["Bob",
                    // "{{user}}"] yields "Hi Bob, {{user}}".
                    foreach (Match match in regex.Matches(translation))
                    {
                        // use new indicies
                        while (translation.Contains($"{{{index}}}"))
                        {
                            index++;
                        }

                        translation = translation.Replace(match.Value, $"{{{index++}}}");
                    }

                    wrapperString = string.Format(translation, fillParameters.ToArray());

                    // Removes the marker plus its 8 bracket characters ("L10N[[" is 6, "]]" is 2)
                    // and inserts the formatted text at the same position, then searches the
                    // rewritten string again.
                    result = result.Remove(startSearchIndex, wrapperStringWithoutL10N.Length + 8).Insert(startSearchIndex, wrapperString);
                    startSearchIndex = result.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                // On any error the text rewritten so far is returned, so markers before the
                // failing one are left in place.
                Logger.Error(handler => handler("Error localizing string:{0}", wrappedI18NCode), ex);
            }

            return result;
        }

        /// <summary>
        /// Searches the loaded sets of one culture, restricted to names starting with context
        /// (empty matches all), and returns the first case-insensitive match in dictionary order.
        /// If none matches and the culture is not en-US, the search repeats once in en-US; a final
        /// miss returns null. For example a "de-DE" miss is retried in en-US before null is
        /// returned.
        /// </summary>
        private static string TryCustomLocalizations(string i18nCode, string culture, string context = "")
        {
            if (LoadedResources == null)
            {
                return null;
            }

            if (i18nCode == null)
            {
                return null;
            }

            culture = MapLanguageToDefaultCulture(culture);
            context = context ?? "";

            foreach (var item in LoadedResources.Keys.Where(k => k.Culture == culture && k.Name.StartsWith(context)))
            {
                string translation = null;
                try
                {
                    // A set that fails to read is skipped and the search goes on with the next
                    // one.
                    translation = LoadedResources[item].GetString(i18nCode, true);
                }
                catch
                {
                }

                if (translation != null && translation.Equals(i18nCode))
                {
                    culture = null;
                }

                if (translation != null)
                {
                    return translation;
                }
            }

            culture = culture ?? "";

            return !culture.Equals("en-US") ? TryCustomLocalizations(i18nCode, "en-US", context) : null;
        }

        /// <summary>
        ///     Automatically applies special context (derived from the type of the parameter) when using
        ///     I18N.L10N(IWorkflowController wfc)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string L10N<T>(T t)
        {
            // The code is built from the object's type, e.g. a workflow activity gives
            // "i18n_rule_<GUID>_shorttext"; an unsupported type gives "", which translates to "".
            return L10N(GetI18N(t));
        }

        /// <summary>
        ///     Applys a fallback-string, iff the normal result contains "i18n..."-substrings
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="fallbackText"></param>
        /// <returns></returns>
        public static string L10N<T>(this T t, string fallbackText)
        {
            var result = L10N(GetI18N(t));

            // Falls back when nothing was translated or when the result still looks like a code,
            // e.g. a translation that itself begins with "i18n"; an empty fallback keeps the
            // result.
            if (result.Equals(GetI18N(t)) || result.StartsWith("i18n", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!String.IsNullOrEmpty(fallbackText))
                {
                    return fallbackText;
                }
            }

            return result;
        }
        /// <summary>
        ///     returns i18N-Code for an T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="shortText">True -> shortText ; False -> itemName</param>
        /// <returns></returns>
        public static string GetI18N<T>(T t, bool shortText = true)
        {
            // Activities are tested first, so an activity that also implements
            // IWorkflowCompositeItem gets the activity code.
            if (t is IWorkflowActivity && shortText)
            {
                return $"i18n_rule_{((IWorkflowActivity)t).GUID}_shorttext";
            }

            if (t is IWorkflowActivity && !shortText)
            {
                return $"i18n_item_{((IWorkflowActivity)t).GUID}_name";
            }

            if (t is IWorkflowCompositeItem)
            {
                // Composite items are read through IWorkflowItem, so a type implementing the first
                // interface but not the second fails the cast.
                return $"i18n_item_{((IWorkflowItem)t).GUID}_name";
            }

            if (t is ActionParam)
            {
                // The extra object cast is needed because C# cannot cast an unconstrained type
                // parameter straight to a class.
                return $"i18n_extension_{((ActionParam)(object)t).MethodMetaId}_param__{((ActionParam)(object)t).Name}";
            }

            return "";
        }

        #endregion Using Language resource for L10N

        /// <summary>
        /// Maps culture name to display name for every resource file of the module; a missing
        /// Resources folder gives an empty result instead of an error.
        /// </summary>
        public static Dictionary<string, string> GetAvailableLocalizations(string moduleName = "")
        {
            if (string.IsNullOrEmpty(moduleName))
            {
                moduleName = "General";
            }

            var di = new DirectoryInfo(Path.Combine(Config.ConfigPath, "Resources"));

            // The wildcard sits directly after the module name, so the listing depends on how file
            // names continue after it.
            var files = di.Exists ? di.GetFiles("ZALVAVIA.Automator." + moduleName + "*.resources.resx") : Array.Empty<FileInfo>();

            string cultureShortcode;
            var availableLocalizations = new Dictionary<string, string>();
            foreach (var file in files)
            {

                // The part after "ZALVAVIA.Automator.<module>." is the culture, e.g. "de-DE" from
                // "ZALVAVIA.Automator.General.de-DE.resources.resx".
                cultureShortcode = file.Name.Substring(("ZALVAVIA.Automator." + moduleName + ".").Length);
                cultureShortcode = cultureShortcode.Replace(".resources.resx", "");

                // The display name follows the culture settings of the running process.
                availableLocalizations.Add(cultureShortcode, System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(cultureShortcode).DisplayName);
            }

            return availableLocalizations;
        }

        /// <summary>
        /// Reads the Resources folder on every two-letter call and returns the first "General"
        /// culture starting with those letters in file-listing order, e.g. "de" becomes "de-DE";
        /// without a match, and for null or longer values, the input is returned unchanged.
        /// </summary>
        public static string MapLanguageToDefaultCulture(string lang)
        {
            if (lang != null && lang.Length == 2)
            {
                var loadedLocalizations = GetAvailableLocalizations();

                foreach (var culture in loadedLocalizations)
                {
                    if (culture.Key.StartsWith(lang))
                    {
                        return culture.Key;
                    }
                }

            }

            return lang;
        }

        /// <summary>
        /// Builds the marker that L10NWrapper resolves later: caller arguments first, then each
        /// "{{...}}" block or mod_param segment of the current translation in order of appearance.
        /// For "i18n_x".AddWrapper("Bob") with translation "Hi {0}, {{user}}" the result is
        /// "L10N[[i18n_x|Bob|{{user}}]]". The regex must stay the same as in L10NWrapper, or the
        /// appended arguments no longer line up with the placeholders made there.
        /// </summary>
        public static string AddWrapper(this string i18NCode, params string[] parameters)
        {
            var translation = L10N(i18NCode);
            var regex = new Regex("\\{\\{(?>\\{\\{(?<c>)|[^{}]+|\\}\\}(?<-c>))*(?(c)(?!))\\}\\}|" + // remove indicies with nested '{}' characters
                        @"\[mod_param:.*?\]|" + // remove indicies within mod_params
                        @"\[mod_param_lc:.*?\]"); // remove indicies within mod_param_lc params

            var paramList = parameters.ToList();
            foreach (Match match in regex.Matches(translation))
            {
                paramList.Add(match.Value);
            }

            var para = string.Empty;
            if (paramList.Any())
            {
                para = "|" + string.Join("|", paramList);
            }

            return "L10N[[" + i18NCode + para + "]]";
        }

        public static string AddWrapperWithDefault(this string i18NCode, string defaultTranslation, params string[] parameters)
        {
            // The default text becomes the first argument with a "{def}" prefix, which L10NWrapper
            // strips and uses when the code has no translation.
            return AddWrapper(i18NCode, parameters.Prepend($"{{def}}{defaultTranslation}").ToArray());
        }

        #endregion Exceptions


    }
}
