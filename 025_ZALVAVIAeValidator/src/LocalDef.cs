/*
 * Holds public string constants, grouped by the check or lookup whose report text they identify.
 * Each value is its constant's name in lowercase, so a key found in output can be traced back to
 * its constant by a case-insensitive search. Because they are const, the compiler copies their
 * values into every caller at build time: changing a value without rebuilding the callers leaves
 * those callers using the old string. Nothing here is computed or changes at run time.
 */
using System;
using System.Resources;

namespace ZALVAVIA.eValidator
{
	/// <summary>
	/// Contains the definitions
	/// </summary>
	public static class LocalDef
	{
        /// <summary>
        /// Keys for general checks on sequence folders and files. All three are plain messages with
        /// no _ERROR or _FINDING partner, unlike most groups below.
        /// </summary>
        public const String I18N_TXT_RPT_GENERAL_SEQUENCE_FOLDER_NOT_NUMERIC = "i18n_txt_rpt_general_sequence_folder_not_numeric";
        public const String I18N_TXT_RPT_GENERAL_SEQUENCE_NOT_INITIAL = "i18n_txt_rpt_general_sequence_not_initial";
        public const String I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST = "i18n_txt_rpt_general_file_does_not_exist";

        /// <summary>
        /// Standalone key; no other constant shares its ISSUES prefix.
        /// </summary>
        public const String I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";

        /// <summary>
        /// Three checksum keys for the XML analysis. Unlike most groups below, this group has no
        /// _ERROR key.
        /// </summary>
        public const String I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";
        public const String I18N_TXT_RPT_XMLANALYSIS_MISSING_CHECKSUM = "i18n_txt_rpt_xmlanalysis_missing_checksum";
        public const String I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";

        /// <summary>
        /// Application scope keys. The first two share the SET_APPLICATION_SCOPE stem.
        /// APPLICATION_SCOPE_NOT_SET and COULD_NOT_FIND stand alone, and none of the four has a
        /// _FINDING partner.
        /// </summary>
        public const String I18N_TXT_RPT_SET_APPLICATION_SCOPE_ERROR = "i18n_txt_rpt_set_application_scope_error";
        public const String I18N_TXT_RPT_SET_APPLICATION_SCOPE_NOT_FOUND = "i18n_txt_rpt_set_application_scope_not_found";
        public const String I18N_TXT_RPT_APPLICATION_SCOPE_NOT_SET = "i18n_txt_rpt_application_scope_not_set";
        public const String I18N_TXT_RPT_COULD_NOT_FIND = "i18n_txt_rpt_could_not_find";

        /// <summary>
        /// From here most groups follow one layout: a stem ending in _ERROR, then one or more
        /// outcome keys, some followed by the same key with _FINDING appended. For document
        /// identifiers only the global duplicate has a _FINDING key; the in-submission-unit
        /// duplicate has none.
        /// </summary>
        public const String I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_ERROR = "i18n_txt_rpt_uniqueness_of_document_id_error";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_in_submission_unit";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_GLOBAL = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_global";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_GLOBAL_FINDING = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_global_finding";
        
        /// <summary>
        /// Same layout with COU in the stem. An OBSOLETE outcome sits between the in-unit and
        /// global outcomes, and only OBSOLETE and GLOBAL carry a _FINDING key.
        /// </summary>
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_ERROR = "i18n_txt_rpt_uniqueness_of_cou_id_error";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_in_submission_unit";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_OBSOLETE = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_OBSOLETE_FINDING = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete_finding";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_GLOBAL = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_GLOBAL_FINDING = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding";

        /// <summary>
        /// Two duplicate outcomes, submission unit and application, share one _FINDING key that
        /// names no scope.
        /// </summary>
        public const String I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_ERROR = "i18n_txt_rpt_uniqueness_of_keyword_id_error";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_in_submission_unit";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_APPLICATION = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_application";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_FINDING = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_finding";

        /// <summary>
        /// A single duplicate outcome with its _FINDING partner.
        /// </summary>
        public const String I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_ERROR = "i18n_txt_rpt_uniqueness_of_sequence_number_error";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_DUPLICATE = "i18n_txt_rpt_uniqueness_of_sequence_number_duplicate";
        public const String I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_DUPLICATE_FINDING = "i18n_txt_rpt_uniqueness_of_sequence_number_duplicate_finding";

