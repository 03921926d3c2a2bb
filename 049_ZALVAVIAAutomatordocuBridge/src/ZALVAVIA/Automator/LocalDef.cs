/*
 * Gathers string constants for transaction reporting into one static class, in three groups:
 * docuBridge, Foundation and a lone logging entry. Every member is a public const string, so the
 * C# compiler copies each value into the code that uses it, and a changed value reaches a caller
 * only once that caller is rebuilt. No two constants share a value, so each value stands for
 * exactly one constant.
 */
namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Holds no fields, state or methods besides the constants, so nothing has to be set up before
    /// use and no value can change at run time.
    /// </summary>
    public static class LocalDef
    {
        //----------------------------------------------------------------------
        // docuBridge transaction reporting constants
        public const string I18N_TXT_RPT_DOCUBRIDGE_NO_APPLICATION_MATCH = @"i18n_txt_rpt_docubridge_no_application_match";
        /// <summary>
        /// Most values are the constant's name in lower case, for example
        /// I18N_TXT_RPT_DOCUBRIDGE_NO_SUBMISSION_MATCH holds
        /// i18n_txt_rpt_docubridge_no_submission_match; any code that compares these texts depends
        /// on the value, not on the name.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_NO_SUBMISSION_MATCH = @"i18n_txt_rpt_docubridge_no_submission_match";
        public const string I18N_TXT_RPT_DOCUBRIDGE_CANNOT_START_EXCHANGE_JOB = @"i18n_txt_rpt_docubridge_cannot_start_exchange_job";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_VERIFYING_ATTRIBUTE_VALUE = @"i18n_txt_rpt_docubridge_error_verifying_attribute_value";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_SEQUENCES = @"i18n_txt_rpt_docubridge_error_missing_sequences";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_STARTING_PUBLISHING_JOB = @"i18n_txt_rpt_docubridge_error_starting_publishing_job";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_SEARCH_CRITERIA = @"i18n_txt_rpt_docubridge_error_missing_search_criteria";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_VERSION = @"i18n_txt_rpt_docubridge_error_getting_version";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_POOLS = @"i18n_txt_rpt_docubridge_error_getting_pools";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_EMAIL_ADDRESS = @"i18n_txt_rpt_docubridge_error_getting_email_address";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_DESC = @"i18n_txt_rpt_docubridge_error_getting_user_desc";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_EXECUTING_CUSTOM_PROC = @"i18n_txt_rpt_docubridge_error_executing_custom_proc";
        /// <summary>
        /// Unlike its neighbours, this value drops the word getting that the constant name carries,
        /// so the text to match is i18n_txt_rpt_docubridge_error_job_info.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_JOB_INFO = @"i18n_txt_rpt_docubridge_error_job_info";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MORE_THAN_ONE_APP_MATCH = @"i18n_txt_rpt_docubridge_error_more_than_one_app_match";
        /// <summary>
        /// The singular SEQ form and the plural SEQS form below hold different values, so a report
        /// about one sequence and one about several use different texts.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_SEQ_ALREADY_EXISTS = @"i18n_txt_rpt_docubridge_error_seq_already_exists";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_SEQS_ALREADY_EXIST = @"i18n_txt_rpt_docubridge_error_seqs_already_exist";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_MATCHING_IMPORT_FORMAT = @"i18n_txt_rpt_docubridge_error_no_matching_import_format";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_POOL_PATH_INVALID = @"i18n_txt_rpt_docubridge_error_pool_path_invalid";
        /// <summary>
        /// This value and the _FOR_SEQS value on the next line are distinct, so the general case
        /// and the case tied to sequences stay apart.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_INDEX_FILES = @"i18n_txt_rpt_docubridge_error_no_index_files";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_INDEX_FILES_FOR_SEQS = @"i18n_txt_rpt_docubridge_error_no_index_files_for_seqs";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_STARTING_IMPORT_JOB = @"i18n_txt_rpt_docubridge_error_starting_import_job";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_CONNECTION_CREDENTIALS = @"i18n_txt_rpt_docubridge_error_connection_credentials";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IMPORT_NO_JOBID = @"i18n_txt_rpt_docubridge_error_import_no_jobid";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_SETTING_ATTRIBUTE = @"i18n_txt_rpt_docubridge_error_setting_attribute";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_ATTRIBUTE = @"i18n_txt_rpt_docubridge_error_getting_attribute";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_EXCHANGE = @"i18n_txt_rpt_docubridge_error_in_exchange";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_DVO = @"i18n_txt_rpt_docubridge_error_in_dvo";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_SEARCH = @"i18n_txt_rpt_docubridge_error_in_search";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_IMPORT = @"i18n_txt_rpt_docubridge_error_in_import";
        /// <summary>
        /// The import and publish entries from here on each carry their own value, separate from
        /// the general ERROR_IN_IMPORT and ERROR_IN_PUBLISH values, so a caller picks the narrowest
        /// one that fits.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_IMPORT_APP_PATH_MISSING = @"i18n_txt_rpt_docubridge_error_in_import_app_path_missing";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH = @"i18n_txt_rpt_docubridge_error_in_publish";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH_SEQUENCES_PARAM = @"i18n_txt_rpt_docubridge_error_in_publish_sequences_param";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH_COMPARE_PARAM = @"i18n_txt_rpt_docubridge_error_in_publish_compare_param";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH_POOLTYPE_PARAM = @"i18n_txt_rpt_docubridge_error_in_publish_pooltype_param";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_DICTIONARY = @"i18n_txt_rpt_docubridge_error_getting_dictionary";
        /// <summary>
        /// The general ASSISTEDCOMP value and its three suffixed forms below are four separate
        /// texts; adding another case means adding another constant with a new, unused value.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP = @"i18n_txt_rpt_docubridge_error_in_assistedcomp";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_NO_CMSTYPE = @"i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmstype";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_NO_CMSPARAMS = @"i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_UNKNOWN_FOLDER = @"i18n_txt_rpt_docubridge_error_in_assistedcomp_unknown_folder";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_EMAIL = @"i18n_txt_rpt_docubridge_error_missing_email";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_USERNAME = @"i18n_txt_rpt_docubridge_error_missing_username";
        /// <summary>
        /// MISSING_OR_INVALID_USERID, MISSING_USERID and USERID_NOT_NUMERIC each hold a value of
        /// their own, so the three user id cases never collapse into one text.
        /// </summary>
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_OR_INVALID_USERID = @"i18n_txt_rpt_docubridge_error_missing_or_invalid_userid";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NOT_FOUND = @"i18n_txt_rpt_docubridge_error_not_found";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_NAME = @"i18n_txt_rpt_docubridge_error_getting_user_name";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_ATTRIBUTE_KEY = @"i18n_txt_rpt_docubridge_error_missing_attribute_key";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_DVOID = @"i18n_txt_rpt_docubridge_error_missing_dvoid";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_USERID = @"i18n_txt_rpt_docubridge_error_missing_userid";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_PERMISSION_NOT_NUMERIC = @"i18n_txt_rpt_docubridge_error_permission_not_numeric";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_USERID_NOT_NUMERIC = @"i18n_txt_rpt_docubridge_error_userid_not_numeric";
        public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_INFO = @"i18n_txt_rpt_docubridge_error_getting_user_info";

        //----------------------------------------------------------------------
        // Foundation transaction reporting constants
        public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_WEB_BASE_URL = @"i18n_txt_rpt_foundation_error_getting_web_base_url";
        /// <summary>
        /// Values in this group begin with i18n_txt_rpt_foundation_ instead of
        /// i18n_txt_rpt_docubridge_, which keeps them apart from the docuBridge group even where
        /// the rest of a name matches.
        /// </summary>
        public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_AUTH_HEADER = @"i18n_txt_rpt_foundation_error_getting_auth_header";
        /// <summary>
        /// Like the others here, this value is the lower-case form of its constant name.
        /// </summary>
        public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_USER_UI_SETTINGS = @"i18n_txt_rpt_foundation_error_getting_user_ui_settings";

        //----------------------------------------------------------------------
        // Misc. constants for logging
        public const string I18N_TXT_RPT_ERROR_LOADING_XML_FILE = @"i18n_txt_rpt_error_loading_xml_file";
    }
}
