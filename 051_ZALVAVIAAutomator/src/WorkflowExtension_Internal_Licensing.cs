/*
 * Reads the values from the imported license data and writes them, as one XML document, into
 * workflow variables. MEF fills the [Import] fields on composition. Initialize must run before
 * GetLicenseDetails, because it builds the Extension helper from the imported profile and runtime
 * data, and GetLicenseDetails relies on that helper for parameters, variables and error handling.
 * Entries whose key starts with "lickey_secured" are left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Trinet.Core.IO.Ntfs;

namespace ZALVAVIA.Automator
{
	public class WorkflowExtension_Internal_Licensing
	{
		/// <summary>
		/// The logger is created on first use, not when the type loads.
		/// </summary>
		private static readonly Lazy<ILog> LoggerLazy = 
			new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Internal_Licensing>);
		private static ILog Logger => LoggerLazy.Value;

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
		/// Null until Initialize runs; every call on it in GetLicenseDetails depends on that order.
		/// </summary>
		private Extension Extension;

		private const string CATEGORY = "Internal";
		private const string LICENSING = "Licensing";

		public const string P_SAVE_SUCCESS_TO = "save_success_to";
		public const string P_SAVE_RESULT_TO = "save_result_to";
		public const string P_SAVE_ERROR_TO = "save_error_to";
		public const string P_REPORT_ERROR = "report_error";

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

		[Export(Constants.METHODEXPORT)]
		[WorkflowExtensionExport(Id = "{C5FE37A7-6EC1-4F17-A8F0-3E86CAF3CA6F}",
			Category = CATEGORY,
			Subject = LICENSING,
			Check = "Get License Details",
			Parameters = P_SAVE_SUCCESS_TO + "," +
			             P_SAVE_ERROR_TO + "," +
			             P_REPORT_ERROR + "," +
			             P_SAVE_RESULT_TO,
			LicKey = WFGlobals.LIC_KEY_GENERAL)]
		public void GetLicenseDetails(
			IWorkflowActivity activity, 
			Dictionary<string,ActionParam> modParams)
		{
			// Picks the implementation of the activity that applies; that implementation's
			// ActionParameters are then read together with modParams for each named parameter.
			int implIndex = Extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> ap = activity.Implementations[implIndex].ActionParameters;

			string successVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ap, modParams, false);
			string resultVar = Extension.GetParamResolved(P_SAVE_RESULT_TO, ap, modParams, false);
			string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, ap, modParams, false);
			// The fifth argument "false" is the fallback for report_error, so errors are not
			// reported unless the parameter asks for it.
			bool report = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ap, modParams, false, "false"));

			// Success is set before any work begins; on failure, successVar is handed to
			// HandleError as well.
			if (!string.IsNullOrWhiteSpace(successVar))
				Extension.SetVariable(successVar, true);

			try
			{
				System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
				var xRoot = xDoc.CreateElement("license");
				xDoc.AppendChild(xRoot);

				foreach (System.Collections.DictionaryEntry de in _licenseData.GetLicenseValues())
				{
					// A key or value that is not a string throws InvalidCastException inside this
					// block. The exception is logged and only that entry is dropped, so one bad
					// entry does not abort the document.
					try
					{
						// Entries with this key prefix are skipped, so they never reach the XML or
						// the result variable.
						if (((string)de.Key).StartsWith("lickey_secured"))
							continue;

						xRoot.AppendChild(
							XmlHelper.Child(
								xDoc, 
								"setting", 
								(string)de.Value, 
								XmlHelper.Attr(xDoc, "key", (string)de.Key)));
					}
					catch (Exception e)
					{
						Logger.Error(e);
					}
				}

				if (!string.IsNullOrWhiteSpace(resultVar))
				{
					// The result variable holds the name of a second variable, not the XML itself.
					// For resultVar "lic", "lic" is set to "lic_" and "lic_" to the document's
					// OuterXml, e.g. "<license>...</license>".
					Extension.SetVariable(resultVar, resultVar + "_");
					Extension.SetVariable(resultVar + "_", xDoc.OuterXml);
				}
			}
			catch (Exception e)
			{
				// Reached only when building the document or setting a variable throws; per-entry
				// failures are handled inside the loop.
				Extension.HandleError(
					activity, 
					implIndex,
					successVar,
					errorVar, 
					report, 
					"Error getting license details", 
					e);
			}
		}
	}
}
