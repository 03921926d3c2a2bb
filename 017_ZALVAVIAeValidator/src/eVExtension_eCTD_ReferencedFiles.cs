/*
 * Implements workflow actions that check eCTD submissions against the files their XML index
 * documents reference. Each action reads its parameters through the Extension helper, which
 * Initialize creates, then loads XML files and collects path values selected by XPath.
 * FindUnreferencedFiles takes file and XPath pairs from its own parameters.
 * FindUnreferencedFilesUsingIdentifiedBackbones takes files from the backbone list in the
 * r_backbones_found workflow variable. Both then walk a folder recursively and report every file
 * not in the collected set. CheckReferencedFile uses the same backbone list to report rooted
 * references, references outside the application or sequence folder, and several leaves that
 * modify one target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.Automator;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator.Globals;
using Common.Logging;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace ZALVAVIA.eValidator
{
	public class eVExtension_eCTD_ReferencedFiles
	{
		#region Logging

		/// <summary>
		/// The logger is created on first use, so loading the class does not touch the logging
		/// setup.
		/// </summary>
		private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_ReferencedFiles>);

		private static ILog Logger => LoggerLazy.Value;

		#endregion // Logging
		
		#region Plug-In Info

		/// <summary>
		/// CATEGORY serves both as the category of every exported action and as its licence key.
		/// </summary>
		private const string CATEGORY = "eCTD";
		private const string SUBJECT = "Files";

		#endregion // Plug-In Info

		#region Imports

		// Import the Composition Container
		[Import]
		private CompositionContainer _myCC = null;

		// Import the Profile Data
		[Import]
		private IProfileData _profileData = null;

		// Import the Runtime Data
		[Import]
		private IWorkflowRuntimeData _runtimeData = null;

		// Import the License Data
		[Import]
		private ILicenseData _licenseData = null;

		#endregion // Imports
		
		#region Declarations

		/// <summary>
		/// Stays null until Initialize runs, and every action calls through it, so Initialize must
		/// be called before any action.
		/// </summary>
		private ZALVAVIA.Automator.Globals.Extension Extension;

		#endregion // Declarations
		
		#region Workflow Actions

		/// <summary>
		/// This export has an empty Id, which sets it apart from the checking actions below.
		/// </summary>
		[Export("MethodExport"), WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = CATEGORY)]
		public void Initialize(string context = null)
		{
			Extension = new Automator.Globals.Extension(_profileData, _runtimeData);
		}

		/// <summary>
		/// Parameter names shared by the actions; the first two are used by both unreferenced-file
		/// checks, and the last two only by CheckReferencedFile.
		/// </summary>
		private const string P_PATH = "path";
		private const string P_FILTER_IGNORE = "filter_ignore";
		private const string P_CHECK_MODE = "check_mode";
		private const string P_BACKBONE_KEY = "backbone_key";

		[Export("MethodExport"), WorkflowExtensionExport(  Id = "{FE8B38BC-927A-46A9-AE99-FCFDB008D546}",
														   Category = CATEGORY,
														   Subject = SUBJECT,
														   Check = "Find unreferenced files",
														   Parameters = "path,filter_ignore,parse_dtd,hide_findings,save_result_to,hide_path_error,save_error_to",
														   LicKey = CATEGORY)]
		public void FindUnreferencedFiles(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			//Get relevant action params based on any active context
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			// The parameter set comes from the implementation picked by the active context, and
			// findings are filed under the same index.
			Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

			//Get rule action parameters
			string inputFolder = Extension.GetParamResolved(P_PATH, actionParams, modParams);
			string filterIgnore = Extension.GetParamResolved(P_FILTER_IGNORE, actionParams, modParams, true);

			// An empty parse_dtd is treated as true, so DTDs are parsed unless the value
			// explicitly says otherwise.
			var parseDtd = Extension.GetParamResolved("parse_dtd", actionParams, modParams, false, "true");
			if (string.IsNullOrEmpty(parseDtd))
			{
				parseDtd = "true";
			}
			bool parse_dtd = parseDtd.BoolFromString();

			var hideFindings = Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false").BoolFromString();

			var resultPath = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "");
			var errorPath = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");

			var hidePathError = Extension.GetParamResolved("hide_path_error", actionParams, modParams, false, "false").BoolFromString();

			//Get leaf definitions
			var leaves = new Dictionary<string, List<string>>();
			// Every parameter not consumed above is read as a leaf definition of the form
			// "file|xpath", grouped by file. For example "index.xml|//leaf/@href" adds the XPath
			// "//leaf/@href" under the key "index.xml".
			foreach (var actionParam in actionParams)
			{
				// The "..." key is skipped, so it is not read as a leaf definition.
				if ("...".Equals(actionParam.Key)) { continue; }

				if(P_PATH.Equals(actionParam.Key)) { continue; }
				if(P_FILTER_IGNORE.Equals(actionParam.Key)) { continue; }
				if("hide_findings".Equals(actionParam.Key)) { continue; }
				if("save_error_to".Equals(actionParam.Key)) { continue; }
				if("save_result_to".Equals(actionParam.Key)) { continue; }
				if("hide_path_error".Equals(actionParam.Key)) { continue; }
				if("parse_dtd".Equals(actionParam.Key)) { continue; }

				var parameterValue = Extension.GetParamResolved(actionParam.Key, actionParams, modParams);

				// A value without "|" makes IndexOf return -1 and Substring throw, so every leaf
				// parameter must contain the separator. This parsing runs even for test rules,
				// because the test return comes after it.
				string key = parameterValue.Substring(0, parameterValue.IndexOf("|"));
				if(!leaves.ContainsKey(key))
				{
					leaves.Add(key, new List<string>());
				}
				leaves[key].Add(parameterValue.Substring(parameterValue.IndexOf("|") + 1));
			}

			//Only TEST once Initialize - method has been run.
			if (rule.IsTest) { return; }

			// An empty filter becomes "^$", and a pattern that fails to compile falls back to "^$"
			// as well, so the action still runs.
			Regex fileIgnoreFilter;
			try
			{
				fileIgnoreFilter = new Regex(string.IsNullOrEmpty(filterIgnore) ? "^$" : filterIgnore);
			}
			catch
			{
				fileIgnoreFilter = new Regex("^$");
			}

			//Get file references
			var filesReferenced = new List<string>();
			var errorProcessingReferenceFilesText = "";
			foreach (var leafFile in leaves)
			{
				var xmlDocument = new XmlDocument();
				try
				{
					// A file that cannot be loaded, or an XPath that fails, lands in the catch
					// below. References already collected from earlier files are kept.
					xmlDocument = XmlHelper.LoadXmlFile(leafFile.Key, parse_dtd ? DtdProcessing.Parse : DtdProcessing.Ignore);

					// The XPath queries below are evaluated with this manager, which SetNamespaces
					// fills from the loaded document.
					var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
					XmlHelper.SetNamespaces(nsmgr, xmlDocument);

					foreach (var xpath in leafFile.Value)
					{
						var nl = xmlDocument.SelectNodes(xpath, nsmgr);
						foreach (XmlNode node in nl)
						{
							// A relative reference is resolved against the folder of the XML file
							// that contains it.
							var filePath = node.InnerText;
							if (!Path.IsPathRooted(filePath))
							{
								filePath = Extension.BuildFullPath(Path.GetDirectoryName(leafFile.Key), filePath);
							}
							// Skips a reference for which BuildFullPath gave null.
							if (filePath == null)
							{
								continue;
							}

							// Paths are stored in lower case so the later comparison is
							// case-insensitive. The list check keeps each path only once.
							filePath = filePath.ToLower();
							if (!filesReferenced.Contains(filePath.ToLower()))
							{
								filesReferenced.Add(filePath.ToLower());
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (!hideFindings)
					{
						Extension.Finding(rule, actionParamsIndex, "i18n_rpt_cannot_load_file".AddWrapper(), true,
						                  new[] {leafFile.Key, ex.Message});
					}

					Logger.Error(I18N.L10N("i18n_rpt_cannot_load_file"), ex);
					Logger.Error("Cannot load file:" + leafFile.Key, ex);

					if (!string.IsNullOrEmpty(errorPath))
					{
						// Error texts are joined with "|". For example, two failed files give
						// "Cannot load file:a|Cannot load file:b".
						errorProcessingReferenceFilesText += (!string.IsNullOrEmpty(errorProcessingReferenceFilesText) ? "|" : "") +
						                                     "Cannot load file:" + leafFile.Key; //for errorPath
					}
				}
			}

			// The folder is checked only after all references are gathered. If it is missing, any
			// load errors and the folder error go to save_error_to, and the action returns without
			// setting save_result_to.
			if(!Directory.Exists(inputFolder))
			{
				if(!hidePathError && !hideFindings)
				{
					Extension.Finding(rule, actionParamsIndex, "i18n_rpt_cannot_find_folder".AddWrapper(), false, new[] { inputFolder });
				}
				if (!hidePathError)
				{
					Logger.Error("Cannot find folder:" + inputFolder);
				}
				if (!string.IsNullOrEmpty(errorPath))
				{
					errorProcessingReferenceFilesText += (!string.IsNullOrEmpty(errorProcessingReferenceFilesText) ? "|" : "" ) + "Cannot find folder:" + inputFolder; //for errorPath
				}

				//Set variable
				if (!string.IsNullOrEmpty(errorPath))
				{
					Extension.SetVariable(errorPath, errorProcessingReferenceFilesText);
				}
				return;
			}

			var filesNotReferenced = "";
			// The search is recursive over all subfolders and uses the Automator IO helper.
			foreach (var file in IO.EnumerateFiles(inputFolder, "*", SearchOption.AllDirectories))
			{
				//Ignore files
				if (!string.IsNullOrEmpty(filterIgnore) && fileIgnoreFilter.IsMatch(file))
				{
					//Ignore file
					continue;
				}

				// Forward slashes are turned into backslashes and the path is lower-cased, so the
				// enumerated path can match the stored references.
				if (!filesReferenced.Contains(file.Replace('/', '\\').ToLower()))
				{
					//File not referenced
					if (!hideFindings)
					{
						Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILES_NOT_REFERENCED.AddWrapper(), false, new[] { file });
					}
					if (!string.IsNullOrEmpty(resultPath))
					{
						// Unreferenced files are joined with "|" into one workflow variable value.
						filesNotReferenced += (!string.IsNullOrEmpty(filesNotReferenced) ? "|" : "") + file; //for resultPath
					}
				}
			}

			if (!string.IsNullOrEmpty(resultPath))
			{
				Extension.SetVariable(resultPath, filesNotReferenced);
			}
			if (!string.IsNullOrEmpty(errorPath))
			{
				Extension.SetVariable(errorPath, errorProcessingReferenceFilesText);
			}
		}

		[Export("MethodExport"), WorkflowExtensionExport(  Id = "{66BB8224-0895-4EDC-AAE6-F5A52B199DC5}",
														   Category = CATEGORY,
														   Subject = SUBJECT,
														   Check = "Find unreferenced files using the identified backbones",
														   Parameters = "path,backbones,filter_ignore,parse_dtd,hide_findings,save_result_to,hide_path_error,save_error_to",
														   LicKey = CATEGORY)]
		public void FindUnreferencedFilesUsingIdentifiedBackbones(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			//Get relevant action params based on any active context
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

			//Get rule action parameters
			string inputFolder = Extension.GetParamResolved(P_PATH, actionParams, modParams);
			// The backbone list is split on commas without trimming, so "a, b" yields " b", which
			// matches no backbone id.
			var backbonesFilter = Extension.GetParamResolved("backbones", actionParams, modParams).Split(new char[] {','});

			var parseDtd = Extension.GetParamResolved("parse_dtd", actionParams, modParams, false, "true");
			if (string.IsNullOrEmpty(parseDtd))
			{
				parseDtd = "true";
			}
			bool parse_dtd = parseDtd.BoolFromString();

			var hideFindings = Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false").BoolFromString();

			var resultPath = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "");

			var hidePathError = Extension.GetParamResolved("hide_path_error", actionParams, modParams, false, "false").BoolFromString();

			var filterIgnore = Extension.GetParamResolved(P_FILTER_IGNORE, actionParams, modParams, true, "");

			var errorPath = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");

			//Only TEST once Initialize - method has been run.
			if (rule.IsTest) { return; }

			Regex fileIgnoreFilter;
			try
			{
				// Unlike the first action, the filter is passed as given. An empty filter is never
				// applied, because of the guard in the enumeration loop.
				fileIgnoreFilter = new Regex(filterIgnore);
			}
			catch
			{
				fileIgnoreFilter = new Regex("^$");
			}

			//Get file references
			var filesReferenced = new List<string>();
			Dictionary<string, BackboneDefinition> backboneDefinitions = _profileData.BackboneDefinitions;
			// This variable holds the backbone list; when it is not set, the action reports an
			// error finding and stops.
			List<IdentifiedBackbone> identifiedBackbones = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
			if (identifiedBackbones == null)
			{
				if (!hideFindings)
				{
					Extension.Finding(rule, actionParamsIndex, "i18n_rule_error_processing".AddWrapper(), true,
					                  new[] {"i18n_rpt_no_backbones_found".AddWrapper()});
				}
				if (!string.IsNullOrEmpty(errorPath))
				{
					Extension.SetVariable(errorPath, "No backbones found");
				}
				return;
			}

			var errorProcessingReferenceFilesText = "";
			foreach (var backbone in identifiedBackbones)
			{
				// Only backbones with an empty Sequence are processed.
				if (!string.IsNullOrEmpty(backbone.Sequence))
				{
					continue;
				}

				//Only process the appropriate eCTD root files
				var processFile = false;
				foreach (var backboneName in backbonesFilter)
				{
					// The backbone id is lower-cased but the filter entry is not, so only
					// lower-case filter entries can match.
					if (backbone.Id.ToLower().StartsWith(backboneName))
					{
						processFile = true;
					}
				}

				if (!processFile)
				{
					continue;
				}

				var xmlDocument = new XmlDocument();
				try
				{
					xmlDocument = XmlHelper.LoadXmlFile(backbone.FileName, parse_dtd ? DtdProcessing.Parse : DtdProcessing.Ignore);

					var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
					XmlHelper.SetNamespaces(nsmgr, xmlDocument);

					// A backbone with no ContentXPath is skipped. An id missing from the
					// definitions throws, which is reported in the catch below.
					if (string.IsNullOrEmpty(backboneDefinitions[backbone.Id].ContentXPath))
					{
						continue;
					}

					var nl = xmlDocument.SelectNodes(backboneDefinitions[backbone.Id].ContentXPath, nsmgr);
					foreach (XmlNode node in nl)
					{
						if (string.IsNullOrEmpty(node.InnerText))
						{
							continue;
						}

						var filePath = node.InnerText;
						if (!Path.IsPathRooted(filePath))
						{
							// Relative references are resolved with IO.BuildFullPath1, unlike the
							// Extension.BuildFullPath used by the first action.
							filePath = ZALVAVIA.Automator.Globals.IO.BuildFullPath1(Path.GetDirectoryName(backbone.FileName), filePath);
						}
						filePath = filePath.ToLower();
						if (!filesReferenced.Contains(filePath.ToLower()))
						{
							filesReferenced.Add(filePath.ToLower());
						}
					}
				}
				catch (Exception ex)
				{
					if (!hideFindings)
					{
						Extension.Finding(rule, actionParamsIndex, "i18n_rpt_cannot_process_index_file".AddWrapper(),
						                  true, new[] {backbone.FileName.Replace(Extension.GetVariable("r_app_path", "?"), "") + ":" + ex.Message});
					}

					Logger.Error("Cannot process index file:" + backbone.FileName, ex);
					if (!string.IsNullOrEmpty(errorPath))
					{
						errorProcessingReferenceFilesText += (!string.IsNullOrEmpty(errorProcessingReferenceFilesText) ? "|" : "") +
						                                     "Cannot load file:" + backbone.FileName; //for errorPath
					}
				}
			}

			if(!Directory.Exists(inputFolder))
			{
				if(!hidePathError && !hideFindings)
				{
					Extension.Finding(rule, actionParamsIndex, "i18n_rpt_cannot_find_folder".AddWrapper(), false, new[] { inputFolder });
				}
				if (!hidePathError)
				{
					Logger.Error("Cannot find folder: " + inputFolder);
				}
				if (!string.IsNullOrEmpty(errorPath))
				{
					errorProcessingReferenceFilesText += (!string.IsNullOrEmpty(errorProcessingReferenceFilesText) ? "|" : "" ) + "Cannot find folder:" + inputFolder; //for errorPath
				}

				//Set variable
				if (!string.IsNullOrEmpty(errorPath))
				{
					Extension.SetVariable(errorPath, errorProcessingReferenceFilesText);
				}
				return;
			}

			var filesNotReferenced = "";
			foreach (var file in IO.EnumerateFiles(inputFolder, "*", SearchOption.AllDirectories))
			{
				//Ignore files
				if (!string.IsNullOrEmpty(filterIgnore) && fileIgnoreFilter.IsMatch(file))
				{
					//Ignore file
					continue;
				}

				if (!filesReferenced.Contains(file.Replace('/', '\\').ToLower()))
				{
					//File not referenced
					if (!hideFindings)
					{
						// Both the finding and the result text show paths relative to r_app_path.
						// The comparison on the line above still uses the full path.
						Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILES_NOT_REFERENCED.AddWrapper(), false, new[] { file.Replace(Extension.GetVariable("r_app_path", "?"), "") });
					}
					if (!string.IsNullOrEmpty(resultPath))
					{
						filesNotReferenced += (!string.IsNullOrEmpty(filesNotReferenced) ? "|" : "") + file.Replace(Extension.GetVariable("r_app_path", "?"), ""); //for resultPath
					}
				}
			}

			if (!string.IsNullOrEmpty(resultPath))
			{
				Extension.SetVariable(resultPath, filesNotReferenced);
			}
			if (!string.IsNullOrEmpty(errorPath))
			{
				Extension.SetVariable(errorPath, errorProcessingReferenceFilesText);
			}
		}
		
		[Export("MethodExport"), WorkflowExtensionExport(  Id = "{B55C4D69-98E2-4B36-96FE-756998613C3D}",
														   Category = CATEGORY,
														   Subject = SUBJECT,
														   Check = "Check referenced files",
														   Parameters = "backbone_key,check_mode,xpath_leaf,parse_dtd",
														   LicKey = CATEGORY)]
		public void CheckReferencedFile(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			//Get relevant action params based on any active context
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParams = rule.Implementations[actionParamsIndex].ActionParameters;

			//Get rule action parameters
			string[] backboneFilter = Extension.GetParamResolved(P_BACKBONE_KEY, actionParams, modParams).Split(new char[] { ',' });
			string checkModeFilter = Extension.GetParamResolved(P_CHECK_MODE, actionParams, modParams);

			var xpathLeaf = Extension.GetParamResolved("xpath_leaf", actionParams, modParams, false, "");

			var parseDtd = Extension.GetParamResolved("parse_dtd", actionParams, modParams, false, "true");
			if (string.IsNullOrEmpty(parseDtd))
			{
				parseDtd = "true";
			}
			bool parse_dtd = parseDtd.BoolFromString();

			// Maps backbone id to modified-file to a description of the leaf, so later backbones
			// can be checked against targets that earlier ones modify.
			var modifiedFiles = new Dictionary<string, Dictionary<string, string>>();

			//Only TEST once Initialize - method has been run.
			if (rule.IsTest) { return; }

			Dictionary<string, BackboneDefinition> backboneDefinitions = _profileData.BackboneDefinitions;
			List<IdentifiedBackbone> identifiedBackbones = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", default(List<IdentifiedBackbone>));
			if (identifiedBackbones == null)
			{
				Extension.Finding(rule, actionParamsIndex, "i18n_rule_error_processing".AddWrapper(), true, new []{ "i18n_rpt_no_backbones_found".AddWrapper()} );
				return;
			}
			
			foreach(var backbone in identifiedBackbones)
			{
				if(!string.IsNullOrEmpty(backbone.Sequence))
				{
					continue;
				}

				//Only process the appropriate eCTD root files
				var processFile = false;
				foreach(string backboneName in backboneFilter)
				{
					if(backbone.Id.ToLower().StartsWith(backboneName))
					{
						processFile = true;
					}
				}

				// Backbones outside the filter are still processed in crossref mode when their id
				// starts with "ich_". For them, the same-backbone multiple-operation findings are
				// held back by the processFile test further down, but their targets are still
				// recorded.
				if (!processFile && !(checkModeFilter.Contains("multiple_operations_on_same_target_crossref") && backbone.Id.ToLower().StartsWith("ich_")))
				{
					continue;
				}

				var xmlDocument = new XmlDocument();
				try
				{
					// Loading goes through Extension.GetXmlDocument, which receives the rule as
					// well, unlike the other two actions.
					xmlDocument = Extension.GetXmlDocument(backbone.FileName, parse_dtd, rule);

					var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
					XmlHelper.SetNamespaces(nsmgr, xmlDocument);

					if (string.IsNullOrEmpty(backboneDefinitions[backbone.Id].ContentXPath))
					{
						continue;
					}

					var nl = xmlDocument.SelectNodes(backboneDefinitions[backbone.Id].ContentXPath, nsmgr);
					foreach (XmlNode node in nl)
					{
						string xmlValue = node.InnerText;
						if (string.IsNullOrEmpty(xmlValue))
						{
							continue;
						}

						if(!modifiedFiles.ContainsKey(backbone.Id))
						{
							modifiedFiles.Add(backbone.Id, new Dictionary<string, string>());
						}

						// Errors for a single reference, such as a leaf without an ID or operation
						// attribute, are logged here, and the loop moves on to the next node.
						try
						{
							if (Path.IsPathRooted(xmlValue))
							{
								if (checkModeFilter.Contains("rooted"))
								{
									Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILE_IS_ROOTED.AddWrapper(),
									                  false, new[] {xmlValue});
								}
							}

							if (!Path.IsPathRooted(xmlValue))
							{
								xmlValue = Extension.BuildFullPath(Path.GetDirectoryName(backbone.FileName), xmlValue, false);
							}

							// Reads modified-file from the node's parent, and uses "" when the
							// attribute is missing.
							var modifiedFile = ZALVAVIA.Automator.Globals.XmlHelper.GetXmlValue(node, "../@modified-file", "");
							// The crossref check mode also contains
							// "multiple_operations_on_same_target", so it enables this block too.
							if (checkModeFilter.Contains("multiple_operations_on_same_target") && !string.IsNullOrEmpty(modifiedFile))
							{
								// leaves holds every leaf aimed at the target, and leaves1 only
								// those whose operation is not append. For example, two appends
								// give leaves.Count 2 and leaves1.Count 0, so no finding is made.
								var leaves = xmlDocument.SelectNodes((string.IsNullOrEmpty(xpathLeaf) ? "//leaf" : xpathLeaf) + "[@modified-file=" + XPathLiteral(modifiedFile) + "]", nsmgr);
								var leaves1 = xmlDocument.SelectNodes((string.IsNullOrEmpty(xpathLeaf) ? "//leaf" : xpathLeaf) + "[@modified-file=" + XPathLiteral(modifiedFile) + " and @operation!='append']", nsmgr);
								if (leaves.Count > 1 && leaves1.Count > 0 && processFile)
								{
									foreach (XmlNode leaf in leaves)
									{
										Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS.AddWrapper(), false, new[] {backbone.FileName + ": " + leaf.Attributes["ID"].Value + " - " + modifiedFile + " (" + leaf.Attributes["operation"].Value + ")" });
									}
								}

								if (leaves.Count > 0 && leaves1.Count > 0)
								{
									// Only the file name after the last "/" is compared across
									// backbones. If there is no "/", LastIndexOf gives -1 and the
									// whole value is used.
									var file = modifiedFile.Substring(modifiedFile.LastIndexOf("/") + 1);
									foreach (var mod in modifiedFiles)
									{
										// Only targets recorded by other backbones are compared.
										// These are the ones processed earlier in the loop.
										if (!mod.Key.Equals(backbone.Id))
										{
											foreach (var mod2 in mod.Value)
											{
												if (mod2.Key.EndsWith(file))
												{
													Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS.AddWrapper(), false, new[] {mod2.Value});
													foreach (XmlNode leaf in leaves)
													{
														Extension.Finding(rule, actionParamsIndex, LocalDef.I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS.AddWrapper(), false, new[] {backbone.FileName + ": " + leaf.Attributes["ID"].Value + " - " + modifiedFile + " (" + leaf.Attributes["operation"].Value + ")" });
													}
												}
											}
										}
									}
								}

								foreach (XmlNode leaf in leaves)
								{
									try
									{
										if (!string.IsNullOrEmpty(modifiedFile))
										{
											// Dictionary.Add throws on a duplicate key, and the
											// empty catch ignores it, so only the first
											// description for each target in a backbone is kept.
											modifiedFiles[backbone.Id].Add(modifiedFile, backbone.FileName + ": " + leaf.Attributes["ID"].Value + " - " + modifiedFile + " (" + leaf.Attributes["operation"].Value + ")");
										}
									}
									catch { }
								}
							}

							if(xmlValue == null)
							{
								continue;
							}
							// The path is lower-cased before the folder checks.
							xmlValue = xmlValue.ToLower();
							// A path outside the application folder can only raise the xapp
							// finding. A path inside it but outside the sequence folder raises
							// iapp. The finding shows the reference as written in the XML.
							if (!Extension.IsFileInContextFolder(xmlValue, Extension.GetVariable<string>("r_app_path"), true))
							{
								if (checkModeFilter.Contains("xapp"))
								{
									Extension.Finding(rule, actionParamsIndex,
									                  LocalDef.I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_APP.AddWrapper(), false,
									                  new[] {node.InnerText});
								}
							}
							else
							{
								if (!Extension.IsFileInContextFolder(xmlValue, Extension.GetVariable<string>("r_sequence_path"), true))
								{
									if (checkModeFilter.Contains("iapp"))
									{
										Extension.Finding(rule, actionParamsIndex,
										                  LocalDef.I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_SEQUENCE.AddWrapper(), false,
										                  new[] {node.InnerText});
									}
								}
							}
						}
						catch (Exception ex)
						{
							// The message is built by the lambda only if error logging is enabled.
							Logger.Error(m => m("Error in CheckReferencedFile for {0}", xmlValue), ex);
						}
					}
				}
				catch (Exception ex)
				{
					// A backbone file that fails to load, or whose ContentXPath is missing, is
					// reported with its full path and the exception message.
					Extension.Finding(rule, actionParamsIndex, "i18n_rpt_cannot_load_file".AddWrapper(), true,
					                  new[] {backbone.FileName + ":" + ex.Message});
				}
			}
		}

		#endregion // Workflow Actions

		/// <summary>
		/// Quotes a value as an XPath string literal. "a'b" becomes "\"a'b\"", and a'b"c becomes
		/// concat('a',"'",'b"c'), because XPath 1.0 literals cannot escape quote characters.
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if (!value.Contains("'"))
			{
				return "'" + value + "'";
			}
			if (!value.Contains("\""))
			{
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
	}

	/// <summary>
	/// Report message keys passed through AddWrapper when the actions record findings.
	/// </summary>
	public static class LocalDef
	{
		public const string I18N_TXT_RPT_REFFILES_NOT_REFERENCED = "i18n_txt_rpt_reffiles_not_referenced";
		public const string I18N_TXT_RPT_REFFILE_IS_ROOTED = "i18n_txt_rpt_reffile_is_rooted";
		public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_SEQUENCE = "i18n_txt_rpt_reffile_is_not_in_this_sequence";
		public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_APP = "i18n_txt_rpt_reffile_is_not_in_this_app";
		public const string I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS = "i18n_txt_rpt_reffile_multiple_operations";
	}
}
