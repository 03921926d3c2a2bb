/*
 * Holds a flat table of public string constants with no behaviour or state. Each value is its
 * constant's name in lower case, so callers can use a name the compiler checks instead of
 * repeating the literal text. The identifiers fall into groups by the segment after the shared
 * I18N_TXT_RPT prefix.
 */
namespace ZALVAVIA.eValidator {

	/// <summary>
	/// Every member is const, so the C# compiler copies each value into any assembly that uses it.
	/// A changed value takes effect in another assembly only after that assembly is rebuilt against
	/// this one.
	/// </summary>
	public class LocalDef {

		/// <summary>
		/// Keep the naming rule when adding entries: the value is the name lowercased, so
		/// I18N_TXT_RPT_DTD_PATH_INVALID becomes i18n_txt_rpt_dtd_path_invalid. The _CASESENSITIVE
		/// entries are separate identifiers with their own values, not flags on the base ones.
		/// </summary>
		public const string I18N_TXT_RPT_DTD_PATH_INVALID = "i18n_txt_rpt_dtd_path_invalid";
		public const string I18N_TXT_RPT_DTD_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_dtd_path_invalid_casesensitive";
		public const string I18N_TXT_RPT_STYLE_PATH_INVALID = "i18n_txt_rpt_style_path_invalid";
		public const string I18N_TXT_RPT_STYLE_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_style_path_invalid_casesensitive";

		/// <summary>
		/// Most identifiers from here on carry the XMLANALYSIS segment after the shared prefix. The
		/// three checksum entries are distinct values, so each one names a different text.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_MISSING_CHECKSUM = "i18n_txt_rpt_xmlanalysis_missing_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_NO_VALID_LEAF_ID = "i18n_txt_rpt_xmlanalysis_no_valid_leaf_id";
		public const string I18N_TXT_RPT_XMLANALYSIS_OP_IN_INITIAL_MUST_BE_NEW = "i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_FILE_REF_SYNTAX = "i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax";
		/// <summary>
		/// These three sequence entries differ only in the words after REF_FILE or HREF_FILE.
		/// Choosing the wrong one still compiles and simply yields a different identifier.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_IN_SAME_SEQ = "i18n_txt_rpt_xmlanalysis_ref_file_in_same_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_ONLY_ALLOWED_IN_A_PREV_SEQ = "i18n_txt_rpt_xmlanalysis_ref_file_only_allowed_in_a_prev_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_HREF_FILE_IN_FUTURE_SEQ = "i18n_txt_rpt_xmlanalysis_href_file_in_future_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_file_not_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NO_CONTENT = "i18n_txt_rpt_xmlanalysis_ref_file_no_content";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_LEAF_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_leaf_not_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_LOADED = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_loaded";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_found";
		/// <summary>
		/// The path, folder and file-name length entries hold plain text identifiers, not numbers,
		/// so no length limit is defined in this class.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_PATH_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_path_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FOLDER_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_folder_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FILENAME_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_filename_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS = "i18n_txt_rpt_xmlanalysis_ref_invalid_characters";
		public const string I18N_TXT_RPT_XMLANALYSIS_TRANSITION_ERROR = "i18n_txt_rpt_xmlanalysis_transition_error";
		public const string I18N_TXT_RPT_XMLANALYSIS_HISTORY_DIFFERS = "i18n_txt_rpt_xmlanalysis_history_differs";
		public const string I18N_TXT_RPT_XMLANALYSIS_HISTORY_IDENTICAL = "i18n_txt_rpt_xmlanalysis_history_identical";
		public const string I18N_TXT_RPT_XMLANALYSIS_CIRCULAR_REFS = "i18n_txt_rpt_xmlanalysis_circular_refs";
		public const string I18N_TXT_RPT_XMLANALYSIS_RELATIONSHIPS = "i18n_txt_rpt_xmlanalysis_relationships";
		/// <summary>
		/// The _PREV, _NEXT and _CURR suffixes give three distinct values on one stem. Nothing in
		/// this class links them, so the caller must pick the right suffix.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_PREV = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_prev";
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_NEXT = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_next";
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_CURR = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_curr";
		public const string I18N_TXT_RPT_XMLANALYSIS_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_validation_error";
		public const string I18N_TXT_RPT_XMLANALYSIS_FRAGMENT_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_fragment_validation_error";
		/// <summary>
		/// These entries keep only the I18N_TXT_RPT prefix without XMLANALYSIS, so a match on the
		/// longer XMLANALYSIS prefix would not include them.
		/// </summary>
		public const string I18N_TXT_RPT_IDENTIFIED_INDEX_FILES_IN_SEQUENCE = "i18n_txt_rpt_identified_index_files_in_sequence";
		public const string I18N_TXT_RPT_MODIFIED_LEAF_HAS_IDENTICAL_CONTENT = "i18n_txt_rpt_modified_leaf_has_identical_content";
		public const string I18N_TXT_RPT_MODIFIED_LEAF_IS_NOT_AN_STF_LEAF = "i18n_txt_rpt_modified_leaf_is_not_an_stf_leaf";
		public const string I18N_TXT_RPT_AS_REFERENCED_FROM = "i18n_txt_rpt_as_referenced_from";
		public const string I18N_TXT_RPT_CROSS_NODE_OPERATION = "i18n_txt_rpt_cross_node_operation";
		/// <summary>
		/// The plain INVALIDVALUEINHISTORY entry and its _NOTFOUND variant are separate values, so
		/// each must be referenced explicitly.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY_NOTFOUND = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory_notfound";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY = "i18n_txt_rpt_xmlanalysis_invalidhistory";
		/// <summary>
		/// The INITIAL, PREVIOUS and NEXT comparison entries form another triple of distinct values
		/// on a shared stem.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_INITIAL = "i18n_txt_rpt_xmlanalysis_comparing_initial";
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_PREVIOUS = "i18n_txt_rpt_xmlanalysis_comparing_previous";
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_NEXT = "i18n_txt_rpt_xmlanalysis_comparing_next";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE = "i18n_txt_rpt_identified_xml_files_in_sequence";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE_INAPPROPRIATE = "i18n_txt_rpt_identified_xml_files_in_sequence_inappropriate";
		/// <summary>
		/// The _SUBJECT entry differs from the one above only by its suffix, and its value carries
		/// the same suffix.
		/// </summary>
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR = "i18n_txt_rpt_identified_xml_files_with_transition_error";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR_SUBJECT = "i18n_txt_rpt_identified_xml_files_with_transition_error_subject";
		public const string I18N_TXT_RPT_XMLANALYSIS_DIFFERENCES_FOUND = "i18n_txt_rpt_xmlanalysis_differences_found";
		public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
		public const string I18N_TXT_RPT_VALUE_HAS_BEEN_CHANGED = "i18n_txt_rpt_value_has_been_changed";
		/// <summary>
		/// Every value here is unique. Two constants holding the same string could not be told
		/// apart by code that compares the values, so keep new entries distinct.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_MD5_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_md5_not_found";
	}
}
