/*
 * Runs one validation from the console. Settings are read from a config file and from parsed
 * command-line switches into static fields, the license is checked, an optional
 * configuration-update profile runs first, a validation profile is chosen, and the engine is
 * started on a background worker. Progress, results and report locations go to standard output as
 * lines with prefixes such as Progress:, Results:, Report: and Error:. All state is static and
 * belongs to the current run, and _eVContainer holds the engine that the event handlers and print
 * methods read. Lock files in the Repositories folder make console processes that run at the same
 * time wait for each other around profile updates. CommandLineArgs and the Custom collections must
 * be set before ApplyCommandLineParams or ApplyConfigSettings run, and DoStuff needs
 * Config.ConfigPath.
 */
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Globals.Extensions;
using ZALVAVIA.eValidator.eVSharedLib;
using ZALVAVIA.eValidator.eVSharedLib.Models;
using ZALVAVIA.eValidator.eVSharedLib.Models.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace eValidatorConsole
{
    public class eVConsole
    {
        /// <summary>
        /// The logger is resolved on first use instead of when the type is initialized.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVConsole>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Parsed switches, keyed by switch name without any prefix. A flag-style switch may have
        /// an empty value, which the boolean options below treat as true. Must be non-null before
        /// ApplyCommandLineParams, ApplyConfigSettings or DoStuff index into it.
        /// </summary>
        public static Dictionary<string, string> CommandLineArgs { get; set; }

        /// <summary>
        /// Passed to Environment.Exit when the update check throws, when the update profile cannot
        /// be started, or when a finished update run reports Error findings.
        /// </summary>
        public const int EXIT_CODE_UPDATE_FAILED = -1;
        /// <summary>
        /// Main progress as a percentage from 0 to 100; it is divided by 100 before "P" formatting,
        /// so 42.5 prints as 42.50 %.
        /// </summary>
        private static double _progressMain;
        /// <summary>
        /// Current step counter and its maximum. PrintProgress divides the first by the second, so
        /// step 3 of 12 prints 25.00 %. A value of -1 in a progress event leaves the stored value
        /// unchanged.
        /// </summary>
        private static double _progressStep;
        private static double _progressStepMax;

        /// <summary>
        /// Texts from the latest "main" and step progress events, joined into one line by
        /// PrintProgress.
        /// </summary>
        private static string _progressTextMain;
        private static string _progressTextStep;
        private static string _progressTextStepNote;

        /// <summary>
        /// GUID of the item named in the latest "main" progress event. When it changes, the step
        /// texts and step value are cleared so they don't carry over to the next item.
        /// </summary>
        private static string CurrentItemGUID { get; set; }

        public static string Binder { get; set; }
        public static string Profile { get; set; }
        public static List<string> MostRecentProfiles { get; set; }
        public static bool IsAdvancedRuleEditing { get; set; }
        public static bool IsBatchMode { get; set; }
        public static bool IsCompressReportsToZip { get; set; }
        public static bool IsCopyZipToAppFolder { get; set; }
        public static bool IsKeepXmlReports { get; set; }
        public static bool IsAddPDFReport { get; set; }
        public static bool IsUseOldStylesheet { get; set; }
        public static bool IsCreateDateTimeFolder { get; set; }
        public static bool IsAutoClose { get; set; }
        public static string Culture { get; set; }
        public static string ConfigPath { get; set; }
        public static string ApplicationPath { get; set; }
        public static string ApplicationPathBackup { get; set; }
        public static string ReportFolder { get; set; }
        public static string AltRootFolder { get; set; }
        public static string SerialNo { get; set; }
        public static int MaxThreads { get; set; }
        public static int MaxCache { get; set; }
        public static string InitialSequenceNumber { get; set; }
        /// <summary>
        /// Used to pick a profile in SetProfile and to find the descriptions file. The format used
        /// for validation itself comes from the loaded profile.
        /// </summary>
        public static string AppFormat { get; set; }

        public static bool ShowStepProgressValue { get; set; }
        public static bool ShowProgressInfo { get; set; }
        /// <summary>
        /// Set to false when DoStuff starts and to true only by ValidationCompleted after a normal,
        /// non-update run.
        /// </summary>
        public static bool IsCompleted { get; set; }
        public static string ProfileForAutoDetection { get; set; }
        public static bool UseAutoDetection { get; set; }
        public static bool UseBaselineOptimization { get; set; }
        /// <summary>
        /// Step progress events between printed lines; see ValidationProgressChanged for the
        /// counting.
        /// </summary>
        public static int StepProgressFrequency { get; set; }
        /// <summary>
        /// Set by the p_profile_resume_at switch; when true, ProcessStartupParams skips the job's
        /// startup file.
        /// </summary>
        public static bool IsResumeContext { get; set; }

        /// <summary>
        /// Engine for the current run. Each ExecuteProfile call replaces it, so after an update run
        /// the main run's container takes its place.
        /// </summary>
        private static EngineContainer _eVContainer;
        /// <summary>
        /// Counts step events from 1 up to StepProgressFrequency so that only every Nth step is
        /// printed.
        /// </summary>
        private static int _stepProgressTracker = 1;

        /// <summary>
        /// Raw value of the config switch, either a config file path or a config folder.
        /// </summary>
        private static string _config;

        public static string UpdateProfilesTo { get; set; }
        /// <summary>
        /// True from the start of the configuration-update profile until ValidationCompleted clears
        /// it; DoStuff polls it before going on to the main profile.
        /// </summary>
        private static bool IsUpdateRunning { get; set; }
        /// <summary>
        /// Set by the r_preflight_validation switch. SetProfile then switches to the _Preflight
        /// variant and skips the _Extended preference.
        /// </summary>
        private static bool IsPreflightMode { get; set; }

        public static bool PreferExtendedProfiles { get; set; }
        public static bool ExtendedResultReporting { get; set; }
        public static bool CopyProfileToReport { get; set; }

        /// <summary>
        /// Passed to the engine as r_offline_validation.
        /// </summary>
        public static bool UseOfflineValidation { get; set; }

        /// <summary>
        /// Path to the OEM clients XML; when empty, InitializeOEMClient uses
        /// Repositories\OEM\clients.xml under the config path.
        /// </summary>
        public static string OEMClientsFile { get; set; }
        public static string OEMClientID { get; set; }
        /// <summary>
        /// Period of the progress-variable timer; the config default is 500.
        /// </summary>
        public static int ProgressTimerMillisecs { get; set; }

        /// <summary>
        /// Created disabled (infinite due time and period). StartValidation starts it only when the
        /// profile asks for progress variables, and ValidationCompleted stops it. The callback runs
        /// on a thread-pool thread and reads _eVContainer, so the container must exist before the
        /// timer starts.
        /// </summary>
        private static Timer _progressTimer = new Timer(o =>
        {
            PrintProgressFromVariables();
        }, null, Timeout.Infinite, Timeout.Infinite);

        public static string OrgLogFile { get; set; }

        public static List<string> LogCommandLineSwitches { get; set; }

        /// <summary>
        /// p_ and r_ settings collected from switches and config, applied to the engine by
        /// ApplyModifiedSettings and again for r_ keys after SetupApplication.
        /// </summary>
        public static Dictionary<string, string> CustomSettings { get; set; }

        /// <summary>
        /// Activity parameter overrides keyed by the text after "set_param_", in the form
        /// Activity[!group]_param.
        /// </summary>
        public static Dictionary<string, string> CustomParams { get; set; }

        /// <summary>
        /// Item names to enable, one per switch value; values are not split.
        /// </summary>
        public static List<string> CustomEnable { get; set; }

        /// <summary>
        /// Item names to disable; each value may be a comma-separated list.
        /// </summary>
        public static List<string> CustomDisable { get; set; }

        /// <summary>
        /// Severity overrides keyed by activity name.
        /// </summary>
        public static Dictionary<string, int> CustomSeverity { get; set; }

        public static bool IsDebug { get; set; }

        public static bool IsJobContext { get; set; }

        /// <summary>
        /// Set at completion from CheckForDocuBridgeErrors: 0, or -2 when any of the checked error
        /// variables has text.
        /// </summary>
        public static int ReturnCode { get; set; }

        /// <summary>
        /// Set in DoStuff under ConfigPath\Repositories; every console process shares the same
        /// update lock path.
        /// </summary>
        public static string UpdateLockFilePath { get; set; }

        /// <summary>
        /// Per-process lock, named with the process id, that marks a profile as running.
        /// </summary>
        public static string ProfileLockFilePath { get; set; }

        /// <summary>
        /// One update lock file is shared by all processes, so only one of them can hold it at a
        /// time.
        /// </summary>
        public const string UPDATE_LOCK_FILE_NAME = "ProfileUpdates.lock";
        /// <summary>
        /// The profile lock name is this prefix followed by the process id, e.g.
        /// "ProfileRunning4321". CleanupLocks strips the prefix length to get the id back.
        /// </summary>
        public const string PROFILE_LOCK_FILE_NAME = "ProfileRunning";

        /// <summary>
        /// Copies switches into the static fields. Where two aliases are both given, the one
        /// checked later wins: "index" over "application", "alternativeroot" over
        /// "alt_root_folder", "format" over "app_format". A boolean option is true when its switch
        /// is present and has no value; a non-empty value is parsed by Misc.BoolFromString. Numeric
        /// switches that fail to convert keep the previous value. All p_, r_, set_param_,
        /// enable_item, disable_item and set_severity_ switches are gathered into the Custom
        /// collections at the end.
        /// </summary>
        public static void ApplyCommandLineParams()
        {
            if (CommandLineArgs.ContainsKey("debug")) IsDebug = true;
            if (CommandLineArgs.ContainsKey("application")) ApplicationPath = CommandLineArgs["application"];
            if (CommandLineArgs.ContainsKey("index")) ApplicationPath = CommandLineArgs["index"];
            if (CommandLineArgs.ContainsKey("initial_sequence_number")) InitialSequenceNumber = CommandLineArgs["initial_sequence_number"];
            if (CommandLineArgs.ContainsKey("profile")) Profile = CommandLineArgs["profile"];
            if (CommandLineArgs.ContainsKey("report")) ReportFolder = CommandLineArgs["report"];
            if (CommandLineArgs.ContainsKey("culture")) Culture = CommandLineArgs["culture"];
            // Runs whether or not a culture switch was given, so a value already set from config
            // is also mapped.
            Culture = I18N.MapLanguageToDefaultCulture(Culture);
            if (CommandLineArgs.ContainsKey("batch_mode")) IsBatchMode = true;
            // autohide is another name for batch mode.
            if (CommandLineArgs.ContainsKey("autohide")) IsBatchMode = true;
            if (CommandLineArgs.ContainsKey("serial_number")) SerialNo = CommandLineArgs["serial_number"];
            // This pattern repeats for each optional boolean: "report_keep_xml" with an empty
            // value turns the option on, and with a value the option takes whatever
            // Misc.BoolFromString makes of it.
            if (CommandLineArgs.ContainsKey("report_keep_xml"))
            {
                IsKeepXmlReports = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["report_keep_xml"]))
                {
                    IsKeepXmlReports = Misc.BoolFromString(CommandLineArgs["report_keep_xml"]);
                }
            }
            if (CommandLineArgs.ContainsKey("generate_pdf_report"))
            {
                IsAddPDFReport = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["generate_pdf_report"]))
                {
                    IsAddPDFReport = Misc.BoolFromString(CommandLineArgs["generate_pdf_report"]);
                }
            }
            if (CommandLineArgs.ContainsKey("report_use_old_stylesheet"))
            {
                IsUseOldStylesheet = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["report_use_old_stylesheet"]))
                {
                    IsUseOldStylesheet = Misc.BoolFromString(CommandLineArgs["report_use_old_stylesheet"]);
                }
            }
            if (CommandLineArgs.ContainsKey("report_compress"))
            {
                IsCompressReportsToZip = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["report_compress"]))
                {
                    IsCompressReportsToZip = Misc.BoolFromString(CommandLineArgs["report_compress"]);
                }
            }
            if (CommandLineArgs.ContainsKey("config_key_report_copyziptoapp"))
            {
                IsCopyZipToAppFolder = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["config_key_report_copyziptoapp"]))
                {
                    IsCopyZipToAppFolder = Misc.BoolFromString(CommandLineArgs["config_key_report_copyziptoapp"]);
                }
            }
            if (CommandLineArgs.ContainsKey("report_create_date_time_folder"))
            {
                IsCreateDateTimeFolder = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["report_create_date_time_folder"]))
                {
                    IsCreateDateTimeFolder = Misc.BoolFromString(CommandLineArgs["report_create_date_time_folder"]);
                }
            }
            if (CommandLineArgs.ContainsKey("prefer_extended_profiles"))
            {
                PreferExtendedProfiles = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["prefer_extended_profiles"]))
                {
                    PreferExtendedProfiles = Misc.BoolFromString(CommandLineArgs["prefer_extended_profiles"]);
                }
            }
            if (CommandLineArgs.ContainsKey("alt_root_folder")) AltRootFolder = CommandLineArgs["alt_root_folder"];
            if (CommandLineArgs.ContainsKey("alternativeroot")) AltRootFolder = CommandLineArgs["alternativeroot"];
            // Convert.ToInt32 throws for non-numeric or out-of-range text; the empty catch keeps
            // the earlier value, such as the config default of -1.
            try
            {
                if (CommandLineArgs.ContainsKey("max_threads")) MaxThreads = Convert.ToInt32(CommandLineArgs["max_threads"]);
            }
            catch
            {

            }
            try
            {
                if (CommandLineArgs.ContainsKey("max_cache_count")) MaxCache = Convert.ToInt32(CommandLineArgs["max_cache_count"]);
            }
            catch
            {

            }
            if (CommandLineArgs.ContainsKey("auto_close")) IsAutoClose = true;
            if (CommandLineArgs.ContainsKey("autoclose")) IsAutoClose = true;
            // These two switches are checked after report_create_date_time_folder, so they win
            // when both are given.
            if (CommandLineArgs.ContainsKey("report_no_date_time_folder")) IsCreateDateTimeFolder = false;
            if (CommandLineArgs.ContainsKey("nodatetimefolder")) IsCreateDateTimeFolder = false;
            if (CommandLineArgs.ContainsKey("app_format")) AppFormat = CommandLineArgs["app_format"];
            if (CommandLineArgs.ContainsKey("show_step_progress_value")) ShowStepProgressValue = true;
            if (CommandLineArgs.ContainsKey("show_progress_info")) ShowProgressInfo = true;
            try
            {
                if (CommandLineArgs.ContainsKey("jobworkerconsole_progress_timer")) ProgressTimerMillisecs = Convert.ToInt32(CommandLineArgs["jobworkerconsole_progress_timer"]);
            }
            catch
            {

            }
            // Checked after app_format, so "format" wins when both are present.
            if (CommandLineArgs.ContainsKey("format")) AppFormat = CommandLineArgs["format"];
            if (CommandLineArgs.ContainsKey("profile_for_auto_detection")) ProfileForAutoDetection = CommandLineArgs["profile_for_auto_detection"];
            if (CommandLineArgs.ContainsKey("use_auto_detection"))
            {
                UseAutoDetection = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["use_auto_detection"]))
                {
                    UseAutoDetection = Misc.BoolFromString(CommandLineArgs["use_auto_detection"]);
                }
            }
            if (CommandLineArgs.ContainsKey("use_baseline_optimization"))
            {
                UseBaselineOptimization = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["use_baseline_optimization"]))
                {
                    UseBaselineOptimization = Misc.BoolFromString(CommandLineArgs["use_baseline_optimization"]);
                }
            }
            if (CommandLineArgs.ContainsKey("offline_validation"))
            {
                UseOfflineValidation = true;
                if (!string.IsNullOrEmpty(CommandLineArgs["offline_validation"]))
                {
                    UseOfflineValidation = Misc.BoolFromString(CommandLineArgs["offline_validation"]);
                }
            }
            CommandLineArgs.SetValueIfFlagIsInDictionary("extended_results", value => ExtendedResultReporting = value);
            CommandLineArgs.SetValueIfFlagIsInDictionary("p_copy_profile_to_report", value => CopyProfileToReport = value);

            try
            {
                if (CommandLineArgs.ContainsKey("step_progress_ratio")) StepProgressFrequency = Convert.ToInt32(CommandLineArgs["step_progress_ratio"]);
            }
            catch
            {

            }
            // Only the presence of the switch matters here; its value is stored as a p_ custom
            // setting by the loop below.
            if (CommandLineArgs.ContainsKey("p_profile_resume_at")) IsResumeContext = true;
            if (CommandLineArgs.ContainsKey("update")) UpdateProfilesTo = CommandLineArgs["update"];
            if (CommandLineArgs.ContainsKey("r_preflight_validation")) IsPreflightMode = true;
            if (CommandLineArgs.ContainsKey("clients_file")) OEMClientsFile = CommandLineArgs["clients_file"];
            if (CommandLineArgs.ContainsKey("client_id")) OEMClientID = CommandLineArgs["client_id"];
            // Batch mode always implies auto close.
            IsAutoClose = IsAutoClose || IsBatchMode;
            // Cleared on every call. ApplyConfigSettings fills Binder from config only while it is
            // empty, so which of the two methods runs last decides whether a configured binder
            // survives.
            Binder = "";
            foreach (KeyValuePair<string, string> clarg in CommandLineArgs)
            {
                // The key is stored whole, and a later value replaces one already present, for
                // example from config.
                if (clarg.Key.StartsWith("p_") || clarg.Key.StartsWith("r_"))
                {
                    if (CustomSettings.ContainsKey(clarg.Key)) CustomSettings[clarg.Key] = clarg.Value; else CustomSettings.Add(clarg.Key, clarg.Value);
                }
                if (clarg.Key.StartsWith("set_param_"))
                {
                    // The prefix is stripped, so "set_param_Check!2_limit" is stored as
                    // "Check!2_limit", which ApplyModifiedSettings splits into activity, group and
                    // parameter.
                    if (CustomParams.ContainsKey(clarg.Key.Substring("set_param_".Length))) CustomParams[clarg.Key.Substring("set_param_".Length)] = clarg.Value; else CustomParams.Add(clarg.Key.Substring("set_param_".Length), clarg.Value);
                }
                // StartsWith matches numbered keys such as enable_item1 and enable_item2, so each
                // one adds its value.
                if (clarg.Key.StartsWith("enable_item"))
                {
                    CustomEnable.Add(clarg.Value);
                }
                if (clarg.Key.StartsWith("disable_item"))
                {
                    CustomDisable.Add(clarg.Value);
                }
                if (clarg.Key.StartsWith("set_severity_"))
                {
                    // Values that Misc.IsNumeric rejects are skipped instead of stopping the loop.
                    if (!Misc.IsNumeric(clarg.Value))
                    {
                        continue;
                    }
                    // CommandLineArgs keys are unique, so each stripped activity name is added at
                    // most once per call.
                    CustomSeverity.Add(clarg.Key.Substring("set_severity_".Length), Convert.ToInt32(clarg.Value));
                }
            }
        }

        /// <summary>
        /// Loads the configuration and copies its app settings into the static fields. Binder and
        /// Profile are kept when already set; every other field listed here is overwritten with the
        /// configured value or its default. Custom p_, r_ and set_param_ entries are only added
        /// when their key is absent, so values already gathered from switches keep priority over
        /// config.
        /// </summary>
        public static void ApplyConfigSettings()
        {
            if (CommandLineArgs.ContainsKey("config"))
            {
                _config = CommandLineArgs["config"];
                // An existing file is used as the config file and its folder becomes the config
                // path. Any other value is taken as the config folder, with system.config inside
                // it. Without the switch, Config keeps its current path.
                if (File.Exists(_config))
                {
                    Config.ConfigPath = Path.GetDirectoryName(_config);
                    // Points the AppDomain's configuration file at the chosen file, so
                    // System.Configuration reads from it.
                    AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", _config);
                    Config.ReadConfig(_config);
                }
                else
                {
                    Config.ConfigPath = _config;
                    AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(Config.ConfigPath, "system.config"));
                    Config.ReadConfig(Path.Combine(Config.ConfigPath, "system.config"));
                }
            }
            if (string.IsNullOrEmpty(Binder)) Binder = Config.GetAppSetting("binder", "");
            if (string.IsNullOrEmpty(Profile)) Profile = Config.GetAppSetting("profile", "");
            ReportFolder = Config.GetAppSetting("report", "");
            Culture = Config.GetAppSetting("culture", "");
            Culture = I18N.MapLanguageToDefaultCulture(Culture);
            ApplicationPath = Config.GetAppSetting("application", "");
            IsCompressReportsToZip = Config.GetAppSetting("report_compress", false);
            IsKeepXmlReports = Config.GetAppSetting("report_keep_xml", false);
            IsAddPDFReport = Config.GetAppSetting("generate_pdf_report", false);
            IsUseOldStylesheet = Config.GetAppSetting("report_use_old_stylesheet", false);
            IsCreateDateTimeFolder = Config.GetAppSetting("report_create_date_time_folder", false);
            SerialNo = Config.GetAppSetting("serial_number", "");
            InitialSequenceNumber = Config.GetAppSetting("initial_sequence_number", "");
            // The -1 defaults are passed on unchanged as r_max_threads and r_int_max_cached_pdf.
            MaxThreads = Config.GetAppSetting("max_threads", -1);
            MaxCache = Config.GetAppSetting("max_cache_count", -1);
            ShowStepProgressValue = Config.GetAppSetting("show_step_progress_value", false);
            ShowProgressInfo = Config.GetAppSetting("show_progress_info", false);
            ProgressTimerMillisecs = Config.GetAppSetting("jobworkerconsole_progress_timer", 500);
            IsAutoClose = Config.GetAppSetting("auto_close", false);
            ProfileForAutoDetection = Config.GetAppSetting("profile_for_auto_detection", "");
            UseAutoDetection = Config.GetAppSetting("use_auto_detection", false);
            UseBaselineOptimization = Config.GetAppSetting("use_baseline_optimization", false);
            UseOfflineValidation = Config.GetAppSetting("offline_validation", false);
            // Read as text and converted; a non-numeric configured value throws here because
            // nothing catches it. The default "1" prints every step event.
            StepProgressFrequency = Convert.ToInt32(Config.GetAppSetting("step_progress_ratio", "1"));
            PreferExtendedProfiles = Config.GetAppSetting("prefer_extended_profiles", false);
            ExtendedResultReporting = Config.GetAppSetting("extended_results", false);
            // Defaults to true; when false, PrintReportLink deletes the exported profile.xml from
            // the report.
            CopyProfileToReport = Config.GetAppSetting("p_copy_profile_to_report", true);
            foreach (string setting in Config.GetAppSettings())
            {
                string value = Config.GetAppSetting(setting);
                if ((setting.StartsWith("p_") || setting.StartsWith("r_")) && !CustomSettings.ContainsKey(setting))
                {
                    CustomSettings.Add(setting, value);
                }
                if (setting.StartsWith("set_param_") && !CustomParams.ContainsKey(setting.Substring("set_param_".Length)))
                {
                    CustomParams.Add(setting.Substring("set_param_".Length), value);
                }
            }
        }
        /// <summary>
        /// Runs the whole sequence: lock cleanup, license check, an optional update pass, profile
        /// selection and the start of the main profile. It returns false when the license check
        /// fails or the profile cannot be started. True only means the worker was started;
        /// completion is signalled later by IsCompleted. The update path ends the process through
        /// Environment.Exit when it fails, and also when updating was the only task.
        /// </summary>
        public static bool DoStuff()
        {
            IsCompleted = false;
            I18N.Init(Culture);

            // ConfigPath must already be set, and the Repositories folder must exist for the
            // directory enumerations in CleanupLocks.
            UpdateLockFilePath = Path.Combine(Config.ConfigPath, "Repositories", UPDATE_LOCK_FILE_NAME);
            ProfileLockFilePath = Path.Combine(Config.ConfigPath, "Repositories", PROFILE_LOCK_FILE_NAME + Process.GetCurrentProcess().Id);
            // Removes locks left behind by processes that have ended, so the wait loops below
            // don't wait on them forever.
            CleanupLocks();

            // An empty job id means no cached license and no job startup file.
            string jobId = (CommandLineArgs.ContainsKey("r_job_id") ? CommandLineArgs["r_job_id"] : "");
            // Invariant "P" formatting of zero gives "0.00 %", so the first line reads
            // "Progress:0.00 %;Loading License;" followed by the current time.
            PrintProgress(((double)0).ToString("P", CultureInfo.InvariantCulture) +
                          ";Loading License;" + DateTime.Now);
            if (!CheckAuthorization(jobId)) return false;
            if (!string.IsNullOrEmpty(UpdateProfilesTo))
            {
                // CreateLockFile fails while another process holds the update lock, so this polls
                // every 500 ms until it gets the lock; there is no timeout.
                while (!CreateLockFile(UpdateLockFilePath))
                {
                    Thread.Sleep(500);
                }
                AvailableUpdatesDto updates = null;
                try
                {
                    // Blocks on the task; a failure arrives wrapped in an AggregateException,
                    // whose message is logged and printed.
                    updates = UpdateProfileUtils.CheckForUpdates(EngineContainer.LicenseData.LicenseType.ToString(), UpdateProfilesTo).Result;
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    PrintError(e.Message);
                    // The lock is released before exiting so that other processes waiting on it
                    // can go on.
                    RemoveLockFile(UpdateLockFilePath);
                    Environment.Exit(EXIT_CODE_UPDATE_FAILED);
                }
                if (updates?.ConfigurationUpdate != null)
                {
                    // Waits until no ProfileRunning lock is left, that is, until no other console
                    // process is running a profile; this process has not created its own lock yet.
                    while (Directory.EnumerateFiles(Path.Combine(Config.ConfigPath, "Repositories"), "ProfileRunning*").Any())
                    {
                        Thread.Sleep(500);
                    }
                    IsUpdateRunning = true;
                    // ApplicationPath is switched to the update utilities' path for the update
                    // profile and restored from this backup in ValidationCompleted.
                    ApplicationPathBackup = ApplicationPath;
                    ApplicationPath = UpdateProfileUtils.GetApplicationPath();
                    // The key starts with r_, so SetEngineVariable stores the download URL as a
                    // runtime string.
                    Dictionary<string, string> variablesToSet = new Dictionary<string, string>()
                    {
                        {"r_profile_update_location_overwrite", updates.ConfigurationUpdate.DownloadUrl}
                    };
                    // On success the update runs in the background and keeps the update lock until
                    // ValidationCompleted releases it.
                    if (!ExecuteProfile(Path.Combine(Config.ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml"), jobId, variablesToSet))
                    {
                        RemoveLockFile(UpdateLockFilePath);
                        Environment.Exit(EXIT_CODE_UPDATE_FAILED);
                    }
                    
                }
                else
                {
                    IsUpdateRunning = false;
                    RemoveLockFile(UpdateLockFilePath);
                    Console.WriteLine("No updates found");
                }
            }

            // Holds the main thread until the update's completion handler, running on another
            // thread, clears the flag. When no update was started the flag is false and this
            // passes at once.
            while (IsUpdateRunning)
            {
                Thread.Sleep(500);
            }

            // An update-only run with no profile clears the update cache and exits with 0 here.
            if (!string.IsNullOrEmpty(UpdateProfilesTo) && string.IsNullOrEmpty(Profile))
            {
                UpdateProfileUtils.CleanupUpdateCache();
                Environment.Exit(0);
            }

            // Waits while any process holds the update lock, printing a line on each poll.
            while (File.Exists(UpdateLockFilePath))
            {
                Thread.Sleep(500);
                Console.WriteLine("Waiting for pending update");
            }

            SetProfile();
            // The lock name contains the process id, so creation doesn't compete with other
            // processes; its result is not checked.
            CreateLockFile(ProfileLockFilePath);
            // The lock is removed at once on failure; after a successful start it stays until
            // ValidationCompleted removes it.
            if (!ExecuteProfile(Profile, jobId))
            {
                RemoveLockFile(ProfileLockFilePath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes lock files left by ended processes. If this is the only process with this
        /// executable's name, every lock is stale, so the update lock and all profile locks are
        /// removed. Otherwise only profile locks whose id suffix matches no running process of that
        /// name are deleted: "ProfileRunning4321" goes when no such process has id 4321. In that
        /// case the update lock is left alone, since another process may hold it.
        /// </summary>
        private static void CleanupLocks()
        {
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (processes.Length == 1)
            {
                RemoveLockFile(UpdateLockFilePath);
                foreach (var file in Directory.EnumerateFiles(Path.Combine(Config.ConfigPath, "Repositories"), "ProfileRunning*"))
                {
                    File.Delete(file);
                }
            }
            else
            {
                foreach (var file in Directory.EnumerateFiles(Path.Combine(Config.ConfigPath, "Repositories"), "ProfileRunning*"))
                {
                    string processIdString = Path.GetFileName(file).Substring(PROFILE_LOCK_FILE_NAME.Length);
                    if (!processes.Any(process => process.Id.ToString().Equals(processIdString)))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.CreateNew throws when the file already exists, so only one caller can create
        /// it. Any exception gives false, not only an existing file. The handle is closed at once;
        /// only the file's existence marks the lock.
        /// </summary>
        private static bool CreateLockFile(string path)
        {
            try
            {
                using (var file = File.Open(path, FileMode.CreateNew))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, and any other error is ignored.
        /// </summary>
        private static void RemoveLockFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// Prepares the engine for one profile and hands over to StartValidation. It tries to
        /// create the report folder, and in interactive mode asks once for a profile or report path
        /// that is missing. It stops with false when either is still missing or when engine setup
        /// throws. A new EngineContainer is built on every call and initialized with the config
        /// path and job id before the profile is loaded in the current culture.
        /// </summary>
        public static bool ExecuteProfile(string profileName, string jobId, Dictionary<string, string> variablesToSet = null)
        {
           
            // A null ReportFolder makes CreateDirectory throw; the error is logged and the
            // existence check further down reports it.
            if (!Directory.Exists(ReportFolder))
            {
                try
                {
                    Directory.CreateDirectory(ReportFolder);
                }
                catch (Exception e)
                {
                    Logger.Error("Report Folder:" + (ReportFolder == null ? "" : ReportFolder));
                    Logger.Error("Could not create report base folder", e);
                }
            }
            // Prompts only in interactive mode and only once each; the answers are checked again
            // below.
            if (!IsBatchMode)
            {
                if (!File.Exists(profileName))
                {
                    Console.Write("Profile:");
                    profileName = Console.ReadLine();
                }
                if (!Directory.Exists(ReportFolder))
                {
                    Console.Write("Report Path:");
                    ReportFolder = Console.ReadLine();
                }
            }
            if (!File.Exists(profileName))
            {
                PrintError("!Missing profile");
                return false;
            }
            if (!Directory.Exists(ReportFolder))
            {
                PrintError("!Report base folder does not exist");
                return false;
            }
            _eVContainer = new EngineContainer();
            try
            {
                _eVContainer.Initialize(Config.ConfigPath, jobId);
                _eVContainer.SetupValidationProfile(profileName, Culture);
                // The profile's r_app_sequence_initial is used only when no sequence number came
                // from config or switches.
                if (string.IsNullOrEmpty(InitialSequenceNumber)) InitialSequenceNumber = _eVContainer.RuntimeData.Get<string>("r_app_sequence_initial", InitialSequenceNumber);
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not setup validation profile {0}", profileName), e);
                PrintError(e.Message);
                return false;
            }
            return StartValidation(profileName, jobId, variablesToSet);
        }

        /// <summary>
        /// The rest of ExecuteProfile once the engine is initialized and the profile loaded: checks
        /// the application, applies the settings, sets up the application and starts the worker.
        /// </summary>
        private static bool StartValidation(string profileName, string jobId, Dictionary<string, string> variablesToSet)
        {
            string appFormat = _eVContainer.ProfileDataExport.Format;
            // The format comes from the profile, not from AppFormat. "File" formats need an
            // existing file. Other formats are checked as folders here only in interactive mode
            // and never for "None" or an eCTD index.xml path; batch mode relies on CheckAppFolder
            // below.
            if (appFormat.Equals("File", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!IsBatchMode)
                {
                    if (!File.Exists(ApplicationPath))
                    {
                        Console.Write("Application:");
                        ApplicationPath = Console.ReadLine();
                    }
                }
                if (!File.Exists(ApplicationPath))
                {
                    PrintError("!Missing application file to validate");
                    return false;
                }
            }
            else
            {
                // Comparisons other than the "File" check are case-sensitive, so only exact
                // spellings such as "eCTD" match here and in the branches below.
                if (!IsBatchMode && !appFormat.Equals("None", StringComparison.InvariantCultureIgnoreCase) && !(appFormat.Equals("eCTD") && ApplicationPath.EndsWith("\\index.xml", StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (!Directory.Exists(ApplicationPath))
                    {
                        Console.Write("Application:");
                        ApplicationPath = Console.ReadLine();
                    }
                    if (!Directory.Exists(ApplicationPath))
                    {
                        PrintError("!Missing application to validate");
                        return false;
                    }
                }
            }

            // appPath is a working copy; ApplicationPath keeps the user's value for CheckAppFolder
            // and the printed summary.
            string appPath = ApplicationPath;

            // The allowed-path list is always read from system.config in the config path,
            // whichever file the config switch chose. This error goes to the console only, not
            // through PrintError.
            ValidatorConfiguration config = new ValidatorConfiguration(Path.Combine(Config.ConfigPath, "system.config"), ConfigurationUserLevel.None);
            if (!config.IsApplicationPathAllowed(appPath))
            {
                Console.WriteLine("Error: The selected application path is not in the list of allowed application paths.");
                return false;
            }

            string appPathWoSequence = "";
            // "D:\Sub\0001\index.xml" becomes "D:\Sub\0001", so the folder that holds index.xml is
            // used from here on.
            if (appFormat.Equals("eCTD") && appPath.EndsWith("\\index.xml", StringComparison.InvariantCultureIgnoreCase))
            {
                appPath = appPath.Replace("\\index.xml", "");
            }
            try
            {
                
                // Splits the path into its parent folder and last folder name. "D:\Sub\0001\"
                // loses one trailing backslash, gives the name "0001" and leaves appPath as
                // "D:\Sub". A drive root such as "D:\" becomes "D:", gets its backslash back, has
                // no parent, and its name equals the path, so the name is cleared and the root is
                // passed as is.
                if ((appFormat.Equals("eCTD") || appFormat.Equals("NeeS") || appFormat.Equals("SequenceBased")))
                {
                    if (appPath.EndsWith("\\")) appPath = appPath.Substring(0, appPath.LastIndexOf("\\"));
                    if (appPath.EndsWith(":")) appPath += "\\";
                    DirectoryInfo dirInfo = new DirectoryInfo(appPath);
                    appPathWoSequence = dirInfo.Name;
                    if (dirInfo.Parent != null) appPath = dirInfo.Parent.FullName; else appPath = dirInfo.FullName;
                    if (appPathWoSequence.Equals(appPath) || dirInfo.FullName.Equals(dirInfo.Root.FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        appPathWoSequence = "";
                    }
                    if (!CheckAppFolder(appPath, appFormat)) return false;
                }
                else if (appFormat.Equals("VNeeS") || appFormat.Equals("AppBased"))
                {
                    if (!CheckAppFolder(appPath, appFormat)) return false;
                }
                else if (appFormat.Equals("File"))
                {
                    if (!CheckAppFolder(appPath, appFormat)) return false;
                }
            }
            catch (Exception e)
            {
                PrintError(e.Message);
                return false;
            }
            // Custom settings go in first, then variablesToSet, so a caller-supplied variable
            // replaces a custom setting with the same key.
            ApplyModifiedSettings();
            if (variablesToSet != null)
            {
                foreach (var item in variablesToSet)
                {
                    SetEngineVariable(_eVContainer, item.Key, item.Value);
                }
            }
            // These fixed values overwrite same-named values from the steps above, but r_ custom
            // settings are applied again after SetupApplication and win in the end.
            _eVContainer.RuntimeData.Set("r_app_format", appFormat);
            _eVContainer.RuntimeData.Set("r_create_datetime_folder", IsCreateDateTimeFolder);
            // Only a non-empty value is written, so otherwise the profile keeps its own value.
            if (!string.IsNullOrEmpty(InitialSequenceNumber)) _eVContainer.RuntimeData.Set("r_app_sequence_initial", InitialSequenceNumber);
            _eVContainer.RuntimeData.Set("r_max_threads", MaxThreads);
            _eVContainer.RuntimeData.Set("r_int_max_cached_pdf", MaxCache);
            _eVContainer.RuntimeData.Set("r_show_threads", false);
            _eVContainer.RuntimeData.Set("r_alternative_root_paths", AltRootFolder);
            _eVContainer.RuntimeData.Set("r_compress_to_zip", IsCompressReportsToZip);
            _eVContainer.RuntimeData.Set("r_log_file", Logg.LogFile);
            _eVContainer.RuntimeData.Set("r_log_file_actual", Logg.ActualLogFile);
            _eVContainer.RuntimeData.Set("r_log_enabled", Logg.IsLogFileEnabled.ToString());
            _eVContainer.RuntimeData.Set("r_log_debug_wfe", Logg.IsLogDebug.ToString());
            _eVContainer.RuntimeData.Set("r_log_level", Logg.LogLevel);
            _eVContainer.RuntimeData.Set("r_baseline_optimization_enabled", UseBaselineOptimization);
            _eVContainer.RuntimeData.Set("r_offline_validation", UseOfflineValidation);
            try
            {
                // InitializeOEMClient may change ReportFolder to the client's folder, so the
                // folder's existence is checked again afterwards.
                if (!string.IsNullOrEmpty(OEMClientID)) InitializeOEMClient();
                if (!Directory.Exists(ReportFolder))
                {
                    PrintError("!Report base folder does not exist:" + ReportFolder);
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error processing OEM clients information", e);
                PrintError("!Error processing OEM clients information:" + e.Message);
                return false;
            }
            // Only sets "true"; when the option is off, a value already in the runtime data is
            // left as it is.
            if (IsUseOldStylesheet)
            {
                _eVContainer.RuntimeData.Set("r_report_use_old_stylesheet", "true");
            }

            // With "auto", in any case, no target version is written.
            if (IsUpdateRunning && !"auto".Equals(UpdateProfilesTo, StringComparison.InvariantCultureIgnoreCase))
            {
                _eVContainer.RuntimeData.Set("r_target_version", UpdateProfilesTo);
            }

            try
            {
                // For sequence formats appPath is now the parent folder and appPathWoSequence the
                // last folder name; for other formats the second value stays empty.
                _eVContainer.SetupApplication(appPath, appPathWoSequence, ReportFolder, "HTML");
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not initialize application validation for {0}", appPath), e);
                PrintError(e.Message);
                return false;
            }
            // r_ custom settings are applied again after application setup, with the same typing
            // rules as SetEngineVariable. An r_int_ value that Convert.ToInt32 can't parse throws
            // here, outside any try.
            foreach (KeyValuePair<string, string> setting in CustomSettings)
            {
                if (setting.Key.StartsWith("r_"))
                {

                    if (setting.Key.StartsWith("r_int_"))
                        _eVContainer.RuntimeData.Set(setting.Key, Convert.ToInt32(setting.Value));
                    else if (setting.Key.StartsWith("r_bool_"))
                        _eVContainer.RuntimeData.Set(setting.Key, Misc.BoolFromString(setting.Value));
                    else _eVContainer.RuntimeData.Set(setting.Key, setting.Value);
                }
            }
            // Job startup parameters come last, so they replace any earlier value with the same
            // name.
            ProcessStartupParams(jobId);

            Console.WriteLine("Application: " + ApplicationPath);
            Console.WriteLine("Profile: " + profileName);
            Console.WriteLine("Culture: " + I18N.DefaultCulture);
            Console.WriteLine("Report base: " + ReportFolder);

            // Before wiring up, the handlers are detached, the timer stopped and the worker's
            // thread aborted. Any exception from these steps is ignored, and removing a handler
            // that was never added does nothing.
            _eVContainer.WorkflowWorker = new WorkflowBackgroundWorker(_eVContainer);
            try
            {
                if (ShowProgressInfo)
                {
                    try
                    {
                        _eVContainer.WorkflowWorker.ProgressChanged -= ValidationProgressChanged;
                    }
                    catch
                    {
                    }
                    _progressTimer.Change(Timeout.Infinite, Timeout.Infinite);

                }
                _eVContainer.WorkflowWorker.RunWorkerCompleted -= ValidationCompleted;
                _eVContainer.WorkflowWorker.WorkerThread.Abort();
            }
            catch
            {
            }

            _eVContainer.WorkflowWorker.WorkerReportsProgress = true;
            _eVContainer.WorkflowWorker.WorkerSupportsCancellation = true;
            // Two progress modes exist, and at most one is used: the ProgressChanged event, or the
            // timer that polls r_progress_info_* runtime variables when the profile setting
            // p_use_progress_variables is true. With ShowProgressInfo off, only direct
            // PrintProgress calls produce progress lines.
            if (ShowProgressInfo)
            {
                if (!_eVContainer.ProfileData.Get("p_use_progress_variables", false))
                {
                     _eVContainer.WorkflowWorker.ProgressChanged += ValidationProgressChanged;
                }
                else
                {
                    // A due time of 0 fires at once, then every ProgressTimerMillisecs ms; a
                    // period of 0 makes the timer fire only once.
                    _progressTimer.Change(0, ProgressTimerMillisecs);
                }

            }
            // ValidationCompleted finalizes the report, prints results and releases the lock for
            // this run.
            _eVContainer.WorkflowWorker.RunWorkerCompleted += ValidationCompleted;
            // Returns right away; the validation itself runs on the worker.
            _eVContainer.WorkflowWorker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Applies per-client settings when the license sets a numeric maximum client count; an
        /// empty or non-integer value skips the client id entirely. A clients file with more client
        /// elements than licensed throws, e.g. 4 clients against a limit of 3. The client's name
        /// and license text become runtime variables, and a non-empty report_folder replaces
        /// ReportFolder. A missing file or unknown id throws, and StartValidation reports it as an
        /// OEM error.
        /// </summary>
        private static void InitializeOEMClient()
        {
            //setup oem-customizations
            string configs = EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_clients");
            if (!string.IsNullOrEmpty(configs))
            {
                int count = 0;
                if (int.TryParse(configs, out count))
                {
                    //read client xml from config-path
                    if (string.IsNullOrEmpty(OEMClientsFile)) OEMClientsFile = Path.Combine(Config.ConfigPath, "Repositories", "OEM", "clients.xml");
                    if (File.Exists(OEMClientsFile))
                    {
                        XmlDocument clients = new XmlDocument();
                        clients.Load(OEMClientsFile);
                        if (clients.SelectNodes("//client").Count > count)
                        {
                            throw new Exception("Number of clients exceeds licensed maximum.");
                        }
                        XmlNode client = clients.SelectSingleNode("//client[@ID='" + OEMClientID + "']");
                        if (client != null)
                        {
                            // Each matching client needs report_folder, name and license_text
                            // children. SelectSingleNode returns null for a missing one, and
                            // reading InnerText then throws.
                            var report_folder = client.SelectSingleNode("report_folder").InnerText;
                            var name = client.SelectSingleNode("name").InnerText;
                            var text = client.SelectSingleNode("license_text").InnerText;
                            if (!string.IsNullOrEmpty(name)) _eVContainer.RuntimeData.Set("r_user_name", name);
                            if (!string.IsNullOrEmpty(text)) _eVContainer.RuntimeData.Set("r_clients_license_text_for_report", text);
                            if (!string.IsNullOrEmpty(report_folder))
                            {
                                if(!Directory.Exists(report_folder))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(report_folder);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error("Report Folder:" + (ReportFolder == null ? "" : ReportFolder));
                                        Logger.Error("Could not create report base folder", e);
                                    }
                                }
                                // Assigned even if creating the folder failed; StartValidation's
                                // existence check then reports the missing folder.
                                ReportFolder = report_folder;
                            }
                                
                        }
                        else
                        {
                            throw new Exception("Invalid Client ID");
                        }
                    }
                    else
                    {
                        throw new Exception("OEM clients file not found");
                    }
                }
            }
        }

        /// <summary>
        /// Routes a value by key prefix. r_int_ keys are stored as integers ("r_int_limit" with "5"
        /// gives 5) and r_bool_ keys as Misc.BoolFromString results. Other r_ keys are stored as
        /// strings in runtime data. p_ keys update an existing profile setting, or add one at
        /// LicenseLevel.App. Keys with any other prefix are ignored. Convert.ToInt32 throws for
        /// non-numeric r_int_ values.
        /// </summary>
        private static void SetEngineVariable(EngineContainer container, string key, string value)
        {
            if (key.StartsWith("r_"))
            {

                if (key.StartsWith("r_int_"))
                {
                    container.RuntimeData.Set(key, Convert.ToInt32(value));
                }
                else if (key.StartsWith("r_bool_"))
                {
                    container.RuntimeData.Set(key, Misc.BoolFromString(value));
                }
                else
                {
                    container.RuntimeData.Set(key, value);
                }
            }
            else if (key.StartsWith("p_"))
            {
                if (container.ProfileData.Settings.ContainsKey(key))
                {
                    container.ProfileData.Settings[key].Value = value;
                }
                else
                {
                    container.ProfileData.Settings.Add(key, new ProfileSetting(LicenseLevel.App, value));
                }
            }
        }

        /// <summary>
        /// Applies the collected overrides to the loaded profile. set_param_ failures are logged
        /// per entry and the loop goes on, while enable, disable and severity lookups run without a
        /// try, so their exceptions reach StartValidation's caller.
        /// </summary>
        private static void ApplyModifiedSettings()
        {

            foreach (KeyValuePair<string, string> setting in CustomSettings)
            {
                SetEngineVariable(_eVContainer, setting.Key, setting.Value);
            }


            foreach (KeyValuePair<string, string> kvp in CustomParams)
            {
                try
                {
                    // The key is split at its first underscore, so activity names can't contain
                    // one. "Check!2_max_size" gives activity "Check!2" and parameter "max_size",
                    // and the "!" part then gives group 2 and activity "Check"; without "!" the
                    // group stays -1. A key with no underscore makes Substring throw, and the
                    // catch logs it.
                    string activityName = kvp.Key.Substring(0, kvp.Key.IndexOf("_"));
                    string paramName = kvp.Key.Substring(kvp.Key.IndexOf("_") + 1);
                    int groupPosition = -1;
                    if (activityName.Contains("!"))
                    {
                        groupPosition = Convert.ToInt32(activityName.Substring(activityName.IndexOf("!") + 1));
                        activityName = activityName.Substring(0, activityName.IndexOf("!"));
                    }
                    _eVContainer.ProfileData.SetActionParam(activityName, groupPosition, paramName, kvp.Value);
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("Error in set_param {0}", kvp.Key), e);
                }
            }
            foreach (string name in CustomEnable)
            {
                _eVContainer.ProfileData.GetItem(name).IsEnabled = true;
            }
            foreach (string names in CustomDisable)
            {
                // Empty entries are dropped, so "a,,b" disables a and b.
                foreach (string name in names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    _eVContainer.ProfileData.GetItem(name).IsEnabled = false;
                }
            }
            foreach (KeyValuePair<string, int> severity in CustomSeverity)
            {
                _eVContainer.ProfileData.GetActivity(severity.Key).Severity = severity.Value;
            }
        }

        public static string GetParentProcess()
        {
            return Process.GetCurrentProcess().ParentProcess().ProcessName;
        }


        /// <summary>
        /// Loads and checks the license, and returns false with a printed error on any failure.
        /// CheckAuthorization runs once before the license is loaded and again after it. When the
        /// parent process is WorkflowServiceHost or one of the listed test runners, a license
        /// cached for the job under Repositories\JobStorage is used if present and deleted after
        /// loading. The license must not be expired, must be activated, must not be of type
        /// ContentValidator, and must have lickey_feature_console set.
        /// </summary>
        public static bool CheckAuthorization(string jobId)
        {
            // A serial number given as a switch wins; config fills it only when it is empty.
            if (string.IsNullOrEmpty(SerialNo)) SerialNo = Config.GetAppSetting("serial_number", "");
            EngineContainer.LicenseData.SerialNumber = SerialNo;
            try
            {
                EngineContainer.CheckAuthorization();
            }
            catch (Exception e)
            {
                PrintError("Error checking EngineContainer authorization" + e.Message);
                return false;
            }
            try
            {
                string pProcess = Process.GetCurrentProcess().ParentProcess().ProcessName;
                string licPath = Path.Combine(Config.ConfigPath, "system.lic");
                string jobLic = "";
                Logger.Info(handler => handler("Parent:{0}", pProcess));
                if (pProcess.StartsWith("WorkflowServiceHost", StringComparison.InvariantCultureIgnoreCase) || pProcess.Equals("nunit", StringComparison.InvariantCultureIgnoreCase) || pProcess.Equals("NCover.Console", StringComparison.InvariantCultureIgnoreCase) || pProcess.Equals("nunit-console-x86", StringComparison.InvariantCultureIgnoreCase) || pProcess.Equals("nunit-agent", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Used only with a non-empty job id; otherwise this path would name the
                    // JobStorage folder itself.
                    jobLic = Path.Combine(Config.ConfigPath, "Repositories\\JobStorage\\" + jobId);
                    if (!string.IsNullOrEmpty(jobId) && File.Exists(jobLic))
                    {
                        licPath = jobLic;
                        Logger.Info("Cached Lic");
                    }
                }
                EngineContainer.LicenseData.LoadLicense(licPath);
                try
                {
                    // jobLic stays empty unless the parent matched, and licPath is never empty, so
                    // only a cached job license is deleted; a failed delete is ignored.
                    if (licPath.Equals(jobLic))File.Delete(jobLic);
                }
                catch
                {
                }
                if (EngineContainer.LicenseData.IsExpired) throw new Exception("License has expired!");
            }
            catch (Exception e)
            {
                PrintError("Error loading eValidator license" + e.Message);
                return false;
            }
            try
            {
                EngineContainer.CheckAuthorization();
                if (!EngineContainer.LicenseData.IsActivated || EngineContainer.LicenseData.LicenseType.Equals(LicenseType.ContentValidator) || !Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_console")))
                {
                    PrintError("License does not allow using the eValidatorConsole.");
                    return false;
                }
            }
            catch (Exception e)
            {
                PrintError(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For "File" the ApplicationPath file must exist. For every other format the folder, with
        /// a trailing \index.xml removed for eCTD, must exist, and Misc.IsReportFolderCollision
        /// must return true. A false result is reported as a report-folder collision. Each failure
        /// prints a localized error and returns false.
        /// </summary>
        static bool CheckAppFolder(string appPathWithoutSequence, string format)
        {
            if (format.Equals("File"))
            {
                if (!File.Exists(ApplicationPath))
                {
                    PrintError("!" + I18N.L10N("i18n_application_file_does_not_exist"));
                    return false;
                }
            }
            if (!format.Equals("File"))
            {
                string appFolder = ApplicationPath;
                if (format.Equals("eCTD") && appFolder.EndsWith("\\index.xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    appFolder = appFolder.Replace("\\index.xml", "");
                }
                if (!Directory.Exists(appFolder))
                {
                    PrintError("!" + I18N.L10N("i18n_application_does_not_exist"));
                    return false;
                }
                if (!Misc.IsReportFolderCollision(appFolder, ReportFolder, format))
                {
                    PrintError("!" + I18N.L10N("i18n_report_folder_collision"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles worker progress. UserState must be an object array. For "main" it holds the item
        /// GUID (or "Triggered"), a boxed double percent and a text, plus a description for
        /// triggers. For any other type it holds a boxed double step value, text, note and a boxed
        /// double maximum, with -1 meaning unchanged. Other element types make the casts throw.
        /// Main events print every time. Step events are throttled: with StepProgressFrequency 3,
        /// the first two only raise the tracker from 1 to 3, and the third prints and resets it to
        /// 1.
        /// </summary>
        static void ValidationProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                object[] args = (object[])e.UserState;
                String type = (String)args[0];
                if (type.Equals("main"))
                {
                    // A triggered profile prints its name and description lines instead of a
                    // progress line.
                    if (((String)args[1]).Equals("Triggered"))
                    {
                        PrintTrigger((String)args[3]);
                        PrintTrigger((String)args[4], true);
                        return;
                    }
                    if (!string.IsNullOrEmpty(CurrentItemGUID) && !CurrentItemGUID.Equals((String)args[1]))
                    {
                        _progressTextStep = "";
                        _progressTextStepNote = "";
                        _progressStep = 0;
                    }
                    CurrentItemGUID = (String)args[1];
                    _progressMain = (Double)args[2];
                    _progressTextMain = (String)args[3];
                    // A snapshot marker prints the report path and snapshot GUID instead of a
                    // progress line.
                    if (_progressTextMain.Contains("SnapshotInfo:"))
                    {
                        PrintSnapshotInfo(CurrentItemGUID);
                        return;
                    }
                }
                else
                {

                    _progressTextStep = (String)args[2];
                    _progressTextStepNote = (String)args[3];
                    if ((Double)args[1] != -1) _progressStep = (Double)args[1];
                    if ((Double)args[4] != -1) _progressStepMax = (Double)args[4];

                    if (_stepProgressTracker < StepProgressFrequency)
                    {
                        _stepProgressTracker++;
                        return;
                    }
                    _stepProgressTracker = 1;
                }
                PrintProgress();
            }
        }
        /// <summary>
        /// Finalizes the run when the worker finishes. The progress timer stops first so that no
        /// poll reads the container during finalization. Each finalization option is on when either
        /// the console flag or the matching runtime value is set. After results and report links
        /// are printed, an update run restores ApplicationPath, releases the update lock and exits
        /// with -1 if any enabled root group has Error findings. A normal run sets IsCompleted and
        /// removes this process's profile lock.
        /// </summary>
        static void ValidationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            List<string> parameters = new List<string>();
            if (IsKeepXmlReports || _eVContainer.RuntimeData.Get("r_keep_raw_xml_reports", false)) parameters.Add("r_keep_raw_xml_reports");
            if (IsCompressReportsToZip || _eVContainer.RuntimeData.Get("r_compress_to_zip", false)) parameters.Add("r_compress_to_zip");
            if (IsCopyZipToAppFolder || _eVContainer.RuntimeData.Get("r_report_copy_to_zip_application", false)) parameters.Add("r_report_copy_to_zip_application");
            if (IsAddPDFReport || _eVContainer.RuntimeData.Get("r_report_generate_pdf", false))
            {
                parameters.Add("r_report_generate_pdf");
                PrintProgress(I18N.L10NEx("i18n_generating_pdf_report", "Generating PDF Report"));
            }
            // The setting defaults to true, so unless config turns it off, finalization runs
            // inside an OutputSink scope.
            if (Config.GetAppSetting("suppress_finalization_log_messages", true))
            {
                using (var sink = new OutputSink())
                {
                    _eVContainer.RuntimeData.Reporting.FinalizeReport(parameters.ToArray());
                }
            }
            else
            {
                _eVContainer.RuntimeData.Reporting.FinalizeReport(parameters.ToArray());
            }
            if (_eVContainer.ThreadManager.IsAborted) PrintError("Aborted");
            PrintResult();
            PrintReportLink();
            ReturnCode = CheckForDocuBridgeErrors();
            Logger.Info("Completed");
            if (IsUpdateRunning)
            {
                // Clearing the flag releases DoStuff's wait loop, which then waits for the update
                // lock file removed just below.
                IsUpdateRunning = false;
                ApplicationPath = ApplicationPathBackup;
                RemoveLockFile(UpdateLockFilePath);

                foreach (var rootGroup in _eVContainer.ProfileData.GetRootGroups())
                {
                    WorkflowGroup group = (WorkflowGroup)rootGroup;
                    if (!group.IsEnabled) continue;
                    foreach (var groupResult in _eVContainer.RuntimeData.Reporting.GetGroupResults(group.GUID))
                    {
                        // Only a result named exactly "Error" with a positive counter counts as a
                        // failed update.
                        if (groupResult.Name == "Error" && groupResult.Counter > 0)
                        {
                            Environment.Exit(EXIT_CODE_UPDATE_FAILED);
                        }
                    }
                }
            }
            else
            {
                IsCompleted = true;
                RemoveLockFile(ProfileLockFilePath);
            }
        }

        /// <summary>
        /// Picks the profile file when none was given. With AppFormat set, AutoDetectMappings.xml
        /// is searched first under the key AppFormat and then under "format_" + AppFormat, taking
        /// the value attribute, or new_value once its valid-from day is reached. Without a match,
        /// autodetect.xml is used. Relative names are resolved under Profiles, and a missing file
        /// there falls back to Profiles\Expired. Unless in preflight mode, with AppFormat set,
        /// PreferExtendedProfiles on and the license not in OEM mode, an existing _Extended variant
        /// is preferred.
        /// </summary>
        public static void SetProfile()
        {
            if (string.IsNullOrEmpty(Profile))
            {
                if (!string.IsNullOrEmpty(AppFormat))
                {
                    XmlDocument mappingDoc = new XmlDocument();
                    mappingDoc.Load(Path.Combine(Config.ConfigPath, "Profiles", "AutoDetectMappings.xml"));
                    Profile = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='" + AppFormat + "']/@value", "");
                    // profile holds the new_value attribute and newValue holds its valid-from
                    // date.
                    string profile = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='" + AppFormat + "']/@new_value", "");
                    string newValue = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='" + AppFormat + "']/@new_value_valid_from", "");
                    if (!string.IsNullOrEmpty(profile) && !string.IsNullOrEmpty(newValue))
                    {
                        // ParseExact accepts only yyyy-MM-dd and throws on anything else. The date
                        // parses to midnight, so the new value applies from the start of that day
                        // in local time.
                        if (DateTime.ParseExact(newValue, "yyyy-MM-dd", new CultureInfo("en-US")) <= DateTime.Now) Profile = profile;
                    }
                    if (string.IsNullOrEmpty(Profile))
                    {
                        Profile = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='format_" + AppFormat + "']/@value", "");
                        profile = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='format_" + AppFormat + "']/@new_value", "");
                        newValue = mappingDoc.DocumentElement.GetXmlValue("//appSettings/add[@key='format_" + AppFormat + "']/@new_value_valid_from", "");
                        if (!string.IsNullOrEmpty(profile) && !string.IsNullOrEmpty(newValue))
                        {
                            if (DateTime.ParseExact(newValue, "yyyy-MM-dd", new CultureInfo("en-US")) <= DateTime.Now) Profile = profile;
                        }
                    }
                    // A leading "*" in the mapping is dropped before the name is used.
                    if (!string.IsNullOrEmpty(Profile) && Profile.StartsWith("*")) Profile = Profile.Substring(1);
                    if (IsPreflightMode && !string.IsNullOrEmpty(Profile))
                    {
                        // "X_Extended.xml" becomes "X_Preflight.xml", and "X.xml" becomes
                        // "X_Preflight.xml".
                        Profile = Profile.Replace("_Extended.xml", "_Preflight.xml");
                        if (!Profile.Contains("_Preflight")) Profile = Profile.Replace(".xml", "_Preflight.xml");
                    }
                }
                if (string.IsNullOrEmpty(Profile))
                {
                    Profile = Path.Combine(Config.ConfigPath, "Profiles\\autodetect.xml");
                }
            }
            if (!Path.IsPathRooted(Profile)) Profile = Path.Combine(Config.ConfigPath, "Profiles\\" + Profile);
            if (!File.Exists(Profile) && Profile.StartsWith(Path.Combine(Config.ConfigPath, "Profiles"), StringComparison.CurrentCultureIgnoreCase))
            {
                // The whole path is lowercased before the existence check, so a profile found in
                // Expired keeps the lowercased path.
                string expProfile = Profile.ToLower().Replace(Path.Combine(Config.ConfigPath, "Profiles").ToLower(), Path.Combine(Config.ConfigPath, "Profiles\\Expired").ToLower());
                if (File.Exists(expProfile)) Profile = expProfile;
            }
            if (!IsPreflightMode && !string.IsNullOrEmpty(AppFormat) && !string.IsNullOrEmpty(Profile) && PreferExtendedProfiles && !Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_mode")))
            {
                string pExtended = Profile.Replace(".xml", "_Extended.xml");
                if (File.Exists(pExtended)) Profile = pExtended;
            }
        }
        public static void PrintError(string text)
        {
            Console.WriteLine("Error:" + text);
            Logger.Error(text);
        }

        public static void PrintTrigger(string text, bool isDesc = false)
        {
            if (isDesc)
            {
                Console.WriteLine("TriggeredProfileDesc:" + text);
            }
            else
            {
                Console.WriteLine("TriggeredProfile:" + text);
            }
        }

        /// <summary>
        /// Last line printed by PrintProgressFromVariables, used to skip identical repeats.
        /// </summary>
        static string _progressOutput = "";
        /// <summary>
        /// Prints a given text as is. Otherwise it builds the line from the stored progress fields.
        /// A main text containing "[*]" is printed from that marker on, with no percent. Otherwise
        /// the step text after its first "]" (the whole text when there is none) and the note are
        /// appended, then the step ratio when ShowStepProgressValue is on. The result reads, for
        /// example, "Progress:42.50 %;&lt;text&gt;;25.00 %;&lt;time&gt;".
        /// </summary>
        static void PrintProgress(string text = null)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Console.WriteLine("Progress:" + text);
            }
            else
            {
                string output = _progressTextMain;
                if (output != null && output.Contains("[*]"))
                {
                    Console.WriteLine(output.Substring(output.IndexOf("[*]")));
                }
                else
                {
                    if (!string.IsNullOrEmpty(_progressTextStep)) output += _progressTextStep.Substring(_progressTextStep.IndexOf("]") + 1);
                    if (!string.IsNullOrEmpty(_progressTextStepNote)) output += _progressTextStepNote;
                    Double stepValue = 0;
                    if (ShowStepProgressValue)
                    {
                        if (_progressStepMax > 0) stepValue = _progressStep / _progressStepMax;
                        output += ";" + stepValue.ToString("P", CultureInfo.InvariantCulture);
                    }
                    // stepValue here is a ratio such as 0.25, and 0 when the step value is hidden.
                    // While it is below 100, a main value of 100 or more is lowered to 99 (printed
                    // 99.00 %), and the lowered value is stored back in the field.
                    if (stepValue < 100 && _progressMain >= 100) _progressMain = 99;
                    Console.WriteLine("Progress:" + (_progressMain / 100).ToString("P", CultureInfo.InvariantCulture) + ";" + output + ";" + DateTime.Now);
                    Logger.Info(handler => handler("Progress:{0};{1};{2}", (_progressMain / 100).ToString("P", CultureInfo.InvariantCulture), output, DateTime.Now));
                }
            }
        }
        /// <summary>
        /// Timer callback that builds the progress line from runtime variables.
        /// r_progress_info_percent and r_progress_info_step_percent are percentages from 0 to 100
        /// and are divided by 100 for "P". A negative main percent gives a fixed "-1.00 %" line
        /// carrying the info text. The line includes DateTime.Now, whose default format usually
        /// stops at seconds, so identical polls within the same second are not printed again.
        /// </summary>
        static void PrintProgressFromVariables(string text = null)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Console.WriteLine("Progress:" + text);
            }
            else
            {

                string output = _eVContainer.RuntimeData.Get("r_progress_info_text", "");
                if (output != null && output.Contains("[*]"))
                {
                    Console.WriteLine(output.Substring(output.IndexOf("[*]")));
                }
                else
                {
                    string outputStep = _eVContainer.RuntimeData.Get("r_progress_info_step_text", "");
                    if (!string.IsNullOrEmpty(outputStep)) output += outputStep.Substring(outputStep.IndexOf("]") + 1);
                    Double stepValue = 0;
                    if (ShowStepProgressValue)
                    {
                        double dblStepPercent = _eVContainer.RuntimeData.Get("r_progress_info_step_percent", 0.00d);
                        if (dblStepPercent > 0) stepValue = dblStepPercent;
                        output += ";" + (stepValue / 100).ToString("P", CultureInfo.InvariantCulture);
                    }

                    double progressMain = _eVContainer.RuntimeData.Get("r_progress_info_percent", 0.00d);

                    string strCurrOutput = "Progress:" + (progressMain /100).ToString("P", CultureInfo.InvariantCulture) + ";" + output + ";" + DateTime.Now;
                    if (progressMain < 0)
                    {
                        strCurrOutput = "Progress:-1.00 %;" + _eVContainer.RuntimeData.Get("r_progress_info_text", "") + ";100;111;" + DateTime.Now;
                    }
                    if (!strCurrOutput.Equals(_progressOutput))
                    {
                        Console.WriteLine(strCurrOutput);
                        Logger.Info(handler => handler("Progress:{0};{1};{2}", (progressMain / 100).ToString("P", CultureInfo.InvariantCulture), output, DateTime.Now));
                    }

                    _progressOutput = strCurrOutput;
                }

            }

        }
        /// <summary>
        /// Totals findings by severity level. Every severity in the profile starts at 0, and counts
        /// from enabled root groups are added, with unknown levels added as they appear. With level
        /// 1 named Error at 2 findings and level 2 named Warning at 0, it prints "Results:1:2;2:0;"
        /// and "L10NResults:Error:2;Warning:0|c1;c2|" followed by the default colour. The three
        /// loops walk the same unchanged dictionary, so names and colours line up with the counts.
        /// </summary>
        static void PrintResult()
        {
            Dictionary<int, int> results = new Dictionary<int, int>();
            foreach (Severity severity in _eVContainer.ProfileData.Severities)
            {
                results.Add(severity.Level, 0);
            }
            foreach (var rootGroup in _eVContainer.ProfileData.GetRootGroups())
            {
                WorkflowGroup group = (WorkflowGroup)rootGroup;
                if (!group.IsEnabled) continue;
                foreach (Severity groupResult in _eVContainer.RuntimeData.Reporting.GetGroupResults(group.GUID))
                {
                    if (!results.ContainsKey(groupResult.Level)) results.Add(groupResult.Level, 0);
                    results[groupResult.Level] += groupResult.Counter;
                }
            }
            string s1 = "";
            string s2 = "";
            foreach (KeyValuePair<int, int> result in results)
            {
                s1 += result.Key + ":" + result.Value + ";";
            }
            foreach (KeyValuePair<int, int> result in results)
            {
                s2 += _eVContainer.ProfileData.GetSeverity(result.Key).Name + ":" + result.Value + ";";
            }
            s2 += "|";
            foreach (KeyValuePair<int, int> result in results)
                s2 += _eVContainer.ProfileData.GetSeverity(result.Key).Color + ";";

            Console.WriteLine("Results:" + s1);
            // Removes the semicolon before the colour section and the one at the end, then adds
            // the profile's default colour as a third section.
            string ls2 = s2.Replace(";|", "|");
            if (ls2.EndsWith(";")) ls2 = ls2.Substring(0, ls2.Length - 1);
            ls2 += "|" + _eVContainer.ProfileData.DefaultColor;
            Console.WriteLine("L10NResults:" + ls2);
            if (ExtendedResultReporting)
            {
                // Extended reporting adds one line per rule with findings, then the path of a
                // matching descriptions file.
                Dictionary<string, int[]> details = new Dictionary<string, int[]>();
                GetDetails(ref details);
                foreach (var item in details)
                {
                    Console.WriteLine("Rule:" + item.Key + "|Findings:" + item.Value[0] + "|SeverityLevel:" + item.Value[1] + "|SeverityName:" + _eVContainer.ProfileData.GetSeverity(item.Value[1]).Name);
                }
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine(Config.ConfigPath, "Resources", "descriptions.xml"));
                    // Matches a file entry whose format attribute equals AppFormat, or whose
                    // profile attribute is contained in the profile's full name; the first match
                    // wins.
                    XmlNode node = doc.SelectSingleNode("//file[@format='" + AppFormat + "' or contains('" + _eVContainer.ProfileData.FullName + "',@profile)]");
                    if (node != null)
                        Console.WriteLine("Descriptions:" + Path.Combine(Config.ConfigPath, "Resources", node.InnerText));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: Could not load descriptions.xml - " + e.Message);
                }
            }
        }
        /// <summary>
        /// Starts the recursive walk at each root group, including disabled ones.
        /// </summary>
        static void GetDetails(ref Dictionary<string, int[]> details)
        {
            foreach (var rootGroup in _eVContainer.ProfileData.GetRootGroups())
            {
                WorkflowItem group = (WorkflowItem)rootGroup;
                GetDetails(group as WorkflowCompositeItem, ref details);
            }
        }
        /// <summary>
        /// Adds findings per item name, so same-named items in different groups are summed, and
        /// records the item's severity. Composite children are searched first and then handled as
        /// items themselves. Invisible items and items with no findings are skipped. For an item
        /// that isn't a WorkflowActivity, activity is null, so the severity line throws after the
        /// count was added; the catch keeps the entry with its earlier severity, 0 when new.
        /// </summary>
        static void GetDetails(WorkflowCompositeItem comp, ref Dictionary<string, int[]> details)
        {
            foreach (var rootItem in comp.Children)
            {
                WorkflowItem item = (WorkflowItem)rootItem;
                if (item as WorkflowCompositeItem is WorkflowCompositeItem) GetDetails(item as WorkflowCompositeItem, ref details);
                try
                {
                    WorkflowActivity activity = (item as WorkflowActivity);
                    if (!item.IsVisible) continue;
                    ActivityResults aR = _eVContainer.RuntimeData.Reporting.GetActivityResults(item.GUID);
                    if (aR.FindingsCounter <= 0) continue;
                    if (!details.ContainsKey(item.Name)) details.Add(item.Name, new int[2] { 0, 0 });
                    details[item.Name][0] += aR.FindingsCounter;
                    details[item.Name][1] = activity.Severity;
                }
                catch
                {

                }

            }
        }
        /// <summary>
        /// Prints the main report path and, when compression was requested on the console or in
        /// config, the zip path; r_compress_to_zip set only in runtime data does not count here. It
        /// then deletes the exported profile.xml when CopyProfileToReport is off. Every step
        /// ignores its own errors, and the closing "***" line is always written.
        /// </summary>
        static void PrintReportLink()
        {
            try
            {
                Console.WriteLine("Report:" + _eVContainer.RuntimeData.Reporting.GetMainReportFilePath());
            }
            catch
            {

            }
            if (IsCompressReportsToZip)
            {
                try
                {
                    Console.WriteLine("ReportZip:" + _eVContainer.RuntimeData.Get("r_report_zip_file", ""));
                }
                catch
                {

                }
            }
            if (!CopyProfileToReport)
            {
                var profileXmlExport = Path.Combine(_eVContainer.RuntimeData.Reporting.GetReportPath(), "files", "profile.xml");
                if (File.Exists(profileXmlExport))
                {
                    try
                    {
                        File.Delete(profileXmlExport);
                    } 
                    catch
                    {

                    }
                }
            }
            Console.WriteLine("***");
        }

        /// <summary>
        /// Called when a main progress text carries a snapshot marker; each output line is written
        /// separately so a failed report path doesn't stop the snapshot line.
        /// </summary>
        public static void PrintSnapshotInfo(string GUID)
        {
            try
            {
                Console.WriteLine("Report:" + _eVContainer.RuntimeData.Reporting.GetMainReportFilePath());
            }
            catch
            {

            }
            try
            {
                Console.WriteLine("Snapshot:" + GUID);
            }
            catch
            {

            }
            Logger.Info(handler => handler("Snapshot info processed. Resumue GUID is {0}", GUID));
        }

        /// <summary>
        /// Joins five error variables from runtime data; any text at all gives -2, otherwise 0.
        /// </summary>
        private static int CheckForDocuBridgeErrors()
        {
            String error = "";
            error += _eVContainer.RuntimeData.Get("r_docubridge_error_us_ectd_general1", "");
            error += _eVContainer.RuntimeData.Get("r_docubridge_error_us_ectd_general2", "");
            error += _eVContainer.RuntimeData.Get("r_docubridge_error_us_ectd_general3", "");
            error += _eVContainer.RuntimeData.Get("r_docubridge_error_us_ectd_currentview", "");
            error += _eVContainer.RuntimeData.Get("r_docubridge_error_us_ectd_repository", "");
            if (!string.IsNullOrEmpty(error)) return -2; // Missing file
            return 0;
        }

        /// <summary>
        /// Applies saved startup values for the job unless the run is resuming. The file is
        /// Repositories\Jobs\StartupParams\&lt;jobId&gt;.xml, so an empty job id looks for ".xml".
        /// Each item element with a non-empty saveto attribute is applied: r_ names are stored in
        /// runtime data as plain strings, with none of the r_int_ or r_bool_ typing. Any other
        /// name, not only p_, becomes a profile setting, added at LicenseLevel.App when missing;
        /// e.g. &lt;item saveto="p_mode"&gt;strict&lt;/item&gt; sets p_mode to "strict".
        /// </summary>
        private static void ProcessStartupParams(string jobId)
        {
            //check if we have a startup params files to load
            string startupFile = Path.Combine(Path.Combine(Config.ConfigPath, "Repositories\\\\Jobs\\StartupParams"), jobId + ".xml");
            if (File.Exists(startupFile) && !IsResumeContext)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(startupFile);
                foreach (XmlNode item in doc.SelectNodes("//item"))
                {
                    if (item.Attributes["saveto"] != null)
                    {
                        string variable = item.Attributes["saveto"].Value;
                        if (!string.IsNullOrEmpty(variable))
                        {
                            if (variable.StartsWith("r_"))
                            {
                                _eVContainer.RuntimeData.Set(variable, item.InnerText);
                            }
                            else
                            {
                                if (_eVContainer.ProfileData.Settings.ContainsKey(variable))
                                {
                                    _eVContainer.ProfileData.Settings[variable].Value = item.InnerText;
                                }
                                else
                                {
                                    _eVContainer.ProfileData.Settings.Add(variable, new ProfileSetting(LicenseLevel.App, item.InnerText));
                                }
                            }
                            Logger.Info(handler => handler("Startup parameter {0} = {1}", variable, item.InnerText));
                        }
                    }
                }
            }
        }
    }
}
