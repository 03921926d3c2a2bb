/*
 * Gathers, as string constants, the parameter names the custom report actions look up, so that
 * each name is spelled out only once.
 */
namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Parameter names of the custom report actions (as listed in their Parameters).
    /// </summary>
    internal static class WEParam
    {
        /// <summary>
        /// The values are lower-case snake case. Being const, they are compiled into each caller,
        /// so a changed value reaches another assembly only when that assembly is rebuilt.
        /// </summary>
        public const string REPORT_ID = "report_id";
        public const string I18N = "i18n";
        public const string NAME = "name";
        public const string VALUE = "value";
        public const string FILE_PATH = "file_path";
        public const string FILE_PATH_STYLESHEET = "file_path_stylesheet";
        public const string PANEL_ID = "panel_id";
        public const string PARENT_PANEL_ID = "parent_panel_id";
        public const string SECTION_ID = "section_id";
        public const string TITLE = "title";
        public const string IS_EXPANDED = "is_expanded";
        public const string FROM_XML = "from_xml";
        public const string BORDER_TOP = "border_top";
        public const string SAVE_SUCCESS_TO = "save_success_to";
        public const string SAVE_ERRORS_TO = "save_errors_to";
        public const string REPORT_ERRORS = "report_errors";
    }
}
