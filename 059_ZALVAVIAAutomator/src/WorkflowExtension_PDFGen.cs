/*
 * Provides a workflow action, exported through MEF attributes, that renders a PDF from an XSL-FO
 * file. MEF fills in the imported profile, runtime and license data. Initialize must run before
 * the render action, because it builds the Extension helper that the action uses to resolve
 * parameters, read and set workflow variables, and handle errors. The action takes its PDF helper
 * from the workflow variable "r_pdf_helper" and can write a "true"/"false" outcome into a named
 * variable.
 */
using Common.Logging;
using Zalvavia.JobManagementServices.Report.Contracts.v1;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;

namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_PDFGen
    {
        #region Fields

        [Import]
        CompositionContainer _myCC = null;

        public static CompositionContainer _debugCC = null;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        Extension Extension;

        const string P_PATH = "path";
        const string P_FILE = "pdf_file";
        const string P_SAVE_RESULT_TO = "save_result_to";

        #endregion

        #region Logger

        /// <summary>
        /// The logger is created on first access rather than when the type loads.
        /// </summary>
        static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDFGen>);
        private static ILog Logger { get { return LoggerLazy.Value; } }

        #endregion

        const string CATEGORY = "PDF (Apache FOP)";
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            // Builds the helper from the imported profile and runtime data, so those imports must
            // already be filled.
            Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F14E4927-EA08-4282-A30A-6EB10E011D0B}", Category = CATEGORY, Subject = "Create PDF", Check = "Render PDF from XSL-FO", Parameters = P_FILE + ",xslfo_file,save_success_to,report_error,save_error_to,fop_config_file", LicKey = "General")]
        public void RenderPDFfromXML(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Chooses which implementation of the activity holds the stored parameters; the same
            // index is later passed to HandleError.
            int idx = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> ap = activity.Implementations[idx].ActionParameters;

            // Each value is resolved from the stored parameters and the call-time overrides,
            // falling back to the last argument, here an empty string.
            string pdf_file = Extension.GetParamResolved(P_FILE, ap, modParams, false, "");
            string xslfo_file = Extension.GetParamResolved("xslfo_file", ap, modParams, false, "");
            string fop_config_file = Extension.GetParamResolved("fop_config_file", ap, modParams, false, "");
            string save_success_to = Extension.GetParamResolved("save_success_to", ap, modParams, false, "").Trim();
            // When the parameter is absent, the default "false" is converted, so errors are not
            // reported.
            bool report_error = Misc.BoolFromString(Extension.GetParamResolved("report_error", ap, modParams, false, "false"));
            string save_error_to = Extension.GetParamResolved("save_error_to", ap, modParams, false, "").Trim();

            // In a test run nothing is rendered and no variable is written.
            if (activity.IsTest)
            {
            }
            else
            {
                // Set before rendering, so a render that creates no file leaves the variable at
                // "false".
                if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "false");

                try
                {
                    IPDFHelper pdfHelper = Extension.GetVariable<IPDFHelper>("r_pdf_helper");
                    pdfHelper.CreatePDF(fop_config_file, xslfo_file, pdf_file);

                    // Success is judged only by the output file existing after CreatePDF returns.
                    if (File.Exists(pdf_file))
                    {
                        if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "true");
                    }
                }
                catch (Exception ex)
                {
                    // Receives exceptions from both the helper lookup and the render, along with
                    // the names of the result and error variables.
                    Extension.HandleError(activity, idx, save_success_to, save_error_to, report_error, "Error creating PDF", ex);
                }
            }
        }
    }
}
