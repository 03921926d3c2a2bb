/*
 * Runs JP checks on the leaves of a submission index XML file and replays life-cycle operations
 * across a numbered run of index files. Each exported check resolves its parameters through
 * Extension and picks an index file, first from the backbone key and then from the xml_file value.
 * It loads the file with its namespace manager and fills the XPath_ properties from the backbone
 * definitions before walking the leaves and raising findings. The cumulative check reads index
 * files for sequences 0000 up to the current one into _dictLifeCycleDocumentList, keyed
 * "Id;;href". It then checks ID uniqueness and whether still-live documents are referenced in the
 * current index. Initialize must run before any check, because every check goes through the
 * Extension field it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.Automator;
using System.ComponentModel.Composition;
using ZALVAVIA.Automator.Globals;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition.Hosting;
using C = ZALVAVIA.Automator.Globals.Constants;
using Common.Logging;
using System.ComponentModel.Design;

using System.ComponentModel;


namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Exported workflow checks share one instance, so the XPath_ properties and
    /// _dictLifeCycleDocumentList hold the state of the most recent call that set them.
    /// </summary>
    public class eVExtension_eCTD_JP
    {
        /// <summary>
        /// Filled by MEF composition through the Import attribute, like the other imported fields.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;         // CompositionContainer (assemblies with additional Exports)

        /// <summary>
        /// Profile setup that supplies BackboneDefinitions to GetXPathDefinitions. Initialize also
        /// passes it to the Extension constructor.
        /// </summary>
        [Import]
        private IProfileData _profileData;          // Setup (Formats, VPLs, Backbones ...)

        /// <summary>
        /// Runtime workflow data that Initialize passes, together with the profile data, to the
        /// Extension constructor.
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// License data filled by MEF composition. The exports below carry a LicKey value of "JP"
        /// or "JP_eCTD".
        /// </summary>
        [Import]
        private ILicenseData _licenseData;          // contains product and features

        /// <summary>
        /// Null until Initialize runs. Every check calls through it, so a check invoked before
        /// Initialize fails on its first line.
        /// </summary>
        private Extension Extension;

        /// <summary>
        /// The logger is created on first use of the Logger property and then shared by all
        /// instances of the class.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_JP>);
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }


        //***************************************************************************************************
        // Constant definitions
        //***************************************************************************************************
        // Descriptive constants
        private const string CATEGORY = "eCTD";
        /// <summary>
        /// CATEGORY and SUBJECT feed the Category and Subject metadata of every
        /// WorkflowExtensionExport below.
        /// </summary>
        private const string SUBJECT = "JP";


        // Parameter constants
        private const string P_XML_FILE = "xml_file";
        /// <summary>
        /// Parameter names are joined with commas into each export's Parameters metadata and are
        /// also used as lookup keys for GetParamResolved.
        /// </summary>
        private const string P_BACKBONE_KEY = "backbone_key";
        private const string P_XPATH = "xpath";
        private const string P_PARSE_DTD = "parse_dtd";
        private const string P_SAVE_RESULT_TO = "save_result_to";

        /// <summary>
        /// Declared alongside the other parameter names, but no shown method reads it.
        /// </summary>
        private const string P_BACKBONES = "backbones";     // List of backbones for JP-eCTD

        /// <summary>
        /// Read by LeafCheck_ModFileProperties into strCheckMode.
        /// </summary>
        private const string P_CHECK_MODE = "check_mode";
        private const string P_PATH = "path";
        private const string P_FILTER_IGNORE = "filter_ignore";

        /// <summary>
        /// Static, so these are shared by every instance. CheckCumulativeCompleteness resets the JP
        /// pair at its start, and the LCM pair is not changed by the shown code.
        /// </summary>
        public static bool _bFindingsJP = false;
        public static int _iFindingsJP = 0;
        public static bool _bFindingsLCM = false;
        public static int _iFindingsLCM = 0;
        /// <summary>
        /// Life-cycle map keyed "leafId;;href". It is rebuilt by CheckCumulativeCompleteness before
        /// BuildDocumentList fills it, and is read by the completeness, uniqueness and lookup
        /// helpers.
        /// </summary>
        internal Dictionary<string, PropertiesLCM> _dictLifeCycleDocumentList;



        /// <summary>
        /// Recomputes the MD5 of each file referenced by a leaf and compares it with the checksum
        /// stored in the leaf. A finding is raised only on a mismatch, with both values appended to
        /// the message.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A7FEB4DC-534A-4E4F-AFEF-E76F49B03027}",
                                 Category = CATEGORY,
                                 Subject = SUBJECT,
                                 Check = "Checksum for content files (single Xml file)",
                                 Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + "," + "," + P_PARSE_DTD,
                                 LicKey = "JP")]
        public void LeafCheck_ChecksumValue_SingleFile(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Picks which of the rule's implementations supplies the parameter set. parameterList
            // then comes from that implementation, and modParams is passed alongside so resolved
            // values can take it into account.
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;

            // When no backbone key is given, "jp_1.0" selects the entry in BackboneDefinitions
            // that GetXPathDefinitions reads later.
            string strBackboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, parameterList, modParams, modify: false, defaultValue: "jp_1.0");

            string indexFile = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            // The parse_dtd text is turned into a flag that is used both for loading the document
            // and for building its namespace manager.
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameterList, modParams, modify: false));

            //try backbonekey first, fallback to file if failed
            indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, indexFile);
            // When neither the backbone key nor the file parameter yields an index file, the check
            // ends without raising a finding.
            if (String.IsNullOrEmpty(indexFile)) return;

            // Load Xml file
            XmlDocument xmlIndexFileContent = Extension.GetXmlDocument(indexFile, parseDTD, rule);

            // save namespaces of Xml file in XmlNamespaceManager object
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);
            // A null namespace manager means the file could not be set up for XPath queries. A
            // "cannot load file" finding naming the file is raised and the check stops.
            if (nsmgr == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, indexFile);
                return;
            }

            // The XPath_ properties used below are only valid after this call. On failure the
            // error is logged, but no finding is raised.
            if (!GetXPathDefinitions(strBackboneKey))
            {
                Logger.Error(handler => handler("Error getting Xpath definitions for {0}", strBackboneKey));
                return ;
            }

            // The leaf count serves only as the progress maximum. i advances only for leaves that
            // reach the progress call, so skipped leaves leave the bar short of max.
            XmlNodeList xmlLeafList = xmlIndexFileContent.SelectNodes(XPath_Leaf, nsmgr);
            int max = xmlLeafList.Count;
            int i = 0;
            foreach (XmlNode leaf in xmlIndexFileContent.SelectNodes(XPath_Leaf, nsmgr))
            {
                string checksum = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_Checksum, nsmgr));
                string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_HREF, nsmgr));

                // Leaves that lack a checksum or an href cannot be verified and are skipped
                // silently.
                if (String.IsNullOrEmpty(checksum) || String.IsNullOrEmpty(href)) continue;

                // The href uses forward slashes and is resolved against the index file's folder.
                // For example, index "C:\s\0001\index.xml" with href "m1/a.pdf" becomes
                // "C:\s\0001\m1\a.pdf" before LocateFile is applied. A null result skips the leaf.
                string fileName = Extension.LocateFile(Path.Combine(Path.GetDirectoryName(indexFile), href.Replace(@"/", @"\")));

                if (fileName == null) continue;

                // Progress shows only the file name of the leaf currently being checked.
                rule.ReportProgress(Path.GetFileName(fileName), i++, max);

                // The stored value is compared with an MD5 digest here, whatever checksum type the
                // leaf declares.
                string checksumFileCalculated = Misc.GetMD5FromFile(fileName);
                // An exact match is the fast path. The case-insensitive test that follows lets
                // "ABCD…" match "abcd…", so only a real difference in the digest raises a finding.
                if (checksumFileCalculated == checksum) continue;

                if (!checksumFileCalculated.Equals(checksum, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The finding describes the leaf by ID, href, operation and title, and appends
                    // the computed checksum followed by the provided one.
                    Extension.Finding(rule, implementationIndex, 
                                                        GetLeafDescription(leaf, nsmgr), false, 
                                                        I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + checksumFileCalculated + " / " +
                                                        I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + checksum
                                                        );
                }

            }
        }

        /// <summary>
        /// For every leaf that has a modified-file reference, checks that the referenced file
        /// exists on disk relative to the index file. The operations parameter can limit the check
        /// to certain leaf operations.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2DF8C4DF-7409-4E8A-98AC-6EAD502071CB}",
                                 Category = CATEGORY,
                                 Subject = SUBJECT,
                                 Check = "Check if referenced modified files exist",
                                 Parameters = P_XML_FILE + "," +  P_BACKBONE_KEY + ",operations,force_id_reference," + P_PARSE_DTD,
                                 LicKey = "JP")]
        public void LeafCheck_ModFileExistence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;

            string indexFile = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            string strBackboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, parameterList, modParams, modify: false, defaultValue: "jp_1.0");
            // The operations text is split on commas with empty entries dropped. For example,
            // "replace,,delete" gives ["replace","delete"], and an empty value gives an empty
            // list.
            List<string> operations = new List<string>(Extension.GetParamResolved("operations", parameterList, modParams, modify: false).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameterList, modParams, modify: false));

            //try backbonekey first, fallback to file if failed
            indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, indexFile);
            if (String.IsNullOrEmpty(indexFile)) return;


            // Load Xml file

            XmlDocument xmlIndexFileContent = Extension.GetXmlDocument(indexFile, parseDTD , rule);

            // save namespaces of Xml file in XmlNamespaceManager object
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);
            // Unlike the checksum check, this one also stops when the document itself came back
            // null. Both cases raise the same "cannot load file" finding.
            if (nsmgr == null || xmlIndexFileContent == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, indexFile);
                return;
            }

            if (!GetXPathDefinitions(strBackboneKey))
            {
                Logger.Error(handler => handler("Error getting Xpath definitions for {0}", strBackboneKey));
                return;
            }

            XmlNodeList xmlLeafList = xmlIndexFileContent.SelectNodes(XPath_Leaf, nsmgr);
            int max = xmlLeafList.Count;
            int i = 0;
            // Iterates the node list already selected above, so the progress maximum matches the
            // list being walked.
            foreach (XmlNode leaf in xmlLeafList)
            {
                string fileModified = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_ModFile, nsmgr));

                // Leaves without a modified-file reference have nothing to verify and do not
                // advance progress.
                if (String.IsNullOrEmpty(fileModified)) continue;

                string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_HREF, nsmgr));
                // Progress shows the leaf's own href, not the modified reference being checked.
                rule.ReportProgress(href, i++, max);

                // An empty operations list selects every leaf. Otherwise the leaf's operation
                // value, read with "XXX" passed as the second argument, must appear in the list.
                if (operations.Count == 0 ||
                    operations.Contains(XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_Operation, nsmgr), "XXX")))
                {
                    // The modified reference is combined with the index file's folder. A missing
                    // file produces a finding that quotes both the modified reference and the
                    // leaf's xlink:href.
                    if (!File.Exists(Extension.BuildFullPath(Path.GetDirectoryName(indexFile), fileModified)))
                    {
                        Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_file_not_found"), 
                                                            true, 
                                                            "modified: " + fileModified + " (xlink:href:" + href + ")"
                                                    );
                    }
                }
            }
        }


        /// <summary>
        /// Checks each leaf href, once turned into a full path, against three limits: total path
        /// length, length of each folder segment, and file-name length. Each limit can be set or
        /// switched off through parameters.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{EB9300ED-000D-4970-AE71-35CB81F992E8}",
                                 Category = CATEGORY,
                                 Subject = SUBJECT,
                                 Check = "Check xlink:href length in leaves",
                                 Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + ",max_value_path,max_value_folder,max_value_file,start_counting_after," + P_PARSE_DTD,
                                 LicKey = "JP")]

        public void LeafCheck_PathLength(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;

            string fileIndex = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            string sStartPath = Extension.GetParamResolved("start_counting_after", parameterList, modParams, modify: false);
            string strBackboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, parameterList, modParams, modify: false, defaultValue: "jp_1.0");
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameterList, modParams, modify: false));

            string sMaxPath = Extension.GetParamResolved("max_value_path", parameterList, modParams, modify: false);
            // TryParse sets the out value to 0 when it fails, so the default of 230 is assigned
            // again afterwards. A missing or non-numeric value such as "abc" yields 230, while
            // "-1" parses and switches the check off.
            int iMaxPath = 230;
            if (!Int32.TryParse(sMaxPath, out iMaxPath))
                iMaxPath = 230;

            string sMaxFolder = Extension.GetParamResolved("max_value_folder", parameterList, modParams, modify: false);
            // Same pattern as the path limit: 64 unless a parsable integer is given, and -1 turns
            // the folder-segment check off.
            int iMaxFolder = 64;
            if (!Int32.TryParse(sMaxFolder, out iMaxFolder))
                iMaxFolder = 64;

            string sMaxFile = Extension.GetParamResolved("max_value_file", parameterList, modParams, modify: false);
            // Same pattern again for the file-name limit, defaulting to 64.
            int iMaxFile = 64;
            if (!Int32.TryParse(sMaxFile, out iMaxFile))
                iMaxFile = 64;

            //try backbonekey first, fallback to file if failed
            fileIndex = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, fileIndex);
            if (String.IsNullOrEmpty(fileIndex)) return;

            // Load Xml file
            XmlDocument xmlFile = Extension.GetXmlDocument(fileIndex, parseDTD, rule);

            // save namespaces of Xml file in XmlNamespaceManager object
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(fileIndex, parseDTD);
            if (nsmgr == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, fileIndex);
                return;
            }

            if (!GetXPathDefinitions(strBackboneKey))
            {
                Logger.Error(handler => handler("Error getting Xpath definitions for {0}", strBackboneKey));
                return ;
            }

            // Get leaf nodes
            foreach (XmlNode leaf in xmlFile.SelectNodes(XPath_Leaf, nsmgr))
            {
                string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_HREF, nsmgr));
                if (String.IsNullOrEmpty(href)) continue;

                //build full path
                string strPath = IO.BuildFullPath1( Extension.GetVariable<string>("r_sequence_path_backslash"), href);
                // Every occurrence of the start_counting_after text is removed, so only the part
                // after it is counted. For example, "C:\sub\0001\m1\a.pdf" with "C:\sub\" becomes
                // "0001\m1\a.pdf", which is 13 characters.
                if (!String.IsNullOrEmpty(sStartPath))
                    strPath = strPath.Replace(sStartPath, "");

                // The guard iMaxPath > -1 lets a configured -1 disable this check. Zero still
                // applies and flags every non-empty path.
                if (strPath.Length > iMaxPath && iMaxPath > -1)
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_path_length"), false, strPath);
                }
                // Each backslash-separated segment is measured. The segment equal to the file name
                // is skipped here because the file-name limit below covers it.
                foreach (string strTmp in strPath.Split(new char[] { '\\' }))
                {
                    if (strTmp.Length > iMaxFolder && iMaxFolder > -1)
                    {
                        // if file, do not check folder path
                        if (!Path.GetFileName(strPath).Equals(strTmp))
                            Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_folder_length"), false, strPath + " [" + strTmp + "]");
                    }
                }
                // The file name is measured separately against iMaxFile. A long file name
                // therefore raises only this finding, not a folder finding.
                if (Path.GetFileName(strPath).Length > iMaxFile && iMaxFile > -1)
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_filename_length"), false, strPath);
                }
            }
        }
        /*************************************************************************************************************************
         * Check file existence of references in xlink:href                                                                      *
         *************************************************************************************************************************/
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2A8DB0BB-BA31-4366-9357-41D86A4A5F25}",
                                 Category = CATEGORY,
                                 Subject = SUBJECT,
                                 Check = "Check xlink:href file existence",
                                 Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + "," + P_PARSE_DTD,
                                 LicKey = "JP")]
        public void CheckFileExistence_HREF(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Checks that the file referenced by each leaf's xlink:href exists, resolving it
            // against the index file's folder and ignoring leaves whose operation is exactly
            // "delete". A finding is raised for each missing file, with the index file as its
            // message and the leaf description as its detail.
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;
            string fileIndex = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            string strBackboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, parameterList, modParams, modify: false, defaultValue: "jp_1.0");
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameterList, modParams, modify: false));

            //try backbonekey first, fallback to file if failed
            fileIndex = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, fileIndex);
            if (String.IsNullOrEmpty(fileIndex)) return;

            XmlDocument xDoc = Extension.GetXmlDocument(fileIndex, parseDTD , rule);

            // save namespaces of Xml file in XmlNamespaceManager object
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(fileIndex, parseDTD);
            if (nsmgr == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, fileIndex);
                return;
            }

            if (!GetXPathDefinitions(strBackboneKey))
            {
                Logger.Error(handler => handler("Error getting Xpath definitions for {0}", strBackboneKey));
                return;
            }

            // Get relative path for index file
            string indexFilePath = fileIndex.Substring(0, fileIndex.LastIndexOf(@"\") + 1);

            // indexFilePath keeps everything up to and including the last backslash.
            // "C:\s\0001\index.xml" gives "C:\s\0001\". A path without a backslash gives an empty
            // string, because -1 + 1 is 0.
            foreach (XmlNode node in xDoc.SelectNodes(XPath_Leaf, nsmgr))
            {
                // The comparison is case-sensitive, so an operation written "Delete" is still
                // checked.
                if (XmlHelper.ValueFromNode<string>(node.SelectSingleNode(XPath_Operation, nsmgr), "").Equals("delete"))
                {
                    continue;
                }

                string strDescription = Extension.GetLeafDescription(node, nsmgr);

                // An empty href is not combined with the folder. It reaches FileExists as an empty
                // string, so the leaf is judged on that value.
                string strFile = XmlHelper.GetXmlValue(node, XPath_HREF, nsmgr, "");
                if (!string.IsNullOrEmpty(strFile))
                    strFile = Extension.BuildFullPath(indexFilePath, strFile);

                if (!Extension.FileExists(strFile))
                {
                    Extension.Finding(rule, implementationIndex, 
                                    fileIndex, 
                                    false, 
                                    strDescription
                                    );
                }
            } 
        }

        /*************************************************************************************************************************
         * Check file properties: name, file type, file size of referenced modified file    03.11.2016                           *
         *************************************************************************************************************************/
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F8EBCF48-CBC8-49C9-8C06-A014428B31FE}",
                                 Category = CATEGORY,
                                 Subject = SUBJECT,
                                 Check = "Check properties of referenced modified file",
                                 Parameters = P_XML_FILE + "," + P_BACKBONE_KEY + ",operations," + P_CHECK_MODE + "," + P_PARSE_DTD,
                                 LicKey = "JP")]
        public void LeafCheck_ModFileProperties(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Walks leaves that carry a modified-file reference. When the current sequence is the
            // initial one, it flags every such leaf whose operation is not "new".
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;
            string fileIndex = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            // An xpath parameter, when given, replaces the backbone's leaf XPath as the node
            // selection for this check.
            string strXpath = Extension.GetParamResolved(P_XPATH, parameterList, modParams, modify: false, defaultValue: "");
            string strBackboneKey = Extension.GetParamResolved(P_BACKBONE_KEY, parameterList, modParams, modify: false, defaultValue: "jp_1.0");
            string strCheckMode = Extension.GetParamResolved(P_CHECK_MODE, parameterList, modParams, modify: false);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parameterList, modParams, modify: false));

            //try backbonekey first, fallback to file if failed
            fileIndex = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, fileIndex);
            if (String.IsNullOrEmpty(fileIndex)) return;

            // Load Xml file
            XmlDocument xmlIndexFileContent = Extension.GetXmlDocument(fileIndex, parseDTD, rule);

            // save namespaces of Xml file in XmlNamespaceManager object
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(fileIndex, parseDTD);
            if (nsmgr == null || xmlIndexFileContent == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, fileIndex);
                return;
            }

            if (!GetXPathDefinitions(strBackboneKey))
            {
                Logger.Error(handler => handler("Error getting Xpath definitions for {0}", strBackboneKey));
                return ;
            }

            // The custom expression is evaluated with the same namespace manager, so any prefixes
            // it uses must be declared in the index file.
            XmlNodeList xmlList = xmlIndexFileContent.SelectNodes(String.IsNullOrEmpty(strXpath) ? XPath_Leaf : strXpath, nsmgr);
            int max = xmlList.Count;
            int i = 0;
            // Both sequence variables are compared as strings, so "0000" and "0" would count as
            // different sequences.
            string _currentSequenceNumberPath = Extension.GetVariable<string>("r_app_sequence");
            string _initialSequenceNumberPath = Extension.GetVariable<string>("r_app_sequence_initial");
            // Get leaf nodes
            foreach (XmlNode leaf in xmlList)
            {
                string strFileModified = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_ModFile, nsmgr));
                if (String.IsNullOrEmpty(strFileModified)) continue;

                string strDescription = GetLeafDescription(leaf, nsmgr);
                rule.ReportProgress(System.IO.Path.GetFileName(strFileModified), i++, max);

                // In the initial sequence, any leaf with a modified reference and an operation
                // other than "new" gets a finding. A missing operation reads as "" and also
                // triggers it.
                if ( _currentSequenceNumberPath.Equals(_initialSequenceNumberPath) &&  /* only in initial */
                     !XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_Operation, nsmgr), "").Equals("new"))
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new"), true, strDescription);
                }


            }
        }

        /// <summary>
        /// Builds a one-line label for findings in the form "ID=[x] xlink:href=[y] operation=[z]
        /// Title=[t]", leaving out each empty part; a leaf with none of them gives "". It uses
        /// XPath_HREF and XPath_Operation, so GetXPathDefinitions must have run before it is
        /// called.
        /// </summary>
        public string GetLeafDescription(XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            string strDescription = "";

            string strId = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@ID", nsmgr));
            string strHref = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_HREF, nsmgr));
            string strOP = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPath_Operation, nsmgr));
            string strTitle = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("jp:title", nsmgr));

            if (!string.IsNullOrEmpty(strId))
                strDescription += "ID=[" + strId + "] ";

            if (!string.IsNullOrEmpty(strHref))
                strDescription += "xlink:href=[" + strHref + "] ";

            if (!string.IsNullOrEmpty(strOP))
                strDescription += "operation=[" + strOP + "] ";

            if (!string.IsNullOrEmpty(strTitle))
                strDescription += "Title=[" + strTitle + "]";

            return strDescription;
        }

        /// <summary>
        /// The XPath expressions below are loaded from the selected backbone definition and are
        /// overwritten on each call to GetXPathDefinitions.
        /// </summary>
        private string XPath_Content { get; set; }

        private string XPath_Leaf { get; set; }
        private string XPath_HREF { get; set; }
        private string XPath_Checksum { get; set; }
        private string XPath_ChecksumType { get; set; }
        private string XPath_Operation { get; set; }
        private string XPath_ModFile { get; set; }

        /// <summary>
        /// Copies each XPath expression from the backbone entry for backboneKey into the matching
        /// property. It returns false if any lookup fails.
        /// </summary>
        private bool GetXPathDefinitions(string backboneKey)
        {
            bool bResult = true;

            // BackboneDefinitions comes from the imported profile data and is indexed by backbone
            // key, for example "jp_1.0".
            var dict = _profileData.BackboneDefinitions;

            // Each assignment has its own try, so one failing entry does not stop the rest from
            // loading. An unknown key fails all seven, and properties that were not reassigned
            // keep their earlier values.
            try {XPath_Content      = dict[backboneKey].ContentXPath;}catch{bResult = false;}
            try {XPath_Checksum     = dict[backboneKey].ChecksumXPath;}catch{bResult = false;}
            try {XPath_ChecksumType = dict[backboneKey].ChecksumTypeXPath;}catch{bResult = false;}
            try {XPath_Operation    = dict[backboneKey].OperationXPath;}catch{bResult = false;}
            try {XPath_HREF         = dict[backboneKey].HREFXPath;}catch{bResult = false;}
            try {XPath_ModFile      = dict[backboneKey].ModifiedFileXPath;}catch{bResult = false;}
            try {XPath_Leaf         = dict[backboneKey].LeafXPath;}catch{bResult = false;}

            // A true result means all seven lookups succeeded. The callers stop their check on
            // false.
            return bResult;
        }

        /// <summary>
        /// Initialize is exported under the same contract as the checks but with empty Id, Check
        /// and Parameters metadata. It prepares the instance before any check runs.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "",
                                         Category = CATEGORY,
                                         Subject = SUBJECT,
                                         Check = "",
                                         Parameters = "",
                                         LicKey = "JP_eCTD")]
        public void Initialize(string context = null)
        {
            // ApplicationSequenceFoldersCombined is static on the Globals Extension type. It is
            // cleared here so that folder data from an earlier run is not carried into this one.
            if (ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined != null)
                ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined.Clear();

            // Creates the helper that every check uses, built from the profile and runtime data
            // that MEF composition filled in.
            this.Extension = new Extension(this._profileData, this._runtimeData);
        }

        /// <summary>
        /// Entry point for the cumulative life-cycle check. It resolves its parameters and passes
        /// them to CheckCumulativeCompleteness.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9FAAFB8F-B975-4C6E-A8DE-4027B5AF10E7}",
                                         Category = CATEGORY,
                                         Subject = SUBJECT,
                                         Check = "Check cumulative completeness",
                                         Parameters = P_XML_FILE + ",suppress_past_findings",
                                         LicKey = "JP_eCTD")]
        public void CheckJP_M1_and_ICH(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> parameterList = rule.Implementations[implementationIndex].ActionParameters;

            string strCurrentIndexFile = Extension.GetParamResolved(P_XML_FILE, parameterList, modParams, modify: false);
            // suppress_past_findings falls back to "true" when it is unset and also when it
            // resolves to an empty string, so only an explicit value can turn suppression off.
            string strSuppressPastFindings = Extension.GetParamResolved("suppress_past_findings", parameterList, modParams, modify: false, defaultValue: "true");
            if (String.IsNullOrEmpty(strSuppressPastFindings))
                strSuppressPastFindings = "true";
            bool suppressPastFindings = Misc.BoolFromString(strSuppressPastFindings);

            CheckCumulativeCompleteness(rule, implementationIndex, strCurrentIndexFile, suppressPastFindings);
        }

        /// <summary>
        /// Rebuilds the life-cycle map from all sequences and then runs the uniqueness and
        /// completeness checks. It does nothing for the initial sequence or for a non-numeric
        /// current sequence.
        /// </summary>
        private void CheckCumulativeCompleteness(IWorkflowActivity rule, 
                                                    int implementationIndex, 
                                                    string strCurrentIndexFile, 
                                                    Boolean suppressPastFindings = false)
        {
            // These static counters are cleared at the start of each cumulative check, so they
            // reflect only this run.
            _bFindingsJP = false;       //Variable to check if an issue is detected, true when a finding has been raised

            _iFindingsJP = 0;      //Variable to check if an issue is detected

            // Both values are sequence identifiers from the runtime variables. When they are
            // equal, the current sequence is the initial one and there is no history to replay.
            string _initialSequenceNumberPath = Extension.GetVariable<string>("r_app_sequence_initial");
            string _currentSequenceNumberPath = Extension.GetVariable<string>("r_app_sequence");

            // if current sequence is intial or not numeric, then skip LCM check
            if (_currentSequenceNumberPath.Equals(_initialSequenceNumberPath))
                return;

            // A sequence value such as "0003" passes this test, while a non-numeric one stops the
            // check, since BuildDocumentList converts it to an integer.
            if (!Misc.IsNumeric(_currentSequenceNumberPath))
                return;

            // fill _dictLifeCycleDocumentList
            _dictLifeCycleDocumentList = new Dictionary<string, PropertiesLCM>();
            // The map is recreated just before this call, so each run starts from an empty
            // life-cycle history.
            BuildDocumentList(rule, implementationIndex, strCurrentIndexFile, suppressPastFindings);

            // ID uniqueness is checked only for index files other than jp-regional-index.xml.
            if (!strCurrentIndexFile.Contains("jp-regional-index.xml"))
                CheckUniquenessOfLeafIds(rule, implementationIndex, strCurrentIndexFile, suppressPastFindings);

            // proceed with LCM check
            if (suppressPastFindings)
            {
                // With suppression on, completeness is checked once, against the current index
                // file, after the whole history has been replayed. With suppression off,
                // BuildDocumentList runs the same check after every sequence instead.
                CheckCompletenessOfCurrentSequence(rule, implementationIndex, strCurrentIndexFile, false);
            }
        }

        /// <summary>
        /// Replays the index files of sequences 0000 through the current one in order. Each leaf is
        /// applied to _dictLifeCycleDocumentList according to its operation, and inconsistencies
        /// are reported through FindingCumulativeJP.
        /// </summary>
        private void BuildDocumentList(IWorkflowActivity rule,
                                        int implementationIndex,
                                        string strCurrentIndexFile,
                                        Boolean suppressPastFindings = false)
        {
            XmlDocument xmlIndexFileContent = new XmlDocument();
            XmlNamespaceManager nsmgr;

            int iSequenceToStartString;


            string _CurrentSequenceNumber = Extension.GetVariable<string>("r_app_sequence");

            // current sequence number must be numeric
            if (!Misc.IsNumeric(_CurrentSequenceNumber))
                return;

            // The current sequence is parsed as an integer to bound the loop, so "0003" gives 3.
            int iCurrentSequenceNumber = Convert.ToInt32(_CurrentSequenceNumber);

            // The bound is inclusive. For current 3, the loop visits "0000", "0001", "0002" and
            // "0003", because ToString("0000") pads to four digits.
            for (iSequenceToStartString = 0; iSequenceToStartString <= iCurrentSequenceNumber; iSequenceToStartString++)
            {
                rule.ReportProgress(iSequenceToStartString.ToString("0000"), iSequenceToStartString, iCurrentSequenceNumber);

                // The sequence number and the current index file decide which index file is
                // loaded. An empty result skips that sequence, so gaps in the history are
                // tolerated.
                string strIndexFile = Extension.GetSpecifiedIndexFile(iSequenceToStartString.ToString("0000"), strCurrentIndexFile);

                if (strIndexFile.Length == 0)
                    continue;

                // History files are always loaded with DTD parsing on, regardless of the parse_dtd
                // parameter used by the other checks.
                xmlIndexFileContent = Extension.GetXmlDocument(strIndexFile, true, rule);

                Extension.GetXPathNavigator(strIndexFile, true, rule);
                nsmgr = Extension.GetXmlNameSpaceManager(strIndexFile, true);
                // An index file that cannot be queried raises a finding and is skipped. The replay
                // continues with the next sequence.
                if (nsmgr == null)
                {
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, strIndexFile);
                    xmlIndexFileContent = null;
                    continue;
                }

                XmlNodeList xLeafNodeList;
                // In jp-regional-index.xml, the leaves are jp:doc-content elements under
                // content-blocks whose param starts with "m". Other index files use "//xxx:leaf"
                // as written.
                if (strCurrentIndexFile.Contains("jp-regional-index.xml"))
                {
                    xLeafNodeList = xmlIndexFileContent.SelectNodes("//jp:content-block[substring(@param,1,1)='m']/jp:doc-content", nsmgr);
                }
                else
                {
                    xLeafNodeList = xmlIndexFileContent.SelectNodes("//xxx:leaf", nsmgr);
                }

                // For regional files the life-cycle values come from jp:property children filtered
                // by name and info-type, while other files store them as attributes of the leaf.
                if (xLeafNodeList != null)
                {
                    PropertiesLCM property;
                    // Get nodes in first selection node
                    foreach (XmlNode xNodeLeaf in xLeafNodeList)
                    {
                        property = new PropertiesLCM();
                        if (strCurrentIndexFile.Contains("jp-regional-index.xml"))
                        {
                            property.Id = XmlHelper.GetXmlValue(xNodeLeaf, "@ID", nsmgr, "");
                            property.HREF = XmlHelper.GetXmlValue(xNodeLeaf, "@xlink:href", nsmgr, "");
                            property.Title = XmlHelper.GetXmlValue(xNodeLeaf, "jp:title", nsmgr, "");
                            property.Operation = XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='operation' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                            property.Checksum = XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='checksum' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                            property.ChecksumType = XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='checksum-type' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                            property.Modified = XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='modified' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                            property.SequenceNumber = XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='sequencenumber' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                        }
                        else
                        {
                            property.Id = XmlHelper.GetXmlValue(xNodeLeaf, "@ID", nsmgr, "");
                            property.HREF = XmlHelper.GetXmlValue(xNodeLeaf, "@xlink:href", nsmgr, "");
                            property.Title = XmlHelper.GetXmlValue(xNodeLeaf, "xxx:title", nsmgr, "");
                            property.Operation = XmlHelper.GetXmlValue(xNodeLeaf, @"@operation", nsmgr, "");
                            property.Checksum = XmlHelper.GetXmlValue(xNodeLeaf, @"@checksum", nsmgr, "");
                            property.ChecksumType = XmlHelper.GetXmlValue(xNodeLeaf, @"@checksum-type", nsmgr, "");
                            property.Modified = XmlHelper.GetXmlValue(xNodeLeaf, @"@modified-file", nsmgr, "");
                            property.SequenceNumber = XmlHelper.GetXmlValue(xNodeLeaf, @"@sequencenumber", nsmgr, "");
                        }

                        // A "new" leaf is keyed by its own ID and href. The first time the key
                        // appears it must point into the folder of the sequence being replayed.
                        if (property.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                        {
                            // new - operational attribute = "new", ID & xlink:href & checksum are unique
                            if (!_dictLifeCycleDocumentList.ContainsKey(property.Id + ";;" + property.HREF))
                            {
                                // The entry is added before the folder test, so a misplaced file
                                // is still tracked for the later checks.
                                _dictLifeCycleDocumentList.Add(property.Id + ";;" + property.HREF, property);
                                if (!Extension.IsFileInSequenceFolder(property.HREF, iSequenceToStartString, strCurrentIndexFile))
                                {
                                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                                    property.Title + ": " + property.HREF + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_href_must_point_to_current_seq"));
                                }

                            }
                            else
                            {
                                // A repeated "new" key is a later listing of an earlier document.
                                // It must not point into the folder of the sequence being
                                // replayed, and its properties are compared with the stored entry.
                                if (Extension.IsFileInSequenceFolder(property.HREF, iSequenceToStartString, strCurrentIndexFile))
                                {
                                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                                    property.Title + ": " + property.HREF + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_href_must_not_point_to_current_seq"));
                                }

                                // Title, checksum, checksum type, operation and modified value of
                                // the repeated leaf must all equal the stored entry.
                                CompareLCMProperties(rule, implementationIndex, strIndexFile,
                                    property,
                                    _dictLifeCycleDocumentList[property.Id + ";;" + property.HREF],
                                    suppressPastFindings);
                            }
                        }
                        else
                        {
                            // replace, append, delete - a modified attribute exists (modified=Id;;href of referenced file)
                            string _reference = ResolveReference(property.Modified, strIndexFile, property.Id);
                            // When the reference has no "#" part, ResolveReference falls back to
                            // the leaf's own ID, so in non-regional files every such leaf meets
                            // this test.
                            if (_reference.Substring(0, _reference.IndexOf(@";;")).Equals(property.Id) && !strCurrentIndexFile.Contains("jp-regional-index.xml"))
                            {
                                Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strIndexFile, true,
                                    property.Title + ": " + property.HREF + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_leaf_id_identical_to_previous"));
                            }
                            // The resolved reference must name a document already in the map.
                            // Otherwise the leaf modifies something the history never introduced.
                            if (!_dictLifeCycleDocumentList.ContainsKey(_reference))
                            {
                                // is not equal
                                Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strIndexFile, true,
                                                                property.Title + ": " + property.Modified + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_modified_not_existing"));
                            }
                            else
                            {
                                // is present in dictionary
                                if (_dictLifeCycleDocumentList.ContainsKey(property.Id + ";;" + property.HREF) && IdenticalLeafs(property, _dictLifeCycleDocumentList[property.Id + ";;" + property.HREF]))
                                {
                                    // if leaf is in current index file and identical (ordering in current index files!)
                                }
                                else
                                {
                                    // The target must still be live. An entry already deleted, or
                                    // already marked "xxxxxx" by an earlier replace or delete,
                                    // cannot be modified again.
                                    if (_dictLifeCycleDocumentList[_reference].Operation.Equals("delete", StringComparison.OrdinalIgnoreCase) ||
                                         _dictLifeCycleDocumentList[_reference].Operation.Equals("xxxxxx", StringComparison.OrdinalIgnoreCase)) // may never happen due to earlier check
                                    {
                                        Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strIndexFile, true,
                                                                        property.Title + ": " + property.Modified + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_modified_already_gone"));
                                    }
                                    else
                                    {
                                        // Change the Operation of the previous leaf to XXXXXX, if the current operation is not an
                                        // "Append" and if it's not an "Delete" with "only properties changed"
                                        if (!property.Operation.Equals("append", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Except for "append", the target is retired by
                                            // setting its operation to "xxxxxx" when the leaf
                                            // points to a different href or is a delete. A replace
                                            // that keeps the same href leaves the target live.
                                            if (!_reference.Substring(_reference.IndexOf(@";;") + 2).Equals(property.HREF) ||
                                                property.Operation.Equals("delete", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // The reference is resolved again from the same
                                                // inputs, so it selects the same entry as
                                                // _reference.
                                                _dictLifeCycleDocumentList[ResolveReference(property.Modified, strIndexFile, property.Id)].Operation = "xxxxxx";
                                            }
                                        }

                                        // Add leaf to dictionary:
                                        // save href of new leaf and modified file
                                        if (property.HREF.Length != 0 &&
                                            !property.Operation.Equals("delete", StringComparison.OrdinalIgnoreCase) &&
                                            !_dictLifeCycleDocumentList.ContainsKey(property.Id + ";;" + property.HREF))
                                        {
                                            // A modifying leaf that adds a document must point
                                            // into the folder of the sequence being replayed.
                                            // Deletes, empty hrefs and keys already present are
                                            // never added.
                                            if (Extension.IsFileInSequenceFolder(property.HREF, iSequenceToStartString, strCurrentIndexFile))
                                            {
                                                _dictLifeCycleDocumentList.Add(property.Id + ";;" + property.HREF, property);
                                            }
                                            else
                                            {
                                                Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strIndexFile, true,
                                                                                property.Title + ": " + property.HREF + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_href_must_be_in_current_sequ"));
                                            }
                                        }
                                    }
                                }
                            }
                        } // else operation
                    } // foreach leaf

                    // Without suppression, completeness is checked after each sequence against
                    // that sequence's index file, so findings are reported for past sequences too.
                    if (!suppressPastFindings)
                    {
                        CheckCompletenessOfCurrentSequence(rule, implementationIndex, strIndexFile, false);
                    }
                }
            } // SequenceToStart loop

            return;

        } // BuildDocumentList()

        /// <summary>
        /// Each live map entry whose href lies outside the current sequence folder must still be
        /// listed in the given index file. A finding is raised for each entry that is not.
        /// </summary>
        private void CheckCompletenessOfCurrentSequence(IWorkflowActivity rule,
                                                        int implementationIndex,
                                                        string strCurrentIndexFile,
                                                        Boolean suppressPastFindings = false)
        {
            foreach (KeyValuePair<string, PropertiesLCM> kvpItem in _dictLifeCycleDocumentList)
            {
                // The sequence used here always comes from r_app_sequence, with "0000" as the
                // default, even when BuildDocumentList calls this for a past sequence. Entries
                // marked "xxxxxx" have been retired and are skipped.
                if (!Extension.IsFileInSequenceFolder(kvpItem.Key.Substring(kvpItem.Key.IndexOf(@";;") + 2), Convert.ToInt32(Extension.GetVariable<string>("r_app_sequence", "0000")), strCurrentIndexFile) &&
                    !kvpItem.Value.Operation.Equals("xxxxxx", StringComparison.OrdinalIgnoreCase))
                {
                    // attention: this code assumes, that in current sequence not any files are used further,
                    //             files only changed in the Title, checksum and checksumtype are not additionally printed as warnings
                    PropertiesLCM _foundLeaf = GetLCMPropertiesForDocument(rule, implementationIndex, strCurrentIndexFile, kvpItem.Key);
                    // A null result covers both a leaf that is not found and an index file that
                    // could not be queried, which GetLCMPropertiesForDocument already reports on
                    // its own.
                    if (null == _foundLeaf)
                    {
                        Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                             kvpItem.Value.Title + ": " + kvpItem.Key.Substring(kvpItem.Key.IndexOf(@";;")+2) + " - " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_reference_missing_in_current"));
                    }
                }
            }
        }


        /// <summary>
        /// Compares a repeated leaf with its stored entry and raises a finding for each field that
        /// differs. It returns false if any field differed.
        /// </summary>
        private Boolean CompareLCMProperties(IWorkflowActivity rule, 
                                                int implementationIndex, 
                                                string strCurrentIndexFile, 
                                                PropertiesLCM propCurrent, 
                                                PropertiesLCM propPrevious,
                                                Boolean suppressPastFindings = false
                                                )
        {
            Boolean result = true;

            // compare operational attributes between newly included leaf and current dictionary entry
            // title
            if (!propCurrent.Title.Equals(propPrevious.Title))
            {
                // Titles must match exactly, including case, whatever the operation.
                Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                 propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_title_in_current"));
                result = false;
            }
            // For "new" leaves, the checksum and modified value must match, and so must the
            // operation. Only the checksum-type comparison ignores case.
            if (propCurrent.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
            {
                // checksum
                if (!propCurrent.Checksum.Equals(propPrevious.Checksum))
                {
                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                     propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_checksum_in_current"));
                    result = false;
                }
                // checksum-type
                if (!propCurrent.ChecksumType.ToLower().Equals(propPrevious.ChecksumType.ToLower()))
                {
                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                     propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_checksumtype_in_current"));
                    result = false;

                }
                // operation
                if (!propCurrent.Operation.Equals(propPrevious.Operation, StringComparison.OrdinalIgnoreCase))
                {
                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                     propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_operation"));
                    result = false;
                }
                // modified
                if (!propCurrent.Modified.Equals(propPrevious.Modified, StringComparison.OrdinalIgnoreCase))
                {
                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                     propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_modified_not_emtpy"));
                    result = false;
                }

            }
            else
            {
                // sequencenumber
                if (!propCurrent.SequenceNumber.Equals(propPrevious.SequenceNumber))
                {
                    // For other operations only the sequence number is compared, and the operation
                    // as well when the stored entry is not "new", case-sensitively.
                    Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                     propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_seqnum_in_current"));
                    result = false;
                }

                if (!propPrevious.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                {
                    // operation
                    if (!propCurrent.Operation.Equals(propPrevious.Operation))
                    {
                        Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                        propCurrent.Title + ": " + I18N.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_operation_in_current"));
                        result = false;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Turns a modified reference into a map key. "file#id" resolves through the element with
        /// that ID in the referenced file to "id;;thatElementsHref". Any other form, or any
        /// failure, gives "currentLeafId;;reference".
        /// </summary>
        private string ResolveReference(string strFileReference, string strCurrentIndexFile, string currentLeafId)
        {
            string strResolvedReference;
            string strRefFile, strRefLink;
            XmlNode xrefNode;

            //prepare resolved reference: Reference will be set as id reference in the local index file
            int hashtagPosition = strFileReference.IndexOf("#");
            // The test is > 0 and not >= 0, so a reference such as "#x" that begins with "#" takes
            // the fallback path.
            if (hashtagPosition > 0)
            {
                strRefFile = strFileReference.Substring(0, hashtagPosition);
                strRefLink = strFileReference.Substring(hashtagPosition + 1);
            }
            else
            {
                // Without a "#", the reference is taken as an href. For example, leaf "L2" with
                // modified "m1/a.pdf" gives "L2;;m1/a.pdf".
                return currentLeafId + @";;" + strFileReference;
            }
            if (strRefFile.Length > 0 && strRefLink.Length > 0)
            {
                strRefFile = strRefFile.Replace(@"/", "\\");
                // The file part is resolved against the current index file's folder. For example,
                // "../0000/index.xml" from "C:\s\0001\index.xml" points into "C:\s\0000".
                strRefFile = Extension.BuildFullPath(new System.IO.FileInfo(strCurrentIndexFile).DirectoryName, strRefFile);
                if (null == strRefFile)
                    return currentLeafId + @";;" + strFileReference;

                XmlDocument xmlRefFile = XmlHelper.LoadXmlFile(strRefFile, DtdProcessing.Parse);
                if (null == xmlRefFile)
                    return currentLeafId + @";;" + strFileReference;

                // look up the referenced element by its ID
                xrefNode = xmlRefFile.GetElementById(strRefLink);   // <doc-content ID="anlage-1-8-1">
                // GetElementById finds only attributes declared as IDs, which is why the file is
                // loaded with DTD parsing. An unmatched ID takes the fallback key.
                if (null == xrefNode)
                    return currentLeafId + @";;" + strFileReference;
                try
                {
                    // A missing xlink:href attribute throws when .Value is read. The catch turns
                    // that into an empty string, which then takes the fallback.
                    strResolvedReference = xrefNode.Attributes.GetNamedItem("xlink:href").Value;
                }
                catch
                {
                    strResolvedReference = "";
                }
                if (strResolvedReference.Length == 0)
                    return currentLeafId + @";;" + strFileReference;
            }
            else
                return currentLeafId + @";;" + strFileReference;

            // For example, "../0000/index.xml#leaf-1", whose element carries xlink:href
            // "m1/a.pdf", gives "leaf-1;;m1/a.pdf", which matches the key that leaf was stored
            // under.
            return strRefLink + @";;" + strResolvedReference;
        }

        /// <summary>
        /// Two leaves are identical when ID, href, modified value, operation, title, checksum type
        /// and checksum all match exactly and case-sensitively. The sequence number is not
        /// compared.
        /// </summary>
        private Boolean IdenticalLeafs(PropertiesLCM propCurrent, PropertiesLCM propPrevious)
        {
            if (!propCurrent.Id.Equals(propPrevious.Id))
                return false;
            if (!propCurrent.HREF.Equals(propPrevious.HREF))
                return false; 
            if (!propCurrent.Modified.Equals(propPrevious.Modified))
                return false;
            if (!propCurrent.Operation.Equals(propPrevious.Operation))
                return false;
            if (!propCurrent.Title.Equals(propPrevious.Title))
                return false;   
            if (!propCurrent.ChecksumType.Equals(propPrevious.ChecksumType))
                return false;
            if (!propCurrent.Checksum.Equals(propPrevious.Checksum))
                return false;
            return true;
        }

        /// <summary>
        /// Despite its name, HREF is a full map key "Id;;href". The index file is searched for the
        /// leaf that lists that href, or, for non-new entries, the leaf whose modified value equals
        /// it.
        /// </summary>
        private PropertiesLCM GetLCMPropertiesForDocument(IWorkflowActivity rule,
                                                    int implementationIndex,
                                                    string strIndexFile,
                                                    string HREF)
        {
            XmlDocument xmlIndexFileContent = new XmlDocument();

             xmlIndexFileContent = Extension.GetXmlDocument(strIndexFile, true, rule);

            Extension.GetXPathNavigator(strIndexFile, true, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strIndexFile, true);
            if (nsmgr == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, strIndexFile);
                return null;
            }

            XmlNodeList xLeafNodeList;
            // Leaves are selected the same way as in BuildDocumentList, so both methods read the
            // same set of nodes.
            if (strIndexFile.Contains("jp-regional-index.xml"))
            {
                xLeafNodeList = xmlIndexFileContent.SelectNodes("//jp:content-block[substring(@param,1,1)='m']/jp:doc-content", nsmgr);
            }
            else
            {
                xLeafNodeList = xmlIndexFileContent.SelectNodes("//xxx:leaf", nsmgr);
            }

            XmlNode foundXmlNode = null;
            // There is no break, so when several leaves match, the last one in document order is
            // returned.
            foreach (XmlNode xNodeLeaf in xLeafNodeList)
            {
                // The key's presence does not change inside the loop. When the key is missing, no
                // node can match and null is returned.
                if (_dictLifeCycleDocumentList.ContainsKey( HREF))
                {
                    // always compare ID and HREF
                    if (XmlHelper.GetXmlValue(xNodeLeaf, @"@xlink:href", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                    {
                        foundXmlNode = xNodeLeaf;
                    }
                    // compare href point onto new file vs. pointing onto modified file
                    if (_dictLifeCycleDocumentList[HREF].Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                    {
                        if (XmlHelper.GetXmlValue(xNodeLeaf, @"@xlink:href", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                        {
                            foundXmlNode = xNodeLeaf;
                        }
                    }
                    else
                    {   // not new file, thus HREF points to modified file
                        // For an entry that is not "new", a leaf whose modified value equals the
                        // stored href also counts as listing it, which covers a document replaced
                        // in this index.
                        if (strIndexFile.Contains("jp-regional-index.xml"))
                        {
                            if (XmlHelper.GetXmlValue(xNodeLeaf, @"jp:property[@name='modified' and @info-type='jp-regional-m1-toc']", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                            {
                                foundXmlNode = xNodeLeaf;
                            }
                        }
                        else
                        {
                            if (XmlHelper.GetXmlValue(xNodeLeaf, @"@modified-file", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                            {
                                //  not yet properly resolved modified references
                                foundXmlNode = xNodeLeaf;
                            }
                        }
                    }
                }
            }

            // The found leaf is read with the same field mapping as in BuildDocumentList. The
            // caller only checks whether the result is null.
            if (null != foundXmlNode)
            {
                PropertiesLCM property = new PropertiesLCM();
                if (strIndexFile.Contains("jp-regional-index.xml"))
                {
                    property.Id = XmlHelper.GetXmlValue(foundXmlNode, "@ID", nsmgr, "");
                    property.HREF = XmlHelper.GetXmlValue(foundXmlNode, "@xlink:href", nsmgr, "");
                    property.Title = XmlHelper.GetXmlValue(foundXmlNode, "jp:title", nsmgr, "");
                    property.Operation = XmlHelper.GetXmlValue(foundXmlNode, @"jp:property[@name='operation' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                    property.Checksum = XmlHelper.GetXmlValue(foundXmlNode, @"jp:property[@name='checksum' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                    property.ChecksumType = XmlHelper.GetXmlValue(foundXmlNode, @"jp:property[@name='checksum-type' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                    property.Modified = XmlHelper.GetXmlValue(foundXmlNode, @"jp:property[@name='modified' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                    property.SequenceNumber = XmlHelper.GetXmlValue(foundXmlNode, @"jp:property[@name='sequencenumber' and @info-type='jp-regional-m1-toc']", nsmgr, "");
                }
                else
                {
                    property.Id = XmlHelper.GetXmlValue(foundXmlNode, "@ID", nsmgr, "");
                    property.HREF = XmlHelper.GetXmlValue(foundXmlNode, "@xlink:href", nsmgr, "");
                    property.Title = XmlHelper.GetXmlValue(foundXmlNode, "title", nsmgr, "");
                    property.Operation = XmlHelper.GetXmlValue(foundXmlNode, @"@operation", nsmgr, "");
                    property.Checksum = XmlHelper.GetXmlValue(foundXmlNode, @"@checksum", nsmgr, "");
                    property.ChecksumType = XmlHelper.GetXmlValue(foundXmlNode, @"@checksum-type", nsmgr, "");
                    property.Modified = XmlHelper.GetXmlValue(foundXmlNode, @"@modified-file", nsmgr, "");
                    property.SequenceNumber = XmlHelper.GetXmlValue(foundXmlNode, @"@sequencenumber", nsmgr, "");
                }

                return property;
            }
            return null;
        }



        /// <summary>
        /// Each leaf ID in the life-cycle map must map to one href. A finding is raised for every
        /// later key whose ID repeats with a different href.
        /// </summary>
        private void CheckUniquenessOfLeafIds(IWorkflowActivity rule,
                                                        int implementationIndex,
                                                        string strCurrentIndexFile,
                                                        Boolean suppressPastFindings = false)
        {
            Dictionary<string, string> dictLeaf = new Dictionary<string, string>();

            string sourceId = "";
            string targetId = "";

            // Keys are visited in the dictionary's enumeration order. The first href seen for an
            // ID becomes the reference that later keys are compared against.
            foreach (string strIdForHREF in _dictLifeCycleDocumentList.Keys)
            {
                // Every key contains ";;" because all keys are built as "Id;;href". For example,
                // "L1;;m1/a.pdf" gives sourceId "L1" and targetId "m1/a.pdf".
                sourceId = strIdForHREF.Substring(0, strIdForHREF.IndexOf(";;"));
                targetId = strIdForHREF.Substring(strIdForHREF.IndexOf(";;") + 2);
                // no entry for Id and HREF in local dictionary
                if (!dictLeaf.ContainsKey(sourceId))
                {
                    dictLeaf.Add(sourceId, targetId);
                }
                else
                {
                    // href does not point to the same file as stored for Id
                    if (!targetId.Equals(dictLeaf[sourceId]))
                    {
                        // For example, keys "L1;;a.pdf" and then "L1;;b.pdf" raise a finding that
                        // names the second leaf's title and ID, along with the title and href of
                        // the first.
                        Extension.FindingCumulativeJP(rule, suppressPastFindings, implementationIndex, strCurrentIndexFile, true,
                                                          _dictLifeCycleDocumentList[strIdForHREF].Title + " / " + sourceId + @":" + "\n" +
                                                          I18N.AddWrapper("i18n_txt_jp_rpt_lcm_leaf_id_not_unique") +
                                                          _dictLifeCycleDocumentList[sourceId + ";;" + dictLeaf[sourceId]].Title + " ===> " + _dictLifeCycleDocumentList[sourceId + ";;" + dictLeaf[sourceId]].HREF);
                    }
                }
            }
        }


        /// <summary>
        /// Holds one leaf's life-cycle values as read from an index file. Both readers set all
        /// eight fields, and map entries share these objects, so changing Operation on a stored
        /// entry changes it for every later lookup.
        /// </summary>
        internal class PropertiesLCM
        {
            // Properties for Life Cycle Management
            public string Id;
            public string Title;
            public string HREF;
            public string Operation;
            public string Checksum;
            public string ChecksumType;
            public string Modified;
            public string SequenceNumber;
        }
    }
}
