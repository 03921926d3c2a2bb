/*
 * Defines the fixed names, key templates and text patterns that the rest of the program matches by
 * value. These cover variable names, configuration and licence keys, job-setting keys and their
 * XPath forms, resource keys, database column names, and error and audit codes. Nearly every
 * member is a const, which C# copies into each assembly that references it at build time, so a
 * changed value reaches another assembly only after that assembly is rebuilt. Many values are
 * string.Format templates with {0} and {1} slots. Several key texts appear twice in different
 * forms, so paired copies must be changed together. The only member read at run time instead of
 * being inlined is the field in the nested ExitCode class.
 */
using System;
using System.IO;

namespace ZALVAVIA.Automator.Globals {

    #region i18n

    /// <summary>
    /// Holds no state besides ExitCode and has no methods; it only groups values by region.
    /// Prefixes carry meaning across the groups: r_ begins runtime variable names and p_ profile
    /// variable names (see PREFIX_RUNTIME_SETTING and PREFIX_PROFILE_SETTING), i18n_ begins most
    /// resource keys, lickey_ licence keys, and a leading underscore most job settings. A few
    /// values that sit among variable names are formats instead, such as P_BACKBONE_CHECKSUM and
    /// R_XMLDOCUMENT, which begin with a bracketed tag.
    /// </summary>
    public static class Def {

        #region Automator  Settings

        public const string META_METHOD_EXPORT = "MethodExport";

        public const string REPORT_DEFAULT_BASE_64_LOGO_SOURCE = "logo.sd7";
        /// <summary>
        /// HTML hex colour with all three channels set to CC, a light grey, in the form a CSS
        /// colour property or an HTML attribute accepts.
        /// </summary>
        public const string REPORT_COLOR_NOT_COMPLETED = "#CCCCCC";

        public const string TXT_XML_VERSION = "1.0";
        public const string TXT_AUTOMATOR_NAME = "ZALVAVIA Automator";
        public const string TXT_AUTOMATOR_NAME0 = "Automator";
        public const string TXT_COPYRIGHT = "__i18n_copyright";
        /// <summary>
        /// Lower-case text values. bool.ToString() yields True and False with capitals, so an
        /// ordinal comparison of its output with TXT_TRUE_SMALL or TXT_FALSE_SMALL fails, while
        /// bool.Parse accepts either case.
        /// </summary>
        public const string TXT_YES_SMALL = "yes";
        public const string TXT_NO_SMALL = "no";
        public const string TXT_TRUE_SMALL = "true";
        public const string TXT_FALSE_SMALL = "false";
        public const string TXT_ATTRIBUTE_HREF_HTML = "href";
        public const string TXT_ECTD_OP_XXXXXX = "xxxxxx";
        /// <summary>
        /// Separates several paths held in one string. The pipe character is not allowed in Windows
        /// file or folder names, so it cannot occur inside a path, and Split('|') cannot cut one
        /// path apart. Two pipes in a row, or a pipe at either end, produce an empty entry.
        /// </summary>
        public const char PATH_SEPARATOR_IN_LIST = '|';

        public const string CONFIG_FILE_VERSION_FILE = "version.xml";

        #endregion

        #region Report Naming

        /// <summary>
        /// Written in upper case with a leading double underscore, unlike the lower-case i18n_ keys
        /// further down; the exact spelling is the key, so its case must be kept as written.
        /// </summary>
        public const string REPORTNAME_MAIN = "__I18N_REPORTNAME_MAIN";
        public const string REPORTNAME_SUMMARY = "__I18N_REPORTNAME_SUMMARY";
        public const string I18N_TXT_REPORT_NAME_PREFIX = "__I18N_REPORT_REPORT_PREFIX";
        public const string I18N_TXT_REPORTSUMMARY_NAME_PREFIX = "__I18N_REPORT_REPORTSUMMARY_PREFIX";
        public const string REPORT_SUBFOLDER = "files";

        //xsl stylesheet defaults
        public const string REGEX_ALLOW_ALL = ".*";
        #endregion

        #region Misc Constants
        /// <summary>
        /// Brackets and an exclamation mark make this a literal marker: with StartsWith or Contains
        /// it matches only itself, but placed unescaped in a Regex pattern the brackets would form
        /// a character class matching a single O, B or !, so Regex.Escape is needed there.
        /// </summary>
        public const string PROGRESS_PREFIX_OUT_OF_BAND_MSG = "[OOB!]";
        public const string WEB_CONFIG_FILE_NAME = "web.config";
        /// <summary>
        /// Finds the innermost {{...}} reference; group 1 is the text between the braces. The first
        /// inner character may not be { or }, and each later character may not be followed by {{ or
        /// }}, so a match never spans another reference. Trace: in a{{x}}b it matches {{x}} with
        /// group x; in {{a{{b}}}} the try at the outer braces fails because a is followed by {{,
        /// and the match becomes {{b}}. {{}} never matches, and since . excludes \n by default, a
        /// reference split over lines is not found.
        /// </summary>
        public const string REGEX_VARIABLE_REFERENCE = @"{{((?!{|})(.(?!{{|}}))*.)}}";
        /// <summary>
        /// Finds outermost references instead, using .NET balancing groups: each inner {{ pushes a
        /// capture c, each }} pops one, and (?(c)(?!)) rejects a match with any left open. Trace on
        /// {{a{{b}}}}: the outer {{ is consumed, [^{}]+ takes a, {{ pushes, b is taken, }} pops,
        /// the next }} finds c empty and ends the loop, and the final \}\} closes, so the whole
        /// string matches. A single { or } inside braces stops the match. The other alternatives
        /// stop lazily at the first ], so [mod_param:x]y] yields [mod_param:x].
        /// </summary>
        public const string REGEX_OUTER_VARIABLE_MOD_PARAMS_REFERENCES = @"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|\[mod_param:.*?\]|\[mod_param_lc:.*?\]";

        /// <summary>
        /// Lower-case operation names of the kind carried in a leaf's operation attribute
        /// (ECTD_XML_LEAF_OPERATION); ordinal comparison with these values is case-sensitive.
        /// </summary>
        public const string ECTD_OPERATION_NEW = "new";
        public const string ECTD_OPERATION_APPEND = "append";
        public const string ECTD_OPERATION_REPLACE = "replace";
        public const string ECTD_OPERATION_DELETE = "delete";

        public const string PDF_WEB_LINK_PATTERN = @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://";
        #endregion

        #region Misc. String Constants

        public const string HIDDEN_SECRET_PLACEHOLDER = "HIDDEN SECRET";

        /// <summary>
        /// Culture name in language-region form, as CultureInfo.GetCultureInfo accepts it; it names
        /// U.S. English specifically rather than the neutral en culture.
        /// </summary>
        public const string CULTURE_EN = "en-US";
        /// <summary>
        /// Part 1 ends with a dot and part 2 begins with one, so joining part 1, a name such as
        /// RESOURCE_GENERAL and part 2 needs no added separator and yields a dotted name ending in
        /// General.resources.resx. RESOURCE_WEBPANEL is a prefix of RESOURCE_WEBPANEL_NG, so a
        /// StartsWith test for the shorter name also matches the longer one.
        /// </summary>
        public const string RESOURCE_XML_CUSTOM_PART1 = "ZALVAVIA.Automator.";
        public const string RESOURCE_XML_PART2 = ".resources.resx";
        public const string RESOURCE_GENERAL = "General";
        public const string RESOURCE_EXTENSIONS = "Extensions";
        public const string RESOURCE_WEBPANEL_NG = "webPanelNG";
        public const string RESOURCE_WEBPANEL = "webPanel";

        /// <summary>
        /// Resource key templates filled with string.Format. The slot {0} takes the item, setting,
        /// extension or rule part named in the template, and {1}, where present, the second part.
        /// For example, I18N_EXTENSION_PARAM with pdf and dpi gives i18n_extension_pdf_param__dpi.
        /// The double underscore before {1} keeps the two parts apart even when the first contains
        /// single underscores.
        /// </summary>
        public const string I18N_PROFILE_ITEM_NAME = "i18n_item_{0}_name";
        public const string I18N_PROFILE_SETTING_NAME = "i18n_profile_setting_name_{0}";
        public const string I18N_EXTENSION_PARAM = "i18n_extension_{0}_param__{1}";
        public const string I18N_EXTENSION_PARAM_LONGTEXT = "i18n_extension_{0}_param_longtext__{1}";
        public const string I18N_EXTENSION = "i18n_extension_{0}";
        public const string I18N_RULE_HELP = "i18n_rule_{0}_help";
        public const string I18N_RULE_SHORTTEXT = "i18n_rule_{0}_shorttext";
        public const string I18N_RULE_REPORT = "i18n_rule_{0}_report";
        /// <summary>
        /// With R1 and 3, I18N_RULE_REPORT_COLUMN yields i18n_rule_R1_report_column__3.
        /// I18N_RULE_IMPL_SUBJECT uses single underscores around both slots, so R1 and 2 give
        /// i18n_rule_R1_impl_2_subject. Supplying fewer arguments than slots makes string.Format
        /// throw FormatException instead of leaving a slot empty.
        /// </summary>
        public const string I18N_RULE_REPORT_COLUMN = "i18n_rule_{0}_report_column__{1}";
        public const string I18N_RULE_IMPL_SUBJECT = "i18n_rule_{0}_impl_{1}_subject";
        public const string I18N_RULE_TRIGGERED_AFFECTED_RULES = "i18n_rule_triggered_affected_rules";
        public const string I18N_RULE_ERROR_PROCESSING = "i18n_rule_error_processing";
        public const string I18N_RULE_NOT_FOUND = "i18n_rule_not_found";

        //rules
        public const string I18N_TXT_RPT_ERROR = "i18n_txt_rpt_error";
        public const string I18N_TXT_DETAILS = "i18n_txt_details";
        public const string I18N_TXT_DETAILS_INFO = "i18n_txt_details_info";

        public const string I18N_PROFILE_NOT_LICENSED_PLEASE_CHANGE = "i18n_profile_not_licensed_please_change";
        public const string I18N_PROFILE_NOT_LICENSED = "i18n_profile_not_licensed";
        public const string I18N_PROFILE_ID_NOT_LICENSED = "i18n_profile_id_not_licensed";


        //reporting
        public const string I18N_UNPROTECTED_PROFILE_NOT_ALLOWED = "i18n_unprotected_profile_not_allowed";
        public const string I18N_CUSTOMER_PROTECTED_PROFILE_NOT_ALLOWED = "i18n_customer_protected_profile_not_allowed";
        public const string I18N_ENCRYPTED_PROFILE_NOT_LICENSED_NO_KEY = "i18n_encrypted_profile_not_licensed_no_key";
        public const string I18N_ENCRYPTED_PROFILE_NOT_LICENSED_WRONG_KEY = "i18n_encrypted_profile_not_licensed_wrong_key";
        public const string I18N_ENCRYPTED_PROFILE_NOT_LICENSED_WRONG_SN = "i18n_encrypted_profile_not_licensed_wrong_sn";
        
