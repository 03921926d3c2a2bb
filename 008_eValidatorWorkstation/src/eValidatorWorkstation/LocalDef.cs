/*
 * Holds compile-time string constants: lookup keys for translated user-interface text, the
 * application title, and keys for configuration entries and saved user settings. The class has no
 * methods and no mutable state. Other code reads these names and passes the values to lookup code
 * that is not part of this class. Because every member is a const, each value is copied into the
 * code that uses it when that code is compiled, so a changed value takes effect only after a
 * rebuild. All members are internal, so only code in the same assembly can reach them.
 */
namespace eValidatorWorkstation
{
    /// <summary>
    /// Definiciones para WorkS.
    /// </summary>
    internal class LocalDef
    {
        // i18n message key constants

        // reused labels

        internal const string I18N_BUTTON_OK = "i18n_button_ok";
        /// <summary>
        /// Every I18N_ constant holds a key, not display text, and every value starts with 'i18n_'.
        /// In most cases the value is the constant's name in lower case, so I18N_BUTTON_CANCEL
        /// holds 'i18n_button_cancel'. The compiler does not check the string, so a typo makes the
        /// value name a different key instead of causing a build error.
        /// </summary>
        internal const string I18N_BUTTON_CANCEL = "i18n_button_cancel";
        /// <summary>
        /// Name segments such as TITLE, LBL, PROMPT, MSG and BUTTON group the keys by the kind of
        /// text they name. The same segment appears both in the constant name and in its value.
        /// </summary>
        internal const string I18N_TITLE_PLEASE_SELECT_PROFILE = "i18n_title_please_select_profile";
        internal const string I18N_LBL_CUSTOM_PROFILE = "i18n_lbl_custom_profile";

        /// <summary>
        /// Key for the filter text offered by a file dialog, covering XML files or all files.
        /// </summary>
        internal const string I18N_FILE_FILTER_XML_OR_ALL = "i18n_file_filter_xml_or_all";

        /// <summary>
        /// Four dialog-title keys follow, one for each path the user picks: application folder,
        /// application file, report folder and the ALTSEQ folder. The values differ only in their
        /// final words.
        /// </summary>
        internal const string I18N_TITLE_PLEASE_SELECT_APPLICATION_FOLDER = "i18n_title_please_select_application_folder";
        internal const string I18N_TITLE_PLEASE_SELECT_APPLICATION_FILE = "i18n_title_please_select_application_file";
        internal const string I18N_TITLE_PLEASE_SELECT_REPORT_FOLDER = "i18n_title_please_select_report_folder";
        internal const string I18N_TITLE_PLEASE_SELECT_ALTSEQ_FOLDER = "i18n_title_please_select_altseq_folder";

        /// <summary>
        /// The two rule labels that follow are separate keys, so text for disabled rules and for
        /// rules that passed can be translated independently.
        /// </summary>
        internal const string I18N_LBL_RULES_DISABLED = "i18n_lbl_rules_disabled";
        internal const string I18N_LBL_RULES_PASSED_OK = "i18n_lbl_rules_passed_ok";

        // specific labels / prompts

        internal const string I18N_PROMPT_PROCEED_ZIP = "i18n_prompt_proceed_zip";
        /// <summary>
        /// Prompt keys name questions put to the user, while the APPLICATION_ keys below name
        /// conditions found in the chosen application.
        /// </summary>
        internal const string I18N_PROMPT_ABORT_VALIDATION = "i18n_prompt_abort_validation";
        internal const string I18N_PROMPT_KEEP_REPORT_FILES = "i18n_prompt_keep_report_files";
        internal const string I18N_APPLICATION_DOES_NOT_MATCH_PROFILE = "i18n_application_does_not_match_profile";
        /// <summary>
        /// The M1 in this key is kept exactly as written; it is part of the key text.
        /// </summary>
        internal const string I18N_APPLICATION_DOES_NOT_HAVE_M1 = "i18n_application_does_not_have_m1";
        internal const string I18N_APPLICATION_SEQUENCE_NOT_NUMERIC = "i18n_application_sequence_not_numeric";
        /// <summary>
        /// Key for the condition where the selected application path is the root of a drive.
        /// </summary>
        internal const string I18N_APPLICATION_IS_ROOT_DRIVE = "i18n_application_is_root_drive";
        internal const string I18N_PROMPT_FOLDER_DELETE = "i18n_prompt_folder_delete";
        internal const string I18N_MSG_SUPPORT_CONTACT = "i18n_msg_support_contact";

