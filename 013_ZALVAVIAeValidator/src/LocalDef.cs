/*
 * Defines string constants that serve as keys for report messages about envelope elements: errors
 * found, errors while checking, missing values and badly formatted values.
 */
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Static and holding only const fields, so callers read the keys directly and no instance can
    /// be created.
    /// </summary>
    public static class LocalDef
    {
        #region i18n friendly strings
        //these strings will be automtically localied by the language file using the @(i18l:..) tag
        public const string I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT            = "i18n_txt_rpt_error_in_envelope_element";
        public const string I18N_TXT_RPT_ERROR_CHECKING_ENVELOPE_ELEMENT      = "i18n_txt_rpt_error_checking_envelope_element";
        public const string I18N_TXT_RPT_MISSING_VALUE_FOR_ENVELOPE_ELEMENT   = "i18n_txt_rpt_missing_value_for_envelope_element";

        /// <summary>
        /// Each value is its constant's name in lowercase.
        /// </summary>
        public const string I18N_TXT_RPT_INVALID_VALUE_FORMAT_FOR_ENVELOPE_ELEMENT  = "i18n_txt_rpt_invalid_value_format_for_envelope_element";

        #endregion i18n friendly strings
    }
}
