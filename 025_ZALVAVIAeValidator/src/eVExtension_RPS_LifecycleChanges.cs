/*
 * Runs four workflow-exported lifecycle checks on the current RPS submission unit, comparing its
 * contexts of use and identifying values with what the submission cache already holds from
 * submission units. Every check follows the same pattern: it resolves its parameters from the rule
 * implementation picked by modIndex, presets the success, error and result variables, collects
 * findings as "item" elements under an "items" root, and reports each one through
 * Extension.Finding. At the end it publishes the XML through a named variable. Any exception
 * inside the try block goes to Extension.HandleError instead. The checks read only from
 * _submissionCache and share no state with each other, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.eValidator.SubmissionCache;
using System.ComponentModel.Composition;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System.Xml.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {
        /// <summary>
        /// Flags priority mismatches in the current unit's contexts of use in two passes. The first
        /// pass flags those marked as updates whose priority still equals the cached one. The
        /// second flags those not marked as updates whose priority differs from the cached one.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F7704089-1415-40E9-AD4D-00C0BBD5A1E1}", Category = "RPS (eCTD 4.0)", Subject = "General", Check = "Check if priority number changed", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void CheckPriorityNumberChanged(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // modIndex selects which implementation of the rule supplies ActionParameters, and the
            // same index goes to every Finding and HandleError call.
            int modIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[modIndex].ActionParameters;
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ruleParams, modParams, false, "false").Trim());

            // These outputs are set before the try block, so a run that throws or finds nothing
            // still leaves success true, error empty and the result empty unless later calls
            // change them.
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);
            try
            {
                // Start result object (holds all findings)
                XElement xResult = new XElement("items");
                // Contexts of use whose IdRoot equals LEAF_REFERENCE_OID are left out of both
                // passes. ToList fixes the set once so both loops read the same list.
                var cous = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => cou.IdRoot != LEAF_REFERENCE_OID).ToList();

                // Example: a context of use flagged IsUpdate with PriorityNumber 3, whose cached
                // counterpart also has 3, yields "priority_number_same". If no cached counterpart
                // exists, nothing is reported.
                foreach (var cou in cous.Where(cou => cou.IsUpdate))
                {
                    var existingContextOfUse = _submissionCache.GetContextOfUse(cou.IdRoot);
                    if (existingContextOfUse != null && existingContextOfUse.PriorityNumber == cou.PriorityNumber)
                    {
                        // The owning unit is found by matching its Id against the cached context's
                        // SubmissionUnitIdFk. If no unit matches, the sequence number reported is
                        // the literal "unknown".
                        var submissionUnit = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.Id == existingContextOfUse.SubmissionUnitIdFk);

                        var sequenceNumber = submissionUnit?.SequenceNumber ?? "unknown";
                        // The target_id order here is priority|root|sequence, unlike the second
                        // pass, which puts the root first and appends the new priority.
                        xResult.Add(new XElement("item", new XAttribute("target_id", $"{cou.PriorityNumber}|{cou.IdRoot}|{sequenceNumber}"),
                            new XAttribute("error_code", "priority_number_same")));

                        var finding = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same_finding", cou.PriorityNumber, cou.IdRoot, sequenceNumber);
                        Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_same"), false, finding);
                    }
                }

                // Example: cached priority 2, current priority 5 and no update flag gives
                // target_id "root|2|seq|5" with "missing_priority_update_flag". Equal priorities
                // pass silently.
                foreach (var cou in cous.Where(cou => !cou.IsUpdate))
                {
                    var existingContextOfUse = _submissionCache.GetContextOfUse(cou.IdRoot);
                    if (existingContextOfUse != null && existingContextOfUse.PriorityNumber != cou.PriorityNumber)
                    {
                        var submissionUnit = _submissionCache.GetSubmissionUnits().FirstOrDefault(s => s.Id == existingContextOfUse.SubmissionUnitIdFk);
                        var sequenceNumber = submissionUnit?.SequenceNumber ?? "unknown";

                        xResult.Add(new XElement("item", new XAttribute("target_id", $"{cou.IdRoot}|{existingContextOfUse.PriorityNumber}|{sequenceNumber}|{cou.PriorityNumber}"),
                            new XAttribute("error_code", "missing_priority_update_flag")));
                        
                        var finding = I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag_finding", cou.IdRoot, existingContextOfUse.PriorityNumber, sequenceNumber, cou.PriorityNumber);
                        Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_missing_flag"), false, finding);
                    }
                }

                // Send result back to global variable
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The result is stored indirectly: the variable named by saveResultTo receives
                    // the name saveResultTo + "_", and that second variable holds the compact XML.
                    // For example, "res" holds "res_", and "res_" holds "<items>...</items>".
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                // The error text key is specific to this check. The success and error variables
                // are passed along so HandleError can update them.
                Extension.HandleError(rule, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_priority_number_changed_error"), ex);
            }
        }

        /// <summary>
        /// Compares four identifying values of the current submission unit with one cached unit.
        /// That is the first unit when compareWith is "initial", otherwise the last, and each
        /// differing value becomes a "change_in_lifecycle" item.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A79FA9DC-E920-48ED-B7B8-A418E8CD47DF}", Category = "RPS (eCTD 4.0)", Subject = "General", Check = "Check that values not change in lifecycle", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_COMPARE_WITH, LicKey = "eCTD")]
        public void CheckValuesNotChangeInLifecycle(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int modIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[modIndex].ActionParameters;
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ruleParams, modParams, false, "false").Trim());
            var compareWith = Extension.GetParamResolved(P_COMPARE_WITH, ruleParams, modParams).Trim();
            
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            // The match ignores case, so "Initial" or "INITIAL" also selects the first unit. Any
            // other value, including an empty one, selects the last.
            var compareWithOrigin = compareWith.Equals("initial", StringComparison.InvariantCultureIgnoreCase);
            
            try
            {
                // Start result object (holds all findings)
                XElement xResult = new XElement("items");
                var submissionUnits = _submissionCache.GetSubmissionUnits();
                // Which unit counts as first or last depends on the order in which
                // GetSubmissionUnits returns them.
                var submissionUnitToCompare = compareWithOrigin ? submissionUnits.FirstOrDefault() : submissionUnits.LastOrDefault();
                // With no cached units the method returns before any comparison, leaving success
                // true and the result variable empty, and no XML is published.
                if (submissionUnitToCompare == null)
                {
                    return;
                }

                // All four comparisons run and append their XML items before any finding is
                // reported. Each entry is null when the values match.
                var findings = new List<string>
                {
                    CompareAndReportValueDifference("submission.id.item@root", submissionUnitToCompare.SubmissionIdRoot, _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot, ref xResult),
                    CompareAndReportValueDifference("submission.id.item@extension", submissionUnitToCompare.SubmissionIdExtension, _submissionCache.CurrentSubmissionUnit.SubmissionIdExtension, ref xResult),
                    CompareAndReportValueDifference("submission.code@code", submissionUnitToCompare.SubmissionCode, _submissionCache.CurrentSubmissionUnit.SubmissionCode, ref xResult),
                    CompareAndReportValueDifference("application.code@codeSystem", submissionUnitToCompare.ApplicationCodeSystem, _submissionCache.CurrentSubmissionUnit.ApplicationCodeSystem, ref xResult)
                };

                // Null entries are skipped, so only differing values produce findings, all under
                // the same heading key.
                foreach (var finding in findings.Where(finding => finding != null))
                {
                    Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed"), false, finding);
                }

                // Send result back to global variable
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_error"), ex);
            }
        }

        /// <summary>
        /// Uses the string != operator, which is an ordinal, case-sensitive comparison. So "ABC"
        /// versus "abc" is a change, and so is null versus "". Example: name
        /// "submission.code@code", old "A", new "B" gives target_id "submission.code@code|A|B" and
        /// returns the wrapped finding text; equal values return null and add nothing.
        /// </summary>
        private static string CompareAndReportValueDifference(string name, string oldValue, string newValue, ref XElement xResult)
        {
            if (oldValue != newValue)
            {
                xResult.Add(new XElement("item", new XAttribute("target_id", $"{name}|{oldValue}|{newValue}"), 
                    new XAttribute("error_code", "change_in_lifecycle")));

                return I18N.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed_finding", name, oldValue, newValue);
            }

            return null;
        }

        /// <summary>
        /// For each context of use in the current unit, collects the identifiers it replaces, plus
        /// its own when it is suspended. It then checks whether each target is already obsolete:
        /// the referenced leaf was deleted or replaced, or the target context of use was suspended
        /// or replaced.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8C325323-D0E2-4044-9DD3-F7DED7D5AF31}", Category = "RPS (eCTD 4.0)", Subject = "General", Check = "Check for obsolete Context of Use replacements", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void CheckObsoleteContextOfUseReplacements(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int modIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[modIndex].ActionParameters;
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ruleParams, modParams, false, "false").Trim());

            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);
            try
            {
                // Start result object (holds all findings)
                XElement xResult = new XElement("items");
                // This pre-filters all cached contexts of use to those with an IdExtension or a
                // replacement carrying a ReplaceIdExtension. The leaf-based checks below narrow
                // this array further.
                var cous = _submissionCache.GetContextOfUses().Where(c => !string.IsNullOrEmpty(c.IdExtension)
                    || c.Replaces.Any(r => !string.IsNullOrEmpty(r.ReplaceIdExtension))).ToArray();
                var leafs = _submissionCache.GetLeafs();

                // Computed once per run. It decides whether targets with an extension go through
                // the leaf-based path.
                var isEctd3CheckNeeded = _submissionCache.CurrentSubmissionUnit.IsECtd3CheckNeeded();
                foreach (ContextOfUse cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Each replacement contributes one (extension, root) pair, and the loop below
                    // destructures these pairs.
                    var touples = cou.Replaces.Select(contextOfUseReplace => (contextOfUseReplace.ReplaceIdExtension, contextOfUseReplace.ReplaceIdRoot)).ToList();
                    // A suspended context of use is checked as its own target, so suspending
                    // something already obsolete is reported too. A null StatusCode counts as not
                    // suspended.
                    if (cou.StatusCode?.Equals(COU_STATUS_SUSPENDED) ?? false)
                    {
                        touples.Add((cou.IdExtension, cou.IdRoot));
                    }

                    foreach ((string idExtension, string idRoot) in touples)
                    {
                        // The leaf path runs only when the check is needed and the pair has an
                        // extension. In that path, a missing referenced leaf produces no finding
                        // and the root-based lookup in the else branch is not tried.
                        if (isEctd3CheckNeeded && !string.IsNullOrEmpty(idExtension))
                        {
                            if (IsReferencedLeafFound(idExtension, out var referencedLeaf))
                            {
                                // The deletion test comes first, against suspended contexts of use
                                // with an extension and leaves whose operation is "delete"
                                // (ignoring case). It passes true as its last argument and yields
                                // the unit and the other context identifier used in the message.
                                if (IsLeafAlreadyModified(referencedLeaf,
                                        cous.Where(c => !string.IsNullOrEmpty(c.IdExtension) && (c.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(),
                                        leafs.Where(l => l.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false).ToArray(), out var submissionUnit, out string cou2, true))
                                {
                                    xResult.Add(new XElement("item", new XAttribute("target_id", $"{idExtension}|{cou2}|{submissionUnit.GetApplicationIdentifier()}|{submissionUnit.SequenceNumber}"),
                                        new XAttribute("error_code", "related_leaf_is_deleted")));

                                    var finding = I18N.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement_finding", idExtension, cou2, submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber);
                                    Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_obsolete_deleted_leaf_replacement"), false, finding);
                                }
                                else if(IsLeafAlreadyModified(referencedLeaf,
                                        cous.Where(c => c.Replaces.Any(replace => !string.IsNullOrEmpty(replace.ReplaceIdExtension))).ToArray(),
                                        leafs.Where(l => (l.Operation?.Equals("replace", StringComparison.InvariantCultureIgnoreCase) ?? false) 
                                                         || (l.Operation?.Equals("append", StringComparison.InvariantCultureIgnoreCase) ?? false)).ToArray(), out submissionUnit, out cou2, false))
                                {
                                    xResult.Add(new XElement("item", new XAttribute("target_id", $"{idExtension}|{cou2}|{submissionUnit.GetApplicationIdentifier()}|{submissionUnit.SequenceNumber}"),
                                        new XAttribute("error_code", "related_leaf_already_replaced")));

                                    var finding = I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement_finding", idExtension, cou2, submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber);
                                    Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_leaf_replacement"), false, finding);
                                }
                            }
                        }
                        else
                        {
                            // The root path looks up the cached context of use for this root. An
                            // unknown root produces nothing.
                            var contextOfUse = _submissionCache.GetContextOfUse(idRoot);
                            if (contextOfUse != null)
                            {
                                // Suspension takes precedence over replacement, and the status
                                // comparison here ignores case. The unit reported is the one
                                // owning the suspended context.
                                if (contextOfUse.StatusCode?.Equals(COU_STATUS_SUSPENDED, StringComparison.InvariantCultureIgnoreCase) ?? false)
                                {
                                    var submissionUnit = _submissionCache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk);

                                    xResult.Add(new XElement("item", new XAttribute("target_id", $"{idRoot}|{submissionUnit.GetApplicationIdentifier()}|{submissionUnit.SequenceNumber}"),
                                        new XAttribute("error_code", "related_cou_already_suspended")));

                                    var finding = I18N.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement_finding", idRoot, submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber);
                                    Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_obsolete_suspended_cou_replacement"), false, finding);
                                }
                                else
                                {
                                    // If the target is not suspended, this looks for a cached
                                    // context of use that replaces it. The finding names the
                                    // replacer's IdRoot and the unit that owns the replacer, not
                                    // the target.
                                    var replaceCou = _submissionCache.GetContextOfUseReplacement(contextOfUse.IdRoot);
                                    if (replaceCou != null)
                                    {
                                        var submissionUnit = _submissionCache.GetSubmissionUnit(replaceCou.SubmissionUnitIdFk);

                                        xResult.Add(new XElement("item", new XAttribute("target_id", $"{idRoot}|{replaceCou.IdRoot}|{submissionUnit.GetApplicationIdentifier()}|{submissionUnit.SequenceNumber}"),
                                            new XAttribute("error_code", "related_cou_already_replaced")));

                                        var finding = I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement_finding", idRoot, replaceCou.IdRoot, submissionUnit.GetApplicationIdentifier(), submissionUnit.SequenceNumber);
                                        Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_obsolete_replaced_cou_replacement"), false, finding);
                                    }
                                }
                            }
                        }
                    }
                }

                // Send result back to global variable
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_obsolete_cou_replacement_error"), ex);
            }
        }

        /// <summary>
        /// Flags replacements that target a context of use defined in the current submission unit
        /// itself, reporting the replaced root as both the XML target_id and the finding detail.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{03CA3994-C5BC-4F5B-BF2E-8C7E8770B2CD}", Category = "RPS (eCTD 4.0)", Subject = "General", Check = "Check if any replaced Context of Uses is defined in the same submission unit", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void CheckExistenceOfReplacedContextOfUses(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int modIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[modIndex].ActionParameters;
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ruleParams, modParams, false, "false").Trim());

            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);
            try
            {
                // Start result object (holds all findings)
                XElement xResult = new XElement("items");
                // Lists the roots of the current unit's contexts of use, excluding
                // LEAF_REFERENCE_OID. A replacement pointing at that root therefore never matches.
                var cousIdRoot = _submissionCache.CurrentSubmissionUnit.ContextOfUses.Where(cou => cou.IdRoot != LEAF_REFERENCE_OID).Select(cou => cou.IdRoot).ToArray();
                
                foreach (ContextOfUse contextOfUse in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var contextOfUseReplace in contextOfUse.Replaces)
                    {
                        // Contains scans the array once per replacement. A root replaced by two
                        // contexts of use yields two items, and a context that replaces its own
                        // root also matches.
                        if (cousIdRoot.Contains(contextOfUseReplace.ReplaceIdRoot))
                        {
                            xResult.Add(new XElement("item", new XAttribute("target_id", contextOfUseReplace.ReplaceIdRoot), new XAttribute("error_code", "replaced_cou_same_submission_unit")));

                            // The finding detail is the raw ReplaceIdRoot rather than a wrapped
                            // message, which differs from the other checks.
                            Extension.Finding(rule, modIndex, saveSuccessTo, reportError, I18N.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_same_submission_unit"), false, contextOfUseReplace.ReplaceIdRoot);
                        }
                    }
                }

                // Send result back to global variable
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", xResult.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_existence_of_replaced_cou_error"), ex);
            }
        }
    }
}
