/*
 * Holds string keys for localized report messages. eVExtension_NeeS imports them with using static
 * and passes each one through I18N.AddWrapper when it reports module tables of contents that are
 * missing.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System.ComponentModel.Composition;

namespace ZALVAVIA.eValidator
{
    public class LocalDef
    {
         /// <summary>
         /// The check in eVExtension_NeeS uses this general key as the title of each finding. The
         /// M1 to M5 keys below each become the single detail entry for one missing module.
         /// </summary>
         public const string I18N_TXT_RPT_MISSING_TOCS = "i18n_txt_rpt_missing_tocs";
         public const string I18N_TXT_RPT_MISSING_M1_TOC = "i18n_txt_rpt_missing_m1_toc";
         public const string I18N_TXT_RPT_MISSING_M2_TOC = "i18n_txt_rpt_missing_m2_toc";
         public const string I18N_TXT_RPT_MISSING_M3_TOC = "i18n_txt_rpt_missing_m3_toc";
         public const string I18N_TXT_RPT_MISSING_M4_TOC = "i18n_txt_rpt_missing_m4_toc";
         public const string I18N_TXT_RPT_MISSING_M5_TOC = "i18n_txt_rpt_missing_m5_toc";
         public const string I18N_TXT_RPT_MISSING_P1_TOC = "i18n_txt_rpt_missing_p1_toc";
         public const string I18N_TXT_RPT_MISSING_P2_TOC = "i18n_txt_rpt_missing_p2_toc";
         public const string I18N_TXT_RPT_MISSING_P3_TOC = "i18n_txt_rpt_missing_p3_toc";
         public const string I18N_TXT_RPT_MISSING_P4_TOC = "i18n_txt_rpt_missing_p4_toc";
         public const string I18N_TXT_RPT_MISSING_P5_TOC = "i18n_txt_rpt_missing_p5_toc";
         public const string I18N_TXT_RPT_MISSING_P6_TOC = "i18n_txt_rpt_missing_p6_toc";


    }


}
