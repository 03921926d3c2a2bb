/*
 * Holds string keys for localized report and error messages about XPT files and about reading
 * their XML form, and each value is its constant's name in lower case. StringToLongException
 * passes its two STRING_TO_LONG keys through I18N.L10N and uses the result as a string.Format
 * pattern.
 */
namespace ZALVAVIA.eValidator {
    /// <summary>
    /// Internal and const, so the keys are visible only inside this assembly and are compiled into
    /// each place that uses them.
    /// </summary>
    internal static class LocalDef {
        public const string I18N_TXT_RPT_ECTD_XPT_FILE_NOT_READABLE = "i18n_txt_rpt_ectd_xpt_file_not_readable";
        public const string I18N_TXT_RPT_ECTD_XPT_UNKNOWN_COLUMN_NAME = "i18n_txt_rpt_ectd_xpt_unknown_column_name";

        public const string I18N_TXT_RPT_ECTD_XPT_SEARCH_COLUMN_VALUE_NO_DOUBLE =
            "i18n_txt_rpt_ectd_xpt_search_column_value_no_double";

        public const string I18N_TXT_RPT_ECTD_XPT_SEARCH_COLUMN_VALUE_NOT_FOUND =
            "i18n_txt_rpt_ectd_xpt_search_column_value_not_found";

        public const string I18N_TXT_RPT_ECTD_XPT_CAN_NOT_CONVERT = "i18n_txt_rpt_ectd_xpt_can_not_convert";

        public const string I18N_TXT_RPT_ECTD_XPT_CONVERT_INVALID_OUTPUT_FORMAT =
            "i18n_txt_rpt_ectd_xpt_convert_invalid_output_format";

        public const string I18N_TXT_RPT_ECTD_XPT_CREATE_ERROR = "i18n_txt_rpt_ectd_xpt_create_error";
        /// <summary>
        /// The localized text for this key gets the too-long string as {0} and the maximum length
        /// as {1}.
        /// </summary>
        public const string I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG = "i18n_txt_rpt_ectd_xpt_string_to_long";

        /// <summary>
        /// Same as the key above, with the field name as a third argument, {2}.
        /// </summary>
        public const string I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG_FOR_FIELD =
            "i18n_txt_rpt_ectd_xpt_string_to_long_for_field";

        /// <summary>
        /// The reader keys below have one entry for each header record defined in XptConstants
        /// (library, member, descriptor, NAMESTR and OBS), plus separate keys for an incomplete
        /// NAMESTR header and a byte offset error.
        /// </summary>
        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_LIBRARY_HEADER_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_library_header_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_MEMBER_HEADER_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_member_header_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_DESCRIPTOR_HEADER_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_descriptor_header_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_NAMESTR_HEADER_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_NAMESTR_HEADER_INCOMPLETE_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_incomplete_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_OBSERVATION_HEADER_ERROR =
            "i18n_txt_rpt_ectd_xpt_reader_read_observation_header_error";

        public const string I18N_TXT_RPT_ECTD_XPT_READER_BYTE_OFFSET_ERROR = "i18n_txt_rpt_ectd_xpt_reader_byte_offset_error";

        public const string I18N_TXT_RPT_ECTD_XML_READER_MEMBER_WITHOUT_NAME_ERROR = "i18n_txt_rpt_ectd_xml_reader_member_without_name_error";
        public const string I18N_TXT_RPT_ECTD_XML_READER_INVALID_NAMESTR_TYPE_ERROR = "i18n_txt_rpt_ectd_xml_reader_invalid_namestr_type_error";
        public const string I18N_TXT_RPT_ECTD_XML_READER_INVALID_FORMAT_JUSTIFICATION_ERROR = "i18n_txt_rpt_ectd_xml_reader_invalid_format_justification_error";
    }
}