        /// <summary>
        /// Keys for the software-update check: nothing new, an update available along with a link,
        /// an error, and content that has not changed.
        /// </summary>
        internal const string I18N_UPDATES_NOTHING = "i18n_updates_nothing";
        internal const string I18N_UPDATES_AVAILABLE = "i18n_updates_available";
        internal const string I18N_UPDATES_AVAILABLE_LINK = "i18n_updates_available_link";
        internal const string I18N_UPDATES_ERROR = "i18n_updates_error";
        internal const string I18N_UPDATES_SAME_CONTENT = "i18n_updates_same_content";
        internal const string I18N_UPDATES_RELEASE_NOTES = "i18n_updates_release_notes";
        /// <summary>
        /// This key and the three after it form a family: each sub-key is the parent value with a
        /// suffix added, for example 'i18n_updates_release_notes_important_sections' plus
        /// '_general'.
        /// </summary>
        internal const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS = "i18n_updates_release_notes_important_sections";
        internal const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_GENERAL = "i18n_updates_release_notes_important_sections_general";
        internal const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_AGENCY_COMPATIBILITY = "i18n_updates_release_notes_important_sections_agency_compatibility";
        internal const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_SYSTEM_REQUIREMENTS = "i18n_updates_release_notes_important_sections_system_requirements";
        internal const string I18N_UPDATES_INSTALL = "i18n_updates_install";
        /// <summary>
        /// Keys for an update package without a signature and for its download step. These are
        /// separate strings from the configuration-update keys below.
        /// </summary>
        internal const string I18N_SOFTWARE_UPDATE_NOT_SIGNED = "i18n_software_update_not_signed";
        internal const string I18N_SOFTWARE_UPDATE_DOWNLOAD = "i18n_software_update_download";

        /// <summary>
        /// Configuration-update keys cover availability, unknown compatible versions, waiting,
        /// success, two error cases and a restart. All of their values share the
        /// 'i18n_configuration_updates_' start.
        /// </summary>
        internal const string I18N_CONFIGURATION_UPDATES_AVAILABLE = "i18n_configuration_updates_available";
        internal const string I18N_CONFIGURATION_UPDATES_COMPATIBLE_VERSIONS_UNKNOWN = "i18n_configuration_updates_compatible_versions_unknown";
        internal const string I18N_CONFIGURATION_UPDATES_WAIT_MESSAGE = "i18n_configuration_updates_wait_message";
        internal const string I18N_CONFIGURATION_UPDATES_SUCCESS = "i18n_configuration_updates_success";

        internal const string I18N_CONFIGURATION_UPDATES_ERROR_UNKNOWN = "i18n_configuration_updates_error_unknown";
        internal const string I18N_CONFIGURATION_UPDATES_ERROR_IN_REPORT = "i18n_configuration_updates_error_in_report";
        internal const string I18N_CONFIGURATION_UPDATES_RESTART = "i18n_configuration_updates_restart";

        /// <summary>
        /// Three failure keys for loading a profile: the general case, a removed profile, and an
        /// update profile. The next key names customising a profile's settings.
        /// </summary>
        internal const string I18N_CANNOT_LOAD_PROFILE = "i18n_cannot_load_profile";
        internal const string I18N_CANNOT_LOAD_REMOVED_PROFILE = "i18n_cannot_load_removed_profile";
        internal const string I18N_CANNOT_LOAD_UPDATE_PROFILE = "i18n_cannot_load_update_profile";
        internal const string I18N_CUSTOMIZE_PROFILE_SETTINGS = "i18n_customize_profile_settings";

        /// <summary>
        /// Logging keys: the enabled state, the disabled state and a selection prompt.
        /// </summary>
        internal const string I18N_LOG_ENABLED = "i18n_log_enabled";
        internal const string I18N_LOG_DISABLED = "i18n_log_disabled";
        internal const string I18N_LOG_SELECT = "i18n_log_select";

