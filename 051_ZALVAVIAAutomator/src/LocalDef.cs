/*
 * Holds the string constants shared across the automator: i18n message keys that workflow checks
 * hand to error reporting, element and attribute names for the report XML and the auxiliary report
 * XML, and XPath expressions built from those names. Most XPath constants are joined at compile
 * time from the element-name constants, so renaming an element constant changes every path built
 * on it. Constants containing "{0}" are format templates that need string.Format before use. The
 * BEGIN/END pairs are instead meant to be concatenated around a literal value.
 */
using System.Linq;

namespace ZALVAVIA.Automator
{
	public static class LocalDef
	{
        #region messages
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";
        /// <summary>
        /// The versioning check passes this key and I18N_TXT_RPT_INTERNAL_IS_NO_RELATION to
        /// I18N.AddWrapperWithDefault, together with an English default text and one "{0}"
        /// argument.
        /// </summary>
        public const string I18N_TXT_RPT_INTERNAL_IS_NO_VERSION_STRING = "i18n_txt_rpt_internal_is_no_version_string";
        public const string I18N_TXT_RPT_INTERNAL_IS_NO_RELATION = "i18n_txt_rpt_internal_is_no_relation";
        #endregion

        #region errors
        public const string I18N_TXT_RPT_INTERNAL_ERROR_ADDING_CONTEXT_ATTRIBUTES = "i18n_txt_rpt_internal_error_adding_context_attributes";
        public const string I18N_TXT_RPT_INTERNAL_ITEM_NOT_FOUND = "i18n_txt_rpt_internal_item_not_found";
        public const string I18N_TXT_RPT_ERROR_WRITING_TO_FILE = "i18n_txt_rpt_error_writing_to_file";
        public const string I18N_TXT_RPT_ERROR_ACCESSING_WORKFLOW_SERVICE = "i18n_txt_rpt_error_accessing_workflow_service";
        public const string I18N_TXT_RPT_ERROR_ACCESSING_WORKFLOW_ENGINE = "i18n_txt_rpt_error_accessing_workflow_engine";
        public const string I18N_TXT_RPT_ERROR_NO_REPORT_FOUND = "i18n_txt_rpt_error_no_report_found";
        public const string I18N_TXT_RPT_ERROR_MISSING_REPORT_NAME = "i18n_txt_rpt_error_missing_report_name";
        public const string I18N_TXT_RPT_ERROR_MISSING_APP_OR_JOBID = "i18n_txt_rpt_error_missing_app_or_jobid";
        public const string I18N_TXT_RPT_ERROR_MISSING_APP = "i18n_txt_rpt_error_missing_app";
        public const string I18N_TXT_RPT_ERROR_GETTING_REPORT_CONTEXTS = "i18n_txt_rpt_error_getting_report_contexts";
        public const string I18N_TXT_RPT_ERROR_DELETING_REPORT_CONTEXT = "i18n_txt_rpt_error_deleting_report_context";
        public const string I18N_TXT_RPT_INTERNAL_REPORT_NOT_UPDATED = "i18n_txt_rpt_internal_report_not_updated";
        public const string I18N_TXT_RPT_INTERNAL_ERROR_CHANGING_ITEM = "i18n_txt_rpt_internal_error_changing_item";
        public const string I18N_TXT_RPT_INTERNAL_ERROR_ITEM_NOT_FOUND = "i18n_txt_rpt_internal_error_item_not_found";
        public const string I18N_TXT_RPT_INTERNAL_ERROR_ITEM_NOT_VALID = "i18n_txt_rpt_internal_error_item_not_valid";
        public const string I18N_TXT_RPT_INTERNAL_ERROR_ITEM_DISABLED = "i18n_txt_rpt_internal_error_item_disabled";
        #endregion