        /// <summary>
        /// Five groups share the KEYWORD_CONTEXT_OF_USE stem: CODE, CODESYSTEM, REQUIRED, ALLOWED
        /// and PROVIDED_ONCE. Each is declared in the order _ERROR, outcome, then outcome with
        /// _FINDING.
        /// </summary>
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_ERROR = "i18n_txt_rpt_keyword_context_of_use_code_error";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_INVALID = "i18n_txt_rpt_keyword_context_of_use_code_invalid";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_code_invalid_finding";

        /// <summary>
        /// CODESYSTEM is a separate stem from CODE, so these values differ from the group above by
        /// one word only; mixing them up selects the other rule's text.
        /// </summary>
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_ERROR = "i18n_txt_rpt_keyword_context_of_use_codesystem_error";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_INVALID = "i18n_txt_rpt_keyword_context_of_use_codesystem_invalid";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_codesystem_invalid_finding";

        /// <summary>
        /// This group uses MISSING as its outcome word, where CODE and CODESYSTEM use INVALID.
        /// </summary>
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_ERROR = "i18n_txt_rpt_keyword_context_of_use_required_error";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_MISSING = "i18n_txt_rpt_keyword_context_of_use_required_missing";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_MISSING_FINDING = "i18n_txt_rpt_keyword_context_of_use_required_missing_finding";

        /// <summary>
        /// ALLOWED reuses INVALID as its outcome word, like CODE and CODESYSTEM.
        /// </summary>
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_ERROR = "i18n_txt_rpt_keyword_context_of_use_allowed_error";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_INVALID = "i18n_txt_rpt_keyword_context_of_use_allowed_invalid";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding";

        /// <summary>
        /// The outcome word here is DUPLICATE.
        /// </summary>
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_ERROR = "i18n_txt_rpt_keyword_context_of_use_provided_once_error";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_DUPLICATE = "i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate";
        public const String I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_DUPLICATE_FINDING = "i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding";

        /// <summary>
        /// Keyword resolution has a FAIL key beside its ERROR key; these are the only RESOLVE keys.
        /// </summary>
        public const String I18N_TXT_RPT_RESOLVE_KEYWORD_FAIL = "i18n_txt_rpt_resolve_keyword_fail";
        public const String I18N_TXT_RPT_RESOLVE_KEYWORD_ERROR = "i18n_txt_rpt_resolve_keyword_error";

        /// <summary>
        /// A lone _ERROR key with no outcome key. The same holds for every other GET_ key in this
        /// class.
        /// </summary>
        public const String I18N_TXT_RPT_GET_CONTACT_PARTY_DETAILS_ERROR = "i18n_txt_rpt_get_contact_party_details_error";

        /// <summary>
        /// Delete and persist each have a single _ERROR key and nothing else.
        /// </summary>
        public const String I18N_TXT_RPT_DELETE_APPLICATION_SEQUENCE_ERROR = "i18n_txt_rpt_delete_application_sequence_error";
        public const String I18N_TXT_RPT_PERSIST_APPLICATION_SEQUENCE_ERROR = "i18n_txt_rpt_persist_application_sequence_error";

        /// <summary>
        /// The order is reversed here: outcome, its _FINDING, then _ERROR last. Declaration order
        /// has no effect on const values.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_NOT_MARKED = "i18n_txt_rpt_check_keyword_update_not_marked";
        public const String I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_NOT_MARKED_FINDING = "i18n_txt_rpt_check_keyword_update_not_marked_finding";
        public const String I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_ERROR = "i18n_txt_rpt_check_keyword_update_error";

        /// <summary>
        /// Three keys with no _FINDING partner. The third uses a VALIDITY_OF_COU stem rather than
        /// CHECK_CONTEXT_OF_USE.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_CONTEXT_OF_USE_DEFINITION_SUSPENDED = "i18n_txt_rpt_check_context_of_use_definition_suspended";
        public const String I18N_TXT_RPT_CHECK_CONTEXT_OF_USE_DEFINITION_ERROR = "i18n_txt_rpt_check_context_of_use_definition_error";
        public const String I18N_TXT_RPT_VALIDITY_OF_COU_REPLACEMENT_ERROR = "i18n_txt_rpt_validity_of_cou_replacement_error";