        /// <summary>
        /// Unlike most keys here, the RIB values keep mixed case, as in 'i18n_ribLanguage'.
        /// Upper-casing the constant name therefore does not reproduce the value, so the value must
        /// be kept exactly as written, capitals included.
        /// </summary>
        internal const string I18N_RIBLANGUAGE = "i18n_ribLanguage";
        internal const string I18N_RIBSTARTVALIDATION = "i18n_ribStartValidation";
        internal const string I18N_RIBABORTVALIDATION = "i18n_ribAbortValidation";
        /// <summary>
        /// Key for the notice that a language change takes effect only after a restart.
        /// </summary>
        internal const string I18N_RESTART_TO_APPLY_LANGUAGE_CHANGE = "i18n_restart_to_apply_language_change";
        internal const string I18N_CHECKING_ZALVAVIA_WEBSITE = "i18n_checking_zalvavia_website";
        internal const string I18N_RIBSHOWREPORT = "i18n_ribShowReport";
        internal const string I18N_RIBSAVEPROFILE = "i18n_ribSaveProfile";
        internal const string I18N_RIBSELECTAPPLICATION = "i18n_ribSelectApplication";
        internal const string I18N_RIBUSERGUIDE = "i18n_ribUserGuide";
        internal const string I18N_RIBCHANGELICENSE = "i18n_ribChangeLicense";
        internal const string I18N_RIBABOUT = "i18n_ribAbout";

        /// <summary>
        /// Version and credit labels. I18N_LBL_SYSTEM_VERSION ('i18n_lbl_system_version') is a
        /// different key from I18N_SYSTEM_VERSION further down ('i18n_system_version'), so the two
        /// texts can differ.
        /// </summary>
        internal const string I18N_LBL_SYSTEM_VERSION = "i18n_lbl_system_version";
        internal const string I18N_LBL_UI_VERSION = "i18n_lbl_ui_version";
        internal const string I18N_LBL_ENGINE_VERSION = "i18n_lbl_engine_version";
        internal const string I18N_LBL_PRODUCT = "i18n_lbl_product";
        internal const string I18N_LBL_DESIGNED_BY = "i18n_lbl_designed_by";
        internal const string I18N_LBL_COPYRIGHT = "i18n_lbl_copyright";
        internal const string I18N_LBL_LICENSES = "i18n_lbl_licenses";

        /// <summary>
        /// The LICDLG keys share the 'i18n_licdlg_' start. They cover the fields shown for a
        /// licence, such as hardware key, type, holder, extensions, serial number and expiry.
        /// </summary>
        internal const string I18N_LICDLG_HARDWAREKEY = "i18n_licdlg_hardwarekey";
        internal const string I18N_LICDLG_LICENSETYPE = "i18n_licdlg_licensetype";
        internal const string I18N_LICDLG_LICENSEDTO = "i18n_licdlg_licensedto";
        internal const string I18N_LICDLG_LICENSEDEXTENSIONS = "i18n_licdlg_licensedextensions";
        internal const string I18N_LICDLG_SERIALNO = "i18n_licdlg_serialno";
        internal const string I18N_LICDLG_EXPIRATION = "i18n_licdlg_expiration";
        internal const string I18N_LICDLG_NO_EXPIRATION = "i18n_licdlg_no_expiration";
        /// <summary>
        /// The button keys share the 'i18n_licdlg_btn_' start; the close button's key below belongs
        /// to the same family.
        /// </summary>
        internal const string I18N_LICDLG_BTN_ACTIVATE_LICENSE = "i18n_licdlg_btn_activate_license";
        internal const string I18N_LICDLG_BTN_APPLY = "i18n_licdlg_btn_apply";
        internal const string I18N_LICDLG_BTN_SELECT = "i18n_licdlg_btn_select";

        internal const string I18N_LICDLG_BTN_CLOSE = "i18n_licdlg_btn_close";

