/*
 * Checks the files linked from an eCTD index XML against the folder and file-name patterns in a
 * naming file chosen by backbone key, and reports findings through the shared Extension helper.
 * Initialize must run before any check, because it creates Extension, which every other method
 * uses. Each of the three exported checks resolves its parameters and the index file, then calls
 * CheckNamingConventions with one CheckType. That method walks every leaf element, strips the link
 * to its core path, and validates it with CheckSingleHREFNaming or CheckSingleHREFExtension.
 * Results are collected in lists keyed by leaf ID and turned into findings after the walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using Globals = ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Shared constant keys: the i18n keys are passed to I18N.L10N for report text, and the element
    /// names are removed from node paths before naming items are looked up.
    /// </summary>
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_LEAF_ELEM_ERROR = "i18n_txt_rpt_leaf_elem_error";
        public const string I18N_TXT_RPT_LEAF_ELEM_ERROR2 = "i18n_txt_rpt_leaf_elem_error2";
        /// <summary>
        /// Also makes GetReusedFileContext add the title and full node path for leaves under this
        /// element.
        /// </summary>
        public const string TXT_ECTD_ELEM_NODE_EXTENSION = "node-extension";
        public const string TXT_ECTD_ELEM_STUDY = "study";
        public const string I18N_TXT_RPT_NAMING_COULD_NOT_LOAD_NAMING_FILE = "i18n_txt_rpt_naming_could_not_load_naming_file";
    }

    public class eVExtension_eCTD_Naming
    {
        [Import]
        private CompositionContainer _myCC;

        /// <summary>
        /// Set by composition before Initialize runs; Initialize hands the profile and runtime data
        /// to Extension.
        /// </summary>
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;
        /// <summary>
        /// Null until Initialize runs; every check method dereferences it.
        /// </summary>
        private Globals.Extension Extension;
        /// <summary>
        /// The values are distinct bits, but every test uses Equals, so only a single named value
        /// selects a branch.
        /// </summary>
        private enum CheckType { files = 0x01, extensions = 0x02, folders = 0x04, fullpath = 0x08, reuse = 0x10, foldersandfileswherenofilesareallowed = 0x20 }

        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "Naming";

        private const string P_XML_FILE = "xml_file";
        private const string P_BACKBONE_KEY = "backbone_key";
        private const string P_CHECK_TYPE = "check_type";

        /// <summary>
        /// The logger is created on first use, not when the type loads.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_Naming>);
        private static ILog Logger => LoggerLazy.Value;

        [Export("MethodExport"), WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "eCTD")]
        public void Initialize(string context = null)
        {
            // Must run before any check method; otherwise Extension is null and the first call to
            // it throws.
            Extension = new Globals.Extension(_profileData, _runtimeData);
        }

        //Check_eCTD_Naming
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{7B2D8369-32CC-405C-878B-866478AE9058}", Category = CATEGORY, Subject = SUBJECT, Check = "Files and Folders", Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + "," + P_CHECK_TYPE + ",ignore_dtd", LicKey = "eCTD")]
        public void Check_eCTD_Naming(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Picks which implementation of the rule supplies the action parameters used below.
            var iIndex = Extension.GetActionParamsIndex(rule, modParams);
            var actionParameters = rule.Implementations[iIndex].ActionParameters;

            // Get parameters
            string p_xmlFile = Extension.GetParamResolved(P_XML_FILE, actionParameters, modParams);
            string backboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, actionParameters, modParams);
            // Lower-cased because the Enum.TryParse overload used below is case-sensitive and the
            // enum names are lower case; for example "Folders" becomes "folders" and parses to
            // CheckType.folders.
            string checkType = Extension.GetParamResolved(P_CHECK_TYPE, actionParameters, modParams).ToLower();
            bool ignoreDTD = Extension.GetParamResolved("ignore_dtd", actionParameters, modParams, default, "false").BoolFromString();
            // File location must be set to node configured in map-backbone
            p_xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, iIndex, p_xmlFile);
            // With no resolvable index file, the method returns without running any check.
            if (string.IsNullOrEmpty(p_xmlFile))
                return;
            // TryParse sets check to zero when it fails, so the fallback is set again; an unknown
            // value such as "xyz" runs the full-path check.
            CheckType check = CheckType.fullpath;
            if (!Enum.TryParse(checkType, out check))
            {
                check = CheckType.fullpath;
            }
            CheckNamingConventions(rule, iIndex, backboneKey, p_xmlFile, ignoreDTD, check);
        }

        //Check_eCTD_FileExtensions
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{CC85AE6F-A6D0-436C-8BA1-1CAF662297A1}", Category = CATEGORY, Subject = SUBJECT, Check = "File extensions", Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + ",ignore_dtd", LicKey = "eCTD")]
        public void Check_eCTD_FileExtensions(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var iIndex = Extension.GetActionParamsIndex(rule, modParams);
            var actionParameters = rule.Implementations[iIndex].ActionParameters;

            // Get parameters
            string p_xmlFile = Extension.GetParamResolved(P_XML_FILE, actionParameters, modParams);
            string backboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, actionParameters, modParams);
            bool ignoreDTD = Extension.GetParamResolved("ignore_dtd", actionParameters, modParams, default, "false").BoolFromString();
            // File location must be set to node configured in map-backbone
            p_xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, iIndex, p_xmlFile);
            if (string.IsNullOrEmpty(p_xmlFile))
                return;
            // Always runs the extension-only check, whatever the profile says.
            CheckNamingConventions(rule, iIndex, backboneKey, p_xmlFile, ignoreDTD, CheckType.extensions);
        }

        ////Check_eCTD_FileReuse
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{790B1301-DE63-456C-835C-919DFB722B32}", Category = CATEGORY, Subject = SUBJECT, Check = "File reuse", Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + ",include_cross_application_links,ignore_dtd", LicKey = "eCTD")]
        public void Check_eCTD_FileReuse(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var iIndex = Extension.GetActionParamsIndex(rule, modParams);
            var actionParameters = rule.Implementations[iIndex].ActionParameters;

            // Get parameters
            string p_xmlFile = Extension.GetParamResolved(P_XML_FILE, actionParameters, modParams);
            string backboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, actionParameters, modParams);

            // Defaults to false; only the reuse check reads this flag.
            bool includeCrossApplication = Extension.GetParamResolved("include_cross_application_links", actionParameters, modParams, default, "false").BoolFromString();
            bool ignoreDTD = Extension.GetParamResolved("ignore_dtd", actionParameters, modParams, default, "false").BoolFromString();
            // File location must be set to node configured in map-backbone
            p_xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, iIndex, p_xmlFile);
            if (string.IsNullOrEmpty(p_xmlFile))
                return;
            CheckNamingConventions(rule, iIndex, backboneKey, p_xmlFile, ignoreDTD, CheckType.reuse, includeCrossApplication);
        }

        /// <summary>
        /// Loads the naming file and the index, checks every leaf link against the naming items for
        /// its element, and records each result under the leaf's ID. Afterwards it reports invalid
        /// names for every check type except reuse, and reused or duplicate links only for reuse. A
        /// failure to load either XML document produces a single finding and stops the check.
        /// </summary>
        private void CheckNamingConventions(IWorkflowActivity rule, int implementationIndex, string backboneKey, string indexFile, bool ignoreDTD, CheckType checkType, bool includeCrossApplication = false)
        {
            string strHREF = "";
            XmlDocument xmlDocNaming;

            // Elementliste
            SortedList correctFileList = new SortedList();
            SortedList incorrectFileList = new SortedList();
            SortedList incorrectMessageList = new SortedList();
            SortedList reusedLinksList = new SortedList();
            SortedList reusedFileList = new SortedList();

            string appPath = Extension.GetVariable<string>("r_app_path");
            // Defaults to "0000" when the variable is missing; it is compared with each link's
            // sequence to exclude later sequences.
            string appSequence = Extension.GetVariable<string>("r_app_sequence", "0000");

            try
            {
                // A load failure is only logged; the null check below turns it into a finding.
                xmlDocNaming = Extension.LoadValidatorNamingFile(backboneKey);
            }
            catch (Exception e)
            {
                Logger.Error(x => x("Could not load naming file from {0} and {1}", Config.ConfigPath, backboneKey), e);
                xmlDocNaming = null;
            }
            // XML-Dokument mit Namenskonventionen zur Elementliste laden
            if (xmlDocNaming == null)
            {
                // Names the configured naming file in the finding, or "?" when the backbone key
                // has no definition.
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_naming_could_not_load_naming_file"), true, _profileData.BackboneDefinitions.ContainsKey(backboneKey) ? _profileData.BackboneDefinitions[backboneKey].NamingFile : "?");
                return;
            }

            // XML-Dokument mit verlinkten Dokumenten laden
            var xmlDocHREF = Extension.GetXmlDocument(indexFile, !ignoreDTD, rule);
            var nsmgr = Extension.GetXmlNameSpaceManager(indexFile, !ignoreDTD);

            if ((nsmgr == null) || (xmlDocHREF == null))
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), false, indexFile);
                return;
            }

            // Every leaf in the namespace bound to the xxx prefix is checked, however deep it sits
            // in the index.
            XmlNodeList nodeList = xmlDocHREF.SelectNodes("//xxx:leaf", nsmgr);

            // Für jeden Element-Verweis prüfen
            int nodeListCount = nodeList.Count;
            int reportSteps = 0;
            int progressStep = 0;
            foreach (XmlNode n in nodeList)
            {
                // Progress is reported only for indexes with more than 100 leaves, once every 31
                // leaves: the counter reaches 31, reports and resets. With 250 leaves, reports
                // fall at 31, 62, and so on up to 248.
                if (nodeListCount > 100)
                {
                    reportSteps++;
                    progressStep++;
                    if (reportSteps > 30)
                    {
                        // Report every x checked links
                        rule.ReportProgress(progressStep + "/" + nodeListCount, progressStep, nodeListCount);
                        reportSteps = 0;
                    }
                }

                // Get xlink:href
                strHREF = XmlHelper.GetXmlValue(n, "@xlink:href", nsmgr, "");
                // A leaf without an href is skipped and appears in no list.
                if (string.IsNullOrEmpty(strHREF))
                {
                    // no href attribute in this leaf!
                    continue;
                }

                // True when the target resolves inside the current sequence and application and on
                // the same side of the m1 folder as the index.
                bool isInSameIndexFileScope = IsInSameIndexFileScope(strHREF, Path.GetFullPath(indexFile));
                // additionally check for cross application ref
                bool isInSameApplication = false;

                // The sequence is taken from the resolved target path and compared with
                // appSequence below.
                var seq = Extension.GetSequenceFromFilePath(Extension.BuildFullPath(Path.GetDirectoryName(indexFile), strHREF));
                try
                {
                    // The last argument is true only when the target lies outside the index scope.
                    isInSameApplication = Extension.IsFileInContextFolder(Extension.BuildFullPath(Path.GetDirectoryName(indexFile), strHREF), Extension.GetVariable<string>("r_app_path"), !isInSameIndexFileScope);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in CheckNamingConventions, checking isInSameApplication 1", ex);
                }
                try
                {
                    // Each step narrows the result: a target in a later sequence (for example
                    // "0003" when appSequence is "0002"), a rooted href, or an href that cannot be
                    // resolved clears it. If a step throws, the remaining steps are skipped and
                    // the last value assigned stays.
                    isInSameApplication = isInSameApplication && !(seq.CompareTo(appSequence) > 0);
                    isInSameApplication = isInSameApplication && !Path.IsPathRooted(strHREF.Replace("/", "\\"));
                    isInSameApplication = isInSameApplication && !string.IsNullOrEmpty(Extension.BuildFullPath(Path.GetDirectoryName(indexFile), strHREF, true));
                }
                catch (Exception ex)
                {
                    Logger.Error("Error in CheckNamingConventions, checking isInSameApplication 2", ex);
                }

                // The raw href is kept for reuse reports; naming checks use only the core part,
                // which has no leading ../ or sequence folder.
                var href = strHREF;
                strHREF = GetCorePartHREF(strHREF);
                // An href that reduces to an empty core part is not checked or recorded.
                if (strHREF.Length > 0)
                {
                    //Check naming conventions
                    var bIsCorrectFileName = false;
                    // In naming mode, a link outside the index scope always counts as correct, so
                    // only files within this index's scope can fail a naming check.
                    if (checkType.Equals(CheckType.extensions))
                        bIsCorrectFileName = CheckSingleHREFExtension(strHREF, n, xmlDocNaming);
                    else
                        bIsCorrectFileName = CheckSingleHREFNaming(strHREF, n, nsmgr, xmlDocNaming, _profileData.BackboneDefinitions[backboneKey].IsStrictNaming, checkType) || !isInSameIndexFileScope;

                    // keep reused files for reporting
                    if (!isInSameIndexFileScope && (isInSameApplication || includeCrossApplication) && !n.ParentNode.Name.Equals("m1-administrative-information-and-prescribing-information"))
                    {

                        // Reached for links that leave the index scope and stay in the
                        // application, or for any such link when cross-application links are
                        // included; leaves under the m1 administrative element are excluded. The
                        // ID lookup runs twice, so a leaf without an ID gets two different GUIDs
                        // for key and text.
                        try { reusedLinksList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), href + " <=== [" + XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?") + "] " + GetReusedFileContext(n, nsmgr)); } catch { }
                    }

                    // Duplicates are tracked only for in-scope links and only when file names are
                    // checked, not extensions.
                    if (isInSameIndexFileScope && (!checkType.Equals(CheckType.extensions)))
                    {
                        // save for duplicates check
                        if (reusedFileList.ContainsValue(href))
                        { try { reusedLinksList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), href + " <=== [" + XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?") + "] " + GetReusedFileContext(n, nsmgr)); } catch { } 
                            // The href was already linked by an earlier leaf, so that leaf is
                            // found by its stored ID and recorded too, giving both sides of the
                            // duplicate.
                            string resultMessage = "";
                            // If the earlier leaf was stored under a GUID fallback key, this query
                            // finds nothing and the else branch records the link with "???" in
                            // place of an ID.
                            XmlNode t = xmlDocHREF.SelectSingleNode(string.Format("//xxx:leaf[@ID='{0}']", (string)reusedFileList.GetKey(reusedFileList.IndexOfValue(href))), nsmgr);
                            if (t != null)
                            {
                                try { resultMessage = GetReusedFileContext(t, nsmgr); } catch { }
                                try { reusedLinksList.Add(XmlHelper.GetXmlValue(t, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), href + " <=== [" + XmlHelper.GetXmlValue(t, "@ID", nsmgr, Guid.NewGuid().ToString() + "?") + "] " + resultMessage); } catch { }
                            }
                            else
                            {
                                reusedLinksList.Add(Guid.NewGuid().ToString() + "?", href + " <=== [???]" + resultMessage);
                            }
                        }
                        // Records this leaf's href; a repeated ID throws and is ignored, so the
                        // first href for an ID is kept.
                        try { reusedFileList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), href); } catch { }
                    }

                    //Save for Report
                    if (!bIsCorrectFileName)
                    {
                        // Stored under the same key as the message below; the report loop uses the
                        // key to find the message.
                        try { incorrectFileList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), strHREF); } catch { }

                        try
                        {
                            if (checkType.Equals(CheckType.extensions))
                            {
                                // The extension check uses the second error text, and naming
                                // checks use the first; both end with the core href.
                                incorrectMessageList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), GetReusedFileContext(n, nsmgr) + " " + I18N.L10N(LocalDef.I18N_TXT_RPT_LEAF_ELEM_ERROR2) + strHREF);
                            }
                            else
                            {
                                incorrectMessageList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), GetReusedFileContext(n, nsmgr) + " " + I18N.L10N(LocalDef.I18N_TXT_RPT_LEAF_ELEM_ERROR) + strHREF);
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // Correct core paths are kept so that a path found invalid under one
                        // element but valid under another is not reported.
                        try { correctFileList.Add(XmlHelper.GetXmlValue(n, "@ID", nsmgr, Guid.NewGuid().ToString() + "?"), strHREF); } catch { }
                    }
                }
            }

            //Report-Block
            foreach (string s in incorrectFileList.Keys)
            {
                // For naming checks, a core path that is also in the correct list is not reported,
                // even if another leaf linking it failed.
                if (correctFileList.ContainsValue(incorrectFileList[s]) && (!checkType.Equals(CheckType.extensions)))
                    continue;
                // True for every check type except reuse, so reuse runs never report naming
                // errors.
                if ((checkType.Equals(CheckType.files) || checkType.Equals(CheckType.extensions) || checkType.Equals(CheckType.folders) || checkType.Equals(CheckType.fullpath)) || checkType.Equals(CheckType.foldersandfileswherenofilesareallowed))
                {
                    // The index path is shown relative to the application folder.
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(appPath, ""), false, (string)incorrectMessageList[s]);
                }
            }

            // Report reused files
            if (reusedLinksList.Count > 0 && checkType.Equals(CheckType.reuse))
            {
                // Reuse findings are sorted by their text, which starts with the href, so links to
                // the same file are reported next to each other.
                List<string> reusedLinksListText = new List<string>();
                foreach (string s in reusedLinksList.Values)
                    reusedLinksListText.Add(s);
                reusedLinksListText.Sort();
                foreach (string s in reusedLinksListText)
                {
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(appPath, ""), false, s);
                }
            }
        }

        /// <summary>
        /// Returns the parent element's name; under node-extension it appends the parent's title
        /// child and the leaf's absolute node path, such as "node-extension (Title)  /path".
        /// </summary>
        private string GetReusedFileContext(XmlNode n, XmlNamespaceManager nsmgr)
        {
            return n.ParentNode.Name.Equals(LocalDef.TXT_ECTD_ELEM_NODE_EXTENSION) ? n.ParentNode.Name + " (" + XmlHelper.GetXmlValue(n, "../title", nsmgr, "?") + ")  " + XmlHelper.GetAbsoluteNodePath(n) : n.ParentNode.Name;
        }

        /// <summary>
        /// Removes each leading "../" and then the same number of following folder segments, so a
        /// link into another sequence is reduced to its path within that sequence. Example:
        /// "../0001/m1/eu/x.pdf" loses "../", then "0001/", giving "m1/eu/x.pdf". If no "/" is
        /// left, IndexOf returns -1 and Substring(0) leaves the string unchanged.
        /// </summary>
        private string GetCorePartHREF(string strHREF)
        {
            int i;
            int numOfPath = 0;
            while (strHREF.StartsWith("../"))
            {
                i = strHREF.IndexOf("/");
                strHREF = strHREF.Substring(i + 1);
                numOfPath++;
            }
            while (numOfPath > 0)
            {
                i = strHREF.IndexOf("/");
                strHREF = strHREF.Substring(i + 1);
                numOfPath--;
            }
            return strHREF;
        }

        /// <summary>
        /// Finds naming items whose element attribute equals the leaf's parent path with
        /// node-extension and study steps removed. The folder phase turns each item's path into a
        /// regex and tests the href's folder part; the first match decides. The file phase tests
        /// the file name against each item's file pattern. An element with no items fails the
        /// folder phase but passes the file phase.
        /// </summary>
        private bool CheckSingleHREFNaming(string strHREF, XmlNode n, XmlNamespaceManager nsmgr, XmlDocument xmlDocNaming, bool isStrictNamingMode, CheckType check)
        {
            string strXPATH;
            Regex regEx;
            Match match;
            string strPattern = "";
            int lastindex;

            //HREF-Anteil für Vergleich
            string strREF = XmlHelper.GetAbsoluteNodePath(n.ParentNode);
            strREF = strREF.Replace("/node-extension", "");
            strREF = strREF.Replace("/" + LocalDef.TXT_ECTD_ELEM_STUDY, "");

            //SequenceCheck-Flag
            bool isCorrectPath = false;
            string strBasePath = "";
            // The optional home attribute on the naming root is a prefix removed from each path
            // pattern, because hrefs are relative and do not contain it.
            XmlNode nBasePath = xmlDocNaming.DocumentElement.SelectSingleNode("@home");
            if (nBasePath != null)
            {
                strBasePath = nBasePath.InnerText;
            }

            //SequenceCheck
            if (check.Equals(CheckType.folders) || check.Equals(CheckType.fullpath) || check.Equals(CheckType.foldersandfileswherenofilesareallowed))
            {
                //Get all folder-items
                XmlNodeList namingSingleFolderNodeList = xmlDocNaming.DocumentElement.SelectNodes(string.Format("item[@element='{0}']/@path", strREF));

                // Items are tried in document order and the loop stops at the first pattern that
                // matches.
                foreach (XmlNode namingSingleFolderNode in namingSingleFolderNodeList)
                {
                    if (namingSingleFolderNode != null)
                    {
                        //Fetch NamingPath
                        strXPATH = namingSingleFolderNode.InnerText;

                        //Convert Notation
                        strXPATH = ResolveContainedXPath(n, nsmgr, strXPATH);
                        // Backslashes become slashes so patterns compare with hrefs that use
                        // forward slashes.
                        strXPATH = strXPATH.Replace('\\', '/');

                        //Add BasePath, replace Basepath with nothing, because inner http terget hasn't the basepath in it
                        if (strBasePath.Length > 0)
                        {
                            // Normalising inside the loop is harmless because it gives the same
                            // result every time.
                            strBasePath = strBasePath.Replace('\\', '/');
                            strXPATH = strXPATH.Replace(strBasePath, "");
                        }

                        //Convert Regex
                        string p_alphaNum = "(([a-z0-9]{1,}[a-z0-9-]{0,})|(-{1,}[a-z0-9]{1,}[a-z0-9-]{0,}))";
                        if (!strXPATH.EndsWith("/"))
                        {
                            if (strXPATH.Contains("/"))
                            {
                                //Only add last literal, because path can only end with literal and not with stars
                                strPattern = strXPATH;
                                if (isStrictNamingMode)
                                {
                                    if (strPattern.EndsWith("/**")) { strPattern = strPattern.Substring(0, strPattern.Length - 2) + "(([a-z0-9-]{1,}/)+|)"; }
                                    if (strPattern.EndsWith("/*")) { strPattern = strPattern.Substring(0, strPattern.Length - 1) + "([a-z0-9-]{1,}/|)"; }
                                    strPattern = strPattern.Replace("*-*", p_alphaNum + "-" + p_alphaNum);
                                    strPattern = strPattern.Replace("-*", "-" + p_alphaNum);
                                    strPattern = strPattern.Replace("/*/", "/" + p_alphaNum + "/");
                                    strPattern = strPattern.Replace("**", "[a-z0-9-/]{0,}").Replace("*", "[a-z0-9-]{0,}");
                                }
                                else
                                {
                                    strPattern = strPattern.Replace("*-*", p_alphaNum + "-" + p_alphaNum);
                                    strPattern = strPattern.Replace("-*", "-" + p_alphaNum);
                                    strPattern = strPattern.Replace("/*/", "/" + p_alphaNum + "/");
                                    strPattern = strPattern.Replace("**", "[a-z0-9-/]{0,}");
                                    // Outside strict mode a lone star may also match slashes, so
                                    // it can span several folders.
                                    strPattern = strPattern.Replace("*", "[a-z0-9-/]{0,}");
                                }
                            }
                            else
                            {
                                // A pattern with no slash accepts any non-empty lower-case folder
                                // path.
                                strPattern = "[a-z0-9-/]{1,}";
                            }
                            //if non strict mode ignore ending eg lot.pdf,  lot.png
                            regEx = new Regex("^" + strPattern + ((isStrictNamingMode) ? "$" : ""));
                        }
                        else
                        {
                            string strPattern2 = "";
                            if (isStrictNamingMode)
                            {
                                strPattern2 = strXPATH.Replace("*-*", p_alphaNum + "-" + p_alphaNum);
                                strPattern2 = strPattern2.Replace("-*", "-" + p_alphaNum);
                                strPattern2 = strPattern2.Replace("/*/", "/" + p_alphaNum + "/");
                                strPattern2 = strPattern2.Replace("**", "[a-z0-9-/]{0,}").Replace("*", "[a-z0-9-]{0,}");
                            }
                            else
                            {
                                strPattern2 = strXPATH.Replace("*-*", p_alphaNum + "-" + p_alphaNum);
                                strPattern2 = strPattern2.Replace("-*", "-" + p_alphaNum);
                                strPattern2 = strPattern2.Replace("/*/", "/" + p_alphaNum + "/");
                                strPattern2 = strPattern2.Replace("**", "[a-z0-9-/]{0,}");
                                strPattern2 = strPattern2.Replace("*", "[a-z0-9-/]{0,}");
                            }
                            regEx = new Regex("^" + strPattern2 + ((isStrictNamingMode) ? "$" : ""));
                        }

                        //Check
                        match = regEx.Match(strHREF.Substring(0, strHREF.LastIndexOf("/") + 1));

                        if (match.Success)
                        {
                            string namingFileName = "";
                            // A file attribute of "-" on the matching item means the folder may
                            // hold no files; this fails only in the
                            // foldersandfileswherenofilesareallowed mode. A missing file attribute
                            // leaves the name empty and the folder passes.
                            try { namingFileName = namingSingleFolderNode.SelectSingleNode("..").Attributes["file"].Value; } catch { }
                            if (!namingFileName.Equals("-") || !check.Equals(CheckType.foldersandfileswherenofilesareallowed))
                            {
                                isCorrectPath = true;
                            }
                            else
                            {
                                if (namingFileName.Equals("-") && check.Equals(CheckType.foldersandfileswherenofilesareallowed))
                                    isCorrectPath = false;
                            }
                            break;
                        }
                        else
                        {
                            // Each pattern that fails is logged at Info level.
                            Logger.Info(regEx.ToString());
                        }
                    }
                }

                //End of Check: isCorrectPath = False -> !isCorrectPath -> Not Equal
                if (!isCorrectPath) return false;
            }

            // The file phase runs only for files and fullpath; folders mode returns the folder
            // result at the end.
            if (check.Equals(CheckType.files) || check.Equals(CheckType.fullpath))
            {
                //Get all file-items
                XmlNodeList filesNodeList = xmlDocNaming.DocumentElement.SelectNodes(string.Format("item[@element='{0}']/@file", strREF));

                foreach (XmlNode filesNodeListItem in filesNodeList)
                {
                    if (filesNodeListItem != null)
                    {
                        if (filesNodeListItem.InnerText.Length > 0)
                        {
                            

                            //Fetch NamingPath
                            strXPATH = filesNodeListItem.InnerText;

                            //Convert Notation
                            strXPATH = ResolveContainedXPath(n, nsmgr, strXPATH);

                            //Convert Regex
                            if (strXPATH.Equals("*")) strXPATH = "[^?*:/|<>]{0,}";
                            // "*" accepts any name without the listed reserved characters, and "-"
                            // becomes "^$", which matches only an empty file name, that is, an
                            // href ending in "/". Other values are used as regexes without added
                            // anchors, so they match anywhere in the name unless the pattern has
                            // its own ^ and $.
                            if (strXPATH.Equals("-")) strXPATH = strXPATH.Replace("-", "^$");
                            regEx = new Regex(strXPATH);

                            //Check
                            lastindex = strHREF.LastIndexOf("/");
                            if (lastindex >= 0)
                            {
                                match = regEx.Match(strHREF.Substring(lastindex + 1));
                            }
                            else
                            {
                                match = regEx.Match(strHREF);
                            }
                        }
                        else
                        {
                            // "file" is empty => no file is allowed => always true!
                            return true;   
                        }

                        //End of Check: isCorrectPath = False -> !isCorrectPath -> Not Equal
                        if (match.Success)
                            return true;
                    }
                }
                //End of Check: isCorrectPath = False -> !isCorrectPath -> Not Equal
                return (filesNodeList == null) || (filesNodeList.Count == 0);
            }
            // Reached only in folders modes, which have already returned false unless a folder
            // pattern matched.
            return isCorrectPath;
        }

        // resolves {{ }} notation for file path 
        internal string ResolveContainedXPath(XmlNode nRef, XmlNamespaceManager nsmgr, string s)
        {
            string expression = "";
            string expressionMatch = "";
            int startIndex = -1;

            while (s.IndexOf("{{") >= 0)
            {
                startIndex = s.IndexOf("{{");
                try
                {
                    if (startIndex >= 0)
                    {
                        expressionMatch = s.Substring(startIndex, s.IndexOf("}}") - startIndex + 2);
                        expression = expressionMatch.Substring(2, expressionMatch.Length - 4);
                    }

                    // An empty "{{}}" is not replaced, so the loop stops and returns the partly
                    // resolved string.
                    if (!string.IsNullOrEmpty(expression))
                    {
                        s = s.Replace(expressionMatch, nRef.SelectSingleNode(expression, nsmgr).InnerText);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(x => x("ResolveContainedXPath: {0}", s), e);
                    break;
                }
            }
            return s;
        }

        /// <summary>
        /// Uses only the first naming item for the element. No item, an empty file pattern, "*" or
        /// "-" all pass; any other pattern is used as an unanchored regex on the file name after
        /// the last slash.
        /// </summary>
        private bool CheckSingleHREFExtension(string strHREF, XmlNode n, XmlDocument xmlDocNaming)
        {
            string strXPATH;
            Regex regEx;
            Match match;

            //HREF-Anteil für Vergleich
            string strREF = XmlHelper.GetAbsoluteNodePath(n.ParentNode);
            strREF = strREF.Replace("/" + LocalDef.TXT_ECTD_ELEM_NODE_EXTENSION, "");
            strREF = strREF.Replace("/" + LocalDef.TXT_ECTD_ELEM_STUDY, "");

            //Sequence check
            XmlNode fileNodeItem = xmlDocNaming.DocumentElement.SelectSingleNode(string.Format("item[@element='{0}']/@file", strREF));

            if (fileNodeItem != null)
            {
                if (fileNodeItem.InnerText.Length > 0)
                {
                    
                    strXPATH = fileNodeItem.InnerText;
                    if (strXPATH.Equals("*")) return true;
                    if (strXPATH.Equals("-")) return true;

                    int start = 0;
                    strXPATH = strXPATH.Substring(start);

                    regEx = new Regex(strXPATH);

                    //Check 
                    int lastindex = strHREF.LastIndexOf("/");
                    if (lastindex >= 0)
                    {
                        match = regEx.Match(strHREF.Substring(lastindex + 1));
                    }
                    else
                    {
                        match = regEx.Match(strHREF);
                    }

                    return match.Success;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves a relative href against the index folder and requires the result to start with
        /// both the sequence path and the application path, ignoring case. It then requires the
        /// target to be on the same side of an m1 folder as the index. Example: an index under
        /// "\m1\" linking to a file under "\m2\" is out of scope. Any exception returns
        /// returnTrueForInvalidPath, which is false at the only call.
        /// </summary>
        private bool IsInSameIndexFileScope(string strHREF, string strIndexFile, bool returnTrueForInvalidPath = false)
        {
            try
            {
                if (string.IsNullOrEmpty(strHREF))
                    return false;

                strHREF = strHREF.Replace("/", "\\");

                var indexDirPath = Path.GetDirectoryName(strIndexFile);

                //Check protocol
                var refFileFullPath = strHREF;
                // Rooted hrefs are compared as written; if building the full path throws, the raw
                // href is kept for the prefix tests.
                if (!Path.IsPathRooted(refFileFullPath))
                {
                    try
                    {
                        refFileFullPath = Extension.BuildFullPath(indexDirPath, strHREF);
                        refFileFullPath = Path.GetFullPath(refFileFullPath);
                    }
                    catch { }
                }

                refFileFullPath = refFileFullPath.Replace('/', '\\'); strIndexFile = strIndexFile.Replace('/', '\\');
                // Both prefixes are normalised to backslashes and compared case-insensitively.
                if (!refFileFullPath.StartsWith(Extension.GetVariable<string>("r_sequence_path_backslash").Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase)) return false;

                if (!refFileFullPath.StartsWith(Extension.GetVariable<string>("r_app_path").Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase)) return false;

                // same in m1
                if (strIndexFile.Contains("\\m1\\"))
                { return refFileFullPath.Contains("\\m1\\"); }

                // same outside m1
                return !refFileFullPath.Contains("\\m1\\");
            }
            catch (System.Exception e)
            {
                Logger.Error("Error checking file location", e);
                return returnTrueForInvalidPath;
            }
        }
    }
}