        /// <summary>
        /// Two outcomes, SAME and MISSING_FLAG. In this group each _FINDING key is declared before
        /// its plain outcome key.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_ERROR = "i18n_txt_rpt_check_priority_number_changed_error";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_SAME_FINDING = "i18n_txt_rpt_check_priority_number_changed_same_finding";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_SAME = "i18n_txt_rpt_check_priority_number_changed_same";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_MISSING_FLAG_FINDING = "i18n_txt_rpt_check_priority_number_changed_missing_flag_finding";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_MISSING_FLAG = "i18n_txt_rpt_check_priority_number_changed_missing_flag";

        /// <summary>
        /// The same FINDING-first order, with a single CHANGED outcome.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_ERROR = "i18n_txt_rpt_check_values_not_change_lifecycle_error";
        public const String I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_CHANGED_FINDING = "i18n_txt_rpt_check_values_not_change_lifecycle_changed_finding";
        public const String I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_CHANGED = "i18n_txt_rpt_check_values_not_change_lifecycle_changed";

        /// <summary>
        /// Four replacement outcomes, each FINDING-first: deleted leaf, replaced leaf, suspended
        /// COU and replaced COU. All four share one _ERROR key at the end, whose name carries COU
        /// but not LEAF.
        /// </summary>
        public const String I18N_TXT_RPT_OBSOLETE_DELETED_LEAF_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_deleted_leaf_replacement_finding";
        public const String I18N_TXT_RPT_OBSOLETE_DELETED_LEAF_REPLACEMENT = "i18n_txt_rpt_obsolete_deleted_leaf_replacement";
        public const String I18N_TXT_RPT_OBSOLETE_REPLACED_LEAF_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_replaced_leaf_replacement_finding";
        public const String I18N_TXT_RPT_OBSOLETE_REPLACED_LEAF_REPLACEMENT = "i18n_txt_rpt_obsolete_replaced_leaf_replacement";
        public const String I18N_TXT_RPT_OBSOLETE_SUSPENDED_COU_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_suspended_cou_replacement_finding";
        public const String I18N_TXT_RPT_OBSOLETE_SUSPENDED_COU_REPLACEMENT = "i18n_txt_rpt_obsolete_suspended_cou_replacement";
        public const String I18N_TXT_RPT_OBSOLETE_REPLACED_COU_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_replaced_cou_replacement_finding";
        public const String I18N_TXT_RPT_OBSOLETE_REPLACED_COU_REPLACEMENT = "i18n_txt_rpt_obsolete_replaced_cou_replacement";
        public const String I18N_TXT_RPT_OBSOLETE_COU_REPLACEMENT_ERROR = "i18n_txt_rpt_obsolete_cou_replacement_error";

        /// <summary>
        /// Two NOT_FOUND outcomes, document and leaf, share one _ERROR key named after documents
        /// only. Neither outcome has a _FINDING key.
        /// </summary>
        public const String I18N_TXT_RPT_REFERENCED_DOCUMENT_IDENTIFIER_NOT_FOUND = "i18n_txt_rpt_referenced_document_identifier_not_found";
        public const String I18N_TXT_RPT_REFERENCED_LEAF_IDENTIFIER_NOT_FOUND = "i18n_txt_rpt_referenced_leaf_identifier_not_found";
        public const String I18N_TXT_RPT_REFERENCED_DOCUMENT_IDENTIFIER_ERROR = "i18n_txt_rpt_referenced_document_identifier_error";

        /// <summary>
        /// Of the three outcomes, only TITLE_NOT_CHANGED has a _FINDING key, and that key comes
        /// first. NOT_FOUND and MISSING_FLAG have none.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_ERROR = "i18n_txt_rpt_check_document_update_error";
        public const String I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_NOT_FOUND = "i18n_txt_rpt_check_document_update_not_found";
        public const String I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_TITLE_NOT_CHANGED_FINDING = "i18n_txt_rpt_check_document_update_title_not_changed_finding";
        public const String I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_TITLE_NOT_CHANGED = "i18n_txt_rpt_check_document_update_title_not_changed";
        public const String I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_MISSING_FLAG = "i18n_txt_rpt_check_document_update_missing_flag";

