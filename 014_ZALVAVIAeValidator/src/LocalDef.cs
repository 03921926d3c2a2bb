/*
 * Holds string constants, each equal to its own name in lowercase, covering FDA form checks, PDF
 * form application numbers and XML file reference syntax.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Schema;
using Common.Logging;
using Zalvavia;
using Zalvavia.YAPP;
using static ZALVAVIA.eValidator.LocalDef;
namespace ZALVAVIA.eValidator
{
    public static class LocalDef
    {
        /// <summary>
        /// Being const, each value is copied into any code that uses it when that code is compiled,
        /// so changing a value means rebuilding those callers.
        /// </summary>
        public const string I18N_TXT_RPT_FDA_NOT_A_FORM = "i18n_txt_rpt_fda_not_a_form";
        public const string I18N_TXT_RPT_FDA_FORM_BUT_NO_REQUIRED_FIELDS = "i18n_txt_rpt_fda_form_but_no_required_fields";
        public const string I18N_TXT_RPT_FDA_CANNOT_GET_PARENT_TYPE = "i18n_txt_rpt_fda_cannot_get_parent_type";
        public const string I18N_TXT_RPT_FDA_PARENT_SUBM_TYPE = "i18n_txt_rpt_fda_parent_subm_type";
        public const string I18N_TXT_RPT_PDF_FORM_COULD_NOT_GET_APPNO = "i18n_txt_rpt_pdf_form_could_not_get_appno";
        public const string I18N_TXT_RPT_PDF_FORM_APPNO_DIFFERS = "i18n_txt_rpt_pdf_form_appno_differs";
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_FILE_REF_SYNTAX = "i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax";
    }
}
