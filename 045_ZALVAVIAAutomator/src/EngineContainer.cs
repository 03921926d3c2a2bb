/*
 * Hosts one workflow engine run. It reads configuration, checks authorization, loads extension
 * DLLs through MEF and loads a profile. It then derives path and report variables for the checked
 * application, runs the profile's root groups and afterwards cleans up, writes or deletes resume
 * snapshots, or switches to a triggered profile. State is shared through two settings stores,
 * RuntimeData (r_ keys) and ProfileData (p_ keys), plus the static LicenseData and authorization
 * flags that every instance in the process sees. Calls must go Initialize, SetupWorkflowProfile,
 * SetupApplication, then a run method, because each step reads objects the previous one creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.PDF;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// One instance owns one composition container and one pair of settings stores; calling
    /// Initialize again replaces RuntimeData, ThreadManager and the initialized-extension list but
    /// keeps a listener service that is already running.
    /// </summary>
    public class EngineContainer : IDisposable
    {
        /// <summary>
        /// The logger is built on first use, so nothing is created until something actually logs.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<EngineContainer>);

        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Exported by ComposeParts(this), so extension parts that import a CompositionContainer
        /// receive this one; each Compose assigns a new container here.
        /// </summary>
        [Export]
        public CompositionContainer CC { get; set; }

        /// <summary>
        /// Filled by ComposeParts; each export's metadata holds parallel arrays (Id, Category,
        /// Subject, Check, LicKey, Parameters, CommonParams) where one index describes one method.
        /// </summary>
        [ImportMany]
        public Lazy<IWorkflowExtension, IWorkflowExtensionMetadata>[] WorkflowExtensionTypes;

        /// <summary>
        /// MEF matches these imports by delegate type as well as by the MethodExport contract name,
        /// so this array, WorkflowExtensionInitializationMethods and the Action&lt;bool, string&gt;
        /// lookup in Cleanup each see only exports of their own signature.
        /// </summary>
        [ImportMany("MethodExport")]
        public Lazy<Action<IWorkflowActivity, Dictionary<string, ActionParam>>, IWorkflowExtensionMetadata>[] WorkflowExtensionMethods;

        [ImportMany("MethodExport")]
        public Lazy<Action<string>, IWorkflowExtensionMetadata>[] WorkflowExtensionInitializationMethods;

        /// <summary>
        /// Reporting back ends; InitializeReport asks the container for them again and selects one
        /// by the Format array in its metadata.
        /// </summary>
        [ImportMany]
        public Lazy<IReportingExtensionWithDetails, IReportingExtensionMetadata>[] ReportingExtensions;

        [Export]
        public IWorkflowRuntimeData WorkflowRuntimeDataExport { get; set; }

        [Export]
        public IProfileData ProfileDataExport { get; set; }

        /// <summary>
        /// Static, so all containers in the process share one license object; CheckAuthorization
        /// sets its IsMockup, and the run methods throw when it is null.
        /// </summary>
        public static ILicenseData LicenseData = new Licensing(false);

        /// <summary>
        /// Assigned from the static LicenseData in SetupWorkflowProfile, not when the object is
        /// constructed.
        /// </summary>
        [Export]
        public ILicenseData LicenseDataExport { get; set; }

        public ProfileData ProfileData { get; set; }

        public WorkflowRuntimeData RuntimeData { get; set; }

        /// <summary>
        /// Null until Initialize; Cleanup matches its entries against extension Category/Subject
        /// pairs, and ResetExtensions empties it.
        /// </summary>
        internal List<string> InitializedExtensions { get; set; }

        public WorkflowBackgroundWorker WorkflowWorker { get; set; }

        public ThreadManager ThreadManager { get; set; }

        /// <summary>
        /// Static flags overwritten by every CheckAuthorization call and shared by all instances.
        /// </summary>
        internal static bool IgnoreSerialNo { get; set; }

        internal static bool SkipProfileValidation { get; set; }

        public IWorkflowEngineListener WorkflowEngineListener { get; private set; }

        public IPDFHelper PDFHelper { get; private set; }

        /// <summary>
        /// Created in Initialize; Cleanup locks on the ThisLock of RuntimeData.Container, so
        /// Initialize must have run before any workflow is executed.
        /// </summary>
        internal object ThisLock;

        /// <summary>
        /// Pipe-separated folders added to the extension search in Compose, e.g. "C:\ext1|D:\ext2";
        /// set it before Initialize or a later Compose so that it is used.
        /// </summary>
        public string ExtensionsPath;

        public string AdditionalExtensionsPaths;

        /// <summary>
        /// A new Lazy is created on each successful Compose, so the first read after composition
        /// builds the table from the current container and later reads reuse that result.
        /// </summary>
        private Lazy<IReadOnlyDictionary<string, WorkflowExtensionMethod>> _extensionMethodsLazy;
        /// <summary>
        /// Before Compose has run, every read hands out a new empty dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, WorkflowExtensionMethod> ExtensionMethods => _extensionMethodsLazy?.Value ?? new Dictionary<string, WorkflowExtensionMethod>();

        private Lazy<string[]> _categoriesLazy;
        /// <summary>
        /// Empty before Compose; afterwards the sorted categories derived from ExtensionMethods.
        /// </summary>
        public string[] Categories => _categoriesLazy?.Value ?? new string[0];

        /// <summary>
        /// Created once by StartApi; Initialize does not start a second service while this one
        /// exists, and Dispose releases it.
        /// </summary>
        private WorkflowEngineApiService _apiService;

        /// <summary>
        /// configPath may name a config file, a folder or nothing; when it is empty,
        /// Config.ConfigPath stays as it was and system.config is the file name used. The order of
        /// steps matters: authorization runs before composition, and composition runs before the
        /// listener is started.
        /// </summary>
        public void Initialize(string configPath, string listenerId = null)
        {
            ThisLock = new object();
            RuntimeData = new WorkflowRuntimeData(this);
            InitializedExtensions = new List<string>();
            ThreadManager = new ThreadManager(this);
            // Default file name, kept unless configPath names an existing file.
            string configFile = "system.config";
            if (!string.IsNullOrEmpty(configPath))
            {
                // An existing file path is split in two: "C:\cfg\site.config" gives configFile
                // "site.config" and configPath "C:\cfg". A folder path keeps system.config.
                if (File.Exists(configPath))
                {
                    configFile = Path.GetFileName(configPath);
                    configPath = Path.GetDirectoryName(configPath);
                }

                // Both forms are stored: "C:\cfg\" gives r_config_path "C:\cfg" and
                // r_config_path_backslash "C:\cfg\", and "C:\cfg" gives the same pair.
                if (configPath.EndsWith("\\"))
                {
                    RuntimeData.Set("r_config_path_backslash", configPath);
                    RuntimeData.Set("r_config_path", configPath.Substring(0, configPath.Length - 1));
                }
                else
                {
                    RuntimeData.Set("r_config_path", configPath);
                    RuntimeData.Set("r_config_path_backslash", configPath + "\\");
                }

                Config.ConfigPath = configPath;
            }

            // Localization starts in en-US; SetupWorkflowProfile switches it to the profile's
            // culture later.
            I18N.Init(culture: "en-US");
            // Configuration is read only while Config reports it as unpopulated, so a different
            // configFile passed on a later call is not read.
            if (!Config.IsPopulated)
            {
                Config.ReadConfig(Path.Combine(Config.ConfigPath, configFile));
            }

            RuntimeData.Set("r_systemversion", Config.SystemVersion);
            // The identity for CheckAuthorization comes from the entry assembly, else the calling
            // assembly, else the executing assembly. Failures are swallowed so the next source is
            // tried, and an empty string is passed if all three fail.
            string callingAssembly = "";
            try
            {
                callingAssembly = Assembly.GetEntryAssembly().FullName;
            }
            catch
            {
                // ignored
            }

            if (string.IsNullOrEmpty(callingAssembly))
            {
                try
                {
                    callingAssembly = Assembly.GetCallingAssembly().FullName;
                }
                catch
                {
                    // ignored
                }
            }

            if (string.IsNullOrEmpty(callingAssembly))
            {
                try
                {
                    callingAssembly = Assembly.GetExecutingAssembly().FullName;
                }
                catch
                {
                    // ignored
                }
            }

            // Runs before Compose, so the static authorization flags and LicenseData.IsMockup are
            // set before any extension is loaded.
            CheckAuthorization(callingAssembly);
            RuntimeData.Set("r_systemversion", Config.SystemVersion);
            // Composition errors are logged and rethrown, so Initialize fails as a whole and the
            // steps below are not reached.
            Compose();
            // The helper is stored as r_pdf_helper here, and again by ResetRuntimeVariables after
            // it clears the store.
            PDFHelper = new PDFHelper();
            RuntimeData.Set<IPDFHelper>("r_pdf_helper", PDFHelper);

            // The listener starts only once per instance. A missing listenerId becomes a GUID
            // without hyphens, 32 hex characters, which is also put into the endpoint.
            if (_apiService == null)
            {
                if (string.IsNullOrEmpty(listenerId))
                {
                    listenerId = Guid.NewGuid().ToString().Replace("-", "");
                }
                RuntimeData.Set("r_engine_listener_id", listenerId);

                StartApi(listenerId);
            }

            // Logging values are copied into the store last, after every other r_ variable set
            // above.
            SetLoggingVariables();
        }

        /// <summary>
        /// Builds a fresh MEF container from extension DLLs and satisfies this object's imports.
        /// Folders are searched in this order: WorkflowExtensions beside the first loaded assembly
        /// whose full name contains "WorkflowEngine", an optional eVExtensions folder there, then
        /// ExtensionsPath and the workflow_extensions app setting, both split on '|'. Earlier
        /// folders win: a DLL whose file name was already seen is skipped, so
        /// "WorkflowExtensionPdf.dll" found in two folders loads only from the first.
        /// </summary>
        private void Compose()
        {
            var extensionLocations = new List<string>();

            Assembly executableAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName.Contains("WorkflowEngine"));
            if (executableAssembly != null)
            {
                string assemblyFolder = Path.GetDirectoryName(executableAssembly.Location);
                if (!string.IsNullOrEmpty(assemblyFolder))
                {
                    // This folder is added without an existence check; if it is missing, the loop
                    // below only logs an error and goes on.
                    extensionLocations.Add(Path.Combine(assemblyFolder, "WorkflowExtensions"));
                    var essentialExtensionFolder = Path.Combine(assemblyFolder, "eVExtensions");
                    if (Directory.Exists(essentialExtensionFolder))
                    {
                        extensionLocations.Add(essentialExtensionFolder);
                    }
                }
            }

            if (!string.IsNullOrEmpty(ExtensionsPath))
            {
                extensionLocations.AddRange(ExtensionsPath.Split('|'));
            }

            // Folders from configuration come after ExtensionsPath, so when file names are
            // duplicated the DLL from ExtensionsPath is the one kept.
            if (!string.IsNullOrEmpty(Config.GetAppSetting("workflow_extensions", "")))
            {
                extensionLocations.AddRange(Config.GetAppSetting("workflow_extensions", "").Split('|'));
            }

            var catalog = new AggregateCatalog();
            // Keyed by file name alone, compared ordinally and case-sensitively, not by full path;
            // this is what makes the first folder win.
            var assemblyNames = new HashSet<string>();

            foreach (var path in extensionLocations)
            {
                var folder = new DirectoryInfo(path);
                if (!folder.Exists)
                {
                    Logger.Error(handler => handler("Error accessing path to the MEF extensions{0}", path));
                    continue;
                }

                // Subfolders are searched too, and only DLLs whose names start with eVExtension or
                // WorkflowExtension, in any letter case, go into the catalog; other DLLs beside
                // them are ignored.
                foreach (var file in folder.EnumerateFiles("*.dll", SearchOption.AllDirectories)
                    .Where(file => file.Name.StartsWith("eVExtension", StringComparison.InvariantCultureIgnoreCase) || file.Name.StartsWith("WorkflowExtension", StringComparison.InvariantCultureIgnoreCase))
                )
                {
                    if (assemblyNames.Contains(file.Name))
                    {
                        continue;
                    }

                    assemblyNames.Add(file.Name);
                    catalog.Catalogs.Add(new AssemblyCatalog(file.FullName));
                }
            }

            try
            {
                // ComposeParts fills the ImportMany arrays and publishes this object's own
                // exports.
                CC = new CompositionContainer(catalog);
                CC.ComposeParts(this);

                // The lazies are replaced only after ComposeParts succeeds; the tables themselves
                // are built on first read.
                _extensionMethodsLazy = new Lazy<IReadOnlyDictionary<string, WorkflowExtensionMethod>>(CollectExtensionMethods);
                _categoriesLazy = new Lazy<string[]>(CollectCategories);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Builds the id-to-method table from two kinds of exports: class parts implementing
        /// IWorkflowExtension, wrapped so that the part's Run is called, and MethodExport
        /// delegates. Class parts are collected first, so a delegate with the same Id replaces the
        /// class entry and the duplicate is logged.
        /// </summary>
        private IReadOnlyDictionary<string, WorkflowExtensionMethod> CollectExtensionMethods()
        {
            var result = new Dictionary<string, WorkflowExtensionMethod>();

            // GetExports returns lazy wrappers; part.Value inside the lambda creates the part when
            // the method first runs, not while the table is built.
            foreach (var part in CC.GetExports<IWorkflowExtension, IWorkflowExtensionMetadata>())
            {
                CollectExtensionMethods(
                    result,
                    (IWorkflowActivity activity, Dictionary<string, ActionParam> parameters) => part.Value.Run(activity, parameters),
                    part.Metadata
                );
            }

            foreach (var part in CC.GetExports<Action<IWorkflowActivity, Dictionary<string, ActionParam>>, IWorkflowExtensionMetadata>("MethodExport"))
            {
                CollectExtensionMethods(
                    result,
                    (activity2, parameters2) => part.Value((IWorkflowActivity)activity2, parameters2),
                    part.Metadata
                );
            }

            return result;
        }

        /// <summary>
        /// Adds one WorkflowExtensionMethod for each index of metadataSource.Id, taking the same
        /// index from every other metadata array, so each of those arrays needs at least as many
        /// entries as Id. All methods of one export share the same run delegate, and a repeated Id
        /// is logged, with the later entry replacing the earlier one.
        /// </summary>
        private void CollectExtensionMethods(
            Dictionary<string, WorkflowExtensionMethod> extensionMetadata,
            Action<IWorkflowActivity, Dictionary<string, ActionParam>> run,
            IWorkflowExtensionMetadata metadataSource)
        {
            for (var i = 0; i < metadataSource.Id.Length; ++i)
            {
                var metadata = new WorkflowExtensionMethod(
                    metadataSource.Category[i],
                    metadataSource.Subject[i],
                    metadataSource.Id[i],
                    metadataSource.Check[i],
                    metadataSource.LicKey[i],
                    metadataSource.Parameters[i],
                    metadataSource.CommonParams[i],
                    run
                );

                if (extensionMetadata.ContainsKey(metadata.Id))
                {
                    Logger.Error(handler => handler("Found duplicated extension method id {0}.", metadata.Id));
                }

                extensionMetadata[metadata.Id] = metadata;
            }
        }

        /// <summary>
        /// Distinct categories of all extension methods, sorted with the default culture-aware
        /// string order; PDF, XML, Bookmarks, PDF gives Bookmarks, PDF, XML. Reading
        /// ExtensionMethods here forces the method table to be built first.
        /// </summary>
        private string[] CollectCategories()
        {
            var categories = new HashSet<string>();
            foreach (var method in ExtensionMethods.Values)
            {
                categories.Add(method.Category);
            }

            return categories.OrderBy(category => category).ToArray();
        }

        /// <summary>
        /// Lookup is exact, using the dictionary's default ordinal comparer. A null or unknown id
        /// gives an UnknownExtensionMethod placeholder by default, or null when
        /// returnDefaultIfNotFound is false.
        /// </summary>
        public WorkflowExtensionMethod GetExtensionMethod(string id, bool returnDefaultIfNotFound = true)
        {
            if (id != null && ExtensionMethods.ContainsKey(id))
            {
                return ExtensionMethods[id];
            }
            else
            {
                return returnDefaultIfNotFound ? new UnknownExtensionMethod() : null;
            }
        }

        /// <summary>
        /// Same as SetupWorkflowProfile.
        /// </summary>
        public void SetupValidationProfile(string profile, string culture)
        {
            SetupWorkflowProfile(profile, culture);
        }

        /// <summary>
        /// A relative profile path is taken under the Profiles subfolder of the configuration
        /// folder, so "Check.xml" becomes ConfigPath\Profiles\Check.xml; a rooted path is used as
        /// given. The localization culture is switched first, and the previous ProfileData is
        /// disposed before the new one is created.
        /// </summary>
        public void SetupWorkflowProfile(string profile, string culture)
        {
            I18N.ChangeResourceCulture(culture);
            if (!Path.IsPathRooted(profile))
            {
                profile = Path.Combine(Path.Combine(Config.ConfigPath, "Profiles"), profile);
            }

            ProfileData?.Dispose();
            ProfileData = new ProfileData(profile, this);
            // The three export properties are reassigned on every call, so they point at the
            // current profile, the license and the runtime store.
            ProfileDataExport = ProfileData;
            LicenseDataExport = LicenseData;
            WorkflowRuntimeDataExport = RuntimeData;
            // r_culture survives ResetRuntimeVariables, which puts it back after clearing the
            // store.
            RuntimeData.Set("r_culture", culture);
        }

        /// <summary>
        /// Profile settings are kept here; the three-flag overload can clear them as well.
        /// </summary>
        public void Reset()
        {
            ResetExtensions();
            ResetRuntimeVariables();
        }

        /// <summary>
        /// The steps run in a fixed order: extensions, runtime variables, then profile settings. A
        /// missing profile or settings collection is skipped.
        /// </summary>
        public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables)
        {
            if (isResetExtensions)
            {
                ResetExtensions();
            }

            if (isResetRuntimeVariables)
            {
                ResetRuntimeVariables();
            }

            if (isResetProfileVariables)
            {
                ProfileData?.Settings?.Clear();
            }
        }

        /// <summary>
        /// These restore and persist helpers log failures instead of throwing, so a missing or
        /// unreadable file raises no exception for the caller.
        /// </summary>
        public void RestoreRuntimeVariables(string file)
        {
            try
            {
                RuntimeData.RestoreVariables(file);
            }
            catch (Exception exception)
            {
                Logger.Error(handler => handler("Could not restore runtime variables from {0}", file), exception);
            }
        }

        /// <summary>
        /// Also only logs when no profile has been loaded yet.
        /// </summary>
        public void RestoreProfileVariables(string file)
        {
            try
            {
                ProfileData.RestoreVariables(file);
            }
            catch (Exception exception)
            {
                Logger.Error(handler => handler("Could not restore profile variables from {0}", file), exception);
            }
        }

        public void PersistProfileVariables(string file)
        {
            try
            {
                ProfileData.SaveVariables(file);
            }
            catch (Exception exception)
            {
                Logger.Error(handler => handler("Could not persist profile variables to {0}", file), exception);
            }
        }

        public void PersistRuntimeVariables(string file)
        {
            try
            {
                RuntimeData.SaveVariables(file);
            }
            catch (Exception exception)
            {
                Logger.Error(handler => handler("Could not persist runtime variables to {0}", file), exception);
            }
        }

        /// <summary>
        /// Forgets which extensions were initialized, so Cleanup calls nothing for them until new
        /// entries are added.
        /// </summary>
        public void ResetExtensions()
        {
            InitializedExtensions.Clear();
        }

        /// <summary>
        /// Clears every runtime variable, then puts back the values the engine itself relies on:
        /// the culture (default "en"), the local listener, the PDF helper and the logging values.
        /// Path and report variables are gone until SetupApplication sets them again.
        /// </summary>
        public void ResetRuntimeVariables()
        {
            var culture = RuntimeData.Get("r_culture", "en");
            RuntimeData.Settings.Clear();
            RuntimeData.Set("r_culture", culture);
            RuntimeData.Set<IWorkflowEngineListener>("r_local_engine_listener", WorkflowEngineListener);
            RuntimeData.Set<IPDFHelper>("r_pdf_helper", PDFHelper);
            SetLoggingVariables();
        }

        /// <summary>
        /// The enabled and debug flags are stored as their ToString text; the other values are
        /// stored as returned by Logg.
        /// </summary>
        private void SetLoggingVariables()
        {
            RuntimeData.Set("r_log_file", Logg.LogFile);
            RuntimeData.Set("r_log_file_actual", Logg.ActualLogFile);
            RuntimeData.Set("r_log_enabled", Logg.IsLogFileEnabled.ToString());
            RuntimeData.Set("r_log_debug_wfe", Logg.IsLogDebug.ToString());
            RuntimeData.Set("r_log_level", Logg.LogLevel);
            RuntimeData.Set("r_log_separation_enabled", Logg.IsLogSeparationEnabled);
        }

        /// <summary>
        /// Prepares the runtime store for checking one application: path variables for the
        /// application and its sequence, backbone detection, thread limits, report paths and the
        /// reporting back end. ProfileData.Format selects the layout: "File" with an existing file,
        /// "None" with no paths at all, and any other value means a folder holding sequence
        /// subfolders. Needs a loaded profile and a set export store from SetupWorkflowProfile.
        /// </summary>
        public void SetupApplication(string applicationPath, string sequence, string reportPath, string reportFormat)
        {
            // Clears a suspension left by an earlier run, because RunWorkflow stops its group loop
            // as soon as IsSuspended is true.
            ProfileData.IsSuspended = false;

            if (LicenseData == null)
            {
                throw new Exception(I18N.L10N("i18n_license_not_loaded"));
            }

            // The long path prefix is applied only when disable_long_path_support is explicitly
            // false; its default is true, so by default the path is used as given.
            applicationPath = !Config.GetAppSetting("disable_long_path_support", true) ? IO.AddLongPathPrefix(applicationPath) : applicationPath;

            // Profiles with Format None skip both path checks, so an empty applicationPath is
            // accepted there.
            if (!ProfileData.Format.Equals("None"))
            {
                if (!Misc.IsReportFolderCollision(Path.Combine(applicationPath, sequence), reportPath, ProfileData.Format))
                {
                    throw new Exception(I18N.L10N("i18n_report_folder_conflict"));
                }

                if (string.IsNullOrEmpty(applicationPath) || (!Directory.Exists(applicationPath) && !File.Exists(applicationPath)))
                {
                    throw new Exception(I18N.L10N("i18n_invalid_application_path"));
                }
            }

            // The restore happens before the path variables are computed, so the values set below
            // overwrite restored ones for paths, version and report settings.
            var restoreFrom = ProfileData.Get("p_profile_restore_report_from", "");
            if (!string.IsNullOrEmpty(restoreFrom))
            {
                RuntimeData.RestoreVariables(Path.Combine(restoreFrom, "RuntimeVariables.xml"));
                ProfileData.RestoreVariables(Path.Combine(restoreFrom, "ProfileVariables.xml"));
            }

            // Recomputed from Config.ConfigPath, so values restored above are replaced; the
            // trailing backslash rule is the same as in Initialize.
            if (Config.ConfigPath.EndsWith("\\"))
            {
                RuntimeData.Set("r_config_path_backslash", Config.ConfigPath);
                RuntimeData.Set("r_config_path", Config.ConfigPath.Substring(0, Config.ConfigPath.Length - 1));
            }
            else
            {
                RuntimeData.Set("r_config_path", Config.ConfigPath);
                RuntimeData.Set("r_config_path_backslash", Config.ConfigPath + "\\");
            }

            RuntimeData.Set("r_systemversion", Config.SystemVersion);
            // The configured offline validation is applied only when the store has no
            // r_offline_validation yet, so a restored or preset value takes precedence.
            if (Config.GetAppSetting<bool>("offline_validation", false) && string.IsNullOrEmpty(RuntimeData.Get<string>("r_offline_validation", "")))
            {
                RuntimeData.Set("r_offline_validation", "true");
            }

            // The tracking mode from configuration, falling back to "folder", is used only when
            // the profile leaves it empty.
            if (string.IsNullOrEmpty(ProfileData.Get<string>("p_ectd_tracking_mode", "")))
            {
                ProfileData.Set("p_ectd_tracking_mode", Config.GetAppSetting("p_ectd_tracking_mode", "folder"));
            }

            var appParent = "";
            // Single-file layout needs a path with an extension, an existing file and Format
            // "File". For C:\apps\x\index.xml, r_app_path and r_sequence_path are both C:\apps\x,
            // and r_app_name and r_app_folder are both index.xml.
            if (Path.HasExtension(applicationPath) && File.Exists(applicationPath) && ProfileData.Format.Equals("File"))
            {
                RuntimeData.Set("r_app_single_file", applicationPath);
                RuntimeData.Set("r_app_path_backslash", Path.GetDirectoryName(applicationPath).EndsWith("\\") ? Path.GetDirectoryName(applicationPath) : Path.GetDirectoryName(applicationPath) + "\\");
                // r_app_path keeps the path's case and has no trailing backslash, as
                // r_app_path_original.
                RuntimeData.Set("r_app_path", Path.GetDirectoryName(applicationPath).EndsWith("\\") ? Path.GetDirectoryName(applicationPath).Substring(0, Path.GetDirectoryName(applicationPath).Length - 1) : Path.GetDirectoryName(applicationPath));
                RuntimeData.Set("r_app_path_original", Path.GetDirectoryName(applicationPath).EndsWith("\\") ? Path.GetDirectoryName(applicationPath).Substring(0, Path.GetDirectoryName(applicationPath).Length - 1) : Path.GetDirectoryName(applicationPath));

                RuntimeData.Set("r_sequence_path", new FileInfo(applicationPath).Directory.FullName);
                RuntimeData.Set("r_sequence_path_backslash", new FileInfo(applicationPath).Directory.FullName + "\\");
                RuntimeData.Set("r_sequence_path_original", new FileInfo(applicationPath).Directory.FullName);

                RuntimeData.Set("r_app_name", new FileInfo(applicationPath).Name);
                RuntimeData.Set("r_app_folder", new FileInfo(applicationPath).Name);

                // GetParent failures are ignored and leave r_app_path_parent empty.
                try
                {
                    appParent = Directory.GetParent(new FileInfo(applicationPath).Directory.FullName.EndsWith("\\") ? applicationPath.Substring(0, applicationPath.Length - 1) : applicationPath).FullName;
                }
                catch
                {
                    // ignored
                }

                RuntimeData.Set("r_app_path_parent", appParent);
            }
            else if (!ProfileData.Format.Equals("None"))
            {
                var root = new DirectoryInfo(applicationPath).FullName.EndsWith("\\") ? new DirectoryInfo(applicationPath).FullName.Substring(0, new DirectoryInfo(applicationPath).FullName.Length - 1) : new DirectoryInfo(applicationPath).FullName;
                RuntimeData.Set("r_app_path_backslash", root + "\\");
                RuntimeData.Set("r_app_path", root);
                RuntimeData.Set("r_app_path_original", root);
                RuntimeData.Set("r_sequence_path", Path.Combine(root, sequence));
                RuntimeData.Set("r_sequence_path_backslash", Path.Combine(root, sequence) + "\\");
                RuntimeData.Set("r_sequence_path_original", Path.Combine(root, sequence));

                RuntimeData.Set("r_app_name", new DirectoryInfo(applicationPath).Name);
                RuntimeData.Set("r_app_folder", new DirectoryInfo(applicationPath).Name + "\\");

                appParent = "";
                // A drive root such as C:\ has no parent, so r_app_path_parent stays empty;
                // otherwise C:\apps\drug1 gives C:\apps.
                if (!Directory.GetDirectoryRoot(applicationPath).Equals(applicationPath))
                {
                    try
                    {
                        appParent = Directory.GetParent(applicationPath.EndsWith("\\") ? applicationPath.Substring(0, applicationPath.Length - 1) : applicationPath).FullName;
                    }
                    catch
                    {
                        // ignored
                    }
                }

                RuntimeData.Set("r_app_path_parent", appParent);
            }

            // With Format None every path variable is blanked. r_app_name is the given text
            // without a long path prefix, or a new GUID when the text is empty, and r_app_folder
            // is that GUID plus a backslash, so each call yields a new folder name.
            if (ProfileData.Format.Equals("None"))
            {
                var guid = Guid.NewGuid().ToString();
                RuntimeData.Set("r_app_path_backslash", "");
                RuntimeData.Set("r_app_path", "");
                RuntimeData.Set("r_sequence_path", "");
                RuntimeData.Set("r_app_path_original", "");
                RuntimeData.Set("r_sequence_path_backslash", "");
                RuntimeData.Set("r_sequence_path_original", "");
                RuntimeData.Set("r_app_name", string.IsNullOrEmpty(applicationPath) ? guid : IO.RemoveLongPathPrefix(applicationPath));
                RuntimeData.Set("r_app_folder", guid + "\\");
                RuntimeData.Set("r_app_path_parent", "");
                appParent = "";
            }

            RuntimeData.Set("r_app_sequence", sequence);
            // Runs after the path variables are set, because it reads r_sequence_path_original and
            // r_app_path_original.
            IdentifyBackbones(applicationPath, sequence);

            // Parallel execution needs an activated license with the parallel feature; without it
            // r_max_threads is forced to 0. With the feature, a preset value is kept and only an
            // unset value (-1) gets the computed optimum.
            if (!LicenseData.IsActivated || !Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_parallel_execution")))
            {
                RuntimeData.Set<int>("r_max_threads", 0);
            }
            else if (RuntimeData.Get<int>("r_max_threads", -1) == -1)
            {
                RuntimeData.Set<int>("r_max_threads", Misc.GetOptimalNumberOfThreads());
            }

            // An unset PDF cache limit defaults to 1.
            if (-1 == RuntimeData.Get<int>("r_int_max_cached_pdf", -1))
            {
                RuntimeData.Set<int>("r_int_max_cached_pdf", 1);
            }

            // Fallback für Upgrade-Szenarien:
            try
            {
                // A stored value that cannot be read is treated like a missing one.
                if (RuntimeData.Get("r_app_sequence_initial", "").Equals(""))
                {
                    RuntimeData.Set("r_app_sequence_initial", "0000");
                }
            }
            catch
            {
                RuntimeData.Set("r_app_sequence_initial", "0000");
            }

            // Trailing backslashes are removed except after a drive: D:\reports\ gives D:\reports,
            // but D:\ stays D:\. r_report_path_org keeps this value so that RunWorkflow can put
            // r_report_path back before running a triggered profile.
            RuntimeData.Set("r_report_path", reportPath.EndsWith("\\") && !reportPath.EndsWith(":\\") ? reportPath.Substring(0, reportPath.Length - 1) : reportPath);
            RuntimeData.Set("r_report_path_backslash", reportPath.EndsWith("\\") ? reportPath : reportPath + "\\");
            RuntimeData.Set("r_report_path_org", reportPath.EndsWith("\\") && !reportPath.EndsWith(":\\") ? reportPath.Substring(0, reportPath.Length - 1) : reportPath);
            RuntimeData.Set("r_report_format", reportFormat);
            // Runs after every path and report variable above is in place.
            InitializeReport(reportFormat);

            // For Format None the restore is repeated after InitializeReport when
            // repeat_restore_after_init allows it (default true), so restored values take
            // precedence over those computed above.
            if (ProfileData.Format.Equals("None") && Config.GetAppSetting<bool>("repeat_restore_after_init", true))
            {
                restoreFrom = ProfileData.Get("p_profile_restore_report_from", "");
                if (!string.IsNullOrEmpty(restoreFrom))
                {
                    RuntimeData.RestoreVariables(Path.Combine(restoreFrom, "RuntimeVariables.xml"));
                    ProfileData.RestoreVariables(Path.Combine(restoreFrom, "ProfileVariables.xml"));
                    Logger.Info(handler => handler("Second Restore of variables from {0}", restoreFrom));
                }
            }
        }

        /// <summary>
        /// Identifies the backbones of the sequence under check (Sequence empty) and of the
        /// application's other sequences (Sequence is the folder name): files whose path in the
        /// sequence matches the IndexFiles pattern of a definition the profile allows and whose
        /// content matches its IdentXPath. The text forms list "id" for the current sequence and
        /// "sequence#id" for the previous and next ones, comma-separated, as 020 XMLAnalysis2 reads
        /// them. Without a backbone r_backbones_found is null, which the checks report.
        /// </summary>
        private void IdentifyBackbones(string applicationPath, string sequence)
        {
            // Format None has no paths, so nothing is searched and the backbone variables keep
            // whatever values they had before.
            if (ProfileData.Format.Equals("None"))
            {
                return;
            }

            var singleFile = ProfileData.Format.Equals("File") && File.Exists(applicationPath);
            // Key "" is the sequence under check; the ordinal SortedDictionary puts it first and
            // the other sequence folder names after it in ordinal order.
            var folders = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "", RuntimeData.Get("r_sequence_path_original", "") } };
            // Other sequences are scanned only in folder layout with a named sequence. Each
            // sibling folder of the application is added under its folder name, except the one
            // named like the sequence.
            if (!singleFile && !string.IsNullOrEmpty(sequence))
            {
                foreach (var folder in Directory.GetDirectories(RuntimeData.Get("r_app_path_original", "")).Where(f => !Path.GetFileName(f).Equals(sequence)))
                {
                    folders[Path.GetFileName(folder)] = folder;
                }
            }

            var found = new List<IdentifiedBackbone>();
            // In single-file mode the only entry is "", and the file itself is examined; in folder
            // mode folders that do not exist are skipped.
            foreach (var folder in folders.Where(f => singleFile || Directory.Exists(f.Value)))
            {
                foreach (var file in singleFile ? new[] { applicationPath } : Directory.GetFiles(folder.Value, "*", SearchOption.AllDirectories))
                {
                    // This is the relative name matched against IndexFiles: with folder
                    // C:\app\0002, the file C:\app\0002\m1\index.xml becomes m1\index.xml. In
                    // single-file mode it is just the file name.
                    var name = singleFile ? Path.GetFileName(file) : file.Substring(folder.Value.Length).TrimStart('/', '\\');
                    // A definition applies when the profile allows it, it has an IndexFiles
                    // pattern, and Regex.IsMatch finds the pattern in the name, ignoring case; the
                    // match is anchored only if the pattern itself has anchors.
                    var definitions = ProfileData.BackboneDefinitions.Where(d => d.Value.IsAllowed && !string.IsNullOrEmpty(d.Value.IndexFiles) &&
                        System.Text.RegularExpressions.Regex.IsMatch(name, d.Value.IndexFiles, System.Text.RegularExpressions.RegexOptions.IgnoreCase)).ToDictionary(d => d.Key, d => d.Value);
                    var backbones = new List<IdentifiedBackbone>();
                    try
                    {
                        // Files with no matching definition are not parsed. Load or detection
                        // errors are logged, and the scan goes on with the next file.
                        if (definitions.Count > 0)
                        {
                            AutoDetect.FindBackbones(XmlHelper.LoadXmlFile(file, DtdProcessing.Ignore), file, definitions, ref backbones);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(handler => handler("Could not identify the backbones in {0}", file), exception);
                    }

                    // Each hit is tagged with its folder key, which is "" for the current
                    // sequence.
                    backbones.ForEach(b => b.Sequence = folder.Key);
                    found.AddRange(backbones);
                }
            }

            var others = found.Where(b => b.Sequence.Length > 0).ToList();
            RuntimeData.Set(Def.R_BACKBONES_FOUND, found.Count > 0 ? found : null);
            RuntimeData.Set(Def.R_BACKBONES_FOUND_CURRENT_SEQUENCE, string.Join(",", found.Where(b => b.Sequence.Length == 0).Select(b => b.Id).Distinct()));
            // Other sequences are split by ordinal comparison with the current name: for sequence
            // 0003, a hit in 0001 counts as previous and one in 0004 as next. Distinct drops
            // repeated pairs.
            RuntimeData.Set(Def.R_BACKBONES_FOUND_PREVIOUS_SEQUENCES, string.Join(",", others.Where(b => string.CompareOrdinal(b.Sequence, sequence) < 0).Select(b => b.Sequence + "#" + b.Id).Distinct()));
            RuntimeData.Set(Def.R_BACKBONES_FOUND_NEXT_SEQUENCES, string.Join(",", others.Where(b => string.CompareOrdinal(b.Sequence, sequence) > 0).Select(b => b.Sequence + "#" + b.Id).Distinct()));
        }

        /// <summary>
        /// Runs the whole workflow. Unless a group suspended it, the method then copies the profile
        /// to files\profile.xml in the report and saves the report; the copy needs both
        /// p_create_report and p_copy_profile_to_report, which default to true. A suspended run
        /// returns without saving the report.
        /// </summary>
        public void RunProfile()
        {
            if (LicenseData == null)
            {
                throw new Exception(I18N.L10N("i18n_license_not_loaded"));
            }

            RunValidation(false);

            if (ProfileData.IsSuspended)
            {
                return;
            }

            try
            {
                if (ProfileData.Get<bool>("p_create_report", true) && ProfileData.Get<bool>("p_copy_profile_to_report", true))
                {
                    ProfileData.SaveProfile(string.Concat(Path.Combine(RuntimeData.Reporting.GetReportPath(), "files\\profile.xml"), ""), true, true, false);
                }
            }
            catch (Exception exception)
            {
                // A failed copy is logged only for unencrypted profiles; for encrypted ones it
                // passes without a message.
                if (!ProfileData.IsEncrypted)
                {
                    Logger.Error(handler => handler("Error saving profile as {0}", "files\\profile.xml"), exception);
                }
            }

            RuntimeData.Reporting.Save();
        }

        /// <summary>
        /// Runs part of the profile. With runSelectedOnly, the item with the given GUID runs on its
        /// own; otherwise that GUID becomes p_profile_resume_at and the whole workflow runs in
        /// resuming mode. implInternalId selects an activity's debug implementation after any
        /// earlier selection has been cleared.
        /// </summary>
        public void RunSubset(bool runSelectedOnly, string guid, Dictionary<string, ActionParam> modParams = null, string implInternalId = null)
        {
            if (LicenseData == null)
            {
                throw new Exception(I18N.L10N("i18n_license_not_loaded"));
            }

            // Without alternative root paths, enforcement is switched off; with them, the value is
            // stored again with its profile variables resolved.
            if (string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
            {
                RuntimeData.Set("r_enforce_altroot", false);
            }

            if (!string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
            {
                var sParam = RuntimeData.Get<string>("r_alternative_root_paths", "");
                RuntimeData.Set("r_alternative_root_paths", ProfileData.ResolveVariables(sParam));
            }

            if (runSelectedOnly)
            {
                RuntimeData.Set("r_execution_mode", "running");
                var item = ProfileData.GetItem(guid);

                // modParams reach only items that are a loop context.
                if (!item.IsLoopContext)
                {
                    modParams = null;
                }

                if (item is WorkflowActivity)
                {
                    (item as WorkflowActivity).SetDebugImplementation("", false);
                    if (!string.IsNullOrEmpty(implInternalId))
                    {
                        (item as WorkflowActivity).SetDebugImplementation(implInternalId, true);
                    }

                    // Activities that reference RESUME run without a parent; all others are passed
                    // their parent WorkflowCompositeItem.
                    if ((item as WorkflowActivity).References.Contains("RESUME"))
                    {
                        (item as WorkflowActivity).Run(modParams);
                    }
                    else
                    {
                        (item as WorkflowActivity).Run(modParams, (item.Parent as WorkflowCompositeItem));
                    }
                }

                if (item is WorkflowGroup)
                {
                    (item as WorkflowGroup).Run(modParams);
                }

                if (item is WorkflowLoop)
                {
                    (item as WorkflowLoop).Run(modParams);
                }
            }
            else
            {
                var item = ProfileData.GetItem(guid);
                if (item is WorkflowActivity)
                {
                    (item as WorkflowActivity).SetDebugImplementation("", false);
                    // In this branch the debug implementation is set with false as the flag, while
                    // the single-item branch above passes true.
                    if (!string.IsNullOrEmpty(implInternalId))
                    {
                        (item as WorkflowActivity).SetDebugImplementation(implInternalId, false);
                    }
                }

                // Updates the resume point or creates it; a new entry is created with LicenseLevel
                // none.
                if (ProfileData.Settings.ContainsKey("p_profile_resume_at"))
                {
                    ProfileData.Settings["p_profile_resume_at"].Value = guid;
                }
                else
                {
                    ProfileData.Settings.Add("p_profile_resume_at", new ProfileSetting(LicenseLevel.none, guid));
                }

                RunValidation(false);
            }
        }

        /// <summary>
        /// With p_create_report false, a Reporting_Mockup is used and no extension is consulted.
        /// Otherwise the first exported extension whose Format metadata contains exactly this
        /// case-sensitive name is initialized and assigned. An Initialize failure is only logged,
        /// and the extension is still used. An unknown format throws with the localized message
        /// followed by the format name. WorkflowRuntimeDataExport must already have been set by
        /// SetupWorkflowProfile.
        /// </summary>
        public void InitializeReport(string reportFormat)
        {
            if (!ProfileData.Get<bool>("p_create_report", true))
            {
                WorkflowRuntimeDataExport.Reporting = new Reporting_Mockup();
                return;
            }

            bool formatSupported = false;
            foreach (var reportingExtension in CC.GetExports<IReportingExtensionWithDetails, IReportingExtensionMetadata>())
            {
                for (int i = 0; i < reportingExtension.Metadata.Format.Length; i++)
                {
                    if (reportingExtension.Metadata.Format[i].Equals(reportFormat))
                    {
                        try
                        {
                            reportingExtension.Value.Initialize();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error("Error initializing report", exception);
                        }

                        WorkflowRuntimeDataExport.Reporting = reportingExtension.Value;
                        formatSupported = true;
                    }
                }

                if (formatSupported)
                {
                    break;
                }
            }

            if (!formatSupported)
            {
                throw new Exception(I18N.L10N("i18n_invalid_report_format") + reportFormat);
            }
        }

        /// <summary>
        /// Same as RunSingleActivity.
        /// </summary>
        public ActivityResults RunSingleRule(IWorkflowActivity rule, bool isTest)
        {
            return RunSingleActivity(rule, isTest);
        }

        /// <summary>
        /// Runs one activity outside the workflow and returns its results. The report is switched
        /// to the SingleRule format, replacing the current reporting back end, and the rule is
        /// wrapped in a new WorkflowActivity bound to the current stores, with IsTest set. Any
        /// failure is logged with the rule's name and GUID, which are read defensively, and the
        /// method returns null instead of throwing.
        /// </summary>
        public ActivityResults RunSingleActivity(IWorkflowActivity rule, bool isTest)
        {
            if (LicenseData == null)
            {
                throw new Exception(I18N.L10N("i18n_license_not_loaded"));
            }

            try
            {
                InitializeReport("SingleRule");
                (new WorkflowActivity(rule)
                {
                    IsTest = isTest,
                    ProfileData = ProfileData,
                    RuntimeData = RuntimeData
                }).Run();
                return WorkflowRuntimeDataExport.Reporting.GetActivityResults(rule.GUID);
            }
            catch (Exception exception)
            {
                var ruleInfo = "";
                try
                {
                    ruleInfo = rule.Name + " (" + rule.GUID + ")";
                }
                catch
                {
                    // ignored
                }

                Logger.Error(handler => handler("Error executing single rule {0}", ruleInfo), exception);
                return null;
            }
        }

        /// <summary>
        /// Same as RunWorkflow(bool).
        /// </summary>
        public void RunValidation(bool isTest)
        {
            RunWorkflow(isTest);
        }

        /// <summary>
        /// Runs every root group in order and then settles the resume state. First it resets
        /// progress, logs all variables, restores the report when resuming and sets up baseline
        /// optimization. After the groups it writes the optimization cache, cleans up extensions
        /// and deletes or writes the variable snapshots. If the run set r_triggered_profile or its
        /// fallback, that profile is then loaded and run through a recursive call.
        /// </summary>
        public void RunWorkflow(bool isTest)
        {
            if (LicenseData == null)
            {
                throw new Exception(I18N.L10N("i18n_license_not_loaded"));
            }

            // UseOfflineValidation is a static member, so this value applies to all XML loading in
            // the process until the next run sets it.
            XmlHelper.UseOfflineValidation = RuntimeData.Get<bool>("r_offline_validation", false);

            // The progress counters restart for every run.
            ProfileData.Set("p_progress_anchor_count", ProfileData.GetProgressAnchorCount());
            ProfileData.Set("p_progress_anchors_completed", 0);
            RuntimeData.Set("r_execution_mode", "running");

            if (string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
            {
                RuntimeData.Set("r_enforce_altroot", false);
            }

            // Reads without a default may throw when the key is missing; the log line then shows
            // empty values.
            var app = "";
            try
            {
                app = RuntimeData.Get<string>("r_app_path");
            }
            catch
            {
                // ignored
            }

            var seq = "";
            try
            {
                seq = RuntimeData.Get<string>("r_app_sequence");
            }
            catch
            {
                // ignored
            }

            Logger.Info(handler => handler("Start execution (EngineContainer) {0}/{1}", app, seq));
            
            // Secrets are masked unless include_secrets_in_log is true. The prefixes come from
            // secret_variable_prefixes split on '|', so "p_pwd|r_token" hides p_pwd_mail and
            // r_token_api.
            var secretVariablePrefixes = Misc.BoolFromString(Config.GetAppSetting<string>("include_secrets_in_log", "false")) ? new string[0] : Config.GetAppSetting<string>("secret_variable_prefixes", string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // Runtime values are logged under [R] and profile values under [P]; a profile setting
            // keeps its value one level deeper.
            foreach (var setting in RuntimeData.Settings)
            {
                LogVariable("R", secretVariablePrefixes, setting.Key, setting.Value?.ToString());
            }

            foreach (var setting in ProfileData.Settings)
            {
                LogVariable("P", secretVariablePrefixes, setting.Key, setting.Value?.Value?.ToString());
            }

            ProfileData.Set("p_progress_anchors_completed", 0);

            // A non-empty resume point restores the earlier report from
            // p_profile_restore_report_from and switches the mode to resuming.
            if (!string.IsNullOrEmpty(ProfileData.Get<string>("p_profile_resume_at", "")))
            {
                RuntimeData.Reporting.RestoreReport(ProfileData.Get<string>("p_profile_restore_report_from", ""));
                RuntimeData.Reporting.AddContext("__I18N_RPT_NOTE", "");
                RuntimeData.Set("r_execution_mode", "resuming");
            }

            // Not done for profiles marked as triggers. When used, raw XML reports are kept, a
            // date-time report folder is forced and writing the cache at the end is allowed.
            if (RuntimeData.Get<bool>("r_baseline_optimization_enabled", false) && !ProfileData.Get<bool>("p_profile_is_trigger", false))
            {
                RuntimeData.Set<bool>("r_keep_raw_xml_reports", true);
                RuntimeData.Set<bool>("r_create_datetime_folder", true);
                RuntimeData.Set<bool>("r_baseline_optimization_do_not_write_cache", false);
                InitializeBaselineOptimization();
            }

            // Alternative root paths are resolved against the profile variables at run time.
            if (!string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
            {
                var sParam = RuntimeData.Get<string>("r_alternative_root_paths", "");
                RuntimeData.Set("r_alternative_root_paths", ProfileData.ResolveVariables(sParam));
            }

            ProfileData.Set("p_progress_custom", string.Empty);

            // Once an exit-point group, or a group whose next item is [End Workflow], has
            // completed, every later root group is marked Skipped instead of being run.
            bool fastForward = false;
            foreach (WorkflowGroup group in ProfileData.GetRootGroups())
            {
                if (!fastForward)
                {
                    RunValidation(group, isTest);
                }
                else
                {
                    group.Skipped = true;
                }

                // A suspension stops the loop, but the cache write and Cleanup below still run
                // before the method returns.
                if (ProfileData.IsSuspended)
                {
                    break;
                }

                if (group.IsExitPoint || group.NextItem.Equals("[End Workflow]"))
                {
                    if (group.IsCompleted)
                    {
                        fastForward = true;
                    }
                }

                // Unless the resume point already reads [End Workflow], it moves to the next root
                // group after each completed group, or after a disabled group that has a previous
                // item. NextItem values that are not root group GUIDs are ignored.
                if (!ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]"))
                {
                    if (ItemExists(group.NextItem) && group.IsCompleted)
                    {
                        ProfileData.Set("p_profile_resume_at", group.NextItem);
                    }

                    if (ItemExists(group.NextItem) && !group.IsEnabled && !string.IsNullOrEmpty(group.PreviousItem))
                    {
                        ProfileData.Set("p_profile_resume_at", group.NextItem);
                    }
                }
            }

            // Write new Cache file if changed during run
            try
            {
                // Errors while writing the cache are logged and do not stop the run.
                WriteOptimizationCache();
            }
            catch (Exception exception)
            {
                Logger.Error("Error writing optmimization cache", exception);
            }

            try
            {
                Cleanup();
            }
            catch
            {
                // ignored
            }

            // A suspended run returns here, leaving the resume point, the snapshot files and any
            // triggered profile untouched.
            if (ProfileData.IsSuspended)
            {
                return;
            }

            // When the resume point is empty and p_keep_snapshot_files_after_completion is false,
            // both snapshot files are deleted from the report folder. In every other case the
            // resume point becomes "(NOTHING LEFT)", r_is_configured_resumepoint is set and both
            // stores are written there. In both cases the setting is removed afterwards.
            if (ProfileData.Settings.ContainsKey("p_profile_resume_at"))
            {
                if (string.IsNullOrEmpty((string) ProfileData.Settings["p_profile_resume_at"].Value) && !ProfileData.Get<bool>("p_keep_snapshot_files_after_completion", false))
                {
                    if (!string.IsNullOrEmpty(RuntimeData.Reporting.GetReportPath()))
                    {
                        try
                        {
                            File.Delete(Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
                        }
                        catch
                        {
                            // ignored
                        }

                        try
                        {
                            File.Delete(Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    ProfileData.Set("p_profile_restore_report_from", "");
                }
                else
                {
                    ProfileData.Settings["p_profile_resume_at"].Value = "(NOTHING LEFT)";
                    RuntimeData.Set<bool>("r_is_configured_resumepoint", true);
                    ProfileData.Set("p_profile_restore_report_from", "");
                    RuntimeData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
                    ProfileData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));
                }

                ProfileData.Settings.Remove("p_profile_resume_at");
            }
            else
            {
                // Without any resume point the snapshot files are deleted, and deletion errors are
                // ignored.
                if (!string.IsNullOrEmpty(RuntimeData.Reporting.GetReportPath()))
                {
                    try
                    {
                        File.Delete(Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        File.Delete(Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));
                    }
                    catch
                    {
                        // ignored
                    }
                }

                ProfileData.Set("p_profile_restore_report_from", "");
            }

            // r_triggered_profile_fallback is used when the main name is empty; a true
            // r_triggered_profile_wait_before_switch skips the switch here.
            var triggeredProfile = RuntimeData.Get<string>("r_triggered_profile", "");
            var triggeredProfileDesc = RuntimeData.Get<string>("r_triggered_profile_desc", "");
            if (string.IsNullOrEmpty(triggeredProfile))
            {
                triggeredProfile = RuntimeData.Get<string>("r_triggered_profile_fallback", "");
            }

            if (!string.IsNullOrEmpty(triggeredProfile) && !RuntimeData.Get<bool>("r_triggered_profile_wait_before_switch", false))
            {
                Logger.Info(handler => handler("Triggered: {0} / {1}", triggeredProfileDesc, triggeredProfile));
                try
                {
                    RuntimeData.ProgressMain.Invoke("Triggered", 0, triggeredProfile, triggeredProfileDesc);
                }
                catch
                {
                    // ignored
                }

                // The finished report folder is deleted only when date-time folders are in use and
                // the folder is either empty or r_bool_keep_trigger_reports is false.
                try
                {
                    if (!string.IsNullOrEmpty(RuntimeData.Reporting.GetReportPath()))
                    {
                        if (Directory.GetFiles(RuntimeData.Reporting.GetReportPath(), "*.*", SearchOption.AllDirectories).Length == 0 || !RuntimeData.Get<bool>("r_bool_keep_trigger_reports", false))
                        {
                            if (RuntimeData.Get<bool>("r_create_datetime_folder", false))
                            {
                                try
                                {
                                    Directory.Delete(RuntimeData.Reporting.GetReportPath(), true);
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Error deleting trigger reports.", exception);
                }

                // A fresh composition and an empty initialized-extension list prepare the
                // container for the next profile. Report settings that differ from their defaults
                // are saved first so that the triggered profile inherits them.
                Compose();
                ResetExtensions();
                var profileVariablesToRetain = new Dictionary<string, object>();
                SaveProfileVariablesFromTriggeringProfile(profileVariablesToRetain);
                try
                {
                    SetupValidationProfile(triggeredProfile, I18N.DefaultCulture);
                }
                catch (Exception ex)
                {
                    var licenseEx = ex as ProfileNotLicensedException;
                    var haveLoaded = false;
                    // If a licensing error hits a profile whose path contains _Extended, in any
                    // case, the same path without it is tried; C:\p\Check_Extended.xml becomes
                    // C:\p\Check.xml and is used if that file exists. Any other failure, or a
                    // failing fallback, ends the process with
                    // ExitCode.TriggeredProfileCannotBeLoaded.
                    if (licenseEx != null && triggeredProfile.IndexOf("_Extended", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // try regular profile...
                        var regularProfile = triggeredProfile.Replace("_Extended", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                        try
                        {
                            if (File.Exists(regularProfile))
                            {
                                Logger.DebugFormat("Extended profile was not licensed (Reason: '{0}'). Trying to load non-extended profile from '{1}'.", licenseEx.Reason, regularProfile);
                                SetupWorkflowProfile(regularProfile, I18N.DefaultCulture);
                                triggeredProfile = regularProfile;
                                haveLoaded = true;

                                Logger.Info(handler => handler("Triggered: {0}", triggeredProfile));
                                try
                                {
                                    RuntimeData.ProgressMain.Invoke("Triggered", 0, triggeredProfile, triggeredProfileDesc);
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorFormat("Unable to load triggered profile '{0}' or the fallback profile from '{1}'.", e, triggeredProfile, regularProfile);
                            Environment.Exit(Globals.Def.ExitCode.TriggeredProfileCannotBeLoaded);
                        }
                    }
                    if (!haveLoaded)
                    {
                        Logger.ErrorFormat("Unable to load triggered profile '{0}'.", ex, triggeredProfile);
                        Environment.Exit(Globals.Def.ExitCode.TriggeredProfileCannotBeLoaded);
                    }
                }
                // r_report_path goes back to the value saved by SetupApplication, overwriting any
                // value set during the finished run.
                RuntimeData.Set("r_report_path", RuntimeData.Get<string>("r_report_path_org", ""));
                RuntimeData.Set("r_app_format", ProfileData.Format);
                RestoreProfileVariablesForTriggeredProfile(profileVariablesToRetain);

                // Alternative root paths are dropped unless the license has the distributed
                // sequences feature.
                if (!Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_distributed_sequences")))
                {
                    RuntimeData.Set("r_alternative_root_paths", "");
                }

                InitializeReport(RuntimeData.Get<string>("r_report_format"));
                // The trigger names are cleared before the recursive run, so the nested call
                // switches again only if the new profile sets them.
                RuntimeData.Set("r_triggered_profile", "");
                RuntimeData.Set("r_triggered_profile_fallback", "");
                RunValidation(isTest);
                try
                {
                    Cleanup();
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Keys starting with "[" are not logged. A value is cut to its first 400 characters before
        /// line breaks are removed and it is trimmed, so a 1000-character value logs at most 400. A
        /// matching secret prefix replaces the value with HIDDEN SECRET, and null or empty values
        /// are logged as empty.
        /// </summary>
        private static void LogVariable(string typePrefix, IEnumerable<string> secretVariablePrefixes, string key, string value)
        {
            if (key.StartsWith("["))
            {
                return;
            }

            if (!string.IsNullOrEmpty(value))
            {
                value = value.Substring(0, Math.Min(400, value.Length));
                value = value.Replace(Environment.NewLine, "").Trim();

                if (secretVariablePrefixes.Any(key.StartsWith))
                {
                    value = "HIDDEN SECRET";
                }
            }
            else
            {
                value = string.Empty;
            }

            Logger.Info(handler => handler("[{0}] {1}: {2}", typePrefix, key, value));
        }

        /// <summary>
        /// Needs the baseline or web panel license feature, a usable cache from
        /// FindBaselineCacheFile and an unencrypted profile whose name plus version equal those of
        /// the profile.xml beside the cache; name Check and version 2.1 give Check2.1. The main XML
        /// report must also exist one folder above the cache. Any failed condition or exception
        /// sets r_baseline_optimization_enabled to false. With no cache file and an unencrypted
        /// profile, the flag stays as it was.
        /// </summary>
        public void InitializeBaselineOptimization()
        {
            Logger.Info("Initializing Baseline Optimization ...");
            if (!Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_baseline_optimization")) && !Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_webpanel")))
            {
                Logger.Error("Baseline Optimization is not licensed!");
                RuntimeData.Set("r_baseline_optimization_enabled", false);
                return;
            }

            var cacheFile = FindBaselineCacheFile();
            try
            {
                if (!string.IsNullOrEmpty(cacheFile) && !ProfileData.IsEncrypted)
                {
                    RuntimeData.Set("r_baseline_optimization_previous_cache_path", Path.GetDirectoryName(cacheFile));

                    // The current profile is written to files\profileDejaVu.xml and read back, so
                    // its name and version are taken from the saved form, just like the previous
                    // profile.
                    var profileDejaVu = Path.Combine(RuntimeData.Reporting.GetReportPath(), "files\\profileDejaVu.xml");
                    var profilePrevious = Path.Combine(Path.GetDirectoryName(cacheFile), "profile.xml");

                    ProfileData.SaveProfile(profileDejaVu, true, true, false);

                    var profileDejaVuDoc = new XmlDocument();
                    profileDejaVuDoc.Load(profileDejaVu);
                    var profileName = profileDejaVuDoc.SelectSingleNode("profile/@name").Value + profileDejaVuDoc.SelectSingleNode("profile/@version").Value;

                    profileDejaVuDoc.Load(profilePrevious);
                    var previousProfileName = profileDejaVuDoc.SelectSingleNode("profile/@name").Value;
                    previousProfileName = previousProfileName + profileDejaVuDoc.SelectSingleNode("profile/@version").Value;

                    if (!profileName.Equals(previousProfileName))
                    {
                        RuntimeData.Set("r_baseline_optimization_enabled", false);
                        Logger.Error("Baseline optimization has been disabled because the current profile differs from the baseline profile!");
                    }
                    else if (!File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(cacheFile)).FullName, RuntimeData.Reporting.GetMainXmlReportFileName())))
                    {
                        RuntimeData.Set("r_baseline_optimization_enabled", false);
                        Logger.Error("Baseline optimization has been disabled because the previous validation did not create any xml reports!");
                    }
                    else
                    {
                        Logger.Info(handler => handler("Baseline cache file that will be used: {0}", cacheFile));
                    }
                }
                else if (ProfileData.IsEncrypted)
                {
                    RuntimeData.Set("r_baseline_optimization_enabled", false);
                    Logger.Error("Baseline optimization has been disabled because the profile is encrypted!");
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Baseline optimization initialization error!", exception);
                RuntimeData.Set("r_baseline_optimization_enabled", false);
            }
        }

        /// <summary>
        /// Finds the newest earlier optimization.cache under the parent of r_report_path, ignoring
        /// files inside the current report path (case-insensitive prefix). A candidate counts only
        /// if the folder above its own holds the main XML report and the same name with .html.
        /// Times are compared as sortable "s" strings, so text order equals time order, and on
        /// equal seconds the first one found stays. The chosen cache is loaded into
        /// r_baseline_optimization_previous_cache.
        /// </summary>
        public string FindBaselineCacheFile()
        {
            var parent = Directory.GetParent(RuntimeData.Get<string>("r_report_path")).FullName;
            var date = DateTime.MinValue.ToString("s");
            var file = "";

            foreach (var cand in IO.EnumerateFiles(parent, "optimization.cache", SearchOption.AllDirectories, ""))
            {
                if (!cand.ToLower().StartsWith(RuntimeData.Get<string>("r_report_path").ToLower()))
                {
                    if (File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(cand)).FullName, RuntimeData.Reporting.GetMainXmlReportFileName())))
                    {
                        if (File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(cand)).FullName, RuntimeData.Reporting.GetMainXmlReportFileName().Replace(".xml", ".html"))))
                        {
                            // file date is after var date ?
                            var candDate = new FileInfo(cand).LastWriteTime.ToString("s");
                            if (candDate.CompareTo(date) > 0)
                            {
                                file = cand;
                                date = candDate;
                            }
                        }
                    }
                }
            }

            // No cache file found
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }

            // Cache file is too old
            var maxCacheAge = -1;
            // A value that is not a number, or -1, means no age limit; 24 rejects a cache last
            // written more than 24 hours ago.
            if (!int.TryParse(RuntimeData.Get<string>("r_baseline_optimization_cache_max_age_in_hours", "-1"), out maxCacheAge))
            {
                maxCacheAge = -1;
            }

            if (maxCacheAge != -1)
            {
                // fileDate is parsed back from the sortable string of LastWriteTime, so it is
                // local time like DateTime.Now.
                var earliestValidDate = DateTime.Now.AddHours(-maxCacheAge);
                var fileDate = DateTime.Parse(date);
                if (earliestValidDate > fileDate)
                {
                    return null;
                }
            }

            var doc = new XmlDocument();
            doc.Load(file);
            RuntimeData.Set("r_baseline_optimization_previous_cache", doc);

            return file;
        }

        /// <summary>
        /// Saves the cache document built during the run, if there is one, as
        /// Files\optimization.cache under r_report_path, which is where FindBaselineCacheFile looks
        /// in later runs. Skipped while r_baseline_optimization_do_not_write_cache is true.
        /// </summary>
        private void WriteOptimizationCache()
        {
            if (RuntimeData.Get("r_baseline_optimization_do_not_write_cache", false))
            {
                return;
            }

            var doc = RuntimeData.Get<XmlDocument>("r_baseline_optimization_cache", null);
            doc?.Save(Path.Combine(RuntimeData.Get<string>("r_report_path"), "Files\\optimization.cache"));
        }

        /// <summary>
        /// Same as RunWorkflow(WorkflowItem, bool).
        /// </summary>
        public void RunValidation(WorkflowItem item, bool isTest)
        {
            RunWorkflow(item, isTest);
        }

        /// <summary>
        /// Sets IsTest and runs the first matching type among activity, loop and group; any other
        /// item type does nothing. A missing license throws an exception without a message.
        /// </summary>
        public void RunWorkflow(WorkflowItem item, bool isTest)
        {
            if (LicenseData == null)
            {
                throw new Exception();
            }

            item.IsTest = isTest;
            if (item is WorkflowActivity)
            {
                (item as WorkflowActivity).Run();
            }
            else if (item is WorkflowLoop)
            {
                (item as WorkflowLoop).Run();
            }
            else if (item is WorkflowGroup)
            {
                (item as WorkflowGroup).Run();
            }
        }

        /// <summary>
        /// The first occurrence of an id is kept as Category/Subject/Check, and each later one adds
        /// a message such as "X at A/B/C is already given at D/E/F". An empty array means no
        /// duplicates. Reads the arrays filled by Compose, so Initialize must have run.
        /// </summary>
        public string[] VerifyExtensions()
        {
            var returner = new Dictionary<string, string>();
            var messages = new List<string>();
            foreach (var extension in WorkflowExtensionTypes)
            {
                for (var i = 0; i < extension.Metadata.Id.Length; i++)
                {
                    if (!returner.ContainsKey(extension.Metadata.Id[i]))
                    {
                        returner.Add(extension.Metadata.Id[i], extension.Metadata.Category[i] + "/" + extension.Metadata.Subject[i] + "/" + extension.Metadata.Check[i]);
                    }
                    else
                    {
                        messages.Add(extension.Metadata.Id[i] + " at " + extension.Metadata.Category[i] + "/" + extension.Metadata.Subject[i] + "/" + extension.Metadata.Check[i] + " is already given at " + returner[extension.Metadata.Id[i]]);
                    }
                }
            }

            foreach (var extension in WorkflowExtensionMethods)
            {
                for (var i = 0; i < extension.Metadata.Id.Length; i++)
                {
                    if (!returner.ContainsKey(extension.Metadata.Id[i]))
                    {
                        returner.Add(extension.Metadata.Id[i], extension.Metadata.Category[i] + "/" + extension.Metadata.Subject[i] + "/" + extension.Metadata.Check[i]);
                    }
                    else
                    {
                        messages.Add(extension.Metadata.Id[i] + " at " + extension.Metadata.Category[i] + "/" + extension.Metadata.Subject[i] + "/" + extension.Metadata.Check[i] + " is already given at " + returner[extension.Metadata.Id[i]]);
                    }
                }
            }

            return messages.ToArray();
        }

        /// <summary>
        /// True only for the GUID of a root group; nested items, null and empty strings give false.
        /// The comparison is exact and case-sensitive.
        /// </summary>
        internal bool ItemExists(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }
            foreach (WorkflowItem group in ProfileData.GetRootGroups())
            {
                if (group.GUID.Equals(guid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Static, so the results apply to the whole process. Without an assembly name it uses the
        /// same entry, calling, executing fallback as Initialize. The result of the license check
        /// is searched for substrings: mockup sets IsMockup, no_serial or override set
        /// IgnoreSerialNo, and skip_profile_validation sets SkipProfileValidation.
        /// </summary>
        public static void CheckAuthorization(string callingAssembly = null)
        {
            if (string.IsNullOrEmpty(callingAssembly))
            {
                try
                {
                    callingAssembly = Assembly.GetEntryAssembly().FullName;
                }
                catch
                {
                    // ignored
                }

                if (string.IsNullOrEmpty(callingAssembly))
                {
                    try
                    {
                        callingAssembly = Assembly.GetCallingAssembly().FullName;
                    }
                    catch
                    {
                        // ignored
                    }
                }

                if (string.IsNullOrEmpty(callingAssembly))
                {
                    try
                    {
                        callingAssembly = Assembly.GetExecutingAssembly().FullName;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            var result = Config.CheckLicense(callingAssembly, LicenseData.GetLicenseValue("lickey_extensions"));

            LicenseData.IsMockup = result.Contains("mockup");
            IgnoreSerialNo = result.Contains("no_serial") || result.Contains("override");
            SkipProfileValidation = result.Contains("skip_profile_validation");
        }

        /// <summary>
        /// Errors from Thread.Abort are swallowed; Thread.Abort throws on .NET Core and later. The
        /// worker's own Abort is called afterwards in every case.
        /// </summary>
        public void AbortWorker()
        {
            try
            {
                WorkflowWorker.WorkerThread.Abort();
            }
            catch
            {
                // ignored
            }

            WorkflowWorker.Abort();
        }

        /// <summary>
        /// The version of the assembly that contains this class, not that of the host program.
        /// </summary>
        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Writes extensions.xml into reportLocation, with every method grouped as category,
        /// subject and check, plus localized descriptions, id, license key and parameters. It then
        /// renders the file to HTML with the extension list stylesheet under ConfigPath\Styles.
        /// Needs an activated license with the editor feature and an existing folder. A save
        /// failure is logged and the HTML step is skipped.
        /// </summary>
        public void ListExtensions(string reportLocation)
        {
            if (!LicenseData.IsActivated || !Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_editor")))
            {
                throw new Exception(I18N.L10N("i18n_professional_license_required"));
            }

            if (!Directory.Exists(reportLocation))
            {
                throw new Exception(reportLocation + I18N.L10N("i18n_does_not_exist"));
            }

            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("ev5_extensions"));
            doc.InsertBefore(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"), doc.DocumentElement);
            foreach (var extension in WorkflowExtensionTypes)
            {
                for (var i = 0; i < extension.Metadata.Id.Length; i++)
                {
                    // Category and subject elements are looked up by name and created only once,
                    // but check elements are always appended, so a repeated id produces two check
                    // entries.
                    if (doc.SelectSingleNode(string.Format("//category[@name='{0}']", extension.Metadata.Category[i])) == null)
                    {
                        doc.DocumentElement.AppendChild(XmlHelper.Child(doc, "category", "", XmlHelper.Attr(doc, "name", extension.Metadata.Category[i])));
                    }

                    var node = doc.SelectSingleNode(string.Format("//category[@name='{0}']", extension.Metadata.Category[i]));
                    if (node.SelectSingleNode(string.Format("subject[@name='{0}']", extension.Metadata.Subject[i])) == null)
                    {
                        node.AppendChild(XmlHelper.Child(doc, "subject", "", XmlHelper.Attr(doc, "name", extension.Metadata.Subject[i])));
                    }

                    var checkerNode = node.SelectSingleNode(string.Format("subject[@name='{0}']", extension.Metadata.Subject[i])).AppendChild(XmlHelper.Child(doc, "check", "", XmlHelper.Attr(doc, "name", extension.Metadata.Check[i])));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "description", I18N.L10N(string.Format("i18n_extension_{0}", extension.Metadata.Id[i]))));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "guid", extension.Metadata.Id[i]));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "lickey", extension.Metadata.LicKey[i]));
                    var paramNode = checkerNode.AppendChild(XmlHelper.Child(doc, "parameters", ""));
                    // Parameters are a comma-separated list and empty entries are skipped, so
                    // "path,,level" gives path and level, each with short and long localized texts
                    // keyed by id and parameter name.
                    foreach (var param in extension.Metadata.Parameters[i].Split(new[] { ',' }))
                    {
                        if (!string.IsNullOrEmpty(param))
                        {
                            var paraNode = paramNode.AppendChild(XmlHelper.Child(doc, "param", "", XmlHelper.Attr(doc, "name", param)));
                            paraNode.AppendChild(XmlHelper.Child(doc, "description_short", I18N.L10N(string.Format("i18n_extension_{0}_param__{1}", extension.Metadata.Id[i], param))));
                            paraNode.AppendChild(XmlHelper.Child(doc, "description_long", I18N.L10N(string.Format("i18n_extension_{0}_param_longtext__{1}", extension.Metadata.Id[i], param))));
                        }
                    }
                }
            }

            // Delegate exports are listed the same way after the class parts, into the same
            // category elements.
            foreach (var extension in WorkflowExtensionMethods)
            {
                for (var i = 0; i < extension.Metadata.Id.Length; i++)
                {
                    if (doc.SelectSingleNode(string.Format("//category[@name='{0}']", extension.Metadata.Category[i])) == null)
                    {
                        doc.DocumentElement.AppendChild(XmlHelper.Child(doc, "category", "", XmlHelper.Attr(doc, "name", extension.Metadata.Category[i])));
                    }

                    var node = doc.SelectSingleNode(string.Format("//category[@name='{0}']", extension.Metadata.Category[i]));
                    if (node.SelectSingleNode(string.Format("subject[@name='{0}']", extension.Metadata.Subject[i])) == null)
                    {
                        node.AppendChild(XmlHelper.Child(doc, "subject", "", XmlHelper.Attr(doc, "name", extension.Metadata.Subject[i])));
                    }

                    var checkerNode = node.SelectSingleNode(string.Format("subject[@name='{0}']", extension.Metadata.Subject[i])).AppendChild(XmlHelper.Child(doc, "check", "", XmlHelper.Attr(doc, "name", extension.Metadata.Check[i])));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "description", I18N.L10N(string.Format("i18n_extension_{0}", extension.Metadata.Id[i]))));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "guid", extension.Metadata.Id[i]));
                    checkerNode.AppendChild(XmlHelper.Child(doc, "lickey", extension.Metadata.LicKey[i]));

                    // parameters
                    var paramNode = checkerNode.AppendChild(XmlHelper.Child(doc, "parameters", ""));
                    foreach (var param in extension.Metadata.Parameters[i].Split(new[] { ',' }))
                    {
                        if (!string.IsNullOrEmpty(param))
                        {
                            var paraNode = paramNode.AppendChild(XmlHelper.Child(doc, "param", "", XmlHelper.Attr(doc, "name", param)));
                            paraNode.AppendChild(XmlHelper.Child(doc, "description_short", I18N.L10N(string.Format("i18n_extension_{0}_param__{1}", extension.Metadata.Id[i], param))));
                            paraNode.AppendChild(XmlHelper.Child(doc, "description_long", I18N.L10N(string.Format("i18n_extension_{0}_param_longtext__{1}", extension.Metadata.Id[i], param))));
                        }
                    }
                }
            }

            // save to harddrive
            string path = Path.Combine(reportLocation, "extensions.xml");
            try
            {
                doc.Save(path);
            }
            catch (Exception exception)
            {
                Logger.Error("Error saving extensions report", exception);
                return;
            }

            XmlHelper.TransformToHtml(doc, path, Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), "eValidator5ExtensionList.xslt"));
        }

        /// <summary>
        /// Collects the report settings that the triggering profile changed from their [DEFAULT]_
        /// companions. A p_report_title of Batch A against a default of "" is kept, while an
        /// unchanged split threshold of 3000 is not; p_report_folder_mode is always kept. Because
        /// Add is used, the dictionary must not already contain these keys.
        /// </summary>
        public void SaveProfileVariablesFromTriggeringProfile(Dictionary<string, object> profileVariablesToRetain)
        {
            var curDefault = ProfileData.Get<int>("p_report_split_threshold_[DEFAULT]_", 3000);
            var cur = ProfileData.Get<int>("p_report_split_threshold", 3000);
            if (curDefault != cur)
            {
                profileVariablesToRetain.Add("p_report_split_threshold", cur);
            }

            var curStrDefault = ProfileData.Get<string>("p_report_title_[DEFAULT]_", "");
            var curStr = ProfileData.Get<string>("p_report_title", "");
            if (!curStrDefault.Equals(curStr))
            {
                profileVariablesToRetain.Add("p_report_title", curStr);
            }

            curStrDefault = ProfileData.Get<string>("p_report_description_[DEFAULT]_", "");
            curStr = ProfileData.Get<string>("p_report_description", "");
            if (!curStrDefault.Equals(curStr))
            {
                profileVariablesToRetain.Add("p_report_description", curStr);
            }

            curStrDefault = ProfileData.Get<string>("p_report_branding_text_[DEFAULT]_", "");
            curStr = ProfileData.Get<string>("p_report_branding_text", "");
            if (!curStrDefault.Equals(curStr))
            {
                profileVariablesToRetain.Add("p_report_branding_text", curStr);
            }

            curStrDefault = ProfileData.Get<string>("p_report_stylesheet_main_[DEFAULT]_", "");
            curStr = ProfileData.Get<string>("p_report_stylesheet_main", "");
            if (!curStrDefault.Equals(curStr))
            {
                profileVariablesToRetain.Add("p_report_stylesheet_main", curStr);
            }

            curStrDefault = ProfileData.Get<string>("p_report_stylesheet_summary_[DEFAULT]_", "");
            curStr = ProfileData.Get<string>("p_report_stylesheet_summary", "");
            if (!curStrDefault.Equals(curStr))
            {
                profileVariablesToRetain.Add("p_report_stylesheet_summary", curStr);
            }

            var curBoolDefault = ProfileData.Get<bool>("p_report_show_user_[DEFAULT]_", true);
            var curBool = ProfileData.Get<bool>("p_report_show_user", true);
            if (curBoolDefault != curBool)
            {
                profileVariablesToRetain.Add("p_report_show_user", curBool);
            }

            curBoolDefault = ProfileData.Get<bool>("p_report_show_pdf_info_[DEFAULT]_", true);
            curBool = ProfileData.Get<bool>("p_report_show_pdf_info", true);
            if (curBoolDefault != curBool)
            {
                profileVariablesToRetain.Add("p_report_show_pdf_info", curBool);
            }

            curStr = ProfileData.Get<string>("p_report_folder_mode", "");
            profileVariablesToRetain.Add("p_report_folder_mode", curStr);
        }

        /// <summary>
        /// Sets each retained value on the newly loaded profile, overriding the value the profile
        /// defines itself.
        /// </summary>
        public void RestoreProfileVariablesForTriggeredProfile(Dictionary<string, object> profileVariablesToRetain)
        {
            foreach (var var in profileVariablesToRetain)
            {
                ProfileData.Set(var.Key, var.Value);
            }
        }

        /// <summary>
        /// The endpoint is the engine_listener_endpoint template, with a local default, with
        /// listenerId put in for {0}. The listener is stored as r_local_engine_listener, the key
        /// that ResetRuntimeVariables puts back after clearing the store.
        /// </summary>
        private void StartApi(string listenerId)
        {
            var endpoint = string.Format(Config.GetAppSetting("engine_listener_endpoint", "http://localhost:9300/{0}"), listenerId);
            WorkflowEngineListener = new LocalWorkflowEngineListener(this);
            RuntimeData.Set<IWorkflowEngineListener>("r_local_engine_listener", WorkflowEngineListener);
            _apiService = new WorkflowEngineApiService(endpoint, WorkflowEngineListener);
            _apiService.Start();
        }

        /// <summary>
        /// Calls cleanup delegates while holding the lock of the runtime store's container. An
        /// entry of InitializedExtensions matches an Action&lt;bool, string&gt; MethodExport when
        /// it equals the export's Category/Subject or starts with its Category and a slash, so
        /// "PDF/Links" matches every PDF export. The delegate is called with true and the entry,
        /// once for each matching metadata index, using the profile's container.
        /// </summary>
        private void Cleanup()
        {
            lock (RuntimeData.Container.ThisLock)
            {
                // Delay Cleanup if there is a testing variable set
                try
                {
                    // A positive value blocks for that many milliseconds while the lock is held,
                    // so other threads that need the lock wait too; errors reading the value are
                    // logged at debug level.
                    var delayForTesting = RuntimeData.Get("r_for_testing_only_delay_cleanup", 0);
                    if (delayForTesting > 0)
                    {
                        // log this as a warning, so it shows up in log file
                        Logger.Warn(handler => handler("Delaying cleanup for {0}ms. If you see this message and are not currently testing timeout issues, please make sure that the variable '{1}' is not set", delayForTesting, "r_for_testing_only_delay_cleanup"));
                        Thread.Sleep(delayForTesting);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Debug("Unable to handle the delay for testing.", exception);
                }

                // Zu jeder geladenen Extension ist die ID von dort nötigen Aufräumfunktionen bekannt.
                foreach (var activity in RuntimeData.Container.InitializedExtensions)
                {
                    foreach (var method in ProfileData.MyContainer.CC.GetExports<Action<bool, string>, IWorkflowExtensionMetadata>("MethodExport"))
                    {
                        for (var i = 0; i < method.Metadata.Id.Length; i++)
                        {
                            if ((method.Metadata.Category[i] + "/" + method.Metadata.Subject[i]).Equals(activity) || activity.StartsWith(method.Metadata.Category[i] + "/"))
                            {
                                method.Value(true, activity);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the container, profile and API service and sets them to null, so a second call
        /// does nothing; the static LicenseData is left alone.
        /// </summary>
        public void Dispose()
        {
            CC?.Dispose();
            CC = null;

            ProfileData?.Dispose();
            ProfileData = null;

            _apiService?.Dispose();
            _apiService = null;
        }
    }
}