        /// <summary>
        /// The two neighbouring label keys do not follow one casing rule. I18N_LBLRULEDESCRIPTION's
        /// value is all lowercase, while I18N_LBLRULESETTINGS's value keeps 'RuleSettings'
        /// capitalised.
        /// </summary>
        internal const string I18N_LBLRULEDESCRIPTION = "i18n_lblruledescription";
        internal const string I18N_LBLRULESETTINGS = "i18n_lblRuleSettings";
        /// <summary>
        /// Unlike the other keys, this value ends with an underscore and is not a complete key.
        /// Code appends a suffix to it, so 'i18n_lictype_' plus 'x' gives 'i18n_lictype_x'.
        /// </summary>
        internal const string I18N_PREFIX_LICTYPE = "i18n_lictype_";
        internal const string I18N_LIC_CHANGED_SUCCESSFULLY = "i18n_lic_changed_successfully";
        internal const string I18N_LIC_NOT_ACTIVATED = "i18n_lic_not_activated";
        internal const string I18N_CANNOT_OVERWRITE_PROTECTED_PROFILE = "i18n_cannot_overwrite_protected_profile";
        /// <summary>
        /// Key for the message shown while the registration server is being contacted.
        /// </summary>
        internal const string I18N_ACCESSING_REG_SERVER = "i18n_accessing_reg_server";
        /// <summary>
        /// One general key for a disallowed command-line parameter, followed by three variants for
        /// the enable, disable and severity parameters when the profile is protected.
        /// </summary>
        internal const string I18N_COMMAND_LINE_PARAM_NOT_ALLOWED = "i18n_command_line_param_not_allowed";
        internal const string I18N_COMMAND_LINE_PARAM_ENABLE_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_enable_not_allowed_profile_is_protected";
        internal const string I18N_COMMAND_LINE_PARAM_DISABLE_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_disable_not_allowed_profile_is_protected";
        internal const string I18N_COMMAND_LINE_PARAM_SEVERITY_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_severity_not_allowed_profile_is_protected";
        /// <summary>
        /// Key for refusing a profile change while a validation is running.
        /// </summary>
        internal const string I18N_CHANGING_PROFILE_NOT_ALLOWED_WHILE_VALIDATING = "i18n_changing_profile_not_allowed_while_validating";

        internal const string I18N_PROMPT_RESET_PROFILE = "i18n_prompt_reset_profile";

        internal const string I18N_TXT_LICENSE_NOT_FOR_SERVER = "i18n_txt_license_not_for_server";

        internal const string I18N_MSG_PROFILE_CHANGED_BASIC = "i18n_msg_profile_changed_basic";
        internal const string I18N_MSG_CHOOSE_PROFILE_BASIC = "i18n_msg_choose_profile_basic";

        /// <summary>
        /// Separate keys report an invalid signature on XSLT files and on RESX files, so each file
        /// type gets its own text.
        /// </summary>
        internal const string I18N_MSG_XSLT_SIGNATURE_INVALID = "i18n_msg_xslt_signature_invalid";
        internal const string I18N_MSG_RESX_SIGNATURE_INVALID = "i18n_msg_resx_signature_invalid";
        internal const string I18N_MSG_ERROR_INITIALIZING_ENGINE = "i18n_msg_error_initializing_engine";
        /// <summary>
        /// Two search results: nothing found at all, and no further matches after an earlier one.
        /// </summary>
        internal const string I18N_MSG_SEARCH_NOTHING_FOUND = "i18n_msg_search_nothing_found";
        internal const string I18N_MSG_SEARCH_NO_OTHER_MATCHES = "i18n_msg_search_no_other_matches";

        /// <summary>
        /// The second save-profile prompt is the variant used when custom settings exist.
        /// </summary>
        internal const string I18N_PROMPT_SAVE_PROFILE = "i18n_prompt_save_profile";
        internal const string I18N_PROMPT_SAVE_PROFILE_CUSTOM_SETTINGS = "i18n_prompt_save_profile_custom_settings";

