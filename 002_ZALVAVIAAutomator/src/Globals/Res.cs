/*
 * Collects named string constants in regions titled after screens and controllers, so other code
 * can use these values by name instead of repeating the literals. The values don't follow one
 * naming scheme: prefixes, case and separators vary, and several differ from their constant's
 * name, so a value can't be worked out from the name. Because these are const fields, each value
 * is copied into every assembly compiled against it. A changed value therefore reaches only
 * callers that are rebuilt.
 */
namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Holds only const fields and no state or methods; being static, it cannot be instantiated.
    /// </summary>
    public static class Res
    {
        #region Common

        /// <summary>
        /// The values of these three carry an "i18n_evpanel_" prefix that their names leave out, so
        /// searching for a name will not find its value.
        /// </summary>
        public const string OLDPASSWORD = "i18n_evpanel_oldpassword";

        public const string NEWPASSWORD = "i18n_evpanel_newpassword";

        public const string CONFIRMPASSWORD = "i18n_evpanel_confirmpassword";

        /// <summary>
        /// Unlike the three above, these names keep the prefix, written in upper case while the
        /// values are lower case.
        /// </summary>
        public const string I18N_EVPANEL_APPBROWSER_PREVIOUSX = "i18n_evpanel_appbrowser_previousx";

        public const string I18N_EVPANEL_APPBROWSER_NEXTX = "i18n_evpanel_appbrowser_nextx";

        /// <summary>
        /// These values keep mixed case and underscores, e.g.
        /// "AccountController_Login_IncorrectCredentials", rather than the upper-case form of their
        /// names.
        /// </summary>
        public const string ACCOUNTCONTROLLER_LOGIN_INCORRECTCREDENTIALS = "AccountController_Login_IncorrectCredentials";

        public const string ACCOUNTCONTROLLER_LOGIN_SERVICE_UNAVAILABLE = "AccountController_Login_Service_Unavailable";
        /// <summary>
        /// Its value is split onto the next line; it is still a single literal.
        /// </summary>
        public const string ACCOUNTCONTROLLER_LOGIN_SERVICE_USERDATANOTAVAILABLE 
            = "AccountController_Login_Service_UserDataNotAvailable";

        public const string LOGGED_OUT = "Logged_Out";

        /// <summary>
        /// The values here are plain words, such as "Yes" and "No", not prefixed keys.
        /// </summary>
        public const string YES = "Yes";

        public const string NO = "No";

        public const string BUTTON_OK = "Button_OK";

        public const string BUTTON_SAVE = "Button_Save";

        public const string BUTTON_CANCEL = "Button_Cancel";

        public const string USERMANAGEMENT = "UserManagement";

        public const string BUTTON_CLOSE = "Button_Close";

        public const string COLLAPSE_PANEL = "Collapse_Panel";

        public const string BUTTON_APPLY = "Button_Apply";

        public const string BUTTON_ELIPSIS = "Button_Elipsis";

        public const string SEARCH = "Search";


        #endregion

        #region Usermanagement

        /// <summary>
        /// In this region each value is the name written in PascalCase without underscores, e.g.
        /// ALLOWDELETINGJOBS is "AllowDeletingJobs".
        /// </summary>
        public const string NEW = "New";

        public const string PASSWORD = "Password";

        public const string REPEATPASSWORD = "RepeatPassword";

        public const string REMOVEUSER = "RemoveUser";

        public const string REMOVEUSERQUESTION = "RemoveUserQuestion";

        public const string ADDNEWUSER = "AddNewUser";

        public const string ADDUSERQUESTION = "AddUserQuestion";

        public const string FILTERUSERSLIST = "FilterUsersList";

        public const string USERNAME = "UserName";

        public const string LANGUAGE = "Language";

        public const string ISADMIN = "IsAdmin";

        public const string FILTERTEXT = "FilterText";

        public const string USERFILTER = "UserFilter";

        public const string SHOWEXECJOBSFROMOTHERS = "ShowExecJobsFromOthers";

        public const string ALLOWARCHIVINGJOBS = "AllowArchivingJobs";

        public const string ALLOWDELETINGJOBS = "AllowDeletingJobs";

        public const string ALLOWDIRECTAPPLICATIONPATHINPUT = "AllowDirectApplicationPathInput";

        public const string ALLOWBASELINEOPTIMIZATION = "AllowBaselineOptimization";

        public const string ALLOWCHANGINGPROFILESETTINGS = "AllowChangingProfileSettings";

        public const string ISFULLDETAILSALLOWED = "IsFullDetailsAllowed";

        public const string ACCOUNTISLOCKED = "AccountIsLocked";

        public const string MUSTCHANGEPASSWORD = "MustChangePassword";

        public const string ENABLEDREPORTPOOLS = "EnabledReportPools";

        public const string ENABLEDAPPPOOLS = "EnabledAppPools";

        public const string ENABLEDPROFILES = "EnabledProfiles";

        public const string JOBPRIORITIES = "JobPriorities";

        public const string CANSEEJOBS = "CanSeeJobs";

        public const string CHANGEPASSWORD = "ChangePassword";

        #endregion

        /// <summary>
        /// These six constants stand between regions and belong to none of them.
        /// </summary>
        public const string DESC_LOADING_USER_INFO = "desc_loading_user_info";

        public const string LOGOFF = "LogOff";

        /// <summary>
        /// The value has an underscore that the name lacks: "Login_Title".
        /// </summary>
        public const string LOGINTITLE = "Login_Title";

        public const string LOGIN = "Login";

        /// <summary>
        /// Both required-field values keep the underscore and mixed case, e.g. "Required_UserName".
        /// </summary>
        public const string REQUIRED_USERNAME = "Required_UserName";

        public const string REQUIRED_PASSWORD = "Required_Password";

        #region MainWindowController

        /// <summary>
        /// Values in this region start with a lower-case "log" followed by PascalCase words.
        /// </summary>
        public const string LOGUNHANDLEDEXCEPTIONOCCURRED = "logUnhandledExceptionOccurred";

        public const string LOGERRORWHILESAVINGUSERDETAILS = "logErrorWhileSavingUserDetails";

        public const string LOGERRORWHILECHANGINGPASSWORD = "logErrorWhileChangingPassword";

        public const string LOGEXCEPTIONWHILEGETTINGUSERDETAILS = "logExceptionWhileGettingUserDetails";

        public const string LOGERRORREADINGVERSIONINFO = "logErrorReadingVersionInfo";

        public const string LOGERRORSAVINGGRIDLAYOUT = "logErrorSavingGridLayout";

        #endregion

        #region JobListController

        /// <summary>
        /// Beyond job list entries, this region also holds the login, logout, password, session and
        /// file-not-found log values further down.
        /// </summary>
        public const string LOGERRORGETTINGJOBLISTVIEW = "logErrorGettingJobListView";

        public const string LOGERRORGETTINGJOBLIST = "logErrorGettingJobList";

        public const string LOGERRORCHECKINGIFREFRESHOFJOBLISTISNEEDED = "logErrorCheckingIfRefreshOfJobListIsNeeded";

        public const string LOGERRORGETTINGJOBPROGRESSINFORMATION = "logErrorGettingJobProgressInformation";

        public const string LOGERRORONABORTJOBS = "logErrorOnAbortJobs";

        public const string LOGERRORONARCHIVEJOBS = "logErrorOnArchiveJobs";

        public const string LOGERRORONREMOVEJOBS = "logErrorOnRemoveJobs";

        public const string LOGERRORONDELETEJOBS = "logErrorOnDeleteJobs";

        public const string LOGERRORONRESUMEJOBS = "logErrorOnResumeJobs";

        public const string LOGERRORONEXPORTJOBLISTPREPARE = "logErrorOnExportJobListPrepare";

        public const string LOGERRORWHILEGETTINGJOBLISTREFRESHINTERVALSETTING = "logErrorWhileGettingJobListRefreshIntervalSetting";

        public const string LOGUPDATEFILTERSDATA = "logUpdateFiltersData";

        public const string LOGSAVEFILTERSERROR = "logSaveFiltersError";

        /// <summary>
        /// These login and password values follow the same "log" prefix pattern as the job list
        /// ones above.
        /// </summary>
        public const string LOGERRORDURINGLOGIN = "logErrorDuringLogin";

        public const string LOGERRORDURINGRETREIVINGUSERDATA = "logErrorDuringRetreivingUserData";

        public const string LOGERRORONLOGOUT = "logErrorOnLogout";

        public const string LOGERRORDURINGPASSWORDVALIDATION = "logErrorDuringPasswordValidation";

        public const string LOGCREATINGOFUSERDEFAULTSETTINGSFAILED = "logCreatingOfUserDefaultSettingsFailed";

        public const string LOGTRYINGTOWRITETOREADONLYSESSION = "logTryingToWriteToReadOnlySession";

        public const string LOGFILENOTFOUND = "logFileNotFound";

        /// <summary>
        /// From here the values use lower-case prefixes such as "desc_", "title_", "question_" and
        /// "lbl_", with mixed-case words after them.
        /// </summary>
        public const string DESC_EXPORT_JOB_LIST_AS = "desc_Export_job_list_as";

        public const string TITLE_JOB_LIST_EXPORT = "title_Job_List_Export";

        public const string DESC_EXCEL_FRIENDLY_XML = "desc_Excel_friendly_XML";

        public const string DESC_GENERIC_XML = "desc_Generic_XML";

        public const string TITLE_ARCHIVING_JOBS = "title_Archiving_jobs";

        public const string QUESTION_ARCHIVE_ALL_LISTED_JOBS = "question_Archive_all_listed_jobs";

        public const string TITLE_DELETING_JOBS = "title_Deleting_jobs";

        public const string QUESTION_DELETE_ALL_LISTED_JOBS = "question_Delete_all_listed_jobs";

        public const string TITLE_REMOVING_JOBS = "title_Removing_jobs";

        public const string QUESTION_REMOVE_ALL_LISTED_JOBS = "question_Remove_all_listed_jobs";

        public const string TITLE_ABORTING_JOBS = "title_Aborting_jobs";

        public const string QUESTION_ABORT_ALL_LISTED_JOBS = "question_Abort_all_listed_jobs";

        public const string TITLE_RESUMING_JOBS = "title_Resuming_jobs";

        public const string QUESTION_RESUME_ALL_LISTED_JOBS = "question_Resume_all_listed_jobs";

        public const string QUESTION_ARCHIVE_SELECTED_JOB = "question_Archive_selected_job";

        public const string TITLE_ABORTING_SELECTED_JOB = "title_Aborting_selected_job";

        public const string QUESTION_ABORT_SELECTED_JOB = "question_Abort_selected_job";

        public const string TITLE_DELETE_SELECTED_JOB = "title_Delete_selected_job";

        public const string QUESTION_DELETE_SELECTED_JOB = "question_Delete_selected_job";

        public const string QUESTION_REMOVE_SELECTED_JOB = "question_Remove_selected_job";

        public const string TITLE_REMOVING_SELECTED_JOB = "title_Removing_selected_job";

        /// <summary>
        /// Unlike the neighbouring titles, this value is all lower case: "title_group_jobs".
        /// </summary>
        public const string TITLE_GROUP_JOBS = "title_group_jobs";

        public const string TITLE_LIST = "title_List";

        public const string TITLE_ADDING_JOBS = "title_Adding_jobs";

        public const string LBL_EDITFILTER = "lbl_EditFilter";

        public const string LBL_REMOVEFILTER = "lbl_RemoveFilter";

        public const string TITLE_SAVE_FILTER = "title_Save_Filter";

        public const string LBL_FILTER_NAME = "lbl_Filter_Name";

        public const string LBL_USE_DYNAMICDATES = "lbl_use_dynamicdates";

        public const string MSG_DYNAMICFILTERSWARNING = "msg_DynamicFiltersWarning";

        public const string LBL_LAST = "lbl_Last";

        public const string LBL_DAYS = "lbl_Days";

        public const string MSG_VALIDATION = "msg_Validation";

        public const string LBL_USER = "lbl_User";

        public const string LBL_CREATED_AFTER = "lbl_Created_After";

        public const string LBL_CREATED_BEFORE = "lbl_Created_Before";

        public const string LBL_RESULTS = "lbl_Results";

        public const string LBL_APPLICATION = "lbl_Application";

        public const string LBL_EXECUTING = "lbl_Executing";

        public const string LBL_PENDING = "lbl_Pending";

        public const string LBL_COMPLETED = "lbl_Completed";

        public const string LBL_REMOVED = "lbl_Removed";

        public const string LBL_ABORTED = "lbl_Aborted";

        public const string LBL_SUSPENDED = "lbl_Suspended";

        public const string LBL_ARCHIVED = "lbl_Archived";

        public const string LBL_PASSED = "lbl_Passed";

        /// <summary>
        /// Validation mode values use a "value_" prefix, e.g. "value_ValidationMode_Baseline".
        /// </summary>
        public const string VALUE_VALIDATIONMODE_NORMAL = "value_ValidationMode_Normal";

        public const string VALUE_VALIDATIONMODE_BASELINE = "value_ValidationMode_Baseline";

        #endregion

        #region JobSettingsController

        /// <summary>
        /// Values in this region follow the "title_" and "lbl_" prefix pattern of the job list
        /// region.
        /// </summary>
        public const string TITLE_BASIC_SETTINGS = "title_Basic_settings";

        public const string LBL_JOB_DESCRIPTION = "lbl_Job_Description";

        public const string LBL_PROFILE = "lbl_Profile";

        /// <summary>
        /// These three profile labels are all lower case after the prefix, e.g. "lbl_all_profiles".
        /// </summary>
        public const string LBL_ALL_PROFILES = "lbl_all_profiles";

        public const string LBL_VALIDATION_PROFILES = "lbl_validation_profiles";

        public const string LBL_OTHER_PROFILES = "lbl_other_profiles";

        public const string LBL_REPORT_POOL = "lbl_Report_pool";

        public const string LBL_COMPRESS_REPORTS = "lbl_Compress_reports";

        public const string LBL_CREATE_XML_REPORTS = "lbl_Create_XML_reports";

        public const string TITLE_ADDITIONAL_SETTINGS = "title_Additional_settings";

        public const string LBL_ALTERNATIVE_SEQUENCE_FOLDER = "lbl_Alternative_sequence_folder";

        public const string TITLE_ADVANCED_SETTINGS = "title_Advanced_settings";

        public const string LBL_VALIDATION_MODE = "lbl_Validation_mode";

        public const string LBL_LIST_OF_SEQUENCES_FOR_BULK_VALIDATION = "lbl_List_of_sequences_for_bulk_validation";

        public const string LBL_INITIAL_SEQUENCE = "lbl_Initial_sequence";

        public const string LBL_JOB_PRIORITY = "lbl_Job_priority";

        public const string LBL_REPORT_TITLE = "lbl_Report_title";

        public const string LBL_REPORT_DESCRIPTION = "lbl_Report_description";

        public const string LBL_REPORT_BRANDING = "lbl_Report_branding";

        public const string LBL_SHOW_USERNAME_IN_REPORT = "lbl_Show_Username_in_Report";

        public const string LBL_USEOLDSTYLESHEET = "lbl_UseOldStylesheet";

        public const string TITLE_PROFILE_SETTINGS = "title_Profile_settings";

        /// <summary>
        /// These two log values sit in this region but use the "log" prefix pattern of the
        /// controller regions above.
        /// </summary>
        public const string LOGLOADRESUMEDATATEMPLATEERROREXECUTINGSCRIPT = "logLoadResumeDataTemplateErrorExecutingScript";

        public const string LOGERRORGETTINGAPPLICATIONITEMSFROMNETWORKPATH = "logErrorGettingApplicationItemsFromNetworkPath";

        #endregion

        #region JobProfileController

        /// <summary>
        /// Button values use a "btn_" prefix, e.g. "btn_Add_job".
        /// </summary>
        public const string BTN_ADD_JOB = "btn_Add_job";

        public const string BTN_ABORT_JOB = "btn_Abort_job";

        public const string BTN_REMOVE_JOB = "btn_Remove_job";

        public const string BTN_DELETE_JOB = "btn_Delete_job";

        public const string BTN_ARCHIVE_JOB = "btn_Archive_job";

        public const string BTN_RESUBMIT_JOB = "btn_Resubmit_job";

        /// <summary>
        /// This title is all lower case, while "title_other_job_settings" below matches it only in
        /// that respect.
        /// </summary>
        public const string TITLE_MAIN_JOB_SETTINGS = "title_main_job_settings";

        public const string LBL_APPLICATION_PATH_RELATIVE = "lbl_Application_Path_relative";

        public const string LBL_APPLICATION_POOL = "lbl_Application_pool";

        public const string LBL_APPLICATION_PATH = "lbl_Application_Path";

        public const string LBL_PROFILE_DESCRIPTION = "lbl_Profile_Description";

        public const string LBL_JOB_COMMENTS = "lbl_Job_Comments";

        public const string LBL_REPORT_URL = "lbl_Report_URL";

        public const string LBL_ZIPPED_REPORT = "lbl_Zipped_Report";

        public const string LBL_PROGRESS_STATUS = "lbl_Progress_Status";

        public const string TITLE_OTHER_JOB_SETTINGS = "title_other_job_settings";

        public const string BTN_RESUME_JOB = "btn_Resume_job";

        #endregion

        #region AppBrowserController

        /// <summary>
        /// These values use the same "btn_" and "title_" prefixes as the regions above.
        /// </summary>
        public const string BTN_SHOW_ITEMS = "btn_Show_items";

        public const string TITLE_APPLICATION_BROWSER = "title_Application_browser";

        public const string TITLE_FILE_BROWSER = "title_File_browser";

        #endregion

        #region ShellBase

        /// <summary>
        /// Both values in this region are all lower case, e.g. "title_results".
        /// </summary>
        public const string TITLE_RESULTS = "title_results";

        public const string TITLE_FILTERSTREE = "title_filterstree";

        #endregion

        #region LocalDebugController

        /// <summary>
        /// The MSG_ prefix is not part of these two values: "password_not_empty" and
        /// "password_not_equal".
        /// </summary>
        public const string MSG_PASSWORD_NOT_EMPTY = "password_not_empty";

        public const string MSG_PASSWORD_NOT_EQUAL = "password_not_equal";

        /// <summary>
        /// Unlike the two above, these values do keep a "msg_" prefix.
        /// </summary>
        public const string MSG_CANT_DELETE_ACTIVE_USER = "msg_cant_delete_active_user";

        public const string MSG_PATH_NOTEXIST = "msg_path_notexist";

        #endregion

        #region HelpUserControl
        /// <summary>
        /// The only constant in this region.
        /// </summary>
        public const string TITLE_SHOW_HELP = "title_show_help";
        #endregion

        #region userManagement

        /// <summary>
        /// This region is separate from the Usermanagement region above, which differs from it only
        /// in case.
        /// </summary>
        public const string LBL_SEARCHING = "lbl_searching";

        /// <summary>
        /// The value starts with "lbl_" although the name starts with TITLE_.
        /// </summary>
        public const string TITLE_CONFIRM_LOGOUT = "lbl_confirmLogout";

        /// <summary>
        /// The value starts with "txt_" although the name starts with QUESTION_.
        /// </summary>
        public const string QUESTION_CONFIRM_LOGOUT = "txt_confirmLogout";

        /// <summary>
        /// The value "txt_jobaccess" shares no words with the name's "NO_" part.
        /// </summary>
        public const string NO_JOB_ACCESS = "txt_jobaccess";

        #endregion

        #region customCatchBlock

        /// <summary>
        /// The value "ApplicationError_Description" is longer than the name, adding "Application"
        /// in front.
        /// </summary>
        public const string ERROR_DESCRIPTION = "ApplicationError_Description";

        #endregion
    }

}
