/*
 * Holds the fixed strings of the validation report layer: localisation keys, XML element and
 * attribute names, XPath expressions and stylesheet file names. Templates containing {0} or {1}
 * are meant for string.Format, and the BEGIN/END fragments are joined by concatenation. The
 * single-rule reporting extension takes its subject, details, finding and infoonly names, and its
 * XML declaration version, from here. Because these are const fields, their values are copied into
 * calling assemblies when those are compiled, so a changed value only reaches callers that are
 * rebuilt.
 */
using System.Text;
using System.Xml.XPath;

namespace ZALVAVIA.Automator
{
  internal class LocalDef
  {
    /// <summary>
    /// XML declaration version passed to CreateXmlDeclaration when the single-rule findings
    /// document is initialised.
    /// </summary>
    public const string TXT_XML_VERSION = "1.0";
    public const string TXT_XML_ENCODING = "Encoding.UTF8.HeaderName";

    /// <summary>
    /// The values do not always echo the constant names: I18N_TXT_RPT_RULE_REFERENCE holds
    /// __I18N_REPORT_RULE_REFERENCES and I18N_TXT_REPORT_NAME_PREFIX holds
    /// __I18N_REPORT_REPORT_PREFIX, so any text lookup must match the value.
    /// </summary>
    public const string I18N_TXT_UI_COPYRIGHT = "__I18N_REPORT_COPYRIGHT";
    public const string I18N_TXT_VALIDATOR_EXCEPTION = "__I18N_REPORT_EXCEPTION";
    public const string I18N_TXT_RPT_USER = "__I18N_REPORT_USER";
    public const string I18N_TXT_RPT_APPPATH = "__I18N_REPORT_APP_PATH";
    public const string I18N_TXT_RPT_PRECEDINGSEQS = "__I18N_REPORT_PRECEDINGSEQS";
    public const string I18N_TXT_RPT_RULE_REFERENCE = "__I18N_REPORT_RULE_REFERENCES";
    public const string I18N_TXT_REPORT_NAME_PREFIX = "__I18N_REPORT_REPORT_PREFIX";
    public const string I18N_TXT_REPORTSUMMARY_NAME_PREFIX = "__I18N_REPORT_REPORTSUMMARY_PREFIX";
    
    /// <summary>
    /// The three keys below describe the profile protection state; they cover two protected
    /// variants and one unprotected case.
    /// </summary>
    public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_ZALVAVIA = "__I18N_PROFILE_PROTECTED";
    public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_CUSTOMER = "__I18N_PROFILE_PROTECTED_CUSTOMER";
    public const string I18N_TXT_RPT_PROFILE_IS_NOT_PROTECTED = "__I18N_PROFILE_NOT_PROTECTED";

    public const string I18N_RPT_TEXT_OK = "__I18N_RPT_TEXT_OK";
    public const string I18N_RPT_DATETIME = "__I18N_RPT_DATETIME";
    public const string I18N_RPT_DATETIME_UTC = "__I18N_RPT_DATETIME_UTC";
    public const string I18N_RPT_USERNAME = "__I18N_RPT_USERNAME";
    public const string I18N_RPT_FULLPATH = "__I18N_RPT_FULLPATH";
    public const string I18N_RPT_PREVSEQS = "__I18N_RPT_PREVSEQS";
    public const string I18N_RPT_APPLICATION = "__I18N_RPT_APPLICATION";
    public const string I18N_RPT_SEQUENCE = "__I18N_RPT_SEQUENCE";
    public const string I18N_RPT_PROFILE = "__I18N_RPT_PROFILE";
    public const string I18N_RPT_PROFILESTATUS = "__I18N_RPT_PROFILESTATUS";
    public const string I18N_RPT_WARNINGS = "__I18N_RPT_WARNINGS";
    public const string I18N_RPT_ERRORS = "__I18N_RPT_ERRORS";
    public const string I18N_RPT_RUNTIME = "__I18N_RPT_RUNTIME";
    public const string I18N_RPT_TOTAL_FILES = "__I18N_RPT_TOTAL_FILES";
    public const string I18N_RPT_TOTAL_FOLDERS = "__I18N_RPT_TOTAL_FOLDERS";
    public const string I18N_RPT_TOTAL_PDF_FILES = "__I18N_RPT_TOTAL_PDF_FILES";
    public const string I18N_RPT_TOTAL_PDF_PAGES = "__I18N_RPT_TOTAL_PDF_PAGES";
    public const string I18N_RPT_TOTAL_SIZE = "__I18N_RPT_TOTAL_SIZE";
    public const string I18N_RPT_HEADER_TITLE = "__I18N_RPT_HEADER_TITLE";
    public const string I18N_RPT_HEADER_DESCRIPTION = "__I18N_RPT_HEADER_DESCRIPTION";
    public const string I18N_RPT_PROGRAM_VERSION = "__I18N_RPT_PROGRAM_VERSION";
    public const string I18N_RPT_BRANDINGTEXT = "__I18N_RPT_BRANDINGTEXT";
    public const string I18N_RPT_LICENSETEXT = "__I18N_RPT_LICENSETEXT";
    public const string I18N_RPT_COPYRIGHT = "__I18N_RPT_COPYRIGHT";
    public const string I18N_RPT_APP_PATH = "__I18N_RPT_APP_PATH";
    public const string I18N_RPT_RESULTS = "__I18N_RPT_RESULTS";
    public const string I18N_INITIAL_SEQUENCE = "__I18N_INITIAL_SEQUENCE";
    public const string I18N_ALTERNATIVE_ROOT = "__I18N_ALTERNATIVE_ROOT";
    /// <summary>
    /// These keys have no leading double underscore, and the next one is lower case; comparisons of
    /// these strings are case-sensitive, so use each value exactly as written.
    /// </summary>
    public const string I18N_RPT_CLICK_HERE = "I18N_RPT_CLICK_HERE";
    public const string I18N_RPT_UNKNOWN_APP = "I18N_RPT_UNKNOWN_APP";
    public const string I18N_TXT_RPT_REPORTING_HTML_FAILED = "i18n_txt_rpt_reporting_html_failed";