        /// <summary>
        /// Licence and profile message keys. The three AUTO_DETECT keys cover detection in
        /// progress, detection that failed, and confirmation before switching.
        /// </summary>
        internal const string I18N_MSG_LOADING_LICENSE = "i18n_msg_loading_license";
        internal const string I18N_MSG_PROFILE_REQUIRES_LICENSE = "i18n_msg_profile_requires_license";
        internal const string I18N_MSG_SERIAL_NUMBER_INVALID = "i18n_msg_serial_number_invalid";
        internal const string I18N_MSG_HARDWARECODE_INVALID = "i18n_msg_hardwarecode_invalid";
        internal const string I18N_MSG_PROFILE_SAVED = "i18n_msg_profile_saved";
        internal const string I18N_MSG_PROFILE_PARAMETERS_SAVED = "i18n_msg_profile_parameters_saved";
        internal const string I18N_MSG_SWITCH_TO_NEW_PROFILE = "i18n_msg_switch_to_new_profile";
        internal const string I18N_MSG_NO_CONFIGURED_TRIGGERING_PROFILE = "i18n_msg_no_configured_triggering_profile";
        internal const string I18N_MSG_AUTO_DETECT_IN_PROGRESS = "i18n_msg_auto_detect_in_progress";
        internal const string I18N_MSG_AUTO_DETECT_NOT_SUCCESSFUL = "i18n_msg_auto_detect_not_successful";
        internal const string I18N_MSG_AUTO_DETECT_CONFIRM_SWITCH = "i18n_msg_auto_detect_confirm_switch";

        /// <summary>
        /// Invalid-value messages are split into separate keys for settings and for parameters.
        /// </summary>
        internal const string I18N_MSG_INVALID_SETTING_VALUE = "i18n_msg_invalid_setting_value";
        internal const string I18N_MSG_INVALID_PARAMETER_VALUE = "i18n_msg_invalid_parameter_value";

        internal const string I18N_MSG_PROFILE_EXPIRED = "i18n_msg_profile_expired";

        /// <summary>
        /// Key for the prompt to select a certificate.
        /// </summary>
        internal const string I18N_MSG_SELECT_CERTIFICATE = "i18n_msg_select_certificate";

        // Shortcut keys
        internal const string I18N_KEY_F1 = "i18n_key_f1";
        /// <summary>
        /// The function-key labels follow one pattern, 'i18n_key_f' followed by the number from 1
        /// to 12. CTRL and ENTER complete this group of 14 keys.
        /// </summary>
        internal const string I18N_KEY_F2 = "i18n_key_f2";
        internal const string I18N_KEY_F3 = "i18n_key_f3";
        internal const string I18N_KEY_F4 = "i18n_key_f4";
        internal const string I18N_KEY_F5 = "i18n_key_f5";
        internal const string I18N_KEY_F6 = "i18n_key_f6";
        internal const string I18N_KEY_F7 = "i18n_key_f7";
        internal const string I18N_KEY_F8 = "i18n_key_f8";
        internal const string I18N_KEY_F9 = "i18n_key_f9";
        internal const string I18N_KEY_F10 = "i18n_key_f10";
        internal const string I18N_KEY_F11 = "i18n_key_f11";
        internal const string I18N_KEY_F12 = "i18n_key_f12";
        internal const string I18N_KEY_CTRL = "i18n_key_ctrl";
        internal const string I18N_KEY_ENTER = "i18n_key_enter";

