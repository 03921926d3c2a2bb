namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Localization of primary report strings (english - default)
    /// </summary>
    public static class LocalDef
    {
        /// <summary>
        /// UTF XML version
        /// </summary>
        public const string TXT_XML_VERSION = "1.0";

        /// <summary>
        /// UTF XML encoding version
        /// </summary>
        public const string TXT_XML_ENCODING = "utf-8";

        // formating
        //	copyright notice
        public const string I18N_TXT_UI_COPYRIGHT = "__I18N_REPORT_COPYRIGHT";
        //  validator exception
        public const string I18N_TXT_VALIDATOR_EXCEPTION = "__I18N_REPORT_EXCEPTION";   // "The validator failed with an exception";
        //	user name
        public const string I18N_TXT_RPT_USER = "__I18N_REPORT_USER";                   // "User:";
        //	application path
        public const string I18N_TXT_RPT_APPPATH = "__I18N_REPORT_APP_PATH";            // "Applications:";
        //	preceding sequences list
        public const string I18N_TXT_RPT_PRECEDINGSEQS = "__I18N_REPORT_PRECEDINGSEQS";     // "Preceding sequences:";
        //	referenced sequences list
        public const string I18N_TXT_RPT_REFERENCEDSEQS = "__I18N_REPORT_REFERENCEDSEQS";   // "Referenced sequences:";
        //	missing sequences list
        public const string I18N_TXT_RPT_MISSINGSEQS = "__I18N_REPORT_MISSINGSEQS";         // "Missing sequences:";
        //	rule reference string
        public const string I18N_TXT_RPT_RULE_REFERENCE = "__I18N_REPORT_RULE_REFERENCES";  // "Rule reference:"
        /// <summary>
        /// file name prefix of regular reports
        /// </summary>
        public const string I18N_TXT_REPORT_NAME_PREFIX = "__I18N_REPORT_REPORT_PREFIX";  // "Report_"
        /// <summary>
        /// file name prefix
        /// </summary>
        public const string I18N_TXT_REPORTSUMMARY_NAME_PREFIX = "__I18N_REPORT_REPORTSUMMARY_PREFIX";

        /// <summary>
        /// Key for the profile status text when the profile is protected by the vendor, one of
        /// three mutually exclusive status keys; the customer-protected and unprotected variants
        /// follow.
        /// </summary>
        public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_ZALVAVIA = "__I18N_PROFILE_PROTECTED";		
        /// <summary>
        /// Key for the profile status text when the profile is protected on the customer side. It
        /// sits next to the vendor-protected key so both protected cases can be told apart in the
        /// report header.
        /// </summary>
        public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_CUSTOMER = "__I18N_PROFILE_PROTECTED_CUSTOMER";		
        /// <summary>
        /// Key for the profile status text when no protection applies. Together with the two keys
        /// above it covers every value the profile status line can take.
        /// </summary>
        public const string I18N_TXT_RPT_PROFILE_IS_NOT_PROTECTED = "__I18N_PROFILE_NOT_PROTECTED";		

        // HTML template strings
        /// <summary>
        /// text displayed for pass/fail results that are within the error/warning limit
        /// </summary>
        public const string I18N_RPT_TEXT_OK = "__I18N_RPT_TEXT_OK";

        /// <summary>
        /// datetime of the primary report
        /// </summary>
        public const string I18N_RPT_DATETIME = "__I18N_RPT_DATETIME";

        /// <summary>
        /// datetime of the report in UTC
        /// </summary>
        public const string I18N_RPT_DATETIME_UTC = "__I18N_RPT_DATETIME_UTC";

        /// <summary>
        /// username of the user that ran the validation sequence
        /// </summary>
        public const string I18N_RPT_USERNAME = "__I18N_RPT_USERNAME";

        /// <summary>
        /// the full eBook path (internal or external)
        /// </summary>
        public const string I18N_RPT_FULLPATH = "__I18N_RPT_FULLPATH";

        /// <summary>
        /// previously executed undefined sequences in the Automator environment
        /// </summary>
        public const string I18N_RPT_PREVSEQS = "__I18N_RPT_PREVSEQS";

        /// <summary>
        /// The current application (HTML, EPUBCHECK, ADOBEACE, CALIBRE)
        /// </summary>
        public const string I18N_RPT_APPLICATION = "__I18N_RPT_APPLICATION";

        /// <summary>
        /// The sequence that was initiated by the user 
        /// </summary>
        public const string I18N_RPT_SEQUENCE = "__I18N_RPT_SEQUENCE";

        /// <summary>
        /// the profile used by the validator
        /// </summary>
        public const string I18N_RPT_PROFILE = "__I18N_RPT_PROFILE";

        /// <summary>
        /// the profile-path used by the validator
        /// </summary>
        public const string I18N_RPT_PROFILE_PATH = "__I18N_RPT_PROFILE_PATH";

        /// <summary>
        /// text ("protected" | "not protected"), depending on the used validator
        /// </summary>
        public const string I18N_RPT_PROFILESTATUS = "__I18N_RPT_PROFILESTATUS";

        /// <summary>
        /// text "Number of warnings found" but localized (StandardValidator only)
        /// </summary>
        public const string I18N_RPT_WARNINGS = "__I18N_RPT_WARNINGS";

        /// <summary>
        /// text "Number of errorss found" but localized (StandardValidator only)
        /// </summary>
        public const string I18N_RPT_ERRORS = "__I18N_RPT_ERRORS";

        /// <summary>
        /// text "Program runtime" but localized (StandardValidator only)
        /// </summary>
        public const string I18N_RPT_RUNTIME = "__I18N_RPT_RUNTIME";

        /// <summary>
        /// label for Package statistics - total number of files
        /// </summary>
        public const string I18N_RPT_TOTAL_FILES = "__I18N_RPT_TOTAL_FILES";

        /// <summary>
        /// label for Package statistics - total number of folders
        /// </summary>
        public const string I18N_RPT_TOTAL_FOLDERS = "__I18N_RPT_TOTAL_FOLDERS";

        /// <summary>
        /// label for Package statistics - total number of pdf-files
        /// </summary>
        public const string I18N_RPT_TOTAL_PDF_FILES = "__I18N_RPT_TOTAL_PDF_FILES";

        /// <summary>
        /// label for Package statistics - total number of pdf-pages
        /// </summary>
        public const string I18N_RPT_TOTAL_PDF_PAGES = "__I18N_RPT_TOTAL_PDF_PAGES";

        /// <summary>
        /// label for Package statistics - total data-size
        /// </summary>
        public const string I18N_RPT_TOTAL_SIZE = "__I18N_RPT_TOTAL_SIZE";

        /// <summary>
        /// HTML header title
        /// </summary>
        public const string I18N_RPT_HEADER_TITLE = "__I18N_RPT_HEADER_TITLE"; //"eValidator - Validation Report";

        /// <summary>
        /// HTML header description
        /// </summary>
        public const string I18N_RPT_HEADER_DESCRIPTION = "__I18N_RPT_HEADER_DESCRIPTION";

        /// <summary>
        /// HTML header visible version of the software (5.0.0) 
        /// </summary>
        public const string I18N_RPT_PROGRAM_VERSION = "__I18N_RPT_PROGRAM_VERSION"; //"Program version:";

        /// <summary>
        /// HTML header visible branding text when setting: Kunde/hidden in workflowEnvironment is set to "false" 
        /// </summary>
        public const string I18N_RPT_BRANDINGTEXT = "__I18N_RPT_BRANDINGTEXT"; //"Kunde im preview";

        /// <summary>
        /// GPLv2 license text 
        /// </summary>
        public const string I18N_RPT_LICENSETEXT = "__I18N_RPT_LICENSETEXT";

        /// <summary>
        /// HTML header visible copyright text v5.0.0
        /// </summary>
        public const string I18N_RPT_COPYRIGHT = "__I18N_RPT_COPYRIGHT";

        /// <summary>
        /// label for the application path placeholder
        /// </summary>
        public const string I18N_RPT_APP_PATH = "__I18N_RPT_APP_PATH";

        /// <summary>
        /// label for the validation results placeholder
        /// </summary>
        public const string I18N_RPT_RESULTS = "__I18N_RPT_RESULTS";

        /// <summary>
        /// label "Fold all" in report
        /// </summary>
        public const string I18N_RPT_FOLDALL = "__I18N_RPT_FOLD_ALL";  //"Fold all";

        /// <summary>
        /// label "Unfold all" in report
        /// </summary>
        public const string I18N_RPT_UNFOLDALL = "__I18N_RPT_UNFOLD_ALL"; //"Unfold all";

        /// <summary>
        /// the initial sequence
        /// </summary>
        public const string I18N_INITIAL_SEQUENCE = "__I18N_INITIAL_SEQUENCE";

        /// <summary>
        /// if the original ePub root and the alternative one are differ: 
        /// this string gets proceeded by the expanded (=alternative) root name
        /// </summary>
        public const string I18N_ALTERNATIVE_ROOT = "__I18N_ALTERNATIVE_ROOT"; // "The following report was created with an alternative eBook:\n"

        // HTML template paths
        /// <summary>
        /// localized string "Click here to..." opens the subject-path in the user's OS file manager; e.g. explorer.exe
        /// </summary>
        public const string I18N_RPT_CLICK_HERE = "I18N_RPT_CLICK_HERE";

        /// <summary>
        /// localized string "unknow application" 
        /// </summary>

        public const string I18N_RPT_UNKNOWN_APP = "I18N_RPT_UNKNOWN_APP";

        /// <summary>
        /// localized string "reporting HTML failed"
        /// </summary>
        public const string I18N_TXT_RPT_REPORTING_HTML_FAILED = "i18n_txt_rpt_reporting_html_failed";

        // EVALIDATOR XML REPORT STRINGS
        /// <summary>
        /// report root tag
        /// </summary>
        public const string RPT_ELEM_ROOT = "eValidatorReport";

        /// <summary>
        /// tag context
        /// </summary>
        public const string RPT_ELEM_CONTEXT = "context";

        /// <summary>
        /// tag context/x
        /// </summary>
        public const string RPT_ELEM_CONTEXT_BY_ITEM = "context/item[@i18n='{0}']";

        /// <summary>
        /// tag group
        /// </summary>
        public const string RPT_XML_GROUP = "group";

        /// <summary>
        /// tag check
        /// </summary>
        public const string RPT_XML_CHECK = "check";

        /// <summary>
        /// tag description
        /// </summary>
        public const string RPT_ELEM_DESCRIPTION = "description";

        /// <summary>
        /// tag help
        /// </summary>
        public const string RPT_ELEM_HELPTEXT = "help";

        /// <summary>
        /// tag help_references
        /// </summary>
        public const string RPT_ELEM_HELPTEXT_REFERENCES = "help_references";

        /// <summary>
        /// tag help_more
        /// </summary>
        public const string RPT_ELEM_HELPTEXT_MORE = "help_more";

        /// <summary>
        /// tag result
        /// </summary>
        public const string RPT_XML_RESULT = "result";

        /// <summary>
        /// tag resultcode
        /// </summary>
        public const string RPT_ELEM_RESULT_CODE = "resultcode";

        /// <summary>
        /// tag findings
        /// </summary>
        public const string RPT_ELEM_FINDINGS = "findings";

        /// <summary>
        /// tag finding
        /// </summary>
        public const string RPT_XML_FINDING = "finding";

        /// <summary>
        /// tag subject
        /// </summary>
        public const string RPT_ELEM_SUBJECT = "subject";

        /// <summary>
        /// tag details
        /// </summary>
        public const string RPT_ELEM_DETAILS = "details";

        /// <summary>
        /// tag visible
        /// </summary>
        public const string RPT_XML_VISIBLE = "visible";

        /// <summary>
        /// tag show_in_summary
        /// </summary>
        public const string RPT_XML_SHOW_IN_SUMMARY = "show_in_summary";

        /// <summary>
        /// tag header
        /// </summary>
        public const string RPT_XML_HEADER = "header";

        /// <summary>
        /// tag column
        /// </summary>
        public const string RPT_XML_COLUMN = "column";

        /// <summary>
        /// tag name
        /// </summary>
        public const string RPT_XML_NAME = "name";

        /// <summary>
        /// tag count
        /// </summary>
        public const string RPT_XML_COUNT = "count";

        /// <summary>
        /// tag reportcolor
        /// </summary>
        public const string RPT_XML_REPORTCOLOR = "reportcolor";

        /// <summary>
        /// tag reportcolor_toplevel
        /// </summary>
        public const string RPT_XML_REPORTCOLOR_TOPLEVEL = "reportcolor_toplevel";

        /// <summary>
        /// tag level
        /// </summary>
        public const string RPT_XML_LEVEL = "level";

        /// <summary>
        /// tag severity
        /// </summary>
        public const string RPT_XML_SEVERITY = "severity";

        /// <summary>
        /// tag results
        /// </summary>
        public const string RPT_XML_RESULTS = "results";

        /// <summary>
        /// attribute i18n
        /// </summary>
        public const string RPT_XML_I18N = "i18n";

        /// <summary>
        /// xpath //group/check
        /// </summary>
        public const string RPT_XPATH_GROUP_CHECK = "//group/check";

        /// <summary>
        /// attribute id
        /// </summary>
        public const string RPT_XML_ITEM_ID = "id";

        /// <summary>
        /// attribute refid
        /// </summary>
        public const string RPT_XML_ITEM_REFID = "refid";

        /// <summary>
        /// tag item 
        /// </summary>
        public const string RPT_XML_ITEM = "item";

        /// <summary>
        /// tag summary
        /// </summary>
        public const string RPT_XML_SUMMARY = "summary";

        /// <summary>
        /// tag item
        /// </summary>
        public const string RPT_ELEM_ITEM = "item";

        /// <summary>
        /// tag link
        /// </summary>
        public const string RPT_ELEM_LINK = "link";

        /// <summary>
        /// tag infolink
        /// </summary>
        public const string RPT_ELEM_INFO_LINK = "infolink";

        /// <summary>
        /// tag totalpdfseq
        /// </summary>
        public const string RPT_ELEM_TOTAL_PDF_SEQ = "totalpdfseq";

        /// <summary>
        /// tag check/id
        /// </summary>
        public const string TXT_RPT_ELEM_CHECKID = "id";

        /// <summary>
        /// tag group/id
        /// </summary>
        public const string TXT_RPT_ELEM_GROUPID = "id";

        /// <summary>
        /// tag changedsettings
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS = "changedsettings";

        /// <summary>
        /// i18n_txt_rpt_elem_changed_settings
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS_I18N = "i18n_txt_rpt_elem_changed_settings";

        /// <summary>
        /// tag changedsetting
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING = "changedsetting";

        /// <summary>
        /// tag changedsetting_name
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME = "changedsetting_name";

        /// <summary>
        /// tag i18_txt_rpt_elem_changed_setting_name
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME_I18N = "i18_txt_rpt_elem_changed_setting_name";

        /// <summary>
        /// tag changedsetting_value_new
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW = "changedsetting_value_new";

        /// <summary>
        /// tag i18n_txt_rpt_elem_changed_setting_value_new
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW_I18N = "i18n_txt_rpt_elem_changed_setting_value_new";

        /// <summary>
        /// tag changedsetting_value_old
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD = "changedsetting_value_old";

        /// <summary>
        /// i18n_txt_rpt_elem_changed_setting_value_old
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD_I18N = "i18n_txt_rpt_elem_changed_setting_value_old";

        // AUXILIARY REPORT STRINGS
        /// <summary>
        /// auxrpt root tag
        /// </summary>
        public const string TXT_RPTAUX_ELEM_ROOT = "auxrpt";

        /// <summary>
        /// attribute type
        /// </summary>
        public const string TXT_RPTAUX_ATTR_TYPE = "type";

        /// <summary>
        /// attribute title
        /// </summary>
        public const string TXT_RPTAUX_ATTR_TITLE = "title";

        /// <summary>
        /// tag file
        /// </summary>
        public const string TXT_RPTAUX_ELEM_FILE = "file";

        /// <summary>
        /// tag page
        /// </summary>
        public const string TXT_RPTAUX_ELEM_PAGE = "page";

        /// <summary>
        /// tag target
        /// </summary>
        public const string TXT_RPTAUX_ELEM_TARGET = "target";

        /// <summary>
        /// tag link
        /// </summary>
        public const string TXT_RPTAUX_ELEM_LINK = "link";

        /// <summary>
        /// tag finding
        /// </summary>
        public const string TXT_RPTAUX_ELEM_FINDING = "finding";

        /// <summary>
        /// tag subject
        /// </summary>
        public const string TXT_RPTAUX_ELEM_SUBJECT = "subject";

        /// <summary>
        /// tag version
        /// </summary>
        public const string TXT_RPTAUX_ELEM_PDFVERSION = "version";

        /// <summary>
        /// tag infoonly
        /// </summary>
        public const string TXT_RPT_ELEM_INFO_ONLY = "infoonly";

        /// <summary>
        /// xpath results/severity[@level='Error']
        /// </summary>
        public const string RPT_XPATH_RESULTS_BY_LEVEL = "results/severity[@level='{0}']";

        /// <summary>
        /// xpath eValidatorReport/results
        /// </summary>
        public const string RPT_XPATH_RESULTS_TOPLEVEL = "eValidatorReport/results";

        /// <summary>
        /// xpath eValidatorReport/results/severity
        /// </summary>
        public const string RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL = "eValidatorReport/results/severity";

        /// <summary>
        /// xpath findings/count
        /// </summary>
        public const string RPT_XPATH_FINDINGS_COUNT = "findings/count";

        /// <summary>
        /// xpath eValidatorReport/group
        /// </summary>
        public const string RPT_XPATH_EVALIDATOR_GROUPS = "eValidatorReport/group";

        /// <summary>
        /// xpath eValidatorReport/group/results/severity
        /// </summary>
        public const string RPT_XPATH_EVALIDATOR_GROUP_RESULTS = "eValidatorReport/group/results/severity";

        /// <summary>
        /// xpath //*[@show_in_summary='true' or @show_in_summary='yes'] && visible!=false/no
        /// </summary>
        public const string RPT_XPATH_SUMMARY_ITEMS = "//*[(@show_in_summary='true' or @show_in_summary='yes') and @visible!='false' and @visible!='no']";

        /// <summary>
        /// xpath: subject/details[.="document.xhtml"]
        /// </summary>
        public const string RPT_XPATH_SUBJECT_DETAILS = "subject/details[.='{0}']";

        /// <summary>
        /// datailstring with doublequotes in name
        /// </summary>
        public const string RPT_XPATH_SUBJECT_DETAILS_DOUBLEQUOTES = "subject/details[.=\"{0}\"]";

        /// <summary>
        /// xpath to warnings
        /// </summary>
        public const string TXT_RPT_PATH_WARNINGS =
            "(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/finding)|"
            + "(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/link)";

        /// <summary>
        /// xpath to errors
        /// </summary>
        public const string TXT_RPT_PATH_ERRORS =
            "(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/finding)|"
            + "(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/link)";


        /// <summary>
        /// xpath to group name
        /// </summary>
        public const string TXT_RPT_XPATH_CAT_NAME_BEGIN = "group[name='";
        /// <summary>
        /// see TXT_RPT_XPATH_CAT_NAME_BEGIN
        /// </summary>
        public const string TXT_RPT_XPATH_CAT_NAME_END = "']";

        /// <summary>
        /// xpath to check description
        /// </summary>
        public const string TXT_RPT_XPATH_CHECK_DESC_BEGIN = "/check[description='";
        /// <summary>
        /// see TXT_RPT_XPATH_CHECK_DESC_BEGIN
        /// </summary>
        public const string TXT_RPT_XPATH_CHECK_DESC_END = "']";

        /// <summary>
        /// xpath to findings
        /// </summary>
        public const string TXT_RPT_XPATH_FINDINGS = "/findings";

        /// <summary>
        /// xpath to subject
        /// </summary>
        public const string TXT_RPT_XPATH_SUBJECT = "/subject";

        /// <summary>
        /// xpath to subject details
        /// </summary>
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN = "[details='";
        /// <summary>
        /// see TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN
        /// </summary>
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_END = "']";

        /// <summary>
        /// xpath subject/details
        /// </summary>
        public const string TXT_RPT_AUX_XPATH_SUBJECT = "//subject[details=\"{0}\"]";

        /// <summary>
        /// string ... not applicable
        /// </summary>
        public const string I18N_RPT_NOT_APPLICABLE = "i18n_rpt_not_applicable";

        /// <summary>
        /// delta impact
        /// </summary>
        public const string I18N_RPT_BASELINE_IMPACT = "i18n_rpt_baseline_impact";

        /// <summary>
        /// delta optimization
        /// </summary>
        public const string I18N_RPT_BASELINE_OPTIMIZATION = "i18n_rpt_baseline_optimization";

        /// <summary>
        /// eValidator5: main report generator
        /// </summary>
        public const string FILE_STYLESHEET_MAIN = "eValidator5MainReport.xslt";

        /// <summary>
        /// eValidator5: summary report generator
        /// </summary>
        public const string FILE_STYLESHEET_SUMMARY = "eValidator5SummaryReport.xslt";

        /// <summary>
        /// auxiliary report generator
        /// </summary>
        public const string FILE_STYLESHEET_AUX = "eValidatorAux.xslt";

        /// <summary>
        /// profile report generator
        /// </summary>
        public const string FILE_STYLESHEET_PROFILEREPORT = "ProfileReport.xslt";

        /// <summary>
        /// XML document validation result report generator
        /// </summary>
        public const string FILE_STYLESHEET_AUX_XML_VALIDATION = "eValidatorAux2.xslt";

        /// <summary>
        /// filter template: retrieves all findings of a subject
        /// </summary>
        public const string TXT_XPATH_RPT_SUBJECT = "//check[id=\"{0}\"]/findings/subject[details=\"{1}\"]";

        /// <summary>
        /// filter template: retrieves all findings by check
        /// </summary>
        public const string TXT_XPATH_RPT_FINDINGS = "//check[id=\"{0}\"]/findings";

        /// <summary>
        /// filter template: retrieves check by check id
        /// </summary>
        public const string TXT_XPATH_RPT_CHECK = "//check[id=\"{0}\"]";

        /// <summary>
        /// filter template: retrieves group by group id
        /// </summary>
        public const string TXT_XPATH_RPT_GROUP = "group[id='{0}']";

        /// <summary>
        /// filter template: retrieves assembly version by assembly name
        /// </summary>
        public const string TXT_LICENSE_XPATH_ASSEMBLYNAME = "//License[@assemblyName='{0}']";

        /// <summary>
        /// filter template: retrieves total number of errors (highest count for this context that we can find)
        /// </summary>
        public const string TXT_XPATH_ERRORS_TOTAL = "//context/errors";

        /// <summary>
        /// filter template: retrieves total number of warnings (highest count for this context that we can find)
        /// </summary>
        public const string TXT_XPATH_WARNINGS_TOTAL = "//context/warnings";
    }
}
