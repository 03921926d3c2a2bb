/*
 * Turns a profile XML file into an in-memory model and can write that model back out. The model
 * holds lower-cased settings, severities, backbone definitions and a tree of workflow groups,
 * loops and rules. The constructor seeds path settings and calls LoadProfile, which runs
 * CheckLicenseAndDecrypt first, then resources, custom enumerations, settings and definitions, and
 * finally the group tree through the LoadGroup, LoadLoop and LoadCompositeChildren recursion.
 * XProfile is the working XML document and is rebuilt by SaveProfile and GetProfileReport.
 * XProfileOrg keeps the loaded or last saved document as the baseline for
 * GetModifiedProfileSettings. Content pulled in through linked_to references gets fresh GUIDs from
 * ReGUID and ReGUID_Finalize, and SaveVariables and ReadVariables store setting values in a
 * separate XML file and read them back.
 */
namespace ZALVAVIA.Automator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Authentication;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Common.Logging;
    using ZALVAVIA.Automator.Globals;

    /// <summary>
    /// Setting lookups lower-case their key, and every Set overload stores its key lower-cased.
    /// Dispose purges the localization scope this instance registered and drops both XML documents,
    /// but leaves the settings and the group tree in place.
    /// </summary>
    public class ProfileData : IProfileData, IDisposable
    {
        /// <summary>
        /// Keys are lower-case names. The Set overloads and the constructor keep this rule, so a
        /// key with capitals added directly to this dictionary cannot be reached through Get.
        /// </summary>
        public Dictionary<string, ProfileSetting> Settings { get; set; }

        public List<WorkflowGroup> Groups { get; set; }

        public string FullName { get; set; }

        public string Name { get; set; }

        public List<Severity> Severities { get; set; }

        /// <summary>
        /// Holds the profile after LoadProfile or SaveProfile, but the report document after
        /// GetProfileReport. GetItemsCount, CheckSettingsDirtyStatus and UpdateResxData query
        /// whatever it currently holds.
        /// </summary>
        internal XmlDocument XProfile  { get; set; }

        /// <summary>
        /// The baseline document for GetModifiedProfileSettings. LoadProfile sets it, and
        /// SaveProfile replaces it only when switchToSavedProfile is true.
        /// </summary>
        internal XmlDocument XProfileOrg { get; set; }

        public Dictionary<string, BackboneDefinition> BackboneDefinitions { get; set; }

        public string Format { get; set; }

        public string ProfileId { get; set; }

        internal EngineContainer MyContainer { get; set; }

        /// <summary>
        /// The default colour as read from the profile file. SaveSettings writes this value back,
        /// not the possibly overridden DefaultColor, so an app-setting override is not saved into
        /// the profile.
        /// </summary>
        public string DefaultColorInProfile;

        /// <summary>
        /// The effective success colour. LoadSeverities sets it from the profile and then lets the
        /// override_success_color app setting replace it.
        /// </summary>
        public string DefaultColor { get; set; }

        /// <summary>
        /// The three protection flags are set together in CheckLicenseAndDecrypt. IsProtected is
        /// true when either of the other two is true.
        /// </summary>
        public bool IsProtected { get; set; }
        public bool IsProtected_ZALVAVIA { get; set; }
        public bool IsProtected_Custom { get; set; }

        /// <summary>
        /// Set when the loaded document carried encrypted content. SaveProfile refuses to run and
        /// GetModifiedProfileSettings yields nothing while this is true.
        /// </summary>
        public bool IsEncrypted { get; set; }

        public string BasedOnProfile { get; set; }
        
        public string ProfileVersion { get; set; }

        public bool ShowInBrowser { get; set; }

        public Dictionary<string, List<string>> CustomEnums { get; set; }

        public string CustomData { get; set; }
        
        /// <summary>
        /// Holds embedded naming fragments keyed by the key attribute of each
        /// //resx/naming/codebase element. The key stands in for a naming file name.
        /// </summary>
        public Dictionary<string, XmlDocument> NamingFilesEmbedded { get; set; }

        public bool IsSuspended { get; set; }

        public string Picture { get; set; }

        /// <summary>
        /// Nesting depth handed to every item's LoadFromXml. LoadLoop raises it by one while the
        /// loop's children load and lowers it afterwards, so children of a loop nested in a loop
        /// see 2. LoadProfile resets it to 0.
        /// </summary>
        private int _loopContextCounter = 0;

        private string _cultureInProfile;

        /// <summary>
        /// Static, so it is shared by all instances. CheckLicenseAndDecrypt clears it just before
        /// schema validation, and ValidationCallBack sets it for any reported validation event.
        /// </summary>
        private static bool _profileValidationFailed = false;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ProfileData>);

        private static ILog Logger => LoggerLazy.Value;

        private static object _lock = new object();

        /// <summary>
        /// A new GUID-based name for each instance, so resources this profile loads through I18N
        /// stay separate from those of other loaded profiles until UnloadResources purges them.
        /// </summary>
        public string LocalizationScope { get; }

        /// <summary>
        /// A null or empty profile path gives an object with only the four path settings and empty
        /// collections. Otherwise LoadProfile runs here, and its licensing or validation exceptions
        /// propagate out of the constructor.
        /// </summary>
        public ProfileData(string profile, EngineContainer c)
        {
            MyContainer = c;

            this.Settings = new Dictionary<string, ProfileSetting>();

            this.Groups = new List<WorkflowGroup>();
            this.FullName = profile;
            // LoadResources and the @name attribute read in LoadProfile may replace this
            // file-name-based name later.
            this.Name = string.IsNullOrEmpty(profile) ? "" : new FileInfo(profile).Name.L10N();
            this.Severities = new List<Severity>();
            this.DefaultColor = "Green";
            this.LocalizationScope = "Profile_" + Guid.NewGuid().ToString();

            // Drops one trailing backslash. For "C:\p.xml", GetDirectoryName gives "C:\", so
            // p_profile_path becomes "C:" and p_profile_path_backslash becomes "C:\". For an empty
            // profile path they become "" and "\".
            var dir = string.IsNullOrEmpty(profile) ? "" : Path.GetDirectoryName(profile);
            if (dir.EndsWith("\\"))
            {
                dir = dir.Substring(0, dir.Length - 1);
            }
            // These settings use LicenseLevel.None, and SaveSettings writes only settings with
            // another level, so they never reach the saved file.
            this.Settings.Add("p_fullpathname", new ProfileSetting(LicenseLevel.None, this.FullName, "text", ".*", ""));
            this.Settings.Add("p_profile_fullpathname", new ProfileSetting(LicenseLevel.None, this.FullName, "text", ".*", ""));
            this.Settings.Add("p_profile_path", new ProfileSetting(LicenseLevel.None, dir, "text", ".*", ""));
            this.Settings.Add("p_profile_path_backslash", new ProfileSetting(LicenseLevel.None, dir + "\\", "text", ".*", ""));

            this.NamingFilesEmbedded = new Dictionary<string, XmlDocument>();

            if (!string.IsNullOrEmpty(profile))
            {
                this.LoadProfile(profile);
            }
        }

        /// <summary>
        /// Returns defaultValue both when the key is missing and when reading or converting the
        /// value throws.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            return Get<T>(key, defaultValue, true);
        }

        /// <summary>
        /// Throws when the key is missing, and rethrows conversion errors, because hasDefaultValue
        /// is false.
        /// </summary>
        public virtual T Get<T>(string key)
        {
            return Get<T>(key, default(T), false);
        }

        /// <summary>
        /// Get the value of a profile setting.
        /// </summary>
        /// <typeparam name="T">The type of the setting value.</typeparam>
        /// <param name="key">The name of the profile setting.</param>
        /// <param name="defaultValue">The default value of the setting if the setting is not set.</param>
        /// <param name="hasDefaultValue">Controls whether to throw an exception when the setting does not exist or to return the default value.</param>
        /// <returns>The stored value with variables resolved.</returns>
        private T Get<T>(string key, T defaultValue, bool hasDefaultValue)
        {
            // Lower-casing matches the way Set stores keys, so a caller may use any casing of a
            // setting name.
            key = key.ToLower();

            if (this.Settings.ContainsKey(key))
            {
                try
                {
                    // Booleans go through word replacement first. For example "Yes" becomes "yes",
                    // then "true", and Convert.ChangeType returns true; "0" becomes "false". Any
                    // other text that Convert cannot parse throws and falls into the catch.
                    if (typeof(T) == typeof(bool))
                    {
                        // Get boolean from yes.. no...
                        var boolString = this.Settings[key].Value.ToString();
                        // Variables are resolved only when a "{{" marker is present, so plain
                        // values never go through the runtime resolver.
                        if(boolString.Contains("{{"))
                            boolString = ResolveVariables(boolString, false);
                        boolString = boolString.ToLowerInvariant()
                            .Replace("yes", "true")
                            .Replace("1", "true")
                            .Replace("no", "false")
                            .Replace("0", "false");

                        return (T)Convert.ChangeType(boolString, typeof(T));
                    }

                    // Resolve variables
                    var outputValue = this.Settings[key].Value;
                    // String values are resolved and then converted, so "42" can be read as int.
                    // Values of other types are unboxed or cast directly, which throws when T does
                    // not match the stored type exactly.
                    if (outputValue is string)
                    {
                        string outputString = (string)this.Settings[key].Value;
                        if(outputString.Contains("{{"))
                        {
                            outputString = ResolveVariables(outputString, false);
                        }
                        return (T)Convert.ChangeType(outputString, typeof(T));
                    }

                    return (T)outputValue;
                }
                catch (Exception)
                {
                    // Without a default the original exception is rethrown. With a default,
                    // control falls through and defaultValue is returned.
                    if (!hasDefaultValue)
                    {
                        throw;
                    }
                }
            }

            if (hasDefaultValue)
            {
                return defaultValue;
            }

            // The exception message is only the lower-cased key.
            throw new Exception(key);
        }

        /// <summary>
        /// Returns the stored object as it is. Unlike Get&lt;T&gt;, it does no variable resolution
        /// and no conversion.
        /// </summary>
        public virtual object Get(string key)
        {
            key = key.ToLower();

            if (this.Settings.ContainsKey(key))
            {
                return this.Settings[key].Value;
            }

            throw new Exception(key);
        }

        /// <summary>
        /// Delegates to the container's runtime data. When resolution throws, the error is logged
        /// and the input comes back unchanged, so callers see unresolved placeholders instead of an
        /// exception.
        /// </summary>
        public virtual string ResolveVariables(string input, bool isRegExScope = false)
        {
            try
            {
                return MyContainer.RuntimeData.ResolveVariables(input, isRegExScope);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return input;
            }
        }

        /// <summary>
        /// Builds a new key-to-value dictionary from Settings, with no variable resolution, so the
        /// caller can change the result without touching Settings.
        /// </summary>
        public Dictionary<string, object> GetVariables()
        {
            Dictionary<string, object> dictResult = new Dictionary<string, object>();
            foreach (var kvp in Settings)
            {
                dictResult.Add(kvp.Key, kvp.Value.Value);
            }

            return dictResult;
        }

        /// <summary>
        /// Walks Groups in list order, not sorted order, and asks GetRule to search each whole
        /// subtree. Returns the match from the first group that has one, or null.
        /// </summary>
        public IWorkflowActivity GetActivity(string guid)
        {
            foreach (var group in this.Groups)
            {
                WorkflowActivity result = null;
                GetRule(group, guid, ref result);
                if (result != null && result.GUID.Equals(guid))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches root groups in Id order and then each subtree depth first through GetItem(guid,
        /// composite). Returns the first group, loop or rule whose GUID matches, or null.
        /// </summary>
        public WorkflowItem GetItem(string guid)
        {
            foreach (WorkflowCompositeItem group in GetRootGroups())
            {
                if (group.GUID.Equals(guid))
                {
                    return group;
                }

                WorkflowItem item = this.GetItem(guid, group);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches for any item (group, rule or implementation) with the given guid
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public object SearchById(string id)
        {
            foreach (WorkflowCompositeItem group in GetRootGroups())
            {
                if (group.GUID.Equals(id))
                {
                    return group;
                }

                var item = this.GetItemOrImpl(id, group);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new Severity with Counter set to 0, so callers can count with it without
        /// changing the profile's own list. I18N is not copied. Returns null when no severity has
        /// this level.
        /// </summary>
        public Severity GetSeverity(int level)
        {
            foreach (var item in this.Severities)
            {
                if (item.Level == level)
                {
                    return new Severity()
                    {
                        Color = item.Color,
                        Counter = 0,
                        Level = item.Level,
                        Name = item.Name,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on Name, which LoadSeverities fills with the localized label, not on the I18N
        /// key.
        /// </summary>
        public Severity GetSeverity(string name)
        {
            foreach (var item in this.Severities)
            {
                if (item.Name == name)
                {
                    return new Severity()
                    {
                        Color = item.Color,
                        Counter = 0,
                        Level = item.Level,
                        Name = item.Name,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Sorts a copy by Id with Compare_WorkflowItems and leaves Groups in its stored order.
        /// Because the method is an iterator, the copy is made on first enumeration, and callers
        /// may then change Groups while they iterate.
        /// </summary>
        public IEnumerable<IWorkflowCompositeItem> GetRootGroups()
        {
            var list = new List<WorkflowGroup>();
            list.AddRange(this.Groups.ToArray());
            list.Sort(Compare_WorkflowItems);

            foreach (var item in list)
                yield return item;
        }

        /// <summary>
        /// Like GetRootGroups, it sorts a snapshot of Children, so RemoveWorkflowItem can remove
        /// from Children while it iterates this sequence.
        /// </summary>
        public IEnumerable<IWorkflowItem> GetCompositeChildren(IWorkflowCompositeItem vci)
        {
            var list = new List<IWorkflowItem>();
            list.AddRange(vci.Children.ToArray());
            list.Sort(Compare_WorkflowItems);

            foreach (var item in list)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Does nothing when GetItem finds no match. A matching root group is removed from Groups
        /// and the search stops. Otherwise each root group's subtree is searched in turn.
        /// </summary>
        public void RemoveItem(string guid)
        {
            if (this.GetItem(guid) != null)
            {
                foreach (WorkflowCompositeItem group in this.GetRootGroups())
                {
                    if (group.GUID.Equals(guid))
                    {
                        this.Groups.Remove(group as WorkflowGroup);
                        break;
                    }

                    this.RemoveWorkflowItem(group, guid);
                }
            }
        }

        /// <summary>
        /// Compares the baseline document with the profile.xml copy under the report path's files
        /// folder. Each yielded array holds the key, a localized label, the baseline value and the
        /// current value. Nothing is yielded without a baseline, for encrypted profiles, or when
        /// that file is missing.
        /// </summary>
        public IEnumerable<string[]> GetModifiedProfileSettings(bool fullCompare)
        {
            if (XProfileOrg == null)
                yield break;

            if (IsEncrypted)
                yield break;

            if (!File.Exists(Path.Combine(MyContainer.RuntimeData.Reporting.GetReportPath(), "files\\profile.xml")))
                yield break;
            XmlDocument xActual = new XmlDocument();
            xActual.PreserveWhitespace = true;
            xActual.Load(Path.Combine(MyContainer.RuntimeData.Reporting.GetReportPath(), "files\\profile.xml"));

            //settings
            foreach (XmlNode node in XProfileOrg.SelectNodes("//profile/settings/setting"))
            {
                // Only p_ settings are compared, and the report title and description are left
                // out.
                if (!node.Attributes["name"].Value.Equals("p_report_title", StringComparison.InvariantCultureIgnoreCase)
                    && !node.Attributes["name"].Value.Equals("p_report_description", StringComparison.InvariantCultureIgnoreCase)
                    && node.Attributes["name"].Value.StartsWith("p_", StringComparison.InvariantCultureIgnoreCase))
                {
                    string nodeValue = node.ValueFromNode<string>("");
                    XmlNode nActual = xActual.SelectSingleNode("//profile/settings/setting[@name='" + node.Attributes["name"].Value + "']");
                    string nodeValue2 = nActual.ValueFromNode<string>("");
                    // Boolean values that differ only in case count as equal. For example, "True"
                    // in the baseline and "true" in the copy yield nothing.
                    if (!nodeValue.Equals(nodeValue2))
                    {
                        bool ok = (nodeValue.Equals("False", StringComparison.InvariantCultureIgnoreCase) || nodeValue.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                            && nodeValue2.Equals(nodeValue, StringComparison.InvariantCultureIgnoreCase);
                        if (!ok)
                            yield return new string[] { node.SelectSingleNode("@name").InnerText, node.SelectSingleNode("@name").InnerText.L10N(), nodeValue, nodeValue2 };
                    }
                }
            }

            //groups
            if (fullCompare)
            {
                foreach (XmlNode node in XProfileOrg.SelectNodes("//group"))
                {
                    string str1 = node.SelectSingleNode("@enabled").InnerText;
                    string str2 = xActual.SelectSingleNode("//group[@guid='" + node.SelectSingleNode("@guid").InnerText + "']/@enabled").InnerText;
                    string guid = node.SelectSingleNode("@guid").InnerText;

                    if (!str1.Equals(str2))
                    {
                        string nName = ((WorkflowGroup)GetItem(guid)).L10N(guid);
                        string str3 = (str1.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N());
                        string str4 = (str2.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N());
                        yield return new string[] { ((WorkflowGroup)GetItem(guid)).L10N(guid), nName, str3, str4 };
                    }
                }

                //loops
                foreach (XmlNode node in XProfileOrg.SelectNodes("//loop"))
                {
                    string str1 = node.SelectSingleNode("@enabled").InnerText;
                    string guid = node.SelectSingleNode("@guid").InnerText;
                    string str2 = xActual.SelectSingleNode("//loop[@guid='" + guid + "']/@enabled").InnerText;
                    if (!str1.Equals(str2))
                    {
                        string nName = ((WorkflowLoop)GetItem(guid)).L10N(guid);
                        string str3 = (str1.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N());
                        string str4 = (str2.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N());
                        yield return new string[] { ((WorkflowLoop)GetItem(guid)).L10N(guid), nName, str3, str4 };
                    }
                }
            }
            //rules (enabled, level)
            foreach (XmlNode nRuleInSavedProfile in XProfileOrg.SelectNodes("//rule"))
            {
                string guid = nRuleInSavedProfile.SelectSingleNode("@guid").InnerText;
                // The label is the rule's name attribute followed by the localized item name in
                // parentheses. It is looked up through GetItem, so the rule must exist in the
                // loaded tree.
                string l10n = nRuleInSavedProfile.SelectSingleNode("@name").InnerText + " (" + ((WorkflowActivity)GetItem(guid)).L10N(guid) + ")";

                XmlNode nRuleInActualProfile = xActual.SelectSingleNode("//rule[@guid='" + guid + "']");
                // A rule's enabled flag and severity level are compared only in full mode.
                // Implementation parameters below are compared in both modes.
                if (fullCompare)
                {
                    string str1 = nRuleInSavedProfile.SelectSingleNode("@enabled").InnerText;
                    string str2 = nRuleInActualProfile.SelectSingleNode("@enabled").InnerText;
                    if (!str1.Equals(str2))
                    {
                        string nName = str1.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N();
                        string str3 = str2.BoolFromString() ? "i18n_enabled".L10N() : "i18n_disabled".L10N();

                        yield return new string[] { nRuleInSavedProfile.SelectSingleNode("@name").InnerText, l10n, nName, str3 };
                    }

                    string sev1 = nRuleInSavedProfile.SelectSingleNode("@severity").InnerText;
                    string sev2 = nRuleInActualProfile.SelectSingleNode("@severity").InnerText;
                    if (!sev1.Equals(sev2))
                    {
                        // Severity levels are parsed as int and shown through GetSeverity names.
                        // For example, levels "2" and "3" are reported as the names of those two
                        // severities.
                        yield return new string[] { nRuleInSavedProfile.SelectSingleNode("@name").InnerText, l10n, this.GetSeverity(Convert.ToInt32(sev1)).Name, this.GetSeverity(Convert.ToInt32(sev2)).Name };
                    }
                }

                //rule impls
                XmlNodeList impls = nRuleInSavedProfile.SelectNodes("implementation");
                if (impls != null && impls.Count > 0)
                {
                    // A parameter name is reported at most once per rule, even when several
                    // implementations of that rule differ in it.
                    List<string> alreadyInList = new List<string>();
                    foreach (XmlNode impl in impls)
                    {
                        foreach (XmlNode nParam in impl.SelectNodes("param"))
                        {
                            string str1 = nParam.ValueFromNode<string>("");
                            string str2 = "";
                            try
                            {
                                // The matching parameter is found by the implementation's
                                // internal_id and then by the parameter name.
                                str2 = nRuleInActualProfile.SelectSingleNode("implementation[@internal_id='" + impl.Attributes["internal_id"].Value + "']").SelectSingleNode("param[@name='" + nParam.SelectSingleNode("@name").InnerText + "']").ValueFromNode<string>("");
                            }
                            catch
                            {
                                //a parameter could be missing due to version change in the profile -> assume that the missing one would have the same value
                                str2 = str1;
                            }

                            if (!str1.Equals(str2))
                            {
                                // For parameters typed bool, a difference only in case is not
                                // reported.
                                bool ok = nParam.GetXmlValue("@type", "").Equals("bool", StringComparison.InvariantCultureIgnoreCase)
                                    && str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase);
                                if (!ok)
                                {
                                    string name = nParam.SelectSingleNode("@name").InnerText;
                                    if (!alreadyInList.Contains(name))
                                    {
                                        alreadyInList.Add(name);
                                        // The text of the implementation's first meta child is
                                        // used with the parameter name to build the
                                        // i18n_extension_<meta>_param__<name> key.
                                        var ext = nParam.ParentNode.SelectSingleNode("meta").InnerText;
                                        l10n = l10n + " / " + string.Format("i18n_extension_{0}_param__{1}", ext, name).L10N();

                                        name = nRuleInSavedProfile.SelectSingleNode("@name").InnerText + " / " + string.Format("i18n_extension_{0}_param__{1}", ext, name);
                                        yield return new string[] { name, l10n, str1, str2 };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified (single) action parameter.
        /// </summary>
        /// <param name="ruleGUID"></param>
        /// <param name="paramIndex">Specify the action to modify or leave to -1 to modify all actions with that parameter.</param>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        /// <param name="isAdvancedMode">true if running in edit advanced mode, false otherwise.</param>
        /// <exception cref="Exception"></exception>
        public void SetActionParam(string ruleGUID, int paramIndex, string paramName, object value, bool isAdvancedMode)
        {
            IWorkflowActivity rule = this.GetActivity(ruleGUID);
            if (rule == null)
            {
                throw new Exception("i18n_rule_not_found".L10N() + ruleGUID);
            }

            // Vendor-protected profiles refuse the change by logging and returning, not by
            // throwing.
            if (this.IsProtected_ZALVAVIA)
            {
                Logger.Error(handler => handler("Could not set rule parameter because profile is protected: {0} in {1}", paramName, ruleGUID));
                return;
            }

            foreach (var kvp in rule.Implementations)
            {
                // A parameter qualifies when it exists and is user-editable, or when advanced mode
                // is on.
                if (kvp.Value.ActionParameters.ContainsKey(paramName) && (kvp.Value.ActionParameters[paramName].IsUserEditEnabled | isAdvancedMode))
                {
                    // -1 targets every implementation of the rule. Any other value targets only
                    // the implementation stored under that key.
                    if (paramIndex == -1 || kvp.Key == paramIndex)
                    {
                        if (!kvp.Value.ActionParameters[paramName].IsUserEditEnabled)
                        {
                            Logger.Error(handler => handler("Could not set rule parameter because parameter is not edit enabled: {0} in {1}", paramName, ruleGUID));
                        }
                        else
                        {
                            kvp.Value.ActionParameters[paramName].Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified action parameter outside the advanced edit mode (only user-editable
        /// parameters change).
        /// </summary>
        public void SetActionParam(string ruleGUID, int paramIndex, string paramName, object value)
        {
            SetActionParam(ruleGUID, paramIndex, paramName, value, false);
        }

        /// <summary>
        /// Rebuilds XProfile from the in-memory model and writes it to file. Root attributes come
        /// first, then settings, severities and definitions through SaveSettings, then custom data,
        /// then the root groups in Id order. Encrypted profiles throw at once.
        /// </summary>
        public void SaveProfile(string file, bool resolveLinkedTo, bool updateResX, bool switchToSavedProfile = true)
        {
            if (IsEncrypted)
                throw new Exception("Cannot save encrypted profiles");

            this.XProfile = new XmlDocument();
            var p = this.XProfile.AppendChild(this.XProfile.CreateElement("profile"));
            // Whitespace in the saved profile is kept because of this xml:space attribute.
            p.Attributes.Append(this.XProfile.Attr("xml:space", "preserve"));

            this.XProfile.Append(p, "@name", this.Name);

            // The UTF-8 XML declaration goes in front of the root element that was just created.
            this.XProfile.InsertBefore(this.XProfile.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"), this.XProfile.DocumentElement);
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@name", this.Name));
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@format", this.Format));
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@version", this.ProfileVersion));
            if (!string.IsNullOrEmpty(this.ProfileId))
            {
                this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@profile_id", this.ProfileId));
            }
            if (!string.IsNullOrEmpty(this.Picture))
            {
                this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@picture", this.Picture));
            }
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@show_in_browser", (this.ShowInBrowser.ToString())));

            // SaveSettings comes before SaveCustomData. With updateResX on, UpdateResxData may
            // create the resx element first, and SaveCustomData then reuses it instead of
            // prepending a second one.
            this.SaveSettings(updateResX);
            this.SaveCustomData();

            foreach (IWorkflowCompositeItem item in this.GetRootGroups())
            {
                ((WorkflowGroup)item).SaveToXml(p, resolveLinkedTo, updateResX);
            }

            try
            {
                // Only after a successful write may the new document become the baseline for
                // GetModifiedProfileSettings. A failed write is logged and rethrown, and the old
                // baseline stays.
                this.XProfile.SaveXml(file);
                if(switchToSavedProfile)
                { 
                    this.XProfileOrg = this.XProfile;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error saving profile {file}", ex);
                throw;
            }
        }

        /// <summary>
        /// Same as the full overload with resolveLinkedTo set to false.
        /// </summary>
        public void SaveProfile(string file, bool updateResX, bool switchToSavedProfile = true)
        {
            SaveProfile(file, false, updateResX, switchToSavedProfile);
        }

        public void LoadProfile(string profile, bool forceResourceStreamReload = true)
        {
            // The depth counter restarts at 0 so the group tree starts at the top level.
            this._loopContextCounter = 0;

            // Licensing, signature and schema failures throw from here and stop the whole load.
            // Later steps mostly log their errors and go on.
            this.XProfile = this.CheckLicenseAndDecrypt(profile);
            this.XProfile.PreserveWhitespace = true;
            this.XProfileOrg = this.XProfile;

            // Resources load before anything is localized. LoadResources may also reset Name from
            // the file name.
            try
            {
                this.LoadResources(profile, forceResourceStreamReload);
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading resources", ex);
            }

            try
            {
                // Custom enumerations must be loaded before the check below, because it reads the
                // "licenses" enumeration.
                this.LoadCustomEnums();
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading custom enums for profile", ex);
            }

            //encrypted profiles
            if (CustomEnums != null && CustomEnums.ContainsKey("licenses") && !EngineContainer.LicenseData.GetLicenseValue("lickey_workfloweditor_encryptedprofiles").BoolFromString())
            {
                bool licenseOk = false;
                foreach (var sn in CustomEnums["licenses"])
                {
                    licenseOk = EngineContainer.LicenseData.CheckSerialNo(sn);
                    if (licenseOk)
                        break;
                }
                if (!licenseOk)
                {
                    throw new ProfileNotLicensedException("i18n_encrypted_profile_not_licensed_wrong_sn".L10N(), ProfileNotLicensedReason.SerialNumber);
                }
            }

            // The @name attribute, when present, overrides the name derived from the file. The
            // version defaults to "1.0" and show_in_browser defaults to true.
            this.Name = this.XProfile.DocumentElement.GetXmlValue("@name", this.Name);
            this.Format = this.XProfile.DocumentElement.GetXmlValue("@format", "");
            this.ProfileId = this.XProfile.DocumentElement.GetXmlValue("@profile_id", "");
            this.ProfileVersion = this.XProfile.DocumentElement.GetXmlValue("@version", "1.0");
            this.Picture = this.XProfile.DocumentElement.GetXmlValue("@picture", "");
            this.ShowInBrowser = this.XProfile.DocumentElement.GetXmlValue("@show_in_browser", "true").BoolFromString();

            try
            {
                this.LoadSettings();
            }
            catch (Exception ex)
            {
                Logger.Error("Error profile settings", ex);
            }

            try
            {
                // LoadBackboneDefinitions creates the dictionary before anything in it can fail,
                // so the check below always has a dictionary to work on.
                this.LoadBackboneDefinitions();
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading backbone definitions", ex);
            }

            // Runs after settings and definitions because it reads both. A failure throws
            // ProfileNotLicensedException.
            this.CheckLicensedBackbones();

            // The test is case-insensitive and looks at the whole path. It passes only with a
            // wildcard or the named token in lickey_extensions. An empty or missing value always
            // fails.
            if (profile.ToLowerInvariant().Contains("jp"))
            {
                //check for jp license
                var lic = EngineContainer.LicenseData.GetLicenseValue("lickey_extensions")?.ToLowerInvariant();
                if (string.IsNullOrEmpty(lic) || !lic.Contains("*") && !lic.Contains("JP_eCTD".ToLowerInvariant()))
                {
                    throw new ProfileNotLicensedException("i18n_profile_not_licensed".L10N(), ProfileNotLicensedReason.Extension);
                }
            }

            try
            {
                this.LoadNamingFilesEmbedded();
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading embedded naming config", ex);
            }

            // Only group elements directly under the root become root groups. Nested groups and
            // loops are loaded recursively by LoadGroup.
            foreach (XmlNode g in this.XProfile.SelectNodes("//profile/group"))
            {
                if (g.Name.Equals("group"))
                {
                    this.Groups.Add(LoadGroup(g));
                }
            }

            try
            {
                // Severities load last, after the groups, and a failure here is only logged.
                this.LoadSeverities();
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading profile severities", ex);
            }
        }

        /// <summary>
        /// Replaces XProfile with a report document built from the model. Names are localized,
        /// linked groups are resolved, and help texts, full names, severity colours and extension
        /// license keys are added. The result is saved as Report_&lt;profile file name&gt; in
        /// reportLocation and then turned into HTML with the report XSLT from the config Styles
        /// folder.
        /// </summary>
        public void GetProfileReport(string reportLocation, bool isExtendedReport = false, bool includeDisabledSections = false)
        {
            if (!Directory.Exists(reportLocation))
            {
                throw new Exception(reportLocation + " does not exist!");
            }

            this.XProfile = new XmlDocument();
            var p = this.XProfile.AppendChild(this.XProfile.CreateElement("ProfileReport"));

            this.XProfile.Append(p, "@name", this.Name);

            this.XProfile.InsertBefore(this.XProfile.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"), this.XProfile.DocumentElement);
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@format", this.Format));
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("@version", this.ProfileVersion));
            this.XProfile.DocumentElement.Attributes.Append(this.XProfile.Attr("extended_report", isExtendedReport.ToString()));

            // Passing false keeps the report from writing resource entries. Settings, severities
            // and definitions still go under the report root.
            this.SaveSettings(false);

            foreach (XmlNode node in this.XProfile.SelectNodes("//settings/setting"))
            {
                try
                {
                    // Setting names become their localized labels. A setting without a name
                    // attribute is skipped by the empty catch.
                    node.Attributes["name"].Value = node.Attributes["name"].Value.L10N();
                }
                catch { }
            }

            foreach (XmlNode node in this.XProfile.SelectNodes("//severities/severity"))
            {
                try
                {
                    // The saved severity name is the I18N key, so the i18n_severity_ prefix turns
                    // it back into the localized label.
                    node.Attributes["name"].Value = ("i18n_severity_" + node.Attributes["name"].Value).L10N();
                }
                catch { }
            }

            foreach (IWorkflowCompositeItem item in this.GetRootGroups())
            {
                ((WorkflowGroup)item).SaveToXml(p, true, false);
            }

            if (!string.IsNullOrEmpty(this.BasedOnProfile))
            {
                this.XProfile.DocumentElement.SetAttribute("@based_on".Replace("@", ""), this.BasedOnProfile);
            }

            // Each group and loop gets its localized item name as help and its path of ancestor
            // names from GetFullGroupName.
            foreach (XmlNode item in this.XProfile.SelectNodes("//group|//loop"))
            {
                item.AppendChild(this.XProfile.CreateElement("help")).InnerText = ("i18n_item_" + item.Attributes["guid"].Value + "_name").L10N();
                item.AppendChild(this.XProfile.CreateElement("fullname")).InnerText = GetFullGroupName(GetItem(item.Attributes["guid"].Value) as IWorkflowCompositeItem);
            }
            foreach (XmlNode item in this.XProfile.SelectNodes("//rule"))
            {
                var help = ("i18n_rule_" + item.Attributes["guid"].Value + "_shorttext").L10N();
                item.AppendChild(this.XProfile.CreateElement("shorttext")).InnerText = help;

                var help2 = ("i18n_rule_" + item.Attributes["guid"].Value + "_help").L10N();
                // The help element is left empty when the help text equals the short text, so the
                // same text is not shown twice.
                item.AppendChild(this.XProfile.CreateElement("help")).InnerText = help2.Equals(help) ? "" : help2;

                // Colour and level name come from the profile severity whose level equals the
                // rule's severity attribute.
                item.Attributes.Append(this.XProfile.Attr("reportcolor", this.GetSeverity(Convert.ToInt32(item.Attributes["severity"].Value)).Color));
                item.Attributes.Append(this.XProfile.Attr("levelname", this.GetSeverity(Convert.ToInt32(item.Attributes["severity"].Value)).Name));
            }
            foreach (XmlNode item in this.XProfile.SelectNodes("//implementation"))
            {
                item.AppendChild(this.XProfile.CreateElement("help")).InnerText = ("i18n_extension_" + item.SelectSingleNode("meta[@name='id']").InnerText).L10N();
                item.AppendChild(this.XProfile.CreateElement("lickey")).InnerText = GetExtensionLicense(item.SelectSingleNode("meta[@name='id']").InnerText);
            }


            var profileReportPath = Path.Combine(reportLocation, "Report_" + Path.GetFileName(this.FullName));
            try
            {
                // Each pass removes every element whose enabled or visible attribute is "false"
                // and queries again. The loops end through break once a query finds nothing, since
                // the all flag never changes. Disabled elements go before invisible ones.
                if (!includeDisabledSections)
                {
                    var all = false;
                    while (all == false)
                    {
                        var enabledFalse = XProfile.SelectNodes("//*[@enabled='false']");
                        if (enabledFalse.Count == 0)
                            break;

                        foreach (XmlNode node in enabledFalse)
                        {
                            try
                            {
                                node.ParentNode.RemoveChild(node);
                            }
                            catch {}
                        }
                    }

                    while (all == false)
                    {
                        var visibleFalse = XProfile.SelectNodes("//*[@visible='false']");
                        if (visibleFalse.Count == 0)
                            break;

                        foreach (XmlNode node in visibleFalse)
                        {
                            try
                            {
                                node.ParentNode.RemoveChild(node);
                            }
                            catch {}
                        }
                    }
                }

                this.XProfile.SaveXml(profileReportPath);
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving profile report", ex);
                throw;
            }

            // The HTML transform reads the XML file just saved at profileReportPath.
            this.XProfile.TransformToHtml(profileReportPath, Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), "eValidator5ProfileReport.xslt"));
        }

        /// <summary>
        /// Method which uses XPath to find specified types of items and returns their total count.
        /// </summary>
        /// <param name="name">Item type key i.e. "rule","group","loop","check"</param>
        /// <returns>Total count of specified item</returns>
        public int GetItemsCount(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty or null name counts groups, rules, loops and checks together. The
                // counts come from XProfile in its current state.
                return XProfile.SelectNodes("//group").Count + XProfile.SelectNodes("//rule").Count + XProfile.SelectNodes("//loop").Count + XProfile.SelectNodes("//check").Count;
            }
            else
            {
                // name is inserted as an XPath element name, so "rule" counts every rule element
                // at any depth.
                return XProfile.SelectNodes("//" + name).Count;
            }
        }

        /// <summary>
        /// Settings whose names start with r_ go to the runtime data. The rest are stored here with
        /// defaults for license level, type and regex. Each gets a companion key with "_[DEFAULT]_"
        /// appended and LicenseLevel.None, which keeps the loaded value and is never saved. For
        /// example, "p_max" set to "5" also gives "p_max_[default]_" set to "5".
        /// </summary>
        public void LoadSettings()
        {
            // This uses Add, so it throws if p_name is already present.
            this.Settings.Add("p_name", new ProfileSetting(LicenseLevel.None, this.Name, "text", ".*", ""));

            foreach (XmlNode setting in this.XProfile.SelectNodes("//profile/settings/setting"))
            {
                if (setting.SelectSingleNode("@name").InnerText.StartsWith("r_"))
                {
                    MyContainer.RuntimeData.Set(setting.SelectSingleNode("@name").InnerText, setting.ValueFromNode<string>(""));
                }
                else
                {
                    this.Set(setting.SelectSingleNode("@name").InnerText, setting.ValueFromNode<string>(""), setting.SelectSingleNode("@license_level").ValueFromNode<LicenseLevel>(LicenseLevel.EarlyAdoptersPAE), setting.SelectSingleNode("@type").ValueFromNode<string>("text"), setting.SelectSingleNode("@regex").ValueFromNode<string>(".*"));
                    this.Set(setting.SelectSingleNode("@name").InnerText + "_[DEFAULT]_", setting.ValueFromNode<string>(""), LicenseLevel.None, setting.SelectSingleNode("@type").ValueFromNode<string>("text"), setting.SelectSingleNode("@regex").ValueFromNode<string>(".*"));
                }
            }
        }

        /// <summary>
        /// Leaves Settings and Groups filled. Only the localization scope and the XML documents are
        /// released.
        /// </summary>
        public void Dispose()
        {
            this.UnloadResources();
            this.XProfile = null;
            this.XProfileOrg = null;
        }

        /// <summary>
        /// An empty key is ignored. An existing setting keeps its license level, type and regex. A
        /// new one gets LicenseLevel.None, so SaveSettings will not write it.
        /// </summary>
        internal void Set(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (this.Settings.ContainsKey(key.ToLower()))
            {
                this.Settings[key.ToLower()].Value = value;
            }
            else
            {
                this.Settings[key.ToLower()] = new ProfileSetting(LicenseLevel.None, value, "text", ".*", key.L10N());
            }
        }

        /// <summary>
        /// Like Set(key, value), but also assigns the license level. This controls whether
        /// SaveSettings writes the setting.
        /// </summary>
        internal void Set(string key, string value, LicenseLevel licLevel)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (this.Settings.ContainsKey(key.ToLower()))
            {
                this.Settings[key.ToLower()].Value = value;
                this.Settings[key.ToLower()].LicenseLevel = licLevel;
            }
            else
            {
                this.Settings[key.ToLower()] = new ProfileSetting(licLevel, value, "text", ".*", key.L10N());
            }
        }

        /// <summary>
        /// A new setting gets the localized key as its help text. An existing setting keeps its old
        /// help.
        /// </summary>
        internal void Set(string key, string value, LicenseLevel licLevel, string type, string regex)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (this.Settings.ContainsKey(key.ToLower()))
            {
                this.Settings[key.ToLower()].Value = value;
                this.Settings[key.ToLower()].LicenseLevel = licLevel;
                this.Settings[key.ToLower()].SettingType = type;
                this.Settings[key.ToLower()].SettingRegEx = regex;
            }
            else
            {
                this.Settings[key.ToLower()] = new ProfileSetting(licLevel, value, type, regex, key.L10N());
            }
        }

        /// <summary>
        /// The only overload that takes help text verbatim instead of localizing the key.
        /// </summary>
        internal void Set(string key, string value, LicenseLevel licLevel, string type, string regex, string help)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (this.Settings.ContainsKey(key.ToLower()))
            {
                this.Settings[key.ToLower()].Value = value;
                this.Settings[key.ToLower()].LicenseLevel = licLevel;
                this.Settings[key.ToLower()].SettingType = type;
                this.Settings[key.ToLower()].SettingRegEx = regex;
                this.Settings[key.ToLower()].SettingHelp = help;
            }
            else
            {
                this.Settings[key.ToLower()] = new ProfileSetting(licLevel, value, type, regex, help);
            }
        }

        /// <summary>
        /// Stores any object unconverted. RestoreVariables passes this overload to ReadVariables
        /// for deserialized values.
        /// </summary>
        internal void Set(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (this.Settings.ContainsKey(key.ToLower()))
            {
                this.Settings[key.ToLower()].Value = value;
            }
            else
            {
                this.Settings[key.ToLower()] = new ProfileSetting(LicenseLevel.None, value, "text", ".*", key.L10N());
            }
        }

        /// <summary>
        /// Searches exactly like GetActivity but returns the concrete WorkflowActivity type.
        /// </summary>
        internal WorkflowActivity GetActivityEx(string guid)
        {
            foreach (var group in this.Groups)
            {
                WorkflowActivity result = null;
                this.GetRule(group, guid, ref result);
                if (result != null && result.GUID.Equals(guid))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches Children in stored order, depth first, and does not stop at a match. When the
        /// same GUID appears twice, the last one visited wins. Every child that is not an activity
        /// is treated as a composite and searched.
        /// </summary>
        private void GetRule(WorkflowCompositeItem composite, string id, ref WorkflowActivity rule)
        {
            foreach (var wci in composite.Children)
            {
                if ((wci as WorkflowActivity) != null)
                {
                    if ((wci as WorkflowActivity).GUID.Equals(id))
                    {
                        rule = wci as WorkflowActivity;
                    }
                }
                else
                {
                    this.GetRule(wci as WorkflowCompositeItem, id, ref rule);
                }
            }
        }

        /// <summary>
        /// Visits children in Id order and descends only into groups and loops. Returns the first
        /// item whose GUID matches.
        /// </summary>
        internal WorkflowItem GetItem(string guid, WorkflowCompositeItem composite)
        {
            foreach (WorkflowItem item in this.GetCompositeChildren(composite))
            {
                if (item.GUID.Equals(guid))
                {
                    return item;
                }
                if (item is WorkflowGroup || item is WorkflowLoop)
                {
                    var i = this.GetItem(guid, item as WorkflowCompositeItem);
                    if (i != null)
                    {
                        return i;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works like GetItem but also asks each rule for an implementation with this id. It checks
        /// the item's own GUID first, then its implementations, then the subtree.
        /// </summary>
        internal object GetItemOrImpl(string id, WorkflowCompositeItem composite)
        {
            foreach (WorkflowItem item in this.GetCompositeChildren(composite))
            {
                if (item.GUID.Equals(id))
                {
                    return item;
                }

                if (item is IWorkflowActivity)
                {
                    var i = (item as IWorkflowActivity).GetImpl(id);
                    if (i != null)
                    {
                        return i;
                    }
                }

                if (item is WorkflowGroup || item is WorkflowLoop)
                {
                    var i = this.GetItemOrImpl(id, item as WorkflowCompositeItem);
                    if (i != null)
                    {
                        return i;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// At each level the first matching child is removed and the scan of that level stops.
        /// Before a match, every composite child is searched recursively.
        /// </summary>
        private void RemoveWorkflowItem(WorkflowCompositeItem vci, string guid)
        {
            foreach (var item in this.GetCompositeChildren(vci))
            {
                if (item.GUID.Equals(guid))
                {
                    vci.Children.Remove(item);
                    break;
                }

                if (item is WorkflowCompositeItem)
                {
                    this.RemoveWorkflowItem(item as WorkflowCompositeItem, guid);
                }
            }
        }

        /// <summary>
        /// Lazy iterator. Nothing happens until it is enumerated. Loops and groups are added to
        /// parent as a side effect of the first step, but rules only get Parent set and are
        /// yielded, so the caller has to add them. Children are created in the order loops, groups,
        /// rules, and display order comes from the later Id sort.
        /// </summary>
        public IEnumerable<WorkflowActivity> LoadCompositeChildren(XmlNode groupNode, WorkflowCompositeItem parent)
        {
            foreach (XmlNode node in groupNode.SelectNodes("loop"))
            {
                var loop = LoadLoop(node);
                parent.Children.Add(loop);
                loop.Parent = parent;
            }

            foreach (XmlNode node in groupNode.SelectNodes("group"))
            {
                var group = this.LoadGroup(node);
                parent.Children.Add(group);
                group.Parent = parent;
            }

            foreach (XmlNode node in groupNode.SelectNodes("rule"))
            {
                WorkflowActivity activity = new WorkflowActivity();
                activity.RuntimeData = this.MyContainer.RuntimeData;
                activity.ProfileData = this;
                activity.LoadFromXml(node, this._loopContextCounter);
                activity.Parent = parent;

                yield return activity;
            }
        }

        /// <summary>
        /// A linked_to value can take three forms. A path to an existing file pulls in all of that
        /// file's root groups and returns early, without loading this node's own children.
        /// "file|guid" loads that group's children. A bare GUID that is not a file is looked up in
        /// this same profile. If resolving the link fails, the group falls back to its own node's
        /// children.
        /// </summary>
        private WorkflowGroup LoadGroup(XmlNode g)
        {
            var group = new WorkflowGroup();
            group.RuntimeData = this.MyContainer.RuntimeData;
            group.ProfileData = this;
            group.LoadFromXml(g, this._loopContextCounter);

            XmlNode currentNode = g;
            XmlNode linkedToNode = g.SelectSingleNode("linked_to");
            var linkedTo = "";
            if (linkedToNode != null)
            {
                linkedTo = linkedToNode.InnerText;
            }

            if (!string.IsNullOrEmpty(linkedTo))
            {
                var xlinkedto = new XmlDocument();
                var linkedTo1 = linkedTo;
                // A value without "|" is first tried as a path. A failure to resolve it is
                // ignored, and the raw value is then tested with File.Exists.
                if (!linkedTo.Contains("|"))
                {
                    try
                    {
                        linkedTo1 = this.GetProfilePath(linkedTo);
                    }
                    catch
                    {
                    }
                }

                if (File.Exists(linkedTo1))
                {
                    try
                    {
                        xlinkedto.Load(linkedTo1);
                        LoadResourcesFromLinkedProfile(linkedTo1);

                        // One map serves all root groups taken from the linked file.
                        // ReGUID_Finalize can then also fix parameter references that point from
                        // one of those groups into another.
                        Dictionary<string, string> guidUpdates_DONOTUSE0 = new Dictionary<string, string>();
                        foreach (XmlNode n in xlinkedto.SelectNodes("//profile/group"))
                        {
                            if (n.Name.Equals("group"))
                            {
                                var lg = this.LoadGroup(n);
                                group.Children.Add(lg);
                                if (!string.IsNullOrEmpty(linkedTo))
                                {
                                    this.ReGUID(lg, guidUpdates_DONOTUSE0);
                                }
                            }
                        }
                        // ReGUID updates parameter references only for GUIDs already in the map at
                        // that point. This pass applies the full map to the whole subtree.
                        this.ReGUID_Finalize(group, guidUpdates_DONOTUSE0);

                        return group;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("Could not load referenced profile in {0}", linkedTo), ex);
                    }
                }
                else
                {
                    try
                    {
                        if (!linkedTo.Contains("|"))
                        {
                            // A bare GUID is turned into "<this profile path>|<guid>", so it
                            // points to a group in the same file.
                            linkedTo = this.FullName + "|" + linkedTo;
                        }

                        var profileName = this.GetProfilePath(linkedTo.Split('|')[0]);

                        xlinkedto.Load(profileName);
                        linkedToNode = xlinkedto.SelectSingleNode("//group[@guid='" + linkedTo.Split('|')[1] + "']");
                        if (linkedToNode == null)
                        {
                            throw new Exception("External Group not found.");
                        }
                        else
                        {
                            currentNode = linkedToNode;
                        }
                        LoadResourcesFromLinkedProfile(profileName, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("Could not load item referenced in {0}", linkedTo), ex);
                    }
                }
            }

            // Enumerating here also triggers the side effects that add loops and groups. The
            // source is currentNode, which is either the group's own node or the linked target.
            foreach (WorkflowActivity i in this.LoadCompositeChildren(currentNode, group))
            {
                group.Children.Add(i);
            }

            //last phase: no need to create a new group guid
            Dictionary<string, string> guidUpdates_DONOTUSE = new Dictionary<string, string>();
            // Content copied through a link gets new GUIDs, so two links to the same source do not
            // produce items with equal GUIDs. The group keeps its own GUID.
            if (!string.IsNullOrEmpty(linkedTo))
            {
                this.ReGUID(group, guidUpdates_DONOTUSE);
                this.ReGUID_Finalize(group, guidUpdates_DONOTUSE);
            }

            return group;
        }

        /// <summary>
        /// A loop link accepts only "file|guid" or a bare GUID, which means a loop in this same
        /// file. Unlike groups, a whole linked file cannot be pulled in.
        /// </summary>
        private WorkflowLoop LoadLoop(XmlNode g)
        {
            var loop = new WorkflowLoop();
            loop.RuntimeData = this.MyContainer.RuntimeData;
            loop.ProfileData = this;
            loop.LoadFromXml(g, this._loopContextCounter);
            // The loop itself loaded at the outer depth. Its children, loaded below, see one level
            // more.
            this._loopContextCounter++;


            XmlNode currentNode = g;
            XmlNode linkedToNode = g.SelectSingleNode("linked_to");
            var linkedTo = "";
            if (linkedToNode != null)
            {
                linkedTo = linkedToNode.InnerText;
            }

            if (!string.IsNullOrEmpty(linkedTo))
            {
                var xlinkedto = new XmlDocument();
                try
                {
                    if (!linkedTo.Contains("|"))
                    {
                        linkedTo = this.FullName + "|" + linkedTo;
                    }

                    var profileName = this.GetProfilePath(linkedTo.Split('|')[0]);

                    xlinkedto.Load(profileName);
                    linkedToNode = xlinkedto.SelectSingleNode("//loop[@guid='" + linkedTo.Split('|')[1] + "']");
                    if (linkedToNode == null)
                    {
                        throw new Exception("External Loop not found.");
                    }
                    else
                    {
                        currentNode = linkedToNode;
                    }
                    LoadResourcesFromLinkedProfile(profileName, false);
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Could not load item referenced in {0}", linkedTo), ex);
                }
            }

            foreach (WorkflowActivity activity in this.LoadCompositeChildren(currentNode, loop))
            {
                loop.Children.Add(activity);
            }

            // foreach and initrule come from the linked node when a link resolved, otherwise from
            // the loop's own node. If a linked init rule later gets a new GUID, ReGUID updates
            // InitActivity.
            loop.ForEach = currentNode.Attributes["foreach"].Value;
            loop.InitActivity = currentNode.Attributes["initrule"].Value;
            // Restores the depth for siblings loaded after this loop. It runs after the children
            // have been enumerated and created.
            this._loopContextCounter--;

            //last phase: no need to create a new group guid
            Dictionary<string, string> guidUpdates_DONOTUSE = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(linkedTo))
            {
                this.ReGUID(loop, guidUpdates_DONOTUSE);
                this.ReGUID_Finalize(loop, guidUpdates_DONOTUSE);
            }

            return loop;
        }

        /// <summary>
        /// Orders items by dotted Id, comparing segment by segment as numbers, with "," as the
        /// decimal separator. "1.2" sorts before "1.10" because 2 &lt; 10. "1" sorts before "1.1"
        /// because a shorter Id with an equal prefix comes first. A segment that fails to parse
        /// returns -1 at once. Null items sort first, and equal Ids return 0.
        /// </summary>
        private static int Compare_WorkflowItems(IWorkflowItem item1, IWorkflowItem item2)
        {
            var culture = (NumberFormatInfo)CultureInfo.GetCultureInfo(CultureInfo.InvariantCulture.LCID).NumberFormat.Clone();
            culture.NumberDecimalSeparator = ",";

            if (item1 is null)
            {
                if (item2 is null)
                {
                    return 0;
                }

                return -1;
            }

            if (item2 is null)
            {
                return 1;
            }

            if (item1.Id.Equals(item2.Id))
                return 0;

            var items1 = item1.Id.Split('.');
            var items2 = item2.Id.Split('.');

            // item1 has more segments. If every segment of item2 matches, 1 puts the shallower
            // item2 first.
            if (items1.Length > items2.Length)
            {
                //item2 is less deep nested in id-structure
                for (int i = 0; i < items2.Length; i++)
                {
                    try
                    {
                        if (Convert.ToSingle(items2[i], culture) > Convert.ToSingle(items1[i], culture))
                        {
                            return -1;
                        }
                        else if (Convert.ToSingle(items2[i], culture) < Convert.ToSingle(items1[i], culture))
                        {
                            return 1;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }

                return 1;
            }

            // item1 is no deeper than item2. If every segment matches, -1 puts item1 first.
            for (int i = 0; i < items1.Length; i++)
            {
                try
                {
                    if (Convert.ToSingle(items2[i], culture) > Convert.ToSingle(items1[i], culture))
                    {
                        return -1;
                    }
                    else if (Convert.ToSingle(items2[i], culture) < Convert.ToSingle(items1[i], culture))
                    {
                        return 1;
                    }
                }
                catch
                {
                    return -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Appends settings, severities and definitions under XProfile's root element, so XProfile
        /// must already have one. Settings are written sorted by key, and only those whose license
        /// level is not None.
        /// </summary>
        private void SaveSettings(bool updateResX)
        {
            XmlNode p = this.XProfile.DocumentElement;
            XmlNode s = p.AppendChild(this.XProfile.Child("settings", ""));

            // The resource type is the file name without its last extension. For example,
            // "a.b.xml" gives "a.b".
            string resxType = new FileInfo(this.FullName).Name; 
            resxType = resxType.Contains(".") ? resxType.Substring(0, resxType.LastIndexOf(".")) : resxType;

            SortedDictionary<string, ProfileSetting> settingCopy_DONOTUSE = new SortedDictionary<string, ProfileSetting>(); 
            foreach (var kvp in this.Settings)
            {
                try
                {
                    settingCopy_DONOTUSE.Add(kvp.Key, kvp.Value);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    Logger.Info("Caused by:" + kvp.Key);
                }
            }

            foreach (var kvp in settingCopy_DONOTUSE)
            {
                if (kvp.Value.LicenseLevel != LicenseLevel.None)
                {
                    // The value is written as its ToString text with non-XML characters replaced.
                    XmlNode node = s.AppendChild(this.XProfile.Child("setting", XmlHelper.ReplaceNonXmlChars(kvp.Value.Value.ToString())));
                    this.XProfile.Append(node, "@name", kvp.Key);
                    this.XProfile.Append(node, "@license_level", kvp.Value.LicenseLevel.ToString());
                    this.XProfile.Append(node, "@regex", kvp.Value.SettingRegEx.ToString());
                    this.XProfile.Append(node, "@type", kvp.Value.SettingType.ToString());
                    if (updateResX)
                    {
                        // The resource entry uses the help text, or the key itself when there is
                        // no help text.
                        this.UpdateResxData(resxType, kvp.Key, string.IsNullOrEmpty(kvp.Value.SettingHelp) ? kvp.Key : kvp.Value.SettingHelp);
                    }
                }
            }

            //always write
            XmlNode severities = p.AppendChild(this.XProfile.Child("severities", ""));
            // Writes the colour read from the profile, not the possibly overridden DefaultColor.
            severities.Attributes.Append(this.XProfile.Attr("default_color", this.DefaultColorInProfile));
            //Those need to be written sorted ascending by severity level. Stable sort needed to preserve order of severities at identical severities.
            List<int> severitySort = new List<int>();
            foreach (Severity e in Severities)
            {
                severitySort.Add(e.Level);
            }
            severitySort.Sort();
            foreach(int lvl in severitySort)
            {
                Severity e = Severities.Where(xx => xx.Level.Equals(lvl)).First();
                XmlNode severity = severities.AppendChild(this.XProfile.Child("severity", ""));
                this.XProfile.Append(severity, "@level", e.Level.ToString());
                // A severity whose I18N is empty or not a GUID gets a new GUID, and the change is
                // made on the Severity object itself. A level-based key such as "2" from
                // LoadSeverities is therefore replaced on the first save.
                if (string.IsNullOrEmpty(e.I18N) || !Guid.TryParse(e.I18N, out var n1))
                {
                    e.I18N = Guid.NewGuid().ToString();
                }
                this.XProfile.Append(severity, "@name", e.I18N);
                this.XProfile.Append(severity, "@reportcolor", e.Color);

                //save I18N to resourcefile
                if (updateResX)
                {
                    this.UpdateResxData(resxType, "i18n_severity_" + e.I18N, XmlHelper.ReplaceNonXmlChars(e.Name));
                }
            }

            // === Save the backbone definitions ===
            var allDefs = p.AppendChild(this.XProfile.Child("definitions", ""));

            // Only definitions this profile allows are written. naming_mode is "strict" or empty,
            // and naming_file is written only when set.
            foreach (KeyValuePair<string, BackboneDefinition> kvp in this.BackboneDefinitions)
            {
                if (kvp.Value.IsAllowed)
                {
                    var version = allDefs.AppendChild(this.XProfile.Child("version", ""));
                    this.XProfile.Append(version, "@id", kvp.Key);
                    this.XProfile.Append(version, "@versionno", kvp.Value.Version);
                    this.XProfile.Append(version, "@description", XmlHelper.ReplaceNonXmlChars(kvp.Value.Description));
                    this.XProfile.Append(version, "@naming_mode", kvp.Value.IsStrictNaming ? "strict" : "");
                    if (!string.IsNullOrEmpty(kvp.Value.NamingFile))
                    {
                        this.XProfile.Append(version, "@naming_file", kvp.Value.NamingFile);
                    }
                }
            }
        }

        /// <summary>
        /// Counts enabled items whose ProgressAnchor is above -1. A root group is counted and
        /// always descended into. Deeper down, the helper descends only into composites that are
        /// not themselves counted. For example, an anchored root with two anchored child groups
        /// gives 3, and rules below those children are not counted.
        /// </summary>
        internal int GetProgressAnchorCount()
        {
            int result = 0;

            foreach (WorkflowGroup group in this.GetRootGroups())
            {
                if (group.ProgressAnchor > -1 && group.IsEnabled)
                {
                    result += 1;
                }
                result += this.GetProgressAnchorCount(group);
            }

            return result;
        }

        /// <summary>
        /// An item that counts as an anchor is not descended into. Other non-activity children are
        /// searched recursively.
        /// </summary>
        private int GetProgressAnchorCount(WorkflowCompositeItem g)
        {
            int result = 0;

            if (g.Children == null)
            {
                return 0;
            }

            foreach (var ci in g.Children)
            {
                if (ci.ProgressAnchor > -1 && ci.IsEnabled)
                {
                    result += 1;
                }
                else if (ci is WorkflowActivity == false)
                {
                    result += this.GetProgressAnchorCount(ci as WorkflowCompositeItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the meta text of each implementation of each enabled rule against the extension
        /// license, then recurses into enabled groups and loops only. The first unlicensed
        /// extension throws ProfileNotLicensedException.
        /// </summary>
        private void CheckEnabledRules(XmlNode n)
        {
            foreach (XmlNode n1 in n.SelectNodes("rule[@enabled='true']/implementation/meta"))
            {
                if (!this.CheckExtensionLicense(n1.InnerText))
                {
                    throw new ProfileNotLicensedException("i18n_profile_not_licensed".L10N(), ProfileNotLicensedReason.Extension);
                }
            }

            foreach (XmlNode group in n.SelectNodes("group[@enabled='true']"))
            {
                this.CheckEnabledRules(group);
            }

            foreach (XmlNode loop in n.SelectNodes("loop[@enabled='true']"))
            {
                this.CheckEnabledRules(loop);
            }
        }

        /// <summary>
        /// Protected profiles report clean unless promptProtected is true. Otherwise the profile is
        /// dirty as soon as one setting element's text in XProfile differs from the string form of
        /// the in-memory value.
        /// </summary>
        public bool CheckSettingsDirtyStatus(bool promptProtected)
        {
            if (this.IsProtected && !promptProtected)
            {
                return false;
            }

            foreach (XmlNode node in this.XProfile.SelectNodes("//profile/settings/setting"))
            {
                if (!node.InnerText.Equals(this.Settings[node.GetXmlValue("@name", "")].Value.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the names of the item and all its ancestors, root first. For example, "Root / Sub
        /// / Item".
        /// </summary>
        private string GetFullGroupName(IWorkflowCompositeItem group)
        {
            var item = (IWorkflowItem)group;
            var res = item.Name;
            item = item.Parent;

            while (item != null)
            {
                res = item.Name + " / " + res;
                item = item.Parent;
            }

            return res;
        }

        /// <summary>
        /// Static because it is passed as a validation delegate. It marks any reported validation
        /// event as a failure of the current validation.
        /// </summary>
        private static void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            _profileValidationFailed = true;
            Logger.Error(e.Message);
        }

        /// <summary>
        /// Definitions embedded in the profile load first. Definitions.xml then adds only ids not
        /// already present, so embedded versions take precedence.
        /// </summary>
        private void LoadBackboneDefinitions()
        {
            this.BackboneDefinitions = new Dictionary<string, BackboneDefinition>();

            LoadDefinitions(this.XProfile.SelectNodes("//resx/definitions/version"));

            var defFileLoc = Path.Combine(Path.Combine(Config.ConfigPath, "DTD"), "Definitions.xml");
            if (!File.Exists(defFileLoc))
            {
                // When the config DTD folder has no Definitions.xml, the folder named by the
                // evalidator_config_folder app setting is used. Its default is a folder under the
                // common application data directory.
                string evalidatorProfile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!evalidatorProfile.EndsWith("\\"))
                {
                    evalidatorProfile = evalidatorProfile + "\\";
                }
                evalidatorProfile = Path.Combine(evalidatorProfile, "ZALVAVIA Life Sciences\\eValidator\\");
                defFileLoc = Path.Combine(Path.Combine(Config.GetAppSetting<string>("evalidator_config_folder", evalidatorProfile), "DTD"), "Definitions.xml");
            }
            if (File.Exists(defFileLoc))
            {
                var doc = new XmlDocument();
                doc.Load(defFileLoc);
                LoadDefinitions(doc.SelectNodes("//definitions/version"));
            }
        }

        /// <summary>
        /// Version ids are lower-cased, and the first definition of an id wins. Inside one version,
        /// two definition files with the same type make Dictionary.Add throw. That ends this load,
        /// and LoadProfile logs it.
        /// </summary>
        private void LoadDefinitions(XmlNodeList nl)
        {
            foreach (XmlNode version in nl)
            {
                if (!this.BackboneDefinitions.ContainsKey(version.SelectSingleNode("@id").InnerText.ToLower()))
                {
                    var d = new BackboneDefinition();
                    d.ContentXPath = version.SelectSingleNode("xpath_contentelements").ValueFromNode<string>("");
                    d.ChecksumXPath = version.SelectSingleNode("xpath_checksum").ValueFromNode<string>("@checksum");
                    d.ChecksumTypeXPath = version.SelectSingleNode("xpath_checksum_type").ValueFromNode<string>("@checksum-type");
                    d.HREFXPath = version.SelectSingleNode("xpath_href").ValueFromNode<string>("@xlink:href");
                    d.OperationXPath = version.SelectSingleNode("xpath_operation").ValueFromNode<string>("@operation");
                    d.ModifiedFileXPath = version.SelectSingleNode("xpath_modified_file").ValueFromNode<string>("@modified-file");
                    d.LeafXPath = version.SelectSingleNode("xpath_leaf").ValueFromNode<string>("//xxx:leaf");

                    d.DefinitionFiles = new Dictionary<string, DefinitionFile>();
                    d.NameSpaces = new Dictionary<string, string>();

                    foreach (XmlNode definition in version.SelectNodes("definition/file"))
                    {
                        var defFile = new DefinitionFile(definition.SelectSingleNode("@path").InnerText, definition.SelectSingleNode("@checksum").InnerText, definition.SelectSingleNode("@validation").ValueFromNode<bool>(false));
                        d.DefinitionFiles.Add(definition.SelectSingleNode("@type").InnerText, defFile);

                        if (definition.SelectSingleNode("@validation").ValueFromNode<bool>(false))
                        {
                            d.DTDorSchemaFile = definition.SelectSingleNode("@path").InnerText;
                        }

                        // Each definition file's checksum is also stored as a setting with
                        // LicenseLevel.None, so it is never saved. For example, id "x1" and path
                        // "a.dtd" give the key "[checksum][x1]a.dtd".
                        this.Set(string.Format("[checksum][{0}]{1}", version.SelectSingleNode("@id").InnerText, definition.SelectSingleNode("@path").InnerText).ToLower(), definition.SelectSingleNode("@checksum").InnerText, LicenseLevel.None);
                    }

                    foreach (XmlNode n in version.SelectNodes("namespace"))
                    {
                        d.NameSpaces.Add(n.SelectSingleNode("@tag").InnerText, n.InnerText);
                    }

                    d.Description = version.SelectSingleNode("@description").ValueFromNode<string>("").L10N();
                    d.Id = version.SelectSingleNode("@id").InnerText.ToLower();
                    d.IdentXPath = version.SelectSingleNode("xpath_identify").ValueFromNode<string>("");
                    d.IndexFiles = version.SelectSingleNode("indexfiles").ValueFromNode<string>("");
                    // The XPath matches a definitions/version element anywhere in XProfile,
                    // including under //resx.
                    d.IsAllowed = this.XProfile.SelectSingleNode(string.Format("//definitions/version[@id='{0}']", d.Id)) != null;
                    d.NamingFile = "";
                    d.NamingFile = version.SelectSingleNode("@naming_file").ValueFromNode<string>("");
                    d.IsStrictNaming = version.SelectSingleNode("@naming_mode").ValueFromNode<string>("").Equals("strict", StringComparison.InvariantCultureIgnoreCase);
                    d.Version = version.SelectSingleNode("@versionno").InnerText;
                    d.SchemaLocation = version.SelectSingleNode("schema_location").ValueFromNode<string>("");
                    d.SchemaNamespace = version.SelectSingleNode("schema_namespace").ValueFromNode<string>("");

                    // For allowed definitions, the profile's own definitions entry can override
                    // the naming file and the strict naming mode.
                    if (d.IsAllowed)
                    {
                        d.NamingFile = this.XProfile.SelectSingleNode(string.Format("//profile/definitions/version[@id='{0}']/@naming_file", d.Id)).ValueFromNode<string>(d.NamingFile);
                        var namingMode = this.XProfile.SelectSingleNode(string.Format("//profile/definitions/version[@id='{0}']/@naming_mode", d.Id)).ValueFromNode<string>("");
                        if (namingMode != null)
                        {
                            d.IsStrictNaming = namingMode.Equals("strict", StringComparison.InvariantCultureIgnoreCase);
                        }
                    }

                    this.BackboneDefinitions.Add(d.Id, d);
                }
            }
        }

        /// <summary>
        /// Loads the file with whitespace kept and decrypts it in place. It then requires a profile
        /// root element, runs schema validation except for encrypted profiles or when the container
        /// skips validation, and checks signatures. Unless the license is a mockup, it then
        /// enforces the license rules for unsigned profiles, customer-signed profiles, profile ids
        /// and extensions.
        /// </summary>
        private XmlDocument CheckLicenseAndDecrypt(string profile)
        {
            var result = new XmlDocument();

            try
            {
                result.PreserveWhitespace = true;
                result.Load(profile);
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error loading profile {0}", profile), ex);
                throw;
            }

            // Decryption changes result in place, before the root name check, so encrypted
            // profiles are checked on their decrypted content.
            IsEncrypted = DecryptProfile(result);

            try
            {
                if (!result.DocumentElement.Name.Equals("profile"))
                { throw new Exception("i18n_profile_not_valid".L10N()); }
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error loading profile {0}", profile), ex);
                throw;
            }

            if (!this.IsEncrypted && !EngineContainer.SkipProfileValidation)
            {
                _profileValidationFailed = false;
                // Validation reads the file from disk again rather than using the document already
                // in memory.
                XmlHelper.ValidateXmlFile_Schema(profile, ProfileData.ValidationCallBack, Path.Combine(Path.Combine(Config.ConfigPath, "Profiles"), "profile.xsd"), "");
                if (_profileValidationFailed)
                {
                    throw new Exception("i18n_profile_not_valid".L10N());
                }
            }

            // Check profile signature & signing key and profile lic
            var flag1 = XmlHelper.VerifyXmlFile(profile, "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", true, true);
            var flag2 = false;
            if (!flag1)
            { // check customer key
                flag2 = XmlHelper.VerifyXmlFile(profile, "<RSAKeyValue><Modulus>rnmkE9BYw65NizlE+nZtgE296M9HSLDpjDhZ9lGO7EzQ8tfQQ5LJCWLJZ1BJkAsiSpXqWlTekBxJQMGhODGfXmZeHXWoHkiWNjldAykvWFdubXSUySEcCAKuSdHVJ1Vzf8Rjw8O+KObDBqjjh0POrWfeBt5abz9SBQQxAbtQnW8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", true, true);
            }

            // is_protected defaults to true and only narrows IsProtected_ZALVAVIA; a vendor
            // signature with is_protected="false" counts as unprotected.
            var g = result.DocumentElement.GetXmlValue("@is_protected", "true").BoolFromString();

            var id = result.DocumentElement.GetXmlValue("@profile_id", "").ToLower();
            // The flag combinations work out as follows. First key with is_protected true gives
            // vendor protection. First key with is_protected false gives no protection. Second key
            // gives customer protection. No valid signature gives no protection.
            this.IsProtected_ZALVAVIA = flag1 && g;
            this.IsProtected_Custom = flag2;
            this.IsProtected = flag2 || this.IsProtected_ZALVAVIA;

            //license needed for unsigned profile
            if (!EngineContainer.LicenseData.IsMockup)
            {
                // An unprotected profile needs an activated license with the unsigned-profiles
                // feature.
                if (!this.IsProtected)
                {
                    if (EngineContainer.LicenseData.IsActivated == false || !EngineContainer.LicenseData.GetLicenseValue("lickey_feature_allow_unsigned_profiles").BoolFromString())
                    {
                        Logger.Error(handler => handler("{0} : {1}", "i18n_unprotected_profile_not_allowed".L10N(), Name));
                        throw new ProfileNotLicensedException("i18n_unprotected_profile_not_allowed".L10N(), ProfileNotLicensedReason.Unsigned);
                    }
                }
                //license needed for customer signed profile
                if (this.IsProtected_Custom)
                {
                    if (EngineContainer.LicenseData.IsActivated == false || !EngineContainer.LicenseData.GetLicenseValue("lickey_feature_allow_customer_signed_profiles").BoolFromString())
                    {
                        Logger.Error(handler => handler("{0} : {1}", "i18n_customer_protected_profile_not_allowed".L10N(), Name));
                        throw new ProfileNotLicensedException("i18n_customer_protected_profile_not_allowed".L10N(), ProfileNotLicensedReason.CustomerSigned);
                    }
                }

                // The attribute is a regular expression matched unanchored against the license
                // type name. It defaults to "NOTSPECIFIED".
                string allowedWithLicenseType = result.DocumentElement.GetXmlValue("@allowed_with_license_type", "NOTSPECIFIED");

                if (!string.IsNullOrEmpty(id))
                {
                    LicenseType licenseType = EngineContainer.LicenseData.LicenseType;

                    // When the license type does not match, the profile id must appear in
                    // lickey_licensed_profiles, or some license key must end with the id and have
                    // a true value, or the list must be exactly "*". For example, id "abc" with
                    // the list "xyz,abc" passes.
                    if (!Regex.IsMatch(licenseType.ToString(), allowedWithLicenseType))
                    {
                        var sss = EngineContainer.LicenseData.GetLicenseValue("lickey_licensed_profiles");
                        foreach (DictionaryEntry entry in EngineContainer.LicenseData.GetLicenseValues())
                        {
                            if (entry.Key.ToString().EndsWith(id, StringComparison.InvariantCultureIgnoreCase) && entry.Value.BoolFromString())
                            {
                                sss += id;
                            }
                        }

                        if (string.IsNullOrEmpty(sss) || (!sss.ToLower().Contains(id.ToLower()) && !sss.Equals("*")))
                        {
                            Logger.Error(handler => handler("{0} : {1}", "i18n_profile_id_not_licensed".L10N(), Name));
                            throw new ProfileNotLicensedException("i18n_profile_id_not_licensed".L10N(), ProfileNotLicensedReason.ProfileId);
                        }
                    }
                }

                //check extensions license
                foreach (XmlNode n in result.SelectNodes("//group[@enabled='true']"))
                {
                    this.CheckEnabledRules(n);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false and leaves xDoc alone when it holds no encrypted content. Otherwise it
        /// reads the algorithm name from the license, using "aes" when the secured lookup throws,
        /// and decrypts in place. Any exception in this process, including the no-key ones thrown
        /// inside the try, reaches the caller as a wrong-key ProfileNotLicensedException with the
        /// original as its inner exception.
        /// </summary>
        public static bool DecryptProfile(XmlDocument xDoc)
        {
            if (!EncryptDecrypt_KeyBased.IsEncrypted(xDoc)) return false;
            try
            {
                SecureString algSecure;
                try
                {
                    algSecure = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_alg");
                }
                catch
                {
                    // Fallback to retrieve older keys before implementation of SecuredKeys
                    algSecure = EncryptDecrypt_KeyBased.StringToSecureString("aes");
                }
                
                if (algSecure != null)
                {
                    string algorithm = EncryptDecrypt_KeyBased.SecureStringToString(algSecure);
                    // The key container is assigned to a static member of the decryption helper,
                    // so it stays set after this call.
                    EncryptDecrypt_KeyBased.KeyContainerXml = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_key_container");
                    if (algorithm.Equals("aes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        EncryptDecrypt_KeyBased.Decrypt_AES(xDoc);
                    }
                    else if (algorithm.Equals("rsa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        EncryptDecrypt_KeyBased.Decrypt_RSA(xDoc, null);
                    }
                    else
                    {
                        throw new ProfileNotLicensedException("i18n_encrypted_profile_not_licensed_no_key".L10N(), ProfileNotLicensedReason.EncryptionKey);
                    }
                }
                else
                {
                    throw new ProfileNotLicensedException("i18n_encrypted_profile_not_licensed_no_key".L10N(), ProfileNotLicensedReason.EncryptionKey);
                }
            }
            catch (Exception ex)
            {
                throw new ProfileNotLicensedException("i18n_encrypted_profile_not_licensed_wrong_key".L10N(), ProfileNotLicensedReason.EncryptionKey, ex);
            }
            return true;
        }

        /// <summary>
        /// Verifies if backbone that is added through license file is actually registered in profile.
        /// </summary>
        private void CheckLicensedBackbones()
        {
            var lic = EngineContainer.LicenseData.GetLicenseValue("lickey_regionals");

            if (lic == null)
            {
                lic = "";
            }

            if (!lic.Trim().Equals("*"))
            {
                if (!lic.Contains("ich"))
                {
                    lic += ",ich";
                }
                if (!lic.Contains("stf"))
                {
                    lic += ",stf";
                }
            }

            if (!lic.Trim().Equals("*") && !this.IsProtected_ZALVAVIA)
            {
                // The check is skipped only when all three hold: the profile is a trigger,
                // p_check_backbones_lic is false, and the report title equals that exact text.
                if (!Get<bool>("p_profile_is_trigger", false) || Get<bool>("p_check_backbones_lic", true)
                    || !Get<string>("p_report_title", "").Equals("Automatic Submission Format Detection Profile"))
                {
                    foreach (var key in this.BackboneDefinitions.Keys)
                    {
                        var lic2Found = false;
                        if (this.BackboneDefinitions[key].IsAllowed)
                        {
                            foreach (var l2 in lic.Split(','))
                            {
                                // The match is a case-insensitive prefix test on the definition
                                // id, and empty list entries are ignored.
                                if (!string.IsNullOrEmpty(l2) && key.StartsWith(l2.Trim(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    lic2Found = true;
                                    break;
                                }
                            }
                            if (!lic2Found)
                            {
                                throw new ProfileNotLicensedException("i18n_profile_not_licensed".L10N(), ProfileNotLicensedReason.Region);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the extension method's license key, or an empty string when the method is
        /// unknown or has no key.
        /// </summary>
        private string GetExtensionLicense(string metaId)
        {
            // Get the license string for the specified step
            WorkflowExtensionMethod workflowExtensionMethod = this.MyContainer.GetExtensionMethod(metaId, false);
            string licenseString = string.Empty;
            if (workflowExtensionMethod != null && workflowExtensionMethod.LicKey != null)
            {
                licenseString = workflowExtensionMethod.LicKey;
            }

            return licenseString;
        }

        /// <summary>
        /// The checks run in this order. An evaluation license denies. OEM mode allows. A missing
        /// extensions value denies. "*" allows. An unknown method, or one without a key, is
        /// allowed. Otherwise the method's key must occur as a substring of the extensions value.
        /// </summary>
        private bool CheckExtensionLicense(string metaid)
        {
            if (EngineContainer.LicenseData.LicenseType == LicenseType.Evaluation)
            {
                return false;
            }

            if (EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_mode").BoolFromString())
            {
                return true;
            }

            if (EngineContainer.LicenseData.GetLicenseValue("lickey_extensions") == null)
            {
                return false; // don't allow anything
            }

            // allow wildcard
            if (EngineContainer.LicenseData.GetLicenseValue("lickey_extensions").Equals("*"))
            {
                return true;
            }

            WorkflowExtensionMethod workflowExtensionMethod = this.MyContainer.GetExtensionMethod(metaid, false);
            if (workflowExtensionMethod == null || string.IsNullOrEmpty(workflowExtensionMethod.LicKey)
                || EngineContainer.LicenseData.GetLicenseValue("lickey_extensions").Contains(workflowExtensionMethod.LicKey))
            {
                return true;
            }

            Logger.Info(handler => handler("Not Licensed{0}", workflowExtensionMethod.LicKey));
            return false;
        }

        /// <summary>
        /// Missing attributes fall back to level 1, the level number as I18N key, and the colour
        /// Red. Name is localized from "i18n_severity_" plus the I18N key.
        /// </summary>
        private void LoadSeverities()
        {
            foreach (XmlNode node in this.XProfile.SelectNodes("//profile/severities/severity"))
            {
                Severity sev = new Severity();
                sev.Level = node.SelectSingleNode("@level").ValueFromNode<int>(1);
                sev.I18N = node.SelectSingleNode("@name").ValueFromNode<string>(sev.Level.ToString());
                sev.Name = ("i18n_severity_" + sev.I18N).L10N();
                sev.Color = node.SelectSingleNode("@reportcolor").ValueFromNode<string>("Red");
                this.Severities.Add(sev);
            }
            this.DefaultColor = this.XProfile.SelectSingleNode("//severities/@default_color").ValueFromNode<string>("Green");

            // override global success color if defined globally using setting
            string value = ZALVAVIA.Automator.Globals.Config.GetAppSetting<string>("override_success_color", this.DefaultColor);
            if (!string.IsNullOrEmpty(value))
            {
                DefaultColorInProfile = DefaultColor;
                this.DefaultColor = value;
            }
        }

        /// <summary>
        /// Copies the inner XML of //resx/custom into CustomData. It is exposed through two
        /// settings: p_custom_data_embedded_ holds the content, and p_custom_data_embedded holds
        /// the name of that content setting. Enumerations found under custom are then rebuilt, with
        /// duplicate names ignored after the first and values kept in document order.
        /// </summary>
        private void LoadCustomEnums()
        {
            XmlDocument xprofile = this.XProfile;
            try
            {
                // When XProfile is null, a document stored in the setting "[xdoc]xprofile" is
                // used. If that lookup fails and xprofile stays null, the SelectSingleNode below
                // throws to the caller.
                if (xprofile == null)
                {
                    xprofile = Get<XmlDocument>("[xdoc]xprofile");
                }
            }
            catch
            {
                // please call LoadCustomEnums when XProfile is filled
            }

            //embedded custom data
            CustomData = "";
            XmlNode resxNode = xprofile.SelectSingleNode("//resx/custom");
            if (resxNode != null)
            {
                CustomData = resxNode.InnerXml;
            }
            if (!this.Settings.ContainsKey("p_custom_data_embedded_"))
            {
                this.Settings.Add("p_custom_data_embedded_", new ProfileSetting(LicenseLevel.None, CustomData));
            }
            if (!this.Settings.ContainsKey("p_custom_data_embedded"))
            {
                this.Settings.Add("p_custom_data_embedded", new ProfileSetting(LicenseLevel.None, "p_custom_data_embedded_"));
            }

            // Both values are overwritten on every call, so CustomData read from XProfile replaces
            // any restored value.
            this.Settings["p_custom_data_embedded_"].Value = CustomData;
            this.Settings["p_custom_data_embedded"].Value = "p_custom_data_embedded_";

            XmlNodeList enumNodes = xprofile.SelectNodes("//custom/descendant-or-self::enumeration");
            if (enumNodes != null)
            {
                CustomEnums = new Dictionary<string, List<string>>();

                foreach (XmlNode nodeEnum in enumNodes)
                {
                    try
                    {
                        // ignore duplicates
                        if (CustomEnums.ContainsKey(nodeEnum.Attributes["name"].Value))
                        {
                            continue;
                        }

                        CustomEnums.Add(nodeEnum.Attributes["name"].Value, new List<string>());
                        foreach (XmlNode nodeVal in nodeEnum.SelectNodes("value"))
                        {
                            CustomEnums[nodeEnum.Attributes["name"].Value].Add(nodeVal.InnerText);
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Each codebase element becomes a standalone document keyed by its key attribute. A
        /// duplicate or missing key is logged, and the first entry is kept.
        /// </summary>
        private void LoadNamingFilesEmbedded()
        {
            foreach (XmlNode node in XProfile.SelectNodes("//resx/naming/codebase"))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(node.OuterXml); // It is just a fragment not a complete naming file, the key is a replacement for the file name
                try
                {
                    NamingFilesEmbedded.Add(node.Attributes["key"].Value, xdoc);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error loading embedded naming config", ex);
                }
            }
        }

        /// <summary>
        /// Reuses the existing resx element, or prepends a new one to the root, and appends a new
        /// custom element holding CustomData as inner XML.
        /// </summary>
        private void SaveCustomData()
        {
            XmlNode resx = XProfile.SelectSingleNode("//resx");
            if (resx == null)
            {
                resx = XProfile.DocumentElement.PrependChild(XProfile.Child("resx", ""));
            }

            resx.AppendChild(XProfile.Child("custom", "")).InnerXml = CustomData;
        }

        /// <summary>
        /// When the profile embeds resx data with a root element, the whole resx element is written
        /// to a UTF-8 stream and registered under the file name. Its culture defaults to en-US. A
        /// based_on profile then loads its own resources and ends the method. Otherwise resources
        /// named after the file without extension are loaded.
        /// </summary>
        private void LoadResources(string profile, bool forceReload = true)
        {
            bool customResourcesLoaded = false;
            if (XProfile.SelectSingleNode("//resx/root") != null)
            {
                var resxEntry = XProfile.SelectSingleNode("//resx");
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms, Encoding.UTF8);
                sw.Write(resxEntry.OuterXml);
                sw.Flush();
                
                _cultureInProfile = ""; //reset
                if (resxEntry.Attributes["culture"] != null)
                {
                    _cultureInProfile = resxEntry.Attributes["culture"].Value;
                }
                if (string.IsNullOrEmpty(_cultureInProfile))
                {
                    _cultureInProfile = "en-US";
                }

                // Resources go into this instance's LocalizationScope, and Name is localized again
                // now that the profile's own resources are available.
                I18N.LoadCustomResourceFromStream(new FileInfo(profile).Name, ms, _cultureInProfile, forceReload, LocalizationScope);
                Name = new FileInfo(profile).Name.L10N();

                customResourcesLoaded = true;
            }

            string profilePath = XProfile.DocumentElement.GetXmlValue("@based_on", "");
            if (!string.IsNullOrEmpty(profilePath))
            {
                BasedOnProfile = profilePath;
                I18N.LoadCustomResources(profilePath, !customResourcesLoaded, LocalizationScope);
                return;
            }

            var resxType = new FileInfo(profile).Name;
            resxType = resxType.Contains(".") ? resxType.Substring(0, resxType.LastIndexOf(".")) : resxType;
            I18N.LoadCustomResources(resxType, !customResourcesLoaded, LocalizationScope);
        }

        /// <summary>
        /// Same resource loading as LoadResources, but for a linked file. It ignores based_on,
        /// leaves Name and _cultureInProfile untouched, and shares this profile's
        /// LocalizationScope.
        /// </summary>
        public void LoadResourcesFromLinkedProfile(string profile, bool forceReload = true)
        {
            XmlDocument xlinkedto = new XmlDocument();
            xlinkedto.Load(profile);

            bool customResourcesLoaded = false;
            if (xlinkedto.SelectSingleNode("//resx/root") != null)
            {
                var resxEntry = xlinkedto.SelectSingleNode("//resx");
                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms, Encoding.UTF8);
                sw.Write(resxEntry.OuterXml);
                sw.Flush();
                var culture = "";
                if (resxEntry.Attributes["culture"] != null)
                {
                    culture = resxEntry.Attributes["culture"].Value;
                }
                if (string.IsNullOrEmpty(culture))
                {
                    culture = "en-US";
                }
                I18N.LoadCustomResourceFromStream(new FileInfo(profile).Name, ms, culture, forceReload, LocalizationScope);

                customResourcesLoaded = true;
            }

            var resxType = new FileInfo(profile).Name;
            resxType = resxType.Contains(".") ? resxType.Substring(0, resxType.LastIndexOf(".")) : resxType;
            I18N.LoadCustomResources(resxType, !customResourcesLoaded, LocalizationScope);
        }

        // note is optional
        internal void UpdateResxData(string resxType, string i18n, string l10n, string note = null)
        {
            var path = Path.Combine(Config.ConfigPath, "Resources");
            var d = new DirectoryInfo(path);

            XmlDocument template = new XmlDocument();
            template.Load(Path.Combine(path, "ZALVAVIA.Automator.Template.en-US.resources.resx"));
            // A profile without resx gets one prepended, holding a copy of the template's root
            // element, so root below can be found.
            if (XProfile.SelectSingleNode("//resx") == null)
            {
                XProfile.DocumentElement.PrependChild(XProfile.Child("resx", "")).AppendChild(XProfile.ImportNode(template.DocumentElement, true));
            }

            XmlNode root = XProfile.SelectSingleNode("//resx/root");
            // The XPath starts with //, so it searches the whole document for a data entry with
            // this name, not only under root.
            XmlNode d1 = root.SelectSingleNode(string.Format("//data[@name='{0}']", i18n));
            if (d1 == null)
            {
                XmlNode data = XProfile.Append(root, "data", "");
                data.AppendChild(XProfile.Child("value", l10n));
                data.AppendChild(XProfile.Child("comment", note != null ? note : ""));
                data.Attributes.Append(XProfile.Attr("name", i18n));
                data.Attributes.Append(XProfile.Attr("xml:space", "preserve"));
            }
            else
            {
                // An existing entry's value changes only when the text differs, and its comment is
                // left alone.
                if (!d1.SelectSingleNode("value").InnerText.Equals(l10n))
                {
                    d1.SelectSingleNode("value").InnerText = l10n;
                }
            }
        }

        /// <summary>
        /// Looks at direct children in Id order. Below any child that is not a rule it uses
        /// GetItem, so a match at any depth counts.
        /// </summary>
        internal bool ContainsChild(IWorkflowCompositeItem item, string childGUID)
        {
            foreach (var child in this.GetCompositeChildren(item))
            {
                if (child.GUID.Equals(childGUID))
                {
                    return true;
                }
                else if (child is not WorkflowActivity && this.GetItem(childGUID, child as WorkflowCompositeItem) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when file has no directory part. Each setting with a non-null value is
        /// serialized with an XmlSerializer for its runtime type, so an int 5 becomes an int
        /// element holding 5 inside a variable element carrying the name. Keys starting with an
        /// entry of the exclusion list are skipped, except p_profile_resume_at when a resume point
        /// is configured. Failures are logged per variable.
        /// </summary>
        internal void SaveVariables(string file)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(file)))
            {
                return;
            }

            XmlDocument v = new XmlDocument();
            XmlDocument v2 = new XmlDocument();
            XmlNode root = v.AppendChild(v.Child("variables", ""));

            bool resumepoint = MyContainer.RuntimeData.Get<bool>("r_is_configured_resumepoint", false);


            foreach (var kvp in Settings)
            {
                if (kvp.Value != null && kvp.Value.Value != null)
                {
                    bool ignore = false;

                    var exclusions = Config.GetAppSetting<string>("jobhandler_svc_persistence_exclude_list", "").Split(',');
                    foreach (var excl in exclusions)
                    {
                        if (!string.IsNullOrEmpty(excl) && kvp.Key.StartsWith(excl))
                        {
                            ignore = true;
                            break;
                        }
                    }

                    if (resumepoint && kvp.Key.Equals("p_profile_resume_at"))
                    {
                        ignore = false;
                    }

                    if (!ignore)
                    {
                        try
                        {
                            XmlNode n = root.AppendChild(v.Child("variable", ""));

                            XmlSerializer n1 = new XmlSerializer(kvp.Value.Value.GetType());
                            MemoryStream ms = new MemoryStream();
                            n1.Serialize(ms, kvp.Value.Value);
                            ms.Seek(0, SeekOrigin.Begin);
                            // v2 is reloaded for each value, and only its root element's OuterXml
                            // is copied into the variable element.
                            v2.Load(ms);

                            n.InnerXml = v2.DocumentElement.OuterXml;
                            n.Attributes.Append(v.Attr("name", kvp.Key));

                            ms.Close();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(handler => handler("Error serializing profile variable {0}", kvp.Key), ex);
                        }
                    }
                }
            }

            v.Save(file);
        }

        /// <summary>
        /// A missing file leaves the settings unchanged. ReadVariables stores values through the
        /// Set(string, object) overload, and LoadCustomEnums then resets the two embedded
        /// custom-data settings from XProfile.
        /// </summary>
        internal void RestoreVariables(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }

            ReadVariables(file, Set);

            try
            {
                LoadCustomEnums();
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading custom enums for profile", ex);
            }
        }

        /// <summary>
        /// Reads the variables that SaveVariables wrote and hands each to set (also used for the
        /// runtime variables).
        /// </summary>
        internal static void ReadVariables(string file, Action<string, object> set)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(file);

            XmlSerializer n1;
            StringReader sw2;

            foreach (XmlNode node in xDoc.SelectNodes("//variable"))
            {
                switch (node.FirstChild.LocalName)
                {
                    case "int":
                        n1 = new XmlSerializer(typeof(int));
                        break;

                    case "long":
                        n1 = new XmlSerializer(typeof(long));
                        break;

                    case "double":
                        n1 = new XmlSerializer(typeof(double));
                        break;

                    case "boolean":
                        n1 = new XmlSerializer(typeof(bool));
                        break;

                    case "ArrayOfIdentifiedBackbone":
                        n1 = new XmlSerializer(typeof(List<IdentifiedBackbone>));
                        break;
                    case "ArrayOfString":
                        n1 = new XmlSerializer(typeof(List<string>));
                        break;
                    default:
                        n1 = new XmlSerializer(typeof(string));
                        break;
                }

                sw2 = new StringReader(node.InnerXml);
                try
                {
                    set(node.Attributes["name"].Value, n1.Deserialize(sw2));
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error restoring variable {0}", node.Attributes["name"].Value), ex);
                }
                sw2.Close();
            }
        }

        /// <summary>
        /// Resolves variables in p first, then makes a relative result absolute against the
        /// profile's directory. For example, "sub\x.xml" with FullName "C:\p\a.xml" gives
        /// "C:\p\sub\x.xml".
        /// </summary>
        private string GetProfilePath(string p)
        {
            p = MyContainer.RuntimeData.ResolveVariables(this, p, false);

            if (!Path.IsPathRooted(p))
            {
                p = Path.Combine(Path.GetDirectoryName(FullName), p);
            }

            return p;
        }

        /// <summary>
        /// Adds i, which may be negative, to the shared nesting depth used by the next LoadFromXml
        /// calls.
        /// </summary>
        public void UpdateLoopContextCounter(int i)
        {
            this._loopContextCounter += i;
        }

        /// <summary>
        /// Gives every descendant of comp a new GUID, deepest items first, and records old-to-new
        /// pairs in guidUpdates0, where the first mapping of a GUID wins. comp keeps its own GUID.
        /// For each rule it renews implementation ids, relinks RuleGUID, and remaps next/previous
        /// implementation links and parameters that hold a GUID already mapped. Afterwards the
        /// NextItem, PreviousItem and "[*]" DependsOn references among the direct children are
        /// remapped.
        /// </summary>
        internal void ReGUID(IWorkflowCompositeItem comp, Dictionary<string, string> guidUpdates0)
        {
            foreach (var child in comp.Children)
            {
                if (child is IWorkflowCompositeItem)
                {
                    ReGUID((IWorkflowCompositeItem)child, guidUpdates0);
                }

                string updateGuid = Guid.NewGuid().ToString();
                try
                {
                    if (!string.IsNullOrEmpty(child.GUID))
                    {
                        guidUpdates0.Add(child.GUID, updateGuid);
                    }
                }
                catch
                {
                    //ignore: GUID was already updated within an item in this group, nothing to do
                }
                child.GUID = updateGuid;
                if (child is IWorkflowActivity)
                {
                    //workflow loop: init rule - guid update is important, else InitRule would be not set
                    if (comp is WorkflowLoop && ((IWorkflowActivity)child).IsLoopInit)
                        (comp as WorkflowLoop).InitActivity = child.GUID;

                    //Update guid for each impl. to avoid conflicts
                    Dictionary<string, string> guidUpdates2_DONOTUSE = new Dictionary<string, string>(); //(to be able to update Next/PrevAction later)
                    foreach (WorkflowAction impl in ((IWorkflowActivity)child).Implementations.Values.ToList())
                    {
                        string updateGuid_impl = Guid.NewGuid().ToString();
                        try
                        {
                            if (!string.IsNullOrEmpty(impl.InternalId))
                            {
                                guidUpdates2_DONOTUSE.Add(impl.InternalId, updateGuid_impl);
                            }
                        }
                        catch
                        {
                            //ignore: GUID was already updated within an item in this group, nothing to do
                        }
                        impl.InternalId = updateGuid_impl;
                        impl.RuleGUID = child.GUID; //update to new link
                    }

                    //2nd phase - Next-, PreviousImplementation: update IDs
                    //Also: Check parameter refering to other items
                    foreach (WorkflowAction impl in ((IWorkflowActivity)child).Implementations.Values.ToList()) //ToList avoids "collection was modified" error
                    {
                        if (!string.IsNullOrEmpty(impl.NextImpl) && guidUpdates2_DONOTUSE.ContainsKey(impl.NextImpl))
                        {
                            impl.NextImpl = guidUpdates2_DONOTUSE[impl.NextImpl];
                        }
                        if (!string.IsNullOrEmpty(impl.PreviousImpl) && guidUpdates2_DONOTUSE.ContainsKey(impl.PreviousImpl))
                        {
                            impl.PreviousImpl = guidUpdates2_DONOTUSE[impl.PreviousImpl];
                        }

                        //action params 
                        foreach (var cp in impl.ActionParameters.Values.ToList())
                        {
                            // Only GUIDs already mapped at this point are replaced. References to
                            // items renamed later are left for ReGUID_Finalize.
                            if (guidUpdates0.ContainsKey((string)(cp.Value)))
                            {
                                cp.Value = guidUpdates0[(string)(cp.Value)];
                            }

                        }
                    }

                }
            }

            //Now, the items are saved => update NextItem/Previous, DependsOn
            foreach (var child in comp.Children)
            {
                if (!string.IsNullOrEmpty(child.NextItem) && guidUpdates0.ContainsKey(child.NextItem))
                {
                    child.NextItem = guidUpdates0[child.NextItem];
                }
                if (!string.IsNullOrEmpty(child.PreviousItem) && guidUpdates0.ContainsKey(child.PreviousItem))
                {
                    child.PreviousItem = guidUpdates0[child.PreviousItem];
                }

                // A DependsOn of the form "[*]<guid>[text]..." carries the GUID between the two
                // markers. For example, "[*]abc[text]x" yields "abc", which is replaced when it
                // was remapped.
                if (child.DependsOn.StartsWith("[*]"))
                {
                    string x = child.DependsOn;
                    string dependGUID = x.Substring("[*]".Length, x.IndexOf("[text]") - "[*]".Length);
                    if (guidUpdates0.ContainsKey(dependGUID))
                    {
                        child.DependsOn = child.DependsOn.Replace(dependGUID, guidUpdates0[dependGUID]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the complete old-to-new map to the action parameters of every rule in the
        /// subtree. This catches references to items renamed after the referencing rule was
        /// processed. An app setting switch turns the pass off.
        /// </summary>
        internal void ReGUID_Finalize(IWorkflowCompositeItem comp, Dictionary<string, string> guidUpdates0)
        {
            if (Config.GetAppSetting<bool>("disable_am_7614", false))
            {
                return; //do not do the fix (compatibility)
            }

            foreach (var child in comp.Children)
            {
                if (child is IWorkflowCompositeItem)
                {
                    this.ReGUID_Finalize((IWorkflowCompositeItem)child, guidUpdates0);
                }

                if (child is IWorkflowActivity)
                {
                    foreach (WorkflowAction impl in ((IWorkflowActivity)child).Implementations.Values.ToList())
                    {
                        //Check parameter refering to other items
                        foreach (var cp in impl.ActionParameters.Values.ToList())
                        {
                            if (guidUpdates0.ContainsKey((string)(cp.Value)))
                            {
                                cp.Value = guidUpdates0[(string)(cp.Value)];
                            }

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Removes every resource loaded under this instance's LocalizationScope, including those
        /// from linked profiles.
        /// </summary>
        internal void UnloadResources()
        {
            I18N.PurgeResourceScope(LocalizationScope);
        }
    }
}
