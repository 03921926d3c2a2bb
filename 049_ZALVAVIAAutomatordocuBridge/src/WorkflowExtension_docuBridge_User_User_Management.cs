/*
 * Reads a user's UI settings by id and name and stores them through the two-variable scheme. It
 * connects with autoDetectUser false, so an empty user parameter stays empty instead of being
 * filled from workflow variables. Success is written with the bool overload of SetVariable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// GetUserUiSettings
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetUserUiSettings(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6F09E1D8-B368-467B-8472-0AB563B45EFA}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_USER_MANAGEMENT, Check = "Get User UI Settings", Parameters = P_COMMON_PARAMS
                                 + "," + P_SAVE_RESULT_TO
                                 + "," + P_USER_NAME
                                 + "," + P_USER_ID, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetUserUiSettings(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, string.Empty).Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, string.Empty).Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, string.Empty).Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, string.Empty);

            // Both user_id and user_name are passed on untrimmed and unvalidated; either may be
            // empty.
            string targetId = Extension.GetParamResolved(P_USER_ID, actionParams, modParams, false, string.Empty);
            string targetName = Extension.GetParamResolved(P_USER_NAME, actionParams, modParams, false, string.Empty);
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, string.Empty).Trim();

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", string.Empty));

                // autoDetectUser false: an empty connection user is not replaced from
                // p_docubridge_user or r_user_name.
                DoB = Connect(actionParams, modParams, false);

                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Unlike most actions in these files, the pointer variable is written first
                    // and "<name>_" receives the fetched settings afterwards.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", DoB.GetUserUiSettings(targetId, targetName));
                }
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_foundation_error_getting_user_ui_settings", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