        /// <summary>
        /// Keys in this group begin with i18n_rpt_, i18n_txt_rpt_ or __I18N_, and a constant name
        /// does not always mirror its value (I18N_TXT_RPT_SEQUENCE_NOT_NUMERIC holds
        /// i18n_rpt_sequence_not_numeric), so search by value when tracing a key into resource
        /// files.
        /// </summary>
        public const string I18N_TXT_RPT_SEQUENCE_NOT_NUMERIC = "i18n_rpt_sequence_not_numeric";
        public const string I18N_TXT_RPT_CANNOT_LOAD_PREV_SEQUENCE = "i18n_rpt_cannot_load_previous_sequence";
        public const string I18N_TXT_RPT_CANNOT_LOAD_INITIAL_SEQ_INDEX_FILE = "i18n_rpt_cannot_load_initial_sequence_index_file";
        public const string I18N_TXT_RPT_CANNOT_PROCESS_FILE = "i18n_rpt_cannot_process_file";
        public const string I18N_TXT_RPT_CANNOT_PROCESS_INDEX_FILE = "i18n_rpt_cannot_process_index_file";
        public const string I18N_TXT_RPT_CANNOT_LOAD_INDEX_FILE = "i18n_rpt_cannot_load_index_file";
        public const string I18N_TXT_RPT_CANNOT_LOAD_FILE = "i18n_rpt_cannot_load_file";
        public const string I18N_TXT_RPT_CANNOT_FIND_FILE = "i18n_rpt_cannot_find_file";
        public const string I18N_TXT_RPT_CANNOT_FIND_FILE_OR_FOLDER = "i18n_rpt_cannot_find_file_or_folder";
        public const string I18N_TXT_RPT_CANNOT_FIND_FOLDER = "i18n_rpt_cannot_find_folder";
        public const string I18N_TXT_RPT_CANNOT_FIND_REQUIRED_BACKBONE = "i18n_rpt_cannot_find_required_backbone";
        public const string I18N_RPT_NOTE = "__I18N_RPT_NOTE";
        public const string I18N_TXT_RPT_CANNOT_LOAD_INDEX_FILE_FOR_RELATED_SEQUENCE = "i18n_txt_rpt_cannot_load_index_file_for_related_sequence";
        public const string I18N_TXT_RPT_NO_BACKBONES_FOUND = "i18n_rpt_no_backbones_found";
        public const string I18N_RPT_NO_ACCEPTABLE_BACKBONES_FOUND = "i18n_rpt_no_acceptable_backbones_found";
        public const string I18N_TXT_RPT_PLEASE_CHECK_INTERNET = "i18n_txt_rpt_please_check_internet"; //Please check internet conn FDA or IFDA file will not open

        /// <summary>
        /// The letters A to D only tell the four constants apart; the values name the distinct
        /// cases.
        /// </summary>
        public const string I18N_USAGE_NOT_LICENSED_A = "i18n_usage_not_licensed_version_file_invalid";
        public const string I18N_USAGE_NOT_LICENSED_B = "i18n_usage_not_licensed_version_not_available";
        public const string I18N_USAGE_NOT_LICENSED_C = "i18n_usage_not_licensed_caller_not_registered";
        public const string I18N_USAGE_NOT_LICENSED_D = "i18n_usage_not_licensed_caller_requires_other_license";

        public const string I18N_PROFILE_NOT_FOUND = "i18n_profile_not_found";
        public const string I18N_LICENSE_EXPIRATION = "i18n_license_expiration";
        public const string I18N_LICENSE_EXPIRED = "i18n_license_expired";
        public const string I18N_LICENSE_INVALID_SERIALNO = "i18n_license_invalid_serialno";
        public const string I18N_LICENSE_NOT_FOUND_OR_INVALID = "i18n_license_not_found_or_invalid";

        public const string I18N_APPLICATION_FILE_DOES_NOT_EXIST = "i18n_application_file_does_not_exist";
        public const string I18N_APPLICATION_DOES_NOT_EXIST = "i18n_application_does_not_exist";

        public const string I18N_RESULTS_ARE_INCOMPLETE = "i18n_results_are_incomplete";
        public const string I18N_RESULTS_ARE_INCOMPLETE2 = "i18n_results_are_incomplete2";
        public const string I18N_REPORT_FOLDER_DOES_NOT_EXIST = "i18n_report_folder_does_not_exist";
        public const string I18N_PLEASE_WAIT = "i18n_please_wait";
        public const string I18N_ENABLED = "i18n_enabled";
        public const string I18N_DISABLED = "i18n_disabled";
        public const string I18N_REPORT_FOLDER_COLLISION = "i18n_report_folder_collision";
        public const string I18N_ALTROOT_FOLDER_MISMATCH = "i18n_altroot_folder_mismatch";
        public const string I18N_ALTROOT_FOLDER_TOO_DEEP_GENERAL = "i18n_altroot_folder_too_deep_general";
        public const string I18N_ALTROOT_FOLDER_NOT_FOUND = "i18n_altroot_folder_not_found";
        public const string I18N_PROFILE_NOT_VALID = "i18n_profile_not_valid";
        public const string I18N_GENERATING_PDF_REPORT = "i18n_generating_pdf_report";
        public const string I18N_NOT_SUPPORTED_SINCE = "i18n_not_supported_since";

        public const string I18N_EXECUTION_SUSPENDED = "i18n_execution_suspended";
        public const string I18N_NOTHING_TO_DO_FOR_BULK_REQUEST = "i18n_nothing_to_do_for_bulk_request";


        public const string I18N_JOB_SCHEDULING_JOBID_ONLY_WHEN_RUNNING_ONCE = "i18n_job_scheduling_jobid_only_when_running_once";
        public const string I18N_JOB_SCHEDULING_JOBID_INVALID_CHARS = "i18n_job_scheduling_jobid_invalid_chars";
        public const string I18N_JOB_SCHEDULING_INVALID_SCHEDULE = "i18n_job_scheduling_invalid_schedule";

        #endregion

        #region Error, Exception & Error-/Exception-Codes

        /// <summary>
        /// Exception codes of ten characters each.
        /// </summary>
        public const string EXC_CON = "EVCON00001";
        public const string EXC_EXT = "EVEXT00001";
        public const string EXC_NOT_IMPLEMENTED = "EVNOTIMPL0";

        #endregion

        #region File Extensions, Types, Forbidden Characters & more...

        /// <summary>
        /// Extensions include the leading dot, matching what Path.GetExtension returns (.xml for
        /// a.xml). FILE_FILTER_XML is a wildcard pattern of the kind Directory.GetFiles takes, and
        /// FILE_TYPE_PDF has no dot. FILE_EXTENSION_PROFILE equals FILE_EXTENSION_XML, so the
        /// extension alone does not tell a profile from other XML files.
        /// </summary>
        public const string FILE_EXTENSION_HTML = ".html";
        public const string FILE_EXTENSION_XML = ".xml";
        public const string FILE_FILTER_XML = "*.xml";
        public const string FILE_EXTENSION_PROFILE = ".xml";

        public const string FILE_EXTENSION_PDF = ".pdf";
        public const string FILE_TYPE_PDF = "pdf";
        public const string FILE_EXTENSION_ZIP = ".zip";
        #endregion

        #region Action, Runtime & Profile Object Identifiers

        /// <summary>
        /// The same delimiters that REGEX_VARIABLE_REFERENCE and
        /// REGEX_OUTER_VARIABLE_MOD_PARAMS_REFERENCES look for; text wrapped as {{name}} is what
        /// those patterns find.
        /// </summary>
        public const string PROFILE_VARIABLE_REFERENCE_START = "{{";
        public const string PROFILE_VARIABLE_REFERENCE_END = "}}";
        public const string PROFILE_END_WORKFLOW = "[End Workflow]";
        public const string RUNTIME_VARIABLE_REGEX_PREFIX = "[regex]";
        /// <summary>
        /// Filled with string.Format: x gives [mod_param:x] or [mod_param_lc:x], the forms matched
        /// by the last two alternatives of REGEX_OUTER_VARIABLE_MOD_PARAMS_REFERENCES. A value
        /// containing ] ends the lazy match there early, so [mod_param:a]b] is read as
        /// [mod_param:a].
        /// </summary>
        public const string PROFILE_MOD_PARAM_EXPRESSION = "[mod_param:{0}]";
        public const string PROFILE_MOD_PARAM_EXPRESSION_LC = "[mod_param_lc:{0}]";
        /// <summary>
        /// Each prefix is its expression up to the {0} slot. They do not overlap: after [mod_param,
        /// the plain form continues with : and the lc form with _, so
        /// StartsWith(PROFILE_MOD_PARAM_PREFIX) is false for [mod_param_lc:x], and the reverse also
        /// holds.
        /// </summary>
        public const string PROFILE_MOD_PARAM_PREFIX = "[mod_param:";
        public const string PROFILE_MOD_PARAM_PREFIX_LC = "[mod_param_lc:";
        public const string PROFILE_MOD_PARAM_INDEX = "#index";

        /// <summary>
        /// CUSTOM_VALUE_PREFIX is the start of all three custom_enum markers, so one StartsWith
        /// test catches [custom_enum], [custom_enum_ignorecase] and [custom_enum_regex], but
        /// neither XML marker. [xml] is not a prefix of [xml_with_dtd], because their fifth
        /// characters are ] and _.
        /// </summary>
        public const string CUSTOM_VALUE_PREFIX = "[custom_enum";
        public const string CUSTOM_ENUM_NORMAL = "[custom_enum]";
        public const string CUSTOM_ENUM_IGNORECASE = "[custom_enum_ignorecase]";
        public const string CUSTOM_ENUM_REGEX = "[custom_enum_regex]";
        public const string CUSTOM_ENUM_XML = "[xml]";
        public const string CUSTOM_ENUM_XML_PARSE_DTD = "[xml_with_dtd]";

        public const string PROFILE_DEPENDSON_SUSPEND = "[*]";

        /// <summary>
        /// Ends in a colon and is 13 characters long, so Substring(PROFILE_SNAPSHOT_INFO.Length)
        /// returns exactly the text after the marker when a string starts with it.
        /// </summary>
        public const string PROFILE_SNAPSHOT_INFO = "SnapshotInfo:";
        public const string PROFILE_DEPENDSON_RESUME_AT = "[resume_at]";
        public const string PROFILE_DEPENDSON_TEXT = "[text]";
        public const string PROFILE_DEPENDSON_TEXT_SUFFIX_MANUAL_RESUME = "[manually]";
        public const string PROFILE_DEPENDSON_TEXT_SUFFIX_TRIGGER_RESUME = "[trigger]";

        public const string PROFILE_RESUME_AT = "profile_resume_at";

        #endregion

        #region Persistence file names 

        /// <summary>
        /// Bare file names without a folder; they have to be combined with a folder, for instance
        /// through Path.Combine, before any file access.
        /// </summary>
        public const string PERSISTENCE_FILE_RUNTIMEVARIABLES = "RuntimeVariables.xml";
        public const string PERSISTENCE_FILE_PROFILEVARIABLES = "ProfileVariables.xml";
        public const string BASELINE_OPTIMIZATION_CACHE_FILE = "optimization.cache";

        public const string AUTOMATOR_MODULES_FOLDER = "AutomatorModules";

        public const string DOCUMENTATION_FOLDER = "Documentation";

        /// <summary>
        /// Spelled differently from RUNTIME_VARIABLE_REGEX_PREFIX: this one is RegEx: with a colon
        /// and mixed case, the other [regex] in brackets and lower case, so each marker must be
        /// tested in its own spelling.
        /// </summary>
        public const string GROUP_ATTRIBUTE_REGEX_PREFIX = "RegEx:";
        #endregion

        #region Runtime Variables

        /// <summary>
        /// Runtime variable names in this group begin with r_. Several come in sets, such as
        /// R_SEQUENCE_PATH with _BACKSLASH and _ORIGINAL companions, and R_APP_PATH likewise; the
        /// names alone do not show which separator the plain variant holds.
        /// </summary>
        public const string R_SYSTEMVERSION = "r_systemversion";
        public const string R_SEQUENCE_PATH_BACKSLASH = "r_sequence_path_backslash";
        public const string R_SEQUENCE_PATH = "r_sequence_path";
        public const string R_SEQUENCE_PATH_ORIGINAL = "r_sequence_path_original";

        public const string R_APP_PATH_PARENT = "r_app_path_parent";
        public const string R_APP_SINGLE_FILE = "r_app_single_file";
        public const string R_APP_PATH = "r_app_path";
        public const string R_APP_PATH_ORIGINAL = "r_app_path_original";
        public const string R_APP_PATH_BACKSLASH = "r_app_path_backslash";
        public const string R_APP_NAME = "r_app_name";
        public const string R_APP_FOLDER = "r_app_folder";
        public const string R_APP_FORMAT = "r_app_format";
        public const string R_APP_SEQUENCE = "r_app_sequence";

        public const string R_CONFIG_PATH = "r_config_path";
        public const string R_CONFIG_PATH_BACKSLASH = "r_config_path_backslash";

