/*
 * Runs six RPS (eCTD 4.0) validation checks that the workflow engine discovers through MEF
 * exports. Each check resolves its output variable names from the rule's selected implementation
 * and modParams, resets those variables, and queries the shared _submissionCache. Problems are
 * reported one at a time through Extension.Finding, and any exception goes to
 * Extension.HandleError with a message key specific to that check. Five checks collect `<item
 * target_id error_code>` elements under an `<items>` root and store the XML through a two-variable
 * indirection; the referenced-application check stores a plain boolean instead. The document
 * checks read _submissionCache.CurrentSubmissionUnit directly, so it must be set before they run,
 * or they end in their catch.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// RPS eValidator plug-in
    /// </summary>
    public partial class eVExtension_RPS
    {
        #region General

        /// <summary>
        /// Criterion - Check if referenced application exists
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{6A0CDC24-8570-451B-83D5-AE5D005487E5}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check if referenced application exists",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR + "," +
                         P_REFERENCED_APPLICATION,
            LicKey = "eCTD")]
        public void CheckExistenceOfApplicationReference(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            // implIndex picks which of the rule's implementations supplies the parameter set;
            // modParams is passed again to every GetParamResolved call next to these parameters.
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            // Each value read here is the name of a workflow variable, not a value; the check
            // later writes its outputs into the variables so named, after Trim removes surrounding
            // whitespace from the name.
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            // Only the report-error flag has a fallback of "false", so a rule that omits it does
            // not report; Misc.BoolFromString turns the resolved text into the flag handed to
            // Finding and HandleError.
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());
            // Identifier extension of the application to look for; it is passed to the cache
            // lookup as resolved and trimmed, even when empty.
            string referencedApplication = Extension.GetParamResolved(P_REFERENCED_APPLICATION, actionParams, modParams, false).Trim();

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            // Outputs start as success, no error text and a false result, so every variable has a
            // defined value before the lookup can throw.
            Extension.SetVariable(saveErrorTo, string.Empty);
            // Unlike the XML-producing checks, this result is a boolean: false here, replaced by
            // the lookup outcome below.
            Extension.SetVariable(saveResultTo, false);

            try
            {
                // The application counts as existing when the cache returns a submission unit for
                // this submission id extension; a null return means it was not found.
                var referencedSubmissionUnit = _submissionCache.GetSubmissionUnitBySubmissionIdExtension(referencedApplication);
                bool checkPassed = referencedSubmissionUnit != null;

                // The result variable is optional; with no name configured the lookup still runs
                // but its outcome is dropped. This check never calls Finding, so saveSuccessTo
                // keeps the true set above unless the catch runs.
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, checkPassed);
                }
                return;
            }
            catch (Exception e)
            {
                // Any exception from the lookup is handed to HandleError with this check's message
                // key; what it then writes to the success and error variables is decided inside
                // HandleError.
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_existence_referenced_application_error"), e);
                return;
            }
        }

        #endregion

        #region Submission

        /// <summary>
        /// Criterion - Check that all referenced Document identifiers have been defined
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{E12FFFB6-FF88-4355-A776-FA3D90FBCDFC}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check that all referenced Document identifiers have been defined somewhere",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckReferencedDocumentIdentifiersDefined(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            // The result starts empty; when a result variable is named, it is later set to the
            // name of a second variable that holds the XML list of findings.
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                // One `<item>` is added per missing reference; when all references resolve, it
                // stays an empty `<items />` and is still saved.
                XElement resultsElem = new XElement("items");

                // Leaf references are only verified when the current unit reports that an eCTD 3
                // check is needed; otherwise contexts of use that carry an extension are not
                // checked at all. A null CurrentSubmissionUnit throws here and lands in the catch.
                var checkLeafContent = _submissionCache.CurrentSubmissionUnit.IsECtd3CheckNeeded();
                foreach (var contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Contexts without a document reference root have nothing to resolve and are
                    // skipped.
                    if (contextOfUse.DocumentReferenceIdRoot != null)
                    {
                        // A non-empty extension marks a leaf reference, which is checked by its
                        // extension; a null or empty extension falls to the document-root check in
                        // the else branch.
                        if (!string.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
                        {
                            SubmissionCache.Models.Leaf referencedLeaf;
                            // The && short-circuits, so IsReferencedLeafFound is called only when
                            // leaf checking is on.
                            if (checkLeafContent && !IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out referencedLeaf))
                            {
                                // Example: an extension "abc" that is not found adds `<item
                                // target_id="abc" error_code="referenced_leaf_not_found" />`.
                                resultsElem.Add(new XElement("item",
                                    new XAttribute("target_id", contextOfUse.DocumentReferenceIdExtension),
                                    new XAttribute("error_code", "referenced_leaf_not_found")));
                                // Each missing reference is reported separately, with the
                                // identifier as the finding detail.
                                Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                                    I18N.AddWrapper("i18n_txt_rpt_referenced_leaf_identifier_not_found"), false, contextOfUse.DocumentReferenceIdExtension);
                            }
                        }
                        else if (!_submissionCache.CurrentSubmissionUnit.Documents.Select(d => d.IdRoot).Contains(contextOfUse.DocumentReferenceIdRoot)
                            && _submissionCache.GetDocument(contextOfUse.DocumentReferenceIdRoot) == null)
                        {
                            // The root is missing only when no document of the current unit has
                            // that IdRoot and the cache lookup also returns null; by
                            // short-circuit, the cache is consulted only after the search within
                            // the unit fails.
                            resultsElem.Add(new XElement("item",
                                new XAttribute("target_id", contextOfUse.DocumentReferenceIdRoot),
                                new XAttribute("error_code", "referenced_document_not_found")));
                            Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                                I18N.AddWrapper("i18n_txt_rpt_referenced_document_identifier_not_found"), false, contextOfUse.DocumentReferenceIdRoot);
                        }
                    }
                }
                // save results
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Indirection: the result variable receives the name of a second variable, and
                    // that one holds the XML. Example: saveResultTo "res" sets res = "res_" and
                    // res_ = "<items>...</items>".
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    // DisableFormatting writes the XML on a single line with no indentation or
                    // line breaks.
                    Extension.SetVariable(saveResultTo + "_", resultsElem.ToString(SaveOptions.DisableFormatting));
                }
                return;
            }
            catch (Exception e)
            {
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_referenced_document_identifier_error"), e);
                return;
            }
        }

        /// <summary>
        /// Criterion - Check correctness of Document definition update
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{F77F6DF7-D872-49D9-BA7E-6737851C04C1}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check correctness of Document definition updates",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckCorrectnessOfDocumentDefinitionUpdates(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                // Findings from both passes below go into this one list.
                XElement resultsElem = new XElement("items");

                // The first pass covers documents flagged as updates; Where is lazy, so the filter
                // runs as the loop enumerates.
                var updDocuments = _submissionCache.CurrentSubmissionUnit.Documents.Where(d => d.IsUpdate);
                foreach (var doc in updDocuments)
                {
                    // The lookup is by IdRoot in the application scope; an update whose target is
                    // not found there is reported as not found.
                    var existingDocument = _submissionCache.GetDocumentFromApplicationScope(doc.IdRoot);
                    if (existingDocument == null)
                    {
                        // For this error, target_id is the bare IdRoot.
                        resultsElem.Add(new XElement("item",
                            new XAttribute("target_id", doc.IdRoot),
                            new XAttribute("error_code", "updated_document_not_found")));
                        Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_not_found"), false, doc.IdRoot);
                    }
                    else if (doc.IsTitleUpdate && existingDocument.DocumentTitle == doc.DocumentTitle)
                    {
                        // This branch runs only when the document exists, is flagged as a title
                        // update, and has a title equal to the existing one (ordinal,
                        // case-sensitive ==), so the flag changes nothing. The unit that holds the
                        // existing document is found by matching its Id, so it can be named.
                        var origSubmissionUnit = _submissionCache.GetSubmissionUnits(null, null, false)
                            .FirstOrDefault(s => s.Id == existingDocument.SubmissionUnitIdFk);
                        // Falls back to "unknown" when no unit matches or its SequenceNumber is
                        // null.
                        var origSubmissionName = origSubmissionUnit?.SequenceNumber ?? "unknown";

                        // target_id joins IdRoot and sequence with '|'; for example, IdRoot "d1"
                        // whose existing definition sits in sequence "0003" gives "d1|0003".
                        resultsElem.Add(new XElement("item",
                            new XAttribute("target_id", doc.IdRoot + "|" + origSubmissionName),
                            new XAttribute("error_code", "updated_document_title_same")));
                        // The detail text is built from the same IdRoot and sequence as the item.
                        var docFinding = I18N.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed_finding", doc.IdRoot, origSubmissionName);
                        Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_title_not_changed"), false, docFinding);
                    }
                }

                // The second pass covers every document that is not flagged as a title update and
                // carries a non-null title, whether or not IsUpdate is set; an IsUpdate document
                // without the title flag is therefore examined by both passes.
                var otherDocuments = _submissionCache.CurrentSubmissionUnit.Documents.Where(d => !d.IsTitleUpdate && d.DocumentTitle != null);

                foreach (var doc in otherDocuments)
                {
                    var existingDocument = _submissionCache.GetDocumentFromApplicationScope(doc.IdRoot);
                    // A changed title without the title-update flag is reported; documents not
                    // found in the application scope pass. A null existing title counts as
                    // different from the non-null title here.
                    if (existingDocument != null && existingDocument.DocumentTitle != doc.DocumentTitle)
                    {
                        resultsElem.Add(new XElement("item",
                            new XAttribute("target_id", doc.IdRoot),
                            new XAttribute("error_code", "updated_document_no_flag")));
                        Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                            I18N.AddWrapper("i18n_txt_rpt_check_document_update_missing_flag"), false, doc.IdRoot);
                    }
                }

                // save results
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Same name indirection as the other checks: the result variable names the
                    // variable that holds the XML.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", resultsElem.ToString(SaveOptions.DisableFormatting));
                }
                return;
            }
            catch (Exception e)
            {
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_document_update_error"), e);
                return;
            }
        }

        /// <summary>
        /// Criterion - Check uniqueness of Submission Unit identifier
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{716945E1-B8A1-4549-93EB-F906FAA4E9AA}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Submission Unit identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR + "," +
                         P_USE_GLOBAL_SCOPE,
            LicKey = "eCTD")]
        public void CheckUniquenessOfSubmissionUnitIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());
            // Defaults to false when the rule omits it and is passed straight to the cache lookup,
            // which decides how far the search reaches.
            bool useGlobalScope = Misc.BoolFromString(Extension.GetParamResolved(P_USE_GLOBAL_SCOPE, actionParams, modParams, false, "false").Trim());

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                // Holds at most one item, because the lookup below yields a single unit or null.
                XElement resultsElem = new XElement("items");

                // A non-null result is another unit sharing the current SubmissionUnitIdRoot; only
                // that one clash is reported per run.
                var foundSubmissionUnit = _submissionCache.GetSubmissionUnitWithSameSubmissionUnitIdRoot(useGlobalScope);

                // check if there's a submission unit with the same ID, submission unit should be unique
                if (foundSubmissionUnit != null)
                {
                    // target_id joins the current unit's SubmissionUnitIdRoot, the other unit's
                    // application identifier and that unit's sequence number with '|', for example
                    // "u1|app9|0002".
                    resultsElem.Add(
                            new XElement(
                                "item",
                                new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot + "|" + foundSubmissionUnit.GetApplicationIdentifier() + "|" + foundSubmissionUnit.SequenceNumber),
                                new XAttribute("error_code", "duplicated_submission_unit_id")));
                    // The same three values fill the localized detail text.
                    var msgText = I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate_finding",
                        _submissionCache.CurrentSubmissionUnit.SubmissionUnitIdRoot,
                        foundSubmissionUnit.GetApplicationIdentifier(), foundSubmissionUnit.SequenceNumber);
                    Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_duplicate"), false, msgText);
                }

                // save results
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Saved even on a clean run, which stores "<items />".
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", resultsElem.ToString(SaveOptions.DisableFormatting));
                }
                return;
            }
            catch (Exception e)
            {
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_submission_unit_id_unique_error"), e);
                return;
            }
        }

        /// <summary>
        /// Criterion - Check uniqueness of Submission identifier
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A5A0564F-0FDB-4A8C-A4CB-949754D21713}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Submission identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckUniquenessOfSubmissionRootIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                XElement resultsElem = new XElement("items");

                // Same pattern as the submission unit check, but keyed on SubmissionIdRoot, and
                // the lookup takes no scope argument.
                var foundSubmissionUnit = _submissionCache.GetSubmissionUnitWithSameSubmissionIdRoot();

                // check if there's a submission unit with the same ID, submission ID should be unique
                if (foundSubmissionUnit != null)
                {
                    // target_id starts with the current SubmissionIdRoot, followed by the clashing
                    // unit's application identifier and sequence, all joined by '|'.
                    resultsElem.Add(
                            new XElement(
                                "item",
                                new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot + "|" + foundSubmissionUnit.GetApplicationIdentifier() + "|" + foundSubmissionUnit.SequenceNumber),
                                new XAttribute("error_code", "duplicated_submission_id")));
                    var msgText = I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_duplicate_finding",
                        _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot,
                        foundSubmissionUnit.GetApplicationIdentifier(), foundSubmissionUnit.SequenceNumber);
                    Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_duplicate"), false, msgText);
                }

                // save results
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", resultsElem.ToString(SaveOptions.DisableFormatting));
                }
                return;
            }
            catch (Exception e)
            {
                // A failure in the lookup or in reading CurrentSubmissionUnit ends here; the
                // result variable keeps the empty value set above unless HandleError changes it.
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_submission_id_unique_error"), e);
                return;
            }
        }

        /// <summary>
        /// Criterion - Check uniqueness of Application identifier
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{ADE92907-890B-4982-9A95-E99B8F4F3DAE}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Application identifier",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_RESULT_TO + "," +
                         P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void CheckUniquenessOfApplicationIdentifier(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // local variables
            var implIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[implIndex].ActionParameters;

            // read parameters
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false).Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false").Trim());

            // initialize output variables
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                XElement resultsElem = new XElement("items");

                // Looks for another unit that shares the current unit's ApplicationIdRoot; a
                // non-null result means the application identifier is not unique.
                var foundSubmissionUnit = _submissionCache.GetSubmissionUnitByApplicationIdRoot();

                // check if there's a submission with the same ApplicationId, ApplicationId should be unique
                if (foundSubmissionUnit != null)
                {
                    // target_id holds the current ApplicationIdRoot, the clashing unit's
                    // application identifier and its sequence, joined by '|'.
                    resultsElem.Add(
                            new XElement(
                                "item",
                                new XAttribute("target_id", _submissionCache.CurrentSubmissionUnit.ApplicationIdRoot + "|" + foundSubmissionUnit.GetApplicationIdentifier() + "|" + foundSubmissionUnit.SequenceNumber),
                                new XAttribute("error_code", "duplicated_application_id")));
                    var msgText = I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate_finding",
                        _submissionCache.CurrentSubmissionUnit.ApplicationIdRoot,
                        foundSubmissionUnit.GetApplicationIdentifier(), foundSubmissionUnit.SequenceNumber);
                    Extension.Finding(rule, implIndex, saveSuccessTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_duplicate"), false, msgText);
                }

                // save results
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The result variable receives the name of the variable that holds the XML, as
                    // in the other checks.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", resultsElem.ToString(SaveOptions.DisableFormatting));
                }
                return;
            }
            catch (Exception e)
            {
                // Exceptions from the lookup or from building the finding are reported under this
                // check's own error message key.
                Extension.HandleError(rule, implIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_check_application_id_unique_error"), e);
                return;
            }
        }

        #endregion
    }
}