        /// <summary>
        /// A single outcome with no _FINDING key.
        /// </summary>
        public const String I18N_TXT_RPT_EXISTENCE_OF_REPLACED_COU_ERROR = "i18n_txt_rpt_existence_of_replaced_cou_error";
        public const String I18N_TXT_RPT_EXISTENCE_OF_REPLACED_COU_SAME_SUBMISSION_UNIT = "i18n_txt_rpt_existence_of_replaced_cou_same_submission_unit";

        /// <summary>
        /// The submission, application and submission unit identifier checks share one triple:
        /// _ERROR, _DUPLICATE, _DUPLICATE_FINDING. SUBMISSION_ID and SUBMISSION_UNIT_ID differ only
        /// by UNIT.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_submission_id_unique_error";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_submission_id_unique_duplicate";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_submission_id_unique_duplicate_finding";

        /// <summary>
        /// Same triple as the submission identifier group, with an APPLICATION_ID stem.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_application_id_unique_error";
        public const String I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_application_id_unique_duplicate";
        public const String I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_application_id_unique_duplicate_finding";

        /// <summary>
        /// Same triple again. The stem holds SUBMISSION_UNIT_ID, not SUBMISSION_ID.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_submission_unit_id_unique_error";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_submission_unit_id_unique_duplicate";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_submission_unit_id_unique_duplicate_finding";

        /// <summary>
        /// Duplicates are split by scope, application and submission unit, and each scope has its
        /// own _FINDING key. The keyword identifier group instead shares one _FINDING key across
        /// its scopes.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_ERROR = "i18n_txt_rpt_check_priority_number_unique_error";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_APPLICATION = "i18n_txt_rpt_check_priority_number_unique_duplicate_application";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_APPLICATION_FINDING = "i18n_txt_rpt_check_priority_number_unique_duplicate_application_finding";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_SUBMISSION_UNIT = "i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit";
        public const String I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_SUBMISSION_UNIT_FINDING = "i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit_finding";

        /// <summary>
        /// A lone GET_ key between the uniqueness groups and the reference checks.
        /// </summary>
        public const String I18N_TXT_RPT_GET_CURRENT_STUDY_VIEW_ERROR = "i18n_txt_rpt_get_current_study_view_error";

        /// <summary>
        /// One NOT_FOUND outcome with its _FINDING partner, after the _ERROR key.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_ERROR = "i18n_txt_rpt_check_submission_referenced_error";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_NOT_FOUND = "i18n_txt_rpt_check_submission_referenced_not_found";
        public const String I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_NOT_FOUND_FINDING = "i18n_txt_rpt_check_submission_referenced_not_found_finding";

        /// <summary>
        /// The same NOT_FOUND triple, for the promotional regulatory contact check.
        /// </summary>
        public const String I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_ERROR = "i18n_txt_rpt_check_promotional_regulatory_contact_error";
        public const String I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_NOT_FOUND = "i18n_txt_rpt_check_promotional_regulatory_contact_not_found";
        public const String I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_NOT_FOUND_FINDING = "i18n_txt_rpt_check_promotional_regulatory_contact_not_found_finding";

        /// <summary>
        /// A lone _ERROR key, like the other GET_ keys.
        /// </summary>
        public const String I18N_TXT_RPT_GET_REGULATORY_ACTIVITY_SUMMARY_ERROR = "i18n_txt_rpt_get_regulatory_activity_summary_error";

        /// <summary>
        /// Another lone GET_ _ERROR key with no outcome.
        /// </summary>
        public const String I18N_TXT_RPT_GET_DOCUMENT_DETAILS_ERROR = "i18n_txt_rpt_get_document_details_error";

        /// <summary>
        /// A lone _ERROR key. Its stem is EXISTENCE without OF, unlike EXISTENCE_OF_REPLACED_COU
        /// above, so the two stems are not interchangeable.
        /// </summary>
        public const String I18N_TXT_RPT_EXISTENCE_REFERENCED_APPLICATION_ERROR = "i18n_txt_rpt_existence_referenced_application_error";

        /// <summary>
        /// The last key, which follows the file's rule that each value equals its constant name in
        /// lowercase.
        /// </summary>
        public const String I18N_TXT_RPT_GET_LEAF_COU_ERROR = "i18n_txt_rpt_get_leaf_cou_error";
    }
}
