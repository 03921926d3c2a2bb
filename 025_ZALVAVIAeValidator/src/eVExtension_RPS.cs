/*
 * Provides workflow checks and actions for eCTD 4.0 (RPS) submissions, exported through MEF so a
 * workflow host can call them. Initialize must run first: it builds the Extension helper that
 * every method uses for parameters, variables and findings, and it creates the submission cache
 * (local or database) and the CV mapping manager once per instance. Two checks walk nodes of an
 * index XML file: one reports referenced files that don't exist, the other compares a declared
 * checksum with a SHA-256 hash of each located file. SetApplicationScope builds a SubmissionUnit,
 * can gather imported sequence numbers from one of several sources, and hands them to the cache
 * before loading CV mappings. DeleteSelectedApplicationSequences removes listed sequences from
 * that cache one by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.docuBridge;
using System.Xml;
using System.Xml.XPath;
using static ZALVAVIA.Automator.Globals.Misc;
using static ZALVAVIA.Automator.Globals.I18N;
using ZALVAVIA.Automator.Globals;
using Globals = ZALVAVIA.Automator.Globals;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Linq;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using ZALVAVIA.eValidator.SubmissionCache;
using System.Collections.Concurrent;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {
        [Import] private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;
        /// <summary>
        /// Filled by MEF composition; profile and runtime data are passed to each new
        /// Globals.Extension, and profile data also supplies the connector version.
        /// </summary>
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;

        /// <summary>
        /// Recreated on every Initialize call from the imported profile and runtime data, and used
        /// by every exported method to resolve parameters, read and write variables, and report
        /// findings.
        /// </summary>
        private Globals.Extension Extension;

        // Property to be set via Initialize function
        private ISubmissionCache _submissionCache;
        /// <summary>
        /// Created in Initialize only while no cache exists, and loaded with CV folder paths at the
        /// end of SetApplicationScope.
        /// </summary>
        private CvMappingManager _cvMappingManager;
        /// <summary>
        /// Assigned only in database mode when no connection-string settings variable is present,
        /// and always before GetDbConnection is called.
        /// </summary>
        private Connector _connector;


        /// <summary>
        /// Category, subject and licence key feed the WorkflowExtensionExport attributes of every
        /// exported method.
        /// </summary>
        private const string CATEGORY = "RPS (eCTD 4.0)";
        private const string SUBJECT = "General";
        private const string SUBJECT_FDA = "FDA";
        private const string LIC_KEY_ECTD = "eCTD";
        private const string LEAF_REFERENCE_OID = "2.16.840.1.113883.3.989.2.2.1.13.1";

        /// <summary>
        /// Accepted values of the r_submission_cache variable, compared ignoring case in
        /// Initialize; "local" is the default when the variable is unset.
        /// </summary>
        public const string SUBMISSION_CACHE_TYPE_LOCAL = "local";
        public const string SUBMISSION_CACHE_TYPE_DATABASE = "database";
        /// <summary>
        /// Selects the database cache as well, but passes resetApplication = true to it.
        /// </summary>
        public const string SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION = "database_reset_application";
        public const string R_SUBMISSION_CACHE = "r_submission_cache";
        /// <summary>
        /// Accepted values of r_submission_cache_sequences: "all" (the default) passes no sequence
        /// list to the cache, while "imported", "file" and "endpoint" pick where the list of
        /// imported sequences is read from.
        /// </summary>
        public const string R_SUBMISSION_CACHE_SEQUENCES = "r_submission_cache_sequences";
        public const string SUBMISSION_CACHE_SEQUENCES_ALL = "all";
        public const string SUBMISSION_CACHE_SEQUENCES_IMPORTED = "imported";
        public const string SUBMISSION_CACHE_SEQUENCES_FILE = "file";
        public const string SUBMISSION_CACHE_SEQUENCES_ENDPOINT = "endpoint";
        /// <summary>
        /// Variable holding ConnectionStringSettings for the database cache; when it is absent, a
        /// connection is obtained through the connector instead.
        /// </summary>
        public const string R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS = "r_submission_cache_db_connection_string_settings";
        public const string R_APPLICATION_SEQUENCES_REPOSITORY_ENDPOINT = "r_application_sequences_repository_endpoint";

        #region CAV/COU

        public const string COU_STATUS_SUSPENDED = "suspended";
        public const string COU_STATUS_ACTIVE = "active";
        public const string COU_STATUS_OBSOLETE = "obsolete";
        public const string CONTEXT_OF_USE = "Context of Use";

        public const string LEAF = "Context of Use";

        public const string COU_LEAF_XML_ID = "id";
        public const string COU_LEAF_XML_TYPE = "type";
        public const string COU_LEAF_XML_STATUS = "status";
        public const string COU_LEAF_XML_CAUSED_BY_ID = "causedById";
        public const string COU_LEAF_XML_CAUSED_IN_SEQUENCE = "causedInSequence";

        #endregion

        #region Parameters

        /// <summary>
        /// Parameter names resolved through GetParamResolved; the same names are joined with commas
        /// in the Parameters lists of the export attributes, so a rename must change both.
        /// </summary>
        public const string P_SAVE_SUCCESS_TO = "save_success_to";
        public const string P_SAVE_ERROR_TO = "save_error_to";
        public const string P_REPORT_ERROR = "report_error";
        public const string P_SAVE_RESULT_TO = "save_result_to";
        public const string P_XML_FILE = "xml_file";
        public const string P_XPATH = "xpath";
        public const string P_XPATH_DOCUMENT = "xpath_document";
        public const string P_XPATH_FILE_REF = "xpath_document_file_ref";
        public const string P_XPATH_CHECKSUM = "xpath_checksum";
        public const string P_XPATH_TITLE = "xpath_title";
        public const string P_XPATH_ID = "xpath_id";
        public const string P_XPATH_FOR_PROGRESS = "xpath_for_progress_info";
        public const string P_BACKBONE_KEY = "backbone_key";
        public const string P_PARSE_DTD = "parse_dtd";
        public const string P_CUSTOM_RELATION = "custom_relation";
        public const string P_REGION = "region";
        public const string P_APPLICATION_TYPE = "application_type";
        public const string P_APPLICATION_NUMBER = "application_number";
        public const string P_APPLICATION_ROOT_ID = "application_root_id";
        public const string P_SUBMISSION_ROOT_ID = "submission_root_id";
        public const string P_SEQUENCES = "sequences";
        public const string P_USE_LOWERCASE = "use_lowercase";
        public const string P_FILE_TYPES = "file_types";
        public const string P_ADD_COU_ID = "add_cou_id";
        public const string P_INDENT_RESULT = "indent_result";
        public const string P_INCLUDE_FOLLOWING_SEQUENCES = "include_following_sequences";
        public const string P_CHECK_LEGACY_REFERENCES = "check_legacy_references";
        public const string P_REPORT_DIFFERENT_DISPLAY_NAME = "report_different_display_name";
        public const string P_REPORT_SAME_DISPLAY_NAME = "report_same_display_name";
        public const string P_USE_GLOBAL_SCOPE = "use_global_scope";
        public const string P_MOCK_VALID_SEQUENCES_XML = "mock_valid_sequences_xml";
        public const string P_IGNORE_IMPORT_ATTRIBUTE = "ignore_import_attribute";
        public const string P_CV_FOLDER_PATHS = "cv_folder_paths";
        public const string P_SKIP_CV_XML_CREATION = "skip_cv_xml_creation";
        public const string P_IS_STAGING_CONTEXT = "is_staging_context";
        public const string P_DOCUMENT_ID = "document_id";
        public const string P_REFERENCED_APPLICATION = "referenced_application";
        public const string P_IGNORE_POSSIBLE_UPDATES = "ignore_possible_updates";
        public const string P_COMPARE_WITH = "compare_with";
        public const string P_ONLY_REPLACED_DELETED = "only_replaced_deleted";
        public const string P_ID = "id";
        public const string P_USE_STUDY_IDENTIFIER_ONLY = "use_study_identifier_only";
        public const string P_OVERWRITE_SEQUENCE_BASED_ON = "ovewrite_sequence_based_on";
        public const string P_CODE_SYSTEM = "code_system";
        public const string P_CODE = "code";

        /// <summary>
        /// Values passed unchanged to GetFindingsHelpInfo when a check builds the helper info for a
        /// finding.
        /// </summary>
        private const string P_DATABASE_SUBJECT_CODE = "database_subject_code";
        private const string P_DATABASE_ITEM_ID = "database_item_id";
        private const string P_DATABASE_ITEM_TYPE = "database_item_type";
        private const string P_XPATH_ITEM_REFERENCE = "xpath_item_reference";
        private const string P_XPATH_ITEM_DEFINITION = "xpath_item_definition";
        private const string P_XPATH_DOCUMENT_DEFINITION = "xpath_document_definition";

        private const string COU_CODES_WITH_KEYWORDS_XML = @"cou-codes-with-keywords.xml";

        #endregion


        /// <summary>
        /// Exported with an empty Id. It clears the shared combined list of application sequence
        /// folders and rebuilds Extension on every call. The cache is built only once. If building
        /// it fails, or the cache type is unknown, _submissionCache stays null, so the next call
        /// tries again.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = LIC_KEY_ECTD)]
        public void Initialize(string context = null)
        {
            // reset application sequence folder combined list
            if (Globals.Extension.ApplicationSequenceFoldersCombined != null)
                Globals.Extension.ApplicationSequenceFoldersCombined.Clear();

            // Built before the early return so that later checks see the current profile and
            // runtime data even when the cache already exists.
            Extension = new Globals.Extension(_profileData, _runtimeData);

            // if already connected, do not try again
            if (_submissionCache != null)
                return;

            // Reached only when no cache exists yet, so a retry after a failed connection also
            // replaces the mapping manager.
            _cvMappingManager = new CvMappingManager();

            // Comparisons ignore case, so "Local" or "DATABASE" select the same branches as the
            // lower-case constants.
            var submissionCacheType = Extension.GetVariable<string>(R_SUBMISSION_CACHE, SUBMISSION_CACHE_TYPE_LOCAL);
            if (submissionCacheType.Equals(SUBMISSION_CACHE_TYPE_LOCAL, StringComparison.InvariantCultureIgnoreCase))
            {
                _submissionCache = new LocalSubmissionCache();

            }
            else if (submissionCacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE, StringComparison.InvariantCultureIgnoreCase) ||
                submissionCacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION, StringComparison.InvariantCultureIgnoreCase))
            {
                // True only for "database_reset_application"; plain "database" opens the same
                // cache with the flag false.
                var resetApplication = submissionCacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION, StringComparison.InvariantCultureIgnoreCase);
                try
                {
                    // Explicit connection settings from the variable take precedence; the
                    // connector is built only as a fallback source of settings.
                    var dbConnectionStringSettings = Extension.GetVariable<ConnectionStringSettings>(R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS, null);
                    if (dbConnectionStringSettings == null)
                    {
                        // The version comes from the profile value, else from the app setting,
                        // else "22.2". The folder is resolved next to the assembly, e.g. an
                        // assembly in C:\x\bin gives C:\x\bin\..\WorkflowExtensions\docuBridge.
                        _connector = new Connector(_profileData.Get("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")),
                                   IsAutomatorContext(), Path.Combine(Path.GetDirectoryName(typeof(eVExtension_RPS).Assembly.Location), "..", "WorkflowExtensions", "docuBridge"));
                        // Relies on _connector having been assigned just above.
                        dbConnectionStringSettings = GetDbConnection();
                    }
                    _submissionCache = new DatabaseSubmissionCache(dbConnectionStringSettings, resetApplication);

                }
                catch (Exception ex)
                {
                    // The error is only logged, so _submissionCache remains null after a failed
                    // connection.
                    Logger.Error("Error connecting to docuBridge (service mode).", ex);
                }

            }
            else
            {
                // An unrecognised type also leaves the cache null; nothing is thrown.
                Logger.Error($"Unknown submission cache type '{submissionCacheType}'");
            }
        }

        /// <summary>
        /// Loads the index XML and selects nodes with xpath_document. Each node's file reference is
        /// resolved against the index file's folder, and a finding is added for every reference
        /// whose file does not exist. Nodes with an empty reference are skipped. If the file can't
        /// be resolved the method returns quietly, and if it can't be loaded it reports a single
        /// finding.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6D733804-E099-4CDF-A7C4-894DECAEB9D4}", Category = CATEGORY, Subject = SUBJECT, Check = "Check if referenced documents exist", Parameters = P_XML_FILE + "," + P_XPATH_DOCUMENT + "," + P_XPATH_FILE_REF + "," + P_XPATH_TITLE + "," + P_XPATH_ID + "," + P_XPATH_FOR_PROGRESS + ",findings_helper," + P_PARSE_DTD
            + "," + P_DATABASE_SUBJECT_CODE + "," + P_DATABASE_ITEM_ID + "," + P_DATABASE_ITEM_TYPE, LicKey = LIC_KEY_ECTD)]
        public void CheckFileExistence_RPS(IWorkflowActivity rule,
                                   Dictionary<String, ActionParam> modParams)
        {
            // The index picks which implementation's ActionParameters apply. Each parameter below
            // is resolved from those arguments together with modParams.
            var usedImpl = Extension.GetActionParamsIndex(rule, modParams);
            var implArgs = rule.Implementations[usedImpl].ActionParameters;

            var indexFile = Extension.GetParamResolved(P_XML_FILE, implArgs, modParams, false);
            var xpath = Extension.GetParamResolved(P_XPATH_DOCUMENT, implArgs, modParams, false, "");
            var xpath_fileref = Extension.GetParamResolved(P_XPATH_FILE_REF, implArgs, modParams, false, "");             //optional
            var xpath_title = Extension.GetParamResolved(P_XPATH_TITLE, implArgs, modParams, false, "");                   //optional
            var xpath_id = Extension.GetParamResolved(P_XPATH_ID, implArgs, modParams, false, "");                      //optional
            // Without an explicit value, the progress label is read from the node's
            // jp:title/@value.
            var xpath_progress = Extension.GetParamResolved(P_XPATH_FOR_PROGRESS, implArgs, modParams, false, "jp:title/@value"); //optional
            // Trimmed so that a value made only of whitespace counts as no helper.
            var findingsHelper = Extension.GetParamResolved("findings_helper", implArgs, modParams, false, "").Trim();
            var parseDtd = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, implArgs, modParams, false));
            var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, implArgs, modParams, false, "");
            var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, implArgs, modParams, false, "");
            var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, implArgs, modParams, false, "");

            // check if index file exists
            indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, usedImpl, indexFile);
            // No index file could be resolved, so there is nothing to check.
            if (string.IsNullOrEmpty(indexFile))
                return;

            // A null namespace manager is taken as the sign that the file could not be loaded, and
            // every XPath select below depends on it.
            var _xml = Extension.GetXmlDocument(indexFile, parseDtd, rule);
            var _xmlns = Extension.GetXmlNameSpaceManager(indexFile, parseDtd);

            if (_xmlns == null)
            {
                // Reports the cannot-load message for the index file and ends the check, because
                // the node selection needs the namespace manager.
                Extension.Finding(rule, usedImpl,
                    I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, indexFile);
                return;
            }

            // This is the index file's directory. For example, C:\app\0001\index.xml becomes
            // C:\app\0001. A path with no folder yields an empty string.
            var _applicationFolder = Path.GetDirectoryName(indexFile);

            // cycle thru all nodes based on parameter "xpath"
            foreach (XmlNode node in _xml.SelectNodes(xpath, _xmlns))
            {
                // Counts are -1 because no total is computed here; only the node's label is shown.
                rule.ReportProgress(XmlHelper.GetXmlValue(node, xpath_progress, _xmlns, ""), -1, -1);
                string tmp = XmlHelper.GetXmlValue(node, xpath_fileref, _xmlns, "");
                string tmpTitle = XmlHelper.GetXmlValue(node, xpath_title, _xmlns, "");
                if (!string.IsNullOrEmpty(tmp))
                {
                    // Relative references resolve against the index file's folder, e.g. 0001 plus
                    // m1/cover.pdf.
                    var tmpFile = Extension.BuildFullPath(_applicationFolder, tmp);
                    // file does not exist -> add finding
                    if (!Extension.FileExists(tmpFile))
                    {
                        XPathNavigator nav = node.CreateNavigator();
                        // Builds the helper info and the finding text from the node and the
                        // database codes. The extra argument is the title and reference, e.g.
                        // "Cover Letter: m1/cover.pdf".
                        var findingsHelperInfo = Extension.GetFindingsHelpInfo(nav, _xmlns, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var finding, false, tmpTitle + ": " + tmp);
                        // The location is the index path with the r_app_path text removed, e.g.
                        // C:\app\0001\index.xml with r_app_path C:\app becomes \0001\index.xml.
                        Extension.Finding(rule,
                            usedImpl,
                            finding,
                            indexFile.Replace(Extension.GetVariable<string>("r_app_path"), ""),
                            false,
                            findingsHelperInfo
                            );
                    }
                }
            }
        }

        /// <summary>
        /// For each node that has a file reference, a missing checksum produces a finding without
        /// hashing. Otherwise the file is located, hashed with SHA-256 and compared with the
        /// declared value, and a mismatch produces a finding that shows both values. A reference
        /// whose file LocateFile does not find produces no finding in this check.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{ACADFD5F-1455-43A9-B933-5E86FABEF6A8}", Category = CATEGORY, Subject = SUBJECT, Check = "Checksum for content files (single Xml file)", Parameters = P_XML_FILE + "," + P_XPATH_DOCUMENT + "," + P_XPATH_FILE_REF + "," + P_XPATH_CHECKSUM + "," + P_XPATH_TITLE +
            ",findings_helper," + P_PARSE_DTD
            + "," + P_DATABASE_SUBJECT_CODE + "," + P_DATABASE_ITEM_ID + "," + P_DATABASE_ITEM_TYPE, LicKey = LIC_KEY_ECTD)]
        public void ChecksumValue_SingleFile(IWorkflowActivity rule, Dictionary<String, ActionParam> modParams)
        {
            var usedImpl = Extension.GetActionParamsIndex(rule, modParams);
            var implArgs = rule.Implementations[usedImpl].ActionParameters;

            var indexFile = Extension.GetParamResolved(P_XML_FILE, implArgs, modParams, false);
            var xpath = Extension.GetParamResolved(P_XPATH_DOCUMENT, implArgs, modParams, false, "");
            var xpath_fileref = Extension.GetParamResolved(P_XPATH_FILE_REF, implArgs, modParams, false, "");              //optional
            var xpath_title = Extension.GetParamResolved(P_XPATH_TITLE, implArgs, modParams, false, "");                    //optional
            var xpath_checksum = Extension.GetParamResolved(P_XPATH_CHECKSUM, implArgs, modParams, false, "");              //optional
            var findingsHelper = Extension.GetParamResolved("findings_helper", implArgs, modParams, false, "").Trim();
            var parseDtd = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, implArgs, modParams, false));
            var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, implArgs, modParams, false, "");
            var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, implArgs, modParams, false, "");
            var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, implArgs, modParams, false, "");

            // check if index file exists
            indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, usedImpl, indexFile);
            if (string.IsNullOrEmpty(indexFile))
                return;

            var _xml = Extension.GetXmlDocument(indexFile, parseDtd, rule);
            var _xmlns = Extension.GetXmlNameSpaceManager(indexFile, parseDtd);

            if (_xmlns == null)
            {
                Extension.Finding(rule, usedImpl,
                    I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, indexFile);
                return;
            }

            // The total node count is taken first so progress can show "n of total"; the selection
            // is then run again for the loop.
            int nodeCount = _xml.SelectNodes(xpath, _xmlns).Count;
            // Advances only for nodes whose file was located, e.g. 10 nodes with 2 files not found
            // end at 7 of 10.
            int j = 0;

            // cycle thru all nodes based on parameter "xpath"
            foreach (XmlNode node in _xml.SelectNodes(xpath, _xmlns))
            {
                // Both values come from the first node matching their XPath relative to the
                // current node, with an empty string as the fallback.
                var checksum_fromXml = XmlHelper.ValueFromNode<string>(node.SelectSingleNode(xpath_checksum, _xmlns), "");
                var path_fromXml = XmlHelper.ValueFromNode<string>(node.SelectSingleNode(xpath_fileref, _xmlns), "");
                string tmpTitle = XmlHelper.GetXmlValue(node, xpath_title, _xmlns, "");
                if (!string.IsNullOrEmpty(path_fromXml))
                {
                    // An empty checksum is reported directly, with the title and path as context.
                    if (string.IsNullOrEmpty(checksum_fromXml))
                    {
                        XPathNavigator nav = node.CreateNavigator();
                        var findingsHelperInfo = Extension.GetFindingsHelpInfo(nav, _xmlns, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var finding, false, tmpTitle + ": " + path_fromXml);
                        Extension.Finding(rule,
                            usedImpl,
                            finding,
                            findingsHelperInfo,
                            false,
                            I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_missing_checksum"));
                    }
                    else
                    {
                        var xmldir = Path.GetDirectoryName(indexFile);
                        var fullFilePath = Extension.LocateFile(Path.Combine(xmldir, path_fromXml.Replace("/", @"\")));
                        if (fullFilePath != null)
                        {
                            rule.ReportProgress(Path.GetFileName(fullFilePath), j++, nodeCount);
                            // The comparison ignores case, so upper-case and lower-case hex forms
                            // of the same hash match.
                            var hash_calculated = GetHashFromFile(fullFilePath, new System.Security.Cryptography.SHA256CryptoServiceProvider());
                            if (!hash_calculated.Equals(checksum_fromXml, StringComparison.InvariantCultureIgnoreCase))
                            {
                                XPathNavigator nav = node.CreateNavigator();
                                var findingsHelperInfo = Extension.GetFindingsHelpInfo(nav, _xmlns, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var finding, false, tmpTitle + ": " + path_fromXml);
                                // The finding's detail text lists the calculated hash first, then
                                // the provided checksum.
                                Extension.Finding(rule,
                                    usedImpl,
                                    finding,
                                    findingsHelperInfo,
                                    false,
                                    I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + hash_calculated + " / " + I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + checksum_fromXml);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the success and error variables, resets the cache's current unit and resolves the
        /// alternative root. It then builds a SubmissionUnit, looks up its legacy id, optionally
        /// gathers imported sequence numbers, and calls the cache's SetApplicationScope. CV
        /// mappings are loaded last. Any exception is sent to HandleError and the success variable
        /// stays false; only a complete run sets it to true.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8256EA22-32F7-466B-8D23-4895B96E782C}", Category = CATEGORY, Subject = SUBJECT, Check = "Set Application Scope", Parameters = P_XML_FILE + "," + P_REGION + "," + P_APPLICATION_NUMBER + "," + P_APPLICATION_TYPE + "," + P_APPLICATION_ROOT_ID
                + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_REPORT_ERROR + "," + P_IGNORE_IMPORT_ATTRIBUTE + "," + P_SUBMISSION_ROOT_ID + "," + P_CV_FOLDER_PATHS + "," + P_SKIP_CV_XML_CREATION + "," + P_OVERWRITE_SEQUENCE_BASED_ON + "," + P_IS_STAGING_CONTEXT, LicKey = LIC_KEY_ECTD)]
        public void SetApplicationScope(IWorkflowActivity activity,
                                              Dictionary<String, ActionParam> modParams)
        {
            var usedImpl = Extension.GetActionParamsIndex(activity, modParams);
            var implArgs = activity.Implementations[usedImpl].ActionParameters;
            var xml_file = Extension.GetParamResolved(P_XML_FILE, implArgs, modParams, false, string.Empty);
            var region = Extension.GetParamResolved(P_REGION, implArgs, modParams, false, string.Empty);
            var applicationNumber = Extension.GetParamResolved(P_APPLICATION_NUMBER, implArgs, modParams, false, string.Empty);
            var applicationType = Extension.GetParamResolved(P_APPLICATION_TYPE, implArgs, modParams, false, string.Empty);
            var applicationRootId = Extension.GetParamResolved(P_APPLICATION_ROOT_ID, implArgs, modParams, false, string.Empty);
            var submissionRootId = Extension.GetParamResolved(P_SUBMISSION_ROOT_ID, implArgs, modParams, false, string.Empty);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implArgs, modParams, false, string.Empty);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implArgs, modParams, false, string.Empty);
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implArgs, modParams, false, "false"));
            var mockValidSequencesXml = Extension.GetParamResolved(P_MOCK_VALID_SEQUENCES_XML, implArgs, modParams, false, string.Empty);
            var ignoreImportAttribute = Misc.BoolFromString(Extension.GetParamResolved(P_IGNORE_IMPORT_ATTRIBUTE, implArgs, modParams, false, "false"));
            var cvFolderPaths = Extension.GetParamResolved(P_CV_FOLDER_PATHS, implArgs, modParams, false, string.Empty);
            var skipCvXmlCreation = Misc.BoolFromString(Extension.GetParamResolved(P_SKIP_CV_XML_CREATION, implArgs, modParams, false, "false"));
            var overWriteSequenceBasedOn = Extension.GetParamResolved(P_OVERWRITE_SEQUENCE_BASED_ON, implArgs, modParams, false, string.Empty);
            var isStagingContext = Misc.BoolFromString(Extension.GetParamResolved(P_IS_STAGING_CONTEXT, implArgs, modParams, false, "false"));
            // Results start as failed, so any early exit through HandleError leaves the variables
            // in a consistent failed state.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<bool>(saveSuccessTo, false);
            if (!string.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable<string>(saveErrorTo, string.Empty);

            // Called outside the try block, before any new scope is built.
            _submissionCache.ResetCurrentSubmissionUnit();
            var application_folder = Extension.GetVariable<string>("r_app_path", string.Empty);
            var alternativeRootPaths = Extension.GetVariable<string>("r_alternative_root_paths", string.Empty);
            var enforceAlternative = Misc.BoolFromString(Extension.GetVariable("r_enforce_alt", bool.FalseString));
            // The alternative root descends into a subfolder named after the application folder
            // when that subfolder exists and the root is not already named so. For example,
            // C:\apps\APP1 with D:\alt gives D:\alt\APP1, while D:\alt\APP1 stays unchanged.
            if (!string.IsNullOrEmpty(alternativeRootPaths))
            {
                var appDirName = new DirectoryInfo(application_folder).Name;
                var altRootDirName = new DirectoryInfo(alternativeRootPaths).Name;
                if (!altRootDirName.Equals(appDirName) && Directory.Exists(Path.Combine(alternativeRootPaths, appDirName)))
                {
                    alternativeRootPaths = Path.Combine(alternativeRootPaths, appDirName);
                }
            }

            // An empty submission root id is passed on as null to every call below.
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;
            try
            {
                var submissionUnit = new SubmissionUnit(region, applicationNumber, applicationType, applicationRootId, submissionRootId, null, xml_file);
                // Looked up before the scope is set, because it is passed into
                // SetApplicationScope.
                var legacyId = _submissionCache.GetLegacySubmissionIdRoot(submissionUnit, submissionRootId);
                // With the default "all", neither flag is set and the else branch passes null for
                // the imported sequences.
                var submissionCacheSequences = Extension.GetVariable(R_SUBMISSION_CACHE_SEQUENCES, SUBMISSION_CACHE_SEQUENCES_ALL);
                var sequencesFile = submissionCacheSequences.Equals(SUBMISSION_CACHE_SEQUENCES_FILE, StringComparison.InvariantCultureIgnoreCase);
                var sequencesEndpoint = submissionCacheSequences.Equals(SUBMISSION_CACHE_SEQUENCES_ENDPOINT, StringComparison.InvariantCultureIgnoreCase);
                // A non-empty mock XML string takes this branch even under "all", and it wins over
                // every other source.
                if (submissionCacheSequences.Equals(SUBMISSION_CACHE_SEQUENCES_IMPORTED, StringComparison.InvariantCultureIgnoreCase)
                    || sequencesFile || sequencesEndpoint || !string.IsNullOrEmpty(mockValidSequencesXml))
                {
                    Dictionary<int, string> importedSequences;
                    try
                    {
                        XmlDocument xSequences = null;
                        if (!string.IsNullOrEmpty(mockValidSequencesXml))
                        {
                            try
                            {
                                // Invalid mock XML yields a null document, which leaves
                                // importedSequences null rather than throwing.
                                xSequences = new XmlDocument();
                                xSequences.LoadXml(mockValidSequencesXml);
                            }
                            catch (Exception)
                            {
                                xSequences = null;
                            }
                        }
                        else
                        {
                            // If the cache yields no folder name, the document stays null and no
                            // sequence list is passed.
                            if (_submissionCache.GetApplicationTypeAndNumberFolderName(submissionUnit.Path, submissionUnit.IsPrimary,
                                submissionUnit.ApplicationCode, submissionUnit.ApplicationIdExtension, out var submissionFolderName))
                            {
                                var folderName = submissionFolderName;
                                if (sequencesFile)
                                {
                                    try
                                    {
                                        // validSequences.xml is looked for in a sibling of the
                                        // application folder, e.g. C:\apps\0001 gives
                                        // C:\apps\<folder>\validSequences.xml. If that file is
                                        // missing, the folder named by the application identifier
                                        // is used instead.
                                        var parentDir = Directory.GetParent(application_folder)?.FullName;
                                        if (!string.IsNullOrEmpty(parentDir))
                                        {
                                            var sequencesPath = Path.Combine(parentDir, folderName, "validSequences.xml");
                                            if (!File.Exists(sequencesPath))
                                                sequencesPath = Path.Combine(parentDir, submissionUnit.GetApplicationIdentifier(), "validSequences.xml");
                                            // Any load failure, including a missing file or a
                                            // folder without a parent, results in a null document.
                                            xSequences = new XmlDocument();
                                            xSequences.Load(sequencesPath);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        xSequences = null;
                                    }
                                }
                                else if(sequencesEndpoint)
                                {
                                    // The folder name is tried first; the application identifier
                                    // is asked for only when that returns null.
                                    xSequences = GetApplicationSequencesFromCustomRepository(folderName);
                                    xSequences = xSequences ?? GetApplicationSequencesFromCustomRepository(submissionUnit.GetApplicationIdentifier());
                                }
                                else
                                {
                                    // The "imported" setting reads from the repository connection,
                                    // which is disposed right after the single query.
                                    using (var db = Connect())
                                    {
                                        xSequences = db.GetApplicationSequencesFromRepository(folderName);
                                    }
                                }
                            }
                        }
                        // Unless the import attribute is ignored, only sequence elements marked
                        // import="Ok" are kept.
                        var ignoreImportAttributeQuery = ignoreImportAttribute ? "" : @"[@import='Ok']";
                        // Maps each sequence number, parsed from its text, to its grouped_folder
                        // attribute or null. For example, <sequence import="Ok"
                        // grouped_folder="g1">0003</sequence> gives 3 → "g1". When numbers repeat,
                        // the first wins. A null document gives a null map, and non-numeric text
                        // throws.
                        importedSequences = xSequences?.SelectNodes(@"//sequence" + ignoreImportAttributeQuery)?.Cast<XmlNode>()
                           .GroupBy(s => int.Parse(s.InnerText)).Select(s => s.First()).ToDictionary(s => int.Parse(s.InnerText), s => s.Attributes?["grouped_folder"]?.Value);
                        Logger.Trace(h => h("Received sequences from submission repository: " + xSequences?.OuterXml));
                    }
                    catch (Exception)
                    {
                        // Every failure in gathering the sequences becomes one generic exception.
                        // The outer catch then reports it with the general error message.
                        throw new Exception("Could not get imported sequences from submission repository");
                    }

                    _submissionCache.SetApplicationScope(overWriteSequenceBasedOn, isStagingContext, enforceAlternative,
                        submissionUnit, application_folder, alternativeRootPaths, submissionRootId, legacyId, importedSequences);
                }
                else
                {
                    _submissionCache.SetApplicationScope(overWriteSequenceBasedOn, isStagingContext, enforceAlternative,
                        submissionUnit, application_folder, alternativeRootPaths, submissionRootId, legacyId, null);
                }

                // Checked only after the cache scope has already been set, so a missing path still
                // leaves that scope in place while the action reports an error.
                if (string.IsNullOrEmpty(cvFolderPaths))
                    throw new Exception("No CV Folder Path given");
                // Several CV folders are separated by '|'; the report path variable, or empty, is
                // passed along.
                _cvMappingManager.InitializeCvMappingXml(cvFolderPaths.Split('|'), skipCvXmlCreation, false, Extension.GetVariable<string>("r_report_path", string.Empty));
            }
            catch (Exception ex)
            {
                // An ArgumentException switches to the not-found message, formatted with the
                // application number, type and XML file.
                string errorMessage = L10N("i18n_txt_rpt_set_application_scope_error");

                if (ex is ArgumentException)
                {
                    errorMessage = string.Format(L10N("i18n_txt_rpt_set_application_scope_not_found"), applicationNumber, applicationType, xml_file);
                }
                Extension.HandleError(activity, usedImpl, saveSuccessTo, saveErrorTo, reportError, errorMessage, ex);
                // Returning here skips setting the success variable to true.
                return;
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<bool>(saveSuccessTo, true);
        }

        /// <summary>
        /// Deletes each comma-separated sequence of the given application from the submission
        /// cache. The success and error variables are set to success first, and each failing
        /// sequence is passed to HandleError before the loop moves on to the next one.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{32556D7F-70C2-49AD-BA70-2A6E5B0F5976}", Category = CATEGORY, Subject = SUBJECT, Check = "Delete selected application sequence(s)",
            Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_REPORT_ERROR + "," +
            P_REGION + "," + P_APPLICATION_NUMBER + "," + P_APPLICATION_TYPE + "," + P_APPLICATION_ROOT_ID + "," + P_SUBMISSION_ROOT_ID + "," + P_SEQUENCES, LicKey = LIC_KEY_ECTD)]
        public void DeleteSelectedApplicationSequences(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var usedImpl = Extension.GetActionParamsIndex(rule, modParams);
            var implArgs = rule.Implementations[usedImpl].ActionParameters;
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, implArgs, modParams, false, string.Empty).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, implArgs, modParams, false, string.Empty).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, implArgs, modParams, false, "false").Trim());
            var region = Extension.GetParamResolved(P_REGION, implArgs, modParams, false, string.Empty).Trim();
            var applicationNumber = Extension.GetParamResolved(P_APPLICATION_NUMBER, implArgs, modParams, false, string.Empty).Trim();
            var applicationType = Extension.GetParamResolved(P_APPLICATION_TYPE, implArgs, modParams, false, string.Empty).Trim();
            var applicationRootId = Extension.GetParamResolved(P_APPLICATION_ROOT_ID, implArgs, modParams, false, string.Empty);
            var submissionRootId = Extension.GetParamResolved(P_SUBMISSION_ROOT_ID, implArgs, modParams, false, string.Empty);
            // Splitting drops empty entries, e.g. "0001,,0003" gives 0001 and 0003. The entries
            // are not trimmed individually, so "0001, 0002" passes " 0002".
            var sequences = Extension.GetParamResolved(P_SEQUENCES, implArgs, modParams, false, string.Empty).Trim();

            // Set before the loop, unlike SetApplicationScope, so only HandleError on a failed
            // sequence can change these results.
            Extension.SetVariable<bool>(saveSuccessTo, true);
            Extension.SetVariable<string>(saveErrorTo, string.Empty);
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;
            foreach (var seq in sequences.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    _submissionCache.DeleteSubmissionUnit(region, applicationNumber, applicationType, applicationRootId, submissionRootId, seq);
                }
                catch (Exception ex)
                {
                    // The message names the failing sequence, and continuing lets the remaining
                    // sequences still be deleted.
                    Extension.HandleError(rule, usedImpl, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_delete_application_sequence_error", seq, applicationNumber, applicationType), ex);
                    continue;
                }

            }
        }
    }
}
