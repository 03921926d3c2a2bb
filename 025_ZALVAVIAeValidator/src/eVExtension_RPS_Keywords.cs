/*
 * Runs four keyword checks on the current eCTD 4.0 submission unit, and each check is exported as
 * a workflow action through the MEF Export attribute and WorkflowExtensionExportAttribute. Every
 * check follows the same order: resolve its parameters from the rule's selected implementation,
 * clear the result and error variables, preset the success variable to "true", then walk each
 * context of use and its keywords. Each problem found is reported as a finding and also added as
 * an item element to an XML list that can be saved to a variable. Two checks read a
 * controlled-vocabulary XML file under the configured path and use
 * SelectContextOfUseKeywordElements to get the keyword entries declared for a context-of-use code.
 * All lookups go through the shared _cvMappingManager and _submissionCache fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ComponentModel.Composition;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static Common.Logging.LogManager;
using Common.Logging;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System.Data;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {        
        #region methods

        /// <summary>
        /// Flags each context-of-use keyword that cannot be resolved anywhere: not in the
        /// controlled-vocabulary lookup by code system and code, not among the submission unit's
        /// active keyword definitions, and not returned by the submission cache.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{D5E15EC8-7673-49F0-A244-B67C24FEAE6F}"
            , Category = "RPS (eCTD 4.0)"
            , Subject = "General"
            , Check = "Validate Keyword Codes"
            , Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR
            , LicKey = "eCTD"
        )]
        public void ValidateKeywordCodes(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Picks which of the rule's implementations supplies the parameters; every later
            // parameter read and every finding uses this same index.
            int ndx = Extension.GetActionParamsIndex(rule, modParams);

            var actionParameters = rule.Implementations[ndx].ActionParameters;
            string varSaveOkTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams).Trim();
            string varSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParameters, modParams, "false"));

            // Collects one item element per failed keyword; it is serialized only if a result
            // variable name was given.
            var itemsNode = new XElement("items");
            // Outputs are reset before any check runs, so a run with no findings leaves the result
            // and error variables empty and success at "true".
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, string.Empty);
            }
            if (!string.IsNullOrEmpty(varSaveErrorTo))
            {
                Extension.SetVariable(varSaveErrorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(varSaveOkTo))
            {
                Extension.SetVariable(varSaveOkTo, "true");
            }

            try
            {
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    foreach (var keyword in cou.Keywords) {
                        // All three lookups must fail before a keyword is flagged. For example,
                        // code "X" in system "S" passes if the vocabulary knows S/X, or if an
                        // active submission-unit keyword has ValueCode "X" and ValueCodeSystem
                        // "S", or if the cache's GetKeyword finds S/X.
                        if(_cvMappingManager.CvLookup.GetByOidAndCode(keyword.CodeSystem, keyword.Code) == null 
                            && !_submissionCache.CurrentSubmissionUnit.Keywords.Any(kw => kw.StatusCode == COU_STATUS_ACTIVE
                                                               && kw.ValueCode == keyword.Code
                                                               && kw.ValueCodeSystem == keyword.CodeSystem)
                            && _submissionCache.GetKeyword(keyword.CodeSystem, keyword.Code) == null)
                        {
                            // target_id has the form code|codeSystem|contextOfUseIdRoot, so a
                            // keyword "X" in system "S" under root "R" gives "X|S|R".
                            itemsNode.Add(new XElement("item", 
                                new XAttribute("target_id", keyword.Code + "|" + keyword.CodeSystem + "|" + cou.IdRoot),
                                new XAttribute("error_code", "invalid_keyword_code")));
                            var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid_finding",keyword.Code, keyword.CodeSystem, cou.IdRoot);
                            Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_invalid"), false, new string[] {keywordMessage});
                        }
                    }
                }

                // Here the result is stored inside the try, so when an exception is thrown the
                // result variable keeps the empty value set above.
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The result variable receives the name of a second variable, and that second
                    // variable holds the XML; with saveResultTo "res", "res" becomes "res_" and
                    // "res_" holds the serialized items element.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", itemsNode.ToString(SaveOptions.DisableFormatting));
                }
            }
            catch (Exception e)
            {
                // Any exception during the scan is passed to HandleError together with the success
                // and error variable names.
                Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_code_error"), e);
            }
        }

        /// <summary>
        /// For each context of use, checks that its keywords are among those the vocabulary file
        /// lists for that context-of-use code. Keywords from a known vocabulary are matched by code
        /// system, and all other keywords are matched by code against the entries typed "custom".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{5D7BEC78-F7CC-4D3D-A1A0-BBE7804394D7}"
            , Category = "RPS (eCTD 4.0)"
            , Subject = "General"
            , Check = "Check allowed Keywords"
            , Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR
            , LicKey = "eCTD"
        )]
        public void CheckAllowedKeywords(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int ndx = Extension.GetActionParamsIndex(rule, modParams);

            var actionParameters = rule.Implementations[ndx].ActionParameters;
            string varSaveOkTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams).Trim();
            string varSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParameters, modParams, "false"));
            
            var itemsNode = new XElement("items");
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, string.Empty);
            }
            if (!string.IsNullOrEmpty(varSaveErrorTo))
            {
                Extension.SetVariable(varSaveErrorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(varSaveOkTo))
            {
                Extension.SetVariable(varSaveOkTo, "true");
            }

            try
            {
                // The base folder comes from the "r_config_path" workflow variable; if it is unset
                // the empty default makes Path.Combine produce a path relative to the working
                // directory.
                var baseFolder = Extension.GetVariable<string>("r_config_path", String.Empty);
                var cvKeywordsPath = Path.Combine(baseFolder, PATH_TO_CV_FOLDER, COU_CODES_WITH_KEYWORDS_XML);

                // A missing vocabulary file ends the check early through HandleError with no
                // exception; the return skips the result-saving block, so the result variable
                // stays empty.
                if (!File.Exists(cvKeywordsPath))
                {
                    Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_could_not_find", cvKeywordsPath), null);
                    return;
                }

                XDocument doc = XDocument.Load(cvKeywordsPath);

                //find Codes and keywords
                foreach (var cou in _submissionCache.CurrentSubmissionUnit.ContextOfUses)
                {
                    
                    // Keyword entries are split in two: entries typed "custom" contribute their
                    // code, and all others contribute their oid. A missing attribute adds null to
                    // the list rather than skipping the entry.
                    var keywordElements = SelectContextOfUseKeywordElements(doc, cou.Code);
                    var allowedCodes = new List<string>();
                    var customKeywords = new List<string>();
                    foreach (var keyword in keywordElements)
                    {
                        if (keyword.Attribute(COU_LEAF_XML_TYPE)?.Value == "custom")
                        {
                            customKeywords.Add(keyword.Attribute(P_CODE)?.Value);
                        }
                        else
                        {
                            allowedCodes.Add(keyword.Attribute("oid")?.Value);
                        }
                    }

                    foreach (var keyword in cou.Keywords)
                    {
                        // A code system known to the vocabulary lookup marks a standard keyword;
                        // only its code system, with any version removed, is compared against the
                        // allowed oids, so the keyword's own code is not checked here.
                        if (_cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) != null)
                        {
                            // One finding is raised per offending keyword, so two keywords from
                            // the same disallowed code system in one context of use give two
                            // items.
                            if (!allowedCodes.Contains(keyword.CodeSystemWithoutVersion()))
                            {
                                // The display name falls back to the raw code system when the
                                // lookup returns no entry.
                                var cvName = _cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem)?.ShortName ?? keyword.CodeSystem;
                                itemsNode.Add(new XElement("item", 
                                    new XAttribute("target_id", cvName + "|" + cou.IdRoot + "|" + cou.Code),
                                    new XAttribute("error_code", "keyword_not_allowed")));
                                var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding", cvName, cou.IdRoot, cou.Code);
                                Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid"), false, new string[] { keywordMessage });
                            }
                        }
                        else
                        {
                            // search for the keyword in current su or db
                            var k = GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                            // A keyword that cannot be resolved at all counts as not allowed, as
                            // does one whose resolved code is not among the custom codes for this
                            // context-of-use code.
                            if (k == null || !customKeywords.Contains(k.Code))
                            {
                                // If k is null, both lookup arguments are null and the description
                                // falls back to the keyword's code system.
                                var kwDescription = _cvMappingManager.CvLookup.GetByOidAndCode(k?.CodeSystem, k?.Code)?.Description ?? keyword.CodeSystem;
                                itemsNode.Add(new XElement("item", 
                                    new XAttribute("target_id", kwDescription + "|" + cou.IdRoot + "|" + cou.Code),
                                    new XAttribute("error_code", "keyword_not_allowed")));
                                var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding", kwDescription, cou.IdRoot, cou.Code);
                                Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_invalid"), false, new string[] { keywordMessage });
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // Unlike the early return for a missing file, an exception still reaches the
                // result-saving block below, so the items collected before the failure are saved.
                Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_allowed_error"), e);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", itemsNode.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// For each context of use, reports every keyword entry marked required="true" in the
        /// vocabulary file that the context of use does not supply. Custom entries are satisfied by
        /// a matching keyword code, and other entries by a keyword whose versionless code system
        /// equals the entry's oid.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{2C929836-0D4A-4F9C-93E2-66DB6A36CB78}"
            , Category = "RPS (eCTD 4.0)"
            , Subject = "General"
            , Check = "Check required Keywords"
            , Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR
            , LicKey = "eCTD"
        )]
        public void CheckRequiredKeywords(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int ndx = Extension.GetActionParamsIndex(rule, modParams);

            var actionParameters = rule.Implementations[ndx].ActionParameters;
            string varSaveOkTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams).Trim();
            string varSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParameters, modParams, "false"));

            // This list's root element is named "item", while the other checks use "items", and
            // that name is what gets serialized into the result.
            var itemsNode = new XElement("item");
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, string.Empty);
            }            
            if (!string.IsNullOrEmpty(varSaveErrorTo))
            {
                Extension.SetVariable(varSaveErrorTo, string.Empty);
            }
            if (!string.IsNullOrEmpty(varSaveOkTo))
            {
                Extension.SetVariable(varSaveOkTo, "true");
            }

            try
            {
                var baseFolder = Extension.GetVariable<string>("r_config_path", String.Empty);
                var cvKeywordsPath = Path.Combine(baseFolder, PATH_TO_CV_FOLDER, COU_CODES_WITH_KEYWORDS_XML);

                if (!File.Exists(cvKeywordsPath))
                {
                    Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_could_not_find", cvKeywordsPath), null);
                    return;
                }
                XDocument doc = XDocument.Load(cvKeywordsPath);
                // ResolveCoUKeywords splits each context of use's keywords into custom and
                // standard groups, which are matched against the two kinds of required entries
                // below.
                var cous = _submissionCache.CurrentSubmissionUnit.ContextOfUses;

                //find Codes and keywords
                foreach (var cou in cous)
                {
                    (var couKeywords, var ichKeywords) = ResolveCoUKeywords(cou.Keywords);

                    // Casting the attribute to string gives null when "required" is absent, so
                    // entries without it are never treated as required.
                    var requiredKeywordsElements = SelectContextOfUseKeywordElements(doc, cou.Code)
                        .Where(keyword => (string)keyword.Attribute("required") == "true");
                    foreach (var requiredKeyword in requiredKeywordsElements)
                    {
                        var requiredKeywordCode = requiredKeyword.Attribute(P_CODE)?.Value;
                        string criticalMsg;
                        string displayCvValue;

                        if (requiredKeyword.Attribute(COU_LEAF_XML_TYPE)?.Value == "custom")
                        {
                            // A required custom entry is satisfied by any keyword in the custom
                            // group with the same code; the code system is not compared.
                            if (couKeywords.Select(kw => kw.Code).Contains(requiredKeywordCode))
                                continue;

                            criticalMsg = "custom_required_keyword_not_found";
                            // The display value is the description of the first vocabulary entry
                            // with the same code in any code system, or else the raw required
                            // code.
                            displayCvValue = _cvMappingManager.CvLookup.GetAllEntries()?
                                .FirstOrDefault(e => e.Code.Equals(requiredKeywordCode))?.Description ?? requiredKeywordCode;
                           
                        }
                        else
                        {
                            var requiredKeywordOid = requiredKeyword.Attribute("oid")?.Value;
                            // A non-custom entry without an oid cannot be matched and is skipped
                            // without a finding.
                            if (string.IsNullOrEmpty(requiredKeywordOid)) continue;
                         
                            // The oid is compared with versionless code systems, so a keyword
                            // whose code system carries a version suffix still satisfies a
                            // required oid without one.
                            if (ichKeywords.Select(kw => kw.CodeSystemWithoutVersion()).Contains(requiredKeywordOid))
                                continue;

                            criticalMsg = "required_keyword_not_found";
                            // GetByOidStart may return several entries; the first one's ShortName
                            // is shown, otherwise the oid itself.
                            displayCvValue = _cvMappingManager.CvLookup.GetByOidStart(requiredKeywordOid)?.FirstOrDefault()?.ShortName ?? requiredKeywordOid;
                        }

                        // if we reach here no keywords exists that match ethier the required custom or ich keyword
                        if (!string.IsNullOrEmpty(criticalMsg))
                        {
                            // target_id here puts the context-of-use code before its IdRoot, the
                            // reverse of the order the allowed-keyword and provided-once checks
                            // use.
                            itemsNode.Add(new XElement("item", 
                                new XAttribute("target_id", displayCvValue + "|" + cou.Code + "|" + cou.IdRoot),
                                new XAttribute("error_code", criticalMsg)));
                           
                            var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing_finding", displayCvValue, cou.IdRoot, cou.Code);
                            // Missing required entries are reported one by one, so a context of
                            // use lacking three required keywords gives three findings.
                            Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_missing"), false, new string[] { keywordMessage});
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_required_error"), e);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", itemsNode.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Reports keywords that occur more than once in a single context of use: custom keywords
        /// are grouped by code and standard keywords by versionless code system.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(
            Id = "{0D3D24F9-5E74-4F48-9AD1-3699B3B6D6B4}"
            , Category = "RPS (eCTD 4.0)"
            , Subject = "General"
            , Check = "Check if provided Keywords exist only once"
            , Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR
            , LicKey = "eCTD"
        )]
        public void CheckKeywordsProvidedOnce(ZALVAVIA.Automator.IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int ndx = Extension.GetActionParamsIndex(rule, modParams);

            var actionParameters = rule.Implementations[ndx].ActionParameters;
            string varSaveOkTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParameters, modParams).Trim();
            string varSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParameters, modParams).Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParameters, modParams, "false"));

            var itemsNode = new XElement("items");
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, string.Empty);
            }
            if (!string.IsNullOrEmpty(varSaveErrorTo))
            {
                Extension.SetVariable(varSaveErrorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(varSaveOkTo))
            {
                Extension.SetVariable(varSaveOkTo, "true");
            }
        
            try
            {
                var cous = _submissionCache.CurrentSubmissionUnit.ContextOfUses;
                // Duplicates are counted only within one context of use; the same keyword in two
                // different contexts of use is not a finding.
                foreach (var cou in cous)
                {
                    (var couKeywords, var ichKeywords) = ResolveCoUKeywords(cou.Keywords);

                    // Each duplicated value yields exactly one finding, whatever its count; custom
                    // codes A, A, A, B give one finding for A and none for B.
                    var duplicatedCustomKeywords = couKeywords.GroupBy(kw => kw.Code).Where(kw => kw.Count() > 1).Select(kw => kw.First());
                    // Grouping by code system alone means two standard keywords with different
                    // codes from the same vocabulary count as duplicates, and so do two versions
                    // of one code system.
                    var duplicatedIchKeywords = ichKeywords.GroupBy(kw => kw.CodeSystemWithoutVersion()).Where(kw => kw.Count() > 1).Select(kw => kw.First());
                    foreach (var kw in duplicatedCustomKeywords)
                    {
                        // The description lookup falls back to the keyword's code when the
                        // vocabulary has no entry for it.
                        var kwDescription = _cvMappingManager.CvLookup.GetByOidAndCode(kw.CodeSystem, kw.Code)?.Description ?? kw.Code;
                        itemsNode.Add(new XElement("item",
                            new XAttribute("target_id", kwDescription + "|" + cou.IdRoot + "|" + cou.Code),
                            new XAttribute("error_code", "keyword_cou_duplicate")));
                        var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding", kwDescription, cou.IdRoot, cou.Code);
                        Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"), false, new string[] { keywordMessage });
                    }

                    foreach (var kw in duplicatedIchKeywords)
                    {
                        // Standard duplicates are labelled with the vocabulary's ShortName, or the
                        // raw code system when the lookup finds none.
                        var cvName = _cvMappingManager.CvLookup.GetByOid(kw.CodeSystem)?.ShortName ?? kw.CodeSystem;
                        itemsNode.Add(new XElement("item", 
                            new XAttribute("target_id", cvName + "|" + cou.IdRoot + "|" + cou.Code),
                            new XAttribute("error_code", "keyword_cou_duplicate")));       
                        var keywordMessage = I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding", cvName, cou.IdRoot, cou.Code);
                        Extension.Finding(rule, ndx, varSaveOkTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate"), false, new string[] { keywordMessage});
                    }
                }
            }
            catch (Exception e)
            {
                // As in the allowed check, an exception still lets the items gathered before it be
                // saved below.
                Extension.HandleError(rule, ndx, varSaveOkTo, varSaveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_keyword_context_of_use_provided_once_error"), e);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", itemsNode.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Returns the keyword elements declared for a context-of-use code under either the ich or
        /// us context-of-use vocabulary in the document. Items whose code child matches are found
        /// first, then their keywords/keyword grandchildren are flattened in document order. An
        /// unknown code gives an empty sequence, and an item listed in both vocabularies
        /// contributes its keywords twice.
        /// </summary>
        private static IEnumerable<XElement> SelectContextOfUseKeywordElements(XDocument doc, string couCode)
        {
            return doc.XPathSelectElements("//cv[shortname='ich-context-of-use' or shortname='us-context-of-use']/item")
                .Where(item => item.Elements("code").Any(code => code.Value == couCode))
                .Elements("keywords")
                .Elements("keyword");
        }

        #endregion methods

    }
}
