
/*
 * Defines compile-time string constants, each a key for one report message of the validator.
 */
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Static and holding only constants, so members are read as LocalDef.NAME with no instance;
    /// const values are copied into calling code when it compiles.
    /// </summary>
    public static class LocalDef
    {
        /// <summary>
        /// Unlike the keys below, this value keeps the upper case of its constant name.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE = "I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE";
        /// <summary>
        /// The keys from here on share the i18n_txt_rpt_stf_ prefix, setting them apart as one
        /// group.
        /// </summary>
        public const string I18N_TXT_RPT_STF_MISSING_HREF = "i18n_txt_rpt_stf_missing_href";
        public const string I18N_TXT_RPT_STF_REFERENCING_OTHER_SEQUENCE = "i18n_txt_rpt_stf_referencing_other_sequence";
        public const string I18N_TXT_RPT_STF_MISSING_LEAF_IN_INDEX_FOR_HREF_IN_STF = "i18n_txt_rpt_stf_missing_leaf_in_index_for_href_in_stf";
        public const string I18N_TXT_RPT_STF_ICH_INDEX_FILE_NOT_FOUND = "i18n_txt_rpt_stf_ich_index_file_not_found";
        public const string I18N_TXT_RPT_STF_STUDY_ID_CHANGED = "i18n_txt_rpt_stf_study_id_changed";
        public const string I18N_TXT_RPT_STF_STUDY_TITLE_MISMATCH = "i18n_txt_rpt_stf_study_title_mismatch";
        public const string I18N_TXT_RPT_STF_MISSING_METADATA = "i18n_txt_rpt_stf_missing_metadata";
        public const string I18N_TXT_RPT_STF_FILE_NAME_INCORRECT = "i18n_txt_rpt_stf_file_name_incorrect";

        /// <summary>
        /// Follows the stf group, with no group word after the report prefix.
        /// </summary>
        public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
    }
}
