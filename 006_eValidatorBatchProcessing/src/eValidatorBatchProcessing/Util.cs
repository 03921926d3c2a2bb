/*
 * Holds the batch processing application's process-wide settings in static members and moves them
 * between the command line, the configuration files and the rest of the program. InitSettings must
 * run first: it creates the collections, parses the switches into CommandLineArgs, picks the
 * config folder, reads system.config, sets up logging and builds the fonts. InitConfig then fills
 * the properties from the app settings and installs the proxy. ApplyCommandLineParams lets the
 * parsed switches override those values, so running InitConfig after it would overwrite most of
 * them again. SaveConfig writes a subset back to the executable's configuration, and the other
 * helpers decrypt profiles, compare versions and format display text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Globals.Extensions;
using ZALVAVIA.eValidator.eVSharedLib.Models.Configuration;
using ProxyAssembly;

namespace eValidatorBatchProcessing
{
    /// <summary>
    /// Every member is static, so each value here is shared by the whole process and no instance is
    /// ever created.
    /// </summary>
    static internal class Util
    {
        /// <summary>
        /// Lazy defers the LogManager lookup until the first log call, and Logger reads through it.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(Util)));
        private static ILog Logger
        {
            get => LoggerLazy.Value;
        }

        /// <summary>
        /// InitConfig reads Binder and Profile from the settings only while they are still empty,
        /// so a value assigned before it runs is kept. In auto-start mode, ApplyCommandLineParams
        /// clears Binder when Profile names an existing file.
        /// </summary>
        public static string Binder { get; set; }
        public static string Profile { get; set; }

        public static List<string> MostRecentLists { get; set; }

        static internal bool IsDirtyProfile = false;
        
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

        /// <summary>
        /// CreateFonts fills this with ten fonts under keys 0 to 9, where key n is n + 3 pixels
        /// larger than the default control font size.
        /// </summary>
        static internal Dictionary<int, System.Drawing.Font> Fonts = new Dictionary<int, System.Drawing.Font>();
        static internal int CurrentFontSize = 0;
        static internal int CurrentFontSizeDiagram = 0;

        public static string ConfigPath { get; set; }

        public static string ApplicationPath { get; set; }

        public static string ReportFolder { get; set; }
       
        public static string AltRootFolder { get; set; }

        public static string SerialNo { get; set; }

        /// <summary>
        /// InitSettings sets -1 here, and InitConfig also falls back to -1 when the setting is
        /// absent.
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
        
        #region PROXYSETTINGS
        /// <summary>
        /// InitConfig defaults this to 1 when the setting is absent.
        /// </summary>
        public static int MaxParallel { get; set; }

        public static bool ProfileExpired { get; set; }


        /// <summary>
        /// MyProxy receives these values only inside SetProxy, so changing them affects web
        /// requests only after SetProxy runs again.
        /// </summary>
        public static String ProxyUrl { get; set; }
        public static String ProxyDomain { get; set; }
        public static String ProxyUser { get; set; }
        public static String ProxyPassword { get; set; }
        public static bool ProxyBypass { get; set; }
        public static bool ProxyEncryptPassword { get; set; }
        public static bool ProxyShowDialogOnStart { get; set; }
        public static bool ProxyUseDefaultCredentials { get; set; }
        #endregion
        

        public static string ActivateLicenseUrl { get; set; }

        public static string[] AllowedBrowsers { get; set; }



        /// <summary>
        /// Holds the p_ and r_ entries from the settings and the switches, with their prefix kept
        /// as part of the key.
        /// </summary>
        public static Dictionary<string, string> CustomSettings { get; set; }
        /// <summary>
        /// Holds the set_param_ entries, keyed by the text after that prefix.
        /// </summary>
        public static Dictionary<string, string> CustomParams { get; set; }
        /// <summary>
        /// Holds the values of switches whose name starts with enable_item. CustomDisable does the
        /// same for disable_item.
        /// </summary>
        public static List<string> CustomEnable { get; set; }

        public static List<string> CustomDisable { get; set; }
        /// <summary>
        /// Maps the text after set_severity_ to the switch value. Non-numeric values are skipped.
        /// </summary>
        public static Dictionary<string, int> CustomSeverity { get; set; }


        public static LicenseLevel LicenseLevel { get; set; }

        /// <summary>
        /// Keys are switch names without the leading slash. Values are the text after '=' or ':',
        /// or an empty string for a bare switch.
        /// </summary>
        internal static Hashtable CommandLineArgs { get; set; }

        public static string EndpointAddress_RegSvc { get; set; }
        public static string EndpointAddress_VersionSvc { get; set; }
        public static bool IsAbortStart { get; set; }

        public static Dictionary<string, string> Localizations { get; set; }


        /// <summary>
        /// Built in InitSettings from the same system.config path that Config.ReadConfig reads.
        /// </summary>
        public static IValidatorConfiguration GlobalConfiguration { get; private set; }

        /// <summary>
        /// Must run before InitConfig and ApplyCommandLineParams, because it creates the
        /// collections and CommandLineArgs that both of them write to or read.
        /// </summary>
        static public void InitSettings(string[] args)
        {

            CustomSettings = new Dictionary<string, string>();
            CustomParams = new Dictionary<string, string>();
            CustomDisable = new List<string>();
            CustomEnable = new List<string>();
            CustomSeverity = new Dictionary<string, int>();

            Localizations = new Dictionary<string, string>();

            // -1 is the starting value, and InitConfig replaces it only with the configured value
            // or the same -1 default.
            MaxThreads = -1;
            MaxCache = -1;

            // Parsed first, because the "config" switch below has to be known before the config
            // file path is built.
            ReadCommandLineParams(args);


            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Adds a trailing backslash before the subfolder is appended to the common application
            // data folder.
            if (!path.EndsWith("\\")) path += "\\";
            Config.ConfigPathCustom = Path.Combine(path, @"ZALVAVIA Life Sciences\eValidator");
            // The default path is computed only when nothing has set Config.ConfigPath yet.
            if (String.IsNullOrEmpty(Config.ConfigPath))
                Config.GetDefaultConfigPath(null);

            // A /config switch replaces whatever folder was chosen above, so system.config is read
            // from the folder the user named.
            if (CommandLineArgs.ContainsKey("config"))
                Config.ConfigPath = (string)CommandLineArgs["config"];
            string cfgFile = Path.Combine(Config.ConfigPath, "system.config");

            Config.ReadConfig(cfgFile);

            // Logging is configured from a second parse of the raw arguments, after the config
            // file has been read.
            Logg.ConfigureLogging(args.ParseCommandLineArgs(), null, true, true);

            GlobalConfiguration = new ValidatorConfiguration(cfgFile, ConfigurationUserLevel.None);

            // Runs after Config.ReadConfig, because CreateFonts reads the workstation_font_family
            // setting through Config.
            CreateFonts();

            // Placeholder culture until InitConfig reads and maps the configured one.
            Culture = "en-US";

            MostRecentLists = new List<string>();

            MostRecentApps = new List<string>();

            ConfigPath = Config.ConfigPath;

        }


        static public void InitConfig()
        {
            try
            {
                GetLocalizations();
            }
            catch
            {
                //we want that this does not blocks the splashscreen to be closed once the load form has been initialized
                //since the batchprocessing requires a queue which is only setup by the workstation AFTER the splashscreen has been closed!
            }
            
            // A Binder or Profile already set earlier in start-up is not replaced by the stored
            // setting.
            if (String.IsNullOrEmpty(Binder))
                Binder = Config.GetAppSetting<string>("binder", "");
            if (String.IsNullOrEmpty(Profile))
                Profile = Config.GetAppSetting<string>("profile", "");
            ReportFolder = Config.GetAppSetting<string>("report", "");

            Culture = Config.GetAppSetting<string>("culture", "");
            // The raw setting is mapped to a default culture. An empty setting is passed to the
            // mapper as well.
            Culture = I18N.MapLanguageToDefaultCulture(Culture);
            ApplicationPath = Config.GetAppSetting<string>("application", "");
            IsCompressReportsToZip = Config.GetAppSetting("report_compress", false);
            IsCopyZipFileToAppFolder = Config.GetAppSetting("config_key_report_copyziptoapp", false);
            IsKeepXmlReports = Config.GetAppSetting("report_keep_xml", false);
            IsAddPDFReport = Config.GetAppSetting("generate_pdf_report", false);
            IsOfflineValidation = Config.GetAppSetting("offline_validation", false);
            IsUseOldStylesheet = Config.GetAppSetting("report_use_old_stylesheet", false);
            IsCreateDateTimeFolder = Config.GetAppSetting("report_create_date_time_folder", false);
            IsAdvancedRuleEditing = Config.GetAppSetting("advanced_rule_editing", false);
            SerialNo = Config.GetAppSetting<string>("serial_number", "");
            InitialSequenceNumber = Config.GetAppSetting<string>("initial_sequence_number", "");
            IsPromptProtectedChanges = Config.GetAppSetting<bool>("prompt_protected_profile_changes", false);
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
            // Window size defaults to 1024 x 768 when the BatchProcessing-specific keys are
            // missing.
            MainWindowWidth = Config.GetAppSetting<int>("main_window_width_BatchProcessing", 1024);
            MainWindowHeight = Config.GetAppSetting<int>("main_window_height_BatchProcessing", 768);
            AltRootFolder = Config.GetAppSetting<string>("alt_root_folder", "");
            MaxRecentApps = Config.GetAppSetting<int>("max_recent_apps", 10);
            MaxParallel = Config.GetAppSetting<int>("max_parallel_validations_in_batch_processing", 1);
            PreferExtendedProfiles = Config.GetAppSetting<bool>("prefer_extended_profiles", false);

            Util.ProxyUrl = Config.GetAppSetting<string>("proxy_url", "");
            Util.ProxyDomain = Config.GetAppSetting<string>("proxy_domain", "");
            Util.ProxyUser = Config.GetAppSetting<string>("proxy_user", "");
            Util.ProxyPassword = Config.GetAppSetting<string>("proxy_password", "");
            // All four proxy flags default to true, unlike the other boolean settings, which
            // default to false.
            Util.ProxyBypass = Config.GetAppSetting<bool>("proxy_bypass", true);
            Util.ProxyEncryptPassword = Config.GetAppSetting<bool>("proxy_encrypt_password", true);
            Util.ProxyShowDialogOnStart = Config.GetAppSetting<bool>("proxy_show_dialog_on_start", true);
            Util.ProxyUseDefaultCredentials = Config.GetAppSetting<bool>("proxy_use_default_credentials", true);
            // Runs after the proxy values above are loaded, so the installed proxy uses the
            // configured URL, user and password.
            SetProxy();

            // An empty or missing setting becomes "0000".
            if (string.IsNullOrEmpty(InitialSequenceNumber))
                InitialSequenceNumber = "0000";

            // Collects generic pass-through settings. Keys with p_ or r_ go to CustomSettings
            // unchanged, and set_param_ keys go to CustomParams without the prefix. For example,
            // set_param_foo=1 becomes foo -> 1.
            foreach (string key in Config.GetAppSettings())
            {
                string val = Config.GetAppSetting(key);
                // The first occurrence of a key wins here. ApplyCommandLineParams instead
                // overwrites existing entries with switch values.
                if ((key.StartsWith("p_") || key.StartsWith("r_")) && !CustomSettings.ContainsKey(key))
                {

                    CustomSettings.Add(key, val);

                }
                else if (key.StartsWith("set_param_") && !CustomParams.ContainsKey(key.Substring("set_param_".Length)))
                {
                    CustomParams.Add(key.Substring("set_param_".Length), val);
                }


            }

            //mru
            MostRecentLists.AddRange(Config.GetAppSetting<string>("recent_batchlists", "").Split('|'));
            // Splitting the stored list on '|' leaves an empty last entry when the text ends with
            // '|' or is empty. For example, "a|b|" gives a, b and "", and the empty entry is
            // dropped. Only the last entry is checked.
            if (MostRecentLists != null && MostRecentLists.Count > 0 && string.IsNullOrEmpty(MostRecentLists.Last()))
                MostRecentLists.RemoveAt(MostRecentLists.Count - 1);

            ActivateLicenseUrl = Config.GetAppSetting<string>("activate_license_url", "https://www.vendor.example/store/activate.cfm?mode=Activation&Product=20&Token=14");

            // Unlike the recent lists above, empty entries are removed during the split, so an
            // unset value gives an empty array.
            AllowedBrowsers = Config.GetAppSetting<string>("allowed_browsers", string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // Runs last, so I18N starts with the culture after mapping.
            I18N.Init(Culture);

        }

        /// <summary>
        /// Requires Localizations to be created by InitSettings. Dictionary.Add throws on a key
        /// already present, so this expects an empty dictionary.
        /// </summary>
        public static void GetLocalizations()
        {
            foreach (KeyValuePair<string, string> kvp in I18N.GetAvailableLocalizations(""))
            {
                Localizations.Add(kvp.Key, kvp.Value);
            }
        }



        /// <summary>
        /// Returns the display name of a profile file. Any failure while loading or reading it,
        /// such as a missing file or invalid XML, makes it return the path unchanged.
        /// </summary>
        static public string GetProfileName(string path)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);


                bool isdecrypted = false;

                // An encrypted profile has EncryptedData as its root element. A failed decryption
                // is only logged, and the name lookup below then runs on the document as it
                // stands.
                if (xDoc.DocumentElement.Name.Equals("EncryptedData"))
                {

                    try
                    {
                        isdecrypted = Util.DecryptProfile(xDoc);

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                }

                // An empty name is passed on when the root element has no name attribute.
                string profileName = "";
                if (xDoc.DocumentElement.Attributes["name"] != null)
                {
                    profileName = xDoc.DocumentElement.Attributes["name"].Value;
                }

                // The file name and the name attribute are handed to I18N.L10NEx, and its result
                // is the returned display name.
                return I18N.L10NEx(Path.GetFileName(path), profileName);

            }
            catch
            {
                return path;
            }
        }


        /// <summary>
        /// Writes one app setting to the executable's configuration file, adding the key if it is
        /// missing.
        /// </summary>
        public static void SaveConfig(string key, string value)
        {
            // A null value is stored as an empty string.
            if (value == null) value = "";

            Configuration conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (conf.AppSettings.Settings[key] == null)
                conf.AppSettings.Settings.Add(key, value);

            conf.AppSettings.Settings[key].Value = value;
            // Modified mode writes only the changed settings back to the file.
            conf.Save(ConfigurationSaveMode.Modified);

            // The refresh makes later ConfigurationManager.AppSettings reads return the value just
            // saved instead of the cached section.
            ConfigurationManager.RefreshSection("appSettings");

        }

        /// <summary>
        /// Persists the user-editable options. Booleans are stored through ToString as "True" or
        /// "False", and numbers as decimal text.
        /// </summary>
        public static void SaveConfig()
        {
            SaveConfig("culture", Culture);
            SaveConfig("report", ReportFolder);
            // Joined with '|', the same separator InitConfig splits on when it reads the list
            // back.
            SaveConfig("recent_batchlists", string.Join("|", MostRecentLists));
            SaveConfig("report_keep_xml", IsKeepXmlReports.ToString());
            SaveConfig("generate_pdf_report", IsAddPDFReport.ToString());
            SaveConfig("offline_validation", IsOfflineValidation.ToString());
            SaveConfig("report_use_old_stylesheet", IsUseOldStylesheet.ToString());
            SaveConfig("report_create_date_time_folder", IsCreateDateTimeFolder.ToString());
            SaveConfig("serial_number", SerialNo);
            SaveConfig("use_baseline_optimization", UseBaselineOptimization.ToString());
            SaveConfig("report_compress", IsCompressReportsToZip.ToString());
            SaveConfig("config_key_report_copyziptoapp", IsCopyZipFileToAppFolder.ToString());
            SaveConfig("r_use_new_reporting", UseNewReporting.ToString());
            SaveConfig("max_parallel_validations_in_batch_processing", MaxParallel.ToString());
            SaveConfig("prefer_extended_profiles", PreferExtendedProfiles.ToString());

            SaveConfig("proxy_url", Util.ProxyUrl);
            SaveConfig("proxy_domain", Util.ProxyDomain);
            SaveConfig("proxy_user", Util.ProxyUser);

            // The password is written back only when it contains this fixed marker. Otherwise the
            // stored value is left as it is.
            if (ProxyPassword.Contains("/!!!/"))
                SaveConfig("proxy_password", Util.ProxyPassword);

            SaveConfig("proxy_bypass", Util.ProxyBypass.ToString());
            SaveConfig("proxy_encrypt_password", Util.ProxyEncryptPassword.ToString());
            SaveConfig("proxy_show_dialog_on_start", Util.ProxyShowDialogOnStart.ToString());
            SaveConfig("proxy_use_default_credentials", Util.ProxyUseDefaultCredentials.ToString());

            ConfigurationManager.RefreshSection("appSettings");
        }


        /// <summary>
        /// Rebuilds CommandLineArgs from scratch on each call. A later switch with the same name
        /// overwrites an earlier one.
        /// </summary>
        internal static void ReadCommandLineParams(string[] args)
        {
            CommandLineArgs = new Hashtable();

            // Accepts "/name=value", "/name:value" or a bare "/name". The first two alternatives
            // are tried first, so "/a=b:c" gives name a and value b:c, and "/culture:de-DE" gives
            // name culture and value de-DE.
            string matchstring = @"(?<argname>/[\w-#\!]+)=(?<argvalue>.+)|(?<argname>/[\w-#\!]+):(?<argvalue>.+)|(?<argname>/[\w-#\!]+)";

            foreach (string arg in args)
            {
                Logger.Info(handler => handler("Command line switch:{0}", arg));
                Match match = Regex.Match(arg, matchstring);

                // On the first argument that does not match, the loop stops, and the switches
                // after it are not parsed at all.
                if (!match.Success)
                {
                    Logger.Error(handler => handler("Invalid command line switches: {0}", arg));
                    break;
                }

                // Substring(1) strips the slash. For a bare switch the argvalue group is empty, so
                // the stored value is "".
                CommandLineArgs[match.Groups["argname"].Value.Substring(1)] = match.Groups["argvalue"].Value != null ? match.Groups["argvalue"].Value : "";
            }
        }


        /// <summary>
        /// Overrides the configured values with switches from CommandLineArgs. It needs
        /// InitSettings to have run, and it only takes effect if InitConfig does not run after it.
        /// </summary>
        internal static void ApplyCommandLineParams()
        {
            // String switches replace the value. Flag switches below set true when present,
            // whatever value is given with them.
            if (CommandLineArgs.ContainsKey("report"))
                ReportFolder = (string)CommandLineArgs["report"];
            if (CommandLineArgs.ContainsKey("culture"))
                Culture = (string)CommandLineArgs["culture"];
            // The culture is mapped even when no culture switch is given.
            Culture = I18N.MapLanguageToDefaultCulture(Culture);
            if (CommandLineArgs.ContainsKey("serial_number"))
                SerialNo = (string)CommandLineArgs["serial_number"];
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
            // Checked after alt_root_folder, so alternativeroot wins when both switches are
            // present.
            if (CommandLineArgs.ContainsKey("alternativeroot"))
                AltRootFolder = (string)CommandLineArgs["alternativeroot"];

            // Each numeric switch is guarded on its own. A bare or non-numeric value makes
            // Convert.ToInt32 throw, and the configured value stays in place.
            try
            {
                if (CommandLineArgs.ContainsKey("max_threads"))
                    MaxThreads = Convert.ToInt32(CommandLineArgs["max_threads"]);
            }
            catch { }
            try
            {
                if (CommandLineArgs.ContainsKey("max_cache_count"))
                    MaxCache = Convert.ToInt32(CommandLineArgs["max_cache_count"]);
            }
            catch { }

            if (CommandLineArgs.ContainsKey("show_threads"))
                ShowThreads = true;
            // Checked after the enabling switch above, so either disabling switch turns the
            // date-time folder off even when report_create_date_time_folder is also given.
            if (CommandLineArgs.ContainsKey("report_no_date_time_folder"))
                IsCreateDateTimeFolder = false;
            if (CommandLineArgs.ContainsKey("nodatetimefolder"))
                IsCreateDateTimeFolder = false;

            try
            {
                if (CommandLineArgs.ContainsKey("max_parallel_validations_in_batch_processing"))
                    MaxParallel = Convert.ToInt32(CommandLineArgs["max_parallel_validations_in_batch_processing"]);
            }
            catch { }

            // A bare switch means true. A switch with a value is read through Misc.BoolFromString,
            // so /prefer_extended_profiles=false can turn the setting off.
            if (CommandLineArgs.ContainsKey("prefer_extended_profiles"))
            {
                PreferExtendedProfiles = true;

                if (!string.IsNullOrEmpty((string)CommandLineArgs["prefer_extended_profiles"]))
                {
                    PreferExtendedProfiles = Misc.BoolFromString((string)CommandLineArgs["prefer_extended_profiles"]);
                }
            }


            if (CommandLineArgs.ContainsKey("use_baseline_optimization"))
                UseBaselineOptimization = true;


            if (CommandLineArgs.ContainsKey("r_use_new_reporting"))
                UseNewReporting = true;

            try
            {
                if (CommandLineArgs.ContainsKey("main_window_width"))
                    MainWindowWidth = Convert.ToInt32(CommandLineArgs["main_window_width"]);
            }
            catch { }
            try
            {
                if (CommandLineArgs.ContainsKey("main_window_height"))
                    MainWindowHeight = Convert.ToInt32(CommandLineArgs["main_window_height"]);
            }
            catch { }

            // In auto-start mode, an existing profile file clears Binder, leaving only the profile
            // set.
            if (IsAutoStart)
            {
                if (!string.IsNullOrEmpty(Profile))
                {
                    if (System.IO.File.Exists(Profile))
                    {
                        Binder = "";
                    }
                }
            }

            //p_ and r_
            foreach (DictionaryEntry kvp in CommandLineArgs)
            {
                // Switch values overwrite entries that InitConfig loaded from the settings.
                if (kvp.Key.ToString().StartsWith("p_") || kvp.Key.ToString().StartsWith("r_"))
                {
                    if (CustomSettings.ContainsKey(kvp.Key.ToString()))
                        CustomSettings[kvp.Key.ToString()] = kvp.Value.ToString();
                    else
                        CustomSettings.Add(kvp.Key.ToString(), kvp.Value.ToString());
                }

                if (kvp.Key.ToString().StartsWith("set_param_"))
                {
                    if (CustomParams.ContainsKey(kvp.Key.ToString().Substring("set_param_".Length)))
                        CustomParams[kvp.Key.ToString().Substring("set_param_".Length)] = kvp.Value.ToString();
                    else
                        CustomParams.Add(kvp.Key.ToString().Substring("set_param_".Length), kvp.Value.ToString());
                }

                // Matched by prefix, so several distinct switch names such as enable_item1 and
                // enable_item2 can each add a value.
                if (kvp.Key.ToString().StartsWith("enable_item"))
                {
                    CustomEnable.Add(kvp.Value.ToString());
                }

                if (kvp.Key.ToString().StartsWith("disable_item"))
                {
                    CustomDisable.Add(kvp.Value.ToString());
                }

                if (kvp.Key.ToString().StartsWith("set_severity_"))
                {
                    // Non-numeric severities are skipped without an error.
                    if (!Misc.IsNumeric(kvp.Value.ToString()))
                        continue;

                    CustomSeverity.Add(kvp.Key.ToString().Substring("set_severity_".Length), Convert.ToInt32(kvp.Value.ToString()));
                }
            }
        }






        /// <summary>
        /// Builds the ten-step font table once during InitSettings. Calling it again would throw,
        /// because the keys already exist.
        /// </summary>
        private static void CreateFonts()
        {
            FontFamily ff = Control.DefaultFont.FontFamily;

            var fname = Config.GetAppSetting<string>("workstation_font_family", "");
            // An unknown family name makes the FontFamily constructor throw, and the default
            // control font family is used instead.
            if (!string.IsNullOrEmpty(fname))
            {
                try
                {
                    ff = new FontFamily(fname);
                }
                catch (Exception ex)
                {
                    ff = Control.DefaultFont.FontFamily;
                    Logger.Error(ex.Message, ex);
                }
            }

            // Control.DefaultFont.Size is used as a pixel count plus an offset. With a default
            // size of 8.25, key 0 is 11.25 px and key 9 is 20.25 px.
            Fonts.Add(0, new System.Drawing.Font(ff, Control.DefaultFont.Size + 3f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(1, new System.Drawing.Font(ff, Control.DefaultFont.Size + 4f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(2, new System.Drawing.Font(ff, Control.DefaultFont.Size + 5f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(3, new System.Drawing.Font(ff, Control.DefaultFont.Size + 6f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(4, new System.Drawing.Font(ff, Control.DefaultFont.Size + 7f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(5, new System.Drawing.Font(ff, Control.DefaultFont.Size + 8f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(6, new System.Drawing.Font(ff, Control.DefaultFont.Size + 9f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(7, new System.Drawing.Font(ff, Control.DefaultFont.Size + 10f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(8, new System.Drawing.Font(ff, Control.DefaultFont.Size + 11f, System.Drawing.GraphicsUnit.Pixel));
            Fonts.Add(9, new System.Drawing.Font(ff, Control.DefaultFont.Size + 12f, System.Drawing.GraphicsUnit.Pixel));
        }

        /// <summary>
        /// Builds "version - license type - [expiration - ] license info". The license type is
        /// localized through the key i18n_lictype_ followed by the type name.
        /// </summary>
        internal static string GetStatusBarText()
        {
            string result = Config.SystemVersion;
            result += " - " + I18N.L10N("i18n_lictype_" + EngineContainer.LicenseData.LicenseType.ToString());
            // DateTime.MaxValue marks a license without an expiry, so the expiration part is left
            // out.
            if (!EngineContainer.LicenseData.ExpirationDate.Equals(DateTime.MaxValue))
                result += " - " + I18N.L10N("i18n_license_expiration") + EngineContainer.LicenseData.ExpirationDate.ToString();

            result += " - " + EngineContainer.LicenseData.LicenseInfoText;

            return result;
        }

        /// <summary>
        /// Returns true only when v is strictly higher than Config.SystemVersionRaw, comparing the
        /// dot-separated numeric parts from left to right.
        /// </summary>
        internal static bool IsNewerVersion(string v)
        {
            try
            {
                string[] version = v.Split('.');
                string[] current = Config.SystemVersionRaw.Split('.');

                // The first part that differs decides. "2.5.0" against "2.4.9" returns true at the
                // second part. Equal versions, or a shorter v whose parts all match, such as "2.5"
                // against "2.5.1", fall through to false.
                for (int i = 0; i < version.Length; i++)
                {
                    if (Convert.ToInt32(version[i]) > Convert.ToInt32(current[i]))
                        return true;

                    if (Convert.ToInt32(version[i]) < Convert.ToInt32(current[i]))
                        return false;

                }
            }
            catch
            {
            }
            // A non-numeric part, a null v, or a v with more parts than the current version throws
            // inside the try and also ends here with false.
            return false;
        }

        /// <summary>
        /// Returns false for a document that is not encrypted, and true after a decryption. Every
        /// failure, including an unlicensed algorithm, is rethrown as one wrong_key exception with
        /// the cause as its inner exception.
        /// </summary>
        public static bool DecryptProfile(XmlDocument xDoc)
        {
            if (!EncryptDecrypt_KeyBased.IsEncrypted(xDoc))
                return false;

            try
            {

                SecureString sstrAlg;
                // If reading the licensed algorithm throws, AES is assumed.
                try
                {
                    sstrAlg = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_alg");
                }
                catch
                {
                    sstrAlg = EncryptDecrypt_KeyBased.StringToSecureString("aes");
                }

                if (sstrAlg != null)
                {


                    string algo = EncryptDecrypt_KeyBased.SecureStringToString(sstrAlg);



                    // The key container is set on the shared static EncryptDecrypt_KeyBased before
                    // either decrypt call, because both of them use it.
                    EncryptDecrypt_KeyBased.KeyContainerXml = EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_key_container");



                    // The algorithm name is compared case-insensitively. Anything other than aes
                    // or rsa is rejected.
                    if (algo.Equals("aes", StringComparison.InvariantCultureIgnoreCase))
                    {

                        EncryptDecrypt_KeyBased.Decrypt_AES(xDoc);

                    }
                    else if (algo.Equals("rsa", StringComparison.InvariantCultureIgnoreCase))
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
                throw new Exception(I18N.L10N("i18n_encrypted_profile_not_licensed_wrong_key"), ex);
            }

            return true;
        }

        /// <summary>
        /// Copies the Util proxy settings into MyProxy's static members and installs a new MyProxy
        /// as the default proxy for System.Net web requests.
        /// </summary>
        public static void SetProxy()
        {
            MyProxy.IsProxyBypass = ProxyBypass;
            // The certificate store is read straight from the settings and is not kept in a Util
            // property.
            MyProxy.ProxyCertStore = Config.GetAppSetting<string>("proxy_password_cert_store", "");
            MyProxy.ProxyDomain = ProxyDomain;
            MyProxy.ProxyPassword = ProxyPassword;
            MyProxy.ProxyUrl = ProxyUrl;
            MyProxy.ProxyUser = ProxyUser;



            // The plain password is copied character by character into a SecureString for
            // MyProxy.PW.
            SecureString sstr = new SecureString();
            string pass = MyProxy.ProxyPassword;

            for (int i = 0; i < pass.Length; i++)
            {
                char c = pass[i];
                sstr.AppendChar(c);
            }

            MyProxy.PW = sstr;

            MyProxy.UseConfig = false;
            // The .exe.config names MyProxy as the default proxy module; Mono does not read that module.
            System.Net.WebRequest.DefaultWebProxy = new MyProxy();
        }





        /// <summary>
        /// Turns a format key into display text. It removes "format_", and for the known families
        /// it replaces '|' with spaces, converts the text to upper case and rewrites the family
        /// token.
        /// </summary>
        public static string GetDisplayFormat(string path)
        {
            string profilenamedisplay = path.Replace("format_", "");

            // Matching is case-sensitive and runs in this order. "vnees" is tested before "nees",
            // which it contains, and "rps" before "ectd". Input with upper-case letters falls
            // through to the last branch.
            if (profilenamedisplay.Contains("vnees"))
            {
                profilenamedisplay = profilenamedisplay.Replace("|", " ");

                profilenamedisplay = profilenamedisplay.ToUpper();

                // "format_vnees|ch" becomes "VNEES CH", then "VNeeS CH".
                profilenamedisplay = profilenamedisplay.Replace("VNEES", "VNeeS");
            }
            else if (profilenamedisplay.Contains("nees"))
            {
                profilenamedisplay = profilenamedisplay.Replace("|", " ");

                profilenamedisplay = profilenamedisplay.ToUpper();

                // "format_nees|eu" becomes "NEES EU", then "NeeS -  EU", with two spaces, because
                // the replacement ends with a space.
                profilenamedisplay = profilenamedisplay.Replace("NEES", "NeeS - ");
            }
            else if (profilenamedisplay.Contains("rps"))
            {
                profilenamedisplay = profilenamedisplay.Replace("|", " ");

                profilenamedisplay = profilenamedisplay.ToUpper();

                // "format_ectd|rps|us" becomes "ECTD RPS US", then "eCTD4 -  Regional US". Any
                // CBER token is removed.
                profilenamedisplay = profilenamedisplay.Replace("ECTD", "eCTD4 - ");
                profilenamedisplay = profilenamedisplay.Replace("RPS", "Regional");
                profilenamedisplay = profilenamedisplay.Replace("CBER", "");
            }
            else if (profilenamedisplay.Contains("ectd"))
            {
                profilenamedisplay = profilenamedisplay.Replace("|", " ");

                profilenamedisplay = profilenamedisplay.ToUpper();

                // "format_ectd|us" becomes "ECTD US", then "eCTD -  US".
                profilenamedisplay = profilenamedisplay.Replace("ECTD", "eCTD - ");
                profilenamedisplay = profilenamedisplay.Replace("CBER", "");
            }
            else
            {
                // Other formats are only upper-cased, and their '|' separators are kept.
                profilenamedisplay = profilenamedisplay.ToUpper();
            }

            return profilenamedisplay;
        }

    }
}
