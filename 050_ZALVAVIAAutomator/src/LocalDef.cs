/*
 * Declares a static set of string constants: localization keys for report messages, and parameter
 * names. Code elsewhere refers to these constants instead of repeating the literal strings.
 */
namespace ZALVAVIA.Automator
{
  using System.ComponentModel.Composition;
  using System.Xml.Serialization;

  /// <summary>
  /// The class is static, so it cannot be instantiated and holds only these constants. Const values
  /// are copied into any assembly that references them when that assembly is compiled, so changing
  /// a value here needs those assemblies rebuilt as well.
  /// </summary>
  public static class LocalDef
  {
    #region I18N

    /// <summary>
    /// Each key's value is its constant name in lower case. For example,
    /// I18N_TXT_RPT_GENERAL_MAX_FILE_SIZE_EXCEEDED holds
    /// "i18n_txt_rpt_general_max_file_size_exceeded". Keeping that pattern for new keys lets a
    /// search for either the constant or the value find the other.
    /// </summary>
    public const string I18N_TXT_RPT_GENERAL_MAX_FILE_SIZE_EXCEEDED = "i18n_txt_rpt_general_max_file_size_exceeded";
    public const string I18N_TXT_RPT_GENERAL_EMPTY_FOLDER = "i18n_txt_rpt_general_empty_folder";
    public const string I18N_TXT_RPT_GENERAL_ERROR = "i18n_txt_rpt_general_error";
    public const string I18N_TXT_RPT_GENERAL_INVALID_SYNTAX = "i18n_txt_rpt_general_invalid_syntax";
    public const string I18N_TXT_RPT_GENERAL_INVALID_FILES_FOUND = "i18n_txt_rpt_general_invalid_files_found";
    public const string I18N_TXT_RPT_GENERAL_INVALID_NUMBER_OF_FILES_FOUND = "i18n_txt_rpt_general_invalid_number_of_files_found";
    public const string I18N_TXT_RPT_GENERAL_EXPECTED = "i18n_txt_rpt_general_expected";
    public const string I18N_TXT_RPT_GENERAL_EXPECTED_CHECKSUM = "i18n_txt_rpt_general_expected_checksum";
    public const string I18N_TXT_RPT_GENERAL_PROVIDED_CHECKSUM = "i18n_txt_rpt_general_provided_checksum";
    public const string I18N_TXT_RPT_GENERAL_FOUND = "i18n_txt_rpt_general_found";
    public const string I18N_TXT_RPT_GENERAL_ACTUAL = "i18n_txt_rpt_general_actual";
    public const string I18N_TXT_RPT_GENERAL_FOLDER_NOT_FOUND = "i18n_txt_rpt_general_folder_not_found";
    public const string I18N_TXT_RPT_GENERAL_INVALID_FOLDERS = "i18n_txt_rpt_general_invalid_folders";
    public const string I18N_TXT_RPT_GENERAL_INVALID_NUMBER_OF_FOLDERS_FOUND = "i18n_txt_rpt_general_invalid_number_of_folders_found";
    public const string I18N_TXT_RPT_GENERAL_MISSING_FILES = "i18n_txt_rpt_general_missing_files";
    public const string I18N_TXT_RPT_GENERAL_ACCESS_DENIED = "i18n_txt_rpt_general_access_denied";
    public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_ATTRIBUTE = "i18n_txt_rpt_general_invalid_file_attribute";
    public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_CONTENT = "i18n_txt_rpt_general_invalid_file_content";
    /// <summary>
    /// MISMATCH1 and MISMATCH2 differ only in their trailing digit, and each maps to its own
    /// distinct value.
    /// </summary>
    public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH1 = "i18n_txt_rpt_general_variable_mismatch1";
    public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH2 = "i18n_txt_rpt_general_variable_mismatch2";
    public const string I18N_TXT_RPT_GENERAL_VARIABLE_MATCH = "i18n_txt_rpt_general_variable_match";
    public const string I18N_TXT_RPT_GENERAL_INFO_OUTPUT = "i18n_txt_rpt_general_info_output";
    public const string I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST = "i18n_txt_rpt_general_file_does_not_exist";
    /// <summary>
    /// This key has no TXT or GENERAL segment, unlike most keys here. It still follows the
    /// lower-case rule, so its value is "i18n_rpt_cannot_find_file_or_folder".
    /// </summary>
    public const string I18N_RPT_CANNOT_FIND_FILE_OR_FOLDER = "i18n_rpt_cannot_find_file_or_folder";
    /// <summary>
    /// This is the shortest key in the region, and its value is "i18n_txt_rpt_or".
    /// </summary>
    public const string I18N_TXT_RPT_OR = "i18n_txt_rpt_or";
    public const string I18N_TXT_RPT_GENERAL_COULD_NOT_CREATE_SYMLINK = "i18n_txt_rpt_general_could_not_create_symlink";
    public const string I18N_TXT_RPT_GENERAL_NO_TEXT_OR_PATH = "i18n_txt_rpt_general_no_text_or_path";
    public const string I18N_TXT_RPT_GENERAL_MISSING_FILE_OR_VARIABLE = "i18n_txt_rpt_general_missing_file_or_variable";
    public const string I18N_TXT_RPT_GENERAL_FAILED_TO_READ_INPUT_FILE = "i18n_txt_rpt_general_failed_to_read_input_file";
    public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_ENCODE_INPUT = "i18n_txt_rpt_general_unable_to_encode_input";
    public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_DECODE_INPUT = "i18n_txt_rpt_general_unable_to_decode_input";
    public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_SAVE_RESULT_TO_FILE = "i18n_txt_rpt_general_unable_to_save_result_to_file";
    public const string I18N_TXT_RPT_GENERAL_DECODING_ONLY_TO_FILE = "i18n_txt_rpt_general_decoding_only_to_file";
    public const string I18N_TXT_RPT_GENERAL_PROVIDE_PATH_TO_FILE = "i18n_txt_rpt_general_provide_path_to_file";

    #endregion I18N

    #region Parameters

    /// <summary>
    /// Each parameter value is the constant name without its PARAM_ prefix, in lower case. For
    /// example, PARAM_SAVE_TO_FILE is "save_to_file" and PARAM_SAVE_TO_VAR is "save_to_var".
    /// </summary>
    public const string PARAM_FILTER = "filter";
    public const string PARAM_SAVE_TO_FILE = "save_to_file";
    public const string PARAM_SAVE_TO_VAR = "save_to_var";

    /// <summary>
    /// This follows the same rule as the three constants above, giving "hide_findings". It is the
    /// last of the four parameter names declared here.
    /// </summary>
    public const string PARAM_HIDE_FINDINGS = "hide_findings";

    #endregion Parameters

  }
}