    #region Main report: variables

    public const string RPT_ELEM_ROOT = "eValidatorReport";
    public const string RPT_ELEM_CONTEXT = "context";
    public const string RPT_ELEM_CONTEXT_BY_ITEM = "context/item[@i18n='{0}']";

    /// <summary>
    /// Both the RPT_XML_ and RPT_ELEM_ prefixes name XML nodes; RPT_XML_ITEM and RPT_ELEM_ITEM
    /// share the value item.
    /// </summary>
    public const string RPT_XML_GROUP = "group";
    public const string RPT_XML_CHECK = "check";
    public const string RPT_ELEM_DESCRIPTION = "description";
    public const string RPT_ELEM_HELPTEXT = "help";
    // Use: //helpcriteria[@level="1"]
    public const string RPT_ELEM_HELPTEXT_CRITERIA = "helpcriteria";
    public const string RPT_XML_RESULT = "result";
    public const string RPT_ELEM_RESULT_CODE = "resultcode";

    public const string RPT_ELEM_FINDINGS = "findings";
    public const string RPT_XML_FINDING = "finding";
    public const string RPT_ELEM_SUBJECT = "subject";
    public const string RPT_ELEM_DETAILS = "details";

    /// <summary>
    /// These two attribute names are the ones tested by RPT_XPATH_SUMMARY_ITEMS below.
    /// </summary>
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
    /// Selects check elements that are direct children of any group element anywhere in the
    /// document.
    /// </summary>
    public const string RPT_XPATH_GROUP_CHECK = "//group/check";

    public const string RPT_XML_ITEM_ID = "id";
    public const string RPT_XML_ITEM_REFID = "refid";
    public const string RPT_XML_ITEM = "item";
    public const string RPT_XML_SUMMARY = "summary";

    public const string RPT_ELEM_ITEM = "item";
    public const string RPT_ELEM_LINK = "link";
    public const string RPT_ELEM_INFO_LINK = "infolink";

    public const string RPT_ELEM_TOTAL_PDF_SEQ = "totalpdfseq";

    /// <summary>
    /// Checks and groups both use a child element named id, which is what TXT_XPATH_RPT_CHECK and
    /// TXT_XPATH_RPT_GROUP compare against, not an attribute.
    /// </summary>
    public const string TXT_RPT_ELEM_CHECKID = "id";
    public const string TXT_RPT_ELEM_GROUPID = "id";

    /// <summary>
    /// Each changed-setting element name is paired with an i18n key that labels it.
    /// </summary>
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
    /// Element and attribute names for the auxiliary report, whose root is auxrpt and carries type
    /// and title attributes.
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

    /// <summary>
    /// Written by the single-rule extension for every info row; subjects holding at least one of
    /// these are excluded by the warning and error paths below.
    /// </summary>
    public const string TXT_RPT_ELEM_INFO_ONLY = "infoonly";

