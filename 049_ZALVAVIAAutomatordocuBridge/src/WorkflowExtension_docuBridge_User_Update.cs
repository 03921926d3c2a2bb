/*
 * Triggers an attribute update for one object and stores the server's result as the success value.
 * After the usual parameter resolution and reset, the object id is required, and the connection is
 * made with user auto-detection. The result of DoB.UpdateAttributes is then written through
 * ToString.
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
        /// UpdateAttributes
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>UpdateAttributes(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C7ABB5CE-90D4-4687-9201-5CF4D61BC44A}", Category = CATEGORY, Subject = "CMS", Check = "Update Attributes", Parameters = P_COMMON_PARAMS
                         + ",object_id", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void UpdateAttributes(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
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
            string objectId = Extension.GetParamResolved("object_id", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // The object id is required; its message is plain text, so the code variable is
                // cleared.
                if (string.IsNullOrEmpty(objectId)) throw new Exception("Missing object id");

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(actionParams, modParams);

                var result = DoB.UpdateAttributes(objectId);

                // Success receives result.ToString(); for a bool result that is "True" or "False",
                // so a false result leaves False without an error.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, result.ToString());
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error updating attributes", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

    }
}
