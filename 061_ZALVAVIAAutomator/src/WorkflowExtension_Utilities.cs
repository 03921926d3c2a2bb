/*
 * Provides workflow actions that unpack and build archives, compute MD5 or SHA-256 checksums of a
 * file or text, load named settings from an XML config file into workflow variables, and hold
 * named locks as open files on disk. Each action that receives an activity first picks its
 * parameter set from activity.Implementations and resolves values through the Extension helper. It
 * then reports results by writing optional success and error variables and, when report_error is
 * on, by raising findings. Initialize must run before any action because it builds that helper.
 * The two lock actions share the per-instance _fsLock and _timerRelease dictionaries: RequestLock
 * fills them, while ReleaseLock, an auto-release timer and Cleanup_Utilities close held files and
 * drop entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Security;
using System.Xml;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// A lock can only be released through the same instance that requested it, because the open
    /// lock files live in this instance's dictionaries. The other actions keep nothing between
    /// calls apart from the Extension helper.
    /// </summary>
    public class WorkflowExtension_Utilities
    {
        /// <summary>
        /// MEF fills these [Import] fields when the part is composed; Initialize hands _profileData
        /// and _runtimeData to the Extension helper.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        public static CompositionContainer _debugCC = null;

        /// <summary>
        /// Assigned in Initialize and used by every action, so an action called before Initialize
        /// throws NullReferenceException on its first line.
        /// </summary>
        private Extension Extension;

        /// <summary>
        /// Static, so a single dictionary is shared by every instance; Initialize creates it on
        /// first use and clears it on later runs instead of replacing it.
        /// </summary>
        private static Dictionary<string, int> _maxFileSize;

        // PARAMETER
        private const string P_PATH = "path";
        private const string P_FILE = "file";
        private const string P_FILTER = "filter";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CHECK_TYPE = "check_type";
        private const string P_SYNTAX = "syntax";
        private const string P_SAVE_RESULT_TO = "save_result_to";

        // Category
        private const string CATEGORY = "Tools and Utilities";

        // Subcategory
        private const string MAIL = "Mail";
        /// <summary>
        /// Subject labels for the export attributes: ZIP tags the four archive actions, and LOCK
        /// tags RequestLock, ReleaseLock and Cleanup_Utilities.
        /// </summary>
        private const string ZIP = "Compress and Extract";
        private const string LOCK = "Concurrency";

        /// <summary>
        /// Placeholder for function
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        public void XXX(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // This is the opening every action below repeats: the index selects which entry of
            // activity.Implementations supplies the action parameters, and the same index is later
            // passed to Extension.Finding.
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;
            // The trailing argument is the fallback value, here an empty string.
            string text = Extension.GetParamResolved("text", actionParams, modParams, false, "");
        }

        #region Properties
        /// <summary>
        /// The method group LogManager.GetLogger&lt;T&gt; serves as the factory, so no logger is
        /// created until the first message is written; Lazy&lt;T&gt; in its default mode builds it
        /// once even under concurrent access.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Utilities>);

        private static ILog Logger { get { return LoggerLazy.Value; } }
        #endregion

        #region Initialize
        /// <summary>
        ///Initialize Variables is called once before each run of a test or profile 
        ///after action parameter initialization to perform extension-specific initialization
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "",
            Category = CATEGORY,
            Subject = "",
            Check = "",
            Parameters = "",
            LicKey = "General"
            )]


        public void Initialize(string context = null)
        {
            // Runs once before each test or profile run. It resets the shared _maxFileSize map and
            // builds a fresh Extension from the imported profile and runtime data, so later
            // actions see the current run's data.
            if (_maxFileSize == null) _maxFileSize = new Dictionary<string, int>(); else _maxFileSize.Clear();

            Extension = new Extension(_profileData, _runtimeData);

        }
        #endregion


        #region Methods

        #region Compress and Extract

        /// <summary>
        /// Extracts a .zip, .tar, .tar.gz, .gz or .gzip file. Checks run in this order: the file
        /// exists, the destination is chosen, any existing folder is optionally removed, and the
        /// extension is validated. Only then does DoExtraction run. Any failed check records a
        /// finding and/or the error variable and then returns, leaving the success variable at
        /// "false".
        /// </summary>
        [Export("MethodExport")]        
        [WorkflowExtensionExportAttribute(
            Id = "{0A6FBE5F-7764-4959-8E09-92294F27606A}",
            Category = CATEGORY,
            Subject = ZIP,
            Check = "Extract compressed archive",
            Parameters = "file,extract_to,save_path_name_to,password,use_file_name_as_root_folder,save_success_to,report_error,save_error_to",
            LicKey = "General"
            )]
        public void ProcessCompressedArchive(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // paramIndex picks the implementation whose parameters apply; the findings below pass
            // it back so they attach to that same implementation.
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, actionParams, modParams, false);
            string extractPath = Extension.GetParamResolved("extract_to", actionParams, modParams, false, "");
            string saveExtractPathTo = Extension.GetParamResolved("save_path_name_to", actionParams, modParams, false, "").Trim();
            // When extract_to is empty, deletion is forced on, so the temp-folder target is always
            // emptied before extraction.
            bool deleteExistingFolder = Misc.BoolFromString(Extension.GetParamResolved("delete_existing_folder", actionParams, modParams, false, "false")) || string.IsNullOrEmpty(extractPath);
            // Held in encrypted form; it is decrypted only after the test-mode return, and only
            // when non-empty.
            string password = Extension.GetParamResolved("password", actionParams, modParams, false, ""); // Encrypted
            bool extractToSubfolder = Misc.BoolFromString(Extension.GetParamResolved("use_file_name_as_root_folder", actionParams, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();

            // In test mode parameters are still resolved, but no file, folder or variable is
            // touched.
            if (activity.IsTest) return;

            // Set to "false" up front so that every early return leaves a defined failure value;
            // it only becomes "true" at the very end.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            if (!string.IsNullOrEmpty(password)) password = Extension.DecryptPassword(password);

            // Check file exists
            if (!File.Exists(file))
            {
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Error in ProcessCompressedArchive (file not found): {0}", file); });

                if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file"), true, file);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_find_file") + ": " + file);

                return;
            }
            
            if (string.IsNullOrEmpty(extractPath))
            {
                // Path.Combine with a single argument returns it unchanged. For file
                // "C:\in\data.tar.gz", GetFileNameWithoutExtension removes only ".gz", so the
                // target becomes "<temp>\data.tar".
                extractPath = Path.Combine(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file)));
            }
            else
            {
                // A supplied destination must already exist; this action never creates it.
                if (!Directory.Exists(extractPath))
                {
                    if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, extractPath);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_find_folder") + ": " + extractPath);

                    Logger.Error(delegate (FormatMessageHandler handler) { handler("Error extracting archive. Destination folder not found: {0}", extractPath); });
                    return;
                }

                // With use_file_name_as_root_folder set, the archive is unpacked into a child
                // folder named after the file, for example "D:\out\report" for "report.zip".
                if (extractToSubfolder) extractPath = Path.Combine(Path.Combine(extractPath, Path.GetFileNameWithoutExtension(file)));
            }

            // Delete existing folder?
            if (Directory.Exists(extractPath) && deleteExistingFolder)
            {
                try
                {
                    // The recursive delete removes all content below the target. A locked file
                    // makes it throw, and the action then stops before extracting anything.
                    Directory.Delete(extractPath, true); // Recursive    
                }
                catch (Exception ex)
                {
                    if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: "), true, extractPath);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: ") + extractPath);

                    Logger.Error(delegate (FormatMessageHandler handler) { handler("Error deleting folder {0}", extractPath); }, ex);
                    return;
                }
            }

            // Validate file to extract
            if (!Regex.IsMatch(file.ToLower(), @"\.zip$|\.gzip$|\.tar\.gz$|\.gz$|\.tar$"))
            {
                if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_process_file"), true, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_unsupported_compression_format", "Unsupported compression format"));
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_error_unsupported_compression_format", "Unsupported compression format"));
                
                return;
            }

            // Extract
            List<string> findings = new List<string>();
            // DoExtraction does not throw; it records an extraction exception's message in
            // findings instead, so the reporting below works the same way for every format.
            DoExtraction(file, extractPath, password, ref findings);

            // Report Errors
            string error = "";
            // Findings are only reported when report_error is on; the error text is built whenever
            // save_error_to is set.
            if (reportError || !string.IsNullOrEmpty(saveErrorTo))
            {
                foreach (string finding in findings)
                {
                    if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_process_file"), true, finding);
                    if (!string.IsNullOrEmpty(saveErrorTo)) error += I18N.L10N("i18n_rpt_cannot_process_file") + ": " + finding + Environment.NewLine;
                }
            }

            // This runs whenever the error variable is named, so a clean extraction writes an
            // empty string and clears any earlier text.
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, error);

            // Save Path to path variable
            if (!string.IsNullOrEmpty(saveExtractPathTo)) Extension.SetVariable(saveExtractPathTo, extractPath);

            // Set internal Value
            Extension.SetVariable("r_extraction_folder", extractPath);

            // Return success
            if (!string.IsNullOrEmpty(saveSuccessTo) && findings.Count == 0)
                Extension.SetVariable(saveSuccessTo, "true");
        }

        /// <summary>
        /// Extract Compressed Archive
        /// </summary>
        /// <param name="file"></param>
        /// <param name="extractPath"></param>
        /// <param name="password"></param>
        private void DoExtraction(string file, string extractPath, string password, ref List<string> findings)
        {
            // Picks the extractor from the lowercased file ending. The ".tar.gz" test must come
            // before the ".gz" test, because "x.tar.gz" also ends in ".gz" and would otherwise go
            // to the plain GZip path. Only the zip branch uses the password. The first exception
            // ends extraction, and its message becomes the single entry added to findings. An
            // ending that matches none of the branches adds nothing.
            try
            {
                if (file.ToLower().EndsWith(".zip"))
                {
                    // Open file as Stream
                    FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                    ZipUnzip.UnZipStream(fs, extractPath, password, true, false);
                    fs.Close();
                    fs.Dispose();
                }
                else if (file.ToLower().EndsWith(".tar.gz"))
                {
                    ZipUnzip.ExtractTGZ(file, extractPath);
                }
                else if (file.ToLower().EndsWith(".tar"))
                {
                    ZipUnzip.ExtractTar(file, extractPath);
                }
                else if (file.ToLower().EndsWith(".gz"))
                {
                    ZipUnzip.ExtractGZipArchive(file, extractPath);
                }
                else if (file.ToLower().EndsWith(".gzip"))
                {
                    ZipUnzip.ExtractGZipArchive(file, extractPath);
                }
            }
            catch (Exception ex) { findings.Add(ex.Message); }
        }

        /// <summary>
        /// Zip-only variant with no password. Unlike ProcessCompressedArchive, it always extracts
        /// into a child folder named after the archive when extract_to is given. It also stores the
        /// folder in r_zip_extract_folder, and it leaves the error variable untouched when
        /// extraction succeeds.
        /// </summary>
        [Export("MethodExport")]        
        [WorkflowExtensionExportAttribute(
            Id = "{9B204EB1-DFC6-497A-87B6-21242ED87431}",
            Category = CATEGORY,
            Subject = ZIP,
            Check = "Process ZIP archive",
            Parameters = "file,extract_to,save_path_name_to,save_success_to,report_error,save_error_to",
            LicKey = "General"
            )]
        public void ProcessZipArchive(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, actionParams, modParams, false);
            string extractPath = Extension.GetParamResolved("extract_to", actionParams, modParams, false, "");
            string saveExtractPathTo = Extension.GetParamResolved("save_path_name_to", actionParams, modParams, false, "").Trim();
            // Again, deletion is forced on when extract_to is empty, so the temp-folder target is
            // cleared first.
            bool deleteExistingFolder = Misc.BoolFromString(Extension.GetParamResolved("delete_existing_folder", actionParams, modParams, true, "false")) || string.IsNullOrEmpty(extractPath);
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();

            if (activity.IsTest) return;

            // PARAMETERS OK -> RUN ACTION
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            // Check file exists
            if (!File.Exists(file))
            {
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Error in ProcessZipArchive (file not found): {0}", file); });

                if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file"), true, file);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_find_file") + ": " + file);

                return;
            }

            // Open Zip file
            var fs = new FileStream(file, FileMode.Open, FileAccess.Read);

            // Get save path
            if (string.IsNullOrEmpty(extractPath))
            {
                extractPath = Path.Combine(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(file)));
            }
            else
            {
                if (!Directory.Exists(extractPath))
                {
                    if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, extractPath);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_find_folder") + ": " + extractPath);

                    Logger.Error(delegate (FormatMessageHandler handler) { handler("Error extracting Zip archive. Destination folder not found: {0}", extractPath); });
                    return;
                }

                // The file-named child folder is always added here; there is no
                // use_file_name_as_root_folder switch in this variant.
                extractPath = Path.Combine(Path.Combine(extractPath, Path.GetFileNameWithoutExtension(file)));
            }

            // Delete existing folder?
            if (Directory.Exists(extractPath) && deleteExistingFolder)
            {
                try
                {
                    Directory.Delete(extractPath, true); // Recursive    
                }
                catch (Exception ex)
                {
                    if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: "), true, extractPath);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted", "Target folder is not empty and content could not be deleted: ") + extractPath);

                    Logger.Error(delegate (FormatMessageHandler handler) { handler("Error deleting folder {0}", extractPath); }, ex);
                    return;
                }
            }

            // Extract
            try
            {
                // The empty string is passed as the password, so only archives without a password
                // can be extracted here.
                ZipUnzip.UnZipStream(fs, extractPath, "", true, false);
                // Reaching this line means UnZipStream returned without throwing, which is the
                // only path that sets success to "true".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                if (reportError) Extension.Finding(activity, paramIndex, I18N.AddWrapper("i18n_rpt_cannot_process_file"), true, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
            }

            fs.Close();
            fs.Dispose();

            // Save Path to path variable
            if (!string.IsNullOrEmpty(saveExtractPathTo)) Extension.SetVariable(saveExtractPathTo, extractPath);

            // Set statics
            Extension.SetVariable("r_zip_extract_folder", extractPath);
        }

        /// <summary>
        /// Zips the files under path that match the regex filter into zip_name. A pre-pass first
        /// opens every matching file to confirm it can be read, and then the archive is rebuilt
        /// from scratch. An unreadable file does not stop the run: it is reported, the zip is still
        /// written, and the success variable stays "false".
        /// </summary>
        [Export("MethodExport")]    
        [WorkflowExtensionExportAttribute(
            Id = "{9F7943DF-0E24-46CA-887C-6F53FBA46389}",
            Category = CATEGORY,
            Subject = ZIP,
            Check = "Create ZIP archive",
            Parameters = "path,zip_name,password,filter,save_success_to,report_error,save_error_to,include_root_folder",
            LicKey = "ZIP"
            )]
        public void CompressFolderToZip(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;

            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            // The default name is "zip.zip" inside the folder being compressed.
            string zipName = Extension.GetParamResolved("zip_name", actionParams, modParams, false, Path.Combine(path, "zip.zip"));
            string password = Extension.GetParamResolved("password", actionParams, modParams, false, ""); // Encrypted
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string filter = Extension.GetParamResolved(P_FILTER, actionParams, modParams, false, ".*");
            bool includeRootFolder = Misc.BoolFromString(Extension.GetParamResolved("include_root_folder", actionParams, modParams, false, "false"));

            // An empty filter becomes ".*", which matches every path.
            if (String.IsNullOrEmpty(filter)) filter = ".*";

            // Set successVar to false
            if (!String.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            // Decrypt password (if specified)
            if (!string.IsNullOrEmpty(password)) password = Extension.DecryptPassword(password);

            // Check if path specified
            if (String.IsNullOrEmpty(path))
            {
                if (reportError) Extension.Finding(activity, paramIndex, "Error", false, "Path not specified");
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Path not specified");
                return;
            }

            // Check if Folder can be read and files included.
            FileStream fstream;
            Byte[] buf;
            bool error = false;

            try
            {
                // Enumeration covers all subfolders and returns full paths. A missing or
                // unreadable root throws, which the outer catch turns into an error and a return.
                foreach (string file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
                {
                    bool read = false;

                    // The regex is unanchored and is tested against the full path, so "\.txt$"
                    // keeps "C:\d\sub\a.txt", and a bare "log" also keeps any file under a folder
                    // whose name contains "log".
                    if (Regex.IsMatch(file, filter))
                    {
                        int tryRead = 0;
                        // A file is tried up to 500 times with a 100 ms pause after each failure,
                        // so one locked file can hold this loop for roughly 50 seconds.
                        while (!read && tryRead < 500)
                        {
                            try
                            {
                                // Reading the first ten bytes shows the file can be opened for
                                // reading; the bytes themselves are discarded.
                                fstream = File.OpenRead(file);
                                buf = new byte[10];
                                fstream.Read(buf, 0, buf.Length);
                                read = true;
                                fstream.Close();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex.Message, ex);
                                Thread.Sleep(100);
                                tryRead++;
                            }
                        }

                        // Error accessing file
                        if (!read)
                        {
                            // The error variable is overwritten for each failing file, so after
                            // the loop it names only the last one.
                            if (reportError) Extension.Finding(activity, paramIndex, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_file", "Error accessing ") + file);
                            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_error_accessing_file", "Error accessing ") + file);

                            error = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch handles enumeration failures such as a missing path. Per-file read
                // failures are caught in the inner loop.
                if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
                return;
            }

            // Delete existing file
            try { File.Delete(Path.Combine(zipName)); } catch { }

            // Create directory if it does not exist
            if (!Directory.Exists(Path.GetDirectoryName(zipName)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(zipName));
                }
                catch (Exception ex)
                {
                    if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
                    return;
                }
            }


            try
            {
                // ZipFiles reports failure through a returned message rather than an exception.
                // The last argument is the inverse of include_root_folder.
                string zipErrorMsg = ZipUnzip.ZipFiles(path, zipName, password, filter, !includeRootFolder);

                if (!String.IsNullOrEmpty(zipErrorMsg))
                {
                    // Turning the returned message into an exception routes it through the same
                    // logging and reporting catch as a thrown error.
                    throw new Exception(zipErrorMsg);
                }

                // success reported if no file is canceled
                if (!string.IsNullOrEmpty(saveSuccessTo) && !error)
                    Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                Logger.Error("Error compressing files", ex);
                if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
            }
        }



        /// <summary>
        /// Tar.gz counterpart of CompressFolderToZip, with no password. Its readability pre-pass
        /// opens every file under path, not only those that match the filter. Failures come back
        /// from CreateTarGZ as exceptions rather than as a message.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{3E1FE452-B92B-4F72-86AF-151135F92E02}",
            Category = CATEGORY,
            Subject = ZIP,
            Check = "Create TAR.GZ archive",
            Parameters = "path,archive_name,filter,save_success_to,report_error,save_error_to,include_root_folder",
            LicKey = "ZIP"
            )]
        public void CompressFolderToTarGZ(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;

            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            // The default archive is "archive.tar.gz" inside the source folder.
            string zipName = Extension.GetParamResolved("archive_name", actionParams, modParams, false, Path.Combine(path, "archive.tar.gz"));
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            bool includeRootFolder = Misc.BoolFromString(Extension.GetParamResolved("include_root_folder", actionParams, modParams, false, "false"));
            string filter = Extension.GetParamResolved(P_FILTER, actionParams, modParams, false, ".*");

            if (String.IsNullOrEmpty(filter)) filter = ".*";

            // Set successVar to false
            if (!String.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            // Check if Folder can be read and files included.
            FileStream fstream;
            Byte[] buf;
            bool error = false;

            try
            {
                // Because no filter is applied here, a locked file that the filter would exclude
                // still sets the error flag and blocks success.
                foreach (string file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
                {
                    bool read = false;
                    int tryRead = 0;

                    while (!read && tryRead < 500)
                    {
                        try
                        {
                            fstream = File.OpenRead(file);
                            buf = new byte[10];
                            fstream.Read(buf, 0, buf.Length);
                            read = true;
                            fstream.Close();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex.Message, ex);
                            Thread.Sleep(100);
                            tryRead++;
                        }
                    }

                    // Error accessing file
                    if (!read)
                    {
                        if (reportError) Extension.Finding(activity, paramIndex, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_file", "Error accessing ") + file);
                        if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, I18N.L10NEx("i18n_txt_rpt_error_accessing_file", "Error accessing ") + file);

                        error = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
                return;
            }

            // Delete existing file
            try { File.Delete(Path.Combine(zipName)); } catch { }

            // Create directory if it does not exist
            if (!Directory.Exists(Path.GetDirectoryName(zipName)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(zipName));
                }
                catch (Exception ex)
                {
                    if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
                    return;
                }
            }

            try
            {
                // The archive name comes first and the source folder second, the opposite order to
                // ZipFiles; the last argument again inverts include_root_folder.
                ZipUnzip.CreateTarGZ(zipName, path, filter, !includeRootFolder);

                // success reported if no file is canceled
                if (!string.IsNullOrEmpty(saveSuccessTo) && !error)
                    Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception ex)
            {
                Logger.Error("Error compressing files", ex);
                if (reportError) Extension.Finding(activity, paramIndex, "Error", false, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
            }
        }
        #endregion

        #region Internal Tests

        /// <summary>
        /// Checks that the stored password can be decrypted. An unchanged result is treated as a
        /// decryption failure and raises a finding; nothing is raised on success.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{01FE5814-2543-4F14-8F4F-A18EA4F33756}",
            Category = CATEGORY,
            Subject = "Internal Tests",
            Check = "Decryption Test",
            Parameters = "password",
            LicKey = "General"
            )]
        public void DecryptionTest(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;
            string password = Extension.GetParamResolved("password", actionParams, modParams, false, ""); // Encrypted

            if (activity.IsTest) return;

            // This action relies on DecryptPassword returning its input unchanged when it cannot
            // decrypt, which is the comparison made next.
            string decryptedPassword = Extension.DecryptPassword(password);

            // No change of password.. failed to decrypt
            if (decryptedPassword.Equals(password)) Extension.Finding(activity, paramIndex, "", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_decrypting_password", "Error decrypting password!"));
        }
        #endregion

        #region Checksums

        /// <summary>
        /// Hashes either a string or a file and stores the result in save_checksum_to. A non-empty
        /// source_string wins over source_file. The algorithm is SHA-256 for "sha-256" or "sha256"
        /// in any case and MD5 for everything else.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{3A4DF182-12D8-4091-8CF9-E01F92EAD455}",
            Category = CATEGORY,
            Subject = "Checksums",
            Check = "Calculate Checksum", 
            Parameters = "source_file,source_string,algorithm,save_checksum_to,report_error,save_error_to",
            LicKey = "General"
            )]
        public void CalculateChecksum(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;
            string file = Extension.GetParamResolved("source_file", actionParams, modParams, false, "");
            string text = Extension.GetParamResolved("source_string", actionParams, modParams, false, "");
            string algorithm = Extension.GetParamResolved("algorithm", actionParams, modParams, false, "md5");
            // An explicitly empty algorithm falls back to md5, the same as an absent one.
            if (String.IsNullOrEmpty(algorithm)) algorithm = "md5";
            string saveChecksumTo = Extension.GetParamResolved("save_checksum_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            HashAlgorithm algorithmToUse;

            // Only the two spellings are recognised, so "SHA256" selects SHA-256 while "sha1" or
            // "sha-512" quietly fall through to MD5.
            if (algorithm.Equals("sha-256", StringComparison.InvariantCultureIgnoreCase) || algorithm.Equals("sha256", StringComparison.InvariantCultureIgnoreCase))
            {
                algorithmToUse = new SHA256CryptoServiceProvider();
            }
            else
            {
                algorithmToUse = new MD5CryptoServiceProvider();
            }

            // A missing file is an error only when a file was named. With no file and no string,
            // the code below leaves hash empty and stores "".
            if (!string.IsNullOrEmpty(file))
            {
                // Check existence of file
                if (!File.Exists(file))
                {
                    if (reportError) Extension.Finding(activity, paramIndex, "Error", false, file + I18N.AddWrapper("i18n_does_not_exist"));
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "File not found: " + file);
                    return;
                }
            }
            

            string toReport = "";
            try
            {
                string hash = "";
                // The raw value from GetParam decides which source is used, while the resolved
                // text is what gets hashed.
                if (!string.IsNullOrEmpty(Extension.GetParam("source_string", actionParams, modParams, "")))
                {
                    toReport = text;
                    hash = Misc.GetHashFromString(text, algorithmToUse);
                }
                else if (File.Exists(file))
                {
                    toReport = file;
                    hash = Misc.GetHashFromFile(file, algorithmToUse);
                }
                    
                // The checksum is stored in whatever form Misc returns it; when the variable name
                // is empty, the computed hash is discarded.
                if (!string.IsNullOrEmpty(saveChecksumTo)) Extension.SetVariable(saveChecksumTo, hash);

            }
            catch (Exception ex)
            {
                if (reportError) Extension.Finding(activity, paramIndex, toReport, false, ex.Message);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, ex.Message);
            }
        }

        #endregion

        #region Config Files

        /// <summary>
        /// Copies every &lt;setting name="..."&gt; element from an XML file into a workflow
        /// variable of that name, skipping ignored names. It then reports required names that never
        /// appeared and, when configured, settings with empty values. Success starts as "true" and
        /// is set to "false" by any error path.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{65C76FA3-DDD4-42B8-B064-24F73D103A39}",
            Category = CATEGORY,
            Subject = "Profile Config",
            Check = "Read Profile Config File",
            Parameters = "config_file,variables_required,variables_ignored,save_success_to,report_error,save_error_to,report_empty_as_error",
            LicKey = "General"
            )]
        public void ReadProfileConfig(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;
            string configFile = Extension.GetParamResolved("config_file", actionParams, modParams, false, "");
            string requiredVariables = Extension.GetParamResolved("variables_required", actionParams, modParams, false, "");
            // The fallback is "md5", so when variables_ignored is absent a setting named "md5" is
            // skipped.
            string ignoredVariables = Extension.GetParamResolved("variables_ignored", actionParams, modParams, false, "md5");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string reportEmptyAsError = Extension.GetParamResolved("report_empty_as_error", actionParams, modParams, false, "false");

            // The output variables are reset before any check, so a clean run ends with an empty
            // error and success "true".
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            // An empty config_file skips the existence check; doc.Load then throws on the empty
            // path, and the catch reports a config read error.
            if (!string.IsNullOrEmpty(configFile))
            {
                if (!File.Exists(configFile))
                {
                    Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, configFile + I18N.AddWrapper("i18n_does_not_exist"), null);
                    return;
                }
            }
            

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the XmlDocument does not fetch external DTDs or entities while
                // loading.
                doc.XmlResolver = null;
                doc.Load(configFile);

                List<string> _ignoredVariables = new List<string>();
                // The lists are split on commas without trimming, so "a, b" produces " b", which
                // will not match a setting named "b".
                _ignoredVariables.AddRange(ignoredVariables.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                List<string> _requiredVariables = new List<string>();
                _requiredVariables.AddRange(requiredVariables.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                List<string> _emptyVariables = new List<string>();

                // "//setting[@name]" finds setting elements at any depth that have a name
                // attribute, in document order.
                foreach (XmlNode node in doc.SelectNodes("//setting[@name]"))
                {
                    // A duplicated name sets the variable again, so the last occurrence's text
                    // wins.
                    var variable = node.Attributes["name"].Value;

                    // IGNORE
                    if (!_ignoredVariables.Contains(variable))
                    {
                        // EMPTY?
                        if (string.IsNullOrEmpty(node.InnerText))
                        {
                            // A true report_empty_as_error flags every empty setting; the value
                            // "required" flags only empty settings that are also required. An
                            // empty setting still counts as present for the required check that
                            // follows.
                            if (Misc.BoolFromString(reportEmptyAsError)) _emptyVariables.Add(variable);
                            else if (reportEmptyAsError.Equals("required", StringComparison.InvariantCultureIgnoreCase) && _requiredVariables.Contains(variable)) _emptyVariables.Add(variable);
                        }


                        // REMOVE AS REQUIRED
                        if (_requiredVariables.Contains(variable)) _requiredVariables.Remove(variable);

                        // SET VARIABLE
                        Extension.SetVariable(variable, node.InnerText);
                    }
                }

                string err = "";

                // Whatever is left in _requiredVariables never appeared in the file. An ignored
                // name is never removed from the list, so a name that is both required and ignored
                // always lands here.
                if (_requiredVariables.Count > 0)
                {
                    if (reportError) foreach (var var in _requiredVariables) Extension.Finding(activity, paramIndex, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_variables", "Missing Variables"), false, var);
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");
                    // For example, variables_required "a,b" with only a present in the file gives
                    // "Missing variables: b".
                    err = "Missing variables: " + string.Join(", ", _requiredVariables);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, err);
                }

                if (_emptyVariables.Count > 0)
                {
                    if (reportError) foreach (var var in _emptyVariables) Extension.Finding(activity, paramIndex, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_empty_variables", "Empty Variables"), false, var);
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");
                    // Both messages are joined with "|", for example "Missing variables: b|Empty
                    // variables: c".
                    err += (!string.IsNullOrEmpty(err) ? "|" : "") + "Empty variables: " + string.Join(", ", _emptyVariables);
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, err);
                }

                
            }
            catch (Exception ex)
            {
                // Load and parse errors end here, after any variables already copied before the
                // exception have been set.
                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_loading_config_file", "Error reading config file "), ex);
            }
        }
        #endregion

        #region Concurrency
        /// <summary>
        /// Maps each lock name to the open FileStream that holds its lock file. A null value is a
        /// placeholder left while RequestLock is still retrying.
        /// </summary>
        private Dictionary<string, FileStream> _fsLock;
        /// <summary>
        /// One-shot System.Threading.Timer per lock name, present only when timeout_auto_release
        /// was given.
        /// </summary>
        private Dictionary<string, Timer> _timerRelease;

        /// <summary>
        /// A lock is a file named lock_name in lock_path, opened for read/write with
        /// FileShare.Read. While this handle is open, other attempts to open the file with write
        /// access fail, and that failure is the "lock in use" signal. The call blocks in 500 ms
        /// steps until it gets the lock or until timeout_wait seconds pass.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{13D7D8C0-2049-4C22-AA45-80ED4E71633E}",
            Category = CATEGORY,
            Subject = LOCK,
            Check = "Request Lock",
            Parameters = "save_success_to,report_error,save_error_to,lock_name,lock_path,timeout_wait,timeout_auto_release,progress_text,create_lock_folder",
            LicKey = "General"
            )]
        public void RequestLock(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string lockPath = Extension.GetParamResolved("lock_path", actionParams, modParams, false, "").Trim();
            bool createLockFolder = Misc.BoolFromString(Extension.GetParamResolved("create_lock_folder", actionParams, modParams, false, "false"));
            string lockName = Extension.GetParamResolved("lock_name", actionParams, modParams, false, "").Trim();
            string timeoutWait = Extension.GetParamResolved("timeout_wait", actionParams, modParams, false, "").Trim();
            string timeoutAutoRelease = Extension.GetParamResolved("timeout_auto_release", actionParams, modParams, false, "").Trim();
            string progressText = Extension.GetParamResolved("progress_text", actionParams, modParams, false, "").Trim();

            // Reset output vars
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");
            // Success starts as "true"; HandleError on a failure path is what turns it off.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            // Other Vars
            bool lockSet = false;
            // The start time is taken once, before folder work, so the time spent preparing the
            // folder counts toward timeout_wait.
            DateTime now = DateTime.Now;

            // The progress text is tagged with r_job_id; ReleaseLock clears it again.
            if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));
            // Lock Path
            if (string.IsNullOrEmpty(lockPath))
            {
                // The default lock folder is "<ConfigPath>\Repositories\Lock" and is created right
                // away; CreateDirectory does nothing when the folder already exists.
                lockPath = Path.Combine(Config.ConfigPath, "Repositories", "Lock");

                try
                {
                    Directory.CreateDirectory(lockPath);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Error creating lock path", ex);
                    return;
                }
            }

            // Lock Name
            if (string.IsNullOrEmpty(lockName))
            {
                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Missing lock name", null);
                return;
            }


            // A custom lock folder is created only when create_lock_folder is set. Otherwise a
            // missing folder makes every File.Open fail and keeps the wait loop retrying.
            if (!Directory.Exists(lockPath) && createLockFolder)
            {
                try
                {
                    Directory.CreateDirectory(lockPath);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Error creating lock path", ex);
                    return;
                }
            }

            // The dictionary is created lazily, so ReleaseLock and Cleanup_Utilities must cope
            // with it being null, and they do.
            if (_fsLock == null) _fsLock = new Dictionary<string, FileStream>();

            // Check if the lock already exists in this execution
            // Exit if already exists
            if (!_fsLock.ContainsKey(lockName))
            {
                // Without timeout_wait this loop has no exit other than getting the lock.
                while (!lockSet)
                {
                    try
                    {
                        if (_timerRelease == null) _timerRelease = new Dictionary<string, Timer>();

                        // The key is added before the open, so when the open throws a null entry
                        // stays behind while retrying; it is removed when the wait times out.
                        if (!_fsLock.ContainsKey(lockName)) _fsLock.Add(lockName, null);

                        // OpenOrCreate creates the lock file when needed; the handle stays open
                        // after this method returns, and keeping it open is what holds the lock.
                        _fsLock[lockName] = File.Open(Path.Combine(lockPath, lockName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                        // GetBytes does not add the UTF-8 byte-order mark. The job id, or "?" when
                        // none is set, is written at the start of the file so a waiting process
                        // can see who holds it.
                        byte[] buf = new UTF8Encoding(true).GetBytes(Extension.GetVariable("r_job_id", "?"));
                        _fsLock[lockName].Write(buf, 0, buf.Length);
                        _fsLock[lockName].Flush();
                        // From here on the lock is held; no further retry happens even if the
                        // timer setup below fails.
                        lockSet = true;

                        // SUCCESS
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

                        // ADD Timer to auto release
                        if (!string.IsNullOrEmpty(timeoutAutoRelease))
                        {
                            if (!_timerRelease.ContainsKey(lockName)) _timerRelease.Add(lockName, null);

                            // The delay is seconds times 1000 with an infinite period, so the
                            // timer fires once: "30" releases the lock after 30 000 ms. The
                            // callback runs on a thread-pool thread, closes the file, drops the
                            // _fsLock entry and deletes the file, but leaves the timer in
                            // _timerRelease.
                            _timerRelease[lockName] = new Timer(delegate (object o)
                            { // Auto close file to release lock
                                try
                                {
                                    _fsLock[lockName].Close();
                                    _fsLock.Remove(lockName);
                                    File.Delete(Path.Combine(lockPath, lockName));
                                }
                                catch { }
                            }, null, Convert.ToInt32(timeoutAutoRelease) * 1000, Timeout.Infinite);
                        }

                    }
                    catch (Exception ex)
                    { // LOCK Still in use
                        // Any exception from opening or writing is treated as the lock being held
                        // elsewhere; the loop pauses 500 ms before trying again.
                        Thread.Sleep(500);

                        // Exit after timeout
                        if (!string.IsNullOrEmpty(timeoutWait))
                        {
                            DateTime later = DateTime.Now;
                            // With timeout_wait "10", the first retry that finds more than 10
                            // seconds elapsed gives up, so the real wait is about 10 to 10.5
                            // seconds.
                            if (now.AddSeconds(Convert.ToInt32(timeoutWait)) < later) // Too much time has elapsed
                            {
                                // Only the null placeholder is removed, so a later RequestLock for
                                // the same name can start fresh.
                                if (_fsLock.ContainsKey(lockName) && _fsLock[lockName] == null) _fsLock.Remove(lockName);
                                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Could not obtain lock in time", ex);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when this instance already holds the name, including a held lock whose
                // auto-release timer has not yet fired.
                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Lock already set:" + lockName, null);
                return;
            }


        }

        /// <summary>
        /// Releases a lock that this instance obtained through RequestLock. It closes the held
        /// stream, deletes its file, disposes any auto-release timer and removes the name. Names
        /// this instance does not hold are reported as "Lock not found".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{50D8CDBA-52AD-4D2C-8CE6-B34F156D8CAB}",
            Category = CATEGORY,
            Subject = LOCK,
            Check = "Release Lock",
            Parameters = "save_success_to,report_error,save_error_to,lock_name",
            LicKey = "General"
            )]
        public void ReleaseLock(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int paramIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[paramIndex].ActionParameters;

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();

            // Use full path - in some environments they will share a path. Use lock name to manage multiple locks in the same path (no subfolders)
            string lockPath = Extension.GetParamResolved("lock_path", actionParams, modParams, false, "").Trim();
            // The lock file to delete is taken from the held stream's Name, so this path and
            // lock_path only affect the folder creation below.
            string lockName = Extension.GetParamResolved("lock_name", actionParams, modParams, false, "").Trim();

            // Reset output vars
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            // Lock Name
            if (string.IsNullOrEmpty(lockName))
            {
                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Missing lock name", null);
                return;
            }

            // As in RequestLock, an empty lock_path means the default folder, which is created
            // when it is missing.
            if (string.IsNullOrEmpty(lockPath))
            {
                lockPath = Path.Combine(Config.ConfigPath, "Repositories", "Lock");

                try
                {
                    Directory.CreateDirectory(lockPath);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Error creating lock path", ex);
                    return;
                }
            }

            try
            {
                if (_fsLock == null) _fsLock = new Dictionary<string, FileStream>();

                // A name already released by its auto-release timer is gone from the dictionary
                // and ends here as an error.
                if (!_fsLock.ContainsKey(lockName))
                {
                    Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Lock not found:" + lockName, null);
                    return;
                }

                // The handle is closed before the delete; while it is open with FileShare.Read,
                // the delete would fail.
                if (_fsLock[lockName] != null) _fsLock[lockName].Close();

                // For a null placeholder entry, reading Name throws NullReferenceException, which
                // this catch swallows together with any delete failure.
                try { File.Delete(_fsLock[lockName].Name); } catch { }
                // The auto-release timer for this name is disposed and removed here.
                if (_timerRelease != null && _timerRelease.ContainsKey(lockName))
                {
                    if (_timerRelease[lockName] != null) _timerRelease[lockName].Dispose();
                    _timerRelease.Remove(lockName);
                }
                // Removing the name allows this instance to request the same lock again.
                _fsLock.Remove(lockName);

                // Clears the progress text that RequestLock may have set.
                Extension.SetProgressText(activity, "", Extension.GetVariable("r_job_id", ""));
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, paramIndex, saveSuccessTo, saveErrorTo, reportError, "Error", ex);
            }


        }

        /// <summary>
        /// Cleanup hook that runs only when context starts with this class's category. It disposes
        /// every auto-release timer, closes and deletes every held lock file, and clears _fsLock.
        /// The dummy argument is not read.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "",
            Category = CATEGORY,
            Subject = LOCK,
            Check = "AutomaticCleanup",
            Parameters = "",
            LicKey = "General"
            )]
        public void Cleanup_Utilities(bool dummy, string context = null)
        {
            // The context prefix check keeps cleanup requests meant for other categories from
            // releasing these locks.
            if (context != null && context.StartsWith(CATEGORY))
            {

                // Close timers
                if (_timerRelease != null)
                {
                    foreach (KeyValuePair<string, Timer> kvp in _timerRelease)
                    {
                        try
                        {
                            // A null placeholder or an already disposed timer makes this call
                            // throw or do nothing; either way the empty catch moves on to the next
                            // timer.
                            kvp.Value.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }

                // Close files
                if(_fsLock != null)
                {
                    foreach (KeyValuePair<string, FileStream> kvp in _fsLock)
                    {
                        try
                        {
                            // Null placeholder entries from an unfinished RequestLock throw here
                            // and are skipped.
                            kvp.Value.Close();
                        }
                        catch
                        {
                        }

                        // The file is deleted only after its handle is closed above; delete
                        // failures are ignored.
                        try { File.Delete(kvp.Value.Name); } catch { }
                    }

                    // Clearing after the loop keeps the collection unchanged while it is being
                    // enumerated.
                    _fsLock.Clear();
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Copies the string one character at a time into a new SecureString, which the caller owns
        /// and should dispose. A null input throws NullReferenceException, and an empty string
        /// yields an empty SecureString.
        /// </summary>
        public SecureString StringToSecureString(string input)
        {
            SecureString secureString = new SecureString();
            char[] chars = input.ToCharArray(0, input.Length);
            foreach (char c in chars)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }
    }
}
