/*
 * Implements the XML and JSON workflow actions as MEF exports: XPath extraction and checks,
 * uniqueness checks, XML export, loop-node helpers, signing, XSLT, validation and JSON conversion.
 * Each action reads its settings through Extension, picks one file or a set of files (the runtime
 * backbone list, or a regex search below r_sequence_path), and passes each file to a private
 * worker. The worker loads a navigator and namespace manager, evaluates the expressions and
 * reports through findings, variables or error text. Initialize must run first because it creates
 * Extension. Validation callbacks fill a static list that each validation action clears first.
 */
namespace ZALVAVIA.Automator
{
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;


	public class WorkflowExtension_XmlGeneric
	{
		[Import]
		private CompositionContainer _myCC;

		/// <summary>
		/// Profile data supplies the backbone definitions and the named CustomEnums lists that
		/// CompareToCustomValue checks values against.
		/// </summary>
		[global::System.ComponentModel.Composition.Import]
		private IProfileData _profileData;

		/// <summary>
		/// Runtime data is the variable store read for r_backbones_found and r_sequence_path by the
		/// Concat action; the invoking actions also set r_invoke_item_context_activity on it around
		/// each nested RunItem call.
		/// </summary>
		[global::System.ComponentModel.Composition.Import]
		private IWorkflowRuntimeData _runtimeData;

		[global::System.ComponentModel.Composition.Import]
		private ILicenseData _licenseData;

		/// <summary>
		/// Created only in Initialize from the imported profile and runtime data; every action
		/// dereferences it on its first line, so an action called before Initialize fails with a
		/// NullReferenceException.
		/// </summary>
		private ZALVAVIA.Automator.Globals.Extension Extension;

		/// <summary>
		/// The ILog instance is built on first use through the Logger property, not when the type
		/// loads.
		/// </summary>
		private readonly static Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<WorkflowExtension_XmlGeneric>());

		private const string CATEGORY = "XML";

		private const string SUBJECT = "General";

		/// <summary>
		/// Parameter keys shared by several actions; each is looked up in the implementation's
		/// ActionParameters through Extension.GetParamResolved.
		/// </summary>
		private const string P_CUSTOM_VALUE = "custom_value";

		private const string P_XPATH = "xpath";

		private const string P_XPATHS = "xpaths";

		private const string P_XML_FILE = "xml_file";

		private const string P_CUSTOM_RELATION = "custom_relation";

		private const string P_PARSE_DTD = "parse_dtd";

		private const string P_SAVE_RESULT_TO = "save_result_to";

		private const string P_BACKBONES = "backbones";

		private const string P_DATABASE_SUBJECT_CODE = "database_subject_code";

		private const string P_DATABASE_ITEM_ID = "database_item_id";

		private const string P_DATABASE_ITEM_TYPE = "database_item_type";

		/// <summary>
		/// Relation used by CheckXPathValue, parsed from custom_relation with Enum.TryParse, which
		/// matches member names case-sensitively; the single-file check lowercases the text first,
		/// the backbone check does not. Although the values are flags, CompareToCustomValue
		/// switches on exact values, so a combined text such as "eq, ne" parses to 5, matches no
		/// case and makes every comparison return false.
		/// </summary>
		[Flags]
		private enum CustomRelation
		{
			notset = 0,
			eq = 1,
			eqic = 2,
			ne = 4,
			ge = 8,
			le = 16,
			gt = 32,
			lt = 64,
			match = 128,
			nomatch = 256,
			concat = 512,
			invoke = 1024
		}

		/// <summary>
		/// Cache of text enumeration files keyed by file path, one entry per line; filled lazily by
		/// CheckExternalEnumeration and emptied by Initialize. Because the key is only the path,
		/// the first lookup decides whether the stored lines were lowercased, and later lookups
		/// with a different ignore-case setting reuse that set as it is.
		/// </summary>
		private Dictionary<string, HashSet<string>> _externalEnums;

		/// <summary>
		/// Runs ConcatXPathValues on every selected file. Without the "[regex]" prefix the files
		/// come from the backbone list found earlier at run time; with it, every file below
		/// r_sequence_path that satisfies the pattern is used. Each file writes save_result_to
		/// again, so with several files the variable ends with the last file's combined text, while
		/// duplicate reports and load errors accumulate in save_error_to.
		/// </summary>
		[Export("MethodExport")]
    [WorkflowExtensionExport(Id = "{A656A6F5-FC4C-4B22-A0BA-01035BC297B1}", Category = "XML", Subject = "General", Check = "Concatenate XPath values (Backbones)", Parameters = "backbones,xpaths,separator_xpath_results,separator_for_combined_results,report_duplicates,save_result_to,hide_findings,save_error_to", LicKey = "XML")]
		public void ConcatMultipleXPathValues_Backbones(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			// The index picks which of the activity's implementations supplies ActionParameters;
			// modParams carries the values passed in by the caller and goes along to every
			// parameter lookup.
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var backbones = Extension.GetParamResolved(P_BACKBONES, parameters, modParams);
			// The first entry selects the nodes and every later entry is evaluated relative to
			// each of them; "//book/@isbn;../title" yields two paths.
			var xPaths = Extension.GetParamResolved(P_XPATHS, parameters, modParams).Split(new char[1] { ';' });
			var separatorItems = Extension.GetParamResolved("separator_xpath_results", parameters, modParams, false, ""); // char
			var separatorCombined = Extension.GetParamResolved("separator_for_combined_results", parameters, modParams, false, ""); // char
			var saveTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, "").Trim();
			var reportDuplicates = Misc.BoolFromString(Extension.GetParamResolved("report_duplicates", parameters, modParams, false, "false").ToLower());
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			#region REGEX section
			// Two ways of choosing files: a backbone Id prefix, or "[regex]" followed by a file
			// name pattern.
			if (!backbones.StartsWith("[regex]"))
			{
				// A null list means no backbone list was stored at run time; the action then
				// reports one processing error and stops without touching any file.
				var identifiedBackbones = _runtimeData.Get<List<IdentifiedBackbone>>("r_backbones_found");
				var defs = _profileData.BackboneDefinitions;
				if (identifiedBackbones == null)
				{
					if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, new string[] { I18N.AddWrapper("i18n_rpt_no_backbones_found") });
					AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_no_backbones_found"));
					return;
				}

				var j = 0;

