/*
 * Holds report message keys as string constants, each the lower-case form of its constant name;
 * the eCTD check methods pass them to I18N.AddWrapper, sometimes with arguments, to build the text
 * of findings and info entries.
 */
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Summary description for local shared string definitions
    /// </summary>
    public static class LocalDef
    {
        // EN
        
        public const string I18N_TXT_RPT_GENERAL_SEQUENCE_FOLDER_NOT_NUMERIC = "i18n_txt_rpt_general_sequence_folder_not_numeric";
        public const string I18N_TXT_RPT_GENERAL_SEQUENCE_NOT_INITIAL = "i18n_txt_rpt_general_sequence_not_initial";
        public const string I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST = "i18n_txt_rpt_general_file_does_not_exist";
        public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
        public const string I18N_TXT_RPT_INITIAL_SEQ_NUMBER_CORRECTED = "i18n_txt_rpt_initial_seq_number_corrected";

    }
}
