using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.LocalizationContract;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Runtime ("r_") variables of one engine, shared by the workflow items and the extensions.
    /// Keys are case-insensitive.
    /// </summary>
    public class WorkflowRuntimeData : IWorkflowRuntimeData
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowRuntimeData>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Progress of the main workflow: item GUID, percent, text, detail.
        /// </summary>
        public Action<string, double, string, string> ProgressMain;

        /// <summary>
        /// Progress of a step: value, time prefix, text, maximum.
        /// </summary>
        public Action<double, string, string, double> ProgressAnchor;

        public WorkflowRuntimeData(EngineContainer container)
        {
            Container = container;
            Settings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            ThisLock = new object();
            Localization = new StaticClassBasedLocalization();
        }

        public EngineContainer Container { get; private set; }

        public Dictionary<string, object> Settings { get; private set; }

        public IReportingExtension Reporting { get; set; }

        public object ThisLock { get; set; }

        public ILocalization Localization { get; set; }

        public void Set<T>(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                return;

            lock (ThisLock)
                Settings[key] = value;
        }

        /// <summary>
        /// A missing key gives the type's default value (callers test for null or empty).
        /// </summary>
        public T Get<T>(string key)
        {
            return Get<T>(key, default(T));
        }

        /// <summary>
        /// A missing key, or a value that does not convert to T, gives the default value.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            lock (ThisLock)
            {
                if (string.IsNullOrEmpty(key) || !Settings.ContainsKey(key))
                    return defaultValue;
                try
                {
                    return Convert<T>(Settings[key]);
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        public object Get(string key)
        {
            return Get<object>(key);
        }

        /// <summary>
        /// The variables themselves (not a copy): callers that change them hold ThisLock.
        /// </summary>
        public Dictionary<string, object> GetVariables()
        {
            return Settings;
        }

        private static T Convert<T>(object value)
        {
            if (value == null || value is T)
                return (T)value;

            if (typeof(T) == typeof(bool))
                return (T)(object)Misc.BoolFromString(value.ToString());

            if (typeof(T) == typeof(string))
                return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);

            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public string ResolveVariables(string input, bool isRegExScope, int stackCounter = 0)
        {
            return ResolveVariables(Container?.ProfileData, input, isRegExScope, stackCounter);
        }

        /// <summary>
        /// Replaces each "{{name}}" with the runtime variable of that name, else the profile setting.
        /// Inner references resolve first, so "{{a{{b}}c}}" names the variable built from b's value.
        /// Unknown names stay as they are; in a regular expression scope the values are escaped.
        /// </summary>
        public string ResolveVariables(ProfileData profileData, string input, bool isRegExScope, int stackCounter = 0)
        {
            if (string.IsNullOrEmpty(input) || !input.Contains("{{") || stackCounter > 10)
                return input;

            var unresolved = new HashSet<string>();
            var result = Regex.Replace(input, Def.REGEX_VARIABLE_REFERENCE, match =>
            {
                var value = GetVariableText(profileData, match.Groups[1].Value, isRegExScope);
                if (value == null)
                {
                    unresolved.Add(match.Value);
                    return match.Value;
                }
                return value;
            });

            // Another pass resolves references that were nested in the ones just replaced.
            if (!result.Equals(input) && Regex.IsMatch(result, Def.REGEX_VARIABLE_REFERENCE))
                return ResolveVariables(profileData, result, isRegExScope, stackCounter + 1);

            return result;
        }

        private string GetVariableText(ProfileData profileData, string name, bool isRegExScope)
        {
            object value = null;
            bool found;
            lock (ThisLock)
            {
                found = Settings.TryGetValue(name, out value);
            }

            if (!found && profileData != null && profileData.Settings.ContainsKey(name.ToLower()))
            {
                found = true;
                value = profileData.Settings[name.ToLower()].Value;
            }

            if (!found)
                return null;

            var text = System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return isRegExScope ? Regex.Escape(text) : text;
        }

        /// <summary>
        /// Writes the variables whose values XmlSerializer can write, in the format of
        /// ProfileData.SaveVariables. A bare file name with no folder is ignored.
        /// </summary>
        public void SaveVariables(string file)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(file)))
                return;

            var doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement("variables"));
            var exclusions = Config.GetAppSetting<string>("jobhandler_svc_persistence_exclude_list", "").Split(',');

            Dictionary<string, object> variables;
            lock (ThisLock)
                variables = new Dictionary<string, object>(Settings);

            foreach (var kvp in variables)
            {
                if (kvp.Value == null || Array.Exists(exclusions, e => !string.IsNullOrEmpty(e) && kvp.Key.StartsWith(e)))
                    continue;

                try
                {
                    var value = new XmlDocument();
                    using (var ms = new MemoryStream())
                    {
                        new XmlSerializer(kvp.Value.GetType()).Serialize(ms, kvp.Value);
                        ms.Seek(0, SeekOrigin.Begin);
                        value.Load(ms);
                    }

                    XmlNode n = root.AppendChild(doc.CreateElement("variable"));
                    n.InnerXml = value.DocumentElement.OuterXml;
                    n.Attributes.Append(doc.CreateAttribute("name")).Value = kvp.Key;
                }
                catch (Exception ex)
                {
                    Logger.Debug(handler => handler("Runtime variable {0} is not persisted: {1}", kvp.Key, ex.Message));
                }
            }

            doc.Save(file);
        }

        /// <summary>
        /// Reads back what SaveVariables wrote, as ProfileData does.
        /// </summary>
        public void RestoreVariables(string file)
        {
            if (File.Exists(file))
                ProfileData.ReadVariables(file, Set);
        }
    }
}