        public const string R_REPORT_PATH = "r_report_path";
        public const string R_REPORT_PATH_BACKSLASH = "r_report_path_backslash";
        public const string R_REPORT_FORMAT = "r_report_format";
        public const string R_REPORT_ZIP_FILE = "r_report_zip_file";

        public const string R_USER_ID = "r_user_id";
        public const string R_USER_NAME = "r_user_name";

        public const string R_BACKBONES_FOUND = "r_backbones_found";
        public const string R_BACKBONES_FOUND_CURRENT_SEQUENCE = "r_backbones_found_current_sequence";
        public const string R_BACKBONES_FOUND_PREVIOUS_SEQUENCES = "r_backbones_found_previous_sequences";
        public const string R_BACKBONES_FOUND_NEXT_SEQUENCES = "r_backbones_found_next_sequences";

        public const string R_WEBLINK_PATTERN = "r_weblink_pattern"; //applies to PDF generation
        public const string R_PDF_TOTAL_PAGES = "r_pdf_total_pages";
        public const string R_MAX_THREADS = "r_max_threads";
        public const string R_SHOW_THREADS = "r_show_threads";
        public const string R_TRIGGERED_PROFILE = "r_triggered_profile";
        public const string R_TRIGGERED_PROFILE_DESC = "r_triggered_profile_desc";
        public const string R_TRIGGERED_PROFILE_FALLBACK = "r_triggered_profile_fallback";
        public const string R_TRIGGERED_PROFILE_FALLBACK_DESC = "r_triggered_profile_fallback_desc";
        public const string R_TRIGGERED_PROFILE_WAIT_BEFORE_SWITCH = "r_triggered_profile_wait_before_switch";

        // RUNTIME_DATA SPECIFIC
        public const string R_CAN_RESUME = "r_can_resume";
        public const string R_RESUMED_MANUALLY_USER_ID = "r_resumed_manually_user_id";
        public const string R_RESUMED_MANUALLY_USER = "r_resumed_manually_user";
        public const string R_RESUMED_MANUALLY_DATA = "r_resumed_manually_data";
        public const string R_RESUME_FAILURE_RESPONSE = "r_resume_failure_response";
        public const string R_CULTURE = "r_culture";

        // Only used for runtime check or snapshot verification
        public const string R_IS_CONFIGURED_RESUMEPOINT = "r_is_configured_resumepoint";

        //trace, debugging, logging
        public const string R_LOG_FILE = "r_log_file";
        public const string R_LOG_FILE_ACTUAL = "r_log_file_actual";
        public const string R_LOG_ENABLED = "r_log_enabled";
        public const string R_LOG_DEBUG_WFE = "r_log_debug_wfe";
        public const string R_LOG_SEPARATION_ENABLED = "r_log_separation_enabled";
        public const string R_LOG_LEVEL = "r_log_level"; //Enum LogEventLevel        
        public const string DEFAULT_LOG_LEVEL = "Info";

        //for laser automator service. Not required for standard automator
        public const string R_WORKFLOW_SERVICE_URL = "r_workflow_service_url";
        public const string R_WORKFLOW_SERVICE_TOKEN = "r_workflow_service_token";
        public const string R_WORKFLOW_SERVICE_IS_AUTOMATOR = "r_workflow_service_is_automator";

        // Raw progress info only required for the service
        public const string R_PROGRESS_INFO_PERCENT = "r_progress_info_percent";
        public const string R_PROGRESS_INFO_TEXT = "r_progress_info_text";
        public const string R_PROGRESS_INFO_STEP_PERCENT = "r_progress_info_step_percent";
        public const string R_PROGRESS_INFO_STEP_TEXT = "r_progress_info_step_text";
        public const string R_STOP_PROGRESS_REPORTING = "r_stop_progress_reporting";
        public const string R_PROGRESS_CURRENT_GROUP_GUID = "r_progress_current_group_guid";
        public const string R_PROGRESS_CURRENT_ACTIVITY_GUID = "r_progress_current_activity_guid";

        //ADAM Specific Runtime Variables
        public const string R_ADAM_SYSTEMVERSION = "r_adam_systemversion";
        public const string R_ADAM_SNAPSHOT_PATH = "r_adam_snapshot_path";
        public const string R_ADAM_PROGRESS_TEXT = "r_adam_progress_text";
        public const string R_ADAM_PROGRESS_PERCENTAGE = "r_adam_progress_percentage";
        /// <summary>
        /// R_EXECUTION_MODE is a variable name, while the two texts next to it, resuming and
        /// running, are plain lower-case values without the r_ prefix.
        /// </summary>
        public const string R_EXECUTION_MODE = "r_execution_mode";
        public const string EXECUTION_MODE_RESUMING = "resuming";
        public const string EXECUTION_MODE_RUNNING = "running";

        public const string R_MODULE_CONTEXT_ACTIVITY = "r_module_context_activity";
        public const string R_INVOKE_ITEM_CONTEXT_ACTIVITY = "r_invoke_item_context_activity";

        /// <summary>
        /// Type-marking name prefixes. R_MAX_CACHED_PDF starts with r_int_, while
        /// R_KEEP_TRIGGER_REPORTS and R_BOOL_SORT_LINKS_BEFORE_DESTINATION_CHECK start with
        /// r_bool_, and all three also begin with r_. The two prefixes differ at the third
        /// character, so a test for r_int_ never matches an r_bool_ name.
        /// </summary>
        public const string RUNTIME_DATA_TYPE_PREFIX_INT = "r_int_";
        public const string RUNTIME_DATA_TYPE_PREFIX_BOOL = "r_bool_";

        public const string R_MAX_CACHED_PDF = "r_int_max_cached_pdf";
        public const string R_KEEP_TRIGGER_REPORTS = "r_bool_keep_trigger_reports";
        public const string R_BOOL_SORT_LINKS_BEFORE_DESTINATION_CHECK = "r_bool_sort_links_before_destination_check";

        //used by XmlHelper...
        public const string R_NAMESPACEMANAGER = "[nsmgr][ParseDTD={0}]{1}";
        /// <summary>
        /// These three are key formats, not variable names: {0} takes the DTD-parsing flag and {1}
        /// a further identifier. string.Format with true and a.xml gives
        /// [xdoc][ParseDTD=True]a.xml, since a bool formats as True or False. The same document
        /// with and without DTD parsing therefore yields two distinct keys. The three different
        /// leading tags keep namespace-manager, document and navigator keys apart.
        /// </summary>
        public const string R_XMLDOCUMENT = "[xdoc][ParseDTD={0}]{1}";
        public const string R_XPATHNAVIGATOR = "[xpathnavigator][ParseDTD={0}]{1}";

        //OEM clients for report
        public const string R_CLIENTS_LICENSE_TEXT_FOR_REPORT = "r_clients_license_text_for_report";

        #endregion

        #region Profile Variables

        public const string P_PROFILE_LOCALIZEDNAME = "p_name"; //won't use pfofile. prefix cause it's used in results html
        public const string P_PROFILE_FULLPATHNAME = "p_fullpathname";
        public const string P_PROFILE_FULLPATHNAME1 = "p_profile_fullpathname"; // used in reportgenerator
        public const string P_PROFILE_PATH = "p_profile_path";
        public const string P_PROFILE_PATH_BACKSLASH = "p_profile_path_backslash";

        /// <summary>
        /// G is the .NET general date/long time standard format, so the output follows the culture
        /// in use: the same DateTime prints with a different order and different separators under
        /// en-US than under a culture such as de-DE.
        /// </summary>
        public const string P_PROFILE_DEFAULT_DATETIME_FORMAT = "p_profile_default_datetime_format";   //uses CultureInfo ("G") Default for Culture
        public const string DEFAULT_DATETIME_FORMAT = "G";

        public const string P_PROFILE_PROGRESS_ANCHOR_COUNT = "p_progress_anchor_count";
        public const string P_PROFILE_PROGRESS_ANCHORS_COMPLETED = "p_progress_anchors_completed";

        public const string P_PROFILE_PROGRESS_MAIN_PERCENTAGE = "p_progress_main_percentage";
        public const string P_PROFILE_PROGRESS_MAIN_TEXT = "p_progress_main_text";

        public const string P_PROFILE_PROGRESS_STEP_PERCENTAGE = "p_progress_step_percentage";
        public const string P_PROFILE_PROGRESS_STEP_TEXT = "p_progress_step_text";
        public const string P_PROFILE_PROGRESS_CUSTOM = "p_progress_custom";

        /// <summary>
        /// A format, not a profile variable name: with x and a.pdf it yields [checksum][x]a.pdf.
        /// Because it does not start with p_, a test for PREFIX_PROFILE_SETTING does not pick it
        /// up.
        /// </summary>
        public const string P_BACKBONE_CHECKSUM = "[checksum][{0}]{1}";

        // parts relevant when profile is used as triggered one
        public const string P_PROFILE_IS_TRIGGER = "p_profile_is_trigger";
        public const string P_PROFILE_RESUME_AT = "p_profile_resume_at";
        public const string P_PROFILE_RESTORE_REPORT_FROM = "p_profile_restore_report_from";

        // For bulk mode
        public const string P_SEQNUMBER_LENGTH = "p_seqnumber_length";

        // report relevant -> copy profile to new report folder vs. no need to do this now
        public const string P_CREATE_REPORT = "p_create_report";
        public const string P_COPY_PROFILE_TO_REPORT = "p_copy_profile_to_report";

        // custom parameters
        public const string PREFIX_CUSTOM_PARAM = "set_param_";
        public const string PREFIX_CUSTOM_ENABLE = "enable_item";
        public const string PREFIX_CUSTOM_DISABLE = "disable_item";
        public const string PREFIX_CUSTOM_SEVERITY = "set_severity_";

        // settings (+ who can edit them)
        public const string PREFIX_PROFILE_SETTING = "p_";
        /// <summary>
        /// A StartsWith test on these two prefixes sorts names by their value, not by their
        /// constant name: the P_PROFILE_PROGRESS_ names begin with p_progress_ and still count as
        /// profile names, while the job ticket keys (JOB_SETTING_TICKET_*) and
        /// PARAM_IMPLEMENTATION_INDEX begin with r_ and count as runtime names.
        /// </summary>
        public const string PREFIX_RUNTIME_SETTING = "r_";

        /// <summary>
        /// Some values drop part of their constant name: R_REPORT_CREATE_DATETIME_FOLDER holds
        /// r_create_datetime_folder, and R_REPORT_COMPILE_TO_MHT, R_REPORT_COMPRESS_TO_ZIP and
        /// R_REPORT_KEEP_RAW_XML_REPORTS also lack report_, so search by value when locating uses.
        /// </summary>
        public const string R_ALTERNATIVE_ROOT_PATHS = "r_alternative_root_paths";
        public const string R_APP_SEQUENCE_INITIAL = "r_app_sequence_initial";
        public const string R_REPORT_CREATE_DATETIME_FOLDER = "r_create_datetime_folder";
        public const string R_REPORT_COMPILE_TO_MHT = "r_compile_to_mht";
        public const string R_REPORT_COMPRESS_TO_ZIP = "r_compress_to_zip";
        public const string R_REPORT_GENERATE_PDF = "r_report_generate_pdf";
        public const string R_PROFILE_BLACKLIST_PDF_RENDITION = "r_profile_blacklist_pdf_rendition";
        public const string R_REPORT_KEEP_RAW_XML_REPORTS = "r_keep_raw_xml_reports";
        public const string R_REPORT_COPY_TO_ZIP_APPLICATION = "r_report_copy_to_zip_application";
        public const string R_REPORT_USE_OLD_STYLESHEET = "r_report_use_old_stylesheet";

        public const string P_REPORT_SPLIT_THRESHOLD = "p_report_split_threshold";

        public const string P_REPORT_TITLE = "p_report_title";
        public const string P_REPORT_DESCRIPTION = "p_report_description";
        public const string P_REPORT_BRANDINGTEXT = "p_report_branding_text";
        public const string P_REPORT_SHOW_USER = "p_report_show_user";
        public const string P_REPORT_SHOW_PDF_INFO = "p_report_show_pdf_info";
        public const string P_REPORT_STYLESHEET_MAIN = "p_report_stylesheet_main";
        public const string P_REPORT_STYLESHEET_SUMMARY = "p_report_stylesheet_summary";
        public const string P_USE_PROGRESS_VARIABLES = "p_use_progress_variables";