				foreach (var backbone in identifiedBackbones)
				{
					// Progress is reported for every backbone in the list, skipped ones included,
					// so the counter runs up to the full list length.
					activity.ReportProgress(Path.GetFileName(backbone.FileName), j++, identifiedBackbones.Count);

					// Only backbones without a Sequence qualify, and their Id must start with the
					// parameter text: "AB" selects "AB12" but not "XAB1", while an empty parameter
					// selects all of them.
					if (string.IsNullOrEmpty(backbone.Sequence) && (backbone.Id.StartsWith(backbones) || backbones.Length == 0))
					{
						ConcatXPathValues(activity, implementationIndex, backbone.FileName, xPaths, separatorItems, separatorCombined, reportDuplicates, saveTo, namespaces, hideFindings, saveErrorTo);
					}
				}
			}
			else
			{
				// The marker is stripped and the rest of the parameter goes to IO.EnumerateFiles
				// as its filter, with the search covering all subdirectories of r_sequence_path.
				var files = IO.EnumerateFiles(_runtimeData.Get<string>("r_sequence_path"), "*", SearchOption.AllDirectories,
					backbones.Replace("[regex]", ""));

				foreach (var f in files)
				{
					ConcatXPathValues(activity, implementationIndex, f, xPaths, separatorItems, separatorCombined, reportDuplicates, saveTo, namespaces, hideFindings, saveErrorTo);
				}
			}
			#endregion
		}
		
		/// <summary>
		/// Same as the backbone variant for one file. The xml_file value first goes through
		/// Extension.GetIndexFileFromBackboneKeyOrFile, whose last argument decides whether a
		/// missing file is reported as a finding; an empty answer ends the action with a load error
		/// naming the unresolved value kept in _file.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{45B3C471-348B-453C-BEC6-3E5F1948644B}", Category = "XML", Subject = "General", Check = "Concatenate XPath values (single file)", Parameters = "xml_file,xpaths,separator_xpath_results,separator_for_combined_results,report_duplicates,save_result_to,hide_findings,save_error_to,namespaces,report_missing_file", LicKey = "XML")]
		public void ConcatMultipleXPathValues_SingleFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var file = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);
			var xPaths = Extension.GetParamResolved(P_XPATHS, parameters, modParams).Split(new char[1] { ';' });
			var separatorItems = Extension.GetParamResolved("separator_xpath_results", parameters, modParams, false, ""); // char
			var separatorCombined = Extension.GetParamResolved("separator_for_combined_results", parameters, modParams, false, ""); // char
			var saveTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, "").Trim();
			var reportDuplicates = Misc.BoolFromString(Extension.GetParamResolved("report_duplicates", parameters, modParams, false, "false").ToLower());
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			// An empty report_missing_file counts as true, the same as the default.
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			var _file = file;
			file = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, file, rmf && !hideFindings);
			if (string.IsNullOrEmpty(file))
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + _file);
				return;
			}

			ConcatXPathValues(activity, implementationIndex, file, xPaths, separatorItems, separatorCombined, reportDuplicates, saveTo, namespaces, hideFindings, saveErrorTo);
		}

		private void ConcatXPathValues(IWorkflowActivity activity, int implementationIndex, string file, string[] xPaths, string separatorItems, string separatorCombined, bool reportDuplicates, string saveTo, string namespaces, bool hideFindings, string saveErrorTo)
		{
			#region Logic
			// Get nav and nsmng
			var nav = Extension.GetXPathNavigator(file, true, activity, namespaces);
			// Both loaders are asked to parse the DTD (the true argument) whatever the caller's
			// settings, and both receive the namespaces parameter.
			var nsmgr = Extension.GetXmlNameSpaceManager(file, true, namespaces);
			// If it couldnt load the file...
			if (nsmgr == null || nav == null)
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + file);
				// The finding shows the path with r_app_path cut out, so it reads relative to the
				// application folder; "?" is the default when the variable is missing.
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file.Replace(this._runtimeData.Get<string>("r_app_path", "?"), ""));
				return;
			}

			// Get the first XPath
			var nodeIt = nav.Select(xPaths[0], nsmgr);
			var results = new List<string>();
			// If the result value is not null...
			while (nodeIt.MoveNext())
			{
				var result = nodeIt.Current.Value;

				for (var i = 1; i < xPaths.Length; i++)
				{
					// SelectSingleNode starts from the matched node, so relative paths such as
					// "@id" or "../title" refer to that node.
					var newNav = nodeIt.Current.SelectSingleNode(xPaths[i], nsmgr);
					var newResult = (newNav != null) ? newNav.Value : "";
					// Ignore empty paths!
					if (!string.IsNullOrEmpty(xPaths[i].Trim())) result = result + separatorItems + newResult;
				}

				// The single & evaluates both sides but gives the same outcome as &&: a repeat is
				// reported only when report_duplicates is on. With it off, repeats are added again
				// and appear twice in the joined text; with it on, each repeat is reported, kept
				// once, and written to the error variable only once because suppressDuplicates is
				// set.
				if (results.Contains(result) & reportDuplicates)
				{
					if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_duplicates_found"), false, result);
					AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_txt_rpt_xmlanalysis_duplicates_found") + ":" + result, true);
				}
				else
				{
					results.Add(result);
				}
			}

			// Join all the strings
			var combinedRes = "";
			// An empty first result leaves combinedRes empty, so the next value is added without a
			// leading separator: results "", "a", "b" with ";" give "a;b". An empty result list
			// writes an empty string to saveTo.
			foreach (var s in results)
			{
				if (!string.IsNullOrEmpty(combinedRes))
				{
					combinedRes = combinedRes + separatorCombined + s;
				}
				else
				{
					combinedRes = s;
				}
			}

			// Save values to the selected variable name
			if (!string.IsNullOrEmpty(saveTo.Trim())) Extension.SetVariable<string>(saveTo, combinedRes);
			#endregion
		}

		/// <summary>
		/// Reads one XML file and produces one output per node that xpath selects, using
		/// save_to_file and save_to_variable as templates filled from the node (see
		/// RetrieveXmlData). Every parameter whose key starts with "xpath_" becomes a placeholder
		/// of the same name. Errors thrown while extracting are caught, logged, reported unless
		/// hide_findings is set, and appended to save_error_to.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{6C80ED55-7F53-43C4-A21D-8216BCF3DA51}", Category = "XML", Subject = "General", Check = "Retrieve data from XML (single file)", Parameters = "xml_file,xpath,regex,parse_dtd,xpath_1,xpath_2,report_missing_file,save_to_file,save_to_variable,namespaces,hide_findings,save_error_to,report_progress", LicKey = "XML")]
		public void RetrieveDataFromXml_SingleFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var file = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "");
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var regex = Extension.GetParamResolved("regex", parameters, modParams, false, "");
			var xPath_1 = Extension.GetParamResolved("xpath_1", parameters, modParams, false, "");
			var xPath_2 = Extension.GetParamResolved("xpath_2", parameters, modParams, false, "");
			var saveTo = Extension.GetParamResolved("save_to_file", parameters, modParams, false, "");
			var saveToVar = Extension.GetParamResolved("save_to_variable", parameters, modParams, false, "").Trim();
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportProgress = Misc.BoolFromString(Extension.GetParamResolved("report_progress", parameters, modParams, false, "false"));
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			

			#region Logic
			// Check required params have been passed
			if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(xPath) || (string.IsNullOrEmpty(saveTo) && string.IsNullOrEmpty(saveToVar)))
			{
				// Reached when the file, the XPath or both output templates are missing; the file
				// is never opened in that case.
				AddToErrorVariable(saveErrorTo, "Method called with invalid parameters: File, XPath, or saveToFile not given.");
				Logger.Error("RetrieveDataFromXml_SingleFile: Method called with invalid parameters: File, XPath, or saveToFile not given.");
				return;
			}

			// Get a dictionary of all other XPath parameters for later use
			var relativeXPathes = new Dictionary<string, string>();
			// The key "xpath" itself lacks the underscore and is excluded, while xpath_1, xpath_2
			// and any other xpath_ key are included. Keys are unique in the parameter dictionary,
			// so Add never meets a duplicate.
			foreach (var param in parameters)
			{
				if (param.Key.StartsWith("xpath_"))
				{
					relativeXPathes.Add(param.Key, Extension.GetParamResolved(param.Key, parameters, modParams, false, ""));
				}
			}

			var _file = file;
			// Here the missing-file finding depends only on hide_findings.
			file = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, file, !hideFindings);
			if (string.IsNullOrEmpty(file))
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + _file);
				return;
			}

			// These loads only decide whether the file can be read; RetrieveXmlData asks Extension
			// for the navigator and manager again with the same arguments.
			var nav = Extension.GetXPathNavigator(file, parseDTD, activity, namespaces);
			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);
			// If it couldnt load the file...
			if (nav == null || nsmgr == null)
			{
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + file);
				return;
			}

			try
			{
				// parse_dtd is passed through, and report_progress controls per-node progress only
				// in this single-file action.
				RetrieveXmlData(activity, implementationIndex, file, xPath, namespaces, parseDTD, saveTo, saveToVar, regex, reportProgress, relativeXPathes);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, ex.Message);
				AddToErrorVariable(saveErrorTo, ex.Message);
			}
			#endregion
		}
		
		/// <summary>
		/// Backbone and regex variant of RetrieveDataFromXml_SingleFile. The load checks are
		/// skipped: each chosen file goes straight to RetrieveXmlData, and any exception from one
		/// file, including a NullReferenceException when it cannot be loaded, is appended to
		/// save_error_to as "file:message" before the loop moves on. Per-node progress is always
		/// off; progress is reported per matching backbone instead.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{BE3DED41-9809-4964-A30C-03EA074CE421}", Category = "XML", Subject = "General", Check = "Retrieve data from XML  (Backbones)", Parameters = "backbones,xpath,regex,parse_dtd,xpath_1,xpath_2,report_missing_file,save_to_file,save_to_variable,namespaces,hide_findings,save_error_to", LicKey = "XML")]
		public void RetrieveDataFromXml_Backbones(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var backbones = Extension.GetParamResolved(P_BACKBONES, parameters, modParams, false, "");
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var regex = Extension.GetParamResolved("regex", parameters, modParams, false, "");
			var xPath_1 = Extension.GetParamResolved("xpath_1", parameters, modParams, false, "");
			var xPath_2 = Extension.GetParamResolved("xpath_2", parameters, modParams, false, "");
			var saveTo = Extension.GetParamResolved("save_to_file", parameters, modParams, false, "");
			var saveToVar = Extension.GetParamResolved("save_to_variable", parameters, modParams, false, "").Trim();
			var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);

			#region Logic
			// Check required params have been passed
			if (string.IsNullOrEmpty(backbones) || string.IsNullOrEmpty(xPath) || (string.IsNullOrEmpty(saveTo) && string.IsNullOrEmpty(saveToVar)))
			{
				// Unlike the Concat backbone action, an empty backbones parameter stops this
				// action here.
				Logger.Error("RetrieveDataFromXml_SingleFile: Method called with invalid parameters: File, XPath, or saveToFile not given.");
				AddToErrorVariable(saveErrorTo, "Method called with invalid parameters: File, XPath, or saveToFile not given.");
				return;
			}

			// Get a dictionary of all other XPath parameters for later use
			var relativeXPathes = new Dictionary<string, string>();
			foreach (var param in parameters)
			{
				if (param.Key.StartsWith("xpath_"))
				{
					relativeXPathes.Add(param.Key, Extension.GetParamResolved(param.Key, parameters, modParams, false, ""));
				}
			}
			#region REGEX section
			if (!backbones.StartsWith("[regex]"))
			{
				// GetVariable is given null as default, so a missing list arrives as null and
				// takes the error branch below.
				var identifiedBackbones = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
				var defs = _profileData.BackboneDefinitions;
				if (identifiedBackbones == null)
				{
					if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, I18N.AddWrapper("i18n_rpt_no_backbones_found"));
					AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_no_backbones_found"));
					return;
				}

				var j = 0;

				foreach (var backbone in identifiedBackbones)
				{
					if (string.IsNullOrEmpty(backbone.Sequence) && (backbone.Id.StartsWith(backbones) || backbones.Length == 0))
					{
						// Progress counts only matching backbones while the total is the full list
						// length, so the counter may stop short of the end.
						activity.ReportProgress(Path.GetFileName(backbone.FileName), j++, identifiedBackbones.Count);
						try
						{
							RetrieveXmlData(activity, implementationIndex, backbone.FileName, xPath, namespaces, parseDTD, saveTo, saveToVar, regex, false, relativeXPathes);
						}
						catch (Exception ex)
						{
							AddToErrorVariable(saveErrorTo, backbone.FileName + ":" + ex.Message);
						}
					}
				}
			}
			else
			{
				var files = IO.EnumerateFiles(Extension.GetVariable<string>("r_sequence_path"), "*", SearchOption.AllDirectories,
					backbones.Replace("[regex]", ""));

				foreach (var f in files)
				{
					try
					{
						RetrieveXmlData(activity, implementationIndex, f, xPath, namespaces, parseDTD, saveTo, saveToVar, regex, false, relativeXPathes);
					}
					catch (Exception ex)
					{
						AddToErrorVariable(saveErrorTo, f + ":" + ex.Message);
					}
				}
			}
			#endregion
			#endregion
		}
		
		private void RetrieveXmlData(IWorkflowActivity activity, int implementationIndex, string file, string xPath, string namespaces, bool parseDTD, string saveToFile, string saveToVar, string regex, bool reportProgress, Dictionary<string, string> relativeXPathes)
		{
			var nav = Extension.GetXPathNavigator(file, parseDTD, activity, namespaces);
			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);

			var nodeIt = nav.Select(xPath, nsmgr);

			var i = 0;
			while (nodeIt.MoveNext())
			{
				// For an XPathNavigator, ToString returns the node's string value: all descendant
				// text for an element, the value for an attribute.
				var result = nodeIt.Current.ToString();
				// Progress is labelled with the node's text; nodeIt.Count gives the total number
				// of selected nodes.
				if (reportProgress) activity.ReportProgress(result, i++, nodeIt.Count);
				if (!string.IsNullOrEmpty(regex))
				{
					// With no match Value is empty, so the templates receive an empty {context}.
					result = Regex.Match(result, regex).Value;
				}

				// Fresh copies per node keep the unexpanded templates intact for the next node.
				var saveToFile_ = saveToFile;
				var saveToVar_ = saveToVar;
				// String contexts {context}
				if (!string.IsNullOrEmpty(saveToFile))
				{
					var saveToFile_Copy = saveToFile_;
					while (saveToFile_Copy.Contains("{context}")) saveToFile_Copy = saveToFile_Copy.Replace("{context}", result);
					saveToFile_ = saveToFile_Copy;
				}
				if (!string.IsNullOrEmpty(saveToVar))
				{
					var saveToVar_Copy = saveToVar_;
					while (saveToVar_Copy.Contains("{context}")) saveToVar_Copy = saveToVar_Copy.Replace("{context}", result);
					saveToVar_ = saveToVar_Copy;
				}

				// Go through relative XPath list
				foreach (var relativeXPath in relativeXPathes)
				{
					var relativeXPathResult = "";
					// An empty relative XPath leaves its placeholder value empty. name() and
					// local-name() are answered from the navigator directly, giving "x:item" and
					// "item" for a prefixed element, instead of being evaluated as XPath.
					if (!string.IsNullOrEmpty(relativeXPath.Value))
					{
						// Shortcuts for the node name
						if (relativeXPath.Value.Equals("local-name()"))
							relativeXPathResult = nodeIt.Current.LocalName;
						else if (relativeXPath.Value.Equals("name()"))
							relativeXPathResult = nodeIt.Current.Name;
						else
						{
							// Compiling through nav only reveals the result type; evaluation runs
							// on a navigator cloned at the current node with the namespace
							// manager, so relative paths and prefixes work. Booleans become
							// "True"/"False", numbers use the current culture's format (3.5 may
							// appear as "3,5"), node sets give the first node's value or empty,
							// and any other result type leaves the value empty.
							var exp = nav.Compile(relativeXPath.Value);
							var relNav = nodeIt.Current.CreateNavigator();

							switch (exp.ReturnType)
							{
								case XPathResultType.Boolean:
									relativeXPathResult = ((bool)relNav.Evaluate(exp.Expression, nsmgr)).ToString();
									break;
								case XPathResultType.NodeSet:
									// SelectSingleNode returns only the first matching node, so
									// later matches are ignored.
									var newNav5 = nodeIt.Current.SelectSingleNode(relativeXPath.Value, nsmgr);
									if (newNav5 != null)
									{
										relativeXPathResult = newNav5.Value;
									}
									else
									{
										relativeXPathResult = "";
									}
									break;
								case XPathResultType.Number:
									var numericResult = (double)relNav.Evaluate(exp.Expression, nsmgr);
									relativeXPathResult = numericResult.ToString();
									break;
								case XPathResultType.String:
									relativeXPathResult = (string)relNav.Evaluate(exp.Expression, nsmgr);
									break;
							}
						}
					}

					// The placeholder is the parameter key in braces, e.g. "{xpath_2}"; it is
					// replaced even when its XPath is empty, with an empty string.
					if (!string.IsNullOrEmpty(saveToFile))
					{
						var saveToFile_Copy = saveToFile_;
						while (saveToFile_Copy.Contains("{" + relativeXPath.Key + "}")) saveToFile_Copy = saveToFile_Copy.Replace("{" + relativeXPath.Key + "}", relativeXPathResult);
						saveToFile_ = saveToFile_Copy;
					}
					if (!string.IsNullOrEmpty(saveToVar))
					{
						var saveToVar_Copy = saveToVar_;
						while (saveToVar_Copy.Contains("{" + relativeXPath.Key + "}")) saveToVar_Copy = saveToVar_Copy.Replace("{" + relativeXPath.Key + "}", relativeXPathResult);
						saveToVar_ = saveToVar_Copy;
					}
				}

				// Checks the original template, not the expanded one, so an output happens for
				// every node whenever the template was given.
				if (!string.IsNullOrEmpty(saveToFile))
				{
					Extension.OutFile(saveToFile_);
				}
				if (!string.IsNullOrEmpty(saveToVar))
				{
					Extension.OutVar(saveToVar_);
				}
			}
		}

		/// <summary>
		/// Reports every node value under xpath that equals an earlier one in the same file. The
		/// first occurrence is kept and each later repeat is reported: values A, B, A, A give two
		/// findings for A. Comparison is exact and ordinal on the node's string value. Load errors
		/// go to save_error_to, while duplicate descriptions go to save_result_to. XPath errors are
		/// not caught.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{4C1E5998-BB97-42E0-865D-D043B5965223}", Category = "XML", Subject = "General", Check = "Check value uniqueness", Parameters = "xml_file,xpath,parse_dtd,report_missing_file,findings_helper,hide_findings,save_error_to,namespaces,save_result_to,database_subject_code,database_item_id,database_item_type", LicKey = "XML")]
		public void CheckValueUniqueness(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{

			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var file = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var helpText = Extension.GetParamResolved("findings_helper", parameters, modParams, false, "").Trim();
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveErrorToVar = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, "");
			var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, parameters, modParams, false, "");
			var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, parameters, modParams, false, "");
			var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, parameters, modParams, false, "");
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			var _file = file;
			file = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, file, rmf && !hideFindings);
			if (string.IsNullOrEmpty(file))
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + _file);
				return;
			}

			// Get the XPath navigator
			var nav = Extension.GetXPathNavigator(file, parseDTD, activity, namespaces);
			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);

			// If it couldnt load the file...
			if (nav == null || nsmgr == null)
			{
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + file);
				return;
			}

			#region Logic
			var uniqueValues = new List<string>();

			// Select the xPathNavigator
			var xPathNavigatorIt = nav.Select(xPath, nsmgr);

			while (xPathNavigatorIt.MoveNext())
			{
				var val = xPathNavigatorIt.Current.ToString();

				if (uniqueValues.Contains(val))
				{
					if (!hideFindings)
					{
						// GetFindingsHelpInfo is called twice per duplicate: once with the
						// database codes and wrapped text for the report, once without codes and
						// with the localized text for the result variable.
						var findingsHelpInfo = Extension.GetFindingsHelpInfo(xPathNavigatorIt.Current, nsmgr, helpText, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_duplicates_found", "Duplicate(s) found for:") + val);
						Extension.Finding(activity, implementationIndex, findingsNavInfo, "", false, new string[] { findingsHelpInfo });
					}
					AddToErrorVariable(saveErrorToVar, Extension.GetFindingsHelpInfo(xPathNavigatorIt.Current, nsmgr, helpText, null, null, null, out var findingsNavInfo2, true, I18N.L10NEx("i18n_txt_rpt_error_duplicates_found", "Duplicate(s) found for:") + val));
				}
				else
				{
					uniqueValues.Add(val);
				}
			}
			#endregion
		}

		/// <summary>
		/// Backbone and regex variant of CheckValueUniqueness. CheckUniqueness starts a new value
		/// list for every file, so only repeats within one file are found; equal values in two
		/// different files are not reported. An exception from one file is recorded as
		/// "file:message" in save_error_to and the loop continues.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{3B5C00E9-70ED-464E-B5EE-C07132C4B0BD}", Category = "XML", Subject = "General", Check = "Check value uniqueness (Backbones)", Parameters = "backbones,xpath,parse_dtd,report_missing_file,findings_helper,hide_findings,save_error_to,save_result_to,namespaces,database_subject_code,database_item_id,database_item_type", LicKey = "XML")]
		public void CheckValueUniqueness_Backbones(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{

			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var backbones = Extension.GetParamResolved(P_BACKBONES, parameters, modParams);
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var helpText = Extension.GetParamResolved("findings_helper", parameters, modParams, false, "").Trim();
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveErrorToVar = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, "");
			var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, parameters, modParams, false, "");
			var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, parameters, modParams, false, "");
			var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, parameters, modParams, false, "");
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			#region REGEX section
			if (!backbones.StartsWith("[regex]"))
			{
				var identifiedBackbones = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
				var defs = _profileData.BackboneDefinitions;
				if (identifiedBackbones == null)
				{
					if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, new string[] { I18N.AddWrapper("i18n_rpt_no_backbones_found") });
					AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_no_backbones_found"));
					return;
				}

				var j = 0;

				foreach (var backbone in identifiedBackbones)
				{
					if (string.IsNullOrEmpty(backbone.Sequence) && (backbone.Id.StartsWith(backbones) || backbones.Length == 0))
					{
						activity.ReportProgress(Path.GetFileName(backbone.FileName), j++, identifiedBackbones.Count);
						try
						{
							CheckUniqueness(activity, implementationIndex, backbone.FileName, parseDTD, namespaces, xPath, hideFindings, saveErrorTo, saveErrorToVar, helpText, databaseSubjectCode, databaseItemId, databaseItemType);
						}
						catch (Exception ex)
						{
							AddToErrorVariable(saveErrorTo, backbone.FileName + ":" + ex.Message);
						}
					}
				}
			}
			else
			{
				var files = IO.EnumerateFiles(Extension.GetVariable<string>("r_sequence_path"), "*", SearchOption.AllDirectories,
					backbones.Replace("[regex]", ""));

				foreach (var f in files)
				{
					try
					{
						CheckUniqueness(activity, implementationIndex, f, parseDTD, namespaces, xPath, hideFindings, saveErrorTo, saveErrorToVar, helpText, databaseSubjectCode, databaseItemId, databaseItemType);
					}
					catch (Exception ex)
					{
						AddToErrorVariable(saveErrorTo, f + ":" + ex.Message);
					}
				}
			}
			#endregion
		}
		
		/// <summary>
		/// Worker for the backbone uniqueness check: reports repeats of the xPath values inside one
		/// file. The finding texts here are fixed English rather than localized, and each result
		/// entry carries the file path so entries from many files can be told apart.
		/// </summary>
		private void CheckUniqueness(IWorkflowActivity activity, int implementationIndex, string file, bool parseDTD, string namespaces, string xPath, bool hideFindings, string saveErrorTo, string saveResultTo, string findingsHelp, string databaseSubjectCode, string databaseItemId, string databaseItemType)
		{
			// Get the XPath navigator
			var nav = Extension.GetXPathNavigator(file, parseDTD, activity, namespaces);
			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);

			// If it couldnt load the file...
			if (nav == null || nsmgr == null)
			{
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + file);
				return;
			}

			#region Logic
			var uniqueValues = new List<string>();

			// Select the xPathNavigator
			var xPathNavigatorIt = nav.Select(xPath, nsmgr);

			while (xPathNavigatorIt.MoveNext())
			{
				var val = xPathNavigatorIt.Current.ToString();

				if (uniqueValues.Contains(val))
				{
					if (!hideFindings)
					{
						var findingsHelpInfo = Extension.GetFindingsHelpInfo(xPathNavigatorIt.Current, nsmgr, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, "Duplicate(s) found for:" + val);
						Extension.Finding(activity, implementationIndex, findingsNavInfo, file, false, findingsHelpInfo);
					}
					// The help text passed for the variable is "file:" plus findings_helper, which
					// ties each entry to its file.
					var findingsHelpInfo2 = Extension.GetFindingsHelpInfo(xPathNavigatorIt.Current, nsmgr, file + ":" + findingsHelp, null, null, null, out var findingsNavInfo2, true, "Duplicate(s) found for:" + val);
					AddToErrorVariable(saveResultTo, findingsHelpInfo2);
				}
				else
				{
					uniqueValues.Add(val);
				}
			}
			#endregion
		}

		/// <summary>
		/// Collects InnerXml or OuterXml of every node xpath selects, concatenated without
		/// separator, and writes the total to a file and/or variable, wrapped in &lt;root&gt; when
		/// add_root_element is on. Example: nodes &lt;a&gt;1&lt;/a&gt; and &lt;a&gt;2&lt;/a&gt;
		/// with get_innerxml give "12", stored as "&lt;root&gt;12&lt;/root&gt;". When invoke names
		/// a workflow item, that item runs once per node while save_result_to_variable holds just
		/// that node's fragment; after the loop the variable is overwritten with the full
		/// concatenation.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{9BFD04A2-C8F8-4FE6-8A53-441C8E7D78FE}", Category = "XML", Subject = "General", Check = "Get InnerXml/OuterXml", Parameters = "xml_file,xpath,parse_dtd,report_missing_file,save_result_to_variable,save_result_to_file,namespaces,add_root_element,get_innerxml,save_error_to,hide_findings,invoke", LicKey = "XML")]
		public void GetInnerOuterXml(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var file = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "");
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "false"));
			var addRoot = Misc.BoolFromString(Extension.GetParamResolved("add_root_element", parameters, modParams, false, "true"));
			var getInnerXml = Misc.BoolFromString(Extension.GetParamResolved("get_innerxml", parameters, modParams, false, "true"));
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, false, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var invoke = Extension.GetParamResolved("invoke", parameters, modParams, false, "").Trim();
			var avoidOutputRedirection = Misc.BoolFromString(Extension.GetParamResolved("avoid_output_redirection", parameters, modParams, false, "false"));
			var _file = file;
			// Missing files are reported only when report_missing_file is on and hide_findings is
			// off.
			file = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, file, rmf && !hideFindings);
			if (string.IsNullOrEmpty(file))
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + _file);
				return;
			}

			// Load file
			var xmlDoc = Extension.GetXmlDocument(file, parseDTD, activity, namespaces);

			#region NamespaceManager

			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);

			#endregion NamespaceManager
			
			if (xmlDoc == null || nsmgr == null)
			{
				// Common.Logging's lambda form builds the message only if the error level is
				// enabled.
				LogManager.GetLogger<WorkflowExtension_XmlGeneric>().Error(handler => handler("Could not load file: {0}", file));
				if (rmf && !hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_loading_xml_file", "Could not load XML file"), false, new string[] { file });
				AddToErrorVariable(saveErrorTo, "Could not load file:" + file);
				return;
			}

			var res = "";
			// SelectNodes throws an XPathException for an invalid or non-node-set path; this
			// method does not catch it.
			foreach (var node in xmlDoc.SelectNodes(xPath, nsmgr))
			{
				string tempRes;
				if (getInnerXml)
				{
					res = res + ((XmlNode)node).InnerXml;
					tempRes = ((XmlNode)node).InnerXml;
				}
				else
				{
					res = res + ((XmlNode)node).OuterXml;
					tempRes = ((XmlNode)node).OuterXml;
				}

				if (!string.IsNullOrEmpty(invoke))
				{
					if (!string.IsNullOrEmpty(saveResultToVariable))
					{
						if (addRoot)
						{
							Extension.SetVariable(saveResultToVariable, "<root>" + tempRes + "</root>");
						}
						else
						{
							Extension.SetVariable(saveResultToVariable, tempRes);
						}
					}

					var engine = Extension.GetVariable<IWorkflowEngineListener>("r_local_engine_listener");
					// While the invoked item runs, r_invoke_item_context_activity carries this
					// activity's GUID and is reset to empty afterwards; avoid_output_redirection
					// leaves that variable untouched.
					if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", ((IWorkflowItem)activity).GUID);
					engine.RunItem(invoke);
					if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", "");
				}

			}

			// The <root> document is built even when add_root_element is off; setting InnerXml
			// parses res, so text that is not well-formed XML content throws here either way.
			var newDoc = new XmlDocument();
			newDoc.AppendChild(XmlHelper.Child(newDoc, "root", ""));
			newDoc.DocumentElement.InnerXml = res;

			if (!string.IsNullOrEmpty(saveResultToFile))
			{
				if (addRoot)
				{
					// Save writes the wrapped document and replaces any existing file.
					newDoc.Save(saveResultToFile);
				}
				else
				{
					// A StreamWriter opened with only a path overwrites the file and writes UTF-8
					// without a byte order mark.
					var s = new StreamWriter(saveResultToFile);
					s.Write(res);
					s.Flush();
					s.Close();
				}
			}

			if (!string.IsNullOrEmpty(saveResultToVariable))
			{
				if (addRoot)
				{
					Extension.SetVariable(saveResultToVariable, newDoc.OuterXml);
				}
				else
				{
					Extension.SetVariable(saveResultToVariable, res);
				}
			}


		}
		
		/// <summary>
		/// Writes InnerXml or OuterXml of the XmlNode held by the loop variable (named by
		/// loop_var_name, default loop_variable) to a file or variable, the single-node form of
		/// GetInnerOuterXml. A missing loop entry or a value that is not an XmlNode lands in the
		/// catch, which logs, records the message and, with report_error, adds a finding.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{0384EF1C-21F9-4A75-9650-D3F91E69DE5B}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get InnerXml/OuterXml from XmlNode", Parameters = "save_result_to_variable,save_result_to_file,add_root_element,get_innerxml,loop_var_name,save_error_to,report_error", LicKey = "XML")]
		public void GetInnerOuterXmlFromNode(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var addRoot = Misc.BoolFromString(Extension.GetParamResolved("add_root_element", parameters, modParams, false, "true"));
			var getInnerXml = Misc.BoolFromString(Extension.GetParamResolved("get_innerxml", parameters, modParams, false, "true"));
			// The loop variable name is read with GetParam, not GetParamResolved, and a blank
			// result falls back to "loop_variable".
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			try
			{
				// The node comes from modParams, the values handed in by the enclosing loop; a
				// missing key throws KeyNotFoundException and a different value type an
				// InvalidCastException, both caught below.
				var node = (XmlNode)modParams[loopVar].Value;
				var res = "";

				if (getInnerXml)
				{
					res = node.InnerXml;
				}
				else
				{
					res = node.OuterXml;
				}

				var newDoc = new XmlDocument();
				newDoc.AppendChild(XmlHelper.Child(newDoc, "root", ""));
				newDoc.DocumentElement.InnerXml = res;

				if (!string.IsNullOrEmpty(saveResultToFile))
				{
					if (addRoot)
					{
						newDoc.Save(saveResultToFile);
					}
					else
					{
						var s = new StreamWriter(saveResultToFile);
						s.Write(res);
						s.Flush();
						s.Close();
					}
				}


				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					if (addRoot)
					{
						Extension.SetVariable(saveResultToVariable, newDoc.OuterXml);
					}
					else
					{
						Extension.SetVariable(saveResultToVariable, res);
					}
				}

			}
			catch(Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting outer XML from node", false,  new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Selects nodes relative to the loop node with xpath and collects their InnerXml or
		/// OuterXml. With concat_results off, res keeps only the last node's XML; with it on, all
		/// are concatenated. If invoke is set, the named item runs once per node with
		/// save_result_to_variable holding that node's fragment, and the variable is overwritten
		/// again after the loop.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{2E4ECE5E-DE73-458E-94E3-A0568828A81A}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get InnerXml/OuterXml from XmlNode (multiple)", Parameters = "save_result_to_variable,save_result_to_file,add_root_element,get_innerxml,loop_var_name,save_error_to,report_error,xpath,invoke,namespaces,concat_results", LicKey = "XML")]
		public void GetInnerOuterXmlFromMultipleNodes(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var addRoot = Misc.BoolFromString(Extension.GetParamResolved("add_root_element", parameters, modParams, false, "true"));
			var getInnerXml = Misc.BoolFromString(Extension.GetParamResolved("get_innerxml", parameters, modParams, false, "true"));
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var invoke = Extension.GetParamResolved("invoke", parameters, modParams, false, "");
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var concatResults = Misc.BoolFromString(Extension.GetParamResolved("concat_results", parameters, modParams, false, "false"));
			var avoidOutputRedirection = Misc.BoolFromString(Extension.GetParamResolved("avoid_output_redirection", parameters, modParams, false, "false"));
			try
			{
				var node = (XmlNode)modParams[loopVar].Value;
				// The manager shares the owner document's name table; if the loop value is an
				// XmlDocument, OwnerDocument is null and the resulting exception is caught below.
				var nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
				nsmgr.SetNamespaces(node.OwnerDocument);
				if (!string.IsNullOrEmpty(namespaces))
				{
					foreach (var s in namespaces.Split(new char[] { '|' }))
					{
						try
						{
							var prefix = s.Split(new char[] { '=' })[0];
							var nsurl = s.Split(new char[] { '=' })[1];
							nsmgr.AddNamespace(prefix, nsurl);
						}
						catch
						{
						}
					}
				}
				var res = "";
				// The node is the XPath context, so "item" looks at its children while "//item"
				// searches the whole owner document.
				foreach (XmlNode node_ in node.SelectNodes(xPath, nsmgr))
				{
					string tempRes;
					if (getInnerXml)
					{
						if (concatResults)
							res = res + node_.InnerXml;
						else
							res = node_.InnerXml;
						tempRes = node_.InnerXml;
					}
					else
					{
						if (concatResults)
							res = res + node_.OuterXml;
						else
							res = node_.OuterXml;
						tempRes = node_.OuterXml;
					}

					if (!string.IsNullOrEmpty(invoke))
					{
						if (!string.IsNullOrEmpty(saveResultToVariable))
						{
							if (addRoot)
							{
								Extension.SetVariable(saveResultToVariable, "<root>" + tempRes + "</root>");
							}
							else
							{
								Extension.SetVariable(saveResultToVariable, tempRes);
							}
						}

						var engine = Extension.GetVariable<IWorkflowEngineListener>("r_local_engine_listener");
						if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", ((IWorkflowItem)activity).GUID);
						engine.RunItem(invoke);
						if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", "");
					}

				}

				var newDoc = new XmlDocument();
				newDoc.AppendChild(XmlHelper.Child(newDoc, "root", ""));
				newDoc.DocumentElement.InnerXml = res;
				if (!string.IsNullOrEmpty(saveResultToFile))
				{
					if (addRoot)
					{
						newDoc.Save(saveResultToFile);
					}
					else
					{
						var s = new StreamWriter(saveResultToFile);
						s.Write(res);
						s.Flush();
						s.Close();
					}
				}

				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					if (addRoot)
					{
						Extension.SetVariable(saveResultToVariable, newDoc.OuterXml);
					}
					else
					{
						Extension.SetVariable(saveResultToVariable, res);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting XML from node", false, new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Stores the loop node's qualified name (with prefix, e.g. "x:item") or local name
		/// ("item") in save_result_to_variable. Nothing is written when that parameter is blank;
		/// errors are handled like the other loop-context actions.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{3CA88E6D-75DA-4154-B68D-F01A759F76F7}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get Element Name from XmlNode", Parameters = "save_result_to_variable,with_namespace_prefix,loop_var_name,save_error_to,report_error", LicKey = "XML")]
		public void GetElementNameFromNode(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var withNamespacePrefix = Misc.BoolFromString(Extension.GetParamResolved("with_namespace_prefix", parameters, modParams, false, "false"));
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			try
			{
				var node = (XmlNode)modParams[loopVar].Value;
				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					if (withNamespacePrefix)
						Extension.SetVariable(saveResultToVariable, node.Name);
					else
						Extension.SetVariable(saveResultToVariable, node.LocalName);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting element name from node", false, new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Copies one attribute value of the loop node into save_result_to_variable, or an empty
		/// string when the attribute is absent. The indexer looks up the qualified name, so a
		/// prefixed attribute needs its prefix. For non-element nodes Attributes is null and the
		/// resulting exception goes to the catch.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{F62F9992-9126-4B6B-BADA-2E3DFFC56E8A}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get Attribute value from XmlNode", Parameters = "attribute_name,save_result_to_variable,loop_var_name,save_error_to,report_error", LicKey = "XML")]
		public void GetAttributeValueFromNode(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var attributeName = Extension.GetParamResolved("attribute_name", parameters, modParams, false, "").Trim();
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			try
			{
				var node = (XmlNode)modParams[loopVar].Value;
				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					if (node.Attributes[attributeName] != null)
						Extension.SetVariable(saveResultToVariable, node.Attributes[attributeName].Value);
					else
						Extension.SetVariable(saveResultToVariable, "");
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting attribute value", false, new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Stores the InnerText of the first node xpath selects relative to the loop node, and
		/// optionally its Name and LocalName. When nothing matches, only the result variable is
		/// cleared, so the two name variables keep earlier values. XPath errors are caught in the
		/// inner block, which logs, records the message and clears the result without a finding;
		/// the outer block handles a missing or wrong loop value.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{BEC16ED6-CA89-4C50-B050-3F8C787E3B18}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get XPath value from XmlNode", Parameters = "xml_file,xpath,parse_dtd,save_node_name_to_variable,save_node_localname_to_variable,save_result_to_variable,namespaces,loop_var_name,save_error_to,report_error", LicKey = "XML")]
		public void GetXPathInnerTextFromNode(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveNodeNameToVariable = Extension.GetParamResolved("save_node_name_to_variable", parameters, modParams, false, "").Trim();
			var saveNodeLocalNameToVariable = Extension.GetParamResolved("save_node_localname_to_variable", parameters, modParams, false, "").Trim();
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			try
			{
				var node = (XmlNode)modParams[loopVar].Value;
				var nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
				nsmgr.SetNamespaces(node.OwnerDocument);
				if (!string.IsNullOrEmpty(namespaces))
				{
					foreach (var s in namespaces.Split(new char[] { '|' }))
					{
						try
						{
							var prefix = s.Split(new char[] { '=' })[0];
							var nsurl = s.Split(new char[] { '=' })[1];
							nsmgr.AddNamespace(prefix, nsurl);
						}
						catch
						{
						}
					}
				}
				// Without save_result_to_variable nothing is evaluated, even when the name
				// variables are given.
				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					try
					{
						var selectedNode = node.SelectSingleNode(xPath, nsmgr);
						if (selectedNode != null)
						{
							Extension.SetVariable(saveResultToVariable, selectedNode.InnerText);
							if (!string.IsNullOrEmpty(saveNodeNameToVariable))
								Extension.SetVariable(saveNodeNameToVariable, selectedNode.Name);
							if (!string.IsNullOrEmpty(saveNodeLocalNameToVariable))
								Extension.SetVariable(saveNodeLocalNameToVariable, selectedNode.LocalName);
						}
						else
						{
							Extension.SetVariable(saveResultToVariable, "");
						}
					}
					catch (Exception xex)
					{
						Logger.Error(handler => handler("Error evaluating XPath: {0}", xPath), xex);
						AddToErrorVariable(saveErrorTo, xex.Message);
						Extension.SetVariable(saveResultToVariable, "");
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting inner text from XML", false, new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Repeats the single-node lookup for every node xpath selects relative to the loop node,
		/// overwriting the same variables each time, so without invoke they end with the last
		/// node's values. When invoke is set, the named item runs after each node's variables are
		/// stored, even if save_result_to_variable is blank.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{A83F1055-EBF3-439C-9DCD-EA0BD682EE3A}", Category = "XML", Subject = "Loop context", Check = "Loop context: Get XPath value from XmlNode (mutiple)", Parameters = "xpath,,save_node_name_to_variable,save_node_localname_to_variable,save_result_to_variable,namespaces,loop_var_name,save_error_to,report_error,invoke", LicKey = "XML")]
		public void GetXPathInnerTextFromNodeMultiple(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveNodeNameToVariable = Extension.GetParamResolved("save_node_name_to_variable", parameters, modParams, false, "").Trim();
			var saveNodeLocalNameToVariable = Extension.GetParamResolved("save_node_localname_to_variable", parameters, modParams, false, "").Trim();
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, "");
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var invoke = Extension.GetParamResolved("invoke", parameters, modParams, false, "").Trim();
			var avoidOutputRedirection = Misc.BoolFromString(Extension.GetParamResolved("avoid_output_redirection", parameters, modParams, false, "false"));
			try
			{
				var node = (XmlNode)modParams[loopVar].Value;
				var nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
				nsmgr.SetNamespaces(node.OwnerDocument);
				if (!string.IsNullOrEmpty(namespaces))
				{
					foreach (var s in namespaces.Split(new char[] { '|' }))
					{
						try
						{
							var prefix = s.Split(new char[] { '=' })[0];
							var nsurl = s.Split(new char[] { '=' })[1];
							nsmgr.AddNamespace(prefix, nsurl);
						}
						catch
						{
						}
					}
				}
				foreach (XmlNode selectedNode in node.SelectNodes(xPath, nsmgr))
				{
					if (!string.IsNullOrEmpty(saveResultToVariable))
					{
						try
						{
							if (selectedNode != null)
							{
								Extension.SetVariable(saveResultToVariable, selectedNode.InnerText);
								if (!string.IsNullOrEmpty(saveNodeNameToVariable))
									Extension.SetVariable(saveNodeNameToVariable, selectedNode.Name);
								if (!string.IsNullOrEmpty(saveNodeLocalNameToVariable))
									Extension.SetVariable(saveNodeLocalNameToVariable, selectedNode.LocalName);
							}
							else
							{
								Extension.SetVariable(saveResultToVariable, "");
							}

						}
						catch (Exception xex)
						{
							Logger.Error(handler => handler("Error evaluating XPath: {0}", xPath), xex);
							AddToErrorVariable(saveErrorTo, xex.Message);
							Extension.SetVariable(saveResultToVariable, "");
						}
					}
					if (!string.IsNullOrEmpty(invoke))
					{
						var engine = Extension.GetVariable<IWorkflowEngineListener>("r_local_engine_listener");
						// Each run is bracketed by setting r_invoke_item_context_activity to this
						// activity's GUID and back to empty, unless avoid_output_redirection is
						// on.
						if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", ((IWorkflowItem)activity).GUID);
						engine.RunItem(invoke);
						if (!avoidOutputRedirection) _runtimeData.Set("r_invoke_item_context_activity", "");
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				AddToErrorVariable(saveErrorTo, ex.Message);
				if (reportError) Extension.Finding(activity, implementationIndex, "Error getting inner text from XML", false, new string[] { ex.Message });
			}
		}

		/// <summary>
		/// Checks the XML signature of xml_file against an RSA public key given inline in
		/// public_key or as an XML file in public_key_file. save_success_to receives true or false
		/// from XmlHelper.VerifyXmlFile; a missing file, a malformed key or an exception during
		/// verification goes to HandleError with a localized message.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{69245DE5-12D2-49A4-A50C-21A17B108919}", Category = "XML", Subject = "General", Check = "Verify Xml Signature", Parameters = "xml_file,public_key,public_key_file,,save_success_to,save_error_to,report_error,preserve_whitespace", LicKey = "XML")]
		public void VerifyXmlSignature(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "");
			var publicKeyString = Extension.GetParamResolved("public_key", parameters, modParams, false, "");
			var publicKeyFile = Extension.GetParamResolved("public_key_file", parameters, modParams, false, "");
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var preserveWhiteSpace = Misc.BoolFromString(Extension.GetParamResolved("preserve_whitespace", parameters, modParams, false, "false"));

			// The error variable is cleared first so a successful run does not show an earlier
			// message.
			if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");

			try
			{
				if (!File.Exists(xmlFile))
				{
					Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_xml_file", "XML file not found."));
					return;
				}

				// Read key
				RSACryptoServiceProvider key;
				try
				{
					key = new RSACryptoServiceProvider();
					// A readable key file replaces the inline key; if the path is given but does
					// not exist, the inline public_key is used.
					if (!string.IsNullOrEmpty(publicKeyFile) && File.Exists(publicKeyFile))
					{
						var doc = new XmlDocument();
						// With XmlResolver null, external DTDs and entities referenced by the key
						// file are not fetched.
						doc.XmlResolver = null;
						doc.Load(publicKeyFile);
						publicKeyString = doc.InnerXml;
					}
					// FromXmlString throws on text that is not valid RSA key XML, which routes to
					// the RSA key error; verification below receives the key text, not this
					// object.
					key.FromXmlString(publicKeyString);
				}
				catch (Exception ex)
				{
					Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_rsa_key", "RSA key error"), ex);
					return;
				}

				var successVerif = XmlHelper.VerifyXmlFile(xmlFile, publicKeyString, preserveWhiteSpace);

				if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<bool>(saveSuccessTo, successVerif);
			}
			catch (Exception ex)
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_verifying_sig", "Error verifying Xml signature"), ex);
			}
		}

		/// <summary>
		/// Signs xml_file with an RSA private key given inline or as a key file and writes the
		/// result to xml_file_out, or over the input when that parameter is empty. save_success_to
		/// is set to false at the start and to true only after signing succeeds; every failure goes
		/// to HandleError.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{E11F7868-B1A2-45AC-9403-924BAF152BC1}", Category = "XML", Subject = "General", Check = "Sign Xml File", Parameters = "xml_file,xml_file_out,private_key,private_key_file,,save_success_to,save_error_to,report_error,preserve_whitespace", LicKey = "XML")]
		public void SignXmlFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "");
			var xmlFileOut = Extension.GetParamResolved("xml_file_out", parameters, modParams, false, "");
			var privKeyString = Extension.GetParamResolved("private_key", parameters, modParams, false, "");
			var privKeyFile = Extension.GetParamResolved("private_key_file", parameters, modParams, false, "");
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var preserveWhiteSpace = Misc.BoolFromString(Extension.GetParamResolved("preserve_whitespace", parameters, modParams, false, "false"));

			if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");
			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, false);

			if (!File.Exists(xmlFile))
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_loading_xml_file", "XML file could not be loaded."));
				return;
			}

			try
			{
				if (string.IsNullOrEmpty(xmlFileOut)) xmlFileOut = xmlFile;

				var key = new RSACryptoServiceProvider();
				var priveKeyXML = new XmlDocument();
				priveKeyXML.XmlResolver = null;
				// As in verification, a key file path that does not exist leaves the inline
				// private_key in use.
				if (!string.IsNullOrEmpty(privKeyFile) && File.Exists(privKeyFile))
				{
					priveKeyXML.Load(privKeyFile);
					privKeyString = priveKeyXML.InnerXml;
				}

				key.FromXmlString(privKeyString);

				WorkflowExtension_XmlGeneric.SignXmlFile(xmlFile, xmlFileOut, preserveWhiteSpace, key);
			}
			catch (Exception ex)
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_signing", "Error signing Xml file. "), ex);
				return;
			}

			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<bool>(saveSuccessTo, true);
		}

		/// <summary>
		/// Produces an enveloped XML-DSig signature over the whole document. Existing Signature
		/// elements directly below the root are removed first, the reference with an empty Uri
		/// covers the full document, and the enveloped transform leaves the signature element
		/// itself out of the digest. The signature is appended as the root's last child and written
		/// as UTF-8 without a byte order mark. preserveWhiteSpace is set before loading because
		/// kept whitespace nodes take part in the digest.
		/// </summary>
		public static void SignXmlFile(string FileName, string SignedFileName,
			bool preserveWhiteSpace, RSA Key)
		{
			// Create a new XML document.
			var doc = new XmlDocument();

			// Format the document to ignore white spaces.
			doc.PreserveWhitespace = preserveWhiteSpace;

			// Load the passed XML file using its name.
			try
			{
				// Load errors are only written to the console and processing continues; if no root
				// element was loaded, the signature removal below throws a NullReferenceException,
				// which the SignXmlFile action catches.
				using (XmlTextReader reader = new XmlTextReader(FileName))
				{
					// A null resolver stops the reader from fetching external DTDs or entities.
					reader.XmlResolver = null;
					doc.Load(reader);
					reader.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}

			// Remove possible signature from file
			var nsmgr = new XmlNamespaceManager(doc.NameTable);
			// "xxx" is a local prefix for the XML-DSig namespace, needed because XPath cannot
			// match a namespaced element without a prefix.
			nsmgr.AddNamespace("xxx", "http://www.w3.org/2000/09/xmldsig#");
			// Only Signature elements that are direct children of the root are searched;
			// signatures deeper in the tree remain and are covered by the new digest.
			while (doc.DocumentElement.SelectSingleNode("xxx:Signature", nsmgr) != null)
			{
				try
				{
					doc.DocumentElement.RemoveChild(doc.DocumentElement.SelectSingleNode("xxx:Signature", nsmgr));
				}
				catch { }
			}

			// Create a SignedXml object.
			var signedXml = new SignedXml(doc);

			// Add the key to the SignedXml document.
			signedXml.SigningKey = Key;

			// Create a reference to be signed.
			var reference = new Reference();
			// An empty Uri refers to the whole containing document.
			reference.Uri = "";

			// Add an enveloped transformation to the reference.
			var env = new XmlDsigEnvelopedSignatureTransform();
			reference.AddTransform(env);

			// Add the reference to the SignedXml object.
			signedXml.AddReference(reference);

			// Compute the signature.
			signedXml.ComputeSignature();

			// Get the XML representation of the signature and save
			// it to an XmlElement object.
			var xmlDigitalSignature = signedXml.GetXml();

			// Append the element to the XML document.
			doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

			// Save the signed XML document to a file specified
			// using the passed string.
			// Create correct XML settings so the signature isn't affected 

			var xmlWriterSettings = new XmlWriterSettings();
			// Indent adds line breaks and indentation between elements when writing;
			// NewLineHandling.None leaves newline characters inside text and attribute values as
			// they are.
			xmlWriterSettings.Indent = true;
			xmlWriterSettings.NewLineHandling = NewLineHandling.None;
			// Passing false suppresses the byte order mark at the start of the file.
			xmlWriterSettings.Encoding = new UTF8Encoding(false); // force to not use Preamble

			XmlWriter xmlWriter = XmlWriter.Create(SignedFileName, xmlWriterSettings);
			doc.WriteTo(xmlWriter);
			xmlWriter.Close();
		}

		/// <summary>
		/// Runs an XSLT transformation of xml_file and writes the output to a file and/or variable.
		/// The stylesheet comes from xslt_file, else xslt_string, else the href of an
		/// xml-stylesheet processing instruction in the source. All other action parameters, except
		/// a few fixed ones, are passed to the stylesheet as top-level parameters. Output is built
		/// in memory in the requested encoding and then copied to each target.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{57E2649E-9254-4BFE-806B-63EB94634605}", Category = "XML", Subject = "General", Check = "Transform XML using XSLT", Parameters = "xml_file,xslt_file,save_result_to_file,save_result_to_variable,report_error,xslt_string,output_encoding,save_error_to,save_success_to,use_xml_reader,use_indirection_for_variable,use_dummy_for_missing_external_xml", LicKey = "XML")]
		public void TransformXML(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "");
			var xsltFile = Extension.GetParamResolved("xslt_file", parameters, modParams, false, "");
			var xsltString = Extension.GetParamResolved("xslt_string", parameters, modParams, false, "");
			var saveVar = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var outputEncoding = Extension.GetParamResolved("output_encoding", parameters, modParams, false, "utf-8").Trim();
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var useXmlReader = Misc.BoolFromString(Extension.GetParamResolved("use_xml_reader", parameters, modParams, false, "false"));
			var useIndirection = Misc.BoolFromString(Extension.GetParamResolved("use_indirection_for_variable", parameters, modParams, false, "false"));
			var useDummy = Misc.BoolFromString(Extension.GetParamResolved("use_dummy_for_missing_external_xml", parameters, modParams, false, "false"));

			// External XSLT as <?xml-stylesheet ...?>
			// <?xml version="1.0" encoding="iso-8859-1"?>
			// <?xml-stylesheet type="text/xsl" href="test.xslt"?>

			if (string.IsNullOrEmpty(saveFile) && string.IsNullOrEmpty(saveVar))
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_variable_or_file", "Missing output file or variable."));
				return;
			}

			// The processing instruction is searched only when neither xslt_file nor xslt_string
			// is given; a source without such an instruction, or one that cannot be loaded, ends
			// the action with "Missing XSLT".
			if (string.IsNullOrEmpty(xsltFile) && string.IsNullOrEmpty(xsltString))
			{
				// Let's see if we have a xsl-stylesheet instructions in the document
				try
				{
					var doc = XDocument.Load(xmlFile);
					// First throws InvalidOperationException when no xml-stylesheet instruction
					// sits at document level, which the catch turns into the missing-XSLT error.
					var stylesheetPI = (XProcessingInstruction)doc.Nodes().First(node => node.NodeType == XmlNodeType.ProcessingInstruction && ((XProcessingInstruction)node).Target == "xml-stylesheet");
					// The instruction's data is a list of pseudo-attributes, so wrapping it in a
					// dummy element lets XDocument parse them: 'type="text/xsl" href="test.xslt"'
					// becomes <n type="text/xsl" href="test.xslt" /> and href yields "test.xslt".
					// That value is then opened like any xslt_file path.
					var stylesheetPiPseudoElement = XDocument.Parse("<n " + stylesheetPI.Data + " />");
					xsltFile = stylesheetPiPseudoElement.Root.Attribute("href").Value;
				}
				catch
				{
					Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_xslt", "Missing XSLT."));
					return;
				}
			}

			var doc_src = (object)null;
			if (useXmlReader)
			{
				var xrSettings = new XmlReaderSettings();
				// DTDs are parsed but, with a null resolver, not fetched from outside, so only the
				// internal subset is processed.
				xrSettings.DtdProcessing = DtdProcessing.Parse;
				xrSettings.XmlResolver = null;
				try
				{
					doc_src = XmlReader.Create(xmlFile, xrSettings);
				}
				catch (Exception ex)
				{
					Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "Error transforming XML file " + xmlFile, ex);
					return;
				}
			}
			else
			{
				// Without use_xml_reader the source is loaded by Extension without DTD parsing; if
				// that returns null, Transform below throws and the catch reports it.
				doc_src = Extension.GetXmlDocument(xmlFile, false, activity);
			}

			try
			{
				// This resolver serves document() calls made during the transformation; with
				// use_dummy_for_missing_external_xml a document that cannot be opened becomes an
				// empty <root> element instead of an error.
				var resolver = (useDummy) ? new DocumentFunctionResolver() : new XmlUrlResolver();
				// resolver_1 resolves xsl:include and xsl:import while the stylesheet loads and
				// sends the current user's default credentials.
				var resolver_1 = new XmlUrlResolver();
				resolver_1.Credentials = CredentialCache.DefaultCredentials;
				// XsltSettings(false, false) disables both document() and embedded script; the
				// next line turns document() back on, so script stays disabled.
				var s = new XsltSettings(false, false);
				s.EnableDocumentFunction = true;
				var xs = new XslCompiledTransform();
				if (!string.IsNullOrEmpty(xsltFile))
				{
					// The stylesheet reader parses DTDs without fetching external ones; includes
					// and imports still go through resolver_1.
					var r = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
					using (var xr = XmlReader.Create(xsltFile, r))
					{
						xs.Load(xr, s, resolver_1);
					}
				}
				else
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(xsltString);
					xs.Load(doc, s, resolver_1);
				}

				var var_args = new XsltArgumentList();
				// Every parameter not in the skip list becomes an XSLT parameter in the empty
				// namespace with its resolved value, so "title" = "Report" is visible as $title.
				// Keys such as output_encoding, save_error_to and save_success_to are not skipped
				// and are passed too; a stylesheet without a matching xsl:param ignores them.
				foreach (var param in parameters)
				{
					if (param.Key.Equals(P_XML_FILE))
						continue;
					if (param.Key.Equals("xslt_file"))
						continue;
					if (param.Key.Equals("xslt_string"))
						continue;
					if (param.Key.Equals("save_result_to_variable"))
						continue;
					if (param.Key.Equals("save_result_to_file"))
						continue;
					if (param.Key.Equals("report_error"))
						continue;
					if (param.Key.Equals("use_xml_reader"))
						continue;
					var varVal = Extension.GetParamResolved(param.Key, parameters, modParams, false, "");
					var_args.AddParam(param.Key, "", varVal);
				}

				// Starts from the stylesheet's own xsl:output settings; the clone can be changed
				// without affecting the compiled transform.
				var xws = xs.OutputSettings.Clone();

				if (!string.IsNullOrEmpty(outputEncoding))
				{
					// The name must equal a registered encoding name such as "utf-8" or
					// "iso-8859-1", ignoring case; an unknown name keeps the stylesheet's
					// encoding.
					foreach (var enc in Encoding.GetEncodings())
					{
						if (enc.Name.Equals(outputEncoding, StringComparison.InvariantCultureIgnoreCase))
							xws.Encoding = enc.GetEncoding();
					}
				}

				var ms = new MemoryStream();

				XmlWriter xw = null;
				// Output goes to memory first so the same bytes can be copied to both the file and
				// the variable.
				xw = XmlWriter.Create(ms, xws);

				if (useXmlReader)
				{
					// The reader is closed right after the transform; on an exception the catch
					// block closes it instead.
					xs.Transform(doc_src as XmlReader, var_args, xw, resolver);
					(doc_src as XmlReader).Close();
				}
				else
				{
					xs.Transform(doc_src as XmlDocument, var_args, xw, resolver);
				}

				if (!string.IsNullOrEmpty(saveFile))
				{
					ms.Seek(0, SeekOrigin.Begin);
					// The stream is rewound and decoded with the output encoding, then written
					// with that encoding, so the file keeps the requested encoding.
					File.WriteAllText(saveFile, new StreamReader(ms, xws.Encoding).ReadToEnd(), xws.Encoding);
				}

				if (!string.IsNullOrEmpty(saveVar))
				{
					ms.Seek(0, SeekOrigin.Begin);
					// With use_indirection_for_variable the text is stored in saveVar + "_" and
					// saveVar receives only that name: saveVar "p_out" gives "p_out_" = output
					// text and "p_out" = "p_out_".
					if (useIndirection)
					{
						Extension.SetVariable((saveVar + "_"), new StreamReader(ms, xws.Encoding).ReadToEnd());
						Extension.SetVariable(saveVar, (saveVar + "_"));
					}
					else
					{
						Extension.SetVariable(saveVar, new StreamReader(ms, xws.Encoding).ReadToEnd());
					}
				}

				xw.Close();
				// Success is stored as the string "true", unlike the boolean used by the signing
				// actions.
				if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
			}
			catch (Exception ex)
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "Error transforming XML file " + xmlFile, ex);
				// On failure the XmlReader source is closed here; any error while closing is
				// ignored.
				if (useXmlReader)
				{
					try
					{
						(doc_src as XmlReader).Close();
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Validates each node xpath selects as a standalone fragment, against a schema (the
		/// default, also when use_schema is blank) or a DTD. The result variables are reset first;
		/// exceptions and callback messages are joined with "|" into save_errors_to, and
		/// save_success_to becomes True only when nothing was collected. hideErrors holds the
		/// negation of hide_errors_from_report, so findings are raised when it is true.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{E9324D82-B71C-4A68-9945-DE7197117F8E}", Category = "XML", Subject = "General", Check = "Xml Fragment Validation", Parameters = "xml_file,xpath,use_schema,dtd_or_schema_location,schema_namespace,hide_errors_from_report,save_success_to,save_errors_to", LicKey = "XML")]
		public void ValidateXmlFragment(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams);
			var useSchema = Extension.GetParamResolved("use_schema", parameters, modParams, false, "true");
			if (string.IsNullOrEmpty(useSchema)) useSchema = "true";
			var useSchema_ = Misc.BoolFromString(useSchema);
			var dtdOrSchemaLocation = Extension.GetParamResolved("dtd_or_schema_location", parameters, modParams, false, "");
			var schemaNamespace = Extension.GetParamResolved("schema_namespace", parameters, modParams, false, "");
			var hideErrors = !Misc.BoolFromString(Extension.GetParamResolved("hide_errors_from_report", parameters, modParams, false, "false"));
			var saveSuccess = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var saveErrors = Extension.GetParamResolved("save_errors_to", parameters, modParams, false, "");
			var xmlFile_ = xmlFile;
			if (!string.IsNullOrEmpty(saveSuccess)) Extension.SetVariable(saveSuccess, bool.FalseString);
			if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, "");
			// No finding is raised for a missing file; only save_errors_to receives "File not
			// found:" with the unresolved value.
			xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, xmlFile, false);
			if (string.IsNullOrEmpty(xmlFile))
			{
				if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, "File not found: " + xmlFile_);
				return;
			}
			// The callback list is static and shared, so it must be emptied before this run's
			// callbacks add to it.
			_validationErrors.Clear();

			// Two copies are loaded: nodes are selected from the copy read with
			// DtdProcessing.Ignore, while the copy read with DtdProcessing.Parse only supplies the
			// DOCTYPE the DTD branch copies onto each fragment. A failure there is ignored and
			// leaves an empty document whose DocumentType is null.
			var xmlNoDtd = new XmlDocument();
			var xmlWithDtd = new XmlDocument(); // Required to parse XML fragments!
			// Will load DTD without parsing 
			xmlNoDtd = XmlHelper.LoadXmlFile(xmlFile, DtdProcessing.Ignore);

			try
			{
				// Full DTD parsing here!
				xmlWithDtd = XmlHelper.LoadXmlFile(xmlFile, DtdProcessing.Parse);
			}
			catch
			{
			}

			// Prefixes come from the loaded document through SetNamespaces; xpath can use only
			// those prefixes.
			var nsmgr = new XmlNamespaceManager(xmlNoDtd.NameTable);
			nsmgr.SetNamespaces(xmlNoDtd);

			var allErrors = "";

			foreach (XmlNode node in xmlNoDtd.SelectNodes(xPath, nsmgr))
			{
				if (useSchema_)
				{
					try
					{
						// The file path and the loaded document are passed along with the fragment
						// text; validation messages arrive through ValidationCallback_Fragment and
						// thrown exceptions through the catch.
						XmlHelper.ValidateXmlFragment_Schema(xmlFile, xmlNoDtd, node.OuterXml, ValidationCallback_Fragment, dtdOrSchemaLocation, schemaNamespace);
					}
					catch (Exception ex)
					{
						allErrors = allErrors + ((string.IsNullOrEmpty(allErrors)) ? "" : "|") + ex.Message;
						if (hideErrors) Extension.Finding(activity, implementationIndex, xmlFile, true, ex.Message);
					}
				}
				else
				{
					string frag = "";
					// The fragment's DOCTYPE is the document's own declaration renamed to the node
					// when no location is given, or a SYSTEM declaration pointing at
					// dtd_or_schema_location. Example: "<!DOCTYPE doc SYSTEM "rules.dtd">" and
					// node "section" give "<!DOCTYPE section SYSTEM "rules.dtd">". With neither,
					// the fragment is validated without a DOCTYPE.
					if (xmlWithDtd.DocumentType != null && string.IsNullOrEmpty(dtdOrSchemaLocation))
					{
						frag = xmlWithDtd.DocumentType.OuterXml.Replace(xmlWithDtd.DocumentType.Name, node.Name);
					}
					else if (!string.IsNullOrEmpty(dtdOrSchemaLocation))
					{
						// new Uri needs an absolute path or URI; a relative location throws here,
						// outside the per-node try.
						frag = "<!DOCTYPE " + node.Name + " SYSTEM \"" + new Uri(dtdOrSchemaLocation).AbsoluteUri + "\">";
					}
					try
					{
						XmlHelper.ValidateXmlFragment_DTD(xmlFile, frag, node.OuterXml, ValidationCallback_Fragment, dtdOrSchemaLocation);
					}
					catch (Exception ex)
					{
						allErrors = allErrors + ((string.IsNullOrEmpty(allErrors)) ? "" : "|") + ex.Message;
						if (hideErrors) Extension.Finding(activity, implementationIndex, xmlFile, true, ex.Message);
					}
				}
			}
			// Callback messages are appended after all exception messages, so save_errors_to lists
			// exceptions first.
			foreach (var ve in _validationErrors)
			{
				if (hideErrors) Extension.Finding(activity, implementationIndex, xmlFile, true, ve.ToString());
				allErrors = allErrors + ((string.IsNullOrEmpty(allErrors)) ? "" : "|") + ve;
			}
			if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, allErrors);
			if (!string.IsNullOrEmpty(saveSuccess)) Extension.SetVariable(saveSuccess, string.IsNullOrEmpty(allErrors) ? bool.TrueString : bool.FalseString);
		}

		/// <summary>
		/// Validates a whole file against a schema, optionally through a local schema cache, or
		/// against a DTD. Variables are reset first and errors are gathered as in
		/// ValidateXmlFragment: one thrown exception plus all callback messages, joined with "|",
		/// each raised as a finding when hideErrors (the negated hide_errors_from_report) is true.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{A0674881-E934-4B07-B574-E4F5B5DFA704}", Category = "XML", Subject = "General", Check = "Single Xml Validation", Parameters = "xml_file,use_schema,dtd_or_schema_location,schema_namespace,cache_location,hide_errors_from_report,save_success_to,save_errors_to", LicKey = "XML")]
		public void ValidateXml(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);
			// use_schema is resolved without a default here.
			var useSchema = Misc.BoolFromString(Extension.GetParamResolved("use_schema", parameters, modParams));
			var dtdOrSchemaLocation = Extension.GetParamResolved("dtd_or_schema_location", parameters, modParams, false, "");
			var schemaNamespace = Extension.GetParamResolved("schema_namespace", parameters, modParams, false, "");
			var cacheLocation = Extension.GetParamResolved("cache_location", parameters, modParams, false, "");
			var hideErrors = !Misc.BoolFromString(Extension.GetParamResolved("hide_errors_from_report", parameters, modParams, false, "false"));
			var saveSuccess = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var saveErrors = Extension.GetParamResolved("save_errors_to", parameters, modParams, false, "");
			var xmlFile_ = xmlFile;

			if (!string.IsNullOrEmpty(saveSuccess)) Extension.SetVariable(saveSuccess, bool.FalseString);
			if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, "");

			xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, xmlFile, false);
			if (string.IsNullOrEmpty(xmlFile))
			{
				if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, "File not found: " + xmlFile_);
				return;
			}
			_validationErrors.Clear();
			var allErrors = "";
			try
			{
				if (useSchema)
				{
					// A non-empty cache_location selects the cached schema variant; otherwise the
					// schema goes through ValidateXmlFile_Schema.
					if (!string.IsNullOrEmpty(cacheLocation))
						XmlHelper.ValidateXmlFile_Schema_LocalCache(xmlFile, ValidationCallback, cacheLocation, dtdOrSchemaLocation, schemaNamespace);
					else
						XmlHelper.ValidateXmlFile_Schema(xmlFile, ValidationCallback, dtdOrSchemaLocation, schemaNamespace);
				}
				else
				{
					XmlHelper.ValidateXmlFile_DTD(xmlFile, ValidationCallback, dtdOrSchemaLocation);
				}
			}
			catch (Exception ex)
			{
				allErrors = allErrors + ((string.IsNullOrEmpty(allErrors)) ? "" : "|") + ex.Message;
				if (hideErrors) Extension.Finding(activity, implementationIndex, xmlFile, true, ex.Message);
			}
			foreach (var ve in _validationErrors)
			{
				if (hideErrors) Extension.Finding(activity, implementationIndex, xmlFile, true, ve.ToString());
				allErrors = allErrors + ((string.IsNullOrEmpty(allErrors)) ? "" : "|") + ve;
			}
			if (!string.IsNullOrEmpty(saveErrors)) Extension.SetVariable(saveErrors, allErrors);
			if (!string.IsNullOrEmpty(saveSuccess)) Extension.SetVariable(saveSuccess, string.IsNullOrEmpty(allErrors) ? bool.TrueString : bool.FalseString);

		}

		/// <summary>
		/// Static, so all instances share one list; the validation actions clear it at their start
		/// and read it after the XmlHelper calls return, relying on the callbacks having run by
		/// then.
		/// </summary>
		private static List<string> _validationErrors = new List<string>();

		/// <summary>
		/// Callback for whole-file validation; the localized format receives line, column and
		/// message as {0}, {1} and {2}.
		/// </summary>
		public void ValidationCallback(string line, string column, string message)
		{
			_validationErrors.Add(string.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
		}

		/// <summary>
		/// Callback for fragment validation; the format receives the message as {0} and the context
		/// as {1}.
		/// </summary>
		public void ValidationCallback_Fragment(string context, string message)
		{
			_validationErrors.Add(string.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_fragment_validation_error"), message, context));
		}

		/// <summary>
		/// Writes the XPath location of the first node xpath selects relative to the loop node, as
		/// built by XmlHelper.GetXPathFromNavCursor. save_success_to is set to "true" before the
		/// work; failures go to HandleError with findings unless hide_findings is set. ignore_root
		/// keeps the text from its first "/", otherwise a leading "/" is ensured: if the helper
		/// returns "root/a/b", the result is "/a/b" or "/root/a/b".
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{3F988BD0-7A63-473D-B32E-48A39E5CA1F3}", Category = "XML", Subject = "Loop context", Check = "Loop Context: Get XPath", Parameters = "xml_file,xpath,parse_dtd,save_result_to_variable,save_error_to,hide_findings,save_success_to,loop_var_name", LicKey = "XML")]
		public void GetXPath(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", parameters, modParams, false, "").Trim();
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var loopVar = Extension.GetParam("loop_var_name", parameters, modParams, "loop_variable").Trim();
			var ignoreRoot = Misc.BoolFromString(Extension.GetParamResolved("ignore_root", parameters, modParams, false, "false"));
			if (string.IsNullOrEmpty(loopVar)) loopVar = "loop_variable";
			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
			if (!string.IsNullOrEmpty(saveResultToVariable))
			{
				try
				{
					var node = (XmlNode)modParams[loopVar].Value;
					var nav = node.CreateNavigator();
					// No namespace manager is passed, so prefixed steps throw; a path matching
					// nothing gives null and a NullReferenceException, both ending in HandleError.
					var doc = XmlHelper.GetXPathFromNavCursor(nav.SelectSingleNode(xPath).UnderlyingObject);
					try
					{
						// With no "/" in the text IndexOf returns -1, Substring throws and the
						// result becomes empty.
						if (ignoreRoot) doc = doc.Substring(doc.IndexOf("/"));
					}
					catch
					{
						doc = "";
					}
					if (!ignoreRoot && !doc.StartsWith("/")) doc = "/" + doc;
					Extension.SetVariable(saveResultToVariable, doc);
				}
				catch (Exception ex)
				{
					Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Error", ex);
				}
			}
			else
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_variable_to_save_result", "Missing variable to store result"));
			}
		}

		/// <summary>
		/// Converts an XML file to JSON with Json.NET, which turns attributes into "@" properties,
		/// text beside attributes into "#text" and repeated sibling elements into arrays. A root
		/// shaped &lt;array&gt;&lt;arrayItem/&gt;...&lt;/array&gt; (names configurable) is reduced
		/// to the item array. target_type parameters then convert selected string values to
		/// numbers, booleans or null. The JSON goes by indirection to save_result_to_var and/or to
		/// save_result_to_file.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{CBDA252C-519E-4867-9C1A-377A2BFA3568}", Category = "XML", Subject = "General", Check = "XML to JSON", Parameters = "save_error_to,save_success_to,report_error,save_result_to_file,save_result_to_var,xml_file,parse_dtd,array_root_element,array_item_element,target_type", LicKey = "XML")]
		public void TransformXmlToJson(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var saveResultToVar = Extension.GetParamResolved("save_result_to_var", parameters, modParams, false, "").Trim();
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
			var xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false, "").Trim();
			var parseDtd = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true"));
			var arrayRootElement = Extension.GetParamResolved("array_root_element", parameters, modParams, false, string.Empty);
			var arrayItemElement = Extension.GetParamResolved("array_item_element", parameters, modParams, false, string.Empty);

			if (string.IsNullOrEmpty(arrayRootElement))
			{
				arrayRootElement = "array";
			}

			if (string.IsNullOrEmpty(arrayItemElement))
			{
				arrayItemElement = "arrayItem";
			}

			// save_success_to is set to "true" at the start; on failure HandleError receives its
			// name.
			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
			if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable(saveResultToVar, "");
			if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");

			try
			{
				var doc = Extension.GetXmlDocument(xmlFile, parseDtd, activity);
				if (doc == null)
					throw new Exception(I18N.L10NEx("i18n_txt_rpt_error_loading_xml_file", "XML file could not be loaded."));
				
				var json = JsonConvert.SerializeXmlNode(doc);

				JToken jToken = JToken.Parse(json);
				// Example: <array><arrayItem>1</arrayItem><arrayItem>2</arrayItem></array>
				// serializes to {"array":{"arrayItem":["1","2"]}} and is reduced to ["1","2"]. A
				// single arrayItem serializes as a plain value rather than an array, so it is not
				// reduced; nor is an array element with further children or attributes.
				var children = jToken[arrayRootElement];
				var array = children?[arrayItemElement];

				if (array is JArray && children.Children().Count() == 1)
				{
					jToken = array;
				}

				// Every key starting with target_type counts (target_type, target_type_1, ...),
				// each holding "Type:JSONPath", split at the first ":" only so the path may
				// contain colons. Example: "Integer:$..age" turns every age string into an
				// integer.
				foreach (var parameter in parameters)
				{
					if (!parameter.Key.StartsWith("target_type"))
					{
						continue;
					}
					var targetTypeString = Extension.GetParamResolved(parameter.Key, parameters, modParams, false, string.Empty);
					if (string.IsNullOrEmpty(targetTypeString))
					{
						continue;
					}

					string[] typeAndPath = targetTypeString.Split(new []{':'}, 2);
					if (typeAndPath.Length != 2)
					{
						Logger.WarnFormat("Parameter \"{0}\" should contain a type and a path separated by \":\", but was \"{1}\".", parameter.Key, targetTypeString);
						continue;
					}

					// Enum.TryParse is case-sensitive, so the type must be written as the
					// JTokenType member, e.g. "Integer" not "integer"; an unknown or unsupported
					// type stops the whole action before any output is saved.
					if (!Enum.TryParse(typeAndPath[0], out JTokenType targetType))
					{
						Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_error_json_type_unknown", typeAndPath[0]));
						return;
					}

					switch (targetType)
					{
						case JTokenType.Integer:
						case JTokenType.Float:
						case JTokenType.Boolean:
						case JTokenType.Null:
							break;
						default:
							Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_error_json_type_invalid", typeAndPath[0]));
							return;
					}

					foreach (var property in jToken.SelectTokens(typeAndPath[1]))
					{
						// Values are parsed with the invariant culture, so "3.5" converts to a
						// float while "3,5" fails; a failed parse throws a FormatException with a
						// localized message, which the outer catch reports.
						var oldValue = property.Value<string>();
						JToken newValue;
						try
						{
							switch (targetType)
							{
								case JTokenType.Integer:
									newValue = new JValue(int.Parse(oldValue, CultureInfo.InvariantCulture));
									break;
								case JTokenType.Float:
									newValue = new JValue(double.Parse(oldValue, CultureInfo.InvariantCulture));
									break;
								case JTokenType.Boolean:
									newValue = new JValue(Misc.BoolFromString(oldValue));
									break;
								case JTokenType.Null:
									newValue = JValue.CreateNull();
									break;
								default:
									continue;
							}
						}
						catch (Exception ex)
						{
							throw new FormatException(string.Format(I18N.L10N("i18n_txt_rpt_error_json_conversion_error"), oldValue, targetType), ex);
						}

						if (newValue != null)
						{
							property.Replace(newValue);
						}
					}

				}

				// ToString formats the JSON indented.
				json = jToken.ToString();

				if (!string.IsNullOrEmpty(saveResultToVar))
				{
					// The JSON is always stored by indirection: the text goes into the variable
					// named with a trailing "_" and save_result_to_var receives that name.
					Extension.SetVariable(saveResultToVar + "_", json);
					Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
				}
				if (!string.IsNullOrEmpty(saveResultToFile))
					File.WriteAllText(saveResultToFile, json);
			}
			catch (Exception ex)
			{
				Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_error_xml_to_json"), ex);
			}

		}

		/// <summary>
		/// Converts JSON from a variable or file into XML with Json.NET and writes it by
		/// indirection to save_result_to_var and/or to save_result_to_file. A top-level array is
		/// wrapped first; a top-level object must have exactly one property, which becomes the root
		/// element, or Json.NET throws. save_success_to starts as "false" and becomes "true" at the
		/// end; errors go through SetError.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{6E0EB71A-9635-41E8-86E3-25AE98E2506C}", Category = "XML", Subject = "General", Check = "JSON to XML", Parameters = "save_error_to,save_success_to,report_error,save_result_to_file,save_result_to_var,json_file,array_root_element,array_item_element", LicKey = "XML")]
		public void TransformJsonToXml(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			var saveResultToVar = Extension.GetParamResolved("save_result_to_var", parameters, modParams, false, "").Trim();
			var saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
			var reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
			var jsonFile = Extension.GetParamResolved("json_file", parameters, modParams, false, "").Trim();
			var arrayRootElement = Extension.GetParamResolved("array_root_element", parameters, modParams, false, string.Empty);
			var arrayItemElement = Extension.GetParamResolved("array_item_element", parameters, modParams, false, string.Empty);

			if (string.IsNullOrEmpty(arrayRootElement))
			{
				arrayRootElement = "array";
			}

			if (string.IsNullOrEmpty(arrayItemElement))
			{
				arrayItemElement = "arrayItem";
			}

			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");
			if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable(saveResultToVar, "");
			if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");

			var json = "";

			// A json_file value starting with "p_" or "r_" is read as a variable name; if that
			// variable is empty, the same value is then tried as a file path.
			if (jsonFile.StartsWith("p_") || jsonFile.StartsWith("r_"))
			{
				json = Extension.GetVariable<string>(jsonFile);
			}

			try
			{
				if (string.IsNullOrEmpty(json))
				{
					if (!File.Exists(jsonFile))
						throw new Exception(I18N.L10NEx("i18n_txt_rpt_error_missing_json_file", "JSON file not found."));
					// load whole file at once, better performance
					using (var jsonReader = new StreamReader(jsonFile))
					{
						json = jsonReader.ReadToEnd();
					}
				}
				// Fix JSON if it was an array, so that its items end up below a single root element.
				if (json.Trim().StartsWith("["))
				{
					// Example: [1,2] becomes {"arrayItem": [1,2]}, deserialized under root "array"
					// into <array> holding two arrayItem elements; the true argument adds
					// Json.NET's json:Array attribute so a one-item array still converts back to
					// an array.
					json = "{ \"" + arrayItemElement + "\": " + json + " }";
					var doc = JsonConvert.DeserializeXmlNode(json, arrayRootElement, true);
					if (!string.IsNullOrEmpty(saveResultToVar))
					{
						Extension.SetVariable(saveResultToVar + "_", doc.OuterXml);
						Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
					}
					if (!string.IsNullOrEmpty(saveResultToFile)) doc.Save(saveResultToFile);
				}
				else
				{
					var doc = JsonConvert.DeserializeXmlNode(json);
					if (!string.IsNullOrEmpty(saveResultToVar))
					{
						Extension.SetVariable(saveResultToVar + "_", doc.OuterXml);
						Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
					}
					if (!string.IsNullOrEmpty(saveResultToFile)) doc.Save(saveResultToFile);
				}

				if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
			}
			catch (Exception ex)
			{
				SetError(activity, implementationIndex, ex, "Error while transforming JSON to XML", reportError, saveErrorTo);
			}
		}

		/// <summary>
		/// Selects tokens with a JSONPath expression and stores their texts joined with
		/// result_separator (default ","), plus optionally the token count. With no_json_parse the
		/// JSON is read as a JObject without date parsing, so date-like strings stay as written,
		/// and booleans are lowercased; otherwise JToken.Parse is used and the default token texts
		/// are joined. Example for [true,false] under $.items[*]: "true,false" with no_json_parse,
		/// "True,False" without.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{5D979503-4E02-4912-859A-8FF58A0FB35F}", Category = "XML", Subject = "General", Check = "Retrieve Data from JSON", Parameters = "save_error_to,save_success_to,report_error,save_result_to_file,save_result_to_var,json_file,json_path,save_result_count_to,result_separator,no_json_parse", LicKey = "XML")]
		public void RetrieveDataFromJson(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> parameters = activity.Implementations[implementationIndex].ActionParameters;
			string saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams, false, "").Trim();
			string saveResultToVar = Extension.GetParamResolved("save_result_to_var", parameters, modParams, false, "").Trim();
			string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
			bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));
			string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
			string jsonFile = Extension.GetParamResolved("json_file", parameters, modParams, false, "").Trim();
			string jsonPath = Extension.GetParamResolved("json_path", parameters, modParams, false, "").Trim();
			bool noJsonParse = Misc.BoolFromString(Extension.GetParamResolved("no_json_parse", parameters, modParams, false, "false").Trim());
			string saveResultCountTo = Extension.GetParamResolved("save_result_count_to", parameters, modParams, false, "").Trim();
			string resultSeparator = Extension.GetParamResolved("result_separator", parameters, modParams, false, "");

			if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");
			if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable(saveResultToVar, "");
			if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");

			if (string.IsNullOrEmpty(resultSeparator)) resultSeparator = ",";

			string json = "";
			
			// Same variable-or-file rule as TransformJsonToXml: "p_" and "r_" values are read as
			// variable names, with the file path as fallback when the variable is empty.
			if (jsonFile.StartsWith("p_") || jsonFile.StartsWith("r_"))
			{
				json = Extension.GetVariable<string>(jsonFile);
			}

			try
			{
				// An empty json_path stops the action before any file is read.
				if (string.IsNullOrEmpty(jsonPath))
					throw new Exception(I18N.L10NEx("i18n_txt_rpt_error_missing_jsonpath", "JSONPath not specified."));
				if (string.IsNullOrEmpty(json))
				{
					if (!File.Exists(jsonFile))
						throw new Exception(I18N.L10NEx("i18n_txt_rpt_error_missing_json_file", "JSON file not found."));
					// load whole file at once, better performance
					using (var jsonReader = new StreamReader(jsonFile))
					{
						json = jsonReader.ReadToEnd();
					}
				}

				string value = "";
				IEnumerable<JToken> selectedTokens;


				if (noJsonParse)
				{
					// DeserializeObject<JObject> throws when the top level is an array, so this
					// mode needs a JSON object.
					var jsonDoc = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings()
						{ DateParseHandling = DateParseHandling.None });
					selectedTokens = jsonDoc.SelectTokens(jsonPath);
					foreach (var selectedToken in selectedTokens)
					{
						var selectedTokenVal = selectedToken.ToString();
						if (selectedTokenVal == "True" || selectedTokenVal == "False")
						{
							value = value + selectedTokenVal.ToLower() + resultSeparator;
						}
						else
						{
							value = value + selectedTokenVal + resultSeparator;
						}
					}
					// Removes the separator added after the last token; nothing is removed when no
					// token matched.
					if (value.Length > 0) value = value.Remove(value.Length - resultSeparator.Length);
				}
				else
				{
					JToken jToken = JToken.Parse(json);
					selectedTokens = jToken.SelectTokens(jsonPath);
					value = string.Join(resultSeparator, selectedTokens);
				}


				if (!string.IsNullOrEmpty(saveResultCountTo))
				{
					// Count enumerates the JSONPath selection again; the stored value is the
					// number of tokens, not the length of the text.
					Extension.SetVariable(saveResultCountTo, selectedTokens.Count());
				}

				if (!string.IsNullOrEmpty(saveResultToFile))
				{
					File.WriteAllText(saveResultToFile, value);
				}

				if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable(saveResultToVar, value);
				if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
			}
			catch (Exception ex)
			{
				SetError(activity, implementationIndex, ex, "Error while retrieving data from JSON", reportError, saveErrorTo);
			}
		}

		/// <summary>
		/// Reports an exception for the JSON actions: as a finding when reportError is set, as
		/// "subject / message" in saveErrorTo, and in the log. A subject starting with "i18n" is
		/// treated as a localization key, localized for the variable and wrapped for the finding;
		/// the exception message is also passed through I18N.L10N.
		/// </summary>
		private void SetError(IWorkflowActivity activity, int implementationIndex, Exception exc, string subject, bool reportError, string saveErrorTo)
		{
			var subj = string.IsNullOrEmpty(subject) ? "Error" : subject;
			var subjectAdd = subj;
			if (subject.StartsWith("i18n"))
			{
				subj = I18N.L10N(subject);
				subjectAdd = I18N.AddWrapper(subject);
			}

			var excMessage = I18N.L10N(exc.Message);
			if (reportError) Extension.Finding(activity, implementationIndex, subjectAdd, false, I18N.AddWrapper(exc.Message));
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				if (string.IsNullOrEmpty(subject))
				{
					Extension.SetVariable(saveErrorTo, excMessage);
				}
				else
				{
					Extension.SetVariable(saveErrorTo, subj + " / " + excMessage);
				}
			}
			Logger.Error(subj, exc);
		}

		private static ILog Logger => LoggerLazy.Value;

		/// <summary>
		/// Entry point the host calls before any action: builds Extension from the imported profile
		/// and runtime data and empties the external enumeration cache, so enumeration files are
		/// read again after each initialization.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "", Category = "XML", Subject = "General", Check = "", Parameters = "", LicKey = "XML")]
		public void Initialize(string context = null)
		{
			Extension = new Extension(this._profileData, this._runtimeData);
			if (_externalEnums != null)
				_externalEnums.Clear();
			else
				_externalEnums = new Dictionary<string, HashSet<string>>();
		}

		#region Check XPath Value

		/// <summary>
		/// Checks xpath in every selected backbone or regex-matched file through CheckXPathValue.
		/// Findings are always shown and no error variable is used; load problems are reported only
		/// in regex mode, where report_load_problem is passed on, while backbone files that fail to
		/// load are skipped silently. custom_value is resolved twice with different flags:
		/// customValue drives the regex and marker tests, customValue_ is the text compared or
		/// invoked.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{8AAC9B8C-7054-4089-9A70-29B5C5696510}", Category = "XML", Subject = "General", Check = "Check XPath Value (Backbones)", Parameters = "backbones,xpath,custom_value,custom_relation,xpath_ext_enum,save_result_to,report_load_problem,findings_helper,concat_chars,parse_dtd,namespaces,database_subject_code,database_item_id,database_item_type", LicKey = "XML")]
		public void CheckXPathValue_Backbones(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var backbones = Extension.GetParamResolved(P_BACKBONES, parameters, modParams);
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams);
			var customValue = Extension.GetParamResolved(P_CUSTOM_VALUE, parameters, modParams, true);
			var customRelation = Extension.GetParamResolved(P_CUSTOM_RELATION, parameters, modParams);
			var saveTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams).Trim();
			var parseDtd = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams));
			var reportLoadProblem = Misc.BoolFromString(Extension.GetParamResolved("report_load_problem", parameters, modParams, false, "false"));
			var helpText = Extension.GetParamResolved("findings_helper", parameters, modParams, false, "").Trim();
			var concatChars = Extension.GetParamResolved("concat_chars", parameters, modParams, false, "");
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, ""); // list of NS
			var extEnum = Extension.GetParamResolved("xpath_ext_enum", parameters, modParams, false, "");
			// The default path "//item/value" fits enumeration documents whose item elements each
			// hold a value child.
			if (string.IsNullOrEmpty(extEnum)) extEnum = @"//item/value";
			var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, parameters, modParams, false, "");
			var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, parameters, modParams, false, "");
			var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, parameters, modParams, false, "");
			var customValue_ = Extension.GetParamResolved(P_CUSTOM_VALUE, parameters, modParams, false);
			if (!backbones.StartsWith("[regex]"))
			{
				var identifiedBackbones = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
				var defs = _profileData.BackboneDefinitions;
				if (identifiedBackbones == null)
				{
					Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, new string[] { I18N.AddWrapper("i18n_rpt_no_backbones_found") });
					return;
				}

				var j = 0;

				foreach (var backbone in identifiedBackbones)
				{
					// Progress counts every backbone in the list, matching or not.
					activity.ReportProgress(Path.GetFileName(backbone.FileName), j++, identifiedBackbones.Count);
					if (string.IsNullOrEmpty(backbone.Sequence) && (backbone.Id.StartsWith(backbones) || backbones.Length == 0))
					{
						// The relation is passed unchanged, so its case must match the
						// CustomRelation names exactly.
						CheckXPathValue(activity, implementationIndex, backbone.FileName, xPath, customValue, customValue_, customRelation, extEnum, saveTo, parseDtd, helpText, concatChars, namespaces, false, false, "", databaseSubjectCode, databaseItemId, databaseItemType);
					}
				}
			}
			else
			{
				var files = IO.EnumerateFiles(Extension.GetVariable<string>("r_sequence_path"), "*", SearchOption.AllDirectories,
					backbones.Replace("[regex]", ""));

				foreach (var f in files)
				{
					CheckXPathValue(activity, implementationIndex, f, xPath, customValue, customValue_, customRelation, extEnum, saveTo, parseDtd, helpText, concatChars, namespaces, reportLoadProblem, false, "", databaseSubjectCode, databaseItemId, databaseItemType);
				}
			}
		}

		/// <summary>
		/// Single-file variant of the XPath value check. The relation is lowercased, so "EQ" works;
		/// report_missing_file governs both the missing-file finding and the load-problem report,
		/// hide_findings suppresses findings, and exceptions from the check, such as an invalid
		/// regex or XPath, are logged, reported and appended to save_error_to.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{B878A0EE-B877-43C1-8236-55761FD2556A}", Category = "XML", Subject = "General", Check = "Check XPath Value (single Xml file)", Parameters = "xml_file,xpath,custom_value,custom_relation,xpath_ext_enum,save_result_to,report_missing_file,findings_helper,concat_chars,parse_dtd,namespaces,hide_findings,save_error_to,database_subject_code,database_item_id,database_item_type", LicKey = "XML")]
		public void CheckXPathValue_SingleFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var file = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams);
			var customValue = Extension.GetParamResolved(P_CUSTOM_VALUE, parameters, modParams, true);
			var customRelation = Extension.GetParamResolved(P_CUSTOM_RELATION, parameters, modParams).ToLower();
			var saveTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams).Trim();
			var helpText = Extension.GetParamResolved("findings_helper", parameters, modParams, false, "").Trim();
			var concatChars = Extension.GetParamResolved("concat_chars", parameters, modParams, false, "");
			var namespaces = Extension.GetParamResolved("namespaces", parameters, modParams, false, ""); // list of NS
			var extEnum = Extension.GetParamResolved("xpath_ext_enum", parameters, modParams, false, "");
			var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
			var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "");
			var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, parameters, modParams, false, "");
			var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, parameters, modParams, false, "");
			var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, parameters, modParams, false, "");
			if (string.IsNullOrEmpty(extEnum)) extEnum = @"//item/value";
			var customValue_ = Extension.GetParamResolved(P_CUSTOM_VALUE, parameters, modParams, false);
			var parseDtd = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams));
			var reportMissingFile = Extension.GetParamResolved("report_missing_file", parameters, modParams, true, "true");
			if (string.IsNullOrEmpty(reportMissingFile)) reportMissingFile = "true";
			var rmf = Misc.BoolFromString(reportMissingFile);
			var _file = file;
			file = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implementationIndex, file, rmf && !hideFindings);
			if (string.IsNullOrEmpty(file))
			{
				AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + _file);
				return;
			}
			try
			{
				CheckXPathValue(activity, implementationIndex, file, xPath, customValue, customValue_, customRelation, extEnum, saveTo, parseDtd, helpText, concatChars, namespaces, rmf, hideFindings, saveErrorTo, databaseSubjectCode, databaseItemId, databaseItemType);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, new string[] { ex.Message });
				AddToErrorVariable(saveErrorTo, ex.Message);
			}
		}

		/// <summary>
		/// Stores xpath in Extension.XPathHelper under id, replacing any earlier path with the same
		/// id; the stored paths are not read in this class.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{E23F5AFA-DBEC-48EA-8E12-D15F2F5897E8}", Category = "XML", Subject = "General", Check = "Add XPath Helper", Parameters = "xpath,id", LicKey = "XML")]
		public void AddXPathHelper(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
			var parameters = activity.Implementations[implementationIndex].ActionParameters;
			var xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false, "");
			var helperId = Extension.GetParamResolved("id", parameters, modParams, true, "");
			if (!Extension.XPathHelper.ContainsKey(helperId))
				Extension.XPathHelper.Add(helperId, "");
			Extension.XPathHelper[helperId] = xPath;
		}

		#region Check XPath Value (regExp)

		/// <summary>
		/// Evaluates xPath on one file and judges the result against customValue by the relation,
		/// dispatching on the compiled expression's return type. Booleans fail when false; numbers
		/// are rounded to an int and compared as text; a string is compared once; node sets are
		/// compared node by node with per-node placeholders and numbered findings. Passing values
		/// can be saved to saveTo, appended with concatChars for concat, and relation invoke runs
		/// the item named in custom_value per node.
		/// </summary>
		private void CheckXPathValue(IWorkflowActivity activity, int implementationIndex, string file, string xPath, string customValue, string customValueUnhandled, string relation, string xPathExtEnum, string saveTo, bool parseDTD, string findingsHelp, string concatChars, string namespaces, bool reportLoadProblem, bool hideFindings, string saveErrorTo, string databaseSubjectCode, string databaseItemId, string databaseItemType)
		{
			// Get the XPath navigator
			var nav = Extension.GetXPathNavigator(file, parseDTD, activity, namespaces);
			var nsmgr = Extension.GetXmlNameSpaceManager(file, parseDTD, namespaces);
			// Unreadable files are silently skipped unless reportLoadProblem is set.
			if (nsmgr == null || nav == null)
			{
				if (reportLoadProblem)
				{
					var appPath = Extension.GetVariable<string>("r_app_path", "?");
					if (!string.IsNullOrEmpty(appPath)) file = file.Replace(appPath, "");

					if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file);
					AddToErrorVariable(saveErrorTo, I18N.L10N("i18n_rpt_cannot_load_file") + ":" + file);
				}
				return;
			}

			var rel = CustomRelation.notset;
			// TryParse sets rel to notset when the text is not a member name, so an unknown
			// relation behaves like a plain regex match.
			Enum.TryParse(relation, out rel);
			// "^$" matches only the empty string; it stays in use when custom_value is an
			// enumeration marker, so with relation notset only empty values pass.
			var rex = new Regex("^$");

			// Do something with each value
			var xPathExpr = nav.Compile(xPath);

			// Compiling reveals the result type before evaluation: "//item" is a node set,
			// "count(//item)" a number, "string(//a)" a string and "//a = 'x'" a boolean.
			switch (xPathExpr.ReturnType)
			{
				case XPathResultType.Boolean:
					// A false result is reported against the file without any custom value
					// comparison; saveTo then receives the boolean itself.
					if (!(bool)nav.Evaluate(xPathExpr.Expression, nsmgr))
					{
						var appPath = Extension.GetVariable<string>("r_app_path", "?");

						if (string.IsNullOrEmpty(appPath)) appPath = "?";

						if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE"), false, new string[] { file.Replace(appPath, "") });
						AddToErrorVariable(saveErrorTo, file.Replace(appPath, ""));
					}

					if (!string.IsNullOrEmpty(saveTo))
					{
						Extension.SetVariable<bool>(saveTo, (bool)nav.Evaluate(xPathExpr.Expression, nsmgr));
					}
					break;
				case XPathResultType.NodeSet:
					{
						var nodeIt = nav.Select(xPath, nsmgr);

						// A custom_value without enumeration marker or {{xpath:}} placeholder is
						// compiled once for all nodes; a pattern with placeholders is rebuilt for
						// every node below.
						if (!customValue.StartsWith("[custom_enum") && !customValue.Contains("{{xpath:")) rex = new Regex(customValue);

						var j = 0;
						var prefix = "";
						while (nodeIt.MoveNext())
						{
							var val = nodeIt.Current.ToString();

							// Replace Value from xpath
							if (customValue.Contains("{{xpath:"))
							{
								// Example: "^{{xpath:@min}}\d*$" on a node with min="5" becomes
								// "^5\d*$". The node value is inserted as is, so regex
								// metacharacters in it take effect.
								rex = new Regex(ResolveRelativeXPaths(customValue, nodeIt.Current));
							}

							// Replace external value from xpath
							var extNodeVal = ResolveExtNodeReference(xPathExtEnum, nodeIt.Current, nsmgr);

							// The external enumeration path above has its {…} placeholders
							// resolved against this node. With relation invoke no comparison is
							// made and every node counts as passing.
							if (!rel.Equals(CustomRelation.invoke) && !CompareToCustomValue(activity, rex, val, extNodeVal, rel, customValueUnhandled))
							{
								string nodeIt_Name;
								// The finding quotes the node's markup when under 1000 characters,
								// otherwise only its name.
								if (nodeIt.Current.OuterXml.Length < 1000)
								{
									nodeIt_Name = nodeIt.Current.OuterXml;
								}
								else
								{
									nodeIt_Name = nodeIt.Current.Name;
								}

								prefix = "";
								j++;
								// j counts failing nodes only, so with several selected nodes the
								// failures are numbered "[01] ", "[02] ", ...; a findings_helper
								// starting with "^ " turns numbering off and the marker is
								// removed.
								if (nodeIt.Count > 1 && !findingsHelp.StartsWith("^ ")) prefix = "[" + j.ToString("00") + "] ";
								var tempFindingsHelp = (findingsHelp.StartsWith("^ ")) ? findingsHelp.Substring(2) : findingsHelp;
								XPathNavigator parentNav = null;
								// A node named "leaf" is its own parent for the check below;
								// otherwise the parent is taken, and for attributes the parent's
								// markup (or its name, at 1000 characters or more) is appended
								// after " ===> ".
								if (nodeIt.Current.Name.Equals("leaf")) parentNav = nodeIt.Current; else
								{
									parentNav = nodeIt.Current.SelectSingleNode("..");
									if (nodeIt.Current.NodeType.Equals(XPathNodeType.Attribute))
									{
										if (parentNav.OuterXml.Length < 1000)
										{
											nodeIt_Name = nodeIt_Name + " ===> " + parentNav.OuterXml;
										}
										else
										{
											nodeIt_Name = nodeIt_Name + " [" + parentNav.Name + "] ";
										}
									}
								}

								// findings_helper may contain {name()} and {local-name()},
								// replaced with the failing node's names.
								tempFindingsHelp = tempFindingsHelp.Replace("{name()}", nodeIt.Current.Name);
								tempFindingsHelp = tempFindingsHelp.Replace("{local-name()}", nodeIt.Current.LocalName);

								var appPath = Extension.GetVariable<string>("r_app_path", "?");
								var file_ = file;
								if (!string.IsNullOrEmpty(Extension.GetVariable<string>("r_app_path", "?")))
									file_ = file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "");
								// Three ways to describe a failure: the leaf description when the
								// parent is a "leaf" element, the node text otherwise, and the
								// file path when that text is empty, in which case the wrapped
								// see-files text is passed where the other branches pass the file
								// path.
								if (parentNav != null && parentNav.LocalName.Equals("leaf"))
								{
									if (!hideFindings)
									{
										var findingsHelpInfo = Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, Extension.GetLeafDescriptionFromNav(parentNav, nsmgr));
										Extension.Finding(activity, implementationIndex, findingsNavInfo, file_, false, new string[] { findingsHelpInfo });
									}
									AddToErrorVariable(saveErrorTo, Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, null, null, null, out var findingsNavInfo2, true, Extension.GetLeafDescriptionFromNav(parentNav, nsmgr)));
								}
								else if (!string.IsNullOrEmpty(nodeIt_Name))
								{
									if (!hideFindings)
									{
										var findingsHelpInfo = prefix + Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, nodeIt_Name);
										Extension.Finding(activity, implementationIndex, findingsNavInfo, file_, false, new string[] { findingsHelpInfo });
									}
									AddToErrorVariable(saveErrorTo, Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, null, null, null, out var findingsNavInfo2, true, nodeIt_Name));
								}
								else
								{
									if (string.IsNullOrEmpty(appPath)) appPath = "?";
									if (!hideFindings)
									{
										var findingsHelpInfo = prefix + Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, file.Replace(appPath, ""));
										Extension.Finding(activity, implementationIndex, findingsNavInfo, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_see_files"), false, new string[] { findingsHelpInfo });
									}
									AddToErrorVariable(saveErrorTo, Extension.GetFindingsHelpInfo(nodeIt.Current, nsmgr, tempFindingsHelp, null, null, null, out var findingsNavInfo2, true, file.Replace(appPath, "")));
								}
							}
							else if (!string.IsNullOrEmpty(saveTo))
							{
								// Append value to saveTo?
								var saveValue = "";
								// With concat, the value is appended to whatever saveTo already
								// holds, separated by concatChars: "a" then "b" with ";" give
								// "a;b". The variable is never cleared here, so values from
								// earlier files or runs stay in front; other relations overwrite
								// it, leaving the last passing node's value.
								if (rel.Equals(CustomRelation.concat))
								{
									saveValue = Extension.GetVariable<string>(saveTo);
									if (saveValue.Length > 0) saveValue += concatChars;
								}
								saveValue += val;
								Extension.SetVariable<string>(saveTo, saveValue);
								// invoke runs only when saveTo is given, because this branch is
								// entered only then; the node's value is stored first so the
								// invoked item can read it.
								if (rel.Equals(CustomRelation.invoke))
								{
									var engine = Extension.GetVariable<IWorkflowEngineListener>("r_local_engine_listener");
									_runtimeData.Set("r_invoke_item_context_activity", ((IWorkflowItem)activity).GUID);
									engine.RunItem(customValueUnhandled);
									_runtimeData.Set("r_invoke_item_context_activity", "");
								}
							}
						}
						break;
					}
				case XPathResultType.Number:
					{
						// Convert.ToInt32 rounds halves to the even integer (2.5 gives 2) and
						// throws OverflowException for NaN, e.g. a sum over non-numeric text. For
						// numbers and strings the external enumeration path is passed without
						// placeholder resolution.
						var r = (double)nav.Evaluate(xPathExpr.Expression, nsmgr);
						if (!customValue.StartsWith("[custom_enum")) rex = new Regex(customValue);
						// Test against value from file
						if (!CompareToCustomValue(activity, rex, Convert.ToInt32(r).ToString(), xPathExtEnum, rel, customValueUnhandled))
						{
							var appPath = Extension.GetVariable<string>("r_app_path", "?");

							if (string.IsNullOrEmpty(appPath)) appPath = "?";

							if (!hideFindings)
							{
								var findingsSb = Extension.GetFindingsHelpInfo(nav, nsmgr, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsNavInfo, false, file.Replace(appPath, "") + ": " + Convert.ToInt32(r).ToString() + I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_found_matches"));
								Extension.Finding(activity, implementationIndex, findingsNavInfo, I18N.AddWrapper("I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE"), false, new string[] { findingsSb });
							}
							AddToErrorVariable(saveErrorTo, file.Replace(appPath, "") + ": " + Convert.ToInt32(r).ToString() + I18N.L10N("i18n_txt_rpt_xmlanalysis_found_matches"));
						}

						if (!string.IsNullOrEmpty(saveTo))
						{
							Extension.SetVariable(saveTo, Convert.ToInt32(r).ToString());
						}
						break;
					}
				case XPathResultType.String:
					// SetContext attaches the namespace manager to the expression so the Evaluate
					// calls below resolve prefixes without passing it.
					xPathExpr.SetContext(nsmgr);
					if (!customValue.StartsWith("[custom_enum")) rex = new Regex(customValue);
					// Test against value from file
					if (!CompareToCustomValue(activity, rex, (string)nav.Evaluate(xPathExpr), xPathExtEnum, rel, customValueUnhandled))
					{
						var appPath = Extension.GetVariable<string>("r_app_path", "?");

						if (string.IsNullOrEmpty(appPath)) appPath = "?";
						if (!hideFindings) Extension.Finding(activity, implementationIndex, I18N.AddWrapper("I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE"), false, new string[] { file.Replace(appPath, ""), (string)nav.Evaluate(xPathExpr) });
						AddToErrorVariable(saveErrorTo, file.Replace(appPath, "") + ":" + (string)nav.Evaluate(xPathExpr));
					}

					if (!string.IsNullOrEmpty(saveTo))
					{
						// Append value to saveTo?
						var saveValue = "";
						if (rel.Equals(CustomRelation.concat))
						{
							saveValue = Extension.GetVariable<string>(saveTo);
							if (saveValue.Length > 0) saveValue += concatChars;
						}
						saveValue += (string)nav.Evaluate(xPathExpr);
						Extension.SetVariable<string>(saveTo, saveValue);
					}
					break;
			}

		}

		/// <summary>
		/// Appends text to the workflow variable named saveErrorTo, separating entries with " | ";
		/// a blank name does nothing. With suppressDuplicates the text is skipped when it already
		/// occurs anywhere in the variable, even inside a longer entry: with "dup:a1" stored,
		/// "dup:a" is not added.
		/// </summary>
		private void AddToErrorVariable(string saveErrorTo, string text, bool suppressDuplicates = false)
		{
			if (string.IsNullOrEmpty(saveErrorTo)) return;

			var errorVar = Extension.GetVariable<string>(saveErrorTo, "");
			if (!suppressDuplicates || !errorVar.Contains(text))
			{
				if (!string.IsNullOrEmpty(errorVar)) errorVar += " | ";
				errorVar += text;
				Extension.SetVariable(saveErrorTo, errorVar);
			}
		}

		/// <summary>
		/// Returns true when xPathValue passes the relation; the caller reports false. notset and
		/// plain match test the regex; match and nomatch can instead look the value up in a named
		/// list, first the profile's CustomEnums, else an external file. Ordering relations compare
		/// integers when both sides satisfy Misc.IsNumeric, otherwise culture-sensitive strings,
		/// the XPath value on the left: gt with custom "10" and value "9" fails numerically though
		/// "9" sorts after "10". concat always passes; invoke and combined flags fail.
		/// </summary>
		private bool CompareToCustomValue(IWorkflowActivity activity, Regex rex, string xPathValue, string xPathExtEnum, CustomRelation op, string customValueUnhandled)
		{
			switch (op)
			{
				case CustomRelation.notset:
					if (rex.IsMatch(xPathValue))
					{
						return true;
					}
					break;
				case CustomRelation.match:
					if (customValueUnhandled.StartsWith("[custom_enum]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							// For a profile list the result is plain membership; the external
							// lookup is used only when the profile has no list of that name.
							return _profileData.CustomEnums[customVal].Contains(xPathValue);
						}
						return CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, false);
					}
					else if (customValueUnhandled.StartsWith("[custom_enum_ignorecase]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum_ignorecase]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							// Without a case-insensitive hit the branch breaks and returns false;
							// the external file is tried only when the profile has no list of that
							// name.
							foreach (var enumStr in _profileData.CustomEnums[customVal])
							{
								if (xPathValue.Equals(enumStr, StringComparison.InvariantCultureIgnoreCase)) return true;
							}
						}
						else
						{
							return CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, false, true);
						}

					}
					else if (customValueUnhandled.StartsWith("[custom_enum_regex]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum_regex]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							foreach (var enumStr in _profileData.CustomEnums[customVal])
							{
								if (Regex.IsMatch(xPathValue, enumStr)) return true;
							}
						}
						else
						{
							return CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, true);
						}
					}
					else
					{
						if (rex.IsMatch(xPathValue))
						{
							return true;
						}
					}
					break;
				case CustomRelation.nomatch:
					if (customValueUnhandled.StartsWith("[custom_enum]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							// nomatch mirrors match: the value passes when it is not in the list
							// or matches none of its patterns.
							return !_profileData.CustomEnums[customVal].Contains(xPathValue);
						}
						return !CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, false);
					}
					else if (customValueUnhandled.StartsWith("[custom_enum_ignorecase]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum_ignorecase]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							foreach (var enumStr in _profileData.CustomEnums[customVal])
							{
								if (xPathValue.Equals(enumStr, StringComparison.InvariantCultureIgnoreCase)) return false;
							}
						}
						else
						{
							return !CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, false, true);
						}

					}
					else if (customValueUnhandled.StartsWith("[custom_enum_regex]"))
					{
						var x = customValueUnhandled;
						var customVal = x.Replace("[custom_enum_regex]", "");
						if (_profileData.CustomEnums != null && _profileData.CustomEnums.ContainsKey(customVal))
						{
							foreach (var enumStr in _profileData.CustomEnums[customVal])
							{
								if (Regex.IsMatch(xPathValue, enumStr)) return false;
							}
						}
						else
						{
							return !CheckExternalEnumeration(activity, customVal, xPathValue, xPathExtEnum, true);
						}
					}
					else
					{
						if (!rex.IsMatch(xPathValue))
						{
							return true;
						}
					}
					break;
				case CustomRelation.eq:
					if (customValueUnhandled.Equals(xPathValue))
					{
						return true;
					}
					break;
				case CustomRelation.eqic:
					// Ignores case under the current culture, whereas the enumeration lookups use
					// the invariant culture.
					if (customValueUnhandled.Equals(xPathValue, StringComparison.CurrentCultureIgnoreCase))
					{
						return true;
					}
					break;
				case CustomRelation.ge:
					if (Misc.IsNumeric(customValueUnhandled) && Misc.IsNumeric(xPathValue))
					{
						return Convert.ToInt32(xPathValue) >= Convert.ToInt32(customValueUnhandled);
					}
					else
					{
						// String fallback for ge: passes when the custom value does not sort after
						// the XPath value, e.g. custom "b" and value "c".
						if (!(customValueUnhandled.CompareTo(xPathValue) > 0))
						{
							return true;
						}
					}
					break;
				case CustomRelation.gt:
					if (Misc.IsNumeric(customValueUnhandled) && Misc.IsNumeric(xPathValue))
					{
						return Convert.ToInt32(xPathValue) > Convert.ToInt32(customValueUnhandled);
					}
					else
					{
						if (customValueUnhandled.CompareTo(xPathValue) < 0)
						{
							return true;
						}
					}
					break;
				case CustomRelation.le:
					if (Misc.IsNumeric(customValueUnhandled) && Misc.IsNumeric(xPathValue))
					{
						return Convert.ToInt32(xPathValue) <= Convert.ToInt32(customValueUnhandled);
					}
					else
					{
						if (!(customValueUnhandled.CompareTo(xPathValue) < 0))
						{
							return true;
						}
					}
					break;
				case CustomRelation.lt:
					if (Misc.IsNumeric(customValueUnhandled) && Misc.IsNumeric(xPathValue))
					{
						return Convert.ToInt32(xPathValue) < Convert.ToInt32(customValueUnhandled);
					}
					else
					{
						if (customValueUnhandled.CompareTo(xPathValue) > 0)
						{
							return true;
						}
					}
					break;
				case CustomRelation.ne:
					// CompareTo is culture-sensitive, so two strings the current culture orders as
					// equal count as not different.
					if (customValueUnhandled.CompareTo(xPathValue) != 0)
					{
						return true;
					}
					break;
				case CustomRelation.concat:
					return true;
				default:
					break;

			}
			return false;
		}

		/// <summary>
		/// Looks value up in an external list named by fileName. A "[xml]" or "[xml_with_dtd]"
		/// marker anywhere in the name sends the lookup to CheckExternalXPath with or without DTD
		/// parsing. Otherwise the file is a text list, one entry per line, loaded once into
		/// _externalEnums; with useRegex every line is a pattern tested against value, otherwise
		/// the test is exact membership, lowercased on both sides when ignoreCase. A missing file
		/// gives false and is looked for again next call.
		/// </summary>
		private bool CheckExternalEnumeration(IWorkflowActivity activity, string fileName, string value, string xPathExtEnum, bool useRegex, bool ignoreCase = false)
		{
			if (_externalEnums == null) _externalEnums = new Dictionary<string, HashSet<string>>();
			// Is it provided as [XML] or [XML_with_dtd]?
			if (fileName.Contains("[xml]"))
			{
				return CheckExternalXPath(activity, fileName.Replace("[xml]", ""), value, xPathExtEnum, useRegex, ignoreCase, false);
			}
			else if (fileName.Contains("[xml_with_dtd]"))
			{
				return CheckExternalXPath(activity, fileName.Replace("[xml_with_dtd]", ""), value, xPathExtEnum, useRegex, ignoreCase, true);
			}

			if (!_externalEnums.ContainsKey(fileName))
			{

				// Load the file
				if (File.Exists(fileName))
				{
					try
					{
						// The entry is added before reading, so from here on the cache holds this
						// file.
						_externalEnums.Add(fileName, new HashSet<string>());

						foreach (var line in File.ReadLines(fileName))
						{
							if (line != null)
							{
								var enumVal = line;
								// ToLower uses the current culture, as does the lowercasing of
								// value further down.
								if (ignoreCase)
									enumVal = enumVal.ToLower();
								_externalEnums[fileName].Add(enumVal);
							}
						}

					}
					catch (Exception ex)
					{
						Logger.Error(handler => handler("Error reading external enumeration from file {0}", fileName), ex);
						return false;
					}
				}
				else
				{
					return false;
				}
			}

			if (!useRegex)
			{
				if (ignoreCase) value = value.ToLower();
				return _externalEnums[fileName].Contains(value);
			}
			else
			{
				foreach (var enumVal in _externalEnums[fileName])
				{
					if (Regex.IsMatch(value, enumVal))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads an XML enumeration and returns true on the first node selected by xPathExtEnum
		/// whose InnerText equals value (ordinal, or invariant ignore-case) or, with useRegex, is a
		/// pattern value matches. On a hit, the other children of the node's parent become
		/// variables "r_&lt;name&gt;_&lt;child&gt;" ("r_[regex]_..." with regex), &lt;name&gt;
		/// being the root's name attribute. Example: &lt;enum
		/// name="colors"&gt;&lt;item&gt;&lt;value&gt;red&lt;/value&gt;&lt;code&gt;R&lt;/code&gt;&lt;/item&gt;&lt;/enum&gt;
		/// and "red" set r_colors_code to "R". Any exception gives false.
		/// </summary>
		private bool CheckExternalXPath(IWorkflowActivity activity, string fileName, string value, string xPathExtEnum, bool useRegex, bool ignoreCase, bool parseDTD)
		{
			// Get the XPath navigator
			var doc = Extension.GetXmlDocument(fileName, parseDTD, activity);
			// No namespaces parameter is passed here, unlike the main document's manager.
			var nsmgr = Extension.GetXmlNameSpaceManager(fileName, parseDTD);
			if (doc != null)
			{
				try
				{
					var res = false;
					// Select the values
					foreach (XmlNode ext in doc.SelectNodes(xPathExtEnum, nsmgr))
					{
						// The tests are cumulative: a failed regex test still falls through to the
						// ignore-case and exact comparisons.
						if (useRegex && Regex.IsMatch(value, ext.InnerText))
							res = true;
						else if (ignoreCase && value.Equals(ext.InnerText, StringComparison.InvariantCultureIgnoreCase))
							res = true;
						else if (value.Equals(ext.InnerText)) res = true;
						// Also set all other vars from this node as variables
						if (ext.ParentNode == null & res) return res;
						if (ext.ParentNode != null & res)
						{
							foreach (XmlNode c in ext.ParentNode.ChildNodes)
							{
								// Every other child of the parent is published, including text
								// nodes if the document keeps them; a root element without a name
								// attribute throws for each child, and that child is skipped.
								if (!c.LocalName.Equals(ext.LocalName))
								{
									if (useRegex)
									{
										try
										{
											// Add selected external values as variables
											Extension.SetVariable<string>("r_[regex]_" + doc.DocumentElement.Attributes["name"].Value + "_" + c.LocalName, c.InnerText);
										}
										catch
										{
											continue;
										}
									}
									else
									{
										try
										{
											// Add selected external values as variables
											Extension.SetVariable<string>("r_" + doc.DocumentElement.Attributes["name"].Value + "_" + c.LocalName, c.InnerText);
										}
										catch
										{
											continue;
										}
									}
								}
							}
							return true;
						}
					}
				}
				catch
				{
					return false;
				}
			}
			return false;
		}

		private string ResolveExtNodeReference(string xPathExtEnum, XPathNavigator navNode, XmlNamespaceManager nsmgr)
		{
			if (xPathExtEnum.Contains("{") && xPathExtEnum.Contains("}"))
			{
				while (xPathExtEnum.Contains("{") && xPathExtEnum.Contains("}"))
				{
					string xPath;
					var sInd = xPathExtEnum.IndexOf("{");
					// The first "{" and the first "}" are paired, so placeholders cannot be
					// nested.
					var eInd = xPathExtEnum.IndexOf("}");
					xPath = xPathExtEnum.Substring(sInd + 1, eInd - sInd - 1);
					var val = navNode.SelectSingleNode(xPath, nsmgr);
					if (val != null)
						xPathExtEnum = xPathExtEnum.Substring(0, sInd) + val.Value + xPathExtEnum.Substring(eInd + 1);
					else return xPathExtEnum;
				}
				return xPathExtEnum;
			}
			else
			{
				return xPathExtEnum;
			}
		}

		/// <summary>
		/// Replaces every {{xpath:path}} in custom_value with the value of the first node that path
		/// selects from nav, evaluated without a namespace manager. A path that throws, or selects
		/// nothing (the null Value access throws), is logged and its placeholder removed. A missing
		/// closing "}}" makes Substring throw; the outer catch logs and stops, returning the text
		/// with the placeholder unresolved.
		/// </summary>
		private string ResolveRelativeXPaths(string customValue, XPathNavigator nav)
		{
			while (customValue.Contains("{{xpath:"))
			{
				try
				{
					var sInd = customValue.IndexOf("{{xpath:");
					var eInd = customValue.IndexOf("}}", sInd);
					// 8 is the length of "{{xpath:", so the path starts right after the marker.
					var rXPath = customValue.Substring(sInd + 8, eInd - sInd - 8);
					try
					{
						customValue = customValue.Replace("{{xpath:" + rXPath + "}}", nav.SelectSingleNode(rXPath).Value);
					}
					catch (Exception ex)
					{
						Logger.Error(handler => handler("Invalid XPath removed from custom_value: {0}", rXPath), ex);
						customValue = customValue.Replace("{{xpath:" + rXPath + "}}", "");
					}
				}
				catch (Exception ex)
				{
					Logger.Error(handler => handler("Invalid custom_value: {0}", customValue), ex);
					break;
				}
			}
			return customValue;
		}

		#endregion Check XPath Value (regExp)

		#endregion Check XPath Value

		#region DocumentFunctionStuff
		/// <summary>
		/// Resolver for the transformation's document() calls: any failure to open a referenced
		/// resource yields a stream holding "&lt;root&gt;&lt;/root&gt;", so the stylesheet sees an
		/// empty document instead of the transform failing.
		/// </summary>
		internal class DocumentFunctionResolver : XmlUrlResolver
		{
			public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
			{
				try
				{
					return base.GetEntity(absoluteUri, role, ofObjectToReturn);
				}
				catch
				{
					return new MemoryStream(Encoding.UTF8.GetBytes("<root></root>"));
				}
			}
		}
		#endregion
	}
}
