/*
 * Holds the workstation's process-wide settings as static members and moves them between the
 * command line, the configuration files and memory. InitSettings runs first: it parses the
 * switches into CommandLineArgs, finds and reads system.config, sets up logging, builds
 * GlobalConfiguration and the base font. InitConfig then fills the static properties and the
 * prefixed custom settings from app settings, ApplyCommandLineParams lays the switches over those
 * values, and SaveConfig writes the main values back to the executable's configuration. The other
 * helpers use the license data and an isolated-storage marker file to decide whether a binder may
 * be loaded, decrypt encrypted profile XML, build the status bar text and install the process-wide
 * web proxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using Common.Logging;

using IsolatedStorageHandler;

using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Globals.Extensions;
using ZALVAVIA.eValidator.eVSharedLib;
using ZALVAVIA.eValidator.eVSharedLib.Models.Configuration;

using ProxyAssembly;

namespace eValidatorWorkstation
{
    /// <summary>
    /// Static holder shared by the whole workstation; its members start out unset until
    /// InitSettings and InitConfig have run, in that order.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// The logger is fetched from LogManager only on first use, not when the class is first
        /// touched.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(Util)));
        private static ILog Logger => LoggerLazy.Value;

        #region auto-properties
        internal static bool IsDirtyProfile = false;

        /// <summary>
        /// Fonts by size key; CreateFonts adds key 0 with Dictionary.Add, so a second InitSettings
        /// call in one process throws ArgumentException.
        /// </summary>
        internal static Dictionary<int, Font> Fonts = new Dictionary<int, Font>();
        internal static int CurrentFontSize = 0;
        internal static int CurrentFontSizeDiagram = 0;

        /// <summary>
        /// Binder and Profile are taken from config in InitConfig only while still empty, and the
        /// /profile switch clears Binder.
        /// </summary>
        public static string Binder { get; set; }
        public static string Profile { get; set; }

        /// <summary>
        /// Persisted as one '|'-joined string under "recent_profiles" and split back in InitConfig.
        /// </summary>
        public static List<string> MostRecentProfiles { get; set; }

        public static bool IsAdvancedRuleEditing { get; set; }
        public static bool IsAutoStart { get; set; }

        public static bool IsCompressReportsToZip { get; set; }
        public static bool IsCopyZipFileToAppFolder { get; set; }

        public static bool IsKeepXmlReports { get; set; }
        public static bool IsAddPDFReport { get; set; }

        public static bool IsUseOldStylesheet { get; set; }
        public static bool IsOfflineValidation { get; set; }
        public static bool UseNewReporting { get; set; }
        public static bool IsCreateDateTimeFolder { get; set; }
        public static bool IsPromptProtectedChanges { get; set; }
        public static bool IsPromptUserDisabled { get; set; }
        public static bool IsAutoClose { get; set; }
        public static bool IsExitWithoutSaving { get; set; }
        public static string Culture { get; set; }

        public static string ConfigPath { get; set; }

        public static string ApplicationPath { get; set; }
        public static string ReportFolder { get; set; }

        public static string AltRootFolder { get; set; }

        public static string SerialNo { get; set; }
        /// <summary>
        /// -1 is both the value InitSettings sets before config is read and the config default in
        /// InitConfig.
        /// </summary>
        public static int MaxThreads { get; set; }
        public static int MaxCache { get; set; }

        public static bool ShowThreads { get; set; }

        public static string InitialSequenceNumber { get; set; }

        public static bool ShowRedGreenHelper { get; set; }

        public static bool PromptBeforeTrigger { get; set; }

        public static string ProfileForAutoDetection { get; set; }

        public static bool UseAutoDetection { get; set; }

        public static bool UseBaselineOptimization { get; set; }

        public static bool PreferExtendedProfiles { get; set; }

        public static int MainWindowWidth { get; set; }
        public static int MainWindowHeight { get; set; }

        public static List<string> MostRecentApps { get; set; }
        public static int MaxRecentApps { get; set; }

        public static bool ProfileExpired { get; set; }

        public static string ProxyUrl { get; set; }
        public static string ProxyDomain { get; set; }
        public static string ProxyUser { get; set; }
        public static string ProxyPassword { get; set; }
        public static bool ProxyBypass { get; set; }
        public static bool ProxyEncryptPassword { get; set; }
        public static bool ProxyShowDialogOnStart { get; set; }
        public static bool ProxyUseDefaultCredentials { get; set; }

        public static int ProgressTimerMilliseconds { get; set; }

        /// <summary>
        /// Parsed case-insensitively in InitConfig; text that does not parse falls back to Auto.
        /// </summary>
        public static ConfigurationUpdateMode ConfigurationUpdateMode { get; set; }
        public static string ActivateLicenseUrl { get; set; }

        /// <summary>
        /// Empty array when "allowed_browsers" is missing or empty, because empty entries are
        /// dropped when splitting.
        /// </summary>
        public static string[] AllowedBrowsers { get; set; }

        /// <summary>
        /// Keys beginning with "p_" or "r_", gathered from app settings and then from command line
        /// switches.
        /// </summary>
        public static Dictionary<string, string> CustomSettings { get; set; }
        /// <summary>
        /// Keys are stored without their "set_param_" prefix, from both app settings and switches.
        /// </summary>
        public static Dictionary<string, string> CustomParams { get; set; }
        public static List<string> CustomEnable { get; set; }
        public static List<string> CustomDisable { get; set; }
        /// <summary>
        /// Filled only from "/set_severity_&lt;name&gt;=&lt;number&gt;" switches, keyed by the part
        /// after the prefix.
        /// </summary>
        public static Dictionary<string, int> CustomSeverity { get; set; }

        public static LicenseLevel LicenseLevel { get; set; }
        /// <summary>
        /// Switch names without the leading '/', mapped to their text value, or "" for a bare
        /// switch.
        /// </summary>
        internal static Hashtable CommandLineArgs { get; set; }
        public static string EndpointAddress_RegSvc { get; set; }
        public static string EndpointAddress_VersionSvc { get; set; }
        public static bool IsAbortStart { get; set; }
        public static Dictionary<string, string> Localizations { get; set; }

        /// <summary>
        /// Built from the same system.config path that Config.ReadConfig reads in InitSettings.
        /// </summary>
        public static IValidatorConfiguration GlobalConfiguration { get; private set; }
        #endregion

        #region init

        /// <summary>
        /// Initialize static settings, get parameters from config file, get default values...
        /// </summary>
        /// <param name="args"></param>
        public static void InitSettings(string[] args)
        {
            // The custom collections are created here, so InitConfig and ApplyCommandLineParams,
            // which add to them, must run after this method.
            CustomSettings = new Dictionary<string, string>();
            CustomParams = new Dictionary<string, string>();
            CustomDisable = new List<string>();
            CustomEnable = new List<string>();
            CustomSeverity = new Dictionary<string, int>();

            Localizations = new Dictionary<string, string>();

            MaxThreads = -1;
            MaxCache = -1;

            // Switches are parsed before the config path is resolved, because a /config switch
            // replaces that path.
            ReadCommandLineParams(args);
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The folder gets a trailing backslash before the company subfolder is combined onto
            // it.
            if (!commonAppData.EndsWith("\\"))
                commonAppData += "\\";
            //1ST: GET DEFAULT APPSETTINGS!
            Config.ConfigPathCustom = Path.Combine(commonAppData, "ZALVAVIA Life Sciences\\eValidator");
            // The default path is computed only when Config.ConfigPath has not been set yet.
            if (string.IsNullOrEmpty(Config.ConfigPath))
                Config.GetDefaultConfigPath();

            // A /config switch wins over the default path; system.config is then looked for in
            // that folder.
            if (CommandLineArgs.ContainsKey("config"))
            {
                Config.ConfigPath = (string)CommandLineArgs["config"];
            }

            var systemConfig = Path.Combine(Config.ConfigPath, "system.config");

            // The file must be read before anything calls Config.GetAppSetting, such as
            // CreateFonts further down.
            Config.ReadConfig(systemConfig);
            // Logging is set up from the raw arguments through ParseCommandLineArgs, separately
            // from the CommandLineArgs table.
            Logg.ConfigureLogging(args.ParseCommandLineArgs());

            GlobalConfiguration = new ValidatorConfiguration(systemConfig);

            CreateFonts();

            // Placeholder culture and empty recent lists; InitConfig replaces the culture and
            // appends to the lists.
            Culture = "en-US";
            MostRecentProfiles = new List<string>();
            MostRecentApps = new List<string>();

            // The resolved folder is copied into the public property for the rest of the program.
            ConfigPath = Config.ConfigPath;
        }

        /// <summary>
        /// After the localizations are loaded from the file system, this fn reads some config variables.
        /// </summary>
        public static void InitConfig()
        {
            // Failures while loading localizations are swallowed, so startup goes on with whatever
            // entries were added before the error.
            try
            {
                GetLocalizations();
            }
            catch
            {
            }

            // Values already set before this call, for example by a caller, are kept and not
            // overwritten from config.
            if (string.IsNullOrEmpty(Binder))
                Binder = Config.GetAppSetting<string>("binder", "");
            if (string.IsNullOrEmpty(Profile))
                Profile = Config.GetAppSetting<string>("profile", "");
            ReportFolder = Config.GetAppSetting<string>("report", "");
            // The configured culture text is normalized through MapLanguageToDefaultCulture before
            // use; I18N.Init at the end gets the result.
            Culture = Config.GetAppSetting<string>("culture", "");

            Culture = I18N.MapLanguageToDefaultCulture(Culture);

            ApplicationPath = Config.GetAppSetting<string>("application", "");
            IsCompressReportsToZip = Config.GetAppSetting<bool>("report_compress", false);
            IsCopyZipFileToAppFolder = Config.GetAppSetting<bool>("config_key_report_copyziptoapp", false);
            IsKeepXmlReports = Config.GetAppSetting<bool>("report_keep_xml", false);
            IsAddPDFReport = Config.GetAppSetting<bool>("generate_pdf_report", false);
            IsOfflineValidation = Config.GetAppSetting<bool>("offline_validation", false);
            IsUseOldStylesheet = Config.GetAppSetting<bool>("report_use_old_stylesheet", false);
            IsCreateDateTimeFolder = Config.GetAppSetting<bool>("report_create_date_time_folder", false);
            IsAdvancedRuleEditing = Config.GetAppSetting<bool>("advanced_rule_editing", false);
            SerialNo = Config.GetAppSetting<string>("serial_number", "");

            InitialSequenceNumber = Config.GetAppSetting<string>("initial_sequence_number", "");

            IsPromptProtectedChanges = Config.GetAppSetting<bool>("prompt_protected_profile_changes", false);
            // -1 is kept when "max_threads" or "max_cache_count" is missing.
            MaxThreads = Config.GetAppSetting<int>("max_threads", -1);
            MaxCache = Config.GetAppSetting<int>("max_cache_count", -1);
            ShowThreads = Config.GetAppSetting<bool>("show_threads", false);
            ShowRedGreenHelper = Config.GetAppSetting<bool>("show_red_green_blindness_helper", false);
            IsAutoClose = Config.GetAppSetting<bool>("auto_close", false);
            IsPromptUserDisabled = Config.GetAppSetting<bool>("no_prompt", false);
            IsExitWithoutSaving = Config.GetAppSetting<bool>("no_save", false);
            PromptBeforeTrigger = Config.GetAppSetting<bool>("prompt_before_starting_triggered_profile", false);
            ProfileForAutoDetection = Config.GetAppSetting<string>("profile_for_auto_detection", "");
            UseAutoDetection = Config.GetAppSetting<bool>("use_auto_detection", false);
            UseBaselineOptimization = Config.GetAppSetting<bool>("use_baseline_optimization", false);
            UseNewReporting = Config.GetAppSetting<bool>("r_use_new_reporting", false);

            // Window size falls back to 997 by 760 when the settings are missing.
            MainWindowWidth = Config.GetAppSetting<int>("main_window_width", 997);
            MainWindowHeight = Config.GetAppSetting<int>("main_window_height", 760);
            AltRootFolder = Config.GetAppSetting<string>("alt_root_folder", "");
            MaxRecentApps = Config.GetAppSetting<int>("max_recent_apps", 10);
            PreferExtendedProfiles = Config.GetAppSetting<bool>("prefer_extended_profiles", false);

            ProxyUrl = Config.GetAppSetting<string>("proxy_url", "");
            ProxyDomain = Config.GetAppSetting<string>("proxy_domain", "");
            ProxyUser = Config.GetAppSetting<string>("proxy_user", "");
            ProxyPassword = Config.GetAppSetting<string>("proxy_password", "");
            // All four proxy flags default to true when their keys are missing.
            ProxyBypass = Config.GetAppSetting<bool>("proxy_bypass", true);
            ProxyEncryptPassword = Config.GetAppSetting<bool>("proxy_encrypt_password", true);
            ProxyShowDialogOnStart = Config.GetAppSetting<bool>("proxy_show_dialog_on_start", true);
            ProxyUseDefaultCredentials = Config.GetAppSetting<bool>("proxy_use_default_credentials", true);

            ProgressTimerMilliseconds = Config.GetAppSetting<int>("evalidator_client_progress_timer", 500);

            // Runs after every proxy field above has been read, so the installed proxy gets the
            // configured values.
            SetProxy();

            // An empty or missing sequence number becomes "0000".
            if (string.IsNullOrEmpty(InitialSequenceNumber))
                InitialSequenceNumber = "0000";

            // Scans every app setting key to gather the prefixed custom settings and parameters.
            foreach (string s in Config.GetAppSettings())
            {
                string val = Config.GetAppSetting(s);

                // The whole key is kept, so "r_use_new_reporting" also appears in CustomSettings
                // besides setting UseNewReporting.
                if ((s.StartsWith("p_") || s.StartsWith("r_")) && !CustomSettings.ContainsKey(s))
                {
                    CustomSettings.Add(s, val);
                }

                // Parameters are stored without the "set_param_" prefix; for example "set_param_x"
                // is stored as "x".
                if (s.StartsWith("set_param_") && !CustomParams.ContainsKey(s.Substring("set_param_".Length)))
                {
                    CustomParams.Add(s.Substring("set_param_".Length), val);
                }
            }

            // Split keeps empty pieces: "a.xml|b.xml|" gives three entries, and the trailing empty
            // one is removed below; a missing setting gives one empty entry, which is removed too,
            // leaving an empty list.
            MostRecentProfiles.AddRange(Config.GetAppSetting<string>("recent_profiles", "").Split('|'));
            //last is empty
            if (MostRecentProfiles != null && MostRecentProfiles.Count > 0)
                if (string.IsNullOrEmpty(MostRecentProfiles.Last()))
                    MostRecentProfiles.RemoveAt(MostRecentProfiles.Count - 1);

            // Same '|' format and trailing-entry cleanup as the recent profiles.
            MostRecentApps.AddRange(Config.GetAppSetting<string>("recent_apps", "").Split('|'));
            //last is empty
            if (MostRecentApps != null && MostRecentApps.Count > 0)
                if (string.IsNullOrEmpty(MostRecentApps.Last()))
                    MostRecentApps.RemoveAt(MostRecentApps.Count - 1);

            // The enum's current Auto name is the default text, so a missing key ends up as Auto.
            var cfgString = Config.GetAppSetting<string>("configuration_update_mode", ConfigurationUpdateMode.Auto.ToString());

            ConfigurationUpdateMode = Enum.TryParse<ConfigurationUpdateMode>(cfgString, true, out var res) ? res : ConfigurationUpdateMode.Auto;

            // Fallback activation address used when "activate_license_url" is missing.
            ActivateLicenseUrl = Config.GetAppSetting<string>("activate_license_url", "https://www.activation.example/store/activate.cfm?mode=Activation&Product=20&Token=14");

            AllowedBrowsers = Config.GetAppSetting<string>("allowed_browsers", string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // Localization starts with the final culture value from this method.
            I18N.Init(Culture);
        }

        /// <summary>
        /// Reads an excerpt from a profile and extracts the value of the "name" attribute. This attribute contains the profile's display name.
        /// </summary>
        /// <param name="path">Path to profile XML-file</param>
        /// <returns>display name</returns>
        public static string GetProfileName(string path)
        {
            try
            {
                var doc = new XmlDocument();
                // Loads the whole profile, since the name sits on the root element, which may
                // first need decrypting.
                doc.Load(path);

                var decrypted = false;

                // An encrypted profile is decrypted in place; a decrypt error is only logged, so
                // the document stays encrypted and usually has no "name" attribute, giving an
                // empty name.
                if (doc.DocumentElement.Name.Equals("EncryptedData"))
                {
                    try
                    {
                        decrypted = DecryptProfile(doc);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message, e);
                    }
                }

                var name = "";

                // A missing attribute leaves name empty rather than failing.
                if (doc.DocumentElement.Attributes["name"] != null)
                {
                    name = doc.DocumentElement.Attributes["name"].Value;
                }

                // The file name and the raw name are both passed to L10NEx, which builds the
                // display text.
                return I18N.L10NEx(Path.GetFileName(path), name);
            }
            catch
            {
                // Any load or parse failure returns the given path itself as the display name.
                return path;
            }
        }

        /// <summary>
        /// find appSettings' key with value and replace it
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveConfig(string key, string value)
        {
            // Null is stored as an empty string so the setting is never written with a null value.
            if (value == null)
                value = "";

            // Each call opens the executable's own configuration and saves it separately.
            Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // A missing key is added first, so the assignment below always finds an entry.
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);

            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            // Refreshing the section makes later ConfigurationManager reads see the new value
            // instead of the cached one.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Save general settings to system.config
        /// </summary>
        public static void SaveConfig()
        {
            // Needs InitConfig to have run: the recent lists and ProxyPassword are read without
            // null checks.
            SaveConfig("profile", Profile);
            SaveConfig("binder", Binder);
            SaveConfig("culture", Culture);
            SaveConfig("report", ReportFolder);
            SaveConfig("application", ApplicationPath);
            // Joined with '|' to match the split in InitConfig; an empty list is written as "" and
            // reads back as an empty list.
            SaveConfig("recent_profiles", string.Join("|", MostRecentProfiles));
            // Booleans are written with ToString, as "True" or "False".
            SaveConfig("report_compress", IsCompressReportsToZip.ToString());
            SaveConfig("config_key_report_copyziptoapp", IsCopyZipFileToAppFolder.ToString());
            SaveConfig("report_keep_xml", IsKeepXmlReports.ToString());
            SaveConfig("generate_pdf_report", IsAddPDFReport.ToString());
            SaveConfig("offline_validation", IsOfflineValidation.ToString());
            SaveConfig("report_use_old_stylesheet", IsUseOldStylesheet.ToString());
            SaveConfig("report_create_date_time_folder", IsCreateDateTimeFolder.ToString());
            SaveConfig("serial_number", SerialNo);
            SaveConfig("use_baseline_optimization", UseBaselineOptimization.ToString());
            SaveConfig("prompt_before_starting_triggered_profile", PromptBeforeTrigger.ToString());
            SaveConfig("use_auto_detection", UseAutoDetection.ToString());
            SaveConfig("prompt_before_starting_triggered_profile", PromptBeforeTrigger.ToString());
            SaveConfig("report_compress", IsCompressReportsToZip.ToString());
            SaveConfig("config_key_report_copyziptoapp", IsCopyZipFileToAppFolder.ToString());
            SaveConfig("alt_root_folder", AltRootFolder);
            SaveConfig("r_use_new_reporting", UseNewReporting.ToString());
            SaveConfig("recent_apps", string.Join("|", MostRecentApps));
            SaveConfig("configuration_update_mode", ConfigurationUpdateMode.ToString());

            SaveConfig("proxy_url", ProxyUrl);
            SaveConfig("proxy_domain", ProxyDomain);
            SaveConfig("proxy_user", ProxyUser);
            // The password is written only when its text contains the "/!!!/" marker; otherwise
            // the stored value is left as it is.
            if (ProxyPassword.Contains("/!!!/"))
                SaveConfig("proxy_password", ProxyPassword);
            SaveConfig("proxy_bypass", ProxyBypass.ToString());
            SaveConfig("proxy_encrypt_password", ProxyEncryptPassword.ToString());
            SaveConfig("proxy_show_dialog_on_start", ProxyShowDialogOnStart.ToString());
            SaveConfig("proxy_use_default_credentials", ProxyUseDefaultCredentials.ToString());

            // Refreshed once more so every value saved above is visible through
            // ConfigurationManager.
            ConfigurationManager.RefreshSection("appSettings");

        }

        internal static void ReadCommandLineParams(string[] args)
        {
            // A new table on each call, so switches from an earlier call do not carry over.
            CommandLineArgs = new Hashtable();
            // Look for switches or command switches. Switches start with a '/'.
            const string pattern = @"(?<argname>/[\w-#\!]+)=(?<argvalue>.+)|(?<argname>/[\w-#\!]+):(?<argvalue>.+)|(?<argname>/[\w-#\!]+)";

            foreach (string arg in args)
            {
                Logger.Info(handler => handler("Command line switch:{0}", arg));

                // The match is not anchored; alternatives are tried in order, so "/report=C:\out"
                // gives name "/report" and value "C:\out", "/report:C:\out" matches the second
                // form, and "/autostart" matches the bare form with an empty value.
                Match match = Regex.Match(arg, pattern);
                if (!match.Success)
                {
                    // The first argument with no '/' switch ends parsing, so any arguments after
                    // it are ignored.
                    Logger.Error(handler => handler("Invalid command line switches: {0}", arg));
                    break;
                }

                // Atleast 1 pair is found.
                // 1st portion is switch
                // 2nd portion is value

                CommandLineArgs[match.Groups["argname"].Value.Substring(1)] = match.Groups["argvalue"].Value != null ? match.Groups["argvalue"].Value : "";
            }
        }

        /// <summary>
        /// Lays switches over the values InitConfig loaded, so it should run after InitConfig; it
        /// also needs the collections made in InitSettings.
        /// </summary>
        internal static void ApplyCommandLineParams()
        {
            if (CommandLineArgs.ContainsKey("application"))
                ApplicationPath = (string)CommandLineArgs["application"];
            // /index is checked after /application, so it wins when both are given.
            if (CommandLineArgs.ContainsKey("index"))
                ApplicationPath = (string)CommandLineArgs["index"];
            if (CommandLineArgs.ContainsKey("initial_sequence_number"))
                InitialSequenceNumber = (string)CommandLineArgs["initial_sequence_number"];
            // A profile given on the command line clears the binder, so the profile is used on its
            // own.
            if (CommandLineArgs.ContainsKey("profile"))
            {
                Profile = (string)CommandLineArgs["profile"];
                Binder = "";
            }
            if (CommandLineArgs.ContainsKey("report"))
                ReportFolder = (string)CommandLineArgs["report"];
            if (CommandLineArgs.ContainsKey("culture"))
                Culture = (string)CommandLineArgs["culture"];
            // The culture is normalized even without a /culture switch.
            Culture = I18N.MapLanguageToDefaultCulture(Culture);
            // Flag switches count only by being present: "/no_prompt=false" still sets the flag to
            // true.
            if (CommandLineArgs.ContainsKey("auto_start"))
                IsAutoStart = true;
            if (CommandLineArgs.ContainsKey("autostart"))
                IsAutoStart = true;
            if (CommandLineArgs.ContainsKey("serial_number"))
                SerialNo = (string)CommandLineArgs["serial_number"];
            if (CommandLineArgs.ContainsKey("prompt_protected_profile_changes"))
                IsPromptProtectedChanges = true;
            if (CommandLineArgs.ContainsKey("report_keep_xml"))
                IsKeepXmlReports = true;
            if (CommandLineArgs.ContainsKey("generate_pdf_report"))
                IsAddPDFReport = true;
            if (CommandLineArgs.ContainsKey("offline_validation"))
                IsOfflineValidation = true;

            if (CommandLineArgs.ContainsKey("report_use_old_stylesheet"))
                IsUseOldStylesheet = true;
            if (CommandLineArgs.ContainsKey("report_compress"))
                IsCompressReportsToZip = true;
            if (CommandLineArgs.ContainsKey("config_key_report_copyziptoapp"))
                IsCopyZipFileToAppFolder = true;
            if (CommandLineArgs.ContainsKey("report_create_date_time_folder"))
                IsCreateDateTimeFolder = true;
            if (CommandLineArgs.ContainsKey("alt_root_folder"))
                AltRootFolder = (string)CommandLineArgs["alt_root_folder"];
            if (CommandLineArgs.ContainsKey("alternativeroot"))
                AltRootFolder = (string)CommandLineArgs["alternativeroot"];
            // A value Convert.ToInt32 rejects is ignored and the configured number stays, for
            // example "/max_threads=four".
            try
            {
                if (CommandLineArgs.ContainsKey("max_threads"))
                    MaxThreads = Convert.ToInt32(CommandLineArgs["max_threads"]);
            }
            catch
            {
            }
            try
            {

                if (CommandLineArgs.ContainsKey("max_cache_count"))
                    MaxCache = Convert.ToInt32(CommandLineArgs["max_cache_count"]);
            }
            catch
            {
            }

            if (CommandLineArgs.ContainsKey("show_threads"))
                ShowThreads = true;
            if (CommandLineArgs.ContainsKey("no_prompt"))
                IsPromptUserDisabled = true;
            if (CommandLineArgs.ContainsKey("auto_close"))
                IsAutoClose = true;
            if (CommandLineArgs.ContainsKey("autoclose"))
                IsAutoClose = true;
            if (CommandLineArgs.ContainsKey("no_save"))
                IsExitWithoutSaving = true;
            // These checks come after the /report_create_date_time_folder check, so the "no" form
            // wins when both are given.
            if (CommandLineArgs.ContainsKey("report_no_date_time_folder"))
                IsCreateDateTimeFolder = false;
            if (CommandLineArgs.ContainsKey("nodatetimefolder"))
                IsCreateDateTimeFolder = false;
            // A bare switch means true; a value is read through BoolFromString instead.
            if (CommandLineArgs.ContainsKey("prefer_extended_profiles"))
            {
                PreferExtendedProfiles = true;
                if (!string.IsNullOrEmpty((string)CommandLineArgs["prefer_extended_profiles"]))
                {
                    PreferExtendedProfiles = ((string)CommandLineArgs["prefer_extended_profiles"]).BoolFromString();
                }
            }
            if (CommandLineArgs.ContainsKey("show_red_green_blindness_helper"))
                ShowRedGreenHelper = true;
            if (CommandLineArgs.ContainsKey("prompt_before_starting_triggered_profile"))
                PromptBeforeTrigger = true;
            if (CommandLineArgs.ContainsKey("profile_for_auto_detection"))
                ProfileForAutoDetection = (string)CommandLineArgs["profile_for_auto_detection"];
            if (CommandLineArgs.ContainsKey("use_auto_detection"))
                UseAutoDetection = true;
            if (CommandLineArgs.ContainsKey("use_baseline_optimization"))
                UseBaselineOptimization = true;
            if (CommandLineArgs.ContainsKey("r_use_new_reporting"))
                UseNewReporting = true;
            try
            {

                if (CommandLineArgs.ContainsKey("main_window_width"))
                    MainWindowWidth = Convert.ToInt32(CommandLineArgs["main_window_width"]);
            }
            catch
            {
            }
            try
            {

                if (CommandLineArgs.ContainsKey("main_window_height"))
                    MainWindowHeight = Convert.ToInt32(CommandLineArgs["main_window_height"]);
            }
            catch
            {
            }

            // On auto start with an existing profile file, the binder is cleared so the profile is
            // loaded directly.
            if (IsAutoStart)
            {
                if (!String.IsNullOrEmpty(Profile))
                    if (File.Exists(Profile))
                    {
                        Binder = "";
                    }
            }

            //options

            foreach (DictionaryEntry s in CommandLineArgs)
            {
                // Unlike InitConfig, where the first key wins, switch values replace existing
                // custom settings and parameters.
                if (s.Key.ToString().StartsWith("p_") || s.Key.ToString().StartsWith("r_"))
                {
                    if (CustomSettings.ContainsKey(s.Key.ToString()))
                        CustomSettings[s.Key.ToString()] = s.Value.ToString();
                    else
                        CustomSettings.Add(s.Key.ToString(), s.Value.ToString());
                }

                if (s.Key.ToString().StartsWith("set_param_"))
                {
                    if (CustomParams.ContainsKey(s.Key.ToString().Substring("set_param_".Length)))
                        CustomParams[s.Key.ToString().Substring("set_param_".Length)] = s.Value.ToString();
                    else
                        CustomParams.Add(s.Key.ToString().Substring("set_param_".Length), s.Value.ToString());
                }
                // Prefix match, so "/enable_item1=A" and "/enable_item2=B" both add; the suffix
                // only keeps the table keys distinct.
                if (s.Key.ToString().StartsWith("enable_item"))
                {
                    CustomEnable.Add(s.Value.ToString());
                }
                if (s.Key.ToString().StartsWith("disable_item"))
                {
                    CustomDisable.Add(s.Value.ToString());
                }
                // Values that IsNumeric rejects are skipped; "/set_severity_R12=3" stores 3 under
                // "R12", and Add throws if the same name is already present.
                if (s.Key.ToString().StartsWith("set_severity_"))
                {
                    if (!s.Value.ToString().IsNumeric())
                        continue;
                    CustomSeverity.Add(s.Key.ToString().Substring("set_severity_".Length), Convert.ToInt32(s.Value.ToString()));
                }
            }
        }

        private static void CreateFonts()
        {
            // The default control font family is the fallback when no family is configured.
            FontFamily ffFont = Control.DefaultFont.FontFamily;

            var newToolStripFont = Config.GetAppSetting<string>("workstation_font_family", "");

            try
            {
                // A family name that does not exist makes the FontFamily constructor throw; the
                // catch below logs it and keeps the default.
                if (!string.IsNullOrEmpty(newToolStripFont))
                    ffFont = new FontFamily(newToolStripFont);
            }
            catch (Exception e)
            {
                ffFont = Control.DefaultFont.FontFamily;
                Logger.Error(e.Message, e);
            }

            // Size is the default font size plus 3, in pixel units; a default size of 8.25 gives
            // an 11.25-pixel font.
            Fonts.Add(0, new Font(ffFont, Control.DefaultFont.Size + 3, GraphicsUnit.Pixel));
        }
        #endregion

        public static void GetLocalizations()
        {
            // Entries are added with Dictionary.Add, so a key that is already present throws;
            // InitConfig catches that.
            foreach (var item in I18N.GetAvailableLocalizations(""))
            {
                Localizations.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Construct Status bar string info
        /// </summary>
        /// <returns></returns>
        internal static string GetStatusBarText()
        {
            // Builds "version - license type[ - expiration] - license info", each part separated
            // by " - ".
            string str = Config.SystemVersion;

            // The license type's enum name is appended to "i18n_lictype_" to form the localization
            // key.
            str += " - " + I18N.L10N("i18n_lictype_" + EngineContainer.LicenseData.LicenseType.ToString());

            
            // DateTime.MaxValue stands for no expiration, so the expiration part is left out.
            if (!EngineContainer.LicenseData.ExpirationDate.Equals(DateTime.MaxValue))
            {
                str += " - " + I18N.L10N("i18n_license_expiration") + EngineContainer.LicenseData.ExpirationDate.ToString();
            }

            str += " - " + EngineContainer.LicenseData.LicenseInfoText;

            return str;
        }

        /// <summary>
        /// If current user does not own isolated storage for this binder
        /// </summary>
        /// <returns></returns>
        public static bool CanLoadBinder(string path)
        {
            // An activated license with the profile-switching feature allows any binder without
            // checking storage.
            if (EngineContainer.LicenseData.IsActivated && EngineContainer.LicenseData.GetLicenseValue("lickey_feature_profile_switching").BoolFromString())
            {
                return true;
            }

            // The setting chooses between machine-scope and user-scope storage via
            // IsolatedStorageHandler.Form1.Get.
            IsolatedStorageFile storage = IsolatedStorageHandler.Form1.Get(Config.GetAppSetting<bool>("use_machine_isolated_storage", false));

            string[] files = storage.GetFileNames("*.*");

            //if the user owns no binder, except epvalidator
            if (files.Length != 0)
            {
                // The name GetMD5FromFile derives from the binder is used as the search pattern;
                // it is the same marker name UpdateIsolatedStorage creates.
                files = storage.GetFileNames(path.GetMD5FromFile());
                if (files.Length == 0)
                    return false;
            }
            return true;
        }

        public static bool IsBasicVirgin()
        {
            // Returns false under the profile-switching license feature; otherwise true when the
            // store has no files.
            if (EngineContainer.LicenseData.IsActivated && EngineContainer.LicenseData.GetLicenseValue("lickey_feature_profile_switching").BoolFromString())
            {
                return false;
            }

            IsolatedStorageFile storage;

            try
            {
                storage = IsolatedStorageHandler.Form1.Get(Config.GetAppSetting<bool>("use_machine_isolated_storage", false));

                string[] files = storage.GetFileNames("*.*");

                return files.Length == 0;
            }
            catch
            {
                // A store that cannot be opened or listed is treated as empty.
                return true;
            }
        }

        /// <summary>
        /// User can load only one binder, upon loading the first binder, isolated storage 
        /// is linked with this particular binder, in the next sessions user can load only his/her binder
        /// </summary>
        /// <param name="profileOrBinder"></param>
        /// <param name="isClear"></param>
        internal static bool UpdateIsolatedStorage(string profileOrBinder, bool isClear = false)
        {
            //clear the isolated storage
            if (isClear)
            {
                //always remove user scope
                try
                {
                    // Removal errors for each scope are ignored, and clearing always reports
                    // success.
                    IsolatedStorageFile.Remove(IsolatedStorageScope.User);
                }
                catch { }
                //if running in machine mode also remove machine scope
                try
                {
                    IsolatedStorageFile.Remove(IsolatedStorageScope.Machine);
                }
                catch { }
                return true;
            }

            // Under the profile-switching license feature no marker is written, since
            // CanLoadBinder does not check storage then.
            if (EngineContainer.LicenseData.IsActivated && EngineContainer.LicenseData.GetLicenseValue("lickey_feature_profile_switching").BoolFromString())
            {
                return true;
            }

            using (IsolatedStorageFile storage = IsolatedStorageHandler.Form1.Get(Config.GetAppSetting<bool>("use_machine_isolated_storage", false)))
            {
                // Creates an empty marker file named from the profile or binder; FileMode.Create
                // truncates one that already exists.
                using (IsolatedStorageFileStream fis = new IsolatedStorageFileStream(profileOrBinder.GetMD5FromFile(), FileMode.Create, storage))
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Compare two binder versions to find out if the new version is to be installed, this is for
        /// program download. A customer can only download the new binder when it has a newer version number.
        /// the program can compare the version of the binder with the version of it's own build.
        /// </summary>
        /// <param name="v">the new binder version</param>
        /// <returns>true if binder is new than the program</returns>
        internal static bool IsNewerVersion(string v)
        {
            try
            {
                // Compares dot-separated parts left to right: "2.1.0" against "2.0.5" is equal at
                // the first part and returns true at the second.
                string[] a = v.Split('.');
                string[] b = Config.SystemVersionRaw.Split('.');
                for (int i = 0; i < a.Length; i++)
                {
                    if (Convert.ToInt32(a[i]) > Convert.ToInt32(b[i])) return true;
                    if (Convert.ToInt32(a[i]) < Convert.ToInt32(b[i])) return false;
                }
            }
            catch { }
            // Equal versions end here as false, as do texts where a part fails to parse or v has
            // more parts than the program's version, since those exceptions are caught.
            return false;
        }

        public static List<string> GetStandardValuesForSetting(string name)
        {
            List<string> s = new List<string>();

            // Only the exact, case-sensitive name "Severity" has standard values; any other name
            // gets an empty list.
            if (name.Equals("Severity"))
            {
                foreach (Severity str in MainForm.GetStaticPresenter().GetSeveritiesFull(null))
                {
                    s.Add(str.Name);
                }
            }
            return s;
        }

        public static bool DecryptProfile(XmlDocument xDoc)
        {
            // A document that is not encrypted is left untouched and false tells the caller
            // nothing was done.
            if (!EncryptDecrypt_KeyBased.IsEncrypted(xDoc))
                return false;

            try
            {
                SecureString algo;
                // If the license cannot supply the algorithm, AES is assumed.
                try
                {
                    algo = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_alg");
                }
                catch
                {
                    algo = EncryptDecrypt_KeyBased.StringToSecureString("aes");
                }

                if (algo != null)
                {
                    string a = EncryptDecrypt_KeyBased.SecureStringToString(algo);
                    //needed to view profile contents if dpapi was used.
                    EncryptDecrypt_KeyBased.KeyContainerXml = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_key_container");

                    // The algorithm name is compared ignoring case; any name other than aes or rsa
                    // is rejected.
                    if (a.Equals("aes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        EncryptDecrypt_KeyBased.Decrypt_AES(xDoc);
                    }
                    else if (a.Equals("rsa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        EncryptDecrypt_KeyBased.Decrypt_RSA(xDoc, null);
                    }
                    else
                    {
                        throw new Exception(I18N.L10N("i18n_encrypted_profile_not_licensed_no_key"));
                    }
                }
                else
                {
                    throw new Exception(I18N.L10N("i18n_encrypted_profile_not_licensed_no_key"));
                }
            }
            catch (Exception ex)
            {
                // Every failure in the block, including the no-key errors thrown above, is
                // rethrown with the wrong-key message, keeping the cause as the inner exception.
                throw new Exception(I18N.L10N("i18n_encrypted_profile_not_licensed_wrong_key"), ex);
            }

            // True means the document was decrypted in place.
            return true;
        }

        public static void SetProxy()
        {

            // The configured values are copied into MyProxy's static members before an instance is
            // created.
            MyProxy.IsProxyBypass = ProxyBypass;
            MyProxy.ProxyCertStore = Config.GetAppSetting<string>("proxy_password_cert_store", "");
            MyProxy.ProxyDomain = ProxyDomain;
            MyProxy.ProxyPassword = ProxyPassword;
            MyProxy.ProxyUrl = ProxyUrl;
            MyProxy.ProxyUser = ProxyUser;
            // The password is copied one character at a time into a SecureString for MyProxy.PW.
            SecureString ss = new SecureString();

            string s = MyProxy.ProxyPassword;

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                ss.AppendChar(c);
            }

            MyProxy.PW = ss;
            // The new MyProxy becomes the process-wide default, so web requests that set no proxy
            // of their own go through it.
            MyProxy.UseConfig = false;
            // The .exe.config names MyProxy as the default proxy module; Mono does not read that module.
            System.Net.WebRequest.DefaultWebProxy = new MyProxy();
        }

    }
}
