/*
 * Holds the string constants shared by the report code: i18n message keys, the XML element and
 * attribute names of the validator report, and XPath expressions for reading it. Some XPaths are
 * complete. Others have a {0} placeholder, which string.Format fills in. A few are begin/end
 * fragments that callers join into one path. The class has only const fields, so each value is
 * compiled into the code that uses it, and a changed value takes effect there only after that code
 * is rebuilt.
 */
namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Static and made only of constants, so it has no state and needs no setup.
    /// </summary>
    public static class LocalDef
    {
        // i18n for reports
        //
        public const string I18N_TXT_RPT_GENERAL_RESULT_FROM_OTHER_RULE = "i18n_txt_rpt_general_result_from_other_rule";
        /// <summary>
        /// These values are lookup keys and not display text, so changing one breaks the match with
        /// any translation table keyed on the old string.
        /// </summary>
        public const string I18N_TXT_RPT_INTERNAL_IS_NO_VERSION_STRING = "i18n_txt_rpt_internal_is_no_version_string";   
        public const string I18N_TXT_RPT_INTERNAL_IS_NO_RELATION = "i18n_txt_rpt_internal_is_no_relation";          
        public const string I18N_TXT_RPT_INTERNAL_ITEM_NOT_FOUND = "i18n_txt_rpt_internal_item_not_found";           
        public const string I18N_TXT_RPT_ERROR_WRITING_TO_FILE = "i18n_txt_rpt_error_writing_to_file";           
        public const string I18N_TXT_RPT_ERROR_ACCESSING_WORKFLOW_SERVICE = "i18n_txt_rpt_error_accessing_workflow_service";           
        public const string I18N_TXT_RPT_ERROR_NO_REPORT_FOUND = "i18n_txt_rpt_error_no_report_found";
        public const string I18N_TXT_RPT_ERROR_MISSING_REPORT_NAME = "i18n_txt_rpt_error_missing_report_name";  
        public const string I18N_TXT_RPT_ERROR_MISSING_APP_OR_JOBID = "i18n_txt_rpt_error_missing_app_or_jobid";
        public const string I18N_TXT_RPT_ERROR_MISSING_APP = "i18n_txt_rpt_error_missing_app";
        public const string I18N_TXT_RPT_INTERNAL_REPORT_NOT_UPDATED = "i18n_txt_rpt_internal_report_not_updated";
        public const string I18N_TXT_RPT_INTERNAL_ERROR_CHANGING_ITEM = "i18n_txt_rpt_internal_error_changing_item";

        // Labels for file naming
        //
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
        /// The leading // makes this match every check directly under any group at any depth in the
        /// document, not only under the root.
        /// </summary>
        public const string RPT_XPATH_GROUP_CHECK = "//group/check";
        public const string RPT_XML_ITEM_ID = "id";
        public const string RPT_XML_ITEM_REFID = "refid";
        /// <summary>
        /// RPT_ELEM_ITEM below has the same value, so either constant can name the item element.
        /// </summary>
        public const string RPT_XML_ITEM = "item";
        public const string RPT_XML_SUMMARY = "summary";
        public const string RPT_ELEM_ITEM = "item";
        public const string RPT_ELEM_LINK = "link";
        public const string RPT_ELEM_INFO_LINK = "infolink";
        public const string RPT_ELEM_TOTAL_PDF_SEQ = "totalpdfseq";
        /// <summary>
        /// This and TXT_RPT_ELEM_GROUPID share the value "id" with RPT_XML_ITEM_ID, so check and
        /// group ids are read from the same name.
        /// </summary>
        public const string TXT_RPT_ELEM_CHECKID = "id";
        public const string TXT_RPT_ELEM_GROUPID = "id";
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS = "changedsettings";
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS_I18N = "i18n_txt_rpt_elem_changed_settings";
        public const string TXT_RPT_ELEM_CHANGED_SETTING = "changedsetting";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME = "changedsetting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME_I18N = "i18_txt_rpt_elem_changed_setting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW = "changedsetting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW_I18N = "i18n_txt_rpt_elem_changed_setting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD = "changedsetting_value_old";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD_I18N = "i18n_txt_rpt_elem_changed_setting_value_old";
        /// <summary>
        /// The TXT_RPTAUX names describe the separate auxiliary report, whose root element is
        /// auxrpt and not eValidatorReport.
        /// </summary>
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

        // XPaths fixed for report parsing
        //
        public const string RPT_XPATH_RESULTS_BY_LEVEL =                @"results/severity[@level='{0}']";
        /// <summary>
        /// Unlike the relative path above, these paths begin with the root element name, so they
        /// are meant to be evaluated from the document node.
        /// </summary>
        public const string RPT_XPATH_RESULTS_TOPLEVEL =                @"eValidatorReport/results";
        public const string RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL =       @"eValidatorReport/results/severity";
        public const string RPT_XPATH_FINDINGS_COUNT =                  @"findings/count"; 
        public const string RPT_XPATH_EVALIDATOR_GROUPS =               @"eValidatorReport/group";
        public const string RPT_XPATH_EVALIDATOR_GROUP_RESULTS =        @"eValidatorReport/group/results/severity";
        /// <summary>
        /// An element matches when show_in_summary is "true" or "yes" and visible is neither
        /// "false" nor "no". In XPath 1.0, comparing a missing attribute with != gives false, so an
        /// element with no visible attribute is not matched.
        /// </summary>
        public const string RPT_XPATH_SUMMARY_ITEMS =                   "//*[(@show_in_summary='true' or @show_in_summary='yes') and @visible!='false' and @visible!='no']";
        public const string RPT_XPATH_SUBJECT_DETAILS =                 @"subject/details";

        // XPath constants for aux. report
        //
        public const string TXT_RPT_PATH_WARNINGS =                     @"(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/finding)|" +
                                                                        @"(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/link)";
        /// <summary>
        /// This is the same selection as the warnings path, but only for checks whose result is
        /// 'Error'.
        /// </summary>
        public const string TXT_RPT_PATH_ERRORS =                       @"(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/finding)|" +
                                                                        @"(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/link)";
        /// <summary>
        /// Callers join these fragments in order, each value placed between its BEGIN and END. For
        /// example, category Fonts, check Embedded and details X give
        /// group[name='Fonts']/check[description='Embedded']/findings/subject[details='X'].
        /// </summary>
        public const string TXT_RPT_XPATH_CAT_NAME_BEGIN =              @"group[name='";
        public const string TXT_RPT_XPATH_CAT_NAME_END =                @"']";
        public const string TXT_RPT_XPATH_CHECK_DESC_BEGIN =            @"/check[description='";
        public const string TXT_RPT_XPATH_CHECK_DESC_END =              @"']";
        public const string TXT_RPT_XPATH_FINDINGS =                    @"/findings";
        public const string TXT_RPT_XPATH_SUBJECT =                     @"/subject";
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN =       @"[details='";
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_END =         @"']";
        /// <summary>
        /// The // lets this match subject/details anywhere in the auxiliary report, whatever its
        /// nesting.
        /// </summary>
        public const string TXT_RPT_AUX_XPATH_SUBJECT =                 @"//subject/details";

        // Reporting i18n
        //
        public const string I18N_RPT_NOT_APPLICABLE = @"i18n_rpt_not_applicable";
        public const string I18N_RPT_BASELINE_IMPACT = @"i18n_rpt_baseline_impact";
        public const string I18N_RPT_BASELINE_OPTIMIZATION = @"i18n_rpt_baseline_optimization";

    }
}
