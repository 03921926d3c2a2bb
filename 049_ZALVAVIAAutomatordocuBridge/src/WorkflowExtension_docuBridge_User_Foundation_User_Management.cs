/*
 * Exposes user and group lookups as workflow actions: a user's email, name, description or full
 * information, several users by name query or by email, and one group's information. Every action
 * follows the same steps: resolve parameters, clear the error variables and set success False,
 * validate its input, connect with user auto-detection, query DoB, write the results and set
 * success True. Results that are whole documents use a two-variable scheme: the named variable
 * holds the name of a second variable ending in "_", and that variable holds the data. Thrown
 * exceptions go to SetError with an action-specific subject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// GetUserEmail
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserEmail(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{394B503A-0FBC-408B-B9E5-CA6FB9627C2B}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user email", Parameters = P_COMMON_PARAMS
                                 + ",save_email_to"
                                 + "," + P_USER_NAME, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserEmail(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            // Defaults to false, so failures become findings only when requested.
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // user_name is used as resolved, without trimming.
            string userName = Extension.GetParamResolved(P_USER_NAME, actionParams, modParams, false, "");
            string saveEmailTo = Extension.GetParamResolved("save_email_to", actionParams, modParams, false, "").Trim();

            // Cleared before validation, so a rejected call does not leave an old message or a
            // stale True behind.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                // An empty name fails before connecting. Its message is an i18n key, so SetError
                // also stores it in the error-code variable.
                if (string.IsNullOrEmpty(userName))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_username");
                }

                // Progress text is tied to the workflow job id held in r_job_id.
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // This Connect overload fills an empty user from workflow variables before the
                // connection is looked up.
                DoB = Connect(actionParams, modParams);

                // Only the EMail field of the response is kept. Success is written after it, so a
                // throwing lookup leaves the flag False.
                var response = DoB.GetUserInfo(userName);

                // save result to variable
                if (!string.IsNullOrEmpty(saveEmailTo)) Extension.SetVariable(saveEmailTo, response.EMail);
                // Success is set even when no email variable was requested.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_email_address", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetUserName
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserName(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{0B9C77B3-E3BE-4BBB-B628-8BE32A3BD954}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user name", Parameters = P_COMMON_PARAMS
                                 + ",save_to_var"
                                 + "," + P_USER_ID, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserName(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // The user id is kept as a string and passed to the server as one, after the numeric
            // check below.
            string userId = Extension.GetParamResolved(P_USER_ID, actionParams, modParams, false, "");
            string saveNameTo = Extension.GetParamResolved("save_to_var", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before the id is checked.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                // An empty or non-numeric id (per Misc.IsNumeric) fails with an i18n key before
                // connecting.
                if (string.IsNullOrEmpty(userId) || !Misc.IsNumeric(userId))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_or_invalid_userid");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // A null response means no user was found. This is reported without an exception
                // being thrown.
                var response = DoB.GetUserName(userId);

                if (response != null)
                {
                    // A found name is stored and success becomes True.
                    if (!string.IsNullOrEmpty(saveNameTo)) Extension.SetVariable(saveNameTo, response);
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
                else
                {
                    // On "not found" the name variable is cleared explicitly, so it never keeps a
                    // name from an earlier run.
                    if (!string.IsNullOrEmpty(saveNameTo)) Extension.SetVariable(saveNameTo, "");
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
                    // The plain message "User not found" is not an i18n key, so SetError clears
                    // the code variable and stores the localized subject plus " / User not found"
                    // as the error.
                    SetError(activity, implementationIndex, new Exception("User not found"), "i18n_txt_rpt_docubridge_error_getting_user_name", reportError, saveErrorTo, saveErrorCodeTo);
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_user_name", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetUserDescription
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserDescription(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{96B07D60-F868-4346-8D98-7E9BB649A7BA}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user description", Parameters = P_COMMON_PARAMS
                                 + ",save_description_to"
                                 + "," + P_USER_NAME, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserDescription(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // Only the trimmed name of the target variable; the description itself is stored
            // unchanged.
            string saveDescriptionTo = Extension.GetParamResolved("save_description_to", actionParams, modParams, false, "").Trim();
            string userName = Extension.GetParamResolved(P_USER_NAME, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                // A user name is required; it shares the missing-username key with GetUserEmail
                // and GetUserInfo.
                if (string.IsNullOrEmpty(userName))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_username");
                }

                if(!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // Same lookup as GetUserEmail; only the Description field is kept here.
                var response = DoB.GetUserInfo(userName);

                // report results
                if(!string.IsNullOrEmpty(saveDescriptionTo)) Extension.SetVariable(saveDescriptionTo, response.Description);
                // Success follows storing the description, so a lookup failure keeps it False.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_user_desc", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetUserInfo
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserInfo(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7BFE327C-04BC-44EB-BE6C-B03A078A0061}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user info", Parameters = P_COMMON_PARAMS
                                 + ",save_result_to"
                                 + "," + P_USER_NAME, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserInfo(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // Names the variable that will point to the data variable; see the write order below.
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            string userName = Extension.GetParamResolved(P_USER_NAME, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // A user name is required before connecting.
                if (string.IsNullOrEmpty(userName))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_username");
                }

                if(!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // GetUser returns the whole user record, which is stored as it is.
                var response = DoB.GetUser(userName);

                // save result to variable
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo + "_", response);
                // The data variable "<name>_" is written before the named variable is pointed at
                // it. Example: save_result_to "info" gives "info_" = response and then "info" =
                // "info_".
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, saveResultTo + "_");
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetUserInfoMultiple
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserInfoMultiple(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C8634ABE-6275-4B6C-A92A-C6655090918F}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user info, multiple", Parameters = P_COMMON_PARAMS
                                 + ",save_result_to"
                                 + "," + P_USER_NAME, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserInfoMultiple(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // Target for the same two-variable scheme as GetUserInfo.
            string saveMultipleResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            // user_name serves as the query text. Unlike the single lookups it is not required, so
            // an empty query is sent as it is.
            string query = Extension.GetParamResolved(P_USER_NAME, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before the search.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                if(!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // "name" selects the field the query is matched against; GetUserByEmail uses
                // "email" instead.
                var response = DoB.GetUsers(query, "name");

                // save result to variable
                if (!string.IsNullOrEmpty(saveMultipleResultTo)) Extension.SetVariable(saveMultipleResultTo + "_", response);
                // Data first, then the pointer: "<name>_" receives the response and the named
                // variable receives "<name>_".
                if (!string.IsNullOrEmpty(saveMultipleResultTo)) Extension.SetVariable(saveMultipleResultTo, saveMultipleResultTo + "_");
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetGroupInfo
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetGroupInfo(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{34D3A94A-C050-4B19-9598-ABC634249EA6}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get group info", Parameters = P_COMMON_PARAMS
                                 + ",save_result_to"
                                 + ",group_name", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetGroupInfo(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            // group_name is used as resolved, without trimming.
            string groupName = Extension.GetParamResolved("group_name", actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                // This message is plain text rather than an i18n key, so SetError empties the
                // error-code variable.
                if (string.IsNullOrEmpty(groupName))
                {
                    throw new Exception("Missing group name");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // The group record is stored through the same two-variable scheme as the user
                // lookups.
                var response = DoB.GetGroup(groupName);

                // save result to variable
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo + "_", response);
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, saveResultTo + "_");
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                // The subject is plain text, so it is shown without localization and the finding
                // gets it unwrapped.
                SetError(activity, implementationIndex, e, "Error getting Group info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetUserByEmail
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserByEmail(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{910396E1-34B0-4DD9-ABDB-2C7BF2BEECCB}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get user(s) by email", Parameters = P_COMMON_PARAMS
                                 + ",email"
                                 + ",save_result_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserByEmail(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            // The email is trimmed, so one made only of spaces counts as missing.
            string email = Extension.GetParamResolved("email", actionParams, modParams, false, "").Trim();
            
            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                // An empty email fails with an i18n key before connecting.
                if (string.IsNullOrEmpty(email))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_missing_email");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // Searches users on the "email" field; one address may match several users.
                var response = DoB.GetUsers(email, "email");

                XmlDocument xres = new XmlDocument();
                // LoadXml throws XmlException on malformed content, so a response that is not XML
                // is reported as an error before any variable is written. The raw string, not the
                // parsed document, is what gets stored.
                xres.LoadXml(response);

                // save result to variable
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo + "_", response);
                // The pointer variable is set after the data variable, as in the other lookups.
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, saveResultTo + "_");
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
   }
}
