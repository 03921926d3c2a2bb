/*
 * Holds the string constants for report generation: translation keys, section ids, attribute
 * names, format templates for per-rule keys, a colour, resource names, translation contexts, a
 * reference-matching regular expression and paired markers. All members are const, so the class
 * keeps no state and callers get the values compiled in.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class ReportConstants
    {
        /// <summary>
        /// These are translation keys. Most values equal the constant name with a leading double
        /// underscore, for example I18N_RPT_JOB_ID is __I18N_RPT_JOB_ID.
        /// </summary>
        public const string I18N_RPT_JOB_ID = "__I18N_RPT_JOB_ID";
        public const string I18N_RPT_DATETIME_UTC = "__I18N_RPT_DATETIME_UTC";
        public const string I18N_RPT_DATETIME = "__I18N_RPT_DATETIME";
        public const string I18N_RPT_USERNAME = "__I18N_RPT_USERNAME";
        public const string I18N_RPT_SEQUENCE = "__I18N_RPT_SEQUENCE";
        public const string I18N_RPT_APP_PATH = "__I18N_RPT_APP_PATH";
        public const string I18N_RPT_APPLICATION = "__I18N_RPT_APPLICATION";
        public const string I18N_RPT_RUNTIME = "__I18N_RPT_RUNTIME";
        public const string I18N_RPT_PROFILE = "__I18N_RPT_PROFILE";
        public const string I18N_RPT_PROFILESTATUS = "__I18N_RPT_PROFILESTATUS";
        public const string I18N_RPT_COPYRIGHT = "__I18N_RPT_COPYRIGHT";
        /// <summary>
        /// The value spells FOLD_ALL with an underscore although the name does not, so refer to the
        /// constant rather than rebuilding the key from its name.
        /// </summary>
        public const string I18N_RPT_FOLDALL = "__I18N_RPT_FOLD_ALL";
        public const string I18N_RPT_UNFOLDALL = "__I18N_RPT_UNFOLD_ALL";
        public const string I18N_RPT_TABLE_OF_CONTENT = "__I18N_RPT_TABLE_OF_CONTENT";
        public const string I18N_RPT_ADMINISTRATIVE_INFORMATION = "__I18N_RPT_ADMINISTRATIVE_INFORMATION";
        public const string I18N_RPT_GROUPED_APPLICATION = "__I18N_RPT_GROUPED_APPLICATION";
        public const string I18N_RPT_GENERAL_INFORMATION = "__I18N_RPT_GENERAL_INFORMATION";
        public const string I18N_RPT_STRUCTURED_OVERVIEW = "__I18N_RPT_STRUCTURED_OVERVIEW";
        public const string I18N_RPT_DETAILS = "__I18N_RPT_DETAILS";
        public const string I18N_RPT_ADDITIONAL_INFORMATION = "__I18N_RPT_ADDITIONAL_INFORMATION";
        public const string I18N_RPT_OVERVIEW_START = "__I18N_RPT_OVERVIEW_START";
        public const string I18N_RPT_OVERVIEW_END = "__I18N_RPT_OVERVIEW_END";
        public const string I18N_RPT_SKIPPED = "__I18N_RPT_SKIPPED";
        public const string I18N_RPT_APPENDIX = "__I18N_RPT_APPENDIX";
        /// <summary>
        /// This key is lowercase and has no RPT segment, so it differs from I18N_RPT_COPYRIGHT.
        /// </summary>
        public const string I18N_COPYRIGHT = "__i18n_copyright";
        public const string I18N_RPT_LOGO_BASE64 = "__I18N_RPT_LOGO_BASE64";
        public const string I18N_RPT_STYLESHEET_MAIN = "__I18N_RPT_STYLESHEET_MAIN";
        public const string I18N_RPT_TEXT_OK = "__I18N_RPT_TEXT_OK";
        public const string I18N_RPT_RESULT_TEXT_PASSED = "__I18N_RPT_RESULT_TEXT_PASSED";
        public const string I18N_RPT_RESULT_TEXT_WARNINGS = "__I18N_RPT_RESULT_TEXT_WARNINGS";
        public const string I18N_RPT_RESULT_TEXT_FAILED = "__I18N_RPT_RESULT_TEXT_FAILED";
        /// <summary>
        /// Plain lowercase section identifiers, not translation keys.
        /// </summary>
        public const string SECTION_ID_ADMIN1 = "admin1";
        public const string SECTION_ID_ADMIN2 = "admin2";

        /// <summary>
        /// Lowercase attribute names, separate from the double-underscore translation keys.
        /// </summary>
        public const string ATTRIBUTE_CONFIG_PACKAGE_VERSION = "config_package_version";
        public const string ATTRIBUTE_PROFILE_VERSION = "profile_version";
        public const string ATTRIBUTE_PROFILE_STATUS = "profile_status";
        public const string ATTRIBUTE_MAIN_REPORT_FILE = "main_report_file";
        public const string ATTRIBUTE_SYSTEM_VERSION = "system_version";
        public const string ATTRIBUTE_PANELS = "panels";

        /// <summary>
        /// This is a composite format with two slots. string.Format with 7 and name gives
        /// i18n_rule_7_report_column__name, which has a double underscore before the column part.
        /// </summary>
        public const string I18N_RULE_REPORT_COLUMN = "i18n_rule_{0}_report_column__{1}";
        /// <summary>
        /// The same format with 7 gives i18n_rule_7_report, which is also the start of that rule's
        /// column keys above.
        /// </summary>
        public const string I18N_RULE_REPORT_TITLE = "i18n_rule_{0}_report";
        
        /// <summary>
        /// A light grey in #RRGGBB hex form for content that is not completed.
        /// </summary>
        public const string ReportColorNotCompleted = "#CCCCCC";
        
        /// <summary>
        /// A file name and a folder name used as resource names. Nothing else is shown about them.
        /// </summary>
        public const string Base64LogoName = "logo.sd7";
        public const string ConfigStylesFolder = "Styles";

        /// <summary>
        /// Two translation context names. A context keeps key lookups apart per source.
        /// </summary>
        public const string TranslationContextAutomator = "Automator";
        public const string TranslationContextEValidator = "EValidator";
        


        // example mod_params references:
        // {{ ref | table col }}
        // {{ ref }}

        // example mod_params references:
        // [mod_param:2-step variable]
        // [mod_params:control flow results]
        // [mod_param_lc:statement variable]
        // [mod_params_lc:control loop index]

        // \[mod_param(_lc)? matches sth like [mod_param...] or [mod_param_lc...]

        // \{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|
        //  It matches anything between the outermost pair of {{}} allowing for recursion deeper inside.
        //  It can also have free {} inside that are not doubled. It is useful for cases where hierarchy
        //  references are used e.g. 
        //```
        //import random
        //draw = self.getRandomIntBetween(
        //	{{ DCE Type_File:DCE_ETypeInfo_File | MAX-{{ DCE Type_File:DCE_ETypeInfo_File | COUNT }} }},
        //	{{ DCE Type_File:DCE_ETypeInfo_File | MAX }}
        //);
        //```

        //\[mod_param(_lc)?:.*?\]
        //matches [mod_param...] or [mod_param_lc...] including whatever is inside [mod_param...]

        public const string RegexOuterVariableModParamsReferences =
            @"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|" +
            @"\[mod_param(_lc)?:.*?\]";

        /// <summary>
        /// These open and close marker pairs must be used together. Start is the tag and End is the
        /// same tag with a slash, as in HTML-style markup.
        /// </summary>
        public const string StyleMarkerStart = "<fx>";
        public const string StyleMarkerEnd = "</fx>";

        public const string ColumnMarkerStart = "<column>";
        public const string ColumnMarkerEnd = "</column>";
    }

}
