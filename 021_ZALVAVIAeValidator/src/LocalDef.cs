/*
 * Holds the text key for the report of disallowed custom files.
 */
namespace ZALVAVIA.eValidator {
    /// <summary>
    /// LocalDef
    /// </summary>
    public static class LocalDef {

        public const string I18N_TXT_RPT_CUSTOM_ILLEGAL_FILES = "i18n_txt_rpt_custom_illegal_files";

    }
}
