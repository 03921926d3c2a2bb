/*
 * Compares an actual version string with an expected one under a named relation and stores the
 * boolean outcome in a workflow variable. MEF fills the [Import] fields, and Initialize must run
 * before CheckVersion to build the Extension helper it uses. Both strings are checked against a
 * regex before System.Version parses them. An invalid version or an unknown relation goes to
 * HandleError and ends the call before the success or result variable is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Text.RegularExpressions;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
	public class WorkflowExtension_Internal_Versioning
	{
#pragma warning disable 0649
		// ReSharper disable once UnusedAutoPropertyAccessor.Global
		[Import]
		// ReSharper disable once UnassignedReadonlyField
		private CompositionContainer _myCC;
		// ReSharper disable once UnassignedReadonlyField
		[Import]
		// ReSharper disable once UnusedAutoPropertyAccessor.Local
		private IProfileData _profileData;
		// ReSharper disable once UnassignedReadonlyField
		// ReSharper disable once UnusedAutoPropertyAccessor.Local
		[Import]
		private IWorkflowRuntimeData _runtimeData;
		// ReSharper disable once UnassignedReadonlyField
		// ReSharper disable once UnusedAutoPropertyAccessor.Local
		[Import]
		private ILicenseData _licenseData;
#pragma warning restore 0649

		public static CompositionContainer _debugCC = null;
		
		/// <summary>
		/// Null until Initialize runs; CheckVersion calls it on its first line.
		/// </summary>
		private Extension Extension;

		private const string CATEGORY = "Internal";
		private const string VERSIONING = "Versioning";

		public const string P_EXPECTED_VERSION = "expected_version";
		public const string P_ACTUAL_VERSION = "actual_version";
		public const string P_SAVE_SUCCESS_TO = "save_success_to";
		public const string P_SAVE_RESULT_TO = "save_result_to";
		public const string P_SAVE_ERROR_TO = "save_error_to";
		public const string P_REPORT_ERROR = "report_error";
		public const string P_RELATION = "relation";

		[Export(Constants.METHODEXPORT)]
		[WorkflowExtensionExport(Id = "",
			Category = CATEGORY,
			Subject = "",
			Check = "",
			Parameters = "",
			LicKey = "General")]
		public void Initialize(string context = null)
		{
			Extension = new Extension(
				_profileData,
				_runtimeData);
		}

		// ReSharper disable once IdentifierTypo
		private static readonly Regex VersionStringRegex = new Regex("^[0-9]+\\.[0-9]+(\\.[0-9]+){0,2}$");
		[Export(Constants.METHODEXPORT)]
		[WorkflowExtensionExport(Id = "{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}",
			Category = CATEGORY,
			Subject = VERSIONING,
			Check = "Compare version",
			Parameters = P_EXPECTED_VERSION + "," +
			             P_ACTUAL_VERSION + "," +
			             P_SAVE_SUCCESS_TO + "," +
			             P_SAVE_ERROR_TO + "," +
			             P_REPORT_ERROR + "," +
			             P_RELATION + "," +
			             P_SAVE_RESULT_TO,
			LicKey = WFGlobals.LIC_KEY_GENERAL)]
		public void CheckVersion(
			IWorkflowActivity activity,
			Dictionary<string,ActionParam> modParams)
		{
			int implIndex = Extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> ap = activity.Implementations[implIndex].ActionParameters;

			string expectedVersion = Extension.GetParamResolved(P_EXPECTED_VERSION, ap, modParams, false);
			string actualVersion = Extension.GetParamResolved(P_ACTUAL_VERSION, ap, modParams, false);

			string successTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ap, modParams, false);
			string resultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ap, modParams, false);
			string errorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ap, modParams, false);

			bool report = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ap, modParams, false, "false"));
			// No fallback is given, so a missing relation reaches the switch as whatever
			// GetParamResolved returns. Anything other than the six codes below, including null,
			// takes the default error branch.
			string relation = Extension.GetParamResolved(P_RELATION, ap, modParams, false);

			if (expectedVersion == null || !VersionStringRegex.IsMatch(expectedVersion))
			{
				Extension.HandleError(
					activity,
					implIndex,
					successTo, 
					errorTo, 
					report, 
					I18N.AddWrapperWithDefault(LocalDef.I18N_TXT_RPT_INTERNAL_IS_NO_VERSION_STRING, "\"{0}\" is no valid version string", expectedVersion));
				return;
			}

			if (actualVersion == null || !VersionStringRegex.IsMatch(actualVersion))
			{
				Extension.HandleError(
					activity, 
					implIndex,
					successTo, 
					errorTo, 
					report, 
					I18N.AddWrapperWithDefault(LocalDef.I18N_TXT_RPT_INTERNAL_IS_NO_VERSION_STRING, "\"{0}\" is no valid version string", actualVersion));
				return;
			}

			// Version marks missing components as -1, so "1.2" compares less than "1.2.0" and is
			// not equal to it; "eq" between those two is false.
			var v1 = new Version(expectedVersion);
			var v2 = new Version(actualVersion);
			
			bool result;
			// Each relation reads actual (v2) against expected (v1): "ge" is true when actual >=
			// expected. For expected "1.2" and actual "1.10", minor 10 > 2, so "ge" and "gt" are
			// true, unlike a plain string comparison.
			switch (relation)
			{
				case "ne":
					result = !v2.Equals(v1);
					break;
				case "eq":
					result = v2.Equals(v1);
					break;
				case "le":
					result = v2.CompareTo(v1) <= 0;
					break;
				case "lt":
					result = v2.CompareTo(v1) < 0;
					break;
				case "ge":
					result = v2.CompareTo(v1) >= 0;
					break;
				case "gt":
					result = v2.CompareTo(v1) > 0;
					break;
				// Returns before any variable is written, so the result variable is left untouched
				// for an unknown relation.
				default:
					Extension.HandleError(
						activity, 
						implIndex,
						successTo, 
						errorTo, 
						report, 
						I18N.AddWrapperWithDefault(LocalDef.I18N_TXT_RPT_INTERNAL_IS_NO_RELATION, "\"{0}\" is no valid relation", relation));
					return;
			}

			// Reached only when both versions parsed and the relation was known, so success is
			// written only after a completed comparison.
			if (!string.IsNullOrWhiteSpace(successTo))
				Extension.SetVariable(successTo, true);
			if (!string.IsNullOrWhiteSpace(resultTo))
				Extension.SetVariable(resultTo, result);
		}
	}
}
