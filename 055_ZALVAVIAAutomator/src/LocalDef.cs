/*
 * Holds a fixed set of string constants in one static class: a category label, snake_case keys for
 * parameters about files, worksheets, cell ranges, cell formatting and images, keys for localized
 * error messages, and two XML space values. Nothing here runs. Each member is a compile-time
 * const, so its value is copied into any assembly that reads it when that assembly is built, and a
 * changed value reaches that assembly only after it is rebuilt. Because the keys are plain
 * strings, renaming a value breaks any text that spells it out by hand.
 */
namespace ZALVAVIA.Automator
{
    using System.ComponentModel.Composition;
    
    /// <summary>
    /// Static with only const members, so it cannot be instantiated and carries no state.
    /// </summary>
    public static class LocalDef
    {
        /// <summary>
        /// Shared label that contains a space, so anything compared against it must match it
        /// exactly, including the space and letter case.
        /// </summary>
        public const string CATEGORY = "Office Documents";

        public const string PARAM_SAVE_ERROR_TO = "save_error_to";
        public const string PARAM_SAVE_SUCCESS_TO = "save_success_to";
        public const string PARAM_REPORT_ERROR = "report_error";
        /// <summary>
        /// Built at compile time by joining the three keys above with commas and no spaces, which
        /// gives "save_error_to,save_success_to,report_error". Adding a key to the default set
        /// means adding it to this expression too.
        /// </summary>
        public const string DEFAULT_PARAMS = PARAM_SAVE_ERROR_TO + "," + PARAM_SAVE_SUCCESS_TO + "," + PARAM_REPORT_ERROR;

        // Documents
        public const string PARAM_SAVE_RESULT_TO = "save_result_to";
        public const string PARAM_SAVE_RESULT_TO_FILE = "save_result_to_file";
        public const string PARAM_SAVE_EXTERNAL_REFERENCES_TO = "save_external_references_to";
        // Files
        public const string PARAM_FILE_PATH = "file_path";
        public const string PARAM_IMAGE_PATH = "image_path";
        // Common parameters
        public const string PARAM_LIMIT_TO_STYLE = "limit_to_style";
        public const string PARAM_INCLUDE_SPL_TEXT = "include_spl_text";
        public const string PARAM_INCLUDE_ORIGINAL_XML = "include_original_xml";

        /// <summary>
        /// Column and row keys each come as a single value plus a from/to pair. These are names
        /// only, so nothing here sets the range of the values or whether they count from zero or
        /// one.
        /// </summary>
        public const string PARAM_COLUMN = "column";
        public const string PARAM_COLUMN_FROM = "column_from";
        public const string PARAM_COLUMN_TO = "column_to";
        public const string PARAM_ROW = "row";
        public const string PARAM_ROW_FROM = "row_from";
        public const string PARAM_ROW_TO = "row_to";

        /// <summary>
        /// Unlike most keys here, this value does not mirror its constant name: the word "file" is
        /// left out, so the literal is "create_if_not_exists".
        /// </summary>
        public const string PARAM_CREATE_FILE_IF_NOT_EXISTS = "create_if_not_exists";
        public const string PARAM_SAVE_AS = "save_as";

        public const string PARAM_WORKSHEET = "worksheet";

        /// <summary>
        /// The singular and plural worksheet keys differ only by the trailing "s", so a mistyped
        /// lookup would reach the other key.
        /// </summary>
        public const string PARAM_WORKSHEETS = "worksheets";

        public const string PARAM_WORKSHEETS_SEPARATOR = "worksheets_separator";

        public const string PARAM_ADDRESS = "address";

        public const string PARAM_CALCULATE_FORMULAS = "calculate_formulas";

        public const string PARAM_VALUE = "value";

        public const string PARAM_RICH_TEXT = "rich_text";

        public const string PARAM_SAVE_RICH_TEXT_TO = "save_rich_text_to";

        public const string PARAM_BACKGROUND_COLOR = "background_color";

        public const string PARAM_FONT_COLOR = "font_color";

        /// <summary>
        /// All border keys share the "border" prefix. The diagonal setting comes as two separate
        /// keys, one for each direction.
        /// </summary>
        public const string PARAM_BORDER = "border";

        public const string PARAM_BORDER_STYLE = "border_style";

        public const string PARAM_BORDER_COLOR = "border_color";

        public const string PARAM_BORDER_DIAGONAL_DRAW_UP = "border_diagonal_draw_up";