        #region report xml location
        public const string RPT_ELEM_ROOT = "eValidatorReport";
        public const string RPT_ELEM_CONTEXT = "context";
        public const string RPT_ELEM_CONTEXT_BY_ITEM = "context/item[@i18n='{0}']";
        public const string RPT_XML_GROUP = "group";
        public const string RPT_XML_CHECK = "check";
        public const string RPT_ELEM_DESCRIPTION = "description";
        public const string RPT_ELEM_HELPTEXT = "help";
        public const string RPT_ELEM_HELPTEXT_REFERENCES = "help_references";
        public const string RPT_ELEM_HELPTEXT_MORE = "help_more";
        public const string RPT_XML_RESULT = "result";
        public const string RPT_ELEM_RESULT_CODE = "resultcode";
        public const string RPT_ELEM_FINDINGS = "findings";
        public const string RPT_XML_FINDING = "finding";
        public const string RPT_ELEM_SUBJECT = "subject";
        public const string RPT_ELEM_DETAILS = "details";
        public const string RPT_XML_VISIBLE = "visible";
        public const string RPT_XML_SHOW_IN_SUMMARY = "show_in_summary";
        public const string RPT_XML_HEADER = "header";
        public const string RPT_XML_COLUMN = "column";
        public const string RPT_XML_NAME = "name";
        public const string RPT_XML_COUNT = "count";
        public const string RPT_XML_REPORTCOLOR = "reportcolor";
        public const string RPT_XML_REPORTCOLOR_TOPLEVEL = "reportcolor_toplevel";
        public const string RPT_XML_LEVEL = "level";
        public const string RPT_XML_SEVERITY = "severity";
        public const string RPT_XML_RESULTS = "results";
        public const string RPT_XML_I18N = "i18n";
        /// <summary>
        /// Selects every check that is a direct child of a group anywhere in the document, whatever
        /// the group's depth.
        /// </summary>
        public const string RPT_XPATH_GROUP_CHECK = "//group/check";
        public const string RPT_XML_ITEM_ID = "id";
        public const string RPT_XML_ITEM_REFID = "refid"; // used to reference a subjects I18N NAME, not the context item
        public const string RPT_XML_ITEM = "item";

        //
        // To store the summary result in the items of the context
        // the items are marked with references to a summary pool
        //
        public const string RPT_XML_SUMMARY = "summary";

        // if a report xml is used in the pdf version of an appreport it uses
        // "item" and "link" elements to handle the references to impact and
        // document files; in addition "infolink" is provided to link to the
        // docinfo pages
        // "totalpdfseq" denotes the position of an item wrt the total sequence
        // of all items from all files
        public const string RPT_ELEM_ITEM = "item";
        public const string RPT_ELEM_LINK = "link";
        public const string RPT_ELEM_INFO_LINK = "infolink";
        public const string RPT_ELEM_TOTAL_PDF_SEQ = "totalpdfseq";

        // attribute name for ItemId
        public const string TXT_RPT_ELEM_CHECKID = "id";
        /// <summary>
        /// Shares the value "id" with TXT_RPT_ELEM_CHECKID and RPT_XML_ITEM_ID, so check, group and
        /// item ids are all held in an attribute of the same name.
        /// </summary>
        public const string TXT_RPT_ELEM_GROUPID = "id";

        // report changed settings result sub-element constants
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS = "changedsettings";
        /// <summary>
        /// Each changed-setting element name is paired with an _I18N constant that holds the i18n
        /// key for its label.
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS_I18N = "i18n_txt_rpt_elem_changed_settings";
        public const string TXT_RPT_ELEM_CHANGED_SETTING = "changedsetting";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME = "changedsetting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME_I18N = "i18_txt_rpt_elem_changed_setting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW = "changedsetting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW_I18N = "i18n_txt_rpt_elem_changed_setting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD = "changedsetting_value_old";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD_I18N = "i18n_txt_rpt_elem_changed_setting_value_old";

        // constants for auxiliary report xml
        public const string TXT_RPTAUX_ELEM_ROOT = "auxrpt";

        public const string TXT_RPTAUX_ATTR_TYPE = "type";
        public const string TXT_RPTAUX_ATTR_TITLE = "title";

        public const string TXT_RPTAUX_ELEM_FILE = "file";
        public const string TXT_RPTAUX_ELEM_PAGE = "page";
        public const string TXT_RPTAUX_ELEM_TARGET = "target";
        public const string TXT_RPTAUX_ELEM_LINK = "link";
        public const string TXT_RPTAUX_ELEM_FINDING = "finding";
        public const string TXT_RPTAUX_ELEM_SUBJECT = "subject";
        public const string TXT_RPTAUX_ELEM_PDFVERSION = "version";
        public const string TXT_RPT_ELEM_INFO_ONLY = "infoonly";
        #endregion

