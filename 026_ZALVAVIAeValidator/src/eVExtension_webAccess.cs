using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Zalvavia.SubmissionValidationServices.API.Client.v4;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Exposes multiple common methods useful when interacting with custom forms
    /// </summary>
    public class eVExtension_webAccess
    {
        [Import]
        CompositionContainer _myCC;

        [Import]
        IProfileData _profileData;

        [Import]
        IWorkflowRuntimeData _runtimeData;

        [Import]
        ILicenseData _licenseData;

        private ZALVAVIA.Automator.Globals.Extension Extension;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<eVExtension_webAccess>());

        private const string CATEGORY = "Internal";

        private const string SUBJECT = "webAccess";

        private static ILog Logger
        {
            get => LoggerLazy.Value; 
        }

        /// <summary>
        /// Initializes the Extension class for subsequent calls by setting the profile and runtime data.
        /// </summary>
        /// <param name="context">Context in XML format.</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            // if the combined sequence folders exist, clear them
            if (ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined != null)
                ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined.Clear();
            // build anew
            Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
        }



        /// <summary>
        /// Captures filled up Fields/Value in Custom Form
        /// </summary>
        /// <param name="activity">IWorkflowActivity automatically populated</param>
        /// <param name="modParams">Parameters defined for this activity</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{485E982C-622F-499D-A8F5-393A97A65B7A}", Category = CATEGORY, Subject = SUBJECT, Check = "Custom Form", Parameters = LocalDef.PARAM_FORM_JSON + "," + LocalDef.PARAM_SESSION_ID + "," + LocalDef.PARAM_SEPARATOR + "," + LocalDef.DEFAULT_PARAMS, LicKey = "General")]
        public void CustomForm(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // get actionParams index
            var currentActionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Parameters are read from the implementation picked by the resolved index, so every
            // later lookup and HandleError must use this same index.
            var activityParams = activity.Implementations[currentActionParamsIndex].ActionParameters;
            // get params
            string pSessionID = Extension.GetParamResolved(LocalDef.PARAM_SESSION_ID, activityParams, modParams, false, "");
            // An unset separator falls back to a comma, so a multi-value field such as "a","b" is
            // stored as "a,b".
            string pSeparator = Extension.GetParamResolved(LocalDef.PARAM_SEPARATOR, activityParams, modParams, false, ",");
            // Trimmed so a name made only of spaces counts as unset and no success variable is
            // written.
            string pSaveSuccessTo = Extension.GetParamResolved(LocalDef.PARAM_SAVE_SUCCESS_TO, activityParams, modParams, false, "").Trim();
            // Any text that does not parse as true leaves error reporting off, since the fallback
            // is "false".
            bool pReportError = Misc.BoolFromString(Extension.GetParamResolved(LocalDef.PARAM_REPORT_ERROR, activityParams, modParams, false, "false"));
            string pSaveFailTo = Extension.GetParamResolved(LocalDef.PARAM_SAVE_ERROR_TO, activityParams, modParams, false, "").Trim();

            // if session ID not defined by user, try to get it from eV variable (r_session_id)
            if (string.IsNullOrEmpty(pSessionID))
            {
                // Used when no session_id parameter is set; it holds the session of the current
                // run.
                pSessionID = Extension.GetVariable<string>(LocalDef.R_SESSION_ID, string.Empty);
            }

            // if save to success var is defined, write false to it
            if (!string.IsNullOrEmpty(pSaveSuccessTo))
            {
                // Writing "false" first means the variable reads false on every path that does not
                // reach the end, including the early return and the catch.
                Extension.SetVariable(pSaveSuccessTo, "false");
            }

            try
            {
                // if session ID is still not defined end it
                if (string.IsNullOrEmpty(pSessionID))
                {
                    // A missing session ends the step quietly: the success variable stays "false",
                    // but HandleError is not called and nothing is reported.
                    return;
                }

                ISubmissionValidationServicesClient _ValidationNode = FoundationClientHelper.Get<ISubmissionValidationServicesClient>(_profileData);
                // The form values are looked up by session and by this activity's GUID, so each
                // activity gets back its own form.
                var customFormData = _ValidationNode.Sessions_GetNodeSettings(pSessionID, activity.GUID).ControlDictionary;
                // add error if nothing found
                if (customFormData == null || customFormData.Count < 1)
                {
                    // Thrown so that an empty or missing form goes through the same HandleError
                    // path as a failed service call.
                    throw new Exception(I18N.L10NEx(LocalDef.I18N_TXT_RPT_WEB_ACCESS_ERROR_MISSING_CUSTOM_FORM_VALUES, "No values found for this form"));
                }
                // loop over results and save in variables
                foreach (var kvp in customFormData)
                {
                    // Each form field name is used directly as a variable name, so a field can
                    // overwrite an existing variable of the same name.
                    Extension.SetVariable(kvp.Key, string.Join(pSeparator, kvp.Value));
                }
                // if success var is defined, write true to it
                if (!string.IsNullOrEmpty(pSaveSuccessTo))
                {
                    Extension.SetVariable(pSaveSuccessTo, "true");
                }
            }
            catch (Exception ex)
            {
                // Reporting and writing the failure variable are left to HandleError, controlled
                // by pReportError and pSaveFailTo.
                Extension.HandleError(activity, currentActionParamsIndex, pSaveSuccessTo, pSaveFailTo, pReportError, I18N.AddWrapperWithDefault(LocalDef.I18N_TXT_RPT_WEB_ACCESS_ERROR_GETTING_CUSTOM_FORM_VALUES, "Could not get custom form values:"), ex);
            }

        }
    }
}
