/*
 * Drives the workstation's main window: it reads binder files to list their profiles, loads one
 * profile into a ProfileHandler, exposes rule settings and finding counts, saves changes, and runs
 * a validation in a background worker. The window is reached only through IMainForm, and user-wide
 * options come from Util. StartValidation copies command-line and configuration settings into the
 * handler, then starts the worker; ValidationCompleted finishes the report and clears
 * IsValidating. A configuration update reuses this path: StartConfigurationUpdate loads a
 * dedicated profile, marks the run as an update, and afterwards the previous profile is loaded
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Common.Logging;
using eValidator.SharedLib.WinForms.Utilities;
using eValidatorWorkstation.ViewsPresenters.Updates;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib;
using ZALVAVIA.eValidator.eVSharedLib.Models;

namespace eValidatorWorkstation
{
    /// <summary>
    /// Presenter of the main window: loads binders and profiles into its ProfileHandler, applies
    /// the user's changes to the profile, runs the validation in a WorkflowBackgroundWorker and
    /// handles updates. It talks to the window only through IMainForm.
    /// </summary>
    public class PMainForm
    {
        /// <summary>
        /// The logger is created on first use rather than when the type is loaded.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(PMainForm)));
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// The window interface; every message, prompt, progress change and result display goes
        /// through it.
        /// </summary>
        private readonly IMainForm _view;
        /// <summary>
        /// Set by AbortValidation before the worker is stopped, so ValidationCompleted can skip
        /// finalizing the report; StartValidation clears it for each run.
        /// </summary>
        private bool _isAborted;
        /// <summary>
        /// Non-null only while a configuration update is set up or running; StartValidation and
        /// ValidationCompleted both branch on it.
        /// </summary>
        private AvailableUpdateDto _configurationUpdate;
        /// <summary>
        /// The profile that was loaded before a configuration update, reloaded when the update run
        /// ends; null if none was loaded.
        /// </summary>
        private string _profileBeforeUpdate;

        public PMainForm(IMainForm view)
        {
            _view = view;
            Handler = new ProfileHandler();
        }

        public ProfileHandler Handler { get; private set; }

        public bool IsProfileLoaded { get; private set; }

        public bool IsValidating { get; private set; }

        /// <summary>
        /// Main report file of the last finished run; empty before.
        /// </summary>
        public string ReportPath { get; private set; } = "";

        #region profile

        /// <summary>
        /// The profiles a binder lists (its Profile elements, files in the Profiles folder). The
        /// default one is the one marked default, or with prefer_extended_profiles the
        /// "_Extended.xml" one.
        /// </summary>
        public List<ProfileInfo> GetBinderProfiles(string binder)
        {
            var profiles = new List<ProfileInfo>();
            var doc = new XmlDocument();
            doc.Load(binder);
            // Matches Profile elements at any depth of the binder document.
            foreach (XmlNode node in doc.SelectNodes("//Profile"))
            {
                string file = node.Attributes["file"].Value;
                // A missing default attribute means not default.
                bool isDefault = node.Attributes["default"] != null && Misc.BoolFromString(node.Attributes["default"].Value);
                // With this option the binder's own default marks are ignored entirely, so none or
                // several profiles can end up marked default.
                if (Util.PreferExtendedProfiles)
                    isDefault = file.EndsWith("_Extended.xml", StringComparison.InvariantCultureIgnoreCase);
                string path = Path.Combine(Config.ConfigPath, "Profiles", file);
                profiles.Add(new ProfileInfo(Util.GetProfileName(path), path, isDefault));
            }
            return profiles;
        }

        /// <summary>
        /// Takes a binder chosen in ProfileSelect and loads its default profile. A basic licence
        /// binds the first binder to the user; another binder is refused.
        /// </summary>
        public bool SelectBinder(string binder)
        {
            if (!Util.CanLoadBinder(binder))
            {
                _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_MSG_PROFILE_CHANGED_BASIC, "Your license allows one binder only."), MessageBoxIcon.Error);
                return false;
            }
            var profiles = GetBinderProfiles(binder);
            // Example: with no profile marked default the first one listed is taken; an empty
            // binder gives null and the method returns false.
            var profile = profiles.FirstOrDefault(p => p.IsDefault) ?? profiles.FirstOrDefault();
            if (profile == null || !LoadProfile(profile.Path))
                return false;
            // The binder is stored only after its profile has loaded, so a failed load leaves the
            // previous binder selected.
            Util.UpdateIsolatedStorage(binder);
            Util.Binder = binder;
            return true;
        }

        public bool LoadProfile(string path)
        {
            // The running worker uses the loaded profile, so replacing it mid-run is refused.
            if (IsValidating)
            {
                _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_CHANGING_PROFILE_NOT_ALLOWED_WHILE_VALIDATING, "The profile cannot be changed while validating."), MessageBoxIcon.Warning);
                return false;
            }
            try
            {
                // Raises a FileNotFoundException with the path so a missing file is logged and
                // reported by the same catch block as other load errors.
                if (!File.Exists(path))
                    throw new FileNotFoundException(path);
                Handler.LoadProfile(path);
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not load profile {0}", path), e);
                _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_CANNOT_LOAD_PROFILE, "The profile cannot be loaded: ") + path + "\n" + e.Message, MessageBoxIcon.Error);
                return false;
            }
            IsProfileLoaded = true;
            Util.Profile = path;
            // Removing before inserting moves an existing entry to the front, so the recent list
            // holds no duplicates.
            Util.MostRecentProfiles.Remove(path);
            Util.MostRecentProfiles.Insert(0, path);
            // A freshly loaded profile starts clean: false resets the profile's flag and true the
            // custom settings' flag, as SaveProfile pairs them.
            Handler.ResetDirty(false);
            Handler.ResetDirty(true);
            _view.ShowProfile();
            return true;
        }

        /// <summary>
        /// Copies of the profile's severities, each counting the findings of the given item: a
        /// rule's findings under its severity, or those of every rule below a group. Null counts
        /// nothing.
        /// </summary>
        public List<Severity> GetSeveritiesFull(string itemGuid)
        {
            // Each severity is fetched again by level, so the counters added below land on these
            // objects rather than on the list Handler returns.
            var severities = Handler.GetSeverities().Select(s => Handler.GetSeverity(s.Level)).ToList();
            if (!string.IsNullOrEmpty(itemGuid))
                CountFindings(Handler.GetItem(itemGuid), severities);
            return severities;
        }

        private void CountFindings(IWorkflowItem item, List<Severity> severities)
        {
            // An item is tested as a rule and as a composite separately, so one that is both has
            // its own findings counted and its children walked.
            if (item is IWorkflowActivity rule)
            {
                var results = Handler.GetActivityResults(rule.GUID);
                var severity = severities.FirstOrDefault(s => s.Level == rule.Severity);
                // Rules with no results yet, or whose level is not among the profile's severities,
                // add nothing.
                if (results != null && severity != null)
                    severity.Counter += results.FindingsCounter;
            }
            if (item is IWorkflowCompositeItem composite)
            {
                // Recursion is depth-first; a group's count is the sum over every rule below it.
                foreach (var child in Handler.GetCompositeChildren(composite))
                    CountFindings(child, severities);
            }
        }

        public bool EnableItem(string guid, bool isEnabled)
        {
            return Handler.DisableEnableItem(guid, isEnabled, false);
        }

        /// <summary>
        /// The rule's settings for the property grid: its severity and the parameters the user may
        /// edit (all of them with advanced_rule_editing). Changes go straight into the profile.
        /// </summary>
        public PropertyBag GetRuleSettings(string guid)
        {
            var rule = Handler.GetItem(guid) as IWorkflowActivity;
            if (rule == null)
                return null;

            var bag = new PropertyBag();
            bag.Properties.Add(new PropertySpec("Severity", typeof(string), I18N.L10NEx(LocalDef.I18N_DLG_RULE_SETTINGS_CAT_SEVERITY, "Rule Severity"), I18N.L10NEx(LocalDef.I18N_DLG_RULE_SETTINGS_SEVERITY, "Severity of the rule's findings"), null) { ConverterType = typeof(SettingValuesConverter) });
            var parameters = new Dictionary<string, ActionParam>();
            // A parameter key found in several implementations is shown once, taking the first
            // implementation's parameter.
            foreach (var implementation in rule.Implementations.Values)
            {
                foreach (var param in implementation.ActionParameters.Where(p => p.Value.IsUserEditEnabled || Util.IsAdvancedRuleEditing))
                {
                    if (parameters.ContainsKey(param.Key))
                        continue;
                    parameters.Add(param.Key, param.Value);
                    // Boolean parameters, spelled bool or boolean in any case, get the boolean
                    // editor; every other type is edited as plain text.
                    bool isBool = "bool".Equals(param.Value.ParamType, StringComparison.InvariantCultureIgnoreCase) || "boolean".Equals(param.Value.ParamType, StringComparison.InvariantCultureIgnoreCase);
                    bag.Properties.Add(new PropertySpec(param.Key, typeof(string), I18N.L10NEx(LocalDef.I18N_DLG_RULE_SETTINGS_PARAMETERS, "Parameters"), param.Value.Help, null) { EditorType = isBool ? typeof(UITypeEditor_Bool) : null });
                }
            }

            // The handlers capture rule, guid and parameters, so the grid reads and writes this
            // rule's live values until the bag is discarded.
            bag.GetValue += (sender, e) =>
            {
                if (e.Property.Name.Equals("Severity"))
                    e.Value = Handler.GetSeverity(rule.Severity)?.Name;
                else
                    e.Value = parameters[e.Property.Name].Value?.ToString();
            };
            bag.SetValue += (sender, e) =>
            {
                if (e.Property.Name.Equals("Severity"))
                {
                    // The grid passes back the severity name; a name the profile doesn't know
                    // changes nothing.
                    var severity = Handler.GetSeverity((string)e.Value);
                    if (severity != null)
                        Handler.ChangeActivitySeverity(guid, severity.Level);
                }
                else
                {
                    // An index of -1 is passed for a grid edit, while ApplyModifiedSettings passes
                    // an index parsed from rule!index keys.
                    Handler.SetActionParameter(guid, -1, e.Property.Name, e.Value);
                    // False marks the profile itself dirty, which makes SaveProfile write it.
                    Handler.SetDirty(false);
                }
            };
            return bag;
        }

        /// <summary>
        /// Fills the search view with the matches in the profile's visible items.
        /// </summary>
        public void Search(string text, ISearchForm view)
        {
            // PSearch reports its matches to the given view; each root group is searched in turn.
            var search = new PSearch(view);
            foreach (var group in Handler.GetRootGroups())
                search.SearchComposite(group, text);
        }

        /// <summary>
        /// Writes the changed parameter file and the changed profile (in place). A protected
        /// profile is not overwritten.
        /// </summary>
        public bool SaveProfile()
        {
            if (!IsProfileLoaded)
                return false;
            try
            {
                // Custom settings and the profile are checked and saved independently; the custom
                // settings are written even when the protected check below then refuses the
                // profile.
                if (Handler.IsDirtyCustomSettings())
                {
                    Handler.Save(null, false, false, true);
                    Handler.ResetDirty(true);
                }
                if (Handler.IsDirty())
                {
                    if (Handler.IsProtected())
                    {
                        _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_CANNOT_OVERWRITE_PROTECTED_PROFILE, "A protected profile cannot be overwritten."), MessageBoxIcon.Error);
                        return false;
                    }
                    Handler.Save(Util.Profile, true, true, false);
                    Handler.ResetDirty(false);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not save the profile", e);
                _view.ShowMessage(e.Message, MessageBoxIcon.Error);
                return false;
            }
            // The confirmation is shown even when neither part was dirty and nothing was written.
            _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_MSG_PROFILE_SAVED, "The profile has been saved."), MessageBoxIcon.Information);
            return true;
        }

        #endregion

        #region validation

        /// <summary>
        /// Checks the application folder against the profile's format, sets up the application and
        /// the report folder and starts the background worker. A missing or empty folder is
        /// reported to the user and nothing starts.
        /// </summary>
        public bool StartValidation()
        {
            if (IsValidating || !IsProfileLoaded)
                return false;

            string format = Handler.GetFormat();
            // During a configuration update the application to validate comes from
            // UpdateProfileUtils, not from the user's selection.
            string application = _configurationUpdate != null ? UpdateProfileUtils.GetApplicationPath() : Util.ApplicationPath;
            string applicationPath = application;
            string sequence = "";
            // Format None needs no application, so the path checks and sequence split are skipped
            // and both paths keep their initial values.
            if (!format.Equals("None", StringComparison.InvariantCultureIgnoreCase))
            {
                bool isFile = format.Equals("File", StringComparison.InvariantCultureIgnoreCase);
                if (string.IsNullOrEmpty(application) || (isFile ? !File.Exists(application) : !Directory.Exists(application)))
                {
                    _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_TITLE_PLEASE_SELECT_APPLICATION_FOLDER, "Please select the application folder to validate."), MessageBoxIcon.Warning);
                    return false;
                }
                // The empty-folder check is skipped for file formats and for configuration
                // updates.
                if (!isFile && _configurationUpdate == null && !Directory.EnumerateFileSystemEntries(application).Any())
                {
                    _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_APPLICATION_DOES_NOT_MATCH_PROFILE, "The application folder does not match the profile.") + "\n" + application, MessageBoxIcon.Warning);
                    return false;
                }
                if (!Util.GlobalConfiguration.IsApplicationPathAllowed(application))
                {
                    _view.ShowMessage(I18N.L10NEx("i18n_application_path_not_allowed", "The selected application path is not in the list of allowed application paths."), MessageBoxIcon.Warning);
                    return false;
                }
                // Sequence based formats get the application folder and the sequence folder name
                // apart.
                if (format.Equals("eCTD") || format.Equals("NeeS") || format.Equals("SequenceBased"))
                {
                    // Example: "C:\subs\0001\" is trimmed to "C:\subs\0001", giving sequence
                    // "0001" and application path "C:\subs"; a folder with no parent keeps its
                    // full path.
                    var folder = new DirectoryInfo(application.TrimEnd('\\', '/'));
                    sequence = folder.Name;
                    applicationPath = folder.Parent != null ? folder.Parent.FullName : folder.FullName;
                }
            }

            try
            {
                // The handler is reset before anything is applied, so settings from the previous
                // run don't carry over.
                Handler.Reset();
                ApplyModifiedSettings();
                // These Util values are set after ApplyModifiedSettings, so they override any r_
                // settings of the same name it applied.
                Handler.SetRuntimeVariable("r_app_format", format);
                Handler.SetRuntimeVariable("r_create_datetime_folder", Util.IsCreateDateTimeFolder);
                Handler.SetRuntimeVariable("r_app_sequence_initial", Util.InitialSequenceNumber);
                Handler.SetRuntimeVariable("r_max_threads", Util.MaxThreads);
                Handler.SetRuntimeVariable("r_int_max_cached_pdf", Util.MaxCache);
                Handler.SetRuntimeVariable("r_show_threads", Util.ShowThreads);
                Handler.SetRuntimeVariable("r_alternative_root_paths", Util.AltRootFolder);
                Handler.SetRuntimeVariable("r_compress_to_zip", Util.IsCompressReportsToZip);
                Handler.SetRuntimeVariable("r_baseline_optimization_enabled", Util.UseBaselineOptimization);
                Handler.SetRuntimeVariable("r_offline_validation", Util.IsOfflineValidation);
                Handler.SetRuntimeVariable("r_use_new_reporting", Util.UseNewReporting);
                // Set only when on; otherwise the variable is left as the profile has it.
                if (Util.IsUseOldStylesheet)
                    Handler.SetRuntimeVariable("r_report_use_old_stylesheet", "true");
                // Points the update profile at the chosen package's download address.
                if (_configurationUpdate != null)
                    Handler.SetRuntimeVariable("r_profile_update_location_overwrite", _configurationUpdate.DownloadUrl);
                Handler.SetupApplication(applicationPath, sequence, Util.ReportFolder, "HTML");
                // Command-line r_ settings are applied again after SetupApplication, so they take
                // precedence over both the values above and whatever setup sets.
                foreach (var setting in Util.CustomSettings.Where(s => s.Key.StartsWith("r_")))
                    Handler.SetRuntimeVariable(setting.Key, setting.Value);
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not set up the validation of {0}", application), e);
                _view.ShowMessage(e.Message, MessageBoxIcon.Error);
                return false;
            }

            // Cleared before the run so ValidationCompleted and ShowReport don't see the previous
            // run's state.
            _isAborted = false;
            ReportPath = "";
            var worker = Handler.CreateWorkflowWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            // Progress is read from the profile variables the workflow updates, not from the event
            // arguments; 0 and "" are used while unset.
            worker.ProgressChanged += (sender, e) => _view.ShowProgress(Handler.GetProfileVariable("p_progress_main_percentage", 0d), Handler.GetProfileVariable("p_progress_main_text", ""));
            worker.RunWorkerCompleted += ValidationCompleted;
            // Set before the worker starts so LoadProfile and a second StartValidation are refused
            // at once.
            IsValidating = true;
            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Applies the settings and switches of the command line and the configuration to the
        /// loaded profile, as the console does: settings, action parameters (rule_param or
        /// rule!index_param), enabled items and severities, in that order.
        /// </summary>
        private void ApplyModifiedSettings()
        {
            foreach (var setting in Util.CustomSettings)
            {
                // r_ keys are runtime variables; every other key is a profile variable.
                if (setting.Key.StartsWith("r_"))
                    Handler.SetRuntimeVariable(setting.Key, setting.Value);
                else
                    Handler.SetProfileVariable(setting.Key, setting.Value, true, false);
            }
            foreach (var param in Util.CustomParams)
            {
                try
                {
                    // Example: "R12!2_limit" gives rule "R12!2", index 2, target "R12" and
                    // parameter "limit"; "R12_max_size" gives index -1 and parameter "max_size",
                    // since only the first underscore splits.
                    string rule = param.Key.Substring(0, param.Key.IndexOf("_"));
                    int index = rule.Contains("!") ? Convert.ToInt32(rule.Substring(rule.IndexOf("!") + 1)) : -1;
                    Handler.SetActionParameter(rule.Split('!')[0], index, param.Key.Substring(param.Key.IndexOf("_") + 1), param.Value);
                }
                catch (Exception e)
                {
                    // A malformed key is logged and skipped so the remaining parameters are still
                    // applied.
                    Logger.Error(handler => handler("Error in set_param {0}", param.Key), e);
                }
            }
            // Enabling runs before disabling, so an item in both lists ends up disabled.
            foreach (string guid in Util.CustomEnable)
                Handler.DisableEnableItem(guid, true, false, false);
            // Each disable entry may list several items separated by commas; empty pieces are
            // dropped.
            foreach (string guid in Util.CustomDisable.SelectMany(names => names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)))
                Handler.DisableEnableItem(guid, false, false, false);
            // Severities come last, after items have been enabled or disabled.
            foreach (var severity in Util.CustomSeverity)
                Handler.ChangeActivitySeverity(severity.Key, severity.Value, false);
        }

        /// <summary>
        /// Asks first (unless prompts are off), then stops the running validation.
        /// </summary>
        public void AbortValidation()
        {
            if (!IsValidating)
                return;
            // Any answer other than Yes keeps the run going.
            if (!Util.IsPromptUserDisabled && _view.ShowMessagePrompt(I18N.L10NEx(LocalDef.I18N_PROMPT_ABORT_VALIDATION, "Abort the validation?")) != DialogResult.Yes)
                return;
            // The flag is set before the worker is stopped so the completion handler sees it.
            _isAborted = true;
            Handler.AbortWorker();
        }

        private void ValidationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first so the handlers reached below, such as LoadProfile, aren't refused.
            IsValidating = false;
            if (!_isAborted)
            {
                // The report options are passed by name; each is included only when its Util
                // switch is on.
                var options = new List<string>();
                if (Util.IsKeepXmlReports) options.Add("r_keep_raw_xml_reports");
                if (Util.IsCompressReportsToZip) options.Add("r_compress_to_zip");
                if (Util.IsCopyZipFileToAppFolder) options.Add("r_report_copy_to_zip_application");
                if (Util.IsAddPDFReport) options.Add("r_report_generate_pdf");
                try
                {
                    Handler.FinalizeReport(options.ToArray());
                    ReportPath = Handler.GetMainReportFilePath();
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not finalize the report", ex);
                }
            }
            _view.ShowResults(_isAborted);

            // The update state is cleared before anything else, so the reload and any later run
            // are treated as normal validations.
            if (_configurationUpdate != null)
            {
                _configurationUpdate = null;
                UpdateProfileUtils.CleanupUpdateCache();
                // As the console: an Error finding in an enabled root group means the update failed.
                bool isFailed = _isAborted || Handler.GetRootGroups().Any(g => g.IsEnabled && GetSeveritiesFull(g.GUID).Any(s => s.Name == "Error" && s.Counter > 0));
                _view.ShowMessage(I18N.L10NEx(isFailed ? LocalDef.I18N_CONFIGURATION_UPDATES_ERROR_UNKNOWN : LocalDef.I18N_CONFIGURATION_UPDATES_RESTART, isFailed ? "The configuration update did not finish." : "The configuration has been updated. Please restart the program."), isFailed ? MessageBoxIcon.Error : MessageBoxIcon.Information);
                // The earlier profile is restored only if it still exists, and neither the update
                // message nor the reload waits on success.
                if (!string.IsNullOrEmpty(_profileBeforeUpdate) && File.Exists(_profileBeforeUpdate))
                    LoadProfile(_profileBeforeUpdate);
            }
            else if (Util.IsAutoClose)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Opens the last report in the default browser (one of allowed_browsers).
        /// </summary>
        public void ShowReport()
        {
            if (string.IsNullOrEmpty(ReportPath))
                return;
            // The allowed browsers list is passed along; the view is given too, apparently for any
            // messages.
            UrlUtility.OpenInDefaultBrowser(ReportPath, Util.AllowedBrowsers, _view);
        }

        #endregion

        #region updates

        /// <summary>
        /// Asks the update server. Returns null when nothing is to be offered (a configuration
        /// update only unless configuration_update_mode is Disabled); at start errors and "no
        /// updates" stay silent.
        /// </summary>
        public AvailableUpdatesDto CheckForUpdates(bool isStart)
        {
            AvailableUpdatesDto updates;
            try
            {
                // Result blocks until the check ends; task failures arrive wrapped, so the message
                // below prefers the inner exception.
                updates = UpdateProfileUtils.CheckForUpdates(EngineContainer.LicenseData.LicenseType.ToString(), "auto").Result;
            }
            catch (Exception e)
            {
                Logger.Error("Could not check for updates", e);
                if (!isStart)
                    _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_UPDATES_ERROR, "Could not check for updates: ") + (e.InnerException ?? e).Message, MessageBoxIcon.Error);
                return null;
            }
            // Example: with configuration updates disabled, a reply offering only a configuration
            // version counts as nothing to offer and null is returned.
            bool onlySoftware = Util.ConfigurationUpdateMode == ConfigurationUpdateMode.Disabled;
            if (string.IsNullOrEmpty(updates.SoftwareUpdate?.Version) && (onlySoftware || string.IsNullOrEmpty(updates.ConfigurationUpdate?.Version)))
            {
                if (!isStart)
                    _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_UPDATES_NOTHING, "No updates are available."), MessageBoxIcon.Information);
                return null;
            }
            return updates;
        }

        /// <summary>
        /// Runs the configuration update the user chose in UpdatesForm: the configuration update
        /// profile validates the update cache with the package's download address.
        /// </summary>
        public bool StartConfigurationUpdate(AvailableUpdateDto update)
        {
            // The update always uses this fixed profile from the configuration folder.
            string profile = Path.Combine(Config.ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml");
            if (!File.Exists(profile))
            {
                _view.ShowMessage(I18N.L10NEx(LocalDef.I18N_CANNOT_LOAD_UPDATE_PROFILE, "The configuration update profile cannot be loaded: ") + profile, MessageBoxIcon.Error);
                return false;
            }
            // Saved before LoadProfile, which overwrites Util.Profile with the update profile's
            // path.
            _profileBeforeUpdate = IsProfileLoaded ? Util.Profile : null;
            if (!LoadProfile(profile))
                return false;
            // Set after the profile loads and before StartValidation, which reads it for the
            // application path and the download address.
            _configurationUpdate = update;
            if (!StartValidation())
            {
                // Cleared on failure so a later ordinary run isn't treated as an update.
                _configurationUpdate = null;
                return false;
            }
            return true;
        }

        #endregion
    }
}
