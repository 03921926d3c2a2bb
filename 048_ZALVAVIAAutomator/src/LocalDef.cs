/*
 * Holds string keys as constants, each value being its constant's name in lower case, so callers
 * share one spelling instead of repeating literals.
 */
namespace ZALVAVIA.Automator
{
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";
        /// <summary>
        /// The keys from here on share the database prefix: empty connection string, errors
        /// creating or connecting, and invalid input or output types.
        /// </summary>
        public const string I18N_TXT_RPT_DATABASE_CONNECTION_STRING_EMPTY = "i18n_txt_rpt_database_connection_string_empty";
        public const string I18N_TXT_RPT_DATABASE_ERROR_CREATING_DATABASE = "i18n_txt_rpt_database_error_creating_database";
        public const string I18N_TXT_RPT_DATABASE_ERROR_CONNECTING = "i18n_txt_rpt_database_error_connecting";
        public const string I18N_TXT_RPT_DATABASE_INVALID_INPUT_TYPE = "i18n_txt_rpt_database_invalid_input_type";
        public const string I18N_TXT_RPT_DATABASE_INVALID_OUTPUT_TYPE = "i18n_txt_rpt_database_invalid_output_type";
    }
}