        // Quick bar.
        internal const string I18N_SHOW_PROFILE_CONTENT_REPORT = "i18n_show_profile_content_report";
        /// <summary>
        /// The profile content report has four keys: the base key, a '_2' variant, an '_ext'
        /// variant and an '_ext_2' variant. Each is a separate entry even though the names overlap.
        /// </summary>
        internal const string I18N_SHOW_PROFILE_CONTENT_REPORT_2 = "i18n_show_profile_content_report_2";
        internal const string I18N_SHOW_PROFILE_CONTENT_REPORT_EXT = "i18n_show_profile_content_report_ext";
        internal const string I18N_SHOW_PROFILE_CONTENT_REPORT_EXT_2 = "i18n_show_profile_content_report_ext_2";
        /// <summary>
        /// Quick bar keys for opening the configuration folder, the user configuration file, the
        /// log folder and the log file.
        /// </summary>
        internal const string I18N_SHOW_CONFIG_FOLDER = "i18n_show_config_folder";
        internal const string I18N_SHOW_USER_CONFIG_FILE = "i18n_show_user_config_file";
        internal const string I18N_SHOW_LOG_FOLDER = "i18n_show_log_folder";
        internal const string I18N_SHOW_LOG_FILE = "i18n_show_log_file";
        /// <summary>
        /// Logging is switched on and off with two separate keys, and font size is raised and
        /// lowered with two more.
        /// </summary>
        internal const string I18N_TURN_ON_LOGGING = "i18n_turn_on_logging";
        internal const string I18N_TURN_OFF_LOGGING = "i18n_turn_off_logging";
        internal const string I18N_INCREASE_FONT_SIZE = "i18n_increase_font_size";
        internal const string I18N_DECREASE_FONT_SIZE = "i18n_decrease_font_size";

        // Shortcuts.
        internal const string I18N_SYSTEM_VERSION = "i18n_system_version";
        /// <summary>
        /// Column and value labels for the shortcut list: package version, key and function.
        /// </summary>
        internal const string I18N_CONFIGURATION_PACKAGE_VERSION = "i18n_configuration_package_version";
        internal const string I18N_KEY = "i18n_key";
        internal const string I18N_FUNCTION = "i18n_function";

        // Options dialog
        internal const string I18N_DLG_OPTIONS = "i18n_dlg_options";
        /// <summary>
        /// The Options dialog keys all start with 'i18n_dlg_options'. Each one after the dialog
        /// title names one option.
        /// </summary>
        internal const string I18N_DLG_OPTIONS_INITIAL_SEQ = "i18n_dlg_options_initial_seq";
        internal const string I18N_DLG_OPTIONS_ALT_ROOT = "i18n_dlg_options_alt_root";
        internal const string I18N_DLG_OPTIONS_APPLY_BASELINE = "i18n_dlg_options_apply_baseline";
        internal const string I18N_DLG_OPTIONS_REPORT_TIMESTAMP = "i18n_dlg_options_report_timestamp";
        internal const string I18N_DLG_OPTIONS_USE_OLD_STYLE = "i18n_dlg_options_use_old_style";
        internal const string I18N_DLG_OPTIONS_OFFLINE_VALIDATION = "i18n_dlg_options_offline_validation";
        internal const string I18N_DLG_OPTIONS_ADD_XML_REPORTS = "i18n_dlg_options_add_xml_reports";
        internal const string I18N_DLG_OPTIONS_ADD_PDF_REPORT = "i18n_dlg_options_add_pdf_report";
        /// <summary>
        /// I18N_CHANGE_LICENSE ('i18n_change_license') is a different key from
        /// I18N_RIBCHANGELICENSE ('i18n_ribChangeLicense'), so the two texts are translated
        /// separately.
        /// </summary>
        internal const string I18N_CHANGE_LICENSE = "i18n_change_license";

        // Profile settings dialog.
        internal const string I18N_LBLPROFILESETTINGS = "i18n_lblprofilesettings";
        /// <summary>
        /// Profile settings dialog keys share the 'i18n_dlg_profile_settings_' start: two for the
        /// profile itself and six for the report.
        /// </summary>
        internal const string I18N_DLG_PROFILE_SETTINGS_PROFILE_PATH = "i18n_dlg_profile_settings_profile_path";
        internal const string I18N_DLG_PROFILE_SETTINGS_PROFILE_TITLE = "i18n_dlg_profile_settings_profile_title";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_LOGO = "i18n_dlg_profile_settings_report_logo";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_BRANDING = "i18n_dlg_profile_settings_report_branding";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_DESCRIPTION = "i18n_dlg_profile_settings_report_description";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_TITLE = "i18n_dlg_profile_settings_report_title";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_SPLIT = "i18n_dlg_profile_settings_report_split";
        internal const string I18N_DLG_PROFILE_SETTINGS_REPORT_SHOW_USER = "i18n_dlg_profile_settings_report_show_user";

