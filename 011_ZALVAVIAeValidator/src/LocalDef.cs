/*
 * Defines string constants under a deep lifecycle heading, each valued as the lowercase spelling
 * of its own name; nothing here computes or holds state.
 */
using System.Runtime.CompilerServices;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Because these are const, each value is copied at compile time into any assembly that
    /// references it, so changing a value needs those assemblies rebuilt.
    /// </summary>
    public static class LocalDef
    {
        // DEEP LIFECYCLE
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_MULTIPLEDELETE = "i18n_txt_rpt_lcm_deepscan_multipledelete";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_OPERATIONONDELETED = "i18n_txt_rpt_lcm_deepscan_operationondeleted";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGAPPEND = "i18n_txt_rpt_lcm_deepscan_branchingappend";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGAPPEND_STF = "i18n_txt_rpt_lcm_deepscan_branchingappend_stf";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGREPLACE = "i18n_txt_rpt_lcm_deepscan_branchingreplace";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGDELETE = "i18n_txt_rpt_lcm_deepscan_branchingdelete";
        public const string I18N_TXT_RPT_LCM_DEEPSCAN_APPENDONAPPEND = "i18n_txt_rpt_lcm_deepscan_appendonappend";
        /// <summary>
        /// The remaining keys drop the deepscan segment and end in at or in_sequence instead.
        /// </summary>
        public const string I18N_TXT_RPT_LCM_DELETED_AT = "i18n_txt_rpt_lcm_deleted_at";
        public const string I18N_TXT_RPT_LCM_TARGET_ALREADY_DELETED_AT = "i18n_txt_rpt_lcm_target_already_deleted_at";
        public const string I18N_TXT_RPT_LCM_LEAF_CAUSES_BRANCH_AT = "i18n_txt_rpt_lcm_leaf_causes_branch_at";
        public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_REPLACED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence";
        public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_APPENDED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_appended_in_sequence";
        public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_DELETED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_deleted_in_sequence";
    }
}
