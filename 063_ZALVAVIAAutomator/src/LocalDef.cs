/*
 * Gathers the string constants shared by the automator: keys for localized report messages about
 * XML analysis, JSON, XSLT and signature errors, and the names of command parameters. Every member
 * is a const string, so code compiled against this class embeds the literal values, and changing
 * one means rebuilding that code. The class holds no state and has no methods.
 */
namespace ZALVAVIA.Automator
{
    /// <summary>
    /// The WorkflowExtension_XmlGeneric local definitions class.
    /// </summary>
	public static class LocalDef
	{
		// localized messages constants ----------------------------------------
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE = "I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE";
		/// <summary>
		/// Each value from here on is its constant's name in lowercase. Lookups see the value, not
		/// the name, so renaming a constant keeps its key, while editing a value changes the key.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_FOUND_MATCHES = "i18n_txt_rpt_xmlanalysis_found_matches";
		public const string I18N_TXT_RPT_XMLANALYSIS_SEE_FILES = "i18n_txt_rpt_xmlanalysis_see_files";
		public const string I18N_TXT_RPT_XMLANALYSIS_DUPLICATES_FOUND = "i18n_txt_rpt_xmlanalysis_duplicates_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_validation_error";
		public const string I18N_TXT_RPT_XMLANALYSIS_FRAGMENT_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_fragment_validation_error";

		public const string I18N_TXT_RPT_ERROR_MISSING_JSONPATH = "i18n_txt_rpt_error_missing_jsonpath";
		public const string I18N_TXT_RPT_ERROR_MISSING_JSON_FILE = "i18n_txt_rpt_error_missing_json_file";
		public const string I18N_TXT_RPT_ERROR_LOADING_XML_FILE = "i18n_txt_rpt_error_loading_xml_file";
		public const string I18N_TXT_RPT_ERROR_MISSING_XML_FILE = "i18n_txt_rpt_error_missing_xml_file";
		public const string I18N_TXT_RPT_ERROR_DUPLICATES_FOUND = "i18n_txt_rpt_error_duplicates_found";
		public const string I18N_TXT_RPT_ERROR_JSON_TYPE_UNKNOWN = "i18n_txt_rpt_error_json_type_unknown";
		public const string I18N_TXT_RPT_ERROR_JSON_TYPE_INVALID = "i18n_txt_rpt_error_json_type_invalid";
		public const string I18N_TXT_RPT_ERROR_JSON_CONVERSION_ERROR = "i18n_txt_rpt_error_json_conversion_error";
		public const string I18N_TXT_RPT_ERROR_XML_TO_JSON = "i18n_txt_rpt_error_xml_to_json";
		
		public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLE_TO_SAVE_RESULT = "i18n_txt_rpt_error_missing_variable_to_save_result";

		public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLE_OR_FILE = "i18n_txt_rpt_error_missing_variable_or_file";
		public const string I18N_TXT_RPT_ERROR_MISSING_XSLT = "i18n_txt_rpt_error_missing_xslt";

		/// <summary>
		/// These three keys cover the RSA key, signature verification and signing failures, and sit
		/// apart from the XML and JSON error keys above.
		/// </summary>
		public const string I18N_TXT_RPT_ERROR_RSA_KEY = "i18n_txt_rpt_error_rsa_key";
		public const string I18N_TXT_RPT_ERROR_VERIFYING_SIG = "i18n_txt_rpt_error_verifying_sig";
		public const string I18N_TXT_RPT_ERROR_SIGNING = "i18n_txt_rpt_error_signing";

        // default parameter names  --------------------------------------------
        // common command parameters
        public const string PARAM_SAVE_ERROR_TO = "save_error_to";
        public const string PARAM_SAVE_SUCCESS_TO = "save_success_to";
        public const string PARAM_REPORT_ERROR = "report_error";
        /// <summary>
        /// This is the three names above joined by commas with no spaces. Renaming one of them
        /// without editing this string leaves the two out of step.
        /// </summary>
        public const string DEFAULT_PARAMS = "save_error_to,save_success_to,report_error";
		
		/// <summary>
		/// Parameter names for the XML and JSON commands. Each is a snake_case key distinct from
		/// every other parameter name in this class.
		/// </summary>
		public const string PARAMS_XML_FILE = "xml_file";
		public const string PARAMS_JSON_FILE = "json_file";
		public const string PARAMS_JSON_PATH = "json_path";
		public const string PARAMS_SAVE_RESULT_TO_FILE = "save_result_to_file";
		public const string PARAMS_SAVE_RESULT_TO_VAR = "save_result_to_var";
		public const string PARAMS_SAVE_RESULT_COUNT_TO = "save_result_count_to";
		public const string PARAMS_RESULT_SEPARATOR = "result_separator";
		public const string PARAMS_PARSE_DTD = "parse_dtd";

		public const string PARAMS_ARRAY_ROOT_ELEMENT = "array_root_element";
		public const string PARAMS_ARRAY_ITEM_ELEMENT = "array_item_element";

		public const string PARAMS_TARGET_TYPE = "target_type";

		/// <summary>
		/// Unlike the names above, these two hold element names rather than parameter names. As XML
		/// names they are case-sensitive, so "arrayItem" differs from "arrayitem".
		/// </summary>
		public const string JSON_ARRAY_DEFAULT_ROOT = "array";
		public const string JSON_ARRAY_DEFAULT_ITEM = "arrayItem";
	}
}