        //job management
        public const string R_APP_POOL_URL = "r_app_pool_url";
        public const string R_APP_POOL_PATH = "r_app_pool_path";
        public const string R_JOB_ID = "r_job_id";
        public const string R_ENGINE_LISTENER_ID = "r_engine_listener_id";
        public const string R_LOCAL_ENGINE_LISTENER = "r_local_engine_listener";
        public const string R_REPORT_POOL_URL = "r_report_pool_url";
        public const string R_REPORT_URL = "r_report_url";
        public const string R_REPORT_FILE_XML = "r_report_file_xml";

        // TO DEBUG MEMORY LEAKS
        public const string R_PDF_HELPER = "r_pdf_helper";

        // used for unit/system tests that require a 'simulated' virtual file system
        public const string R_UNIT_TEST_JOB_MANAGEMENT_CLIENT = "r_unit_test_job_management_client";

        // I18N_ settings are stored in resource.xml

        public const string R_USE_NEW_REPORTING = "r_use_new_reporting";

        // used for baseline optimization
        public const string R_BASELINE_OPTIMIZATION_ENABLED = "r_baseline_optimization_enabled";
        public const string R_BASELINE_OPTIMIZATION_CACHE_MAX_AGE_IN_HOURS = "r_baseline_optimization_cache_max_age_in_hours";
        public const string R_BASELINE_OPTIMIZATION_CACHE = "r_baseline_optimization_cache";
        public const string R_BASELINE_OPTIMIZATION_PREVIOUS_CACHE = "r_baseline_optimization_previous_cache";
        public const string R_BASELINE_OPTIMIZATION_SHOW_SKIPPED = "r_baseline_optimization_show_skipped";
        public const string R_BASELINE_OPTIMIZATION_DO_NOT_WRITE_CACHE = "r_baseline_optimization_do_not_write_cache";
        public const string R_BASELINE_OPTIMIZATION_PREVIOUS_CACHE_PATH = "r_baseline_optimization_previous_cache_path";
        public const string R_BASELINE_OPTIMIZATION_SKIP_PDF_WITH_FINDINGS_IF_UNCHANGED = "r_baseline_optimization_skip_pdf_with_findings_if_unchanged";

        public const string R_FOR_TESTING_ONLY_DELAY_CLEANUP = "r_for_testing_only_delay_cleanup";

        #endregion

        #region Naming Convention Handling
        public const string MODPARAM_LOOP_VAR = "loop_variable";
        public const string MODPARAM_LOOP_COMPLETION = "always_mark_loop_items_as_complete";
        #endregion

        #region Licensing Stuff

        public const string LICENSE_PROJECT_PREFIX = "_";
        public const string LICKEY_SERIALNUMBER = "lickey_serialno";
        public const string LICKEY_EXPIRATION = "lickey_expiration";
        public const string LICKEY_LICENSETYPE = "lickey_licensetype";
        public const string LICKEY_ENABLEFULLREPORT = "lickey_enablefullreport";
        public const string LICKEY_ISHARDWARELOCKED = "lickey_hardwarelock_enabled";
        /// <summary>
        /// Among the LICKEY_ keys, this is the one whose value starts with LICENSE_PROJECT_PREFIX
        /// instead of lickey_; the LICKEY_..._VALUE_ constants further down are values, not keys.
        /// </summary>
        public const string LICKEY_HARDWARECODE = "_hardware_id";

        public const string LICKEY_BRANDINGTEXT = "lickey_brandingtext";
        public const string LICKEY_COMPANY = "lickey_issued_to_company";
        public const string LICKEY_NAME = "lickey_issued_to_name";

        public const string LICKEY_EXTENSIONS = "lickey_extensions";

        /// <summary>
        /// Licence values rather than keys. The two ALL values are the same single asterisk, and
        /// JP_eCTD names one specific extension.
        /// </summary>
        public const string LICKEY_EXTENSIONS_VALUE_ALL = "*";
        public const string LICKEY_EXTENSIONS_VALUE_JP_ECTD = "JP_eCTD";

        public const string LICKEY_REGIONALS_VALUE_ALL = "*";

        public const string LICKEY_REGIONALS = "lickey_regionals";
        public const string LICKEY_REGIONAL_CODES = "lickey_regionalcodes";

        public const string LICKEY_LICENSE_ID = "lickey_licenseid";
        public const string LICKEY_SECURED_KEY_CONTAINER = "lickey_secured_key_container";
        public const string LICKEY_SECURED_ALG = "lickey_secured_alg";

        // new licensing
        public const string LICKEY_FEATURE_WEBPANEL = "lickey_feature_webpanel";
        public const string LICKEY_FEATURE_AM_WEBPANEL = "lickey_feature_am_webpanel";
        public const string LICKEY_FEATURE_JOBPROCESSING = "lickey_feature_jobprocessing";
        public const string LICKEY_FEATURE_ALLOW_VALIDATION_ON_SERVER = "lickey_feature_allow_validation_on_server";
        public const string LICKEY_FEATURE_XML_REPORTS = "lickey_feature_xml_reports";
        public const string LICKEY_FEATURE_SUMMARY_REPORTS = "lickey_feature_summary_reports";
        public const string LICKEY_FEATURE_AUTO_DETECT = "lickey_feature_auto_detect";
        public const string LICKEY_FEATURE_BASELINE_OPTIMIZATION = "lickey_feature_baseline_optimization";

        public const string LICKEY_FEATURE_PARALLEL_EXECUTION = "lickey_feature_parallel_execution";
        public const string LICKEY_FEATURE_EDITOR = "lickey_feature_editor";
        public const string LICKEY_FEATURE_VIEWER = "lickey_feature_viewer";
        public const string LICKEY_FEATURE_SCRIPTING = "lickey_feature_scripting";
        public const string LICKEY_FEATURE_DISTRIBUTED_SEQUENCES = "lickey_feature_distributed_sequences";
        public const string LICKEY_FEATURE_PROFILE_SWITCHING = "lickey_feature_profile_switching";
        public const string LICKEY_FEATURE_PROFILE_SIGNING = "lickey_feature_profile_signing";
        public const string LICKEY_FEATURE_CONSOLE = "lickey_feature_console";
        public const string LICKEY_FEATURE_COMMAND_LINE_SWITCHES = "lickey_feature_command_line_switches";
        public const string LICKEY_FEATURE_PROFILE_SAVING = "lickey_feature_profile_saving";
        public const string LICKEY_FEATURE_RULE_PARAM_MODIFICATION_UI = "lickey_feature_rule_param_modification_ui";
        public const string LICKEY_FEATURE_PROFILE_CONTENT_REPORT = "lickey_feature_profile_content_report";
        public const string LICKEY_FEATURE_ALLOW_RESX_CHANGES = "lickey_feature_allow_resx_changes";
        public const string LICKEY_FEATURE_ALLOW_UNSIGNED_PROFILES = "lickey_feature_allow_unsigned_profiles";
        public const string LICKEY_FEATURE_ALLOW_CUSTOMER_SIGNED_PROFILES = "lickey_feature_allow_customer_signed_profiles";
        public const string LICKEY_FEATURE_ALLOW_UI = "lickey_feature_allow_ui";

        public const string LICKEY_FEATURE_WEBPANEL_CONCURRENT_USERS = "lickey_feature_webpanel_concurrent_users";
        public const string LICKEY_FEATURE_WEBPANEL_CONFIGURED_USERS = "lickey_feature_webpanel_configured_users";
        public const string LICKEY_FEATURE_BATCHSERVIVE_PARALLEL_JOBS = "lickey_feature_batchservive_parallel_jobs";

        public const string LICKEY_FEATURE_MD5_PROOFREADER = "lickey_feature_md5_proofreader";

        public const string LICKEY_FEATURE_WORKFLOWEDITOR_ENCRYPTEDPROFILES = "lickey_workfloweditor_encryptedprofiles";

        public const string LICKEY_FEATURE_OEM_CLIENTS = "lickey_feature_oem_clients";
        public const string LICKEY_FEATURE_OEM_MODE = "lickey_feature_oem_mode";

        public const string LICKEY_LICENSED_PROFILES = "lickey_licensed_profiles";

        public const string LICKEY_ISSUED_TO_FOUNDATION = "lickey_issuedto";

        public const string LICENSE_FILE_NAME = "system.lic";
        public const string LICENSE_FILE_NAME_BASIC = "eValidatorBasic.lic";
        public const string I18N_LICENSE_PREFIX = "LIC_";
        /// <summary>
        /// Begins with I18N_LICENSE_PREFIX, so a StartsWith(LIC_) test also matches basic-licence
        /// texts; test for the longer LIC_BAS- first when the two must be told apart.
        /// </summary>
        public const string I18N_LICENSE_BASIC = "LIC_BAS-";

        #endregion

        #region Configuration Stuff

        public const string CONFIG_FILE_NAME = "system.config";
        public const string DEFAULT_ACTION_PARAM_CONFIG_FILE_NAME = "actionDefaults.xml";
        public const string DEFAULT_ACTION_PARAM_CONFIG_TEMPLATE_FILE_NAME = "actionDefaults.template.xml";
        public const string REPOSITORY_PROFILE_PARAMETERS = "ProfileParameters";

        // Config-File keys known by eValidator
        public const string CONFIG_KEY_APPLICATIONPATH = "application";
        public const string CONFIG_KEY_PROFILE = "profile";
        public const string CONFIG_KEY_REPORT = "report";
        public const string CONFIG_KEY_BINDER = "binder";
        public const string CONFIG_KEY_CULTURE = "culture";
        public const string CONFIG_KEY_CONFIG = "config";

        // ConfigFile keys
        public const string CONFIG_KEY_BATCHMODE = "batch_mode";

        public const string CONFIG_KEY_AUTOSTART = "auto_start";
        public const string CONFIG_KEY_SERIALNUMBER = "serial_number";
        public const string CONFIG_KEY_INITIAL_SEQUENCE_NUMBER = "initial_sequence_number";
        public const string CONFIG_KEY_PROMPTPROTECTED = "prompt_protected_profile_changes";
        public const string CONFIG_KEY_RECENTPROFILES = "recent_profiles";
        public const string CONFIG_KEY_REPORT_COMPRESS = "report_compress";
        public const string CONFIG_KEY_REPORT_COPYZIPTOAPP = "config_key_report_copyziptoapp";
        public const string CONFIG_KEY_REPORT_KEEPXML = "report_keep_xml";
        public const string CONFIG_KEY_REPORT_GENERATEPDF = "generate_pdf_report";
        public const string CONFIG_KEY_OFFLINE_VALIDATION = "offline_validation";
        public const string CONFIG_KEY_REPORT_USE_OLD_STYLESHEET = "report_use_old_stylesheet";
        public const string CONFIG_KEY_REPORT_DATETIMEFOLDER = "report_create_date_time_folder";
        public const string CONFIG_KEY_ADVANCEDRULEEDITING = "advanced_rule_editing";
        public const string CONFIG_KEY_ALTROOTFOLDER = "alt_root_folder";
        public const string CONFIG_KEY_MAX_THREADS = "max_threads";
        public const string CONFIG_KEY_MAX_CACHE_COUNT = "max_cache_count";
        public const string CONFIG_KEY_SHOW_THREADS = "show_threads";
        public const string CONFIG_KEY_REPORT_NO_DATE_TIME_FOLDER = "report_no_date_time_folder";
        public const string CONFIG_KEY_AUTO_CLOSE = "auto_close";
        public const string CONFIG_KEY_NO_PROMPT = "no_prompt";
        public const string CONFIG_KEY_NO_SAVE = "no_save";
        public const string CONFIG_KEY_PROFILE_FOR_AUTO_DETECTION = "profile_for_auto_detection";
        public const string CONFIG_KEY_USE_AUTO_DETECTION = "use_auto_detection";
        public const string CONFIG_KEY_ALLOW_BASELINE_OPTIMIZATION_IN_WORKSTATION = "allow_baseline_optimization_in_workstation";
        public const string CONFIG_KEY_USE_BASELINE_OPTIMIZATION = "use_baseline_optimization";