        #region xpath expressions for report xml
        public const string RPT_XPATH_RESULTS_BY_LEVEL = "results/severity[@level='{0}']";
        /// <summary>
        /// The path has no leading slash, so "eValidatorReport/results" is relative. It matches
        /// when evaluated from the document node, but not from the root element itself.
        /// </summary>
        public const string RPT_XPATH_RESULTS_TOPLEVEL = RPT_ELEM_ROOT + "/" + RPT_XML_RESULTS;
        public const string RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL = RPT_ELEM_ROOT + "/" + RPT_XML_RESULTS + "/" + RPT_XML_SEVERITY;
        /// <summary>
        /// Relative path "findings/count", evaluated from the element that owns the findings child.
        /// </summary>
        public const string RPT_XPATH_FINDINGS_COUNT = RPT_ELEM_FINDINGS + "/" + RPT_XML_COUNT;
        public const string RPT_XPATH_EVALIDATOR_GROUPS = RPT_ELEM_ROOT + "/" + RPT_XML_GROUP;
        public const string RPT_XPATH_EVALIDATOR_GROUP_RESULTS = RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_RESULTS + "/" + RPT_XML_SEVERITY;
        /// <summary>
        /// Matches any element whose show_in_summary attribute is 'true' or 'yes' and whose visible
        /// attribute is neither 'false' nor 'no'. Under XPath 1.0 a != test against a missing
        /// attribute is false, so an element with no visible attribute is not matched.
        /// </summary>
        public const string RPT_XPATH_SUMMARY_ITEMS = "//*[(@" + RPT_XML_SHOW_IN_SUMMARY + "='true' or @" + RPT_XML_SHOW_IN_SUMMARY + "='yes') and "
            + "@" + RPT_XML_VISIBLE + "!='false' and @" + RPT_XML_VISIBLE + "!='no']";
        public const string RPT_XPATH_SUBJECT_DETAILS = RPT_ELEM_SUBJECT + "/" + RPT_ELEM_DETAILS;

        /// <summary>
        /// Union of finding and link elements under subjects with no infoonly child, inside checks
        /// whose result text is exactly 'Warning'; the next constant is the same path for 'Error'.
        /// These absolute paths spell out element names literally, so they do not follow changes to
        /// the element-name constants.
        /// </summary>
        public const string TXT_RPT_PATH_WARNINGS = "(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/finding)|(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/link)";
        public const string TXT_RPT_PATH_ERRORS = "(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/finding)|(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/link)";
        /// <summary>
        /// Joining CAT_NAME around "A", CHECK_DESC around "B", then FINDINGS, SUBJECT, and
        /// SUBJECT_DETAILS around "C" gives
        /// "group[name='A']/check[description='B']/findings/subject[details='C']". A value
        /// containing a single quote would end its literal early.
        /// </summary>
        public const string TXT_RPT_XPATH_CAT_NAME_BEGIN = "group[" + RPT_XML_NAME + "='";
        public const string TXT_RPT_XPATH_CAT_NAME_END = "']";
        public const string TXT_RPT_XPATH_CHECK_DESC_BEGIN = "/check[" + RPT_ELEM_DESCRIPTION + "='";
        public const string TXT_RPT_XPATH_CHECK_DESC_END = "']";
        public const string TXT_RPT_XPATH_FINDINGS = "/" + RPT_ELEM_FINDINGS;
        public const string TXT_RPT_XPATH_SUBJECT = "/" + RPT_ELEM_SUBJECT;
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN = "[" + RPT_ELEM_DETAILS + "='";
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_END = "']";

        /// <summary>
        /// Descendant form: selects details under any subject anywhere in the document, while
        /// RPT_XPATH_SUBJECT_DETAILS only matches relative to a context node.
        /// </summary>
        public const string TXT_RPT_AUX_XPATH_SUBJECT = "//" + RPT_ELEM_SUBJECT + "/" + RPT_ELEM_DETAILS;

        #endregion
        
		#region I18n definitions
		public const string I18N_RPT_NOT_APPLICABLE   = "i18n_rpt_not_applicable";
		public const string I18N_RPT_BASELINE_IMPACT  = "i18n_rpt_baseline_impact";
        public const string I18N_RPT_BASELINE_OPTIMIZATION = "i18n_rpt_baseline_optimization";       
		#endregion
	}
}
