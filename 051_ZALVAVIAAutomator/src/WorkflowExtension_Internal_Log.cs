/*
 * Exposes two workflow actions through MEF exports: one writes resolved text to the logger at
 * error or info level, and one switches logging on or off, can point it at a new file, and can
 * delete the log file. Initialize must run before either action, because it builds the Extension
 * helper from the imported profile and runtime data. Both actions read their parameters from the
 * activity implementation that Extension.GetActionParamsIndex selects. Test activities resolve
 * parameters and then return without side effects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.Automator
{
	public class WorkflowExtension_Internal_Log
    {
        /// <summary>
        /// The logger is created on first use rather than at type load.
        /// </summary>
        static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Internal_Log>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// These fields are filled by MEF composition; Initialize passes _profileData and
        /// _runtimeData into Extension.
        /// </summary>
        [Import()]
		private CompositionContainer _myCC;
		[Import()]
		private IProfileData _profileData;
		[Import()]
		private IWorkflowRuntimeData _runtimeData;
		[Import()]
		private ILicenseData _licenseData;
		#region "Base Variables"
		private const string P_PATH = "path";
		private const string P_FILE = "file";
		private const string P_FILTER = "filter";
		private const string P_CHECK_MODE = "check_mode";
		private const string P_CHECK_TYPE = "check_type";
		private const string P_SYNTAX = "syntax";
		private const string CATEGORY = "Internal";
		private const string FLOW_CONTROL = "Flow Control";
		private const string REPORTING = "Log Output";
		private const string JOB_CONTROL = "Job Control";
		private const string PROFILE_VERIFY = "Profile Verification";
		public static CompositionContainer _debugCC = null;
		/// <summary>
		/// Stays null until Initialize runs, and both actions dereference it.
		/// </summary>
		private ZALVAVIA.Automator.Globals.Extension Extension;

		#endregion
		#region "Initialize"
		[Export("MethodExport"), WorkflowExtensionExportAttribute(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
		public void Initialize(string context = null)
		{
			// IProfileData should be injected by execution engine
			Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
		}
		#endregion
		#region "Log Output"
		[Export("MethodExport"), WorkflowExtensionExportAttribute(Id = "{AEA9B1C5-6EAF-435B-B1CA-9A75D953F6B9}", Category = CATEGORY, Subject = "Log Output", Check = "Log output", Parameters = "text,is_error", LicKey = "General")]
		public void LogOutput(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			// The index chooses which implementation's ActionParameters are read; modParams is
			// also passed to each resolution call.
			int actionParamIndex = Extension.GetActionParamsIndex(activity, modParams);
			var ap = activity.Implementations[actionParamIndex].ActionParameters;
			string text = Extension.GetParamResolved("text", ap, modParams, false, "");
			// is_error defaults to "false", so omitting it logs at info level.
			bool isError = Misc.BoolFromString(Extension.GetParamResolved("is_error", ap, modParams, false, "false"));
			// Parameters are already resolved at this point, but a test run logs nothing.
			if (activity.IsTest == true)
				return;
			if (isError) {
				Logger.Error(text);
			} else {
                Logger.Info(text);
			}
		}
		#endregion
		#region "Manage Log"
		[Export("MethodExport"), WorkflowExtensionExportAttribute(Id = "{618C03DA-3B60-4E22-89A9-5101ED8EC44B}", Category = CATEGORY, Subject = "Log Output", Check = "Manage Log", Parameters = "delete_log_file,new_log_file,enable_log", LicKey = "General")]
        public void ManageLog(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int actionParamIndex = Extension.GetActionParamsIndex(activity, modParams);
			var ap = activity.Implementations[actionParamIndex].ActionParameters;
			bool deletelog = Misc.BoolFromString(Extension.GetParamResolved("delete_log_file", ap, modParams, false, "false"));
			// enable_log defaults to "false", so omitting it passes false to Logg.Initialize and
			// disables logging.
			bool enableLog = Misc.BoolFromString(Extension.GetParamResolved("enable_log", ap, modParams, false, "false"));
			// The default here is an empty string, so when the parameter is not given the
			// branch below keeps the current log file.
			string newLog = Extension.GetParamResolved("new_log_file", ap, modParams, false, "");
			if (activity.IsTest == true)
				return;
			// The variable holds the bool's string form and is set before Logg is reinitialized.
			Extension.SetVariable("r_log_enabled", enableLog.ToString());
			if (!String.IsNullOrEmpty(newLog)) {
                // Logging is reinitialized on the new path, carrying over the current debug flag,
                // level and split size.
                Logg.Initialize(newLog, 
                                enableLog, 
                                Logg.IsLogDebug, 
                                null, 
                                Logg.LogLevel, 
                                Logg.LogSplitSize, 
                        forceSingleLogFile: false);
				Extension.SetVariable("r_log_separation_enabled", false);
				Extension.SetVariable("r_log_file", newLog);
				// ActualLogFile is read after Initialize, so it reflects the reinitialized logger.
				Extension.SetVariable("r_log_file_actual", Logg.ActualLogFile);
			} else {
				// Without a new path, Logg is reinitialized on its current file, so mainly the
				// enable flag changes.
				Logg.Initialize(Logg.LogFile, enableLog, Logg.IsLogDebug, null, Logg.LogLevel, Logg.LogSplitSize, null);
			}
			// Deletion runs after reinitialization; a failure is only logged, so the action still
			// completes.
			if (deletelog == true) {
				try {
                    Logg.DeleteLogFile();
				} catch (Exception ex) {
					Logger.Error("Could not delete log file", ex);
				}
			}
		}
		#endregion
	}
}