        public const string CONFIG_KEY_WORKFLOW_EXTENSIONS = "workflow_extensions";

        //ADAM Related Config variables
        public const string CONFIG_KEY_SECRET_VARIABLE_PREFIXES = "secret_variable_prefixes";
        public const string CONFIG_KEY_INCLUDE_SECRETS_IN_LOG = "include_secrets_in_log";
        public const string CONFIG_KEY_EXTENDED_RESULTS = "extended_results";
        public const string CONFIG_KEY_DISABLE_LONG_PATH_SUPPORT = "disable_long_path_support";

        // UI Related user config values

        public const string CONFIG_KEY_MAIN_WINDOW_WIDTH = "main_window_width";
        public const string CONFIG_KEY_MAIN_WINDOW_HEIGHT = "main_window_height";
        public const string CONFIG_KEY_SHOW_RED_GREEN_BLINDNESS_HELPER = "show_red_green_blindness_helper";
        public const string CONFIG_KEY_PROMPT_BEFORE_STARTING_TRIGGERED_PROFILE = "prompt_before_starting_triggered_profile";
        public const string CONFIG_KEY_SHOW_STEP_PROGRESS_VALUE = "show_step_progress_value";
        public const string CONFIG_KEY_SHOW_PROGRESS_INFO = "show_progress_info";

        public const string CONFIG_KEY_APP_FORMAT = "app_format";
        public const string CONFIG_KEY_FORMAT = "format";

        public const string CONFIG_KEY_STEP_PROGRESS_RATIO = "step_progress_ratio";

        public const string CONFIG_KEY_JOBWORKER_PROGRESS_TIMER = "jobworkerconsole_progress_timer";

        // tracing/logging
        public const string CONFIG_KEY_LOGTRACE = "log";
        public const string CONFIG_KEY_LOGTRACE_ENABLED = "log_enabled";
        public const string CONFIG_KEY_LOGTRACE_SPLITSIZE = "log_split_bytes";
        public const string CONFIG_KEY_LOGTRACE_SEPARATION = "log_separation";
        public const string CONFIG_KEY_LOG_MESSAGE_FORMAT = "log_message_format";
        public const string CONFIG_KEY_LOG_LEVEL = "log_level"; //Enum:  LogEventLevel

        public const string CONFIG_KEY_REST_LOG_SEPARATION = "rest_log_separation";

        // Options for automator web
        public const string CONFIG_KEY_INTERNAL_ACCESS_TOKEN = "internal_access_token";
        public const string CONFIG_KEY_REVERSE_PROXY_WEBSITE_NAME = "reverse_proxy_website_name";
        public const string CONFIG_KEY_REVERSE_PROXY_CHECK_REQUIREMENTS = "reverse_proxy_check_requirements";
        public const string CONFIG_KEY_REVERSE_PROXY_MAX_REQUEST_SIZE = "reverse_proxy_max_request_size";
        public const string CONFIG_KEY_USER_TIMEZONE_FALLBACK = "user_timezone_fallback";

        // configfile settings
        public const string CONFIG_SECTION_USERSETTINGS = "userSettings/eValidator.Properties.Settings";
        /// <summary>
        /// The slash separates the userSettings section group from the section name, the form
        /// ConfigurationManager.GetSection takes; in that .NET settings layout, each setting keeps
        /// its text in a child element named value.
        /// </summary>
        public const string CONFIG_SECTION_USERSETTINGS_ELEM_VALUE = "value";

        // file system paths/locations
        public const string CONFIG_FOLDER_PATH = @"ZALVAVIA Life Sciences\Automator\";
        /// <summary>
        /// Relative Windows folder paths. Of the five paths in this block, all but
        /// CONFIG_FOLDER_PATH_NOBACKSLASH end in a backslash, so appending a name by concatenation
        /// works for those four, while Path.Combine copes with both forms. CONFIG_FOLDER_PATH and
        /// CONFIG_FOLDER_PATH_AM hold the same text.
        /// </summary>
        public const string CONFIG_FOLDER_PATH_NOBACKSLASH = @"ZALVAVIA Life Sciences\Automator";
        public const string CONFIG_FOLDER_PATH_EV = @"ZALVAVIA Life Sciences\eValidator\";
        public const string CONFIG_FOLDER_PATH_AM = @"ZALVAVIA Life Sciences\Automator\";
        public const string CONFIG_FOLDER_PATH_ADAM = @"ZALVAVIA Life Sciences\ADAM\";
        public const string CONFIG_FOLDER_PATH_FOUNDATION = "Foundation";
        public const string CONFIG_FOLDER_RESOURCES = "Resources";
        public const string CONFIG_FOLDER_PROFILES = "Profiles";
        /// <summary>
        /// Nests Expired inside the Profiles folder using a backslash separator; on a system whose
        /// separator is / that backslash stays part of the folder name.
        /// </summary>
        public const string CONFIG_FOLDER_PROFILES_EXPIRED = @"Profiles\Expired";
        public const string CONFIG_FOLDER_STYLES = "Styles";
        public const string CONFIG_FOLDER_NAMING = "Naming";
        public const string CONFIG_FOLDER_DTDS = "DTD";
        public const string CONFIG_FOLDER_REPOSITORIES = "Repositories";
        public const string CONFIG_FOLDER_LOCKS = "Locks";
        public const string CONFIG_PROFILE_DEFINITIONS_FILE = "Definitions.xml";

        // misc. appSettings (FOR Automator SERVICE USE ONLY  - NOT 'workstation automator')
        public const string CONFIG_SECTION_APPSETTINGS = "appSettings";
        /// <summary>
        /// Key read from the appSettings section. A certificate thumbprint is the hex SHA-1 hash of
        /// the certificate, the value that X509Store certificate lookup with
        /// X509FindType.FindByThumbprint accepts.
        /// </summary>
        public const string CONFIG_APPSETTING_CERTIFICATE2_THUMBPRINT = "X509Certificate2_ThumbPrint";

        /// <summary>
        /// Public RSA key in the XML RSAKeyValue layout, a Base64 Modulus and Exponent, as
        /// RSA.FromXmlString reads it. It holds no private parameters, so it can verify signatures
        /// or encrypt but cannot sign or decrypt. Any edit to the text changes the key, and every
        /// check made with it changes too.
        /// </summary>
        public const string CONFIG_VERSION_PUBLIC_KEY = @"<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// A second key in the same layout with a different modulus, so a signature made for one of
        /// the two keys does not verify under the other.
        /// </summary>
        public const string CONFIG_CUSTOMER_PUBLIC_KEY = @"<RSAKeyValue><Modulus>rnmkE9BYw65NizlE+nZtgE296M9HSLDpjDhZ9lGO7EzQ8tfQQ5LJCWLJZ1BJkAsiSpXqWlTekBxJQMGhODGfXmZeHXWoHkiWNjldAykvWFdubXSUySEcCAKuSdHVJ1Vzf8Rjw8O+KObDBqjjh0POrWfeBt5abz9SBQQxAbtQnW8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public const string CONFIG_REST_ENDPOINTS = "jobhandler_svc_rest_endpoints";                // List (Array) of connecting endpoint 
        public const string CONFIG_SCHEDULER_SERVICE_ENDPOINT = "scheduler_service_endpoint";        // The endpoint with the scheduler
        public const string CONFIG_ENGINE_LISTENER_ENDPOINT = "engine_listener_endpoint";          // The endpoint for the engine listener


        //This controls how long to wait for a response when we get a timeout
        public const string CONFIG_KEY_ENGINE_LISTENER_REQUEST_TIMEOUT = "jobhandler_svc_engine_listener_request_timeout";
        public const string CONFIG_KEY_ABORT_JOB_AFTER_LISTENER_TIMEOUT = "jobhandler_svc_abort_job_after_listener_timeout";
        #endregion

        #region eCTD-, Foundation- & STF- File Structure / Processing Specific

        // eCTD Specific XPaths -- See ECTDProcessor.cs

        public const string ECTD_XPATH_LEAF = "//xxx:leaf";
        public const string ECTD_XPATH_LEAF_BY_ID = "//xxx:leaf[@ID='{0}']";
        public const string ECTD_XPATH_HREFS = @"//xxx:leaf/@xlink:href";
        /// <summary>
        /// Relative expressions starting with @, which read an attribute of the node they are
        /// evaluated on, typically a leaf selected by the expressions above. ECTD_XML_LEAF_HREF
        /// also needs the xlink prefix registered.
        /// </summary>
        public const string ECTD_XML_LEAF_OPERATION = "@operation";
        public const string ECTD_XML_LEAF_CHECKSUM = "@checksum";
        public const string ECTD_XML_LEAF_MODIFIED_FILE = "@modified-file";
        public const string ECTD_XML_LEAF_ID = "@ID";
        public const string ECTD_XML_LEAF_HREF = "@xlink:href";
        public const string ECTD_XML_STUDY = "study";
        /// <summary>
        /// The # separates a path from its fragment in a URI reference: a.pdf#page=2 splits into
        /// a.pdf and page=2, and an href without # yields one part only.
        /// </summary>
        public const string ECTD_XML_LEAF_HREF_SEPARATOR = "#";
        public const string ECTD_XPATH_DTD_VERSION = @"//@dtd-version";
        public const string ECTD_SUBMISSION_UNIT_FILE_NAME = "submissionunit.xml";

        // STF-20 Specific XPath -- See StfProcessor.cs 
        public const string STF_XPATH_CONTENT = @"//doc-content";
        /// <summary>
        /// Two forms of the content reference: the xlink:href attribute of doc-content, and, in
        /// STF_XPATH_CONTENT_HREF_STF20, a property child whose name attribute is leaf-id. Titles
        /// likewise come from study-identifier/title or from document-identifier/title. Apart from
        /// xlink, these XPaths use no prefix, so in XPath 1.0 they do not match elements that sit
        /// in a default namespace.
        /// </summary>
        public const string STF_XPATH_CONTENT_HREF = @"//doc-content/@xlink:href";
        public const string STF_XPATH_CONTENT_HREF_STF20 = @"//doc-content/property[@name='leaf-id']";
        public const string STF_XML_ATTR_VERSION_IN_LEAF = "@version";
        public const string STF_XPATH_STUDY_ID = @"//study-identifier/study-id";
        public const string STF_XPATH_STUDY_TITLE = @"//study-identifier/title";
        public const string STF_XPATH_STUDY_TITLE_20 = @"//document-identifier/title";

        #endregion

        #region Automator / eValidator Profile- & Submission Unit File Specific (xml)

        // Values of Header variables Profiles: 
        // 'Profiles' and Naming Conventions: 'Naming'
        public const string PROFILE_FORMAT_ECTD = "eCTD";
        /// <summary>
        /// Format values are compared as exact text. VNeeS contains NeeS, so a Contains or EndsWith
        /// test for PROFILE_FORMAT_NEES also matches PROFILE_FORMAT_VNEES, while an equality test
        /// keeps them apart.
        /// </summary>
        public const string PROFILE_FORMAT_NEES = "NeeS";
        public const string PROFILE_FORMAT_VNEES = "VNeeS";
        public const string PROFILE_FORMAT_SEQUENCE_BASED = "SequenceBased";
        public const string PROFILE_FORMAT_FILE = "File";
        public const string PROFILE_FORMAT_APP_BASED = "AppBased";
        public const string PROFILE_FORMAT_NONE = "None";

        public const string PARAM_IMPLEMENTATION_INDEX = "r_implementationindex";
        public const string PARAM_RULE_FAILED_BOOL = "save_rule_failed_to";// RVAR
        public const string PARAM_RULE_OUT_FILE = "out_file"; // requires RVAR
        public const string PARAM_RULE_OUT_VAR = "out_var"; //requires RVAR