        // Profile search dialog.
        internal const string I18N_DLG_PROFILE_SEARCH_TITLE = "i18n_dlg_profile_search_title";
        /// <summary>
        /// Profile search dialog keys. The wait and loading keys that follow have no dialog prefix
        /// and can be used elsewhere.
        /// </summary>
        internal const string I18N_DLG_PROFILE_SEARCH_RESET = "i18n_dlg_profile_search_reset";
        internal const string I18N_DLG_PROFILE_SEARCH_RULE_TITLE = "i18n_dlg_profile_search_rule_title";
        internal const string I18N_DLG_PROFILE_SEARCH_RULE_COMMENT = "i18n_dlg_profile_search_rule_comment";
        internal const string I18N_DLG_PROFILE_SEARCH_SECTION = "i18n_dlg_profile_search_section";
        internal const string I18N_DLG_PROFILE_SEARCH_ACTION = "i18n_dlg_profile_search_action";
        internal const string I18N_DLG_PROFILE_SEARCH_RULE_CHECK = "i18n_dlg_profile_search_rule_check";
        internal const string I18N_PLEASE_WAIT = "i18n_please_wait";
        internal const string I18N_MSG_LOADING = "i18n_msg_loading";

        /// <summary>
        /// Key for a profile ID that the current licence does not cover.
        /// </summary>
        internal const string I18N_PROFILE_ID_NOT_LICENSED = "i18n_profile_id_not_licensed";

        // Rule settings.
        internal const string I18N_DLG_RULE_SETTINGS_CAT_SEVERITY = "i18n_dlg_rule_settings_cat_severity";
        /// <summary>
        /// Rule settings keys: a severity category, the severity itself and the parameters.
        /// </summary>
        internal const string I18N_DLG_RULE_SETTINGS_SEVERITY = "i18n_dlg_rule_settings_severity";
        internal const string I18N_DLG_RULE_SETTINGS_PARAMETERS = "i18n_dlg_rule_settings_parameters";

        // Proxy configuration.
        internal const string I18N_DLG_PROXY_SETTINGS = "i18n_dlg_proxy_settings";
        /// <summary>
        /// Proxy dialog keys covering bypass, URL, domain, user, password and password encryption.
        /// They also include a test button, a proxy button, whether to show the dialog on start,
        /// and whether to use default credentials.
        /// </summary>
        internal const string I18N_LABEL_BYPASS_PROXY = "i18n_label_bypass_proxy";
        internal const string I18N_LABEL_PROXY_URL = "i18n_label_proxy_url";
        internal const string I18N_LABEL_PROXY_DOMAIN = "i18n_label_proxy_domain";
        internal const string I18N_LABEL_PROXY_USER = "i18n_label_proxy_user";
        internal const string I18N_LABEL_PROXY_PASSWORD = "i18n_label_proxy_password";
        internal const string I18N_LABEL_PROXY_ENCRYPT_PASSWORD = "i18n_label_proxy_encrypt_password";
        internal const string I18N_BUTTON_TEST = "i18n_button_test";
        internal const string I18N_BUTTON_PROXY = "i18n_button_proxy";
        internal const string I18N_LABEL_PROXY_SHOW_DIALOG_ON_START = "i18n_label_proxy_show_dialog_on_start";
        internal const string I18N_LABEL_PROXY_USE_DEFAULT_CREDENTIALS = "i18n_label_proxy_use_default_credentials";

        // application title
        internal const string APPLICATION_TITLE = "ZALVAVIA eValidator";

        // App.config keys
        internal const string APP_SETTING_CONFIGURATION_UPDATE_MODE = "configuration_update_mode";
        /// <summary>
        /// Unlike the I18N_ constants, the configuration keys have no 'i18n_' start and name
        /// configuration entries rather than translations. A setting stored under an earlier
        /// spelling will not match a changed value.
        /// </summary>
        internal const string APP_SETTING_ACTIVATE_LICENSE_URL = "activate_license_url";

        // QuickBar settings key
        internal const string SETTING_QUICK_BAR = "workS_quickBarSettings";

        // Lock all profiles in eValWorkS settings key
        internal const string SETTING_LOCK_ALL_PROFILES = "lock_all_profiles";
    }
}
