/*
 * Holds one static class of string constants grouped under an i18n region, where each constant's
 * value is its own name in lower case; for example, I18N_TXT_RPT_DTD_PATH_INVALID holds
 * "i18n_txt_rpt_dtd_path_invalid". The class has no state, no methods and no initialization order,
 * so any code can read any constant at any time.
 */
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Being static with only const members, the class cannot be instantiated, and each const value
    /// is copied into every assembly that references it at compile time, so a changed value reaches
    /// those assemblies only after they are rebuilt.
    /// </summary>
    public static class LocalDef
    {
        #region i18n

        // validate_rule_validation
        public const string I18N_TXT_JP_RPT_HREF_MUST_POINT_TO_CURRENT_SEQ = "i18n_txt_jp_rpt_href_must_point_to_current_seq";
        /// <summary>
        /// Follows the same pattern as the constant above it. A new constant needs its name written
        /// in upper case and the identical text in lower case as its value, so searching for either
        /// spelling finds both.
        /// </summary>
        public const string I18N_TXT_JP_RPT_HREF_MUST_NOT_POINT_TO_CURRENT_SEQ = "i18n_txt_jp_rpt_href_must_not_point_to_current_seq";
        public const string I18N_TXT_JP_RPT_LCM_LEAF_ID_IDENTICAL_TO_PREVIOUS = "i18n_txt_jp_rpt_lcm_leaf_id_identical_to_previous";
        public const string I18N_TXT_JP_RPT_LCM_MODIFIED_NOT_EXISTING = "i18n_txt_jp_rpt_lcm_modified_not_existing";
        public const string I18N_TXT_JP_RPT_LCM_MODIFIED_ALREADY_GONE = "i18n_txt_jp_rpt_lcm_modified_already_gone";
        /// <summary>
        /// The name ends in SEQU and the value ends in sequ, which match exactly; editing only one
        /// of the two would break the rule that the value is the lowercase name.
        /// </summary>
        public const string I18N_TXT_JP_RPT_LCM_HREF_MUST_BE_IN_CURRENT_SEQU = "i18n_txt_jp_rpt_lcm_href_must_be_in_current_sequ";
        public const string I18N_TXT_JP_RPT_LCM_REFERENCE_MISSING_IN_CURRENT = "i18n_txt_jp_rpt_lcm_reference_missing_in_current";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_TITLE_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_title_in_current";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_CHECKSUM_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_checksum_in_current";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_CHECKSUMTYPE_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_checksumtype_in_current";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_OPERATION = "i18n_txt_jp_rpt_lcm_nomatch_operation";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_MODIFIED_NOT_EMTPY = "i18n_txt_jp_rpt_lcm_nomatch_modified_not_emtpy";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_SEQNUM_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_seqnum_in_current";
        public const string I18N_TXT_JP_RPT_LCM_NOMATCH_OPERATION_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_operation_in_current";
        /// <summary>
        /// Every name is unique and fully upper case, so the lowercase values are unique too, and
        /// no two constants in the class share a string.
        /// </summary>
        public const string I18N_TXT_JP_RPT_LCM_LEAF_ID_NOT_UNIQUE = "i18n_txt_jp_rpt_lcm_leaf_id_not_unique";


        // validate_rule_report
        public const string I18N_TXT_RPT_DTD_PATH_INVALID = "i18n_txt_rpt_dtd_path_invalid";
        /// <summary>
        /// The _CASESENSITIVE key is separate from the plain key above it and has its own value;
        /// the plain value is a prefix of this one, so only exact string comparison tells them
        /// apart.
        /// </summary>
        public const string I18N_TXT_RPT_DTD_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_dtd_path_invalid_casesensitive";
        public const string I18N_TXT_RPT_STYLE_PATH_INVALID = "i18n_txt_rpt_style_path_invalid";
        public const string I18N_TXT_RPT_STYLE_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_style_path_invalid_casesensitive";

        /// <summary>
        /// CORRECT_CHECKSUM and PROVIDED_CHECKSUM are two independent strings; nothing in this
        /// class links them beyond their shared prefix.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";
        public const string I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";
        public const string I18N_TXT_RPT_XMLANALYSIS_NO_VALID_LEAF_ID = "i18n_txt_rpt_xmlanalysis_no_valid_leaf_id";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_FILE_REF_SYNTAX = "i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax";
        public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_file_not_found";
        public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NO_CONTENT = "i18n_txt_rpt_xmlanalysis_ref_file_no_content";
        public const string I18N_TXT_RPT_XMLANALYSIS_REF_LEAF_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_leaf_not_found";
        public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_LOADED = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_loaded";
        public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_found";
        /// <summary>
        /// The MAX_ keys for path, folder and filename are only key texts; the class holds no
        /// numeric length limits.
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
        public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_PREV = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_prev";
        public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_CURR = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_curr";

        /// <summary>
        /// This is the only VALIDATION_ERROR key in the class, set apart by blank lines.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_validation_error";

        /// <summary>
        /// From here on, some names drop the XMLANALYSIS segment and some keep it; each value keeps
        /// exactly the segments its name has, so the two forms cannot be swapped.
        /// </summary>
        public const string I18N_TXT_RPT_IDENTIFIED_INDEX_FILES_IN_SEQUENCE = "i18n_txt_rpt_identified_index_files_in_sequence";
        public const string I18N_TXT_RPT_MODIFIED_LEAF_HAS_IDENTICAL_CONTENT = "i18n_txt_rpt_modified_leaf_has_identical_content";
        public const string I18N_TXT_RPT_MODIFIED_LEAF_IS_NOT_AN_STF_LEAF = "i18n_txt_rpt_modified_leaf_is_not_an_stf_leaf";
        public const string I18N_TXT_RPT_AS_REFERENCED_FROM = "i18n_txt_rpt_as_referenced_from";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory";
        /// <summary>
        /// The _NOTFOUND value extends the value above it, so that value is a prefix of this one.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY_NOTFOUND = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory_notfound";
        /// <summary>
        /// INITIAL1/INITIAL2 and PREV1/PREV2 differ only by a trailing digit, which also appears in
        /// the values, giving four distinct strings.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY_INITIAL1 = "i18n_txt_rpt_xmlanalysis_invalidhistory_initial1";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY_INITIAL2 = "i18n_txt_rpt_xmlanalysis_invalidhistory_initial2";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY_PREV1 = "i18n_txt_rpt_xmlanalysis_invalidhistory_prev1";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY_PREV2 = "i18n_txt_rpt_xmlanalysis_invalidhistory_prev2";
        public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_INITIAL = "i18n_txt_rpt_xmlanalysis_comparing_initial";
        public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_PREVIOUS = "i18n_txt_rpt_xmlanalysis_comparing_previous";

        /// <summary>
        /// The _INAPPROPRIATE key and, two lines below, the _SUBJECT key each extend a shorter
        /// name, and their values extend the shorter value in the same way.
        /// </summary>
        public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE = "i18n_txt_rpt_identified_xml_files_in_sequence";
        public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE_INAPPROPRIATE = "i18n_txt_rpt_identified_xml_files_in_sequence_inappropriate";
        public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR = "i18n_txt_rpt_identified_xml_files_with_transition_error";
        public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR_SUBJECT = "i18n_txt_rpt_identified_xml_files_with_transition_error_subject";
        /// <summary>
        /// The REFFILE group uses REFFILES in one name and REFFILE in the others, and the values
        /// keep that difference letter for letter.
        /// </summary>
        public const string I18N_TXT_RPT_REFFILES_NOT_REFERENCED = "i18n_txt_rpt_reffiles_not_referenced";
        public const string I18N_TXT_RPT_REFFILE_IS_ROOTED = "i18n_txt_rpt_reffile_is_rooted";
        public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_SEQUENCE = "i18n_txt_rpt_reffile_is_not_in_this_sequence";
        public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_APP = "i18n_txt_rpt_reffile_is_not_in_this_app";
        public const string I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS = "i18n_txt_rpt_reffile_multiple_operations";
        
        /// <summary>
        /// Like every member here, this is a public const string, so adding, renaming or removing
        /// it changes the public surface that all referencing code compiles against.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_OP_IN_INITIAL_MUST_BE_NEW = "i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new";

        #endregion
    }
}
