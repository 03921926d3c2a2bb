/*
 * Checks every context of use in the current submission unit so that its updates, suspensions and
 * replacements point at something that exists and agree with what they replace, collecting the
 * problems as XML. Each context of use builds a "cou" element of "error" children, and only those
 * with errors are kept under the "items" root. A replacement is checked one of two ways: against a
 * legacy leaf when the unit needs the eCTD 3 check and the replace carries an IdExtension, or
 * otherwise against an earlier context of use found by IdRoot. The success flag starts true and is
 * cleared only when any error is recorded; an exception is passed to the workflow error handler
 * instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {
        /// <summary>
        /// Exported through MEF under the "MethodExport" contract; the Parameters string joins with
        /// commas the same parameter names that the body resolves below.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{AAA0EAA0-C905-40BF-81AB-942936303181}",
                        Category = "RPS (eCTD 4.0)", Subject = "General", Check = "Check if all Context of Use replacements are valid",
                        Parameters = P_CHECK_LEGACY_REFERENCES + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
                        LicKey = "eCTD")]
        public void CheckValidityOfContextOfUseReplacements(IWorkflowActivity rule, Dictionary<String, ActionParam> modParams)
        {
            // The index selects which implementation's ActionParameters are used, and modParams is
            // passed to every resolution next to them.
            int index = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<String, ActionParam> ActionParams = rule.Implementations[index].ActionParameters;
            // The default "false" means an absent parameter turns the legacy leaf checks off;
            // values are trimmed before parsing.
            bool checkLegacyReferences = Misc.BoolFromString(Extension.GetParamResolved(P_CHECK_LEGACY_REFERENCES, ActionParams, modParams, false, "false").Trim());
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ActionParams, modParams, false, string.Empty).Trim();
            string saveErrorsTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ActionParams, modParams, false, string.Empty).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ActionParams, modParams, false, string.Empty).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ActionParams, modParams, false, "false").Trim());

            // The outputs are set before the try block, so they hold defined values even when the
            // check throws; success starts true and only the final error test can set it to false.
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorsTo, string.Empty);
            Extension.SetVariable(saveResultTo, string.Empty);

            try
            {
                XElement couDetails = new XElement("items");
                // Computed once for the unit, this decides for every replace whether an
                // IdExtension is checked against leaves or ignored.
                bool isCheckNeeded = _submissionCache.CurrentSubmissionUnit.IsECtd3CheckNeeded();
                foreach (ContextOfUse cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    // Null IdRoot or Code become empty attributes because the XAttribute
                    // constructor rejects a null value.
                    XElement couDetail = new XElement("cou", new XAttribute("id", cou.IdRoot ?? ""), new XAttribute("section", cou.Code ?? ""));
                    // Without an IdExtension, an update or a suspension must name an earlier
                    // context of use by its IdRoot.
                    if (string.IsNullOrEmpty(cou.IdExtension))
                    {
                        if (cou.IsUpdate || cou.StatusCode?.Equals(COU_STATUS_SUSPENDED) == true)
                        {
                            // With no root there is nothing to look up, and continue skips this
                            // context of use entirely, including its Replaces loop and any errors
                            // already gathered for it.
                            if (cou.IdRoot == null)
                            {
                                continue;
                            }

                            var previousCou = _submissionCache.GetContextOfUse(cou.IdRoot, false);
                            // A null result means the referenced context of use is unknown; the
                            // error code tells an update apart from a suspension.
                            if (previousCou == null)
                            {
                                if (cou.IsUpdate)
                                {
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "cou_update_not_found")));
                                }
                                else
                                {
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "cou_suspend_not_found")));
                                }
                            }
                        }
                    }
                    else if (cou.StatusCode?.Equals(COU_STATUS_SUSPENDED) == true && !IsReferencedLeafFound(cou.IdExtension, out Leaf refererdLeaf))
                    {
                        // A suspended context of use with an IdExtension must point at an existing
                        // leaf; the missing id is written as the error's text.
                        couDetail.Add(new XElement("error", new XAttribute(P_CODE, "leaf_suspend_not_found"), cou.IdExtension));
                    }
                    // Each replace is checked on its own, and all of their errors are appended to
                    // the same "cou" element.
                    foreach (ContextOfUseReplace couReplace in cou.Replaces)
                    {
                        // When this condition holds but checkLegacyReferences is false, the
                        // replace is not checked at all, because the IdRoot branch below is its
                        // else and is not tried.
                        if (isCheckNeeded && !string.IsNullOrEmpty(couReplace.ReplaceIdExtension))
                        {
                            if (checkLegacyReferences)
                            {
                                if (!IsReferencedLeafFound(couReplace.ReplaceIdExtension, out Leaf leaf))
                                {
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "related_leaf_not_found"), couReplace.ReplaceIdExtension));
                                }
                                else if (cou.Code != leaf.Section)
                                {
                                    // A section mismatch is reported with the leaf id in "old" and
                                    // the leaf's section as text, and the keyword comparison is
                                    // skipped for that leaf.
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "related_leaf_code_mismatch"), new XAttribute("old", leaf.LeafId), leaf.Section));
                                }
                                else
                                {
                                    // Three containers are prepared up front and added only if
                                    // they receive keyword children, so empty error elements never
                                    // reach the result.
                                    XElement couDetailMissingKeywords = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_missing"), new XAttribute("old", leaf.LeafId));
                                    XElement couDetailMismatchedKeywordCodes = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_mismatch"), new XAttribute("old", leaf.LeafId));
                                    XElement couDetailMismatchedKeywordDisplayNames = new XElement("error", new XAttribute(P_CODE, "related_leaf_display_name_mismatch"), new XAttribute("old", leaf.LeafId));
                                    // Every keyword of the replaced leaf must match some keyword
                                    // of the new context of use; the first match found ends the
                                    // inner search.
                                    foreach (LeafKeyword leafKeyword in leaf.Keywords)
                                    {

                                        var isKeywordAssigned = false;
                                        foreach (ContextOfUseKeyword newCoUKeyword in cou.Keywords)
                                        {
                                            // A match can still be flagged: a type mismatch is
                                            // reported ahead of a code mismatch, and a match where
                                            // both agree adds nothing.
                                            if (IsLeafKeywordMatchingKeyword(leafKeyword, newCoUKeyword, out bool typeMatches, out bool isCodeEquals))
                                            {
                                                isKeywordAssigned = true;
                                                if (!typeMatches)
                                                {
                                                    couDetailMismatchedKeywordCodes.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword)), new XAttribute("old", GetDescriptionFromCode(leafKeyword.Type)), new XAttribute("new", GetDescriptionFromCode(newCoUKeyword.Code))));
                                                }
                                                else if (!isCodeEquals)
                                                {
                                                    // The new display name is looked up by code system
                                                    // and code, and is written as an empty string when
                                                    // no keyword is found.
                                                    couDetailMismatchedKeywordDisplayNames.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword)), new XAttribute("old", leafKeyword.Value), new XAttribute("new", GetKeywordFromCurrentSubmissionUnitOrDatabase(newCoUKeyword.CodeSystem, newCoUKeyword.Code)?.ValueDisplayNameValue ?? "")));
                                                }
                                                break;
                                            }
                                        }
                                        // A leaf keyword that matched none of the new keywords is
                                        // reported as missing by its type description.
                                        if (!isKeywordAssigned)
                                        {
                                            couDetailMissingKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetLeafKeywordTypeDescription(leafKeyword))));
                                        }
                                    }
                                    if (couDetailMissingKeywords.HasElements)
                                    {
                                        couDetail.Add(couDetailMissingKeywords);
                                    }
                                    if (couDetailMismatchedKeywordCodes.HasElements)
                                    {
                                        couDetail.Add(couDetailMismatchedKeywordCodes);
                                    }
                                    if (couDetailMismatchedKeywordDisplayNames.HasElements)
                                    {
                                        couDetail.Add(couDetailMismatchedKeywordDisplayNames);
                                    }

                                    // This runs the other way: keywords of the new context of use
                                    // that match no leaf keyword, using the same predicate with
                                    // its out values discarded.
                                    XElement couDetailUnexpectedKeywords = new XElement("error", new XAttribute(P_CODE, "related_leaf_keyword_unexpected"), new XAttribute("old", leaf.LeafId));
                                    foreach (ContextOfUseKeyword newCoUKeyword in cou.Keywords)
                                    {
                                        if (!leaf.Keywords.Any(leafKeyword => IsLeafKeywordMatchingKeyword(leafKeyword, newCoUKeyword, out bool _, out bool _)))
                                        {
                                            couDetailUnexpectedKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(newCoUKeyword, out bool _))));
                                        }
                                    }
                                    if (couDetailUnexpectedKeywords.HasElements)
                                    {
                                        couDetail.Add(couDetailUnexpectedKeywords);
                                    }
                                }
                            }
                        }
                        else if (couReplace.ReplaceIdRoot != null)
                        {
                            // The IdRoot branch looks up the replaced context of use in the
                            // submission cache; null means it is not found there.
                            var previousCou = _submissionCache.GetContextOfUse(couReplace.ReplaceIdRoot, false);
                            if (previousCou == null)
                            {
                                // A replaced context of use that is absent from the cache but
                                // present in the current unit, compared case-insensitively, raises
                                // no error and also gets no keyword comparison.
                                if (!_submissionCache.CurrentSubmissionUnit.ContextOfUses.Any(c => string.Equals(c.IdRoot, couReplace.ReplaceIdRoot, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "related_cou_not_found"), couReplace.ReplaceIdRoot));
                                }
                            }
                            else
                            {
                                if (cou.Code != previousCou.Code)
                                {
                                    // A changed code is reported with the old IdRoot in "old" and
                                    // the old code as text, but the keyword checks below still
                                    // run.
                                    couDetail.Add(new XElement("error", new XAttribute(P_CODE, "related_cou_code_mismatch"), new XAttribute("old", previousCou.IdRoot), previousCou.Code));
                                }
                                // Both keyword sets go through CheckIfSenderDefined before the
                                // filters that read IsPreDefined.
                                previousCou.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                                // An old keyword is kept only if it has a code system and its code
                                // resolves, through the CV lookup by OID and code when predefined
                                // and through the submission cache otherwise, so old keywords that
                                // do not resolve never produce "missing" errors.
                                var oldKeywords = previousCou.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem) && !(k.IsPreDefined ? _cvMappingManager.CvLookup.GetByOidAndCode(k.CodeSystem, k.Code) == null : _submissionCache.GetKeyword(k.CodeSystem, k.Code) == null)).ToList();

                                cou.Keywords.ToList().ForEach(k => k.CheckIfSenderDefined(_cvMappingManager.CvLookup));
                                // New keywords only need a code system here; those that cannot be
                                // found are removed in the loop below.
                                var newKeywords = cou.Keywords.Where(k => !string.IsNullOrEmpty(k.CodeSystem)).ToList();

                                XElement couDetailUnkownCodeSystems = new XElement("error", new XAttribute(P_CODE, "related_cou_missing_unknown_code_system"), new XAttribute("old", previousCou.IdRoot));
                                // New keywords without any code system are reported by their code
                                // in the unknown code system error.
                                foreach (var keyword in cou.Keywords.Where(k => string.IsNullOrEmpty(k.CodeSystem)))
                                {
                                    couDetailUnkownCodeSystems.Add(new XElement("keyword", new XAttribute(P_CODE, keyword.Code)));
                                }
                                // The loop enumerates the list as it stood when the loop began;
                                // reassigning newKeywords builds a new list rather than changing
                                // the one being enumerated.
                                foreach (var newKeyword in newKeywords.Where(k => !k.IsPreDefined))
                                {
                                    var keywordFromCurrentSubmissionUnitOrDatabase = GetKeywordFromCurrentSubmissionUnitOrDatabase(newKeyword.CodeSystem, newKeyword.Code);
                                    if (keywordFromCurrentSubmissionUnitOrDatabase == null)
                                    {
                                        couDetailUnkownCodeSystems.Add(new XElement("keyword", new XAttribute(P_CODE, newKeyword.Code)));
                                        // Every entry with the same code system and code is
                                        // dropped, so a keyword reported as unknown is not
                                        // reported again as unexpected or mismatched.
                                        newKeywords = newKeywords.Where(k => k.CodeSystem != newKeyword.CodeSystem || k.Code != newKeyword.Code).ToList();
                                    }
                                }
                                if (couDetailUnkownCodeSystems.HasElements)
                                {
                                    couDetail.Add(couDetailUnkownCodeSystems);
                                }


                                XElement couDetailMissingKeywords = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_missing"), new XAttribute("old", previousCou.IdRoot));
                                // Except returns the distinct old keywords that have no
                                // counterpart among the new ones under the given comparer; each
                                // one is reported as missing by its type short name.
                                foreach (var keyword in oldKeywords.Except(newKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                    couDetailMissingKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(keyword, out bool isSenderDefined))));
                                if (couDetailMissingKeywords.HasElements)
                                {
                                    couDetail.Add(couDetailMissingKeywords);
                                }

                                XElement couDetailUnexpectedKeywords = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_unexpected"), new XAttribute("old", previousCou.IdRoot));
                                // The same set difference taken the other way gives new keywords
                                // that have no old counterpart under the comparer.
                                foreach (var keyword in newKeywords.Except(oldKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                    couDetailUnexpectedKeywords.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(keyword, out bool isSenderDefined))));
                                if (couDetailUnexpectedKeywords.HasElements)
                                {
                                    couDetail.Add(couDetailUnexpectedKeywords);
                                }

                                XElement couDetailMismatchedKeywordCodes = new XElement("error", new XAttribute(P_CODE, "related_cou_keyword_mismatch"), new XAttribute("old", previousCou.IdRoot));
                                // Intersect returns elements of oldKeywords that have a
                                // counterpart in newKeywords under the comparer; Contains then
                                // uses default equality, so a keyword whose counterpart is not
                                // equal by default equality is reported as a code change, with the
                                // counterpart found by CodeSystemEquals giving the "new" code.
                                foreach (var replacedCouKeyword in oldKeywords.Intersect(newKeywords, new ContextOfUseKeywordCodeSystemEqualityComparer()))
                                {
                                    if (!newKeywords.Contains(replacedCouKeyword))
                                    {
                                        var keyword = newKeywords.FirstOrDefault(k => k.CodeSystemEquals(replacedCouKeyword));
                                        couDetailMismatchedKeywordCodes.Add(new XElement("keyword", new XAttribute(COU_LEAF_XML_TYPE, GetKeywordTypeShortName(replacedCouKeyword, out bool isSenderDefined)), new XAttribute("old", replacedCouKeyword.Code), new XAttribute("new", keyword.Code)));
                                    }
                                }
                                if (couDetailMismatchedKeywordCodes.HasElements)
                                {
                                    couDetail.Add(couDetailMismatchedKeywordCodes);
                                }

                            }
                        }
                    }
                    // A context of use with no recorded errors is left out of the result.
                    if (couDetail.HasElements)
                    {
                        couDetails.Add(couDetail);
                    }
                }
                // Any error at all sets the success output to false.
                if (couDetails.HasElements)
                {
                    Extension.SetVariable(saveSuccessTo, false);
                }
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The result variable holds the name of a second variable that carries the
                    // XML; for example, with saveResultTo "res", "res" holds "res_" and "res_"
                    // holds the unformatted items string, which is "<items />" when nothing
                    // failed.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", couDetails.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception e)
            {
                // Any exception from the checks is passed with the implementation index, the
                // output names, the report flag and the wrapped message key to the shared error
                // handler.
                Extension.HandleError(rule, index, saveSuccessTo, saveErrorsTo, reportError, I18N.AddWrapper("i18n_txt_rpt_validity_of_cou_replacement_error"), e);
            }
        }
    }
}
