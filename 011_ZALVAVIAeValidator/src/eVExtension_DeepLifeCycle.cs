/*
 * Runs deep life cycle checks for a submission sequence by replaying the leaf operations found in
 * the index XML files of earlier sequences. Initialize resets a per-instance cache and helper.
 * CheckLifeCycle then resolves its parameters, loads the current index file, and stops early when
 * no leaf replaces, deletes or appends. Otherwise BuildHistoryTablesLCM walks the sequence folders
 * from the initial sequence to the previous one. For each folder, UpdateHistoryTable groups leaves
 * into HistoryTableLCM chains, keyed by the "sequence#ID" of the leaf that started each chain. One
 * chosen pattern check then scans these chains through the Find helpers and reports findings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Common.Logging;
using ZALVAVIA.Automator;
using System.Text.RegularExpressions;
using ZALVAVIA.Automator.Globals;

#pragma warning disable 618
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// eValidator Extension for the Deep Life Cycle Checks
    /// </summary>
    public class eVExtension_DeepLifeCycle
    {
        #region Import
        /// <summary>
        /// Link to the generic Automator categories
        /// </summary>
        [Import(typeof(CompositionContainer))]
        private CompositionContainer _myCC = null;

        /// <summary>
        /// Link to the profile data / settings file
        /// </summary>
        [Import(typeof(IProfileData))]
        private IProfileData _profileData = null;

        /// <summary>
        /// Link to the workflow runtime data;
        /// </summary>
        [Import(typeof(IWorkflowRuntimeData))]
        private IWorkflowRuntimeData _runtimeData = null;

        /// <summary>
        /// Link to registry file 
        /// </summary>
        [Import(typeof(ILicenseData))]
        private ILicenseData _licenseData = null;


        #endregion

        #region Properties

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        static Common.Logging.ILog Logger
        {
            get
            {
                // The logger is created on first access through LoggerLazy and is then shared by
                // all instances.
                return LoggerLazy.Value;
            }
        }

        /// <summary>
        /// Created lazyly to enable eager log initialization and therefore better error detection.
        /// </summary>
        static readonly Lazy<Common.Logging.ILog> LoggerLazy =
            new Lazy<Common.Logging.ILog>(() => Common.Logging.LogManager.GetLogger<eVExtension_DeepLifeCycle>());

        #endregion

        #region TestExtension

        // short version used to have an individual extension

        private ZALVAVIA.Automator.Globals.Extension Extension;

        /// <summary>
        /// CATEGORY, SUBJECT and the license key put both exported methods under the same workflow
        /// grouping. P_XML_FILE is also spliced into the Parameters list of CheckLifeCycle.
        /// </summary>
        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "Life Cycle";
        private const string P_XML_FILE = "xml_file";

        /// <summary>
        /// Initializes the extension and clears the cached backbones
        /// </summary>
        [Export("MethodExport", typeof(Action<string>)), WorkflowExtensionExport(
            Id = "",
            Category = CATEGORY, Subject = SUBJECT,
            Check = "",
            Parameters = "",
            LicKey = "eCTD")]
        public void Initialize(string context = null)
        {
            // Clear Cache
            //
            if (_backbones != null)
            {
                // History tables cached by earlier CheckLifeCycle calls are discarded here, so the
                // next call for an index file rebuilds its tables.
                _backbones.Clear();
            }
            // The cache maps a resolved index file path to its history tables, or to null when
            // building failed. CheckLifeCycle relies on Initialize having run, because this field
            // and Extension are assigned only here.
            _backbones = new Dictionary<String, Dictionary<String, HistoryTableLCM>>();
            // Extension wraps the imported profile and runtime data and carries every parameter,
            // variable, file and finding call in this class.
            Extension = new ZALVAVIA.Automator.Globals.Extension(this._profileData, this._runtimeData);
        }

        /// <summary>
        /// Method to check the deep life cycle of a submission
        /// </summary>
        [Export("MethodExport", typeof(Action<IWorkflowActivity, Dictionary<string, ActionParam>>)), WorkflowExtensionExport(
            Id = "{CDFD4701-32D6-423A-BA5C-64492DE17907}",
            Category = CATEGORY, Subject = SUBJECT,
            Check = "Deep Life Cycle Scans",
            Parameters = "" + P_XML_FILE + ",pattern,suppress_past_findings,ignore_dtd,save_execution_status_to,perform_deep_check",
            LicKey = "eCTD")]
        public void CheckLifeCycle(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Resolve parameters
            //
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);
            // The parameters of the implementation chosen by GetActionParamsIndex are the base
            // values, and modParams is passed alongside them to each resolution below.
            Dictionary<string, ActionParam> parms = rule.Implementations[implementationIndex].ActionParameters;

            // The pattern names one EnumLifeCyclePatterns member, and the flag values go through
            // Misc.BoolFromString. An empty status variable name turns status reporting off,
            // because every SetVariable call below is guarded by IsNullOrEmpty.
            string sXMLFile              = Extension.GetParamResolved( P_XML_FILE, parms, modParams, false);
            string sPattern              = Extension.GetParamResolved("pattern", parms, modParams, false);
            bool bSuppressPastFindings   = Misc.BoolFromString( Extension.GetParamResolved("suppress_past_findings", parms, modParams, false, "false"));
            bool bIgnoreDTD              = Misc.BoolFromString( Extension.GetParamResolved("ignore_dtd", parms, modParams, false, "false"));
            string sSaveExecutionStatusTo= Extension.GetParamResolved("save_execution_status_to", parms, modParams, false, "");

            // either work with the DB (-> DLC4 findings) or the file system  
            bool bPerformDeepCheck = Misc.BoolFromString( Extension.GetParamResolved("perform_deep_check", parms, modParams, true, "false"));

            // if necessary, get index file for sequence or use the one specified
            sXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, sXMLFile, true);
            // GetIndexFileFromBackboneKeyOrFile may replace the given value by the index file of
            // the sequence. An empty result ends the check without any status being saved.
            if (string.IsNullOrEmpty(sXMLFile))
            {
                return; // an error will have been written, because specifying an index file is mandatory.. there is no ${docs} for it
            }

            // The negated ignore_dtd flag is passed to both loaders. The namespace manager
            // supplies the prefix used by the XPath query below.
            XmlDocument document = Extension.GetXmlDocument(sXMLFile, !bIgnoreDTD, rule, null);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(sXMLFile, !bIgnoreDTD, null);
            {
                // The XPath queries need both objects, so failure of either one is logged and the
                // check ends without a saved status.
                if ((nsmgr == null) || (document == null))
                {
                    Logger.Error((FormatMessageHandler handler) => handler("{0}: {1}", I18N.L10N("i18n_rpt_cannot_load_index_file"), sXMLFile));        // "Cannot load index file"
                    return;
                }
            }

            // Check for 'modify' operations
            // => if there are none, then we don't need to check the backbone !
            //
            XmlNodeList modifies = document.SelectNodes("//jw:leaf[@operation='replace' or @operation='delete' or @operation='append']", nsmgr);
            // Only leaves with replace, delete or append take part in the pattern checks. When
            // there are none, the history is not built and the status variable, if named, is set
            // to 'skipped'.
            if (modifies.Count == 0)
            {
                // skip ?
                if (!string.IsNullOrEmpty(sSaveExecutionStatusTo))
                {
                    Extension.SetVariable<string>(sSaveExecutionStatusTo, "skipped");
                }
                Logger.Info((FormatMessageHandler handler) => handler("Deep Life Cycle checks skipped (only leaf elements with operation 'new' were found)."));
                return;
            }

            // Does the backbone already exist in the singleton object
            //
            if (!_backbones.ContainsKey(sXMLFile))
            {
                // Tables are built once per index file path and reused by later calls for the same
                // file, even when those calls ask for another pattern. So the suppress, DTD and
                // deep-check flags of the first call decide how the cached tables were built.
                _backbones.Add(sXMLFile, BuildHistoryTablesLCM(rule, implementationIndex, sXMLFile, bSuppressPastFindings, bIgnoreDTD, bPerformDeepCheck));
            }
            // BuildHistoryTablesLCM returns null when the previous sequence is not numeric. That
            // null stays cached, so every later call for this file also ends here with the status
            // 'infeasible'.
            if (!_backbones.ContainsKey(sXMLFile) || (_backbones[sXMLFile] == null) )
            {
                // skip due to infeasible situation ?
                if (!string.IsNullOrEmpty(sSaveExecutionStatusTo))
                {
                    Extension.SetVariable<string>(sSaveExecutionStatusTo, "infeasible");
                }
                return;
            }
            if (!string.IsNullOrEmpty(sSaveExecutionStatusTo))
            {
                // 'executed' is stored before the pattern runs, so it records that checking
                // started, not that nothing was found.
                Extension.SetVariable<string>(sSaveExecutionStatusTo, "executed");
            }

            // do the checking
            //
            switch (Enum.Parse(typeof(EnumLifeCyclePatterns), sPattern, true) as EnumLifeCyclePatterns?)
            {
                // Enum.Parse matches the pattern name ignoring case and also accepts a number, so
                // '5' selects MultipleDelete. A number with no member, such as '9', parses but
                // matches no case, so nothing is checked. An unknown name throws
                // ArgumentException.
                case EnumLifeCyclePatterns.MultipleDelete:
                    CheckLCforMultipleDelete(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.BranchingAppend:
                    CheckLCforBranchingAppend(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.BranchingAppendSTF:
                    CheckLCforBranchingAppendSTF(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.BranchingDelete:
                    CheckLCforBranchingDelete(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.BranchingReplace:
                    CheckLCforBranchingReplace(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.OperationOnDeleted:
                    CheckLCforOperationOnDeleted(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
                case EnumLifeCyclePatterns.AppendOnAppend:
                    CheckLCforAppendOnAppend(rule, implementationIndex, _backbones[sXMLFile], bSuppressPastFindings);
                    break;
            }
        }
        #endregion

#region Long-Lived-E2E-DeepScan
        // Backbone information computed once is stored and reused from one run to the next
        // since sequences are read-only. This greatly improves runtime performance in unattended batch runs

        private Dictionary<String, Dictionary<String, HistoryTableLCM>> _backbones;

        #endregion
        #region "Building the history table and its tool classes (DEEP)"
        /// <summary>
        /// Replays every sequence from the initial one up to the previous one into a fresh
        /// dictionary of history tables, keyed by the 'sequence#ID' of each chain's first leaf. It
        /// returns null only when the previous sequence is not numeric. A sequence whose index file
        /// fails to process is logged and reported as a finding, and the loop continues with the
        /// next sequence.
        /// </summary>
        private Dictionary<string, HistoryTableLCM> BuildHistoryTablesLCM(IWorkflowActivity rule, int implementationIndex,
                                                            string currentIndexFile, 
                                                            bool suppressPastFindings,
                                                            bool ignoreDTD,
                                                            bool performDeepCheck)
         {
            // ------------------------------------
            //
            // we must retrieve earlier sequences from the file system
            //
            // ------------------------------------

            string previousSequence = Extension.GetVariable<string>("r_app_sequence");
            // r_app_sequence sets the inclusive upper bound of the replay, and
            // r_app_sequence_initial sets its preferred start.
            string initialSequence = Extension.GetVariable<string>("r_app_sequence_initial");
            string path = Extension.GetVariable<string>("r_app_path");
            string alternativeRootPaths = Extension.GetVariable<string>("r_alternative_root_paths", "");
            string[] aAlternativeRootPaths;
            if (!string.IsNullOrEmpty(alternativeRootPaths))
            {
                aAlternativeRootPaths = alternativeRootPaths.Split('|');
            }

            // The upper bound is converted with Convert.ToInt32 below, so it must be numeric.
            // Otherwise a finding is raised and null is returned, which CheckLifeCycle turns into
            // 'infeasible'.
            if (!Misc.IsNumeric(previousSequence))
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_previous_sequence"), false, previousSequence + ":" + I18N.AddWrapper("i18n_rpt_sequence_not_numeric"));
                return null;
            }

            Dictionary<string, HistoryTableLCM> historyTable = new Dictionary<string, HistoryTableLCM>();
            int iSequence;
            string indexFile;

            indexFile = Extension.GetSpecifiedIndexFile(initialSequence, currentIndexFile); // f/e search for index-0000.xml 0, index-0000.xml 1, index-0000.xml 2, index-0000.xml 3, ...
            // A non-numeric initial sequence starts the replay at 0.
            iSequence = (Misc.IsNumeric(initialSequence)) ? Convert.ToInt32(initialSequence) : 0;
            // When the initial sequence has no index file, the start moves up to the first
            // four-digit sequence that has one. For example, with only folders 0003 and 0004 and
            // initial 0000, the scan stops at 3. If no folder exists below 10000, iSequence ends
            // at 10000 and the replay runs only when the previous sequence is at least 10000.
            if(indexFile.Length == 0)
            {
                for(; (Extension.GetSpecifiedIndexFile(iSequence.ToString("0000"), currentIndexFile).Length == 0) && (iSequence < 10000); iSequence++) ;
            }

            int intPreviousSequence = Convert.ToInt32(previousSequence);
            // Both bounds are inclusive. For example, start 0, previous 3 and no folder 0002
            // replays 0000, 0001 and 0003 in that order, so operations are recorded in ascending
            // sequence order.
            while (iSequence <= intPreviousSequence)
            {
                
                rule.ReportProgress(iSequence.ToString("0000"), iSequence, intPreviousSequence);
                indexFile = Extension.GetSpecifiedIndexFile(iSequence.ToString("0000"), currentIndexFile);
                // Gaps in the sequence numbers are stepped over without a finding.
                if (indexFile.Length == 0)
                {
                    // not all sequences exist in the process..
                    iSequence++;
                    continue;
                }
                // An exception while reading one index file, including a FormatException from
                // UpdateHistoryTable, stops only that file. Leaves already added from it stay in
                // the tables.
                try
                {
                    this.UpdateHistoryTable(rule, indexFile, iSequence, historyTable, ignoreDTD, performDeepCheck);
                }
                catch (Exception ex)
                {
                    Logger.Error((FormatMessageHandler handler) => handler("Could not load sequence index file {0}",indexFile),ex);
                    Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_process_index_file"), true, indexFile);   // "Problems processing a previously loaded index file: {0}"
                }

                iSequence++;
            }
            return historyTable;
        }


        /// <summary>
        /// Reads every leaf of one sequence's index file and files it into the history tables. A
        /// 'new' leaf starts its own table; any other leaf is attached, through its modified-file
        /// reference, to the table that already holds the leaf it modifies. A file that cannot be
        /// loaded is logged and left out without a finding, whereas exceptions propagate to
        /// BuildHistoryTablesLCM.
        /// </summary>
        private void UpdateHistoryTable(IWorkflowActivity rule, string indexFile, int iSequence, Dictionary<string, HistoryTableLCM> historyTables, bool ignoreDTD, bool performDeepCheck)
        {
            // ------------------------------------
            //
            // Add modify Events that belong to this sequence to HistoryTable
            //
            // ------------------------------------
            XmlDocument document = Extension.GetXmlDocument(indexFile, !ignoreDTD, rule, null);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, !ignoreDTD, null);
            if((nsmgr == null) || (document == null))
            {
                 Logger.Error((FormatMessageHandler handler) => handler("{0}: {1}", I18N.L10N("i18n_rpt_cannot_load_index_file"), indexFile));      
                return;
            }

            XmlNodeList resultNodes = document.SelectNodes("//xxx:leaf",nsmgr); // srv_leaf
            string operation, modifiedFile;
            string modifiedId;
            string leafId;
            string localSequence;
            HistoryTableLCM historyTab;
            // for each result node add a OA to table
            foreach (XmlNode item in resultNodes)
            {
                operation = XmlHelper.GetXmlValue(item, "@operation", nsmgr, "");
                modifiedFile = XmlHelper.GetXmlValue(item, "@modified-file", nsmgr, "");
                // Leaf identities take the form 'sequence#ID', so the same ID in two sequences
                // gives two distinct entries. For example, ID node-7 in sequence 3 becomes
                // 0003#node-7.
                leafId = iSequence.ToString("0000") + "#" + XmlHelper.GetXmlValue(item, "@ID", nsmgr, "");
                localSequence = GetSequenceFromModifiedLeaf(modifiedFile);
                // The modified-file reference is converted to the same form, so
                // '../0001/index.xml#node-12' yields 0001#node-12. A reference with neither a
                // /dddd/ folder nor an ID yields '#', and the leaf is then left out below.
                modifiedId = localSequence + "#" + GetIdFromModifiedLeaf(modifiedFile);
                
                // The comparison is case-sensitive, so any other spelling falls through to the
                // modifying branch. A duplicate 'new' key leaves the first table and its IsStf
                // flag untouched.
                if(operation.Equals("new")) // add a new Backbone
                {
                    if (!historyTables.ContainsKey(leafId))
                    {
                        historyTables.Add(leafId, new HistoryTableLCM(leafId, iSequence.ToString("0000"), XmlHelper.GetXmlValue(item, "@xlink:href", nsmgr, "")));
                        if (IsStf(rule, item, nsmgr, indexFile, iSequence))
                        {
                            historyTables[leafId].IsStf = true;
                        }
                        else
                        {
                            historyTables[leafId].IsStf = false;
                        }
                    }
                }
                else if(modifiedId != "#")
                {
                    // GetTableForParticipatingId searches every table's participant list, so the
                    // target is found whether it started the chain or joined it through an earlier
                    // modification.
                    historyTab = GetTableForParticipatingId(modifiedId, historyTables);
                    if(historyTab != null)
                    {
                        // id has been past sequence part of existing Backbone
                        AddValueToOADict(historyTab, leafId, item, modifiedId, iSequence, operation, nsmgr);
                    }
                    else
                    {
                        // id has not been part of any previous sequence so far
                        // needs to be added to an existing HistoryTable -> find or create the table

                        if (performDeepCheck)
                        {
                            // With perform_deep_check, a target listed in no table gets a table of
                            // its own, keyed by its id and started at its own sequence. That
                            // table's New entry records the current leaf's href, not the target's.
                            // Without perform_deep_check, such leaves are not recorded.
                            if (!historyTables.ContainsKey(modifiedId))
                            {
                                // localSequence must be four digits here. An empty one, from a
                                // reference without a /dddd/ folder, makes Convert.ToInt32 throw a
                                // FormatException, which BuildHistoryTablesLCM reports for the
                                // whole file.
                                int iindex = Convert.ToInt32(localSequence);
                                historyTables.Add(modifiedId, new HistoryTableLCM(modifiedId, iindex.ToString("0000"),XmlHelper.GetXmlValue(item, "@xlink:href", nsmgr, "")));
                            }

                            // add modified id to table to which it belongs
                            historyTab = GetTableForParticipatingId(modifiedId, historyTables);
                            // The search now finds the table just created, or whichever table
                            // lists the target.
                            if (historyTab != null)
                            {
                                AddValueToOADict(historyTab, leafId, item, modifiedId, iSequence, operation, nsmgr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records one modifying leaf in a table. The leaf joins ParticipatingLeafs once, and an OA
        /// is appended under its four-digit sequence, with LeafId set to the last list position
        /// (Count - 1) and ModLeafId to the target's position. For example, with list [0000#a],
        /// leaf 0001#b replacing 0000#a gives list [0000#a, 0001#b] and OA(Replace, 1, 0) under
        /// '0001'.
        /// </summary>
        private static void AddValueToOADict(HistoryTableLCM tab, string leafId, XmlNode leaf, string modifiedId, int iSequence, string operation, XmlNamespaceManager nsmgr)
        {
            if (!tab.ParticipatingLeafs.Contains(leafId))
            {
                tab.ParticipatingLeafs.Add(leafId);
            }
            // add operation
            try
            {
                // Exceptions from here on are swallowed, so a failure drops only this one
                // operation and the rest of the file is still read.
                string sequence = iSequence.ToString("0000");
                // All modifying leaves of one sequence share this list, in the order they appear
                // in the document.
                if (!tab.DictOA.ContainsKey(sequence))
                {
                    tab.DictOA.Add(sequence, new List<OA>());
                }

                // Only the three modifying operations produce an OA. Any other value still leaves
                // the leaf listed, and the sequence may keep an empty list.
                switch (operation)
                {
                    case "append":
                        tab.DictOA[sequence].Add(new OA(EnumOA.Append, tab.ParticipatingLeafs.Count - 1, tab.ParticipatingLeafs.IndexOf(modifiedId),
                                                XmlHelper.GetXmlValue(leaf,"@xlink:href", nsmgr,"")));
                        break;
                    case "replace":
                        tab.DictOA[sequence].Add(new OA(EnumOA.Replace, tab.ParticipatingLeafs.Count - 1, tab.ParticipatingLeafs.IndexOf(modifiedId), XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "")));
                        break;
                    case "delete":
                        // A delete stores no href.
                        tab.DictOA[sequence].Add(new OA(EnumOA.Delete, tab.ParticipatingLeafs.Count - 1, tab.ParticipatingLeafs.IndexOf(modifiedId), ""));
                        break;

                }
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the first four-digit segment enclosed by slashes, for example '0002' from
        /// '../0002/m1/index.xml#x', or an empty string when there is none. A sequence at the very
        /// start, with no leading slash, is not matched.
        /// </summary>
        private string GetSequenceFromModifiedLeaf(string modified)
        {
            Regex rx = new Regex("/[0-9][0-9][0-9][0-9]/");
            Match m = rx.Match(modified);
            if (m.Success)
            {
                return m.Value.Substring(1, 4);
            }
            return "";
        }

        /// <summary>
        /// Returns the text after the first '#', or an empty string when there is no '#' or when
        /// '#' is the first character.
        /// </summary>
        private string GetIdFromModifiedLeaf(string modified)
        {
            int index;
            index = modified.IndexOf("#");
            if (index > 0)
            {
                return modified.Substring(index + 1);
            }
            return "";
        }

        /// <summary>
        /// Determine whether an Element is is the elements of a study report.
        /// If the element is a file then this file will be checked, else the name of the element will be checked.
        /// </summary>
        /// <param name="rule">Context</param>
        /// <param name="leaf">Content</param>
        /// <param name="nsmgr">XmlNamespaceManager</param>
        /// <param name="indexFile">Current index file</param>
        /// <param name="iSequence">Position of the sequence in the range of all evaluated sequences</param>
        /// <returns></returns>
        private bool IsStf(IWorkflowActivity rule, XmlNode leaf, XmlNamespaceManager nsmgr, string indexFile, int iSequence)
        {
            // Check whether the element is a study report or another file (module 1, module 2, etc.)
            // The check is based on the element name starting with "study" or a referenced ".xml" file whose root element names a study
            string path = Extension.GetVariable<string>("r_app_path");
            string alternativeRootPaths = Extension.GetVariable<string>("r_alternative_root_paths", "");

            // An element name starting with 'study', in any letter case, is enough on its own.
            if (leaf.Name.ToLower().StartsWith("study"))
            {
                return true;
            }
            else
            {
                // Otherwise only a referenced file ending in .xml (checked case-insensitively) can
                // mark the leaf, and only if that file exists in the folder of the sequence being
                // replayed.
                string href = XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "");
                if (href.Length > 0)
                {
                    if (!href.ToLower().EndsWith(".xml"))
                    {
                        return false;
                    }
                    else
                    {
                        // r_app_path is joined to the four-digit sequence folder, so it needs a
                        // trailing backslash. For example, 'root' with sequence 3 becomes the base
                        // 'root\0003'.
                        if (!path.EndsWith(@"\")) { path += @"\"; }
                    }
                    // case sensitivity for file names
                    bool sensitive = true;
                    // The href is resolved relative to that folder, with case-sensitive matching
                    // of file names.
                    string hrefNew = Extension.BuildFullPath(path + iSequence.ToString("0000"), href, sensitive);
                    if (!Extension.FileExists(hrefNew))
                    {
                        return false;
                    }

                    XmlDocument ccd = new XmlDocument();
                    // This load passes false as the second argument, unlike the index file loads,
                    // which pass the negated ignore_dtd flag.
                    ccd = Extension.GetXmlDocument(hrefNew, false, rule, null);
                    // The root element name must contain 'study' exactly as written, because
                    // Contains is case-sensitive.
                    if ((ccd != null) && (ccd.DocumentElement.Name.Contains("study")))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first table, in dictionary enumeration order, whose participant list
        /// contains the id, or null if none does. Each lookup is a linear scan over all tables and
        /// their lists.
        /// </summary>
        private HistoryTableLCM GetTableForParticipatingId(string Id, Dictionary<string, HistoryTableLCM> historyTables)
        {
            foreach(KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                if (item.Value.ParticipatingLeafs.Contains(Id))
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports tables whose leaf was deleted more than once. The first Delete in sequence order
        /// is remembered, and each later Delete raises a finding; the first Delete is also
        /// reported, once, when the first repeat appears. For example, deletes in 0002 and 0004
        /// give two findings, and a third delete adds one more.
        /// </summary>
        private void CheckLCforMultipleDelete(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            OA deletingOA;
            bool commonTextDone;

            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                // The state is reset for each table, so deletes in different chains never pair up.
                deletingOA = null;
                commonTextDone = false;
                foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                {
                    foreach (OA oa in OAitem.Value)
                    {
                        if (oa.operation.Equals(EnumOA.Delete))
                        {
                            if (deletingOA != null)
                            {
                                if (!commonTextDone)
                                {
                                    Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_multipledelete"), false, item.Key + I18N.AddWrapper("i18n_txt_rpt_lcm_deleted_at") + item.Value.ParticipatingLeafs[deletingOA.LeafId].ToString());
                                    commonTextDone = true;
                                }
                                Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_multipledelete"), false, item.Key + I18N.AddWrapper("i18n_txt_rpt_lcm_deleted_at") + item.Value.ParticipatingLeafs[oa.LeafId].ToString());
                            }
                            else
                            {
                                deletingOA = oa;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each Delete, every operation in a strictly later sequence that targets the deleted
        /// leaf is reported together with the deleting leaf. Operations in the same sequence as the
        /// delete are not reported.
        /// </summary>
        private void CheckLCforOperationOnDeleted(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> tabItem in historyTables)
            {
                foreach (KeyValuePair<string, List<OA>> OAitem in tabItem.Value.DictOA)
                {
                    foreach (OA oa in OAitem.Value)
                    {
                        if (oa.operation.Equals(EnumOA.Delete))
                        {
                            // ModLeafId is the deleted target, not the deleting leaf.
                            int leaf = oa.ModLeafId;
                            foreach (OA oaDeleteItem in FindOperationsAfterThisDelete(OAitem.Key, leaf, tabItem.Value))
                            {
                                Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_operationondeleted"), false, tabItem.Value.ParticipatingLeafs[oaDeleteItem.LeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_target_already_deleted_at") + tabItem.Value.ParticipatingLeafs[oa.LeafId].ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks non-STF tables only. For each Append, later appends whose target is the appending
        /// leaf itself are reported. For example, 0001#b appends to 0000#a at list position 1, then
        /// 0002#c appends to 0001#b (ModLeafId 1), so a finding names 0002#c.
        /// </summary>
        private void CheckLCforAppendOnAppend(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                if (item.Value.IsStf == false)
                {
                    foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                    {
                        foreach (OA oa in OAitem.Value)
                        {
                            if (oa.operation.Equals(EnumOA.Append))
                            {
                                // LeafId, the appending leaf, is used here, whereas the branching
                                // checks use the target.
                                int modleaf = oa.LeafId;
                                foreach (OA appendOA in FindAppendsAfterThisAppend(OAitem.Key, modleaf, item.Value))
                                {
                                    Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_appendonappend"), false, item.Value.ParticipatingLeafs[appendOA.LeafId].ToString());
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// For each Replace, later Appends to the same target are reported.
        /// FindAppendsAfterThisAppend filters only by target, later sequence and Append, so it
        /// serves this check too.
        /// </summary>
        private void CheckLCforBranchingAppend(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                {
                    foreach (OA oa in OAitem.Value)
                    {
                        if (oa.operation.Equals(EnumOA.Replace))
                        {
                            // For example, 0002#c replaces 0000#a (ModLeafId 0) and 0003#d later
                            // appends to 0000#a, so 0003#d is reported with its href, with 0000#a,
                            // and with sequence 0002.
                            int modleaf = oa.ModLeafId;
                            foreach (OA appendOA in FindAppendsAfterThisAppend(OAitem.Key, modleaf, item.Value))
                            {
                                Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingappend"), false, item.Value.ParticipatingLeafs[appendOA.LeafId].ToString() + " (" + appendOA.HREF + ") " + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + item.Value.ParticipatingLeafs[oa.ModLeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence", OAitem.Key));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks STF tables only. For each Append, later Appends to the same target are reported,
        /// so a leaf appended in two different sequences is flagged; two appends within one
        /// sequence are not.
        /// </summary>
        private void CheckLCforBranchingAppendSTF(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                if (item.Value.IsStf)
                {
                    foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                    {
                        foreach (OA oa in OAitem.Value)
                        {
                            if (oa.operation.Equals(EnumOA.Append))
                            {

                                int modleaf = oa.ModLeafId;
                                foreach (OA appendOA in FindAppendsAfterThisAppend(OAitem.Key, modleaf, item.Value))
                                {
                                    Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingappend_stf"), false, item.Value.ParticipatingLeafs[appendOA.LeafId].ToString() + " (" + appendOA.HREF + ") " + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + item.Value.ParticipatingLeafs[oa.ModLeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_already_appended_in_sequence", OAitem.Key));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each Replace, later Replaces of the same target are reported. For example, a target
        /// replaced in 0001, 0002 and 0003 yields three findings, two of them for the 0003 leaf.
        /// </summary>
        private void CheckLCforBranchingReplace(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                {
                    foreach (OA oa in OAitem.Value)
                    {
                        if (oa.operation.Equals(EnumOA.Replace)) 
                        {
                            int leaf = oa.ModLeafId;
                            foreach (OA replaceOA in FindReplacesAfterThisReplace(OAitem.Key, leaf, item.Value))
                            {
                                Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingreplace"), false, item.Value.ParticipatingLeafs[replaceOA.LeafId].ToString() + " (" + replaceOA.HREF + ") " + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + item.Value.ParticipatingLeafs[oa.ModLeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence", OAitem.Key));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each Replace, later Deletes of the same target are reported, with the sequence of
        /// the replace.
        /// </summary>
        private void CheckLCforBranchingDelete(IWorkflowActivity rule, int implementationIndex, Dictionary<string, HistoryTableLCM> historyTables, bool suppressPastFindings)
        {
            foreach (KeyValuePair<string, HistoryTableLCM> item in historyTables)
            {
                foreach (KeyValuePair<string, List<OA>> OAitem in item.Value.DictOA)
                {
                    foreach (OA oa in OAitem.Value)
                    {
                        if (oa.operation.Equals(EnumOA.Replace))
                        {
                            int leaf = oa.ModLeafId;
                            foreach (OA deleteOA in FindDeletesAfterThisReplace(OAitem.Key, leaf, item.Value))
                            {
                                Extension.FindingDeepLC(rule, suppressPastFindings, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingdelete"), false, item.Value.ParticipatingLeafs[deleteOA.LeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + item.Value.ParticipatingLeafs[oa.ModLeafId].ToString() + I18N.AddWrapper("i18n_txt_rpt_lcm_leaf_already_deleted_in_sequence", OAitem.Key ));

                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region "Find in HistoryTable"
        /// <summary>
        /// Find all operations that follow after a given sequence concerning a specific leaf that is deleted in this sequence
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="deletedLeaf"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private IEnumerable<OA> FindOperationsAfterThisDelete(string sequence, int deletedLeaf, HistoryTableLCM tab)
        {
            // Scans every sequence of the table and filters by target and by a greater sequence
            // key. Keys and the given sequence are four-digit strings, so string comparison orders
            // them numerically.
            foreach (KeyValuePair<string,List<OA>> kvpOA in tab.DictOA)
            {
                foreach (OA oa in kvpOA.Value)
                {
                    if (oa.ModLeafId == deletedLeaf)
                    {
                        // For example, '0010'.CompareTo('0009') > 0, while the same sequence
                        // compares as 0 and is excluded.
                        if (kvpOA.Key.CompareTo(sequence) > 0)
                        {
                            yield return oa;
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Yields Append operations in later sequences whose target position equals the given one.
        /// Callers pass either a target (branching checks) or an appending leaf (AppendOnAppend).
        /// </summary>
        private IEnumerable<OA> FindAppendsAfterThisAppend(string sequence, int theAppendingLeaf, HistoryTableLCM tab)
        {
            foreach (KeyValuePair<string, List<OA>> kvpOA in tab.DictOA)
            {
                foreach (OA oa in kvpOA.Value)
                {
                    if (oa.ModLeafId == theAppendingLeaf)
                    {
                        if ((kvpOA.Key.CompareTo(sequence) > 0) && (oa.operation.Equals(EnumOA.Append)))
                        {
                            yield return oa;
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Yields Replace operations in later sequences aimed at the given target position.
        /// </summary>
        private IEnumerable<OA> FindReplacesAfterThisReplace(string sequence, int replacedLeaf, HistoryTableLCM tab)
        {
            foreach (KeyValuePair<string, List<OA>> kvpOA in tab.DictOA)
            {
                foreach (OA oa in kvpOA.Value)
                {
                    if (oa.ModLeafId == replacedLeaf)
                    {
                        if ((kvpOA.Key.CompareTo(sequence) > 0) && (oa.operation.Equals(EnumOA.Replace)))
                        {
                            yield return oa;
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Yields Delete operations in later sequences aimed at the given target position.
        /// </summary>
        private IEnumerable<OA> FindDeletesAfterThisReplace(string sequence, int replacedLeaf, HistoryTableLCM tab)
        {
            foreach (KeyValuePair<string, List<OA>> kvpOA in tab.DictOA)
            {
                foreach (OA oa in kvpOA.Value)
                {
                    if (oa.ModLeafId == replacedLeaf)
                    {
                        if ((kvpOA.Key.CompareTo(sequence) > 0) && (oa.operation.Equals(EnumOA.Delete)))
                        {
                            yield return oa;
                        }
                    }
                }
            }
            yield break;
        }
        #endregion

    }

    /// <summary>
    /// Patterns of Life Cycles
    /// </summary>
    internal enum EnumLifeCyclePatterns
    {
        /// <summary>
        /// These numeric values also let CheckLifeCycle receive the pattern as a number.
        /// </summary>
        AppendOnAppend = 1,
        BranchingAppend = 2,
        BranchingDelete = 3,
        BranchingReplace = 4,
        MultipleDelete = 5,
        OperationOnDeleted = 6,
        BranchingAppendSTF = 7
    }

        /// <summary>
        /// Operation on the content of Leaves
        /// </summary>
    internal enum EnumOA
    {
        /// <summary>
        /// New appears only as the seed entry of a HistoryTableLCM; the pattern checks filter for
        /// the other three values.
        /// </summary>
        New = 1,
        Append = 2,
        Replace = 3,
        Delete = 4,
    }

    /// <summary>
    /// Model of an double-linked opeation on content of leaves
    /// </summary>
    internal class OA
    {
        /// <summary>
        /// LeafId and ModLeafId are positions in the owning table's ParticipatingLeafs, not IDs, so
        /// they are meaningful only together with that table.
        /// </summary>
        public EnumOA operation;
        public int LeafId;
        /// <summary>
        /// The check methods read ModLeafId as the target of a modification. In the seed New entry
        /// both positions are 0.
        /// </summary>
        public int ModLeafId;
        /// <summary>
        /// Holds the leaf's xlink:href; it is empty for a Delete.
        /// </summary>
        public string HREF;

        /// <summary>
        /// Create OA by parameters
        /// </summary>
        /// <param name="oa">Operation</param>
        /// <param name="leaf">Id of the leaf where the operation occured</param>
        /// <param name="modLeaf">Id of a leaf that was changed by the operation</param>
        public OA(EnumOA oa, int leaf, int modLeaf, string href)
        {
            this.operation = oa;
            this.LeafId = leaf;
            this.ModLeafId = modLeaf;
            this.HREF = href;
        }
    }

    /// <summary>
    /// Helper class to organize operations to a leaf of and the sequences it's part of
    /// </summary>
    internal class HistoryTableLCM
    {
        /// <summary>
        /// Collection of leafs that play role in deep check, contains backbone and leafs referenced in this backbone
        /// </summary>
        private ArrayList _listParticipatingIds;

        /// <summary>
        /// Keys are four-digit sequence strings kept in ascending order by the SortedDictionary,
        /// which MultipleDelete relies on to find the first delete.
        /// </summary>
        private SortedDictionary<string, List<OA>> _dictOA;

        /// <summary>
        /// Indicates a study docment for deep lifecycle scans
        /// </summary>
        private bool _isStf;

        /// <summary>
        /// Gets/sets the Collection of Operation per Sequence in which it occures
        /// First key = sequence number
        /// </summary>
        internal SortedDictionary<string,List<OA>> DictOA
        {
            get { return _dictOA; }
            set { _dictOA = value; }
        }

        /// <summary>
        /// Indicateds whether the document ist part of the clinical part of a submission (STF)
        /// </summary>
        internal bool IsStf
        {
            get { return _isStf; }
            set { _isStf = value; }
        }

        /// <summary>
        /// Position 0 holds the leaf passed to the constructor. Later entries are modifying leaves
        /// in the order AddValueToOADict recorded them.
        /// </summary>
        internal ArrayList ParticipatingLeafs
        {
            get { return _listParticipatingIds; }
            set { _listParticipatingIds = value; }
        }

        /// <summary>
        /// Holds the href passed to the constructor, which is also stored in the seed OA.
        /// </summary>
        internal string InitialDocument { get; set; }
        
        /// <summary>
        /// Default constructor that takes parameters to create a new document as backbone
        /// </summary>
        /// <param name="leafId">Id of the leaf that is changed</param>
        /// <param name="sequence">Sequence in which the change occurs</param>
        /// <param name="initialDoc">The sequence for the initial entry</param>
        public HistoryTableLCM(string leafId, string sequence, string initialDoc)
        {
            this._listParticipatingIds = new ArrayList();
            this._dictOA = new SortedDictionary<string, List<OA>>();

            // The seed leaf takes position 0 and its New entry goes under the starting sequence,
            // so a new table has one participant and one sequence key.
            _listParticipatingIds.Add(leafId);
            _dictOA.Add(sequence, new List<OA>());
            _dictOA[sequence].Add(new OA(EnumOA.New, 0,0,initialDoc));
            InitialDocument = initialDoc;
        }
    }
}
#pragma warning restore 618
