/*
 * Holds string constants whose values are their own names in lower case, so callers can pass each
 * key by a checked name rather than a typed literal.
 */
using Common.Logging;

namespace ZALVAVIA.Automator {
    public static class LocalDef {
        /// <summary>
        /// Being const, each value is compiled into the code that uses it, so changing a value
        /// needs those callers rebuilt.
        /// </summary>
        public const string I18N_TXT_RPT_ERROR_FOLDER_NOT_EMPTY_AND_COULD_NOT_BE_DELETED = "i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted";
        public const string I18N_TXT_RPT_ERROR_UNSUPPORTED_COMPRESSION_FORMAT = "i18n_txt_rpt_error_unsupported_compression_format"; 
        public const string I18N_TXT_RPT_ERROR_ACCESSING_FILE = "i18n_txt_rpt_error_accessing_file";
        public const string I18N_TXT_RPT_ERROR_DECRYPTING_PASSWORD = "i18n_txt_rpt_error_decrypting_password";
        public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLES = "i18n_txt_rpt_error_missing_variables";
        public const string I18N_TXT_RPT_ERROR_EMPTY_VARIABLES = "i18n_txt_rpt_error_empty_variables"; 
        public const string I18N_TXT_RPT_ERROR_LOADING_CONFIG_FILE = "i18n_txt_rpt_error_loading_config_file"; 
    }
}