        // Definition version file - For Profile-Navigator (Leaf/Backbone-Navigator)
        public const string XPATH_DEFINITIONS_VERSION = "//definitions/version";
        /// <summary>
        /// XPATH_DEFINITIONS_VERSION is absolute (//), while XPATH_DEFINITIONS_VERSION_FILE and the
        /// XML_DEFINITIONS_VERSION_ names are relative and evaluate against the node they are
        /// called on: those starting with @ read attributes, the others select child elements.
        /// </summary>
        public const string XPATH_DEFINITIONS_VERSION_FILE = "definition/file";
        public const string XML_DEFINITIONS_VERSION_CONTENTELEM = "xpath_contentelements";
        public const string XML_DEFINITIONS_VERSION_FILE_PATH = "@path";
        public const string XML_DEFINITIONS_VERSION_FILE_CHECKSUM = "@checksum";
        public const string XML_DEFINITIONS_VERSION_FILE_VALIDATION = "@validation";  // typically 'severe'
        public const string XML_DEFINITIONS_VERSION_FILE_TYPE = "@type";
        public const string XML_DEFINITIONS_VERSION_ID = "@id";  // can be used for RegEx -- precedence wins leaf until backbone is found
        public const string XML_DEFINITIONS_VERSION_NAMESPACE = "namespace";
        public const string XML_DEFINITIONS_VERSION_NAMESPACE_TAG = "@tag";
        public const string XML_DEFINITIONS_VERSION_DESCRIPTION = "@description";
        public const string XML_DEFINITIONS_VERSION_IDENTIFY = "xpath_identify";
        public const string XML_DEFINITIONS_VERSION_INDEXFILES = "indexfiles";
        public const string XML_DEFINITIONS_VERSION_NAMINGFILE = "@naming_file";
        public const string XML_DEFINITIONS_VERSION_NAMINGMODE = "@naming_mode";  // prefix, suffix, infix, regexp, strict
        public const string XML_DEFINITIONS_VERSION_NUMBER = "@versionno";
        public const string XML_DEFINITIONS_VERSION_SCHEMALOCATION = "schema_location";
        public const string XML_DEFINITIONS_VERSION_SCHEMANAMESPACE = "schema_namespace";
        public const string NAMING_MODE_STRICT = "strict";

        #endregion

        #region Job Related Constants (Filters/Status/Settings/Persistence)

        /// <summary>
        /// Filter names mix lower case and camel case (userId, CreatedAfter, CreatedBefore), so
        /// their exact spelling matters wherever they are matched ordinally.
        /// </summary>
        public const string JOB_FILTER_RESULTS = "results";
        public const string JOB_FILTER_USER_ID = "userId";
        public const string JOB_FILTER_USER = "user";                   // non-case sensitive
        public const string JOB_FILTER_PROFILE = "profile";             // non-case sensitive
        public const string JOB_FILTER_DESCRIPTION = "description";
        public const string JOB_FILTER_ABORTED = "aborted";
        /// <summary>
        /// Each status filter text equals its JOB_STATUS_ text only when case is ignored: open and
        /// Open, completed and Completed, and likewise for the other five, so mapping between them
        /// needs a case-insensitive comparison.
        /// </summary>
        public const string JOB_FILTER_PENDING = "open";
        public const string JOB_FILTER_COMPLETED = "completed";
        public const string JOB_FILTER_REMOVED = "removed";
        public const string JOB_FILTER_ARCHIVED = "archived";
        public const string JOB_FILTER_SUSPENDED = "suspended";
        public const string JOB_FILTER_EXECUTING = "executing";
        public const string JOB_FILTER_CREATED_AFTER = "CreatedAfter";
        public const string JOB_FILTER_CREATED_BEFORE = "CreatedBefore";

        public const string JOB_SESSION_INTERNAL = "6942-MIRELLA";             //MsgQueue does not respond to this sessionId
        public const string MSG_PROCESSING_FOLLOW_UP = "msg_processing_follow_up"; //used as resx value when undelying message is processed
        public const string MSG_RESUME_REQUESTED = "msg_resume_requested";

        /// <summary>
        /// Most job-setting keys begin with an underscore, unlike the workstation keys further
        /// down. Where an XPATH_JOB_SETTING_ constant exists, it repeats the key inside its
        /// predicate (_priority inside XPATH_JOB_SETTING_PRIORITY), so renaming a key here also
        /// means editing that XPath.
        /// </summary>
        public const string JOB_SETTING_RESULTS = "_results";
        public const string JOB_SETTING_CREATED = "_created";
        public const string JOB_SETTING_STARTED = "_started";
        public const string JOB_SETTING_STARTED_ORGTIME = "_started_orgtime"; // original started time for rerun jobs
        public const string JOB_SETTING_REMOVED = "_removed";
        public const string JOB_SETTING_DELETED = "_deleted";
        public const string JOB_SETTING_ARCHIVED = "_archived";
        public const string JOB_SETTING_ARCHIVED_USER_ID = "_archived_by_user_id";
        public const string JOB_SETTING_ARCHIVED_USER = "_archived_by_user";
        public const string JOB_SETTING_ABORTED = "_aborted";
        public const string JOB_SETTING_COMPLETED = "_completed";
        public const string JOB_SETTING_SUSPENDED = "_suspended";
        public const string JOB_SETTING_RESUMED = "_resumed";
        public const string JOB_SETTING_RESUME_DATA = "_resume_data";
        public const string JOB_SETTING_PROGRESS = "_progress_info";
        public const string JOB_SETTING_SNAPSHOT = "_snapshot";
        public const string JOB_SETTING_REPORT_FILE = "_report_file";
        public const string JOB_SETTING_REPORT_FILE_ZIP = "_report_file_zip";
        public const string JOB_SETTING_ERRORS = "_errors";
        public const string JOB_SETTING_CREATED_USER_ID = "_created_by_user_id";
        public const string JOB_SETTING_CREATED_USER = "_created_by_user";
        public const string JOB_SETTING_ABORTED_USER_ID = "_aborted_by_user_id";
        public const string JOB_SETTING_ABORTED_USER = "_aborted_by_user";
        public const string JOB_SETTING_REMOVED_USER_ID = "_removed_by_user_id";
        public const string JOB_SETTING_REMOVED_USER = "_removed_by_user";
        public const string JOB_SETTING_JOBID = "_jobid";
        public const string JOB_SETTING_PARENT_JOBID = "_parent_job_id";
        public const string JOB_SETTING_COMMENT = "_comment"; //FR: Comment 'job'
        public const string JOB_SETTING_EXECUTE_SCRIPT_WHEN_ABORTED = "_execute_script_when_aborted";
        public const string JOB_SETTING_STATUS = "_status";
        public const string JOB_SETTING_RESTORE_FROM_SNAPSHOT = "_restore_from_snapshot";

        /// <summary>
        /// These ticket keys start with r_ rather than an underscore, so a StartsWith test for
        /// PREFIX_RUNTIME_SETTING includes them. Three of them are repeated inside the
        /// XPATH_JOB_SETTING_TICKET_ predicates further down.
        /// </summary>
        public const string JOB_SETTING_TICKET_CREATED_BY = "r_ticket_created_by";
        public const string JOB_SETTING_TICKET_CREATED_DATE = "r_ticket_created_date";
        public const string JOB_SETTING_TICKET_SCHEDULED_DATE = "r_ticket_scheduled_date";
        public const string JOB_SETTING_TICKET_SCHEDULE_ID = "r_ticket_schedule_id";

        public const string JOB_SETTING_TYPE = "_type"; // on of Audit_Job | Batch_Job | Web_Job -- plus info about status Pending/Executing/Completed (for audit only)
        public const string JOB_SETTING_ERROR_COUNT = "_error_count";
        public const string JOB_SETTING_WARNINGS_COUNT = "_warnings_count";
        public const string JOB_SETTING_USER = "_user";
        public const string JOB_SETTING_USER_ID = "_user_id";
        public const string JOB_SETTING_APP_POOL = "_app_pool";
        public const string JOB_SETTING_APP_POOL_PATH = "_app_pool_path";
        public const string JOB_SETTING_APP_POOL_URL = "_app_pool_url";
        public const string JOB_SETTING_REP_POOL = "_report_pool";
        public const string JOB_SETTING_REP_POOL_URL = "_report_pool_url";
        public const string JOB_SETTING_APP_RELATIVE = "_app_relative";
        public const string JOB_SETTING_PROFILE_DESCRIPTION = "_profile_desc";
        public const string JOB_SETTING_AUTO_DETECTION_MODE = "_auto_detection_mode";
        public const string JOB_SETTING_BULK_SEQUENCES = "_bulk_sequences";
        public const string JOB_SETTING_PRIORITY = "_priority";
        public const string JOB_SETTING_DEPENDS_ON = "_depends_on";
        public const string JOB_SETTING_SERVICE_INSTANCE = "_service_instance";
        /// <summary>
        /// Differs from CONFIG_KEY_REPORT_USE_OLD_STYLESHEET only by its leading underscore.
        /// </summary>
        public const string JOB_SETTING_REPORT_USE_OLD_STYLESHEET = "_report_use_old_stylesheet";

        // Workstation-Only-Job-Settings
        public const string JOB_SETTING_REPORT = "report";
        /// <summary>
        /// Each of the thirteen values from JOB_SETTING_REPORT to
        /// JOB_SETTING_REPORT_DATETEIME_FOLDER equals the value of a CONFIG_KEY_ constant. For
        /// example, JOB_SETTING_LOG and CONFIG_KEY_LOGTRACE are both log, and
        /// JOB_SETTING_INITIAL_SEQUENCE and CONFIG_KEY_INITIAL_SEQUENCE_NUMBER are both
        /// initial_sequence_number.
        /// </summary>
        public const string JOB_SETTING_APPLICATION = "application";
        public const string JOB_SETTING_ALTROOTFOLDER = "alt_root_folder"; //CONFIG_KEY_ALTROOTFOLDER
        public const string JOB_SETTING_PROFILE = "profile";
        public const string JOB_SETTING_CULTURE = "culture";
        public const string JOB_SETTING_LOG = "log";
        public const string JOB_SETTING_LOG_ENABLED = "log_enabled";
        public const string JOB_SETTING_MAX_THREADS = "max_threads";
        public const string JOB_SETTING_MAX_CACHE_COUNT = "max_cache_count";
        public const string JOB_SETTING_INITIAL_SEQUENCE = "initial_sequence_number";

        public const string JOB_SETTING_REPORT_COMPRESS = "report_compress";
        public const string JOB_SETTING_REPORT_KEEP_XML = "report_keep_xml";
        public const string JOB_SETTING_REPORT_DATETEIME_FOLDER = "report_create_date_time_folder";

        #endregion

        #region HTML & XPath (XML) Attribute Names

        public const string HMTL_ATTRIBUTE_FIELD = "field";
        /// <summary>
        /// Each expression selects child setting elements, of the node it is evaluated on, whose
        /// key attribute equals one job-setting key; without a leading / it finds nothing when run
        /// on a node that is not the settings' parent.
        /// </summary>
        public const string XPATH_JOB_SETTING_PROFILE = "setting[@key='profile']";
        public const string XPATH_JOB_SETTING_RESULTS = "setting[@key='_results']";
        public const string XPATH_JOB_SETTING_REPORT = "setting[@key='report']";
        public const string XPATH_JOB_SETTING_REPORT_FILE = "setting[@key='_report_file']";
        public const string XPATH_JOB_SETTING_REPORT_POOL_URL = "setting[@key='_report_pool_url']";
        public const string XPATH_JOB_SETTING_USER_ID = "setting[@key='_user_id']";
        public const string XPATH_JOB_SETTING_USER = "setting[@key='_user']";
        public const string XPATH_JOB_SETTING_APPLICATION = "setting[@key='application']";
        public const string XPATH_JOB_SETTING_ALTROOTFOLDER = "setting[@key='alt_root_folder']";
        public const string XPATH_JOB_SETTING_COMPLETED = "setting[@key='_completed']";
        public const string XPATH_JOB_SETTING_STARTED = "setting[@key='_started']";
        public const string XPATH_JOB_SETTING_REMOVED = "setting[@key='_removed']";
        public const string XPATH_JOB_SETTING_ABORTED = "setting[@key='_aborted']";
        public const string XPATH_JOB_SETTING_ARCHIVED = "setting[@key='_archived']";
        public const string XPATH_JOB_SETTING_SUSPENDED = "setting[@key='_suspended']";
        public const string XPATH_JOB_SETTING_ERRORS = "setting[@key='_errors']";
        public const string XPATH_JOB_SETTING_COMMENT = "setting[@key='_comment']";
        public const string XPATH_JOB_SETTING_PRIORITY = "setting[@key='_priority']";
        public const string XPATH_JOB_SETTING_DEPENDS_ON = "setting[@key='_depends_on']";
        public const string XPATH_JOB_SETTING_CREATED = "setting[@key='_created']";
        public const string XPATH_JOB_SETTING_STATUS = "setting[@key='_status']";
        public const string XPATH_JOB_SETTING_SERVICE_INSTANCE = "setting[@key='_service_instance']";
        public const string XPATH_JOB_SETTING_JOBID = "setting[@key='_jobid']";

