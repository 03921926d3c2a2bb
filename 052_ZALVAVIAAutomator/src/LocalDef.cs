/*
 * Holds shared string constants: translation message IDs and parameter key names, grouped into two
 * regions.
 */
using System.ComponentModel.Composition;
using ZALVAVIA.Automator;

namespace ZALVAVIA.Automator
{
    public static class LocalDef
    {
        #region Translation IDs / Message Codes
        /// <summary>
        /// Each ID is its constant's name in lower case; because these are const, their values are
        /// copied into calling assemblies at compile time, so changing one means rebuilding those
        /// callers.
        /// </summary>
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";
        public const string I18N_TXT_RPT_JOB_MANAGEMENT_ERROR_GETTING_ALLOWED_JOB_TEMPLATES = "i18n_txt_rpt_job_management_error_getting_allowed_job_templates";
        public const string I18N_TXT_RPT_JOB_MANAGEMENT_ERROR_INVALID_JOB_STATUS = "i18n_txt_rpt_job_management_error_invalid_job_status";
        #endregion

        #region Parameters
        /// <summary>
        /// Parameter keys are lower-case snake_case strings.
        /// </summary>
        public const string PARAM_JOB_SCHEDULE = "job_schedule";
        public const string PARAM_JOB_START_AT = "job_start_at";
        public const string PARAM_JOB_IS_SCHEDULED = "job_is_scheduled";
        public const string PARAM_SAVE_ERROR_TO = "save_error_to";
        /// <summary>
        /// The key string here is "log_included", which differs from the constant's name.
        /// </summary>
        public const string PARAM_LOG_INCLUDE = "log_included";
        public const string PARAM_LOG_SKIP_COUNT = "log_skip_count";
        public const string PARAM_LOG_TAKE_COUNT = "log_take_count";

        public const string PARAM_JOB_TYPE = "job_type";
        public const string PARAM_SUPPRESS_PARENT_ID = "suppress_parent_id";
        public const string PARAM_SERVICE_INSTANCE = "service_instance";
        #endregion
    }
}
