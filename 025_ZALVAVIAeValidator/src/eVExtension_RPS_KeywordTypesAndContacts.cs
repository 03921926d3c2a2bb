/*
 * Exposes workflow actions that read RPS (eCTD 4.0) submission data, plus private helpers that
 * resolve keywords and build per-document XML. Each exported action follows the same sequence. It
 * resolves its parameters, clears the result and error variables and presets success to "true". It
 * then builds an XElement inside a try block, routing any failure through Extension.HandleError.
 * Finally it writes the XML into a variable whose name is stored in the result variable. Keyword
 * lookups check the controlled-vocabulary lookup (_cvMappingManager.CvLookup) first and fall back
 * to sender-defined keywords held in _submissionCache. The helpers from ResolveCoUKeywords down
 * share that same lookup order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_RPS
    {
        #region GetKeywordTypeAndDisplayText

        /// <summary>
        /// Resolves a code system OID, and optionally a code, to a keyword element with
        /// codeSystemType, codeType and displayName attributes. A code system known to the CV
        /// lookup yields its short name and entry description but leaves displayName empty. Any
        /// other code system is treated as sender-defined and resolved through the submission
        /// cache. If neither source gives a codeSystemType, the action reports an error and returns
        /// before writing the result.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{46EE5DFB-3C61-4ED4-9BAE-BDEFBCEAC5C9}", Category = "RPS (eCTD 4.0)",
            Subject = "General", Check = "Get Keyword Type and Display Text",
            Parameters =
                P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_CODE_SYSTEM + "," + P_CODE + "," +
                P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
        )]
        public void GetKeywordTypeAndDisplayText(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[actionParamsIndex].ActionParameters;

            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var codeSystem = Extension.GetParamResolved(P_CODE_SYSTEM, ruleParams, modParams).Trim();
            var code = Extension.GetParamResolved(P_CODE, ruleParams, modParams).Trim();
            var resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, ruleParams, modParams, "false"));
            var findings = new XElement("item");

            // Variables are reset before the work starts, so a failing run never leaves the
            // previous run's values behind.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                Extension.SetVariable(saveErrorTo, string.Empty);
            }
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                // Success is assumed up front and is presumably cleared by Extension.HandleError
                // when an error is reported.
                Extension.SetVariable(saveSuccessTo, "true");
            }

            try
            {
                var codeSystemType = "";
                var codeType = "";
                var displayName = "";
                var cv = _cvMappingManager.CvLookup.GetByOid(codeSystem);
                if (cv != null)
                {
                    codeSystemType = cv.ShortName;
                    if (!string.IsNullOrEmpty(code))
                    {
                        // When the OID is known but the code is not, codeType stays empty; the
                        // keyword is still emitted because codeSystemType is set.
                        codeType = _cvMappingManager.CvLookup.GetByOidAndCode(codeSystem, code)?.Description ?? "";
                    }
                }
                else
                {
                    Keyword keyword;
                    if (!string.IsNullOrEmpty(code))
                    {
                        keyword = GetKeywordFromCurrentSubmissionUnitOrDatabase(codeSystem, code);
                    }
                    else
                    {
                        // Without a code, this takes the first keyword of that code system found
                        // in the current submission unit, or else the first one the cache returns.
                        // It only proves the code system exists, so codeType and displayName stay
                        // empty.
                        keyword = _submissionCache.CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystem) 
                                  ?? _submissionCache.GetKeywords(codeSystem).FirstOrDefault();
                    }

                    if (keyword != null)
                    {
                        codeSystemType = keyword.CodeSystem;
                        if (!string.IsNullOrEmpty(code))
                        {
                            codeType = keyword.Code;
                            displayName = keyword.ValueDisplayNameValue;
                        }
                    }
                }
                    
                if (!string.IsNullOrEmpty(codeSystemType))
                {
                    findings.Add(new XElement("keyword", new XAttribute("codeSystemType", codeSystemType), new XAttribute("codeType", codeType), new XAttribute("displayName", displayName)));
                }
                else
                {
                    // This early return skips the result write at the end of the method, so the
                    // result variable keeps the empty value set above.
                    Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_resolve_keyword_fail", codeSystem, code));
                    return;
                }
            }
            catch (Exception exc)
            {
                // Unlike the unresolved case, an exception falls through to the result write,
                // which then stores an empty item element.
                Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_resolve_keyword_error"), exc);
            }

            if (!string.IsNullOrEmpty(resultVariable))
            {
                // The result variable receives the name of a second variable, formed by appending
                // "_", and the serialized XML is stored in that second variable. For example,
                // result "r" ends up holding "r_", and "r_" holds the item XML.
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", findings.ToString(SaveOptions.DisableFormatting));
            }
        }
        #endregion GetKeywordTypeAndDisplayText

        #region GetContactPartyDetails


        /// <summary>
        /// Collects the active contacts and emits one contact_party element per distinct contact,
        /// with its name, contact type, company and telecom entries. When the cache cannot supply
        /// contacts (InvalidOperationException), it reads them from submissionunit.xml under
        /// r_sequence_path. It also initializes a CV list from the "us" folder under r_config_path.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{0892114E-06FA-48C5-8B3B-5E3F8E080043}", Category = "RPS (eCTD 4.0)",
            Subject = "General", Check = "Get Contact Party Details",
            Parameters =
                P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
        )]
        public void GetContactPartyDetails(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[actionParamsIndex].ActionParameters;

            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, ruleParams, modParams, "false"));

            var findings = new XElement("root");

            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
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
                Contact[] contacts;
                CvFileList cvList;
                try
                {
                    contacts = _submissionCache.GetActiveContacts();
                    cvList = _cvMappingManager.CvLookup;
                }
                catch (InvalidOperationException)
                {
                    // There is no way how to figure out RPS for "application level" checks, therefore use the submissionunit.xml
                    var subUnit = new SubmissionUnit();
                    // The fallback needs r_sequence_path to point at a folder containing
                    // submissionunit.xml; otherwise a localized InvalidOperationException reaches
                    // the outer catch.
                    var subUnitPath = Path.Combine(Extension.GetVariable<string>("r_sequence_path"), "submissionunit.xml");
                    if (!File.Exists(subUnitPath))
                    {
                        throw new InvalidOperationException(I18N.L10N("i18n_txt_rpt_application_scope_not_set"));
                    }

                    contacts = subUnit.ReadContacts(subUnitPath);
                    cvList = _cvMappingManager.InitializeCvMappingXml(
                        new[]
                        {
                            Path.Combine(Extension.GetVariable<string>("r_config_path"), PATH_TO_CV_FOLDER, "us")
                        }, true, true, Extension.GetVariable("r_report_path", string.Empty));
                }

                var contactsDistinct = new List<Contact>();
                // Contacts are first grouped by their normalized person XML, compared
                // case-insensitively, and then by Code within each group; the first of each
                // subgroup is kept. Two contacts with identical person XML and codes A and A
                // collapse to one, while codes A and B stay as two entries.
                var filteredContacts = contacts.GroupBy(c => XmlUtility.Normalize(XDocument.Parse(c.ContactPersonXml ?? "<nothing />")).ToString(), StringComparer.InvariantCultureIgnoreCase);
                foreach (var filteredContact in filteredContacts)
                {
                    contactsDistinct.AddRange(filteredContact.GroupBy(c => c.Code).Select(c => c.First()));
                }
                foreach (var nContact in contactsDistinct)
                {

                    var xd = new XmlDocument();
                    // A contact without ContactPersonXml passed the grouping above as
                    // "<nothing />" and is skipped here. LoadXml throws on a malformed one, which
                    // aborts the whole loop into the outer catch. The contacts found so far stay
                    // in findings and are still written out.
                    if (string.IsNullOrEmpty(nContact.ContactPersonXml))
                    {
                        continue;
                    }
                    xd.LoadXml(nContact.ContactPersonXml);

                    var ns = new XmlNamespaceManager(xd.NameTable);
                    // The "any" prefix used in the XPath queries below depends on the namespaces
                    // registered here from the loaded document.
                    XmlHelper.SetNamespaces(ns, xd);

                    // Retrieve the public CV display name corresponding to the individual code
                    var contactType = cvList?.CvFiles
                        .Where(cv =>
                            cv.ShortName.Equals("us-submission-contact-type"))
                        .SelectMany(cv =>
                            cv.CvEntries)
                        .FirstOrDefault(entry =>
                            entry.Code.Equals(nContact.Code))
                        ?.Description ?? "";

                    // Get the organization name
                    var organizationName = "";
                    // A missing organization node makes SelectSingleNode return null, and the
                    // resulting exception is swallowed, so company stays empty.
                    try
                    {
                        organizationName =
                            xd.SelectSingleNode(
                                    "any:contactPerson/any:asAgent/any:representedOrganization/any:name" +
                                    "/any:part/@value", ns)
                                .InnerText;
                    }
                    catch { }

                    var titleNodes = xd.SelectNodes(
                        "any:contactPerson/any:name" +
                        "/any:part[@type='TITLE']/@value"
                        , ns);
                    //Enumerate the contact's titles
                    string title = "";
                    // Each name part is appended with a trailing space, and the parts are
                    // concatenated in title, given, family order.
                    foreach (XmlNode node in titleNodes)
                    {
                        title += node.InnerText + " ";
                    }

                    var givenNames = xd.SelectNodes(
                        "any:contactPerson/any:name" +
                        "/any:part[@type='GIV']/@value"
                        , ns);
                    //Enumerate the contact's given names
                    string given = "";
                    foreach (XmlNode node in givenNames)
                    {
                        given += node.InnerText + " ";
                    }

                    var lastNames = xd.SelectNodes(
                        "any:contactPerson/any:name" +
                        "/any:part[@type='FAM']/@value"
                        , ns);
                    //Enumerate the contact's last names
                    string last = "";
                    foreach (XmlNode node in lastNames)
                    {
                        last += node.InnerText + " ";
                    }

                    // Trim removes the final trailing space. Title "T", given "G" and family "F"
                    // become "T G F"; a contact with no name parts gets an empty contact_name.
                    var thisName = (title + given + last).Trim();


                    var contact = new XElement("contact_party", new XAttribute("contact_name", thisName), new XAttribute("contact_type", contactType),
                        new XAttribute("company", organizationName));


                    var telecoms = xd.SelectNodes(
                        "any:contactPerson/any:telecom" +
                        "/any:item", ns);
                    // Every telecom item produces one telecom element, even when all three of its
                    // attributes are missing.
                    foreach (XmlNode telecom in telecoms)
                    {
                        var value = "";
                        try
                        {
                            value = telecom.SelectSingleNode("@value").InnerText;
                        }
                        catch { }

                        var use = "";
                        try
                        {
                            // The raw use attribute is translated through _telecomUses. A missing
                            // attribute or an unmapped key throws, which is swallowed here and
                            // leaves use empty.
                            use = _telecomUses[telecom.SelectSingleNode("@use").InnerText];
                        }
                        catch { }

                        var capabilities = "";
                        try
                        {
                            capabilities = telecom.SelectSingleNode("@capabilities").InnerText;
                        }
                        catch { }

                        contact.Add(new XElement("telecom", new XAttribute("value", value), new XAttribute("use", use), new XAttribute("capabilities", capabilities)));
                    }


                    // Contacts are appended one by one, so if a later contact fails in the outer
                    // catch, the earlier ones still reach the result.
                    findings.Add(contact);


                }
            }
            catch (Exception exc)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_get_contact_party_details_error"), exc);
            }

            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", findings.ToString(SaveOptions.DisableFormatting));
            }
        }
        #endregion GetContactPartyDetails

        #region CheckUniqueSequenceNumber

        /// <summary>
        /// Asks the submission cache for a submission unit with the same sequence number. If one
        /// exists, it records a duplicate finding and adds an item whose target_id joins sequence,
        /// application identifier, application code, external code and path with "|". If none
        /// exists, the result holds an empty item element and success stays "true".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E907F109-DC97-4950-8510-1B05F42D2E53}", Category = "RPS (eCTD 4.0)",
            Subject = "General", Check = "Check uniqueness of Sequence Number",
            Parameters =
                P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = "eCTD"
        )]
        public void CheckUniqueSequenceNumber(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var actionParamsIndex = Extension.GetActionParamsIndex(rule, modParams);
            var ruleParams = rule.Implementations[actionParamsIndex].ActionParameters;

            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ruleParams, modParams).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ruleParams, modParams).Trim();
            var resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, ruleParams, modParams).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, ruleParams, modParams, "false"));

            var findings = new XElement("item");

            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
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
                var duplicate = _submissionCache.GetSameSequenceSubmissionUnit();
                if (duplicate != null)
                {
                    // Searches every CV entry for one whose code equals the unit's application
                    // code, so that the report can show its description as the external code.
                    var cvApplicationCodeEntry = _cvMappingManager.CvLookup.GetAllEntries()
                        .FirstOrDefault(entry =>
                            entry.Code.Equals(duplicate.ApplicationCode));

                    //Fall back to application code if nothing found
                    var externalApplicationCode = cvApplicationCodeEntry?.Description ?? duplicate.ApplicationCode;
                    findings.Add(new XElement("item", new XAttribute("target_id",
                            duplicate.SequenceNumber + "|" + duplicate.GetApplicationIdentifier() +
                            "|" + duplicate.ApplicationCode + "|" + externalApplicationCode + "|" + duplicate.Path),
                        new XAttribute("error_code", "duplicated_sequence_number_in_application")));
                    var finding = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate_finding",
                        duplicate.SequenceNumber, duplicate.GetApplicationIdentifier(), externalApplicationCode,
                        duplicate.Path);
                    // The duplicate is reported through Extension.Finding, not HandleError, so the
                    // error variable is not set for this case.
                    Extension.Finding(rule, actionParamsIndex, saveSuccessTo, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate"), false, finding);
                }
            }
            catch (Exception exc)
            {
                Extension.HandleError(rule, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_error"), exc);
            }

            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", findings.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Splits context-of-use keywords into two lists. Keywords whose code system is known to
        /// the CV lookup are kept as-is in the second list. All others are resolved to
        /// sender-defined Keyword records in the first list, and keywords that resolve to nothing
        /// are dropped from both.
        /// </summary>
        private Tuple<List<Keyword>, List<ContextOfUseKeyword>> ResolveCoUKeywords(
            IEnumerable<ContextOfUseKeyword> coUKeywords)
        {
            var senderDefinedKeywords = new List<Keyword>();
            var publicKeywords = new List<ContextOfUseKeyword>();
            foreach (var keyword in coUKeywords)
            {
                var cv = _cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem);
                if (cv != null)
                {
                    publicKeywords.Add(keyword);
                }
                else
                {
                    var senderDefinedKeyword = GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                    if (senderDefinedKeyword != null)
                    {
                        senderDefinedKeywords.Add(senderDefinedKeyword);
                    }
                }
            }

            return Tuple.Create(senderDefinedKeywords, publicKeywords);
        }

        /// <summary>
        /// Looks first in the current submission unit's keywords, matching both code system and
        /// code, and only queries the cache when that finds nothing. A null result means neither
        /// source knows the pair.
        /// </summary>
        private Keyword GetKeywordFromCurrentSubmissionUnitOrDatabase(string codeSystem, string code)
        {
            return _submissionCache.CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystem && kw.ValueCode == code) ??
                   _submissionCache.GetKeyword(codeSystem, code);
        }

        /// <summary>
        /// Returns the CV short name for public keywords. For custom ones, it returns the
        /// description of the resolved keyword's Code, falling back to the context-of-use code when
        /// the keyword cannot be resolved. keywordIsCustom tells the caller which of the two cases
        /// applied.
        /// </summary>
        private string GetKeywordTypeShortName(ContextOfUseKeyword couKeyword, out bool keywordIsCustom)
        {
            var shortName =
                _cvMappingManager.CvLookup.GetByOid(couKeyword.CodeSystem)?.ShortName;
            if (shortName == null)
            {
                // Custom keyword
                keywordIsCustom = true;
                var kw = GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code);
                return GetDescriptionFromCode(kw?.Code ?? couKeyword.Code);
            }

            keywordIsCustom = false;
            return shortName;
        }

        /// <summary>
        /// Public leaf keywords already carry their type name; sender-defined ones store a code
        /// that is translated through the CV entries.
        /// </summary>
        private string GetLeafKeywordTypeDescription(LeafKeyword leafKeyword)
        {
            if (!leafKeyword.IsSenderDefined())
                return leafKeyword.KeywordType;

            return GetDescriptionFromCode(leafKeyword.KeywordType);
        }

        /// <summary>
        /// CV entry codes are compared after replacing spaces with underscores. An entry with code
        /// "a b" therefore matches the argument "a_b", and the first match's description is
        /// returned. Without a match, the code itself is returned unchanged.
        /// </summary>
        private string GetDescriptionFromCode(string code)
        {
            return _cvMappingManager.CvLookup.GetAllEntries()
                       .FirstOrDefault(entry =>
                           entry.Code.Replace(" ", "_").Equals(code))?.Description ??
                   code;
        }

        /// <summary>
        /// Both out flags start true and are only lowered in specific branches. A sender-defined
        /// leaf never matches a public keyword, and in that case codeMatch stays true. For a
        /// matching custom keyword, the display name is compared with the leaf value and the
        /// resolved code, with underscores, is compared with the leaf KeywordType. A public leaf
        /// must match on the type short name, and codeMatch additionally requires a public keyword
        /// whose code equals the leaf Type.
        /// </summary>
        private bool IsLeafKeywordMatchingKeyword(LeafKeyword leafKeyword, ContextOfUseKeyword keyword,
            out bool codeMatch, out bool displayNameMatch)
        {
            displayNameMatch = true;
            codeMatch = true;
            var keywordTypeShortName = GetKeywordTypeShortName(keyword, out var keywordIsCustom);
            if (leafKeyword.IsSenderDefined())
            {
                if (!keywordIsCustom)
                {
                    displayNameMatch = false;
                    return false;
                }
                var kw = GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                displayNameMatch = kw?.ValueDisplayNameValue == leafKeyword.Value;
                return kw?.Code?.Replace(" ", "_") == leafKeyword.KeywordType;
            }
            codeMatch = !keywordIsCustom && keyword.Code == leafKeyword.Type;
            return keywordTypeShortName == leafKeyword.KeywordType;
        }

        /// <summary>
        /// An empty allow-list permits every file. Otherwise the extension is compared without its
        /// leading dot, so ".pdf" is checked as "pdf". A path with no extension, or a null path, is
        /// rejected.
        /// </summary>
        private static bool IsFileTypeAllowed(string path, ICollection<string> allowedFileTypes)
        {
            if (!allowedFileTypes.Any()) return true;

            var fileType = Path.GetExtension(path);
            if (string.IsNullOrEmpty(fileType)) return false;

            return allowedFileTypes.Contains(fileType.Remove(0, 1));
        }

        /// <summary>
        /// Locates what a context of use points at and the submission unit that owns it. When an
        /// eCTD 3 check is needed and an extension reference exists, a leaf is resolved. Otherwise,
        /// a document is fetched only when the caller passed none. A document supplied by the
        /// caller keeps the current submission unit. The method returns false only when the
        /// required lookup finds nothing.
        /// </summary>
        private bool GetDocumentOrLeaf(ContextOfUse contextOfUse, ref Document document, out Leaf leaf, out SubmissionUnit submissionUnit)
        {
            leaf = null;
            submissionUnit = _submissionCache.CurrentSubmissionUnit;
            if (submissionUnit.IsECtd3CheckNeeded() && !string.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
            {
                if (!IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out leaf))
                {
                    return false;
                }
                submissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);
            }
            else if(document == null)
            {
                document = _submissionCache.GetDocument(contextOfUse.DocumentReferenceIdRoot);
                if (document == null)
                {
                    return false;
                }
                submissionUnit = _submissionCache.GetSubmissionUnit(document.SubmissionUnitIdFk);
            }

            return true;
        }

        /// <summary>
        /// Builds one document element for a document or a leaf, returning null when neither is
        /// given or when the file type is filtered out. When both are given, the document takes
        /// precedence for the id, file and keywords.
        /// </summary>
        private static XElement CreateStudyElement(string documentBasePath, Document document, string sequence,
            ContextOfUse contextOfUse, Leaf leaf, Keyword studyKeyword, bool addCouId, ICollection<string> allowedFileTypes)
        {
            if (document == null && leaf == null)
            {
                return null;
            }

            var relativeFilePath = document?.DocumentTextReferenceValue ?? leaf?.DocumentPath;
            if(!IsFileTypeAllowed(relativeFilePath, allowedFileTypes)) return null;

            XElement keywords_el;
            string id;
            string file;
            string type;
            if (document != null)
            {
                keywords_el = GetKeywords(contextOfUse.Keywords, studyKeyword, out type);
                id = document.IdRoot;
                file = document.DocumentTextReferenceValue;
            }
            else
            {
                // For a leaf, the context-of-use keywords are preferred, and the leaf's own
                // keywords are used only when no context of use is given.
                keywords_el = contextOfUse == null ? GetKeywords(leaf.Keywords, studyKeyword, out type) : GetKeywords(contextOfUse.Keywords, studyKeyword, out type);
                id = leaf.LeafId;
                file = leaf.DocumentPath;
            }

            var path = (string.IsNullOrEmpty(file))
                ? string.Empty
                : Path.GetFullPath(Path.Combine(documentBasePath, file));
            // Paths longer than 256 characters get the long-path prefix from AddLongPathPrefix; an
            // empty file name yields an empty path without combining.
            if (path.Length > 256)
            {
                path = path.AddLongPathPrefix();
            }

            // LINQ to XML ignores null content, so cou_id is emitted only when addCouId is set and
            // a context of use exists.
            var finding = new XElement("document", new XElement("id", id),
                (addCouId && contextOfUse != null) ? new XElement("cou_id", contextOfUse.IdRoot) : null,
                new XElement("path", path), new XElement("filename", Path.GetFileName(file)),
                new XElement("sequence", sequence), new XElement(COU_LEAF_XML_TYPE, type), keywords_el);
            return finding;
        }

        /// <summary>
        /// Separates keywords into three kinds. Those under the fixed code-system prefix set the
        /// document type, and the last one wins. The one equal to the study keyword by code and
        /// code system is left out. All others become keyword elements with code and codeSystem.
        /// The study keyword must be non-null whenever a keyword falls past the first test.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<ContextOfUseKeyword> keywords, Keyword studyKeyword, out string documentType)
        {
            var keywords_el = new XElement("keywords");
            documentType = null;
            foreach (var kw in keywords)
            {
                if (kw.CodeSystem.StartsWith("2.16.840.1.113883.3.989.2.2.1.3"))
                {
                    documentType = kw.Code;
                }
                else if (kw.Code == studyKeyword.ValueCode && kw.CodeSystem == studyKeyword.ValueCodeSystem)
                {
                    // no study keyword no reference to study file
                }
                else
                    keywords_el.Add(new XElement("keyword", new XElement(P_CODE, kw.Code),
                        new XElement("codeSystem", kw.CodeSystem)));
            }

            return keywords_el;
        }

        /// <summary>
        /// Leaf counterpart of the method above. A Type beginning "ich_document_type_" sets the
        /// document type, and a value equal to the study's display name is left out. Other keywords
        /// are written with their KeywordType as the code when sender-defined, or their Type
        /// otherwise, together with the display name.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<LeafKeyword> keywords, Keyword studyKeyword, out string documentType)
        {
            var keywords_el = new XElement("keywords");
            documentType = null;
            foreach (var kw in keywords)
            {
                if (kw.Type?.StartsWith("ich_document_type_") == true)
                {
                    documentType = kw.Type;
                }
                else if (kw.Value == studyKeyword.ValueDisplayNameValue)
                {
                    // no study keyword no reference to study file
                }
                else
                    keywords_el.Add(new XElement("keyword", new XElement(P_CODE, kw.IsSenderDefined()
                            ? kw.KeywordType
                            : kw.Type),
                        new XElement("displayName", kw.Value)));
            }

            return keywords_el;
        }

        #endregion CheckUniqueSequenceNumber

    }
}
