/*
 * Runs workflow checks on an eCTD 4.0 submission cache. One method persists the current submission
 * unit, and three look for repeated identifiers of documents, contexts of use and keywords. Each
 * exported method resolves its parameters from the rule's selected implementation and sets the
 * success flag to true and the error and result variables to empty. It then runs its work inside a
 * try block, so any exception there goes to Extension.HandleError. The checks compare entries of
 * _submissionCache.CurrentSubmissionUnit with each other and then with what the cache returns for
 * each identifier. Alongside each Extension.Finding call they build an XML items list, which is
 * stored when a result variable name is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using ZALVAVIA.eValidator.SubmissionCache;
using System.Xml.Linq;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {
        #region exports

        /// <summary>
        /// Exported through MEF under the MethodExport contract; the Parameters string joins the
        /// parameter name constants with commas, and this method takes no result variable, only
        /// success, error and report-error settings.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{D604188A-DD86-4542-AC02-79FC1821986D}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Persist current application sequence",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                        P_SAVE_ERROR_TO + "," +
                        P_REPORT_ERROR,
            LicKey = "eCTD")]
        public void PersistCurrentApplicationSequence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            /* retrieve parameters */
            int i = Extension.GetActionParamsIndex(rule, modParams);
            // Parameters are read from the implementation at the index chosen by
            // GetActionParamsIndex; GetParamResolved gets both that dictionary and modParams, with
            // an empty-string default for each variable name.
            Dictionary<string, ActionParam> p = rule.Implementations[i].ActionParameters;

            string pSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, string.Empty).Trim();
            string pSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, string.Empty).Trim();
            bool pReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());

            // Both variables are preset before the work starts, so a run that throws nothing ends
            // with success true and an empty error; HandleError receives both names along with the
            // exception.
            Extension.SetVariable(pSaveSuccessTo, true);
            Extension.SetVariable(pSaveErrorTo, string.Empty);

            try
            {
                // Only this call sits inside the try; an exception while resolving the parameters
                // above is not caught here and reaches the caller.
                _submissionCache.PersistCurrentSubmissionUnit();
            }
            catch (Exception e)
            {
                Extension.HandleError(rule, i, pSaveSuccessTo, pSaveErrorTo, pReportError, I18N.AddWrapper("i18n_txt_rpt_persist_application_sequence_error"), e);
            }
        }

        /// <summary>
        /// P_IGNORE_POSSIBLE_UPDATES narrows which documents of the current submission unit take
        /// part in the comparison.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{84534C8E-804B-4E85-BAFB-29F6E5719AE5}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Document identifiers",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                        P_SAVE_ERROR_TO + "," +
                        P_SAVE_RESULT_TO + "," +
                        P_REPORT_ERROR + "," +
                        P_IGNORE_POSSIBLE_UPDATES,
            LicKey = "eCTD")]
        public void CheckUniquenessOfDocumentIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            /* retrieve parameters */
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[i].ActionParameters;

            string pSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, string.Empty).Trim();
            string pSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, string.Empty).Trim();
            string pSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams, false, string.Empty).Trim();
            bool pReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            // Defaults to false, so by default every non-update document of the current unit is
            // compared.
            bool ignorePossibleUpdates = Misc.BoolFromString(Extension.GetParamResolved(P_IGNORE_POSSIBLE_UPDATES, p, modParams, false, "false").Trim());

            Extension.SetVariable(pSaveSuccessTo, true);
            Extension.SetVariable(pSaveErrorTo, string.Empty);
            Extension.SetVariable(pSaveResultTo, string.Empty);

            try
            {
                // Gets one item element per reported problem; it is only written out when a result
                // variable name is given.
                XElement xresult = new XElement("items");

                // Holds every IdRoot group, not only the repeated ones. Update documents are left
                // out, and with ignorePossibleUpdates set, so are documents whose
                // DocumentTextReferenceValue is null. Example: new documents with ids A, A, B give
                // groups A (2) and B (1).
                List<IGrouping<string, Document>> duplicateDocumentsSubmissionUnit 
                    = _submissionCache.CurrentSubmissionUnit.Documents
                        .Where(d => !d.IsUpdate && (!ignorePossibleUpdates || d.DocumentTextReferenceValue != null))
                        .GroupBy(d => d.IdRoot)
                        .ToList();
                // Only groups with two or more members count as in-unit duplicates, so the A, A, B
                // example yields just A; the query is lazy and runs when the loop enumerates it.
                var invalidIdsSubmissionUnit = duplicateDocumentsSubmissionUnit.Where(d => d.Count() > 1).Select(g => g.Key);

                foreach (string invalidId in invalidIdsSubmissionUnit)
                {
                    // The in-unit item uses the bare id as target_id, unlike the global items
                    // below, which append the application identifier and sequence number.
                    xresult.Add(new XElement("item", new XAttribute("target_id", invalidId), new XAttribute("error_code", "duplicated_document_submission_unit")));
                    Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                        I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_in_submission_unit"),
                        false, new string[] { invalidId });
                }

                var groupedDocumentIds = duplicateDocumentsSubmissionUnit.Select(g => g.Key);

                // Every distinct id of the current unit is looked up in the cache, including ids
                // that occur only once; in the example both A and B are checked.
                foreach (var id in groupedDocumentIds)
                {
                    // When GetDocument returns null nothing is reported for this id; otherwise the
                    // document's submission unit is fetched through SubmissionUnitIdFk to build
                    // the target.
                    Document document = _submissionCache.GetDocument(id);
                    if (document != null)
                    {
                        var submissionUnit = _submissionCache.GetSubmissionUnit(document.SubmissionUnitIdFk);
                        // target_id has the form id|application identifier|sequence number, for
                        // example A|app1|0003, and the finding text is built from the same three
                        // values.
                        xresult.Add(new XElement("item"
                           , new XAttribute("target_id", id + "|" + submissionUnit.GetApplicationIdentifier() + "|" + submissionUnit.SequenceNumber)
                           , new XAttribute("error_code", "duplicated_document_global")));
                        var target = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global_finding", id,
                            submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber);
                        Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                            I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_duplicate_global"), false, new[] { target });
                    }
                }

                if (!string.IsNullOrEmpty(pSaveResultTo))
                {
                    // The result is stored by indirection: the named variable gets the name of a
                    // second variable, formed by appending an underscore, and that one holds the
                    // unformatted XML. For pSaveResultTo "res", res holds "res_" and res_ holds
                    // "<items>…</items>".
                    Extension.SetVariable(pSaveResultTo, pSaveResultTo + "_");
                    Extension.SetVariable(pSaveResultTo + "_", xresult.ToString(SaveOptions.DisableFormatting));
                }

            }
            catch (Exception e)
            {
                // An exception from the cache lookups or queries above ends the check here; the
                // result variable is not passed to HandleError and keeps the empty value it was
                // given before the try.
                Extension.HandleError(rule, i, pSaveSuccessTo, pSaveErrorTo, pReportError, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_document_id_error"), e);
            }
        }


         
        /// <summary>
        /// P_USE_GLOBAL_SCOPE is handed to the cache lookup of each id, and P_ONLY_REPLACED_DELETED
        /// limits the report to contexts of use that are suspended or replaced.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{4E9F59F0-5F7D-4E2B-B1B8-17A53D890870}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Context of Use identifiers",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                        P_SAVE_ERROR_TO + "," +
                        P_SAVE_RESULT_TO + "," +
                        P_REPORT_ERROR + "," +
                        P_USE_GLOBAL_SCOPE + "," +
                        P_ONLY_REPLACED_DELETED,
            LicKey = "eCTD")]
        public void CheckUniquenessOfContextOfUseIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            /* retrieve parameters */
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[i].ActionParameters;

            string pSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, string.Empty).Trim();
            string pSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, string.Empty).Trim();
            string pSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams, false, string.Empty).Trim();
            bool pReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            bool pUseGlobalScope = Misc.BoolFromString(Extension.GetParamResolved(P_USE_GLOBAL_SCOPE, p, modParams, false, "false").Trim());
            bool pOnlyReplaceDeleted = Misc.BoolFromString(Extension.GetParamResolved(P_ONLY_REPLACED_DELETED, p, modParams, false, "false").Trim());

            Extension.SetVariable(pSaveSuccessTo, true);
            Extension.SetVariable(pSaveErrorTo, string.Empty);
            Extension.SetVariable(pSaveResultTo, string.Empty);

            try
            {
                XElement xresult = new XElement("items");

                // The in-unit duplicate pass runs only when the report is not restricted to
                // replaced or suspended entries.
                if (!pOnlyReplaceDeleted)
                {
                    // Entries are grouped by IdRoot after update entries and entries whose IdRoot
                    // equals LEAF_REFERENCE_OID are dropped. First() keeps one entry per repeated
                    // id, so an id used three times gives a single item carrying the Code of its
                    // first entry.
                    IEnumerable<ContextOfUse> duplicateCoUsSubmissionUnit = _submissionCache.CurrentSubmissionUnit.ContextOfUses
                        .Where(cou => !cou.IsUpdate && cou.IdRoot != LEAF_REFERENCE_OID)
                        .GroupBy(cou => cou.IdRoot)
                        .Where(cou => cou.Count() > 1)
                        .Select(g => g.First());

                    foreach(ContextOfUse cou in duplicateCoUsSubmissionUnit)
                    {
                        xresult.Add(new XElement("item",
                           new XAttribute("target_id", cou.IdRoot + "|" +
                           _submissionCache.CurrentSubmissionUnit.GetApplicationIdentifier() + "|" +
                           _submissionCache.CurrentSubmissionUnit.SequenceNumber + "|" +
                           cou.Code)
                        , new XAttribute("error_code", "duplicated_cou_submission_unit")));

                        // The finding's target text reuses the four values of target_id: IdRoot,
                        // application identifier, sequence number and Code of the kept entry.
                        var target = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding", cou.IdRoot,
                            _submissionCache.CurrentSubmissionUnit.GetApplicationIdentifier(),
                            _submissionCache.CurrentSubmissionUnit.SequenceNumber,
                            cou.Code
                            );
                        Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                            I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_in_submission_unit"),
                            false, new[] { target });
                    }
                    
                }

                // The second pass takes the distinct IdRoots of non-update entries whose
                // StatusCode is present and, compared case-insensitively, not
                // COU_STATUS_SUSPENDED. Unlike the first pass, it does not leave out
                // LEAF_REFERENCE_OID.
                var groupedCoUIds = _submissionCache.CurrentSubmissionUnit.ContextOfUses
                    .Where(cou => !cou.IsUpdate && 
                        (cou.StatusCode != null && !cou.StatusCode.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase)))
                    .GroupBy(cou => cou.IdRoot)
                    .Select(g => g.Key);
                
                foreach (var id in groupedCoUIds)
                {
                    // The looked-up entry, not the current-unit entry, decides the status checked
                    // below; a null result skips the id.
                    ContextOfUse cou = _submissionCache.GetContextOfUse(id, pUseGlobalScope);
                    if (cou == null) continue;
                    ContextOfUse replacement = null;
                    // Case-insensitive comparison, matching the filter of the query above.
                    bool isSuspended = cou.StatusCode.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase);
                    //find replacement Ids, if Id is not already suspended.
                    if (!isSuspended)
                    {
                        // When a replacement exists, cou becomes the replacement. The submission
                        // unit and Code reported below are then the replacement's, while target_id
                        // still starts with the original id.
                        replacement = _submissionCache.GetContextOfUseReplacement(cou.IdRoot);
                        cou = replacement != null ? replacement : cou;
                    }
                    // Resolved from whichever entry cou now holds: the replacement's unit if one
                    // was found, otherwise the unit of the looked-up entry.
                    var submissionUnit = _submissionCache.GetSubmissionUnit(cou.SubmissionUnitIdFk);
                    //replacement is obsolete, report in the same way as a suspended reference
                    if (isSuspended || replacement != null)
                    {
                        // Example: id X looked up with an active status and a replacement in
                        // sequence 0005 gives target_id X|app|0005|<replacement Code> with error
                        // code duplicate_of_obsolete_cou.
                        xresult.Add(new XElement("item"
                            , new XAttribute("target_id", id + "|" +
                                submissionUnit.GetApplicationIdentifier() + "|" + submissionUnit.SequenceNumber + "|" + cou.Code)
                            , new XAttribute("error_code", "duplicate_of_obsolete_cou")));
                        var target = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete_finding", id,
                            submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber, cou.Code);
                        Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                            I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete"), false, new[] { target });
                    }
                    //report identified duplicates globally, if not only the replaced ones are selected
                    else if(!pOnlyReplaceDeleted)
                    {
                        // Reached only for a found entry that is neither suspended nor replaced,
                        // and only when the report is not restricted; with pOnlyReplaceDeleted
                        // set, such ids produce nothing.
                        xresult.Add(new XElement("item"
                            , new XAttribute("target_id", id + "|" +
                                submissionUnit.GetApplicationIdentifier() + "|" + submissionUnit.SequenceNumber + "|" + cou.Code)
                            , new XAttribute("error_code", "duplicated_cou_global")));
                        var target = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding", id,
                            submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber, cou.Code);
                        Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                            I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global"), false, new[] { target });
                    }
                }



                if (!string.IsNullOrEmpty(pSaveResultTo))
                {
                    Extension.SetVariable(pSaveResultTo, pSaveResultTo + "_");
                    Extension.SetVariable(pSaveResultTo + "_", xresult.ToString(SaveOptions.DisableFormatting));
                }

            }
            catch (Exception e)
            {
                Extension.HandleError(rule, i, pSaveSuccessTo, pSaveErrorTo, pReportError, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_cou_id_error"), e);
            }
        }

        /// <summary>
        /// Two flags, both passed to IsKeywordUniquenessFinding, steer whether repeated keywords
        /// with the same or with different display names are reported.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{0BE9A474-3BE2-4CB4-905D-859EEF48DA3B}",
            Category = "RPS (eCTD 4.0)",
            Subject = "General",
            Check = "Check uniqueness of Keyword identifiers",
            Parameters = P_SAVE_SUCCESS_TO + "," +
                        P_SAVE_ERROR_TO + "," +
                        P_SAVE_RESULT_TO + "," +
                        P_REPORT_ERROR + "," +
                        P_REPORT_DIFFERENT_DISPLAY_NAME + "," +
                        P_REPORT_SAME_DISPLAY_NAME,
            LicKey = "eCTD")]
        public void CheckUniquenessOfKeywordIdentifiers(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            /* retrieve parameters */
            int i = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[i].ActionParameters;

            string pSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, string.Empty).Trim();
            string pSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, string.Empty).Trim();
            string pSaveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams, false, string.Empty).Trim();
            bool pReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, p, modParams, false, "false").Trim());
            bool pReportDisplayNameDifferences = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_DIFFERENT_DISPLAY_NAME, p, modParams, false, "false").Trim());
            bool pReportSameDisplayName = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_SAME_DISPLAY_NAME, p, modParams, false, "false").Trim());

            Extension.SetVariable(pSaveSuccessTo, true);
            Extension.SetVariable(pSaveErrorTo, string.Empty);
            Extension.SetVariable(pSaveResultTo, string.Empty);

            try
            {
                XElement xresult = new XElement("items");

                // Groups the current unit's keywords by Identifier and keeps groups with more than
                // one entry; unlike the other two checks, update entries are not filtered out but
                // feed the decision below.
                var invalidEntriesSubmissionUnit = _submissionCache.CurrentSubmissionUnit.Keywords
                    .GroupBy(k => k.Identifier)
                    .Where(g => g.Count() > 1);

                foreach (var invalidEntrySubmissionUnit in invalidEntriesSubmissionUnit)
                {
                    // These sub-groups share a display name, so anyDifferentDisplayName is true
                    // when at least two entries of the group carry the same ValueDisplayNameValue.
                    // Example: display names x, x, y give true, while x, y give false.
                    var groupsBasedOnDisplayName = invalidEntrySubmissionUnit.GroupBy(k => k.ValueDisplayNameValue).Where(g => g.Count() > 1).ToList();
                    var anyDifferentDisplayName = groupsBasedOnDisplayName.Any();
                    /* find out if there is an update */
                    var anyUpdate = invalidEntrySubmissionUnit.Any(k => k.IsUpdate);
                    // True when no two entries of the group share a Type. Such a group is reported
                    // whatever the flags say. Example: types T1, T2 give true; T1, T1, T2 give
                    // false.
                    var anyDifferentTypes = !invalidEntrySubmissionUnit.GroupBy(k => k.Type).Any(g => g.Count() > 1);
                    // Otherwise the decision goes to IsKeywordUniquenessFinding, with the
                    // shared-display-name flag, whether any entry is an update, and the two report
                    // flags.
                    if (anyDifferentTypes || IsKeywordUniquenessFinding(anyDifferentDisplayName, anyUpdate, pReportSameDisplayName, pReportDisplayNameDifferences))
                    {
                        xresult.Add(new XElement("item", new XAttribute("target_id", invalidEntrySubmissionUnit.Key), new XAttribute("error_code", "duplicated_keyword_submission_unit")));
                        Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                            I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_in_submission_unit"),false, new[] { invalidEntrySubmissionUnit.Key });
                    }
                }
                
                // The second pass compares each keyword of the current unit with the keyword the
                // cache returns for its ValueCodeSystem and ValueCode pair, not by Identifier.
                foreach (Keyword keyword in _submissionCache.CurrentSubmissionUnit.Keywords)
                {
                    Keyword previousKeyword = _submissionCache.GetKeyword(keyword.ValueCodeSystem, keyword.ValueCode);
                    if (previousKeyword != null)
                    {
                        // The same-name flag is passed in the same position as in the first pass;
                        // a different Type alone is enough to report.
                        var isSameDisplayName = keyword.ValueDisplayNameValue.Equals(previousKeyword.ValueDisplayNameValue);
                        if (keyword.Type.Equals(previousKeyword.Type) == false || IsKeywordUniquenessFinding(isSameDisplayName, keyword.IsUpdate, pReportSameDisplayName, pReportDisplayNameDifferences))
                        {
                            // If the previous keyword's submission unit cannot be resolved, the
                            // literal "unknown" is used as the sequence number in both target_id
                            // and the finding text.
                            var seqNr = _submissionCache.GetSubmissionUnit(previousKeyword.SubmissionUnitIdFk)?.SequenceNumber ?? "unknown";
                            // Here target_id is Identifier|sequence number without an application
                            // identifier, while the finding text names ValueCode and
                            // ValueCodeSystem.
                            xresult.Add(new XElement("item",
                                new XAttribute("target_id", keyword.Identifier + "|" + seqNr)
                                , new XAttribute("error_code", "duplicated_keyword_application")));
                            var target = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_finding",
                                keyword.ValueCode, keyword.ValueCodeSystem, seqNr);
                            Extension.Finding(rule, i, pSaveSuccessTo, pReportError,
                                I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_application"), false, new[] { target });
                        }
                    }
                }


                if (!string.IsNullOrEmpty(pSaveResultTo))
                {
                    // Same indirection as in the other checks: the result variable holds the name
                    // of a second variable that holds the unformatted XML.
                    Extension.SetVariable(pSaveResultTo, pSaveResultTo + "_");
                    Extension.SetVariable(pSaveResultTo + "_", xresult.ToString(SaveOptions.DisableFormatting));
                }

            }
            catch (Exception e)
            {
                // As in the other checks, only exceptions raised inside the try reach HandleError,
                // and the result variable keeps its preset empty value.
                Extension.HandleError(rule, i, pSaveSuccessTo, pSaveErrorTo, pReportError, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_keyword_id_error"), e);
            }
        }

        #endregion
    }
}
