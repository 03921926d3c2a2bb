/*
 * String constants for the NeeS checks: message keys for report findings and two eCTD element
 * names.
 */
using g = ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator
{
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_LEAF_ELEM_ERROR = "DOB_ECTDVAL_2070";  //I18N : An eCTD document leaf element named [name] has an error [error].
        public const string TXT_ECTD_ELEM_NODE_EXTENSION = "node-extension";
        public const string TXT_ECTD_ELEM_STUDY = "study";

        /// <summary>
        /// The naming checks pass these three keys through g.I18N.AddWrapper when they record a
        /// finding.
        /// </summary>
        public const string I18N_TXT_RPT_NAMING_COULD_NOT_LOAD_NAMING_FILE = "i18n_txt_rpt_naming_could_not_load_naming_file";
        public const string I18N_TXT_RPT_NAMING_INCORRECT_EXTENSION = "i18n_txt_rpt_naming_incorrect_extension";
        public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
    }
}