        public const string PARAM_BORDER_DIAGONAL_DRAW_DOWN = "border_diagonal_draw_down";

        public const string PARAM_BORDER_WIDTH = "border_width";

        public const string PARAM_CLEAN_CELL_VALUES = "clean_cell_values";

        public const string PARAM_MODE = "mode";

        public const string PARAM_INDEX = "index";

        public const string PARAM_PRESERVE_SPACES = "preserve_spaces";

        public const string PARAM_FONT_NAME = "font_name";

        public const string PARAM_IS_BOLD = "is_bold";

        public const string PARAM_IS_ITALIC = "is_italic";

        public const string PARAM_IS_UNDERLINED = "is_underlined";

        public const string PARAM_IS_STRIKETHROUGH = "is_strikethrough";

        public const string PARAM_FONT_SIZE = "font_size";

        public const string PARAM_VERTICAL_ALIGNMENT = "vertical_alignment";

        public const string PARAM_WRAP_TEXT = "wrap_text";

        public const string PARAM_TEXT = "text";

        public const string PARAM_HORIZONTAL_ALIGNMENT = "horizontal_alignment";

        public const string PARAM_NUMBER_FORMAT = "number_format";

        public const string PARAM_HYPERLINK = "hyperlink";

        public const string PARAM_SIZE_WIDTH = "size_width";

        public const string PARAM_SIZE_HEIGHT = "size_height";

        public const string PARAM_IMAGE_ID = "image_id";

        /// <summary>
        /// Each localization key is its constant name in lower case and starts with
        /// "i18n_office_error_". A new key should follow the same pattern to match the others.
        /// </summary>
        public const string I18N_OFFICE_ERROR_MISSING_FILE_PATH = "i18n_office_error_missing_file_path";
        public const string I18N_OFFICE_ERROR_UNABLE_TO_LOAD_DOCUMENT = "i18n_office_error_unable_to_load_document";
        public const string I18N_OFFICE_ERROR_UNABLE_TO_CLOSE_DOCUMENT = "i18n_office_error_unable_to_close_document";
        public const string I18N_OFFICE_ERROR_WORKSHEET_NOT_FOUND = "i18n_office_error_worksheet_not_found";
        public const string I18N_OFFICE_ERROR_WORKSHEET_NOT_SPECIFIED = "i18n_office_error_worksheet_not_specified";
        public const string I18N_OFFICE_ERROR_WORKSHEET_DUPLICATE = "i18n_office_error_worksheet_duplicate";
        public const string I18N_OFFICE_ERROR_UNKNOWN_COLOR_NAME = "i18n_office_error_unknown_color_name";
        public const string I18N_OFFICE_ERROR_UNKNOWN_BORDER_STYLE = "i18n_office_error_unknown_border_style";
        public const string I18N_OFFICE_ERROR_UNKNOWN_VERTICAL_ALIGNMENT = "i18n_office_error_unknown_vertical_alignment";
        public const string I18N_OFFICE_ERROR_UNKNOWN_HORIZONTAL_ALIGNMENT = "i18n_office_error_unknown_horizontal_alignment";
        public const string I18N_OFFICE_ERROR_UNKNOWN_MODE = "i18n_office_error_unknown_mode";
        public const string I18N_OFFICE_ERROR_UNKNONW_BORDER = "i18n_office_error_unknonw_border";
        public const string I18N_OFFICE_ERROR_NO_MORE_PARAGRAPHS = "i18n_office_error_no_more_paragraphs";
        public const string I18N_OFFICE_ERROR_XML_COULD_NOT_BE_CONSTRUCTED = "i18n_office_error_xml_could_not_be_constructed";
        public const string I18N_OFFICE_ERROR_EXTRACTING_DATA = "i18n_office_error_extracting_data";
        public const string I18N_OFFICE_ERROR_DOCUMENT_NOT_LOADED = "i18n_office_error_document_not_loaded";
        public const string I18N_OFFICE_ERROR_CANNOT_EXTRACT_TEXT = "i18n_office_error_cannot_extract_text";

        /// <summary>
        /// These two literals are the values the XML xml:space attribute accepts. "preserve" keeps
        /// whitespace as written, and "default" leaves whitespace handling to the application.
        /// </summary>
        public const string XML_ATTRIBUTE_SPACES_PRESERVE = "preserve";
        public const string XML_ATTRIBUTE_SPACES_DEFAULT = "default";
    }
}