        public const string XPATH_JOB_SETTING_TICKET_CREATED_BY = "setting[@key='r_ticket_created_by']";
        public const string XPATH_JOB_SETTING_TICKET_SCHEDULE_ID = "setting[@key='r_ticket_schedule_id']";
        public const string XPATH_JOB_SETTING_TICKET_SCHEDULED_DATE = "setting[@key='r_ticket_scheduled_date']";

        /// <summary>
        /// Plain element and attribute names with no XPath syntax, suited to calls such as
        /// GetAttribute or GetElementsByTagName instead of SelectNodes.
        /// </summary>
        public const string XPATH_JOB_SETTING = "setting";
        public const string XPATH_JOB_SETTING_KEY = "key";
        public const string XPATH_JOB_SETTING_ABORTED_USER_ID = "setting[@key='_aborted_by_user_id']";
        public const string XPATH_JOB_SETTING_ABORTED_USER = "setting[@key='_aborted_by_user']";
        public const string XPATH_JOB_SETTING_REMOVED_USER_ID = "setting[@key='_removed_by_user_id']";
        public const string XPATH_JOB_SETTING_REMOVED_USER = "setting[@key='_removed_by_user']";


        public const string XPATH_JOB_SETTING_GENERIC = "setting[@key='{0}']";
        #endregion

        #region Job Status

        public const string JOB_STATUS_OPEN = "Open"; //formerly Pending
        public const string JOB_STATUS_COMPLETED = "Completed";
        public const string JOB_STATUS_EXECUTING = "Executing";
        public const string JOB_STATUS_REMOVED = "Removed";
        public const string JOB_STATUS_ARCHIVED = "Archived";
        public const string JOB_STATUS_ABORTED = "Aborted";
        public const string JOB_STATUS_SUSPENDED = "Suspended";

        /// <summary>
        /// Resource keys for five of the seven status texts above: Completed, Aborted, Suspended,
        /// Removed and Archived, with none for Open or Executing.
        /// </summary>
        public static class JobStatus {
            public const string I18N_JOBSTATUS_COMPLETED = "i18n_evpanel_jobstatus_completed";
            public const string I18N_JOBSTATUS_ABORTED = "i18n_evpanel_jobstatus_aborted";
            public const string I18N_JOBSTATUS_SUSPENDED = "i18n_evpanel_jobstatus_suspended";            
            public const string I18N_JOBSTATUS_REMOVED = "i18n_evpanel_jobstatus_removed";
            public const string I18N_JOBSTATUS_ARCHIVED = "i18n_evpanel_jobstatus_archived";
        }

        #endregion

        #region Jobhadler/Worker Configuration (Settings, Options, Status Display)
        /// <summary>
        /// Nested static classes are reached through the outer class, as in
        /// Def.RestEndpointsStatus.I18N_NO_ENDPOINTS_SET.
        /// </summary>
        public static class RestEndpointsStatus {
            public const string I18N_NO_ENDPOINTS_SET = "i18n_configpanel_no_endpoints_set";
            public const string I18N_ENDPOINTS_MISCONFIGURED = "i18n_configpanel_endpoints_misconfigured";
            public const string I18N_NO_ENDPOINT_FOUND = "i18n_configpanel_no_endpoint_found";
        }

        public static class ScheduledJobStatus {
            public const string I18N_SCHEDULED_JOB_NOT_FOUND_MESSAGE = "i18n_configpanel_scheduled_job_not_found_message";
            public const string I18N_SCHEDULED_JOB_NOT_FOUND_TITLE = "i18n_configpanel_scheduled_job_not_found_title";
        }

        /// <summary>
        /// Bare folder names with no separators, for joining onto a root path with Path.Combine.
        /// </summary>
        public const string JOB_FOLDER = "Jobs";
        public const string JOB_FOLDER_INCOMING = "Incoming";
        public const string JOB_FOLDER_CORRUPTED = "Corrupted";

        public const string JOB_FOLDER_SCHEDULED = "Scheduled";        
        public const string JOB_FOLDER_SCHEDULED_TICKETS = "Tickets";  // subfolder for *.at files

        public const string JOB_SCHEDULING_SOURCE_TICKET_PATH = "SourceTicketPath";
        public const string JOB_SCHEDULING_TARGET_DIRECTORY_PATH = "TargetDirectoryPath";
        public const string JOB_SCHEDULING_BINDING = "jobscheduling";
        public const string JOB_SCHEDULING_SCHEDULED_JOBS_XML = "scheduledJobs.xml";
        public const string JOB_SCHEDULING_CAPABILITY_MISFIRE_FIRE_ONCE = "MISFIRE_FIRE_ONCE";


        // Configuration Setting Names
        public const string JOB_CONFIG_MAX_PARALLEL = "jobhandler_svc_max_parallel_jobs";
        public const string JOB_CONFIG_CONSOLE = "jobhandler_svc_console";
        public const string JOB_CONFIG_CONSOLE_PARAMS = "jobhandler_svc_console_params";
        public const string JOB_CONFIG_JOB_STORAGE_LOCATION = "jobhandler_svc_job_storage_location";
        public const string JOBHANDLER_SVC_TIMER_CHECK_FOR_NEW_JOBS = "jobhandler_svc_timer_check_for_new_jobs";
        public const string JOBHANDLER_SVC_TIMER_CHECK_FOR_SUSPENDED_JOBS = "jobhandler_svc_timer_check_for_suspended_jobs";
        public const string JOBHANDLER_SVC_TIMER_CHECK_FOR_STOPPED_JOBS = "jobhandler_svc_timer_check_for_stopped_jobs";
        public const string JOBHANDLER_SVC_MAX_JOBS_RETURNED = "jobhandler_svc_max_jobs_returned";
        public const string JOBHANDLER_SVC_DEBUG = "jobhandler_svc_debug";                          // to toggle launch config false in vs
        public const string JOBHANDLER_SVC_USE_HOSTED_PS_IN_POST_PROCESSING = "jobhandler_svc_use_hosted_ps_in_post_processing";
        public const string JOBHANDLER_SVC_SET_EXECUTIONPOLICY = "jobhandler_svc_set_executionpolicy";
        public const string JOBHANDLER_SVC_FILTER_CASE_SENSITIVE = "jobhandler_svc_filter_case_sensitive"; //Foldername "..Jobs\Completed\80\...   (Client/Server Labs = naming = case sensitive)
        public const string JOBHANDLER_SVC_IGNORE_FILTERS_FOR_EXECUTING_JOBS = "jobhandler_svc_ignore_filters_for_executing_jobs";
        public const string JOBHANDLER_SVC_APPLICATION_DATA_POOLS = "jobhandler_svc_application_data_pools";
        public const string JOBHANDLER_SVC_PERSISTENCE_EXCLUDE_LIST = "jobhandler_svc_persistence_exclude_list";
        public const string JOBHANDLER_SVC_MAP_DRIVES = "jobhandler_svc_map_drives";
        public const string JOBHANDLER_SVC_MAP_DRIVES_TIMEOUT_MILLISECS = "jobhandler_svc_map_drives_millisecs";
        public const string JOBHANDLER_SVC_JOB_STORAGE_PROVIDER = "jobhandler_svc_job_storage_provider";
        public const string JOBHANDLER_SVC_TIMEOUT_MINUTES_INACTIVE_USER = "jobhandler_svc_timeout_minutes_inactive_user";
        public const string JOBHANDLER_SVC_REMOVE_ALL_PARENT_REPORT_FOLDERS_WHEN_DELETING = "jobhandler_svc_remove_all_parent_report_folders_when_deleting";
        public const string JOBHANDLER_SVC_INSTANCE_NAME = "jobhandler_svc_instance_name";
        public const string JOBHANDLER_SVC_INSTANCES_COMBINED = "jobhandler_svc_instances_combined";
        public const string JOBHANDLER_SVC_OTHER_INSTANCES = "jobhandler_svc_other_instances";
        public const string JOBHANDLER_SVC_DATABASE_MODE = "jobhandler_svc_database_mode";
        public const string JOBHANDLER_SVC_IS_PRIMARY = "jobhandler_svc_is_primary";
        public const string JOBHANDLER_SVC_GET_RESULTS_ON_THE_FLY = "jobhandler_svc_get_results_on_the_fly";
        public const string JOBHANDLER_SVC_KILL_CONSOLES_ON_EXIT = "jobhandler_svc_kill_consoles_on_exit";
        public const string JOBHANDLER_SVC_FULL_FILE_FOLDER_SORT = "jobhandler_svc_full_file_folder_sort";
        public const string JOBHANDLER_SVC_DOCUBRIDGE_CONNECTOR_VERSION = "jobhandler_svc_docubridge_connector_version";
        public const string JOBHANDLER_SVC_FOUNDATION_CONNECTOR_VERSION = "jobhandler_svc_foundation_connector_version";
        public const string DEFAULT_FOUNDATION_CONNECTOR_VERSION = "22.2";

        // Jobhandler/AutomatorService Error codes for REST-API WebMethods
        public const string JOB_ERROR_JOBNOTFOUND = "JE_0000";
        /// <summary>
        /// Codes run from JE_0000 to JE_0012 without gaps, each with four zero-padded digits,
        /// thirteen in all.
        /// </summary>
        public const string JOB_ERROR_COMPLETING1 = "JE_0001";
        public const string JOB_ERROR_COMPLETING2 = "JE_0002";
        public const string JOB_ERROR_PURGING = "JE_0003";
        public const string JOB_ERROR_REMOVING = "JE_0004";
        public const string JOB_ERROR_ABORTING = "JE_0005";
        public const string JOB_ERROR_PROFILE = "JE_0006"; //"Profile '{0}' can not be executed because it is not validly encrypted";
        public const string JOB_ERROR_SUSPENDING1 = "JE_0007";
        public const string JOB_ERROR_SUSPENDING2 = "JE_0008";
        public const string JOB_ERROR_TOO_MANY_CONCURRENT_USERS = "JE_0009";
        public const string JOB_ERROR_JOB_STORAGE_NOT_INITIALIZED = "JE_0010";
        public const string JOB_ERROR_ACCOUNT_IS_LOCKED = "JE_0011"; //Account '{0}' is locked. Please contact your administrator";
        public const string JOB_ERROR_DUPLICATE_JOBID = "JE_0012"; //This jobid already exists. Try another one.";

        #endregion

        #region 'Database' (for Sessions, JobManagement, Nodes, ...)

        #region Sessions

