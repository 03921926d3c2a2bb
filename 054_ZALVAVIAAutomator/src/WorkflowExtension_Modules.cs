/*
 * Provides a MEF-exported workflow extension that runs an external automator module as one
 * workflow action. Initialize has to run first, because it builds the Extension helper from the
 * imported profile and runtime data, and InvokeModule uses that helper. InvokeModule resolves its
 * parameters, finds the module file, and copies every p_mi_ parameter into a workflow variable. It
 * then runs the module through the engine listener and copies every p_mo_ result into the variable
 * named by that parameter's value. Any exception goes to Extension.HandleError together with the
 * save-to and report-error settings.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using ZALVAVIA.Automator.Globals;
using System.IO;


namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_Modules
    {
        /// <summary>
        /// Lazy delays creating the logger until Logger is first read, and the logger is created
        /// once for the type.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<WorkflowExtension_Modules>());
        private static ILog Logger { get { return (LoggerLazy.Value); } }

        /// <summary>
        /// MEF fills these fields with [Import] when the part is composed. Before that they are
        /// null.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        #region constants
        // Extension header descriptors
        //
        private const string CATEGORY = "Internal";
        /// <summary>
        /// Used as the Subject of the exported InvokeModule action.
        /// </summary>
        private const string MODULES =                                                          @"Automator Modules";

        // Common names for in/out parameters names
        //
        public const string P_SAVE_SUCCESS_TO                                                   = @"save_success_to";

        // General module parameters
        //
        public const string P_AUTOMATOR_MODULE                                                  = @"#automator_module";
        public const string P_SAVE_ERROR_TO                                                     = @"save_error_to";
        public const string P_REPORT_ERROR                                                      = @"report_error";

        #endregion

        #region Extension
        /// <summary>
        /// Stays null until Initialize runs. InvokeModule dereferences it right away.
        /// </summary>
        private Globals.Extension Extension;

        /// <summary>
        /// Exported with an empty Id, Subject, Check and Parameters, so it sits apart from the
        /// actions it prepares.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id                         = @"",
                                 Category                   = CATEGORY,
                                 Subject                    = @"",
                                 Check                      = @"",
                                 Parameters                 = @"",
                                 LicKey                     = @"General")]
        public void Initialize(string context = null)
        {
            Extension = new Globals.Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id                         = @"{7FE5C1FD-C590-4048-BBF2-B03C4F169A83}",
                                 Category                   = CATEGORY,
                                 Subject                    = MODULES,
                                 Check                      = @"Invoke Module",
                                 Parameters                 = P_AUTOMATOR_MODULE + "," +
                                                              P_SAVE_ERROR_TO + "," +
                                                              P_REPORT_ERROR + "," +
                                                              P_SAVE_SUCCESS_TO,
                                                              LicKey = "General")]

        public void InvokeModule(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Finds which of the activity's implementations belongs to this call. Its
            // ActionParameters supply every p_mi_ and p_mo_ entry read below.
            int indexImplementationInvokeModule = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexImplementationInvokeModule].ActionParameters;

            // General basic parameters. Other parameters depends on the checks performed.
            //
            string  par_automator_module_content            = Extension.GetParamResolved(P_AUTOMATOR_MODULE, actionParams, modParams, false, string.Empty);
            string  par_save_success_to                     = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, string.Empty);
            string  par_save_error_to                       = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, string.Empty);
            bool    par_report_error                        = Globals.Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            // Read even though it is not listed in the exported Parameters. When it is absent it
            // defaults to false.
            bool    par_is_loop_context                     = Globals.Misc.BoolFromString(Extension.GetParamResolved("is_loop_context", actionParams, modParams, false, "false"));

            try
            {
                // A name that does not exist as given and is not rooted is resolved against the
                // profile folder. For example, mod.xml with profile profiles/a.prf becomes
                // profiles/AutomatorModules/mod.xml.
                if (!File.Exists(par_automator_module_content) && !Path.IsPathRooted(par_automator_module_content))
                {
                    par_automator_module_content = Path.Combine(Path.GetDirectoryName(_profileData.FullName), "AutomatorModules", par_automator_module_content); 
                }

                // A missing file is thrown here so it takes the same HandleError path as any other
                // failure.
                if (!File.Exists (par_automator_module_content))
                        throw new FileNotFoundException();

                // Add the process params
                //
                foreach (KeyValuePair<string, ActionParam> param in actionParams)
                {
                    // The variable keeps the full key, prefix included, and is set before
                    // RunModule so the module can read it.
                    if (param.Key.StartsWith("p_mi_"))
                    {
                        var var_var_value = Extension.GetParamResolved(param.Key, actionParams, modParams, false, string.Empty);
                        Extension.SetVariable(param.Key, var_var_value);
                    }
                }

                // Prepare the variables names to go out
                //
                Dictionary<string, string> varsToBeSetAfter = new Dictionary<string, string>();
                foreach (KeyValuePair<string, ActionParam> param in actionParams)
                {
                    if (param.Key.StartsWith("p_mo_"))
                    {
                        // This keeps the raw parameter value, not the resolved one, as the name of
                        // the destination variable. Keys come from a dictionary, so Add cannot see
                        // a duplicate.
                        varsToBeSetAfter.Add(param.Key, param.Value.Value.ToString());
                    }
                }

                // Invoke the module from the listener
                //
                var engineListener = Extension.GetEngineListener(null);
                // Holds the calling activity's GUID only while the module runs. If RunModule
                // throws, control goes to the catch and the clearing step below does not run.
                _runtimeData.Set("r_module_context_activity", activity.GUID);
                engineListener.RunModule(par_automator_module_content, par_is_loop_context);
                _runtimeData.Set("r_module_context_activity", "");

                // Move the variables out from this extension
                //
                foreach (KeyValuePair<string, string> pairToBeSet in varsToBeSetAfter)
                {
                    // Reads the variable named like the p_mo_ key, which the module may have set.
                    // For example, p_mo_total with value "sum" copies p_mo_total into sum.
                    object new_value = Extension.GetVariable<object>(pairToBeSet.Key);
                    Extension.SetVariable(pairToBeSet.Value.ToString(), new_value);
                }

                // Reached only when every earlier step succeeded, so the flag is set only on a
                // full run.
                if (!String.IsNullOrWhiteSpace(par_save_success_to))
                        Extension.SetVariable(par_save_success_to, true);
            }
            catch (Exception e)
            {
                // Receives the same implementation index and save-to settings, so the error is
                // recorded against this action.
                Extension.HandleError(activity,
                                      indexImplementationInvokeModule, 
                                      par_save_success_to,
                                      par_save_error_to,
                                      par_report_error,
                                      string.Empty,
                                      e);
            }
        }
        #endregion

        #region debug
        /// <summary>
        /// Static, so every instance shares one field. It starts as null.
        /// </summary>
        public static CompositionContainer _debugCC = null;
        #endregion

    }
}
