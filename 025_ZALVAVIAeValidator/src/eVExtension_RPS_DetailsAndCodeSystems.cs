/*
 * Each method here is a workflow step for RPS (eCTD 4.0) submissions, discovered through its MEF
 * export attributes and run with a rule and its module parameters. Every method follows the same
 * order. It resolves its action parameters, resets the success, error and result variables, and
 * queries the shared _submissionCache (and, for keywords, _cvMappingManager). It then builds an
 * XElement grid and publishes that grid indirectly through the result variable. Any exception
 * thrown while querying goes to Extension.HandleError with a method-specific message key, and
 * check failures go to Extension.Finding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator
{
	public partial class eVExtension_RPS
	{
		#region Check functions

		/// <summary>
		/// Raises one finding when no contact with code us_submission_contact_type_4 is found among
		/// the cached submission units and the current unit; otherwise it leaves an empty items
		/// grid.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{FC214F12-B671-48C6-8462-4CD837B9724F}", Category = @"RPS (eCTD 4.0)", Subject = @"FDA", Check = @"Check if promotional labeling and advertising regulatory contact has been provided", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
		public void CheckPromotionalRegulatoryContact(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			// The index selects which implementation's ActionParameters apply, and the same index
			// is passed on to Finding and HandleError so they act on that implementation.
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[actionParamsIndex].ActionParameters;
			string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams, false).Trim();

			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams, false).Trim();

			string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams, false).Trim();

			// The report flag defaults to "false" when the parameter is absent.
			bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParameters, modParams, false, "false").Trim());

			// These defaults are set before the try block, so every later path starts from success
			// = true with empty error and result values; only Finding or HandleError, which
			// receive the success variable's name, move away from them.
			Extension.SetVariable(saveSuccessTo, true);
			Extension.SetVariable(saveErrorTo, string.Empty);
			Extension.SetVariable(saveResultTo, string.Empty);

			try
			{
				var resultGridElement = new XElement("items");

				// The current unit is appended after the cached ones, so its contacts are always
				// considered.
				IEnumerable<SubmissionUnit> submissionUnits = _submissionCache.GetSubmissionUnits().Append(_submissionCache.CurrentSubmissionUnit);

				// The flag is true when no contact carries the code, including when the units have
				// no contacts at all (All over an empty sequence is true), so the finding is
				// raised exactly in those cases.
				bool hasPromotionalContact = submissionUnits.SelectMany(submissionUnit => submissionUnit.Contacts).All(c => c.Code != "us_submission_contact_type_4");

				if (hasPromotionalContact)
				{
					// The grid item targets the current unit's application identifier, the same
					// value that is inserted into the finding text.
					resultGridElement.Add(new XElement("item", new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.GetApplicationIdentifier()), new XAttribute("error_code", "promotional_contact_not_found")));

					string finding = I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found_finding", _submissionCache.CurrentSubmissionUnit.GetApplicationIdentifier());
					Extension.Finding(rule, actionParamsIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_not_found"), false, finding);
				}

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					// The result variable receives only the name of a second variable, and the XML
					// goes into that second variable; for saveResultTo "res", res = "res_" and
					// res_ = "<items>…</items>". With no result name, the grid is discarded.
					Extension.SetVariable(saveResultTo, saveResultTo + "_");
					Extension.SetVariable(saveResultTo + "_", resultGridElement.ToString(SaveOptions.DisableFormatting));
				}
			}
			catch (Exception ex)
			{
				// Exceptions from the cache lookups land here instead of escaping the workflow
				// step.
				Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_promotional_regulatory_contact_error"), ex);
			}
		}
		#endregion
		#region Other functions

		/// <summary>
		/// Lists the submission units of the current submission (matched by submission id root and
		/// extension, optionally with later sequences) plus the current unit, one item per unit in
		/// ascending sequence order.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{72E6E459-43B1-435E-B8E1-0D48BD6B5534}", Category = @"RPS (eCTD 4.0)", Subject = @"General", Check = @"Get Regulatory Activity Summary", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_INCLUDE_FOLLOWING_SEQUENCES, LicKey = "eCTD")]
		public void GetRegulatoryActivitySummary(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[actionParamsIndex].ActionParameters;
			string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams, false).Trim();

			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams, false).Trim();

			string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams, false).Trim();

			bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParameters, modParams, false, "false").Trim());
			// Unlike the report flag, no default is passed here, so an absent parameter resolves
			// to whatever GetParamResolved returns without one.
			bool includeFollowingSequences = Misc.BoolFromString(Extension.GetParamResolved(P_INCLUDE_FOLLOWING_SEQUENCES, actionParameters, modParams, false).Trim());

			Extension.SetVariable(saveSuccessTo, true);
			Extension.SetVariable(saveErrorTo, string.Empty);
			Extension.SetVariable(saveResultTo, string.Empty);

			try
			{
				XElement resultGridElement = new XElement("items");

				// int.Parse makes the ordering numeric, so "0010" sorts after "0009" and "10"
				// after "9". A non-numeric sequence number throws FormatException, which the catch
				// block routes to HandleError.
				IOrderedEnumerable<SubmissionUnit> allSubmissionUnits = _submissionCache.GetSubmissionUnits(_submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, _submissionCache.CurrentSubmissionUnit.SubmissionIdExtension, includeFollowingSequences).Append(_submissionCache.CurrentSubmissionUnit).OrderBy(submissionUnit => int.Parse(submissionUnit.SequenceNumber));

				foreach (SubmissionUnit submissionUnit in allSubmissionUnits)
				{
					// Each item has the same seven child elements in this fixed order, so
					// consumers can read them by name or by position.
					resultGridElement.Add(
						new XElement(
							"item",
							new XElement("application_type_code", submissionUnit.ApplicationCode),
							new XElement("submission_unit_type_code", submissionUnit.SubmissionUnitCode),
							new XElement("submission_type_code", submissionUnit.SubmissionCode),
							new XElement("sequence_number", submissionUnit.SequenceNumber),
							new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
							new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
							new XElement("schema_version", submissionUnit.SchemaVersion)));
				}

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					Extension.SetVariable(saveResultTo, saveResultTo + "_");
					Extension.SetVariable(saveResultTo + "_", resultGridElement.ToString(SaveOptions.DisableFormatting));
				}
			}
			catch (Exception ex)
			{
				Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_get_regulatory_activity_summary_error"), ex);
			}
		}
		/// <summary>
		/// Describes one document as a flat XML element: its resolved file path, the owning unit's
		/// application and submission identifiers, and the title, language and description.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{0F8B95C6-57A7-42A5-BB85-A70A50355F78}", Category = @"RPS (eCTD 4.0)", Subject = @"General", Check = @"Get Document Details", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_DOCUMENT_ID, LicKey = "eCTD")]
		public void GetDocumentDetails(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[actionParamsIndex].ActionParameters;
			string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams, false).Trim();

			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams, false).Trim();

			string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams, false).Trim();

			bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParameters, modParams, false, "false").Trim());
			string documentId = Extension.GetParamResolved(P_DOCUMENT_ID, actionParameters, modParams, false).Trim();

			Extension.SetVariable(saveSuccessTo, true);
			Extension.SetVariable(saveErrorTo, string.Empty);
			Extension.SetVariable(saveResultTo, string.Empty);

			try
			{
				// The cache is tried first; if it returns null, the code falls back to the current
				// unit's own documents.
				Document document = _submissionCache.GetDocument(documentId);

				SubmissionUnit submissionUnit;
				Document searchedDocument;
				if (document == null)
				{
					// In the fallback, only a non-update document whose IdRoot equals the
					// parameter qualifies. The searched document is then the same object, so the
					// text fields come from it directly.
					document = _submissionCache.CurrentSubmissionUnit.Documents.FirstOrDefault(d => d.IdRoot == documentId && !d.IsUpdate);
					searchedDocument = document;
					submissionUnit = _submissionCache.CurrentSubmissionUnit;
				}
				else
				{
					// For a cached document, the owning unit is found through its foreign key. The
					// application-scope lookup may return a different document, whose title,
					// language and description take precedence, with the cached document's values
					// used wherever it is null.
					submissionUnit = _submissionCache.GetSubmissionUnit(document.SubmissionUnitIdFk);
					searchedDocument = _submissionCache.GetDocumentFromApplicationScope(documentId);
				}

				XElement resultGridElement = new XElement("document");

				if (document != null)
				{
					string directory = Path.GetDirectoryName(submissionUnit.Path);
					string fullPath = string.IsNullOrEmpty(directory) ? null : Path.GetFullPath(Path.Combine(directory, document.DocumentTextReferenceValue));

					// Paths longer than 256 characters get the long-path prefix from the IO
					// helper; shorter ones are left as is.
					if (fullPath?.Length > 256)
					{
						fullPath = IO.AddLongPathPrefix(fullPath);
					}

					resultGridElement.Add(new object[]
					{
						new XElement("full_path", fullPath),
						new XElement("application_id_root", submissionUnit.ApplicationIdRoot),
						new XElement("application_id_extension", submissionUnit.ApplicationIdExtension),
						new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
						new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
						new XElement("application_type_code", submissionUnit.ApplicationCode),
						new XElement("sequence_number", submissionUnit.SequenceNumber),
						new XElement("title", searchedDocument?.DocumentTitle ?? document.DocumentTitle),
						new XElement("language", searchedDocument?.DocumentTextLanguage ?? document.DocumentTextLanguage),
						new XElement("description", searchedDocument?.DocumentTextDescriptionValue ?? document.DocumentTextDescriptionValue)
					});
				}

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					Extension.SetVariable(saveResultTo, saveResultTo + "_");
					Extension.SetVariable(saveResultTo + "_", resultGridElement.ToString(SaveOptions.DisableFormatting));
				}
			}
			catch (Exception ex)
			{
				Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_get_document_details_error"), ex);
			}
		}
		/// <summary>
		/// Reports whether an id is active, suspended or obsolete. It first checks the id as a
		/// context-of-use IdRoot; failing that, and only when the current unit needs eCTD 3 checks,
		/// it treats the id as a legacy leaf reference. The result is one item carrying the status,
		/// the id that caused it and that id's sequence, or an empty root when no status applies.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{5129EAC6-AA2F-4941-BE0B-7813A55F6C73}", Category = @"RPS (eCTD 4.0)", Subject = @"General", Check = @"Get Leaf or Context Of Use", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + ",id", LicKey = "eCTD")]
		public void GetLeafOrContextOfUse(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[actionParamsIndex].ActionParameters;
			string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams, false).Trim();

			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams, false).Trim();

			string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams, false).Trim();

			bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParameters, modParams, false, "false").Trim());
			string searchedId = Extension.GetParamResolved(@"id", actionParameters, modParams, false).Trim();

			Extension.SetVariable(saveSuccessTo, true);
			Extension.SetVariable(saveErrorTo, string.Empty);
			Extension.SetVariable(saveResultTo, string.Empty);

			try
			{
				XElement resultGridElement = new XElement("root");

				string type = string.Empty;

				string status = string.Empty;
				string causedByLeafId = string.Empty;
				SubmissionUnit submissionUnitDefiningSuspension = null;

				// Only the first context of use with a matching IdRoot across the cache is
				// considered.
				ContextOfUse cou = _submissionCache.GetContextOfUses().FirstOrDefault(c => c.IdRoot == searchedId);

				if (cou != null)
				{
					type = "Context of Use";
					// Precedence is: the unit's own suspended status, then a replacing context of
					// use (obsolete), then its own active status. A suspended entry therefore
					// stays suspended even if it was replaced. A null StatusCode counts as no
					// match.
					if (cou.StatusCode?.Equals(COU_STATUS_SUSPENDED) ?? false)
					{
						status = COU_STATUS_SUSPENDED;
						causedByLeafId = cou.IdRoot;
						submissionUnitDefiningSuspension = _submissionCache.GetSubmissionUnit(cou.SubmissionUnitIdFk);
					}
					else
					{
						// The replacement is looked up by the searched id; when one exists, the
						// cause points to the replacing entry and its unit rather than to the
						// original.
						ContextOfUse couThatReplacesContextOfUse = _submissionCache.GetContextOfUseReplacement(searchedId);
						if (couThatReplacesContextOfUse != null)
						{
							status = COU_STATUS_OBSOLETE;
							causedByLeafId = couThatReplacesContextOfUse.IdRoot;
							submissionUnitDefiningSuspension = _submissionCache.GetSubmissionUnit(couThatReplacesContextOfUse.SubmissionUnitIdFk);
						}
						else if (cou.StatusCode?.Equals(COU_STATUS_ACTIVE) ?? false)
						{
							status = COU_STATUS_ACTIVE;
							causedByLeafId = cou.IdRoot;
							submissionUnitDefiningSuspension = _submissionCache.GetSubmissionUnit(cou.SubmissionUnitIdFk);
						}
					}
				}
				else if (_submissionCache.CurrentSubmissionUnit.IsECtd3CheckNeeded())
				{
					// Parses the legacy reference relative to the current unit's path, keeping
					// only the leaf id, its sequence and a section id; the other outputs are
					// discarded.
					GetDataFromLegacyReference(searchedId, _submissionCache.CurrentSubmissionUnit.Path, out string leafId, out _, out _, out _, out string sequence, out string id, out _);

					// The "-regional" suffix is removed so the section match below is a prefix
					// test; for example, a section id "m1-regional" gives the prefix "m1".
					string sectionPrefix = id?.Replace("-regional", string.Empty);
					Leaf originalLeaf = null;

					// Without a section prefix, no leaf is looked up, so the status stays empty
					// and no item is written.
					if (!string.IsNullOrEmpty(sectionPrefix))
					{
						// The sequence is matched by exact string equality, so "0001" and "1" do
						// not match.
						SubmissionUnit originalSubmissionUnit = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.SequenceNumber.Equals(sequence));
						originalLeaf = originalSubmissionUnit?.Leafs.FirstOrDefault(l => l.LeafId == leafId && (l.Section?.StartsWith(sectionPrefix) ?? false));
					}

					if (originalLeaf != null)
					{
						type = "Context of Use";
						// Candidates are matched by suffix: contexts of use whose extension, or
						// any of whose replace extensions, ends with the leaf id, and leafs whose
						// modified file ends with it.
						ContextOfUse[] coUsThatContainLeaf = _submissionCache.GetContextOfUses().Where(c => (c.IdExtension?.EndsWith(leafId) ?? false) || c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(leafId) ?? false)).ToArray();
						Leaf[] leafsThatContainLeaf = _submissionCache.GetLeafs().Where(l => l.ModifiedFile?.EndsWith(leafId) ?? false).ToArray();

						// The leaf's own delete operation wins first. Then a suspended context of
						// use or deleting leaf marks it suspended, a replacing context of use or a
						// replace/append leaf marks it obsolete, and otherwise a new, append or
						// replace operation marks it active.
						if (originalLeaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false)
						{
							status = COU_STATUS_SUSPENDED;
							causedByLeafId = originalLeaf.LeafId;
							submissionUnitDefiningSuspension = _submissionCache.GetSubmissionUnit(originalLeaf.SubmissionUnitIdFk);
						}
						else if (IsLeafAlreadyModified(originalLeaf, coUsThatContainLeaf.Where(c => !string.IsNullOrEmpty(c.IdExtension) && (c.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), leafsThatContainLeaf.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false).ToArray(), out SubmissionUnit submissionUnitThatModifiesLeaf, out string containingLeafId, checkDeleteNotReplaceOperation: true))
						{
							// Here the cause comes from the out values of IsLeafAlreadyModified,
							// which name the modifying leaf and its unit rather than the original
							// leaf.
							status = COU_STATUS_SUSPENDED;
							causedByLeafId = containingLeafId;
							submissionUnitDefiningSuspension = submissionUnitThatModifiesLeaf;
						}
						else if (IsLeafAlreadyModified(originalLeaf, coUsThatContainLeaf.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(), leafsThatContainLeaf.Where(l => (l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) ?? false) || (l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), out SubmissionUnit replacingSubmissionUnit, out string replacingLeafId, checkDeleteNotReplaceOperation: false))
						{
							// Replacement is checked only after deletion, so a leaf that was both
							// replaced and later deleted reports suspended.
							status = COU_STATUS_OBSOLETE;
							causedByLeafId = replacingLeafId;
							submissionUnitDefiningSuspension = replacingSubmissionUnit;
						}
						else if (new[] {"new", "append", "replace"}.Contains(originalLeaf.Operation ?? string.Empty))
						{
							// Reaching this branch means no later modification was found, so the
							// leaf is its own cause.
							status = COU_STATUS_ACTIVE;
							causedByLeafId = originalLeaf.LeafId;
							submissionUnitDefiningSuspension = _submissionCache.GetSubmissionUnit(originalLeaf.SubmissionUnitIdFk);
						}
					}
				}

				// The type alone is not enough: an id that was found but has no resolved status
				// produces no item.
				if (!string.IsNullOrEmpty(status))
				{
					resultGridElement.Add(
						new XElement(
							"item",
							new XAttribute(@"id", searchedId),
							new XAttribute(COU_LEAF_XML_TYPE, type),
							new XAttribute(COU_LEAF_XML_STATUS, status),
							new XAttribute(COU_LEAF_XML_CAUSED_BY_ID, causedByLeafId),
							new XAttribute(COU_LEAF_XML_CAUSED_IN_SEQUENCE, submissionUnitDefiningSuspension?.SequenceNumber ?? string.Empty)));
				}

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					Extension.SetVariable(saveResultTo, saveResultTo + "_");
					Extension.SetVariable(saveResultTo + "_", resultGridElement.ToString(SaveOptions.DisableFormatting));
				}
			}
			catch (Exception ex)
			{
				Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_get_leaf_cou_error"), ex);
			}
		}
		/// <summary>
		/// Flags every keyword code system used by the current unit's contexts of use that none of
		/// three sources recognises: the controlled-vocabulary lookup by OID, an active keyword
		/// definition in the current unit, or any keyword with that code system in the cache.
		/// </summary>
		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{1ACD0643-6B36-48AD-BF96-10D0A845EE39}", Category = @"RPS (eCTD 4.0)", Subject = @"General", Check = @"Validate Keyword Code Systems", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
		public void ValidateKeywordCodeSystems(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
		{
			int actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
			Dictionary<string, ActionParam> actionParameters = rule.Implementations[actionParamsIndex].ActionParameters;
			string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams, false).Trim();

			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams, false).Trim();

			string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams, false).Trim();

			// Unlike the other methods, the report flag is read with GetParam and is not trimmed.
			bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParameters, modParams, "false"));

			var resultGridElement = new XElement("items");

			// Each variable is reset only when its name is non-empty, and success is stored as the
			// string "true" rather than a bool.
			if (!string.IsNullOrEmpty(saveResultTo))
			{
				Extension.SetVariable(saveResultTo, string.Empty);
			}

			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				Extension.SetVariable(saveErrorTo, string.Empty);
			}

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				Extension.SetVariable(saveSuccessTo, "true");
			}

			try
			{
				// check every keyword code system
				foreach (ContextOfUse cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
				{
					foreach (ContextOfUseKeyword keyword in cou.Keywords)
					{
						// A keyword is reported only when all three conditions hold; a match in
						// any one source clears it. The conditions are evaluated in order and stop
						// at the first match.
						if (_cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) == null
						    && !_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == COU_STATUS_ACTIVE && kw.ValueCodeSystem == keyword.CodeSystem)
						    && _submissionCache.GetKeywords(keyword.CodeSystem).Length == 0 // Context of use keyword can also be vaild in different application scope if code system is used on application level
						   )
						{
							// error
							resultGridElement.Add(new XElement("item", new XAttribute("target_id", $"{keyword.CodeSystem}|{cou.IdRoot}"), new XAttribute("error_code", "invalid_keyword_codesystem")));
							// The grid target joins the code system and the context-of-use root
							// with "|", and each offending keyword yields its own item and
							// finding, so repeated uses are reported repeatedly.
							string finding = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid_finding", keyword.CodeSystem, cou.IdRoot);
							Extension.Finding(rule, actionParamsIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_invalid"), false, finding);
						}
					}
				}

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					Extension.SetVariable(saveResultTo, saveResultTo + "_");
					Extension.SetVariable(saveResultTo + "_", resultGridElement.ToString(SaveOptions.DisableFormatting));
				}
			}
			catch (Exception ex)
			{
				Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_codesystem_error"), ex);
			}
		}
		#endregion
	}
}
