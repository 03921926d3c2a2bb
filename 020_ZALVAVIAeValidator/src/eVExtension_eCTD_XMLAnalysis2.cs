/*
 * Runs history checks on XML index files: a value or element read by XPath from the current
 * sequence's file is compared with the same file in other sequences (previous, initial, every
 * earlier one, or later ones), and a finding is reported when the chosen relation does not hold.
 * Each public check reads its parameters through Extension, resolves and loads the current file,
 * then picks helpers from the options string. The helpers find the other sequences' files, load
 * them and hand both documents to a compare routine. Initialize must run first, because every
 * check goes through the Extension field it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Entry points are exported under "MethodExport" with workflow metadata. The imported fields
    /// are filled by MEF composition, so the class holds no state of its own except the Extension
    /// helper.
    /// </summary>
    public class eVExtension_eCTD_XMLAnalysis2
    {
        /// <summary>
        /// Relation names accepted in the custom_relation parameter. Each member is a distinct
        /// single bit, but every comparison below uses Equals. A combined value such as "eq, ne"
        /// therefore matches no branch and produces no finding.
        /// </summary>
        [Flags]
        private enum CustomRelation
        {
            notset = 0x00000000,
            eq = 0x00000001,
            eqic = 0x00000002,
            ne = 0x00000004,
            ge = 0x00000008,
            le = 0x00000010,
            gt = 0x00000020,
            lt = 0x00000040,
            match = 0x00000080,
            nomatch = 0x00000100,
            circular = 0x00000200
        }

        /// <summary>
        /// The logger is created on first access and then shared by all instances.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_XMLAnalysis2>);

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Filled by composition. _profileData and _runtimeData are handed to Extension in
        /// Initialize, and _profileData is also read directly in CheckTransition for backbone
        /// descriptions.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Stays null until Initialize runs. Any check called earlier fails on its first Extension
        /// call.
        /// </summary>
        private Extension Extension = null;

        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "Xml Analysis";

        /// <summary>
        /// Keys of the action parameters. Keys used only once, such as "options", appear inline as
        /// literals.
        /// </summary>
        private const string P_XML_FILE = "xml_file";
        private const string P_PARSE_DTD = "parse_dtd";
        private const string P_SAVE_RESULT_TO = "save_result_to";
        private const string P_BACKBONES = "backbones";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CUSTOM_RELATION = "custom_relation";
        private const string P_XPATH = "xpath";
        private const string P_BACKBONE_KEY = "backbone_key";

        #region Check Element History

        /// <summary>
        /// Compares which elements exist in two sequences, not their values. Parameter values
        /// decide between a sweep over every earlier sequence and a comparison with the previous
        /// sequence, the initial sequence, or both.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2C86A49E-1305-40AA-85BD-C7CF770E150A}", Category = CATEGORY, Subject = SUBJECT, Check = "Check Element History", Parameters = "xml_file,xpath,custom_relation,options,namespace_prefix,parse_dtd", LicKey = CATEGORY)]
        public void CheckElementHistory(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // pIndex picks which implementation of the rule supplies the stored parameters. Both
            // that set and modParams go to every GetParamResolved call below.
            int pIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameters = rule.Implementations[pIndex].ActionParameters;

            string xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false);
            string xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false);
            string strCustomrelation = Extension.GetParamResolved(P_CUSTOM_RELATION, parameters, modParams, false);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
            string options = Extension.GetParamResolved("options", parameters, modParams, false);
            string namespacePrefix = Extension.GetParamResolved("namespace_prefix", parameters, modParams, false, "");

            // An empty result ends the check without a finding, so a rule with no usable index
            // file is skipped silently.
            xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, pIndex, xmlFile, false);
            if (String.IsNullOrEmpty(xmlFile))
                return;
            // If TryParse fails, it leaves the default value notset, so an unknown relation name
            // never throws. The element-history helpers pass the relation along but only test
            // whether nodes exist.
            CustomRelation relation = CustomRelation.notset;
            Enum.TryParse(strCustomrelation, out relation);


            XmlDocument xDocIndex = Extension.GetXmlDocument(xmlFile, parseDTD, rule);
            // A null namespace manager is taken as a failed load and reported as a blocking
            // finding naming the file.
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFile, parseDTD);
            if (nsmgr == null)
            {
                Extension.Finding(rule, pIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlFile);
                return;
            }

            // "check_all_sequences" must match exactly, while the other two options are tested
            // with Contains. An options string holding both the previous and initial options runs
            // both comparisons in one call.
            if (options.Equals("check_all_sequences"))
                CheckPreviousElementsComplete(rule, pIndex, xmlFile, xPath, relation, namespacePrefix, parseDTD);
            else
            {
                if (options.Contains("check_against_previous_sequence"))
                    CheckPreviousElement(rule, pIndex, xmlFile, xPath, relation, false, namespacePrefix, parseDTD);

                if (options.Contains("check_against_initial_sequence"))
                    CheckPreviousElement(rule, pIndex, xmlFile, xPath, relation, true, namespacePrefix, parseDTD);
            }
        }

        /// <summary>
        /// Checks that every node selected by xPath exists in both the current file and one
        /// reference file, either the initial sequence's or the nearest earlier one's. Missing
        /// reference files and load errors become findings, not exceptions.
        /// </summary>
        private void CheckPreviousElement(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, bool checkAgainstInitialSequence, string namespacePrefix, bool parseDTD = true)
        {
            XmlDocument xDocIndex = new XmlDocument();
            XmlDocument xDocIndexOther = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNamespaceManager nsmgrOther;
            string indexFileOther = "";

            // Reads three runtime variables: the application root, the current sequence number and
            // the initial sequence number. When the current sequence is the initial one, there is
            // nothing older to compare.
            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            // The reference label starts as the initial sequence. In previous-sequence mode it is
            // replaced with the number taken from the path of the file that was found.
            string seqOther = seqInitial;
            if (checkAgainstInitialSequence)
            {
                indexFileOther = Extension.GetSpecifiedIndexFile(seqInitial, indexFile);
                if (indexFileOther.Length == 0)
                {
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", seqInitial));
                    return;
                }
            }
            else
            {
                indexFileOther = GetPreviousIndexFile(indexFile);
                if (indexFileOther.Length == 0)
                {
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                    return;
                }

                seqOther = Extension.GetSequenceFromFilePath(indexFileOther);
            }

            // Only the reference file is loaded inside the try. An exception while loading the
            // current file at the next step is not caught here.
            try
            {
                xDocIndexOther = Extension.GetXmlDocument(indexFileOther, parseDTD, rule);
                nsmgrOther = Extension.GetXmlNameSpaceManager(indexFileOther, parseDTD);
            }
            catch
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, indexFileOther);
                xDocIndex = null;
                return;
            }
            xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            string subjectText = "";
            if (!seqOther.Equals(seqInitial))
                subjectText = I18N.L10N("i18n_txt_rpt_xmlanalysis_comparing_previous");
            else
                subjectText = string.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_comparing_initial"), seqInitial);

            // The two calls swap roles. The first reports nodes of the reference file that the
            // current file lacks, and the second reports nodes of the current file that the
            // reference lacks. The sequence labels swap with them, so each message names both
            // sides in the matching order.
            CompareNavigatorNodes(rule, implementationIndex, xDocIndexOther, nsmgrOther, xDocIndex, nsmgr, xPath, indexFile, seqOther, sequence, namespacePrefix);
            CompareNavigatorNodes(rule, implementationIndex, xDocIndex, nsmgr, xDocIndexOther, nsmgrOther, xPath, indexFile, sequence, seqOther, namespacePrefix);
        }

        /// <summary>
        /// Same comparison as the other overload, but the reference sequence is given explicitly as
        /// a four-digit string. That lets CheckPreviousElementsComplete step through every earlier
        /// sequence.
        /// </summary>
        private void CheckPreviousElement(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, string previousSequence, string sequence, string namespacePrefix, bool parseDTD = true)
        {
            XmlDocument xDocIndex = new XmlDocument();
            XmlDocument xDocIndexOther = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNamespaceManager nsmgrOther;
            string indexFileOther = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string currentSequence = Extension.GetVariable<string>("r_app_sequence");
            string initialSequence = Extension.GetVariable<string>("r_app_sequence_initial");
            // This guard reads the runtime sequence, not the sequence argument. When the current
            // sequence is the initial one, it stops every call of the sweep.
            if (currentSequence.Equals(initialSequence))
                return;


            // When no file exists for the requested sequence, the message says the previous
            // sequence could not be loaded, even during the full sweep.
            indexFileOther = Extension.GetSpecifiedIndexFile(previousSequence, indexFile);
            if (indexFileOther.Length == 0)
            {
                Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                return;
            }

            try
            {
                xDocIndexOther = Extension.GetXmlDocument(indexFileOther, parseDTD, rule);
                nsmgrOther = Extension.GetXmlNameSpaceManager(indexFileOther, parseDTD);
            }
            catch
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, indexFileOther);
                xDocIndex = null;
                return;
            }
            xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            CompareNavigatorNodes(rule, implementationIndex, xDocIndexOther, nsmgrOther, xDocIndex, nsmgr, xPath, indexFile, previousSequence, sequence, namespacePrefix);
            CompareNavigatorNodes(rule, implementationIndex, xDocIndex, nsmgr, xDocIndexOther, nsmgrOther, xPath, indexFile, sequence, previousSequence, namespacePrefix);
        }

        /// <summary>
        /// Runs the element-presence comparison against every sequence number below the current
        /// one. With sequence "0003", i takes 0, 1 and 2, and each of "0000", "0001" and "0002" is
        /// compared with "0003". A non-numeric sequence leaves max at 0, so nothing runs.
        /// </summary>
        private void CheckPreviousElementsComplete(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, string namespacePrefix, bool parseDTD)
        {
            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            int i = 0;
            int max = 0;
            if (Misc.IsNumeric(sequence)) max = Convert.ToInt32(sequence);

            while (i < max)
            {
                // Reports progress as the four-digit sequence being processed, with position i out
                // of max.
                rule.ReportProgress(i.ToString("0000"), i, max);
                try
                {
                    // The label for the current side is rebuilt from max. For the current file it
                    // is always the runtime sequence number in four digits.
                    CheckPreviousElement(rule, implementationIndex, indexFile, xPath, i.ToString("0000"), max.ToString("0000"), namespacePrefix, parseDTD);
                }
                catch (Exception ex)
                {
                    // The loop counter is copied so that the logging closure formats this
                    // iteration's number, not whatever i holds when the message is built.
                    int localSequence = i;
                    Logger.Error(handler => handler("(CheckPreviousElementsComplete) Error processing index file for predecessor of sequence {0:0000}", localSequence), ex);
                }

                i++;
            }
        }

        /// <summary>
        /// Selects nodes in the first document with xPath. For each one it builds the node's
        /// absolute path and looks for a node with exactly that path in the second document. A
        /// finding is raised for each node that has no counterpart, carrying the node's path. The
        /// document parameters are named "previous" and current, but callers pass them in either
        /// order.
        /// </summary>
        private void CompareNavigatorNodes(IWorkflowActivity rule, int implementationIndex, XmlDocument xDocPrevious, XmlNamespaceManager nsmgrPrevious, XmlDocument xDoc, XmlNamespaceManager nsmgr, string xPath, string indexFileName, string seqInitial, string seqOther, string namespacePrefix)
        {
            XPathNavigator nav = xDocPrevious.CreateNavigator();
            XPathNavigator navOther = xDoc.CreateNavigator();

            XPathNodeIterator nodes = nav.Select(xPath, nsmgrPrevious);
            while (nodes.MoveNext())
            {
                // GetXPathFromNavCursor yields the path without a leading slash, so one is added
                // to make it absolute. FindNavigatorNode compares against the same "/"-prefixed
                // form.
                XPathNavigator navOtherNode = FindNavigatorNode("/" + XmlHelper.GetXPathFromNavCursor(nodes.Current.UnderlyingObject, namespacePrefix), navOther, nsmgr, namespacePrefix);
                if (navOtherNode == null)
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidhistory", seqInitial, seqOther), true, XmlHelper.GetXPathFromNavCursor(nodes.Current.UnderlyingObject, namespacePrefix));
                }
            }
        }
        #endregion

        /// <summary>
        /// Must be called before any check, since it creates the Extension all checks depend on.
        /// The context argument is not read.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "n/a", Parameters = "", LicKey = CATEGORY)]
        public void Initialize(string context = null)
        {
            // Each call replaces the helper, so later checks use the profile and runtime data
            // imported at that moment.
            Extension = new Extension(_profileData, _runtimeData);
        }

        #region Check Value History

        /// <summary>
        /// Compares the text of the node selected by xPath across sequences, using the relation
        /// from custom_relation. The options string chooses the sequences involved. The optional
        /// parameters control filtering, whether results are stored in a variable, and whether
        /// findings or load errors are hidden.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2FE44DCD-99A5-40BE-AD6B-F0F5F8307429}", Category = CATEGORY, Subject = SUBJECT, Check = "Check Value History", Parameters = "xml_file,xpath,custom_relation,options,parse_dtd,save_result_to,hide_findings,report_first_finding_only,xpath_excluded_dtd_versions,hide_load_errors,xpath_required_value,skip_xpath_errors,circular_for_current_sequence_only", LicKey = CATEGORY)]
        public void CheckValueHistory(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int pIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameters = rule.Implementations[pIndex].ActionParameters;

            string xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false);
            string xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false);
            string strCustomrelation = Extension.GetParamResolved(P_CUSTOM_RELATION, parameters, modParams, false);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
            // Defaults to "", and an empty options string ends the check before any file is
            // resolved.
            string options = Extension.GetParamResolved("options", parameters, modParams, false, "");
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            bool reportFirstFindingOnly = Misc.BoolFromString(Extension.GetParamResolved("report_first_finding_only", parameters, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, parameters, modParams, false, "");
            string excludedVersions = Extension.GetParamResolved("xpath_excluded_dtd_versions", parameters, modParams, false, "");
            string requiredVersions = Extension.GetParamResolved("xpath_required_value", parameters, modParams, false, "");
            bool skipOnXPathError = Misc.BoolFromString(Extension.GetParamResolved("skip_xpath_errors", parameters, modParams, false, "false"));
            bool hideLoadErrors = Misc.BoolFromString(Extension.GetParamResolved("hide_load_errors", parameters, modParams, false, "false"));
            bool currentSequenceOnly = Misc.BoolFromString(Extension.GetParamResolved("circular_for_current_sequence_only", parameters, modParams, false, "false"));


            if (String.IsNullOrEmpty(options))
                return;
            // Unlike CheckElementHistory, this call passes true as the last argument.
            xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, pIndex, xmlFile, true);
            if (String.IsNullOrEmpty(xmlFile))
                return;
            CustomRelation relation = CustomRelation.notset;
            Enum.TryParse(strCustomrelation, out relation);


            XmlDocument xDocIndex = Extension.GetXmlDocument(xmlFile, parseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFile, parseDTD);
            if (nsmgr == null)
            {
                Extension.Finding(rule, pIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlFile);
                return;
            }

            // "check_all_sequences2" also contains "check_all_sequences", so the outer test
            // catches both. Only the exact string "check_all_sequences2" reaches the newer sweep;
            // any other string containing "check_all_sequences" runs the older one. In the else
            // branch, several options can be combined and each one runs.
            if (options.Contains("check_all_sequences"))
            {
                if(options.Equals("check_all_sequences2"))
                {
                    CheckPreviousValuesComplete2(rule, pIndex, xmlFile, xPath, relation, saveResultTo, reportFirstFindingOnly, hideFindings, parseDTD, requiredVersions, skipOnXPathError, currentSequenceOnly);
                }
                else
                {
                    CheckPreviousValuesComplete(rule, pIndex, xmlFile, xPath, relation, parseDTD, currentSequenceOnly);
                }
            }
            else
            {
                if (options.Contains("check_against_previous_sequence"))
                    CheckPreviousValue(rule, pIndex, xmlFile, xPath, relation, false, excludedVersions, hideLoadErrors, parseDTD);

                if (options.Contains("check_against_initial_sequence"))
                    CheckPreviousValue(rule, pIndex, xmlFile, xPath, relation, true, excludedVersions, hideLoadErrors, parseDTD);

                // The next-sequence checks compare the current file with later sequences that
                // already exist under the application root.
                if (options.Contains("check_against_next_sequence"))
                    CheckNextValues(rule, pIndex, xmlFile, xPath, relation, false, parseDTD);

                if (options.Contains("check_against_all_next_sequences"))
                    CheckNextValues(rule, pIndex, xmlFile, xPath, relation, true, parseDTD);
            }
        }

        #endregion

        #region Check Value History (Backbone)

        /// <summary>
        /// Value comparison done node by node. Every node the reference file selects is paired with
        /// the node at the same absolute path in the current file, so repeated elements are
        /// compared one to one instead of only the first.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{849DA198-9C91-43C5-97E9-ACBE090F4017}", Category = CATEGORY, Subject = SUBJECT, Check = "Check Value History (Navigator)", Parameters = "xml_file,xpath,custom_relation,options,namespace_prefix,parse_dtd", LicKey = CATEGORY)]
        public void CheckValueHistoryByNavigator(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int pIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameters = rule.Implementations[pIndex].ActionParameters;

            string xmlFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams, false);
            string xPath = Extension.GetParamResolved(P_XPATH, parameters, modParams, false);
            string strCustomrelation = Extension.GetParamResolved(P_CUSTOM_RELATION, parameters, modParams, false);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false));
            string options = Extension.GetParamResolved("options", parameters, modParams, false);
            string namespacePrefix = Extension.GetParamResolved("namespace_prefix", parameters, modParams, false, "");

            xmlFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, pIndex, xmlFile, true);
            if (String.IsNullOrEmpty(xmlFile))
                return;
            CustomRelation relation = CustomRelation.notset;
            Enum.TryParse(strCustomrelation, out relation);


            XmlDocument xDocIndex = Extension.GetXmlDocument(xmlFile, parseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFile, parseDTD);
            if (nsmgr == null)
            {
                Extension.Finding(rule, pIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlFile);
                return;
            }

            // Unlike the other checks, these three option tests are independent. One options
            // string can trigger the full sweep together with the previous and initial
            // comparisons.
            if (options.Contains("check_all_sequences"))
                CheckPreviousValuesCompleteByNavigator(rule, pIndex, xmlFile, xPath, relation, namespacePrefix, parseDTD);

            if (options.Contains("check_against_previous_sequence"))
                CheckPreviousValuesByNavigator(rule, pIndex, xmlFile, xPath, relation, false, namespacePrefix, parseDTD);

            if (options.Contains("check_against_initial_sequence"))
                CheckPreviousValuesByNavigator(rule, pIndex, xmlFile, xPath, relation, true, namespacePrefix, parseDTD);
        }

        #endregion

        #region Check Transitional Phase

        /// <summary>
        /// Reports a backbone that goes backwards. A finding is raised when a backbone found in the
        /// current sequence sorts before one of the same family found in an earlier sequence.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{570D9FFB-EF8C-46DD-898B-E31B7FDBEE99}", Category = CATEGORY, Subject = SUBJECT, Check = "Check Transition Phase", Parameters = "check_transition_for", LicKey = CATEGORY)]
        public void CheckTransition(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int pIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameters = rule.Implementations[pIndex].ActionParameters;

            string comparisonType = Extension.GetParamResolved("check_transition_for", parameters, modParams, false, "");
            // Each comma-separated item is a prefix naming a backbone family. An empty parameter
            // skips the whole check.
            string[] comparisonItems = comparisonType.Split(',');

            var backBones = _profileData.BackboneDefinitions;

            // Both runtime variables are comma-separated lists. Entries of the previous-sequences
            // list hold a label, then "#", then a backbone key, judging by how they are split
            // below.
            string backbonesFoundInCurrentSequence = Extension.GetVariable<string>("r_backbones_found_current_sequence", "");
            string backbonesFoundInPreviousSequences = Extension.GetVariable<string>("r_backbones_found_previous_sequences", "");
            if (!String.IsNullOrEmpty(comparisonType))
            {
                string[] CurrentSequenceBackbones = backbonesFoundInCurrentSequence.Split(',');
                string[] PreviousSequenceBackbones = backbonesFoundInPreviousSequences.Split(',');

                foreach (String comparisonItem in comparisonItems)
                {
                    foreach (String currentBackbone in CurrentSequenceBackbones)
                    {
                        if (currentBackbone.StartsWith(comparisonItem))
                        {
                            foreach (String possibleBackbone in PreviousSequenceBackbones)
                            {
                                // Keeps the text after the first "#". For "0002#abc-1.0" the key
                                // becomes "abc-1.0". Without a "#", IndexOf gives -1 and the whole
                                // entry is kept.
                                string prevBackboneReplaced = possibleBackbone.Substring(possibleBackbone.IndexOf("#") + 1);
                                // Ordering uses culture-sensitive string comparison. With item
                                // "abc", current "abc-1.0" and previous key "abc-2.0", the current
                                // key sorts lower and a finding is raised. An equal or higher
                                // current key raises nothing.
                                if (prevBackboneReplaced.StartsWith(comparisonItem) && currentBackbone.CompareTo(prevBackboneReplaced) < 0)
                                {
                                    // Uses the profile's description when the key is defined
                                    // there, otherwise the raw key followed by "(?)". The finding
                                    // also shows the label from before the "#".
                                    var backboneDescription = backBones.ContainsKey(prevBackboneReplaced) ? backBones[prevBackboneReplaced].Description : prevBackboneReplaced + "(?)";
                                    Extension.Finding(rule, pIndex, I18N.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error_subject"), true, I18N.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error", backboneDescription, possibleBackbone.Substring(0, possibleBackbone.IndexOf("#"))));
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Check Transitional Phase

        #region Helper


        /// <summary>
        /// Collects the value at xPath from every sequence 0 through the current one, inclusive. It
        /// then compares the entry taken as current, the last enumerated one, with each earlier
        /// entry. Entries are keyed by file path, or by the four-digit sequence number when the
        /// relation is circular, so that values naming sequences can be followed by
        /// FindCircularRelationships.
        /// </summary>
        private void CheckPreviousValuesComplete(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, bool parseDTD, bool currentSequenceOnly)
        {
            XmlDocument xDocOther = new XmlDocument();
            XmlDocument xDocIndex = new XmlDocument();
            XmlNamespaceManager nsmgr;
            string otherIndexFile = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            Dictionary<string, string> relations = new Dictionary<string, string>();
            int i = 0;
            int max = 0;
            if (Misc.IsNumeric(sequence)) max = Convert.ToInt32(sequence);
            // Uses <= so the current sequence itself is read, unlike the sweeps that stop below
            // max.
            while (i <= max)
            {
                rule.ReportProgress(i.ToString("0000"), i, max);
                otherIndexFile = Extension.GetSpecifiedIndexFile(i.ToString("0000"), indexFile);
                // A sequence with no index file, or with one whose name does not end in .xml (any
                // case), is skipped and adds no entry.
                if (otherIndexFile.Length == 0 || !otherIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    i++;
                    continue;
                }

                try
                {
                    xDocIndex = Extension.GetXmlDocument(otherIndexFile, parseDTD, rule);
                    nsmgr = Extension.GetXmlNameSpaceManager(otherIndexFile, parseDTD);
                    string indexValue = "";
                    try
                    {
                        // When the XPath selects nothing, reading InnerText from null throws. The
                        // empty catch then leaves the value as "", so a missing node is recorded
                        // as an empty value instead of ending the sweep.
                        indexValue = xDocIndex.SelectSingleNode(xPath, nsmgr).InnerText;
                    }
                    catch { }
                    if (relation.Equals(CustomRelation.circular))
                    {
                        // Add throws on a duplicate key. The outer catch logs it as a load error
                        // and keeps the value stored first.
                        relations.Add(i.ToString("0000"), indexValue);
                    }
                    else
                    {
                        relations.Add(otherIndexFile, indexValue);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("(CheckPreviousValuesComplete) Error loading file " + otherIndexFile, e);
                    xDocIndex = null;
                }
                ++i;
            }

            if (relations == null || relations.Count == 0)
                return;

            // The loop ran upward, so the last enumerated entry is taken as the current sequence's
            // value. That relies on the dictionary enumerating in insertion order, which holds
            // while nothing is removed.
            string thisIndexValue = relations.Last().Value;
            foreach (var pair in relations)
            {
                if (relations.Last().Key.Equals(pair.Key))
                    continue;

                // Equality tests are ordinal, while the ordering tests use culture-sensitive
                // CompareTo on text. With relation ge, current "10" and an earlier "9", "10" sorts
                // before "9", so a finding is raised even though the numbers grew.
                if (!thisIndexValue.Equals(pair.Value) && relation.Equals(CustomRelation.eq))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_differences_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_history_differs", thisIndexValue, pair.Value, pair.Key.Replace(baseFolder, "")));
                }
                else if (thisIndexValue.Equals(pair.Value) && relation.Equals(CustomRelation.ne))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_history_identical", thisIndexValue, pair.Key.Replace(baseFolder, "")));
                }
                else if(thisIndexValue.CompareTo(pair.Value) < 0 && relation.Equals(CustomRelation.ge))
                {
                    // For the ordering relations, the finding shows the current value and the
                    // earlier entry as "relative path:value".
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValue, pair.Key.Replace(baseFolder, "") + ":" + pair.Value);
                }
                else if (thisIndexValue.CompareTo(pair.Value) > 0 && relation.Equals(CustomRelation.le))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValue, pair.Key.Replace(baseFolder, "") + ":" + pair.Value);
                }
                else if (thisIndexValue.CompareTo(pair.Value) >= 0 && relation.Equals(CustomRelation.lt))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValue, pair.Key.Replace(baseFolder, "") + ":" + pair.Value);
                }
                else if (thisIndexValue.CompareTo(pair.Value) <= 0 && relation.Equals(CustomRelation.gt))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValue, pair.Key.Replace(baseFolder, "") + ":" + pair.Value);
                }
            }

            // The circular test runs in addition to the loop above, which raises nothing for
            // circular since no branch tests it.
            if (relation.Equals(CustomRelation.circular))
            {
                if (FindCircularRelationships(relations, sequence, currentSequenceOnly))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_circular_refs"));

                    // Lists every collected relationship, newest first, as "sequence ==> value".
                    // An empty value is shown as "(-)".
                    foreach (var pair in relations.Reverse())
                    {
                        Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_relationships"), true, pair.Key + " ==> " + (String.IsNullOrEmpty(relations[pair.Key]) ? "(-)" : relations[pair.Key]));
                    }
                }
            }
        }

        /// <summary>
        /// A newer form of the full sweep. It walks down from the current sequence to the initial
        /// one, inclusive, so the first entry collected is the current value. It can require a node
        /// to be present, skip XPath errors, store all collected values in a variable, hide
        /// findings, and stop after the first finding. It also supports case-insensitive equality.
        /// </summary>
        private void CheckPreviousValuesComplete2(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, string saveResultTo, bool reportFirstFindingOnly, bool hideFindings, bool parseDTD, string requiredVersions, bool skipOnXPathError, bool currentSequenceOnly)
        {
            XmlDocument xDocOther = new XmlDocument();
            XmlDocument xDocIndex = new XmlDocument();
            XmlNamespaceManager nsmgr;
            string otherIndexFile = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            Dictionary<string, string> relations = new Dictionary<string, string>();
            int max = 0;
            int min = 0;
            if (Misc.IsNumeric(sequence)) max = Convert.ToInt32(sequence);
            // A non-numeric initial sequence leaves min at 0, so the sweep then runs down to
            // "0000".
            if (Misc.IsNumeric(seqInitial)) min = Convert.ToInt32(seqInitial);
            int i = max;
            while (i >= min)
            {
                // Progress counts up from 0 at the current sequence to max at sequence 0, even
                // when min is above 0.
                rule.ReportProgress(i.ToString("0000"), max-i, max);
                otherIndexFile = Extension.GetSpecifiedIndexFile(i.ToString("0000"), indexFile);
                if (otherIndexFile.Length == 0 || !otherIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    --i;
                    continue;
                }

                try
                {
                    xDocIndex = Extension.GetXmlDocument(otherIndexFile, parseDTD, rule);
                    nsmgr = Extension.GetXmlNameSpaceManager(otherIndexFile, parseDTD);
                    string indexValue = "";
                    try
                    {
                        // When xpath_required_value is set, a sequence whose file has no node
                        // matching that expression is skipped entirely. The continue moves i down
                        // first, so the loop still advances.
                        if(!String.IsNullOrEmpty(requiredVersions))
                        {
                            if (xDocIndex.SelectSingleNode(requiredVersions, nsmgr) == null)
                            {
                                --i;
                                continue;
                            }
                        }
                        indexValue = xDocIndex.SelectSingleNode(xPath, nsmgr).InnerText;
                    }
                    catch
                    {
                        // With skip_xpath_errors set, a sequence whose XPath fails or selects
                        // nothing is left out. Otherwise it is kept with the value "".
                        if(skipOnXPathError)
                        {
                            --i;
                            continue;
                        }
                    }
                    if (relation.Equals(CustomRelation.circular))
                    {
                        relations.Add(i.ToString("0000"), indexValue);
                    }
                    else
                    {
                        relations.Add(otherIndexFile, indexValue);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("(CheckPreviousValuesComplete) Error loading file {0}", otherIndexFile), e);
                    xDocIndex = null;
                }
                --i;
            }

            if (relations == null || relations.Count == 0)
                return;

            // Stores every entry as "key:value", joined with "|". With r_app_path "D:\dossier",
            // key "D:\dossier\0003\index.xml" and value "x", the part is "0003\index.xml:x". With
            // circular keys, it is just "0003:x".
            if(!String.IsNullOrEmpty(saveResultTo))
            {
                string flatRelations = "";
                foreach(var pair in relations)
                {
                    flatRelations += pair.Key.Replace(baseFolder + @"\", "") + ":" + pair.Value + "|";
                }
                // The loop appends "|" after every pair, so the final one is removed.
                if (flatRelations.EndsWith("|")) flatRelations = flatRelations.Substring(0, flatRelations.Length - 1);
                Extension.SetVariable(saveResultTo, flatRelations);
            }

            // With hide_findings set, the sweep only fills the result variable. The circular test
            // inside this block is skipped as well.
            if(!hideFindings)
            {
                // Entries were added from the top sequence down, so the first enumerated entry
                // holds the current sequence's value and key.
                string thisIndexValue = relations.First().Value;
                string thisIndexValuePair = relations.First().Key;
                foreach (var pair in relations)
                {
                    if (relations.First().Key.Equals(pair.Key))
                        continue;

                    if (!thisIndexValue.Equals(pair.Value) && relation.Equals(CustomRelation.eq))
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_differences_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_history_differs", thisIndexValue, pair.Value, pair.Key.Replace(baseFolder, "")));
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (!thisIndexValue.Equals(pair.Value, StringComparison.InvariantCultureIgnoreCase) && relation.Equals(CustomRelation.eqic))
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_differences_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_history_differs", thisIndexValue, pair.Value, pair.Key.Replace(baseFolder, "")));
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (thisIndexValue.Equals(pair.Value) && relation.Equals(CustomRelation.ne))
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_history_identical", thisIndexValue, pair.Key.Replace(baseFolder, "")));
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (thisIndexValue.CompareTo(pair.Value) < 0 && relation.Equals(CustomRelation.ge))
                    {
                        // For ordering relations, two report lines are emitted: an info line with
                        // the current entry and a finding with the conflicting earlier entry, both
                        // as "relative path:value".
                        Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValuePair.Replace(baseFolder + @"\", "") + ":" + thisIndexValue);
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, pair.Key.Replace(baseFolder + @"\", "") + ":" + pair.Value);
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (thisIndexValue.CompareTo(pair.Value) > 0 && relation.Equals(CustomRelation.le))
                    {
                        Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValuePair.Replace(baseFolder + @"\", "") + ":" + thisIndexValue);
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, pair.Key.Replace(baseFolder + @"\", "") + ":" + pair.Value);
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (thisIndexValue.CompareTo(pair.Value) >= 0 && relation.Equals(CustomRelation.lt))
                    {
                        Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValuePair.Replace(baseFolder + @"\", "") + ":" + thisIndexValue);
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, pair.Key.Replace(baseFolder + @"\", "") + ":" + pair.Value);
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                    else if (thisIndexValue.CompareTo(pair.Value) <= 0 && relation.Equals(CustomRelation.gt))
                    {
                        Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, thisIndexValuePair.Replace(baseFolder + @"\", "") + ":" + thisIndexValue);
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, pair.Key.Replace(baseFolder + @"\", "") + ":" + pair.Value);
                        if (reportFirstFindingOnly)
                        {
                            break;
                        }
                    }
                }

                if (relation.Equals(CustomRelation.circular))
                {
                    if (FindCircularRelationships(relations, sequence, currentSequenceOnly))
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_circular_refs"));

                        foreach (var pair in relations.Reverse())
                        {
                            Extension.Info(rule, implementationIndex, null, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_relationships"), true, pair.Key + " ==> " + (String.IsNullOrEmpty(relations[pair.Key]) ? "(-)" : relations[pair.Key]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the node-by-node value comparison of CompareNavigatorNodeValues against every
        /// sequence number below the current one. Each earlier file acts as the reference side.
        /// Files that fail to load are logged and skipped.
        /// </summary>
        private void CheckPreviousValuesCompleteByNavigator(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, string namespacePrefix, bool parseDTD)
        {
            // The current file is loaded before the initial-sequence guard, so it is read even
            // when the method returns right away.
            XmlDocument xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            XmlDocument xDocOther = new XmlDocument();
            XmlNamespaceManager nsmgrOther;
            string otherIndexFile = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            int i = 0;
            int max = 0;
            if (Misc.IsNumeric(sequence)) max = Convert.ToInt32(sequence);
            while (i < max)
            {
                rule.ReportProgress(i.ToString("0000"), i, max);
                otherIndexFile = Extension.GetSpecifiedIndexFile(i.ToString("0000"), indexFile);
                if (otherIndexFile.Length == 0 || !otherIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    ++i;
                    continue;
                }

                try
                {
                    xDocOther = Extension.GetXmlDocument(otherIndexFile, parseDTD, rule);
                    nsmgrOther = Extension.GetXmlNameSpaceManager(otherIndexFile, parseDTD);

                    // An empty subject makes the comparison use the generic "issues found"
                    // subject. The earlier file's path, without the application root, becomes the
                    // prefix of each finding's text.
                    CompareNavigatorNodeValues(rule, implementationIndex, xDocOther, nsmgrOther, xDocIndex, nsmgr, xPath, relation, "", otherIndexFile.Replace(baseFolder, ""), namespacePrefix);
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("(CheckPreviousValuesComplete) Error loading file {0}", otherIndexFile), e);
                }
                ++i;
            }
        }

        /// <summary>
        /// Compares the single value at xPath between the current file and either the initial
        /// sequence or the nearest earlier one. Sequence "0000" is treated like the initial one and
        /// skipped. hide_load_errors suppresses the findings for a missing or unreadable reference
        /// file.
        /// </summary>
        private void CheckPreviousValue(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, bool checkAgainstInitialSequence, string excludedVersions, bool hideLoadErrors, bool parseDTD = true)
        {
            XmlDocument xDocIndex = new XmlDocument();
            XmlDocument xDocIndexOther = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNamespaceManager nsmgrOther;
            string indexFileOther = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial) || sequence.Equals("0000"))
                return;

            string seqOther = seqInitial;
            if (checkAgainstInitialSequence)
            {
                indexFileOther = Extension.GetSpecifiedIndexFile(seqInitial, indexFile);
                if (indexFileOther.Length == 0)
                {
                    if(!hideLoadErrors) Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", seqInitial));
                    return;
                }
            }
            else
            {
                indexFileOther = GetPreviousIndexFile(indexFile);
                if (indexFileOther.Length == 0)
                {
                    if(!hideLoadErrors) Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                    return;
                }

                seqOther = Extension.GetSequenceFromFilePath(indexFileOther);
            }

            try
            {
                xDocIndexOther = Extension.GetXmlDocument(indexFileOther, parseDTD, rule);
                nsmgrOther = Extension.GetXmlNameSpaceManager(indexFileOther, parseDTD);
                // When xpath_excluded_dtd_versions is set and matches a node in the reference
                // file, the comparison is skipped without a finding. An invalid expression throws
                // into the catch below and is reported as a load error.
                if(!String.IsNullOrEmpty(excludedVersions))
                {
                    if (xDocIndexOther.SelectSingleNode(excludedVersions, nsmgrOther) != null)
                    {
                        return;
                    }
                }
            }
            catch
            {
                if(!hideLoadErrors) Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, indexFileOther);
                xDocIndex = null;
                return;
            }
            xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            string subjectText = "";
            if (!seqOther.Equals(seqInitial))
                subjectText = I18N.L10N("i18n_txt_rpt_xmlanalysis_comparing_previous");
            else
                subjectText = string.Format(I18N.L10N("i18n_txt_rpt_xmlanalysis_comparing_initial"), seqInitial);

            // The reference document goes in the "other" slot, so relations read as
            // current-versus-reference. With ge, a finding means the current value sorts below the
            // reference's.
            CompareElementValues(rule, implementationIndex, xDocIndexOther, nsmgrOther, xDocIndex, nsmgr, xPath, relation, subjectText);
        }

        /// <summary>
        /// Compares the current file with later sequences. A sequence counts as later when its
        /// folder key sorts above the current one as a string, for example "0004" against "0003".
        /// Without checkAgainstAllNextSequences, only the first later sequence the folder list
        /// yields is examined, including when that one cannot be found or loaded.
        /// </summary>
        private void CheckNextValues(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, bool checkAgainstAllNextSequences, bool parseDTD)
        {
            XmlDocument xDocIndex = new XmlDocument();
            XmlDocument xDocIndexOther = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNamespaceManager nsmgrOther;
            string indexFileOther = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string currentSequence = Extension.GetVariable<string>("r_app_sequence");

            var sequences = Extension.GetListOfAllSequenceFolders(baseFolder);

            xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            foreach (var nextSequence in sequences)
            {
                if (nextSequence.Key.CompareTo(currentSequence) > 0)
                {
                    indexFileOther = Extension.GetSpecifiedIndexFile(nextSequence.Key, indexFile);
                    if (indexFileOther.Length == 0)
                    {
                        string nextSeq = nextSequence.Key;
                        // The sequence key is copied so the logging closure formats this
                        // iteration's value.
                        Logger.Error(handler => handler("Error loading index file for next sequence {0} in CheckNextValues, starting from {1} ", nextSeq, indexFile));
                        if (!checkAgainstAllNextSequences)
                            return;
                        continue;
                    }

                    try
                    {
                        xDocIndexOther = Extension.GetXmlDocument(indexFileOther, parseDTD, rule);
                        nsmgrOther = Extension.GetXmlNameSpaceManager(indexFileOther, parseDTD);
                    }
                    catch
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, indexFileOther);
                        if (!checkAgainstAllNextSequences)
                            return;
                        continue;
                    }

                    string subjectText = I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_next", nextSequence.Key);
                    // Here the later sequence fills the slot CompareElementValues names as the
                    // previous value. With ge, a finding is raised when the current value sorts
                    // below the later one. Passing false selects the next-sequence wording if the
                    // XPath cannot be read.
                    CompareElementValues(rule, implementationIndex, xDocIndexOther, nsmgrOther, xDocIndex, nsmgr, xPath, relation, subjectText, false);

                    if (!checkAgainstAllNextSequences)
                        return;
                }
            }
        }

        /// <summary>
        /// Node-by-node value comparison between the current file and one reference file, either
        /// the initial sequence's or the nearest earlier one's. Missing or unloadable reference
        /// files are reported as findings.
        /// </summary>
        private void CheckPreviousValuesByNavigator(IWorkflowActivity rule, int implementationIndex, string indexFile, string xPath, CustomRelation relation, bool checkAgainstInitialSequence, string namespacePrefix, bool parseDTD)
        {
            XmlDocument xDocIndex = new XmlDocument();
            XmlDocument xDocIndexOther = new XmlDocument();
            XmlNamespaceManager nsmgr;
            XmlNamespaceManager nsmgrOther;
            string indexFileOther = "";

            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = Extension.GetVariable<string>("r_app_sequence");
            string seqInitial = Extension.GetVariable<string>("r_app_sequence_initial");
            if (sequence.Equals(seqInitial))
                return;

            string seqOther = seqInitial;
            if (checkAgainstInitialSequence)
            {
                indexFileOther = Extension.GetSpecifiedIndexFile(seqInitial, indexFile);
                if (indexFileOther.Length == 0)
                {
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", seqInitial));
                    return;
                }
            }
            else
            {
                indexFileOther = GetPreviousIndexFile(indexFile);
                if (indexFileOther.Length == 0)
                {
                    Extension.Finding(rule, implementationIndex, indexFile.Replace(baseFolder, ""), false, I18N.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                    return;
                }

                seqOther = Extension.GetSequenceFromFilePath(indexFileOther);
            }

            try
            {
                xDocIndexOther = Extension.GetXmlDocument(indexFileOther, parseDTD, rule);
                nsmgrOther = Extension.GetXmlNameSpaceManager(indexFileOther, parseDTD);
            }
            catch
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, indexFileOther);
                xDocIndex = null;
                return;
            }
            xDocIndex = Extension.GetXmlDocument(indexFile, parseDTD, rule);
            nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

            string subjectText = "";
            if (!seqOther.Equals(seqInitial))
                subjectText = I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_previous");
            else
                subjectText = I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_initial", seqInitial);

            // Only one direction is checked. Nodes are enumerated from the reference document, so
            // a node that exists only in the current file is never compared.
            CompareNavigatorNodeValues(rule, implementationIndex, xDocIndexOther, nsmgrOther, xDocIndex, nsmgr, xPath, relation, subjectText, "", namespacePrefix);
        }

        /// <summary>
        /// Reads the first node matched by xPath in each document and compares their inner texts. A
        /// missing node or an invalid expression in either document raises a blocking finding, logs
        /// the error and ends the comparison. Relations other than eq, ne, ge, gt, le and lt
        /// produce no finding here.
        /// </summary>
        private void CompareElementValues(IWorkflowActivity rule, int implementationIndex, XmlDocument xDocIndexOther, XmlNamespaceManager nsmgrOther, XmlDocument xDocIndex, XmlNamespaceManager nsmgrIndex, string xPath, CustomRelation relation, string subjectText, bool checkPrevious = true)
        {
            string prevValue = "";
            try
            {
                prevValue = xDocIndexOther.SelectSingleNode(xPath, nsmgrOther).InnerText;
            }
            catch (Exception e)
            {
                Extension.Finding(rule, implementationIndex, subjectText, true, checkPrevious ? I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_prev") : I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_next") + " : " + xPath);
                Logger.Error(handler => handler("Could not retrieve value from index file for comparison: {0}", xPath), e);
                return;
            }

            string curValue = "";
            try
            {
                curValue = xDocIndex.SelectSingleNode(xPath, nsmgrIndex).InnerText;
            }
            catch (Exception e)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_curr"), true, xPath);
                Logger.Error(handler => handler("Could not retrieve value from current index file for comparison: {0}", xPath), e);
                return;
            }

            // Equality is ordinal, so "1.0" against "1.00" is a difference for eq. The finding
            // shows "[reference] / [current]".
            if ((curValue.Equals(prevValue) && relation.Equals(CustomRelation.ne)) ||
                (!curValue.Equals(prevValue) && relation.Equals(CustomRelation.eq)))
            {
                Extension.Finding(rule, implementationIndex, subjectText, false, "[" + prevValue + "] / [" + curValue + "]");
            }

            // The order tests use culture-sensitive CompareTo on text. With lt, a reference "B"
            // and a current "A" raise nothing because "A" sorts first, while a current "B" or "C"
            // is reported.
            if (relation.Equals(CustomRelation.ge))
            {
                if (curValue.CompareTo(prevValue) < 0)
                {
                    Extension.Finding(rule, implementationIndex, subjectText, false, "[" + prevValue + "] / [" + curValue + "]");
                }
            }

            if (relation.Equals(CustomRelation.gt))
            {
                if (curValue.CompareTo(prevValue) <= 0)
                {
                    Extension.Finding(rule, implementationIndex, subjectText, false, "[" + prevValue + "] / [" + curValue + "]");
                }
            }

            if (relation.Equals(CustomRelation.le))
            {
                if (curValue.CompareTo(prevValue) > 0)
                {
                    Extension.Finding(rule, implementationIndex, subjectText, false, "[" + prevValue + "] / [" + curValue + "]");
                }
            }

            if (relation.Equals(CustomRelation.lt))
            {
                if (curValue.CompareTo(prevValue) >= 0)
                {
                    Extension.Finding(rule, implementationIndex, subjectText, false, "[" + prevValue + "] / [" + curValue + "]");
                }
            }
        }

        /// <summary>
        /// For each node xPath selects in the first document, finds the nodes at the same absolute
        /// path in the second document and compares their InnerXml under the relation. With match,
        /// the test is reversed: a finding is raised only when none of the same-path nodes has
        /// identical content. A node with no counterpart at all is silent for every relation except
        /// match.
        /// </summary>
        private void CompareNavigatorNodeValues(IWorkflowActivity rule, int implementationIndex, XmlDocument xDocInitial, XmlNamespaceManager nsmgrInitial, XmlDocument xDoc, XmlNamespaceManager nsmgr, string xPath, CustomRelation relation, string subjectText, string findingText, string namespacePrefix)
        {
            XPathNavigator navInitial = xDocInitial.CreateNavigator();
            XPathNavigator nav = xDoc.CreateNavigator();
            string subjectTextRaw = String.IsNullOrEmpty(subjectText) ? I18N.AddWrapper("i18n_txt_rpt_issues_found") : subjectText;

            XPathNodeIterator initialNodes = navInitial.Select(xPath, nsmgrInitial);
            bool foundNavigatorMatchNode = false;
            while (initialNodes.MoveNext())
            {
                // Reset for every reference node, so the match outcome of one node does not carry
                // over to the next.
                foundNavigatorMatchNode = false;
                string currentNodesXPath = XmlHelper.GetXPathFromNavCursor(initialNodes.Current.UnderlyingObject, namespacePrefix);

                IEnumerable<XPathNavigator> navOtherNodes = FindNavigatorNodes("/" + currentNodesXPath, nav, nsmgr, namespacePrefix);
                foreach (XPathNavigator navOtherNode in navOtherNodes)
                {
                    string findingTextRaw = "";
                    if (!String.IsNullOrEmpty(findingText))
                    {
                        findingTextRaw = findingText + " ===> ";
                    }

                    // Builds text such as "/ectd/leaf[2]/title ====> [current]/[reference]",
                    // optionally prefixed by findingText and " ===> ".
                    findingTextRaw = findingTextRaw + currentNodesXPath + " ====> [" + navOtherNode.InnerXml + "]/[" + initialNodes.Current.InnerXml + "]";

                    if ((navOtherNode.InnerXml.Equals(initialNodes.Current.InnerXml) && relation.Equals(CustomRelation.ne)) ||
                        (!navOtherNode.InnerXml.Equals(initialNodes.Current.InnerXml) && relation.Equals(CustomRelation.eq)))
                    {
                        Extension.Finding(rule, implementationIndex, subjectTextRaw, false, findingTextRaw);
                    }

                    if (relation.Equals(CustomRelation.match))
                    {
                        if (navOtherNode.InnerXml.Equals(initialNodes.Current.InnerXml))
                        {
                            foundNavigatorMatchNode = true;
                            // One identical node is enough, so the remaining same-path nodes are
                            // not compared.
                            break;
                        }
                    }

                    if (relation.Equals(CustomRelation.ge))
                    {
                        if (navOtherNode.InnerXml.CompareTo(initialNodes.Current.InnerXml) < 0)
                        {
                            Extension.Finding(rule, implementationIndex, subjectTextRaw, false, findingTextRaw);
                        }
                    }

                    if (relation.Equals(CustomRelation.gt))
                    {
                        if (navOtherNode.InnerXml.CompareTo(initialNodes.Current.InnerXml) <= 0)
                        {
                            Extension.Finding(rule, implementationIndex, subjectTextRaw, false, findingTextRaw);
                        }
                    }

                    if (relation.Equals(CustomRelation.le))
                    {
                        if (navOtherNode.InnerXml.CompareTo(initialNodes.Current.InnerXml) > 0)
                        {
                            Extension.Finding(rule, implementationIndex, subjectTextRaw, false, findingTextRaw);
                        }
                    }

                    if (relation.Equals(CustomRelation.lt))
                    {
                        if (navOtherNode.InnerXml.CompareTo(initialNodes.Current.InnerXml) >= 0)
                        {
                            Extension.Finding(rule, implementationIndex, subjectTextRaw, false, findingTextRaw);
                        }
                    }
                }

                // Evaluated after all same-path nodes are scanned. It is also true when the second
                // document has no node at that path.
                if (!foundNavigatorMatchNode && relation.Equals(CustomRelation.match))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidvalueinhistory"), true, initialNodes.Current.InnerXml + " " + I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidvalueinhistory_notfound"));
                }
            }
        }

        /// <summary>
        /// Runs the absolute path as XPath and keeps only the hits whose recomputed path is exactly
        /// the same string, dropping nodes that the expression matches only loosely. The result is
        /// produced lazily, one node at a time, as the caller enumerates it.
        /// </summary>
        private IEnumerable<XPathNavigator> FindNavigatorNodes(string xPath, XPathNavigator nav, XmlNamespaceManager nsmgr, string namespacePrefix)
        {
            XPathNodeIterator nodes = nav.Select(xPath, nsmgr);
            while (nodes.MoveNext())
            {
                string resultedXPath = "/" + XmlHelper.GetXPathFromNavCursor(nodes.Current.UnderlyingObject, namespacePrefix);
                if (resultedXPath.Equals(xPath))
                {
                    yield return nodes.Current;
                }
            }
        }

        /// <summary>
        /// Same filtering as FindNavigatorNodes, but it returns the first exact hit or null when
        /// there is none.
        /// </summary>
        private XPathNavigator FindNavigatorNode(string xPath, XPathNavigator nav, XmlNamespaceManager nsmgr, string namespacePrefix)
        {
            XPathNodeIterator nodes = nav.Select(xPath, nsmgr);
            while (nodes.MoveNext())
            {
                string resultedXPath = "/" + XmlHelper.GetXPathFromNavCursor(nodes.Current.UnderlyingObject, namespacePrefix);
                if (resultedXPath.Equals(xPath))
                {
                    return nodes.Current;
                }
            }

            return null;
        }


        /// <summary>
        /// Walks sequence numbers down from one below the current (or baseSequence) to the initial
        /// sequence and returns the first index file found. A number with no folder is skipped. A
        /// number whose folder exists but has no index file stops the search and returns "". With
        /// current "0005", no folder "0004" and a file in "0003", the result is 0003's file.
        /// </summary>
        private string GetPreviousIndexFile(string currentIndexFile, string baseSequence = null)
        {
            string baseFolder = Extension.GetVariable<string>("r_app_path");
            string sequence = baseSequence;
            if (String.IsNullOrEmpty(baseSequence)) sequence = Extension.GetVariable<string>("r_app_sequence");
            string initialSequence = Extension.GetVariable<string>("r_app_sequence_initial");

            if (!Misc.IsNumeric(sequence))
            {
                return "";
            }
            int seqCurrent = Convert.ToInt32(sequence);
            int seqLow = 0;
            // An initial sequence that does not parse leaves the lower bound at 0.
            Int32.TryParse(initialSequence, out seqLow);
            for (int i = seqCurrent - 1; i >= seqLow; --i)
            {
                string indexFile = Extension.GetSpecifiedIndexFile(i.ToString("0000"), currentIndexFile);
                if (String.IsNullOrEmpty(indexFile))
                {
                    // The folder list is fetched again on each iteration that finds no index file.
                    var seqFolders = Extension.GetListOfAllSequenceFolders(baseFolder);
                    if (seqFolders.Keys.Contains(i.ToString("0000")))
                    {
                        break;
                    }
                }
                else
                {
                    return indexFile;
                }
            }

            return "";
        }

        /// <summary>
        /// Follows chains in which each value names another key. It returns true when a step lands
        /// on a key whose own value does not sort below the value just followed. With
        /// {"0002":"0003","0003":"0002"}, starting at "0003" leads to "0002", whose value "0003"
        /// sorts above "0002", so the result is true. With {"0001":"","0002":"0001"}, the chain
        /// ends at the empty value and the result is false.
        /// </summary>
        private static bool FindCircularRelationships(Dictionary<string, string> d, string currentSequence, bool currentSequenceOnly)
        {
            // When restricted to the current sequence, an empty sequence number can never match a
            // key, so the answer is false at once.
            if (currentSequenceOnly && String.IsNullOrEmpty(currentSequence)) return false;

            // Starts from the most recently added keys. With currentSequenceOnly, only the chain
            // beginning at the current sequence's key is followed.
            foreach (var pair in d.Reverse())
            {
                if(currentSequenceOnly && !pair.Key.Equals(currentSequence))
                {
                    continue;
                }

                string thisIndexValuePair = pair.Key;
                string currentValue = "";
                while (true)
                {
                    // A value that is not a key ends this chain, so values naming unread sequences
                    // or non-sequence text never count as a cycle.
                    if (!d.ContainsKey(thisIndexValuePair))
                    {
                        break;
                    }
                    currentValue = d[thisIndexValuePair];
                    thisIndexValuePair = currentValue;
                    if (d.ContainsKey(thisIndexValuePair) && !(d[thisIndexValuePair].CompareTo(currentValue) < 0))
                    {
                        return true;
                    }
                    // Reaching a key with an empty value ends the chain. An empty value sorts
                    // below any non-empty one, so the test above has already returned false for
                    // it.
                    if (d.ContainsKey(thisIndexValuePair) && String.IsNullOrEmpty(d[thisIndexValuePair]))
                    {
                        break;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