        /// <summary>
        /// Upper-case table and column names. Most column names start with one of the letters S, N,
        /// D or B, or with ID, as in SSTATUS, NUSERID, DCREATED, BISOFFLINE and IDSESSION.
        /// </summary>
        public const string DB_SESSIONS_TABLE = "SESSIONS";
        public const string DB_SESSIONS_SESSIONID = "IDSESSION";
        public const string DB_SESSIONS_STATUS = "SSTATUS";
        public const string DB_SESSIONS_NAME = "SNAME";
        public const string DB_SESSIONS_USER = "NUSERID";
        public const string DB_SESSIONS_CREATED = "DCREATED";
        public const string DB_SESSIONS_MODIFIED = "DMODIFIED";
        public const string DB_SESSIONS_SESSIONTYPE = "SSESSIONTYPE";
        public const string DB_SESSIONS_PARENTSESSION = "SPARENTSESSION";
        public const string DB_SESSIONS_PROFILEFILE = "SPROFILEFILE";
        public const string DB_SESSIONS_PROFILENAME = "SPROFILENAME";
        public const string DB_SESSIONS_PROFILEFLAGCODE = "SPROFILEFLAGCODE";
        public const string DB_SESSIONS_ISPROFILEPROTECTED = "BISPROFILEPROTECTED";
        public const string DB_SESSIONS_APPLICATIONPATH = "SAPPLICATIONPATH";
        public const string DB_SESSIONS_APPLICATION = "SAPPLICATION";
        public const string DB_SESSIONS_SEQUENCE = "SSEQUENCE";
        public const string DB_SESSIONS_SUBMISSIONID = "SSUBMISSIONID";
        public const string DB_SESSIONS_APPPOOLURL = "SAPPPOOLURL";
        public const string DB_SESSIONS_APPPOOLPATH = "SAPPPOOLPATH";
        public const string DB_SESSIONS_PREVSEQSPATH = "SPREVSEQSPATH";
        public const string DB_SESSIONS_ISBASELINEOPTIMIZED = "BISBASELINEOPTIMIZED";
        public const string DB_SESSIONS_ISOFFLINE = "BISOFFLINE";
        public const string DB_SESSIONS_ISOLDREPORTSTYLEENABLED = "BISOLDREPORTSTYLEENABLED";
        public const string DB_SESSIONS_ISRESULTVISIBLE = "BISRESULTVISIBLE";
        public const string DB_SESSIONS_RESULT = "SRESULT";
        #endregion

        #region JobSession
        /// <summary>
        /// The session key column is named IDSESSION in both SESSIONS and SESSIONNODES, but
        /// SSESSIONID here, so joins between this table and those two must pair columns whose names
        /// differ.
        /// </summary>
        public const string DB_JOB2SESSION_TABLE = "JOB2SESSION";
        public const string DB_JOB2SESSION_JOBID = "IDJOB";
        public const string DB_JOB2SESSION_SESSIONID = "SSESSIONID";
        #endregion

        #region SessionNodes
        public const string DB_SESSIONNODES_TABLE = "SESSIONNODES";
        public const string DB_SESSIONNODES_SESSIONID = "IDSESSION";
        public const string DB_SESSIONNODES_NODETYPE = "SNODETYPE";
        public const string DB_SESSIONNODES_GUID = "IDGUID";
        public const string DB_SESSIONNODES_ENABLED = "BENABLED";
        public const string DB_SESSIONNODES_CONTROLS = "SCONTROLS";

        // Session type
        public const string SESSION_TYPE_CHECKLIST = "checklist";
        public const string SESSION_TYPE_EVALIDATOR = "evalidator";

        // Session navigation group guid
        public const string SESSION_NAVIGATION_GROUP_TEMPLATE = "navigation_{0}"; // Format: package.env.module.report.template.leaf-1.activity-2

        // Session control element
        public const string SESSION_CUSTOM_FORM_ID = "{485E982C-622F-499D-A8F5-393A97A65B7A}";
        public const string SESSION_CUSTOM_SEVERITY_LEVEL = "custom_severity_level";


        #endregion
        #endregion

        #region CoreManagement Exception Codes

        /// <summary>
        /// Most codes in the license, user and configuration groups follow three letters, three
        /// digits and COR (LIC001COR, USR001COR, CFG001COR). Codes further down use other forms,
        /// such as USRNAMECOR or HTBNOTREG, so the values do not all have the same length.
        /// </summary>
        public const string COR_UNEXPECTED_EXCEPTION = "ERR000COR";

        // license errors
        public const string COR_NO_LICENSE = "LIC001COR";
        public const string COR_LICENSE_NOT_ACTIVATED = "LIC002COR";
        public const string COR_LICENSE_NOT_FOUND_OR_INVALID = "LIC003COR";
        public const string COR_INVALID_SIGNATURE_IN_VERSION_FILE = "LIC004COR";
        public const string COR_LICENSE_DOES_NOT_MATCH_VERSION = "LIC005COR";
        public const string COR_LICENSE_LIMIT_EXCEEDED = "LIC006COR"; // this error is reported as RVAR -> I18N resource defines its text
        public const string COR_LICENSE_EXPIRED = "LIC007COR";
        public const string COR_LICENSE_EXPIRES_SOON = "LIC008COR";
        public const string COR_LICENSE_LIMIT_SERVICE_EXCEEDED = "LIC009COR"; //only for jobhandler
        public const string COR_SYSTEM_NOT_FINAL = "LIC010COR"; //only for jobhandler
        public const string COR_LICENSED_USERS_IN_DB_EXCEEDED = "LIC011COR";
        public const string COR_LICENSED_USERS_IN_DB_EXCEEDED2 = "LIC012COR"; //duplicate code
        public const string COR_FUNCTIONALITY_NOT_LICENSED = "LIC013COR";

        // user errors
        public const string COR_USER_NOT_FOUND = "USR001COR";
        public const string COR_USER_ALREADY_EXISTS = "USR002COR";
        public const string COR_USER_PASSWORD_MISSING = "USR003COR";
        public const string COR_USER_ACCOUNT_LOCKED = "USR004COR";
        public const string COR_USER_OR_PASSWORD_INVALID = "USR005COR";
        public const string COR_USER_PASSWORD_CHANGE_REQUIRED = "USR006COR";
        public const string COR_USR_DATA_CHANGED = "USR007COR";
        public const string COR_FAILED_LOGON_ATTEMPT = "USR008COR";
        public const string COR_USER_AUTHENTICATED = "USR009COR";
        public const string COR_USER_PASSWORD_CHANGED = "USR010COR";
        public const string COR_USER_PASSWORD_RESET = "USR011COR";
        public const string COR_USER_UNLOCKED = "USR012COR";
        public const string COR_USER_LOCKED = "USR013COR";
        public const string COR_GROUP_ALREADY_EXISTS = "USR014COR";
        public const string COR_ROLE_ALREADY_EXISTS = "USR015COR";
        public const string COR_FUNCTION_ALREADY_EXISTS = "USR016COR";
        public const string COR_FUNCTIONCODE_ALREADY_EXISTS = "USR017COR";
        public const string COR_PASSWORD_POLICY_UPDATED = "USR018COR";
        public const string COR_LICENSE_FILE_CHANGED = "USR019COR";
        public const string COR_LICENSE_ACTIVATION_FAILED = "USR020COR";
        public const string COR_LICENSE_ACTIVATION_SUCCEEDED = "USR021COR";
        public const string COR_USER_NOT_AUTHORIZED = "USR022COR";
        public const string COR_USER_NOT_AUTHORIZED_FOR_USM = "USR023COR";
        public const string COR_USER_NOT_AUTHENTICATED_FOR_USM = "USR024COR";
        public const string COR_GROUP_NOT_FOUND = "USR025COR";
        public const string COR_ROLE_NOT_FOUND = "USR026COR";
        public const string COR_PASSWORD_OLD_NEW_IDENTICAL = "USR027COR";
        public const string COR_PASSWORD_TOO_SHORT = "USR028COR";
        public const string COR_PASSWORD_IDENTICAL_TO_USER = "USR029COR";
        public const string COR_PASSWORD_TOO_EASY = "USR030COR";
        public const string COR_PASSWORD_MIN_AGE_NOT_REACHED = "USR031COR";
        public const string COR_PASSWORD_FOUND_IN_HISTORY = "USR032COR";
        public const string COR_DELETED_AT = "USR033COR";
        public const string COR_INVALID_USER_ID = "USR034COR";
        public const string COR_AUTHENTICATION_FAILED = "USR035COR";
        public const string COR_USER_AUTHORITY_MISSING = "USR036COR";
        public const string COR_USER_LOGOFF_INTERACTIVE = "USR037COR";
        public const string COR_USER_LOGOFF_AUTOMATIC = "USR038COR";
        public const string COR_USER_CONNECTION_INITIALIZED = "USR039COR";
        public const string COR_USER_OLD_PASSWORD_INVALID = "USR040COR";
        public const string COR_FUNCTION_NOT_FOUND = "USR041COR";

        // configuration errors
        public const string COR_RESTART_REQUESTED = "CFG001COR";
        public const string COR_RESTART_COMPLETED = "CFG002COR";
        public const string COR_INVALID_DATABASE_VERSION = "CFG003COR";
        public const string COR_IDENTIFIED_DATABASE_VERSION = "CFG004COR";

        // more exceptions
        public const string COR_USERNAME = "USRNAMECOR";
        public const string COR_USERID = "USR_ID_COR";
        public const string COR_SESSIONID = "USRSESSCOR";
        public const string COR_IPADDRESS = "USRADDRCOR";
        public const string COR_FAILEDATTEMPTS = "USRFAILCOR";


        // Heartbeat Unregistered Service Error
        public const string COR_HEARTBEAT_SERVICE_NOT_REGISTERED = "HTBNOTREG";

        // certificate
        public const string COR_CERTIFICATE_HASH_INVALID = "CERHASHXX";

        // wcf
        public const string COR_USER_NAME_REQUIRED = "WCFNOUSER";
        public const string COR_SERVICE_NAME_REQUIRED = "WCFNOSERV";
        public const string COR_SERVICE_NOT_FOUND = "WCFUNKSVC";

        // configmanager
        public const string COR_CANNOT_ACCESS_DATABASE = "CFGDBACOR";

        #endregion

        #region Audit Trail Codes

        /// <summary>
        /// Audit codes run from ATR_JOB001 to ATR_JOB010 and from ATR_USR001 to ATR_USR003, each
        /// ten characters long.
        /// </summary>
        public const string ATR_DELETE_JOB = "ATR_JOB001";
        public const string ATR_REMOVE_JOB = "ATR_JOB002";
        public const string ATR_ARCHIVE_JOB = "ATR_JOB003";
        public const string ATR_ABORT_JOB = "ATR_JOB004";
        public const string ATR_RESUME_JOB = "ATR_JOB005";
        public const string ATR_ADD_JOB = "ATR_JOB006";
        public const string ATR_SET_JOB_PRIORITY = "ATR_JOB007";
        public const string ATR_SET_JOB_COMMENT = "ATR_JOB008";
        public const string ATR_UPDATE_JOB = "ATR_JOB009";
        public const string ATR_ALL_EVENTS = "ATR_JOB010";

        public const string ATR_DELETE_USER = "ATR_USR001";
        public const string ATR_ADD_USER = "ATR_USR002";
        public const string ATR_MODIFY_USER = "ATR_USR003";

        #endregion

        #region Context & Progress guids

        public const string PROGRESS_MAIN = "main";
        public const string PROGRESS_STEP = "step";

        public const string CONTEXT_AUTOMATOR = "[am]";
        public const string CONTEXT_EVALIDATOR = "[ev]";

        #endregion

        #region Multiworker-specific command line params

        // command line params required for for MULTIWORKER_MODE=true
        // sample: Automator.exe id=1 port=45612 config= report=SERVICE_SETTINGS
        public const string MULTIWORKER_PARAM_ID = "id";
        /// <summary>
        /// Names appear as name=value pairs, as in the sample above; config and report equal the
        /// values of CONFIG_KEY_CONFIG and CONFIG_KEY_REPORT.
        /// </summary>
        public const string MULTIWORKER_PARAM_PORT = "port";
        public const string MULTIWORKER_PARAM_CONFIG = "config";
        public const string MULTIWORKER_PARAM_REPORT = "report"; //root path with 'report' read/write required
        #endregion

        /// <summary>
        /// The value is negative, which keeps it apart from 0, the exit code that shells treat as
        /// success. As a static field rather than a const, it is read at run time by each assembly
        /// instead of being copied in at build time.
        /// </summary>
        public static class ExitCode {
            public static int TriggeredProfileCannotBeLoaded = -10;
        }


        public const string EXTENDED_PROFILE_SUFFIX = "_Extended";
        public const string JAPANESE_PROFILE_INDICATOR = "jp";
        public const string FOUNDATION_MISSING_MARKER_FILE = "FoundationMissing.lock";

    }

    #endregion // Automator Globals, Definitions & Settings
}
