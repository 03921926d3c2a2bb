/*
 * Holds the string keys used by the web access extension: localization keys for its error
 * messages, names of the task parameters it reads, and the runtime variable it reads when no
 * session ID is given.
 */
namespace ZALVAVIA.eValidator
{
    public static class LocalDef
    {
        // i18n
        public const string I18N_TXT_RPT_WEB_ACCESS_ERROR_GETTING_CUSTOM_FORM_VALUES = "i18n_txt_rpt_web_access_error_getting_custom_form_value";
        public const string I18N_TXT_RPT_WEB_ACCESS_ERROR_MISSING_CUSTOM_FORM_VALUES = "i18n_txt_rpt_web_access_error_missing_custom_form_value";

        // task params
        public const string PARAM_SAVE_ERROR_TO = "save_error_to";
        public const string PARAM_SAVE_SUCCESS_TO = "save_success_to";
        public const string PARAM_REPORT_ERROR = "report_error";
        /// <summary>
        /// Joins the three shared parameter names with commas, giving
        /// "save_error_to,save_success_to,report_error".
        /// </summary>
        public const string DEFAULT_PARAMS = PARAM_SAVE_ERROR_TO + "," + PARAM_SAVE_SUCCESS_TO + "," + PARAM_REPORT_ERROR;

        public const string PARAM_FORM_JSON = "form_json";
        public const string PARAM_SEPARATOR = "separator";
        /// <summary>
        /// If this parameter resolves empty, the session ID is read from r_session_id instead.
        /// </summary>
        public const string PARAM_SESSION_ID = "session_id";

        // r_ variables
        public const string R_SESSION_ID = "r_session_id";
    }
}