    public const string RPT_XPATH_RESULTS_BY_LEVEL = "results/severity[@level='{0}']";
    /// <summary>
    /// These paths have no leading slash: evaluated on the XmlDocument they start at the document
    /// node, so eValidatorReport must be the root element.
    /// </summary>
    public const string RPT_XPATH_RESULTS_TOPLEVEL = "eValidatorReport/results";
    public const string RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL = "eValidatorReport/results/severity";
    public const string RPT_XPATH_FINDINGS_COUNT = "findings/count";
    public const string RPT_XPATH_EVALIDATOR_GROUPS = "eValidatorReport/group";
    public const string RPT_XPATH_EVALIDATOR_GROUP_RESULTS = "eValidatorReport/group/results/severity";
    /// <summary>
    /// Under XPath 1.0 a != test on a missing attribute is false, so a node must carry an explicit
    /// visible attribute, e.g. visible="true", as well as show_in_summary "true" or "yes" to be
    /// selected.
    /// </summary>
    public const string RPT_XPATH_SUMMARY_ITEMS = "//*[(@show_in_summary='true' or @show_in_summary='yes') and @visible!='false' and @visible!='no']";
    /// <summary>
    /// Pick the quote style the value does not contain: details text such as file's name needs the
    /// double-quote variant below, because XPath 1.0 has no escape inside literals.
    /// </summary>
    public const string RPT_XPATH_SUBJECT_DETAILS = "subject/details[.='{0}']";
    public const string RPT_XPATH_SUBJECT_DETAILS_DOUBLEQUOTES = "subject/details[.=\"{0}\"]";
    /// <summary>
    /// Union of finding and link nodes under Warning checks, skipping any subject with an infoonly
    /// child; a subject with two findings and one infoonly contributes nothing. The union yields
    /// each node once, in document order.
    /// </summary>
    public const string TXT_RPT_PATH_WARNINGS = "(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/finding)" +
                                            "|(/eValidatorReport/group/check[result='Warning']/findings/subject[count(infoonly)=0]/link)";
    public const string TXT_RPT_PATH_ERRORS = "(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/finding)" +
                                              "|(/eValidatorReport/group/check[result='Error']/findings/subject[count(infoonly)=0]/link)";


    #endregion Main report: variables


    #region Xpath e 

    /// <summary>
    /// Xpath elements for performans improvemens
    /// </summary>
    
    public const string TXT_RPT_XPATH_CAT_NAME_BEGIN = "group[name='";
    /// <summary>
    /// Joined as group[name='N'] + /check[description='D'] + /findings + /subject + [details='S']
    /// to build one path step by step.
    /// </summary>
    public const string TXT_RPT_XPATH_CAT_NAME_END = "']";

    public const string TXT_RPT_XPATH_CHECK_DESC_BEGIN = "/check[description='";
    public const string TXT_RPT_XPATH_CHECK_DESC_END = "']";
    public const string TXT_RPT_XPATH_FINDINGS = "/findings";
    public const string TXT_RPT_XPATH_SUBJECT = "/subject";

    public const string TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN = "[details='";
    public const string TXT_RPT_XPATH_SUBJECT_DETAILS_END = "']";

    /// <summary>
    /// Searches the whole auxiliary document for a subject by its details text, quoted with double
    /// quotes.
    /// </summary>
    public const string TXT_RPT_AUX_XPATH_SUBJECT = "//subject[details=\"{0}\"]";

    public const string I18N_RPT_NOT_APPLICABLE = "i18n_rpt_not_applicable";

    #endregion Xpath e


    #region Main report: stylesheets

    /// <summary>
    /// Bare file names with no folder, so the caller decides where they are loaded from.
    /// </summary>
    public const string FILE_STYLESHEET_MAIN = "eValidator5MainReport.xslt";
    public const string FILE_STYLESHEET_SUMMARY = "eValidator5SummaryReport.xslt";
    public const string FILE_STYLESHEET_AUX = "eValidatorAux.xslt";
    public const string FILE_STYLESHEET_PROFILEREPORT = "ProfileReport.xslt";
    public const string FILE_STYLESHEET_AUX_XML_VALIDATION = "eValidatorAux2.xslt";
    

    #endregion Main report: stylesheets


    #region Xpath Expression

    /// <summary>
    /// {0} is the check id and {1} the subject details; formatting with C12 and page 3 gives
    /// //check[id="C12"]/findings/subject[details="page 3"].
    /// </summary>
    public const string TXT_XPATH_RPT_SUBJECT = "//check[id=\"{0}\"]/findings/subject[details=\"{1}\"]";
    public const string TXT_XPATH_RPT_FINDINGS = "//check[id=\"{0}\"]/findings";
    public const string TXT_XPATH_RPT_CHECK = "//check[id=\"{0}\"]";

    #endregion Xpath Expression

    #region group i18n check

    /// <summary>
    /// Unlike the // forms above, this is relative, so it only matches group children of the
    /// current context node.
    /// </summary>
    public const string TXT_XPATH_RPT_GROUP = "group[id='{0}']";

    #endregion group i18n check

    #region Licence


    /// <summary>
    /// Matches License elements anywhere in the document by their assemblyName attribute.
    /// </summary>
    public const string TXT_LICENSE_XPATH_ASSEMBLYNAME = "//License[@assemblyName='{0}']";

    #endregion

    #region Generate Report
    
    /// <summary>
    /// Total errors and warnings 
    /// (summary, report file toc.xml files)
    /// </summary>
    public const string TXT_XPATH_ERRORS_TOTAL = "//context/errors";
    public const string TXT_XPATH_WARNINGS_TOTAL = "//context/warnings";


    #endregion
  }
}
