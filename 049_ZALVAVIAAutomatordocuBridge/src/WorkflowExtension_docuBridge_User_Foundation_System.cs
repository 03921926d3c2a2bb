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
        /// GetBaseUrl
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetBaseUrl(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{64009D64-2E8A-4395-8DA2-54B4D7F896A7}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_SYSTEM, Check = "Get base URL", Parameters = P_COMMON_PARAMS_AS_SERVICE
                         + "," + P_SAVE_RESULT_TO, CommonParams = P_COMMON_PARAMS_AS_SERVICE, LicKey = LICKEY)]
        public void GetBaseUrl(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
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

            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, false);
            
            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Without user auto-detection an empty user stays empty in the connection key.
                DoB = Connect(actionParams, modParams, false); // do not try to connect as user as no foundation connection with user credentials can exist
                
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, DoB.GetWebBaseUrl().ToString());
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_foundation_error_getting_web_base_url", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
        
        /// <summary>
        /// GetAuthHeader
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetAuthHeader(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E8503B45-01A2-48E1-ABDD-30306E08DDAB}", Category = CATEGORY_FOUNDATION, Subject = SUBJECT_SYSTEM, Check = "Get Authentication Header", Parameters = P_COMMON_PARAMS
                                 + "," + P_SAVE_RESULT_TO, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetAuthHeader(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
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

            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(actionParams, modParams, false); // do not try to connect as user as no foundation connection with user credentials can exist

                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, DoB.GetAuthHeader());
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, true);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_foundation_error_getting_auth_header", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
   }
}
