/*
 * Sets classic permissions for a list of users on a list of objects. The action validates the user
 * ids and the permission as numbers, requires object ids, connects into DoB and sends everything
 * in one SetClassicUserPermission call. It sets success True afterwards, and any failure goes to
 * SetError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// SetPermission
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>SetPermission(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{50A29B7E-6C2D-4712-BAB8-26F009BA7167}", Category = CATEGORY, Subject = "Other", Check = "Set Permission", Parameters = P_COMMON_PARAMS
                         + ",dvo_ids"
                         + ",user_ids"
                         + ",permission"
                         + ",clear_existing"
                         + ",user_id_type", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void SetPermission(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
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

            string dvoIds = Extension.GetParamResolved("dvo_ids", actionParams, modParams, false, "").Trim();
            string userIds = Extension.GetParamResolved("user_ids", actionParams, modParams, false, "").Trim();
            string permission = Extension.GetParamResolved("permission", actionParams, modParams, false, "").Trim();
            // user_id_type decides how ids are handled. An empty value or "user" requires at least
            // one id, while "public" or "world" may have none, and then id 0 is sent.
            string idType = Extension.GetParamResolved("user_id_type", actionParams, modParams, false, "").Trim();
            bool clearPerms = Misc.BoolFromString(Extension.GetParamResolved("clear_existing", actionParams, modParams, false, "false"));

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            #region business logic

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                var userIdList = new List<int>();

                //Looking for users which need special permission. Adding userid's to the list.
                foreach (var s in userIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each comma-separated id must be numeric. The first bad one throws the key
                    // followed by that text, so the code variable gets the combined string, e.g.
                    // "... 12a".
                    if (Misc.IsNumeric(s))
                    {
                        userIdList.Add(int.Parse(s));
                    }
                    else
                    {
                        throw new Exception("i18n_txt_rpt_docubridge_error_userid_not_numeric " + s);
                    }
                }
                // Object ids are required regardless of the id type.
                if (string.IsNullOrEmpty(dvoIds)) throw new Exception("i18n_txt_rpt_docubridge_error_missing_dvoid");
                if (idType.Equals("user", StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(idType))
                {
                    if (userIdList.Count == 0) throw new Exception("i18n_txt_rpt_docubridge_error_missing_userid");
                }

                int tempPermInt;
                // The permission must parse as an int; it is parsed again with int.Parse for the
                // call below.
                if (!int.TryParse(permission, out tempPermInt))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_permission_not_numeric");
                }

                // Connects with user auto-detection, only after all inputs have been validated.
                DoB = Connect(actionParams, modParams);

                if (idType.Equals("public", StringComparison.InvariantCultureIgnoreCase) || idType.Equals("world", StringComparison.InvariantCultureIgnoreCase))
                {
                    // type public, no users specified
                    if (userIdList.Count == 0) userIdList.Add(0);
                }

                // Object ids are split on commas with empty parts removed. The id type and the
                // clear_existing flag are forwarded unchanged.
                DoB.SetClassicUserPermission(dvoIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), userIdList.ToArray(), int.Parse(permission), idType, clearPerms);

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error setting permission", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic
        }
    }
}
