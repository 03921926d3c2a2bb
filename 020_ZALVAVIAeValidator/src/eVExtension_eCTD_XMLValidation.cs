/*
 * Validates the XML backbone files that an earlier workflow step found, checking each against an
 * XML schema or a DTD, and reports each problem as a report finding and in workflow variables. The
 * host fills the imported profile and runtime data and then calls Initialize, which builds the
 * Extension helper that ValidateAllBackbones uses for parameters, variables and findings. During
 * validation the callbacks append messages to a shared static list, and that list is drained for
 * each backbone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System.Xml;
using System.IO;

namespace ZALVAVIA.eValidator {
	public class eVExtension_eCTD_XMLValidation {
		/// <summary>
		/// These fields are filled by the composition container when the host imports this part, so
		/// they are only usable after composition.
		/// </summary>
		[Import]
		CompositionContainer _myCC;
		[Import]
		IProfileData _profileData;
		[Import]
		IWorkflowRuntimeData _runtimeData;
		[Import]
		ILicenseData _licenseData;

		Extension Extension;

		const string CATEGORY = "eCTD";
		const string SUBJECT = "Xml Analysis";

		const string P_XML_FILE = "xml_file";
		const string P_PARSE_DTD = "parse_dtd";
		const string P_SAVE_RESULT_TO = "save_result_to";
		const string P_BACKBONES = "backbones";
		const string P_CHECK_MODE = "check_mode";
		const string P_CUSTOM_RELATION = "custom_relation";
		const string P_XPATH = "xpath";

		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "n/a", Parameters = "", LicKey = CATEGORY)]
		public void Initialize(string context = null) {
			// Clears errors left by earlier runs, because the list is static and shared by every
			// instance.
			if (_validationErrors == null) {
				_validationErrors = new List<string>();
			}
			else {
				_validationErrors.Clear();
			}
			Extension = new Extension(_profileData, _runtimeData);
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{C504A5F6-8367-421D-B9F0-3C305D227678}",
			Category = "eCTD", Subject = "Xml Analysis", Check = "Backbones Validation",
			Parameters = "backbones,use_delivered_dtd_or_schema,include_history,hide_errors_from_report,save_success_to," +
							"save_errors_to", LicKey = "eCTD")]
		public void ValidateAllBackbones(Automator.IWorkflowActivity rule, Dictionary<string, ActionParam> modParams) {
			// The index picks the implementation whose action parameters are combined with the
			// passed-in overrides when parameters are resolved.
			int implIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[implIndex].ActionParameters;

			string backbones = Extension.GetParamResolved(P_BACKBONES, actionParameters, modParams, false);
			bool use_delivered_dtd_or_schema = Misc.BoolFromString(Extension.GetParamResolved("use_delivered_dtd_or_schema", actionParameters, modParams, false));
			bool include_history = Misc.BoolFromString(Extension.GetParamResolved("include_history", actionParameters, modParams, false));
			// This flag is true unless the parameter is set to true, and findings are written only
			// while it is true.
			bool hide_errors_from_report = !Misc.BoolFromString(Extension.GetParamResolved("hide_errors_from_report", actionParameters, modParams, false, "false"));

			string save_success_to = Extension.GetParamResolved("save_success_to", actionParameters, modParams, false, "");
			string save_errors_to = Extension.GetParamResolved("save_errors_to", actionParameters, modParams, false, "");
			// Output variables are reset first, so a run that finds no backbones leaves no stale
			// result from an earlier run.
			if (!String.IsNullOrEmpty(save_success_to)) {
				Extension.SetVariable(save_success_to, bool.FalseString);
			}
			if (!String.IsNullOrEmpty(save_errors_to)) {
				Extension.SetVariable(save_errors_to, "");
			}

			Dictionary<string, BackboneDefinition> backboneDefinitions = _profileData.BackboneDefinitions;

			// A null value means no earlier step stored any found backbones, and this is reported
			// as a processing error.
			List<IdentifiedBackbone> backbones_found = Extension.GetVariable("r_backbones_found", (List<IdentifiedBackbone>)null);
			int count = 0;
			if (backbones_found == null) {
				if (hide_errors_from_report) Extension.Finding(rule, implIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, new[] { I18N.AddWrapper("i18n_rpt_no_backbones_found") });
				if (!String.IsNullOrEmpty(save_errors_to)) {
					Extension.SetVariable(save_errors_to, I18N.L10N("i18n_rpt_no_backbones_found"));
				}
			}
			else {
				string save2_errors_to = "";
				foreach (IdentifiedBackbone backbone in backbones_found) {
					rule.ReportProgress(Path.GetFileName(backbone.FileName), count++, backbones_found.Count);
					// An empty backbones parameter selects every backbone. Files with a sequence
					// value are skipped unless include_history is set.
					if ((backbone.Id.Equals(backbones) || backbones.Length == 0) && (include_history || String.IsNullOrEmpty(backbone.Sequence))) {
						// Every selected backbone id must exist in the profile's definitions, or
						// the dictionary lookup throws. A non-empty schema namespace selects
						// schema validation over DTD validation.
						Boolean schemaActive = !String.IsNullOrEmpty(backboneDefinitions[backbone.Id].SchemaNamespace);
						// Cleared per backbone so that callback errors are attributed only to the
						// file being validated.
						_validationErrors.Clear();
						if (schemaActive) {
							string fileSchema = System.IO.Path.Combine(System.IO.Path.Combine(Config.ConfigPath, "DTD"), backboneDefinitions[backbone.Id].DTDorSchemaFile);
							string schemaNamespace = backboneDefinitions[backbone.Id].SchemaNamespace;

							if (use_delivered_dtd_or_schema) {
								XmlDocument xmlDoc = new XmlDocument();
								xmlDoc = XmlHelper.LoadXmlFile(backbone.FileName, DtdProcessing.Parse);
								XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xmlDoc.NameTable);
								XmlHelper.SetNamespaces(xmlnsManager, xmlDoc);
								string schemaLocationAttribute = xmlDoc.DocumentElement.GetAttribute("xsi:schemaLocation");
								// schemaLocation is split at its first space. For example, "ns
								// file.xsd" gives the namespace "ns" and "file.xsd" resolved
								// against the backbone's folder. Without a space, the configured
								// schema is kept.
								if (schemaLocationAttribute.Trim().IndexOf(" ") >= 0) {
									fileSchema = IO.BuildFullPath1(new FileInfo(backbone.FileName).DirectoryName, schemaLocationAttribute.Trim().Substring(schemaLocationAttribute.Trim().IndexOf(" ") + 1).Trim());
									schemaNamespace = schemaLocationAttribute.Trim().Substring(0, schemaLocationAttribute.Trim().IndexOf(" ")).Trim();
								}
							}

							try {
								XmlHelper.ValidateXmlFile_Schema(backbone.FileName, ValidationCallback, fileSchema, schemaNamespace);
							}
							catch (Exception e) {
								if (hide_errors_from_report) Extension.Finding(rule, implIndex, backbone.FileName, false, new[] { e.Message });
								// Errors are joined with "|" as "path:message", with the
								// application path removed from the file name.
								save2_errors_to += (String.IsNullOrEmpty(save2_errors_to) ? "" : "|") + backbone.FileName.Replace(Extension.GetVariable("r_app_path", "?"), "") + ":" + e.Message;
							}
						}
						else {
							try {
								XmlHelper.ValidateXmlFile_DTD(backbone.FileName, ValidationCallback, use_delivered_dtd_or_schema ? "" : System.IO.Path.Combine(Config.ConfigPath, backboneDefinitions[backbone.Id].DTDorSchemaFile));
							}
							catch (Exception e) {
								if (hide_errors_from_report) Extension.Finding(rule, implIndex, backbone.FileName, false, new[] { e.Message });
								save2_errors_to += (String.IsNullOrEmpty(save2_errors_to) ? "" : "|") + backbone.FileName.Replace(Extension.GetVariable("r_app_path", "?"), "") + ":" + e.Message;
							}
						}
						// Errors collected by ValidationCallback during validation are reported
						// here, after any exception thrown by the validator.
						foreach (string error in _validationErrors) {
							if (hide_errors_from_report) Extension.Finding(rule, implIndex, backbone.FileName.Replace(Extension.GetVariable("r_app_path", "?"), ""), true, new[] { error });
							save2_errors_to += (String.IsNullOrEmpty(save2_errors_to) ? "" : "|") + backbone.FileName.Replace(Extension.GetVariable("r_app_path", "?"), "") + ":" + error;
						}
					}
				}
				if (!String.IsNullOrEmpty(save_errors_to)) {
					Extension.SetVariable(save_errors_to, save2_errors_to);
				}
				if (!String.IsNullOrEmpty(save_success_to)) {
					// Success is recorded only when no backbone produced any error or exception.
					Extension.SetVariable(save_success_to, String.IsNullOrEmpty(save2_errors_to) ? bool.TrueString : bool.FalseString);
				}
			}
		}

		/// <summary>
		/// Shared by all instances. The callbacks append to it and the validation loop reads and
		/// clears it.
		/// </summary>
		static List<string> _validationErrors = new List<string>();

		/// <summary>
		/// Formats the position and message through a localized template, so the argument order
		/// must match that template.
		/// </summary>
		public void ValidationCallback(string line, string column, string message) {
			_validationErrors.Add(String.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
		}

		public void ValidationCallback_Fragment(string context, string message) {
			_validationErrors.Add(String.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_fragment_validation_error"), message, context));
		}
	}
}
