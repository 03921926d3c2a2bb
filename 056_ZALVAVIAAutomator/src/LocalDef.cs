/*
 * String constants for the PDF checks: report message keys and a few fixed labels. The I18N_ keys
 * are handed to I18N.AddWrapper together with their arguments, as ReportBrokenLink and
 * ReportBrokenBookmark do, so the constant's value is the key that gets wrapped, not text shown as
 * is. The TXT_ hyperlink labels are stored directly in LinkInfo.Target by ProcessHyperlinkAction.
 * Renaming a constant is safe, but changing a value changes the key every caller emits.
 */
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public class LocalDef
    {
        /// <summary>
        /// ProcessHyperlinkAction stores this in Target for a GoTo action whose /Destpage is not an
        /// integer, together with the broken flag.
        /// </summary>
        public const string TXT_BROKEN_HYPERLINK_INTERNAL_ERROR = "(broken)";
        /// <summary>
        /// Stored in Target for a GoTo action whose /Destpage is an integer, replacing any file
        /// text read earlier.
        /// </summary>
        public const string TXT_INTERNAL_HYPERLINK = "(internal)";
        /// <summary>
        /// Bookmark counterparts of the two hyperlink labels. They have the same text, so a Target
        /// value alone does not tell a bookmark label from a hyperlink label.
        /// </summary>
        public const string TXT_BROKEN_BOOKMARK_INTERNAL_ERROR = "(broken)";
        public const string TXT_INTERNAL_BOOKMARK = "(internal)";


        /// <summary>
        /// Keys for a document that is encrypted, one per kind of listing that then cannot be
        /// produced: annotations, bookmarks or hyperlinks.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_ANNOTS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_annots_avail";
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_BOOKMARKS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_bookmarks_avail";
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_HYPERLINKS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_hyperlinks_avail";

        /// <summary>
        /// General report keys follow: totals, failures to read links, table-of-contents findings,
        /// missing or incorrect links and permission findings. Each value is the constant's name in
        /// lower case.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_TOTAL = "i18n_txt_rpt_pdf_total";
        public const string I18N_TXT_RPT_PDF_COULD_NOT_GET_HYPERLINKS = "i18n_txt_rpt_pdf_could_not_get_hyperlinks";
        public const string I18N_TXT_RPT_PDF_COULD_NOT_GET_BOOKMARKS = "i18n_txt_rpt_pdf_could_not_get_bookmarks";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_BOOKMARK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_bookmark_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_BOOKMARK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_TO = "i18n_txt_rpt_pdf_missing_link_to";
        public const string I18N_TXT_RPT_PDF_INCORRECT_LINK_TO = "i18n_txt_rpt_pdf_incorrect_link_to";
        /// <summary>
        /// ReportBrokenLink wraps this key with the page padded to six digits and the TargetFile.
        /// For example, page 7 gives "000007".
        /// </summary>
        public const string I18N_TXT_RPT_PDF_HYPERLINK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_hyperlink_is_not_working";
        /// <summary>
        /// ReportBrokenBookmark wraps this key with the bookmark's Name and TargetFile instead of a
        /// page number.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_BOOKMARK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_bookmark_is_not_working";
        public const string I18N_TXT_RPT_PDF_INVALID_LAYOUT_OR_MAGNIFICATION = "i18n_txt_rpt_pdf_invalid_layout_or_magnification";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_NOT_VISIBLE = "i18n_txt_rpt_pdf_bookmarks_panel_not_visible";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_VISIBLE_BUT_SHOULD_NOT = "i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not";
        /// <summary>
        /// Keys for the document's security settings: passwords, each denied permission, encryption
        /// and owner password. They correspond to the CheckMode flags declared in
        /// WorkflowExtension_PDF.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_DOCUMENT_REQUIRES_PASSWORD = "i18n_txt_rpt_pdf_document_requires_password";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COMMENTING = "i18n_txt_rpt_pdf_document_denies_commenting";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COPYCONTENT = "i18n_txt_rpt_pdf_document_denies_copycontent";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ASSEMBLE_DOCUMENT = "i18n_txt_rpt_pdf_document_denies_assemble_document";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_PRINTING = "i18n_txt_rpt_pdf_document_denies_printing";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_MODIFYCONTENT = "i18n_txt_rpt_pdf_document_denies_modifycontent";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_FILLANDSIGN = "i18n_txt_rpt_pdf_document_denies_fillandsign";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ACCESSIBILITY = "i18n_txt_rpt_pdf_document_denies_accessibility";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_IS_ENCRYPTED = "i18n_txt_rpt_pdf_document_is_encrypted";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_HAS_OWNERPW = "i18n_txt_rpt_pdf_document_has_ownerpw";
        public const string I18N_TXT_RPT_PDF_PROTECTION_FOUND = "i18n_txt_rpt_pdf_protection_found";
        public const string I18N_TXT_RPT_PDF_PORTFOLIO_FOUND = "i18n_txt_rpt_pdf_portfolio_found";
        public const string I18N_TXT_RPT_PDF_INVALID_ATTACHMENTS_FOUND = "i18n_txt_rpt_pdf_invalid_attachments_found";
        public const string I18N_TXT_RPT_PDF_NO_TEXT_ANNOTATION = "i18n_txt_rpt_pdf_no_text_annotation";
        public const string I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID = "i18n_txt_rpt_pdf_corrupted_or_invalid";
        public const string I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID_PAGE = "i18n_txt_rpt_pdf_corrupted_or_invalid_page";
        public const string I18N_TXT_RPT_PDF_IS_PDFA = "i18n_txt_rpt_pdf_is_pdfa";
        /// <summary>
        /// Keys for the ignore lists and the files skipped because of a filter or because they are
        /// corrupted.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_IGNORE_LIST_APPLIES_TO_ALL = "i18n_txt_rpt_pdf_ignore_list_applies_to_all";
        public const string I18N_TXT_RPT_PDF_IGNORE_LIST = "i18n_txt_rpt_pdf_ignore_list";
        public const string I18N_TXT_RPT_PDF_IGNORE_CORRUPTED_LIST = "i18n_txt_rpt_pdf_ignore_corrupted_list";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES = "i18n_txt_rpt_pdf_ignored_files";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES_FILTER = "i18n_txt_rpt_pdf_ignored_files_filter";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES_CORRUPTED = "i18n_txt_rpt_pdf_ignored_files_corrupted";
        public const string I18N_TXT_RPT_PDF_HYPERLINK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_hyperlink_format_problem";
        public const string I18N_TXT_RPT_PDF_BOOKMARK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_bookmark_format_problem";
        public const string I18N_TXT_RPT_PDF_WITHOUT_TEXT = "i18n_txt_rpt_pdf_without_text";
        public const string I18N_TXT_RPT_PDF_NEES_MISSING_LINK = "i18n_txt_rpt_pdf_nees_missing_link";
        /// <summary>
        /// Paired threshold, total and with-count keys, one set for links and one for bookmarks.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_LINK_THRESHOLD = "i18n_txt_rpt_pdf_link_threshold";
        public const string I18N_TXT_RPT_PDF_LINKS_TOTAL = "i18n_txt_rpt_pdf_links_total";
        public const string I18N_TXT_RPT_PDF_WITH_LINKS = "i18n_txt_rpt_pdf_with_links";
        public const string I18N_TXT_RPT_PDF_BOOKMARK_THRESHOLD = "i18n_txt_rpt_pdf_bookmark_threshold";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_TOTAL = "i18n_txt_rpt_pdf_bookmarks_total";
        public const string I18N_TXT_RPT_PDF_WITH_BOOKMARKS = "i18n_txt_rpt_pdf_with_bookmarks";
        public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
        public const string I18N_TXT_RPT_BASELINE_NOTE = "i18n_txt_rpt_baseline_note";
        /// <summary>
        /// Keys for form checks: an unreadable form or field, a form without fields, a file that is
        /// not a form, and a field that was not found.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD = "i18n_txt_rpt_pdf_error_reading_form_field";
        public const string I18N_TXT_RPT_PDF_FORM_NOT_READABLE = "i18n_txt_rpt_pdf_form_not_readable";
        public const string I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS = "i18n_txt_rpt_pdf_form_has_no_fields";
        public const string I18N_TXT_RPT_PDF_NOT_A_FORM = "i18n_txt_rpt_pdf_not_a_form";
        public const string I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND = "i18n_txt_rpt_pdf_form_field_not_found";
        /// <summary>
        /// Keys for parameter problems and text-extraction results; the value keeps the constant's
        /// spelling exactly.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_MAX_SMALLLER_THAN_MIN = "i18n_txt_rpt_pdf_max_smalller_than_min";
        public const string I18N_TXT_RPT_PDF_IGNORED_OR_NO_PDF = "i18n_txt_rpt_pdf_ignored_or_no_pdf";
        public const string I18N_TXT_RPT_PDF_NO_TEXT_EXTRACTED = "i18n_txt_rpt_pdf_no_text_extracted";
        public const string I18N_TXT_RPT_PDF_CAN_NOT_WRITE_TO_FILE = "i18n_txt_rpt_pdf_can_not_write_to_file";
        public const string I18N_TXT_RPT_PDF_LESS_CHARS_FOUND = "i18n_txt_rpt_pdf_less_chars_found";

        /// <summary>
        /// Plain strings, not I18N_ keys. They are not passed through a key lookup in the shown
        /// code.
        /// </summary>
        public const string TXT_COULD_NOT_OPEN_DOCUMENT = "Could not open document";
        /// <summary>
        /// Same r_ prefix as the context variables read through Extension.GetVariable, such as
        /// r_app_path and r_sequence_path_backslash.
        /// </summary>
        public const string R_PDF_USE_PDFIUM_FALLBACK = "r_pdf_use_pdfium_fallback";
        public const string FILE_NOT_FOUND = "file not found";

        /// <summary>
        /// Keys for the four page margins and a general margin error. The top key's value differs
        /// in form from the other three, so it has to be matched as written.
        /// </summary>
        public const string I18N_TXT_MARGIN_LEFT = "i18n_txt_margin_left";
        public const string I18N_TXT_MARGIN_RIGHT = "i18n_txt_margin_right";
        public const string I18N_TXT_MARGIN_TOP = "i18n_txt_margin_ltop";
        public const string I18N_TXT_MARGIN_BOTTOM = "i18n_txt_margin_bottom";
        public const string I18N_TXT_MARGIN_ERROR = "i18n_txt_margin_error";

        /// <summary>
        /// Keys for font size and for font colour in body text and in hyperlinks.
        /// </summary>
        public const string I18N_TXT_FONT_SIZE_ERROR = "i18n_txt_font_size_error";
        public const string I18N_TXT_FONT_COLOR_TEXT_ERROR = "i18n_txt_font_color_text_error";
        public const string I18N_TXT_FONT_COLOR_HYPERLINK_ERROR = "i18n_txt_font_color_hyperlink_error";

        /// <summary>
        /// Keys reporting an invalid parameter for the font size, margin and colour checks,
        /// separate from the findings about the document itself.
        /// </summary>
        public const string I18N_TXT_FONT_SIZE_PARAMETER_ERROR = "i18n_txt_font_size_parameter_error";
        public const string I18N_TXT_MARGIN_PARAMETER_ERROR = "i18n_txt_margin_parameter_error";
        public const string I18N_TXT_COLOR_PARAMETER_ERROR = "i18n_txt_color_parameter_error";
    }
}
