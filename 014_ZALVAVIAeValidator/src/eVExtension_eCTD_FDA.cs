/*
 * Implements US-regional eCTD workflow checks that a host engine calls through
 * System.ComponentModel.Composition exports; each check receives an activity and its parameter
 * dictionary. Initialize must run first, because every check reads parameters, workflow variables
 * and index files through the Extension helper it builds from the imported profile and runtime
 * data. BuildCurrentView merges each sequence's leaf operations and study tagging file references
 * into one current-view XML, oldest sequence first. ExamineRegulatoryActivity walks neighbouring
 * sequences and collects applications that share a submission id, and the form checks read PDF
 * form fields. Results pass between checks as workflow variables; an XML result is stored under
 * name plus '_', and the bare name holds that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

using System.IO;
using System.Text;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;



namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// The export methods are instance methods, so the composition container fills the [Import]
    /// fields of this object before the host calls Initialize and then the individual checks.
    /// </summary>
    public class eVExtension_eCTD_FDA
    {
        /// <summary>
        /// The logger is created on first access, not when the type loads, and one instance is then
        /// shared by every object of this class.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_FDA>);

        private static ILog Logger => LoggerLazy.Value;

        private List<string> STFs;

        /// <summary>
        /// Import all EXPORTED Actions and Logic from the InfoPackage.
        /// The CompositionContainer is used to get public ^Exports^ from outside of the calling application.
        /// AutomatorContracts can be used for global operaions like logging.
        /// </summary>
        [Import] private CompositionContainer _myCC;

        /// <summary>
        /// Gives me access to all Data in the Workflow.xml and its Profiles -- e.g.
        /// a) access variables via _myxy.Get<type>("name") and set them via _myxy.Set("name", value)
        /// b) test if Variable was defined, 
        /// c) read a Workflow.xml setup value via a property/index: 
        ///     _myxy.Workflow["WFName"]
        ///     _myxy.Profile["ProfileName"] 
        ///     access the variable p_alert_loglevel via _myxy.Profile["ProfileName"].Get<string>("p_alert_loglevel") 
        ///     or set it via _myxy.Profile["ProfileName"].Get("p_alert_loglevel", value)
        /// d) read out all data in the Theme block via:
        ///     _myxy.Theme["themeName"]
        ///     read the JQuery version for instance via  _myxy.Theme["âUIControls"].Get<string>("p_jquery_mobile_version") 
        ///     or set a variable via _myxy.Theme["âUIControls"].Set("p_jquery_mobile_version", value)
        /// e) access the resultsdata via 
        ///     _myxy.Results["thisRuleId"] // returns the Results in the ruleblock
        ///     or _myxy.Results["thisRuleId.mythread"] // returns all message in thread mythread 
        ///     or _myxy.Results["thisRuleId.*.myInstance] // returns all message in this instance over all threads
        /// f) Same as with .Results  work _myxy.Config, _myxy.Subject and _myxy.Workflows
        /// </summary>
        [Import]
        private IProfileData _profileData;

        /// <summary>
        /// Can be used to access / modify runtime workflow data, such as:
        /// - Information about the InfoPackage (if available) .. such as name, path, id etc.
        /// - all Variables defined in the current context (Get and Set)
        /// - UI Elements (for instance progress bars)
        /// - the actual visual (object pool)
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// What Licenses do I have
        /// </summary>
        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Initialize creates this from the imported profile and runtime data. Every export method
        /// dereferences it at once, so calling a check before Initialize throws a
        /// NullReferenceException.
        /// </summary>
        private Extension Extension;


        // Special FDA scenarios
        private static Dictionary<string, int> _maxFileSize;

        /// <summary>
        /// Every WorkflowExtensionExport attribute in this class carries these values, so changing
        /// them moves all the checks together.
        /// </summary>
        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "FDA";

        // Generic parameter names
        private const string P_XML_FILE = "xml_file";
        /// <summary>
        /// Shared parameter name. Checks that read it through GetParamResolved with default "true"
        /// also turn an empty value back into "true". BuildCurrentView reads it through GetParam
        /// with default "false".
        /// </summary>
        private const string P_PARSE_DTD = "parse_dtd";

        /// <summary>
        /// Workflow variable names shared by the form checks. CheckApplicationForm_FDA_DTD_3x
        /// builds FDA_APPNO as '|'-joined records that CompareApplicationNumbers_FDA_DTD_32 splits,
        /// so the comparison only has data after that check has run.
        /// </summary>
        private const string FDA_APPNO = "fda_application_number";
        private const string FDA_SUBDATE = "fda_submission_date";

        /// <summary>
        /// License key named by every export attribute in this class.
        /// </summary>
        private const string LIC_KEY_US_ECTD = "US_eCTD";

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{17B821F1-DF85-441F-A473-DA6AA590DB91}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Examine Regulatory Activity (3.3)",
             Parameters = "xml_file," +
                          "app_number," +
                          "parse_dtd," +
                          "save_result_to_var," +
                          "save_result_to_file," +
                          "sequence_list," +
                          "group_child_submission_id",
             LicKey = LIC_KEY_US_ECTD)]
        public void ExamineRegulatoryActivity(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            const string P_APP_NUMBER = "app_number";
            const string P_SEQUENCE_LIST = "sequence_list";
            const string P_SAVE_RESULT_TO_VAR = "save_result_to_var";
            const string P_SAVE_RESULT_TO_FILE = "save_result_to_file";
            const string P_CHILD_SUBMISSION = "group_child_submission_id";

            const string RV_REG_ACT = "r_regulatory_activity";

            // Picks the implementation of the rule whose parameters apply to this call. Every
            // later lookup combines that implementation's ActionParameters with modParams.
            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var fileFullPath = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_number
            var appNoCurrent = Extension.GetParamResolved(P_APP_NUMBER, parameters, modParams);

            // Parameter handling: parse_dtd
            var parseDTDstr = Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true");
            // An empty resolved value, not only a missing one, is mapped to "true", so DTD parsing
            // stays on unless it is switched off explicitly.
            if (String.IsNullOrEmpty(parseDTDstr)) parseDTDstr = "true";
            var parseDTD = Misc.BoolFromString(parseDTDstr);

            // Parameter handling: sequence_list
            string sequenceList = Extension.GetParamResolved(P_SEQUENCE_LIST, parameters, modParams).Trim();

            // Parameter handling: save_result_to_var
            var saveResultToVars = Extension.GetParamResolved(P_SAVE_RESULT_TO_VAR, parameters, modParams).Trim();

            // Parameter handling: save_result_to_file
            var saveToFile = Extension.GetParamResolved(P_SAVE_RESULT_TO_FILE, parameters, modParams).Trim();

            // Parameter handling: group_child_submission_id
            string grpChildSubmId = Extension.GetParamResolved(P_CHILD_SUBMISSION, parameters, modParams);

            // Replaces the parameter with the index file resolved from a backbone key or the given
            // path. An empty result means no index file exists, and the check ends without output.
            fileFullPath = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, fileFullPath, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(fileFullPath)) return;

            // read us-regional
            XmlDocument xDocUsReg = Extension.GetXmlDocument(fileFullPath, parseDTD, rule);
            // The document and the namespace manager are loaded separately. If either is null, the
            // error is logged and nothing is saved to file or variable.
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(fileFullPath, parseDTD);

            if (nsmgr == null || xDocUsReg == null)
            {
                Logger.Error(handler => handler("Could not load file {0}", fileFullPath));
                return;
            }
            // Ends up null when no sequence list is given or when it fails to load. The
            // previous/next lookups then search only the folders on disk.
            XmlDocument xRepositorySequences = new XmlDocument(); // will contain seq numbers from sequencelist.xml

            if (!String.IsNullOrEmpty(sequenceList))
            {
                // read sequence list
                try
                {
                    // DTD parsing is off for the sequence list, whatever parse_dtd says for the
                    // index files.
                    xRepositorySequences = Extension.GetXmlDocument(sequenceList, false, rule);
                }
                catch (Exception e)
                {
                    Logger.Error("Could not load sequence list. ", e);
                    xRepositorySequences = null;
                }
            }
            else
            {
                xRepositorySequences = null;
            }

            // Working copy of the index path. In the grouped-child case it is rewritten to point
            // into the parent application's folder before neighbouring sequences are searched.
            string fileFullPathCurrent = fileFullPath;
            XmlDocument xRegAct = new XmlDocument();
            // Result document: a bare root that receives the current application element and then
            // each matching element from other sequences, in the order the walks find them.
            xRegAct.AppendChild(xRegAct.CreateElement("root"));

            // take current appl from us-regional
            XmlNode nAppCur = xDocUsReg.SelectSingleNode("//application[contains('" + appNoCurrent + "',application-information/application-number)]");
            // XPath contains() tests whether the parameter text contains the element's number, so
            // a parameter such as "123456,654321" matches either application. With a grouped child
            // id, only an application that also has a submission-id is accepted.
            if (!String.IsNullOrEmpty(grpChildSubmId))
            {
                nAppCur = xDocUsReg.SelectSingleNode("//application[contains('" + appNoCurrent + "',application-information/application-number)][submission-information/submission-id]");
            }
            string subIdCur = "";
            // InnerText throws if submission-id is missing; nothing catches that here. ImportNode
            // copies the element into xRegAct, and nAppCur then refers to the copy, which the next
            // step reads sequence-number from.
            if (nAppCur != null)
            {
                subIdCur = nAppCur.SelectSingleNode("submission-information/submission-id").InnerText;
                nAppCur = xRegAct.ImportNode(nAppCur, true);
                xRegAct.DocumentElement.AppendChild(nAppCur);
            }
            else
            {
                // No matching application in us-regional means no output at all: the save-to-file
                // and save-to-variable steps below are skipped.
                return;
            }
            // seqNoOrg keeps the starting sequence, because the backward walk moves seqNoCurrent
            // by ref and the forward walk has to start again from here.
            string seqNoCurrent = nAppCur.SelectSingleNode("submission-information/sequence-number").InnerText;  
            string seqNoOrg = seqNoCurrent;

            string indexFilePrevious = "";
            bool bReady = false;
            int iLoop = 0;

            string dirCurrent = null;
            string dirParent = null;

            // When submission-id equals the current sequence-number, neither walk runs and the
            // output holds just the current application.
            if (!subIdCur.Equals(seqNoCurrent))
            {
                // If grouped child submission, rename to addendums
                if (!String.IsNullOrEmpty(grpChildSubmId))
                {
                    // Grouped child: the paths are re-pointed from the child folder to the parent
                    // application's folder before searching.
                    dirCurrent = Extension.GetVariable<string>("r_app_path", "");
                    dirParent = Extension.GetVariable<string>("r_app_name", "");
                    // Keeps the leading letters of r_app_name and appends the application number.
                    // For example, "ind000111" with appNoCurrent "123456" becomes "ind123456".
                    dirParent = System.Text.RegularExpressions.Regex.Match(dirParent, "(?i)^[a-z]*").Value + appNoCurrent;
                    dirCurrent = dirCurrent.Replace(Extension.GetVariable<string>("r_app_name", ""), dirParent);
                    // Slashes are normalised first so that the replace matches. For example,
                    // ...\ind000111\0003\... becomes ...\ind123456\<seqNoCurrent>\..., where 0003
                    // stands for r_app_sequence.
                    fileFullPathCurrent = fileFullPathCurrent.Replace('/', '\\').Replace(Extension.GetVariable<string>("r_app_name", "") + "\\" + Extension.GetVariable<string>("r_app_sequence", ""), dirParent + "\\" + seqNoCurrent);
                }
                // Backward walk. Each call moves seqNoCurrent to the next lower sequence that has
                // an index file, so a false return from ProcessRegActSequence just continues below
                // it. The value "-1" means no lower file is left. The counter caps the walk at
                // 10000 iterations.
                while ((!bReady) && (iLoop++ < 10000)) // 10000 = load max 10000 previous files
                {
                    indexFilePrevious = GetPreviousIndexFile(ref seqNoCurrent, fileFullPathCurrent, dirCurrent, seqNoOrg, xRepositorySequences);
                    if (indexFilePrevious.Length > 0)
                    {
                        if (indexFilePrevious.Equals("-1"))
                        {
                            bReady = true;// (1st) Stop condition (previous does not exist any more)
                        }
                        else
                        {
                            // ProcessRegActSequence copies a matching application into xRegAct and
                            // returns true once it reaches the sequence whose number equals the
                            // submission id.
                            bReady = ProcessRegActSequence(rule, indexFilePrevious, parseDTD, subIdCur, xRegAct, appNoCurrent);
                        }
                    }
                }
                // Restored so that the forward walk starts from the same sequence as the backward
                // one.
                seqNoCurrent = seqNoOrg;

                string indexFileNext = "";

                bReady = false;
                iLoop = 0;
                // Forward walk, mirroring the backward one through GetNextIndexFile. It stops on
                // "-1", on a true result, or after 10000 iterations.
                while ((!bReady) && (iLoop++ < 10000))
                {
                    indexFileNext = GetNextIndexFile(ref seqNoCurrent, fileFullPathCurrent, dirCurrent, seqNoOrg, xRepositorySequences);
                    if (indexFileNext.Length > 0)
                    {
                        if (indexFileNext.Equals("-1"))
                        {
                            bReady = true;
                        }
                        else
                        {
                            bReady = ProcessRegActSequence(rule, indexFileNext, parseDTD, subIdCur, xRegAct, appNoCurrent);
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(saveToFile))
            {
                try
                {
                    // A save failure is only logged, so the variable output below still runs.
                    xRegAct.Save(saveToFile);
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("Could not save file for regulatory activity: {0}", saveToFile), e);
                }
            }

            if (!String.IsNullOrEmpty(saveResultToVars))
            {
                // The bare variable holds the name of a second variable, name + "_", which
                // receives the XML text. For example, "r_ra" holds "r_ra_", and "r_ra_" holds the
                // OuterXml.
                Extension.SetVariable<string>(saveResultToVars, saveResultToVars + "_"); // declare as type XmlDocument 
                Extension.SetVariable<string>(saveResultToVars + "_", xRegAct.OuterXml);
            }
        }

        /// <summary>
        /// Loads one neighbouring index file and imports its application element into xRegAct when
        /// it has the same submission id. Returns true when that file's sequence-number equals the
        /// submission id, which ends the caller's walk. Any exception is logged and yields false,
        /// so the walk steps on to the next file.
        /// </summary>
        private bool ProcessRegActSequence(IWorkflowActivity rule, string indexFile, bool parseDTD, string submissionId, XmlDocument xRegAct, string appNoCurrent)
        {
            try
            {
                // Load xml
                XmlDocument xDoc = Extension.GetXmlDocument(indexFile, parseDTD, rule);
                XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

                // An unloadable file returns false rather than stopping the walk, so the caller
                // moves on to the next sequence.
                if (nsmgr == null || xDoc == null)
                {
                    Logger.Error(handler => handler("Could not load file {0}", indexFile));
                    return false;
                }

                bool startedIn201 = false;

                // A file counts as DTD 2.01 when its fda-regional dtd-version contains "2.".
                // Without that attribute, the raw file text must mention us-regional-v2-01.dtd.
                XmlNode nDtdVersion = xDoc.SelectSingleNode("//fda-regional:fda-regional/@dtd-version", nsmgr);
                if (nDtdVersion != null && nDtdVersion.InnerText.Contains("2.")) startedIn201 = true;
                // The whole file is read again as text only when the attribute is absent.
                if (nDtdVersion == null && File.ReadAllText(indexFile).Contains("us-regional-v2-01.dtd")) startedIn201 = true;

                // Files of the older format have no application elements, so only the admin
                // sequence-number is compared. A match appends an empty startedIn201 marker to the
                // result and stops the walk; any other 2.01 file returns false.
                if (startedIn201)
                {
                    // cc/paper file (DTD 2.01)
                    XmlNode n = xDoc.SelectSingleNode("//admin/application-information/submission/sequence-number");
                    if (n != null)
                    {
                        if (n.InnerText.Equals(submissionId))
                        {
                            // OK - Needed for Alt Root directory path calc
                            xRegAct.DocumentElement.AppendChild(XmlHelper.Child(xRegAct, "startedIn201", ""));
                            return true;
                        }
                    }
                    return false;
                }

                // Uses the same contains() test as the caller, so the parameter text has to
                // contain this file's application number.
                XmlNode nAppPrevious = xDoc.SelectSingleNode("//application[contains('" + appNoCurrent + "',application-information/application-number)]");
                if (nAppPrevious != null)
                {
                    // Only applications with the same submission-id are imported. A missing
                    // submission-id throws NullReferenceException, which the outer catch logs.
                    if (nAppPrevious.SelectSingleNode("submission-information/submission-id").InnerText.Equals(submissionId))
                    {
                        nAppPrevious = xRegAct.ImportNode(nAppPrevious, true);
                        xRegAct.DocumentElement.AppendChild(nAppPrevious);
                    }
                    // Read from the imported copy when the node was imported, otherwise from the
                    // original node. The walk stops at the sequence whose number equals the
                    // submission id.
                    if (nAppPrevious.SelectSingleNode("submission-information/sequence-number").InnerText.Equals(submissionId))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            return false;
        }
        
        // Remember, used in RA determination
        private string GetPreviousIndexFile(ref string currentSequence, string orgIndexFile, string appDirChild, string seqNoOrg, XmlDocument xRepositorySequences)
        {
            // Lowest sequence to search, taken from the workflow. If the variable is unset, it
            // defaults to "0000".
            var strSeqInitial = Extension.GetVariable<string>("r_app_sequence_initial", "0000");

            // Returning "-1" makes the caller's loop stop, the same as when no lower file exists.
            if (!Misc.IsNumeric(currentSequence))
            {
                return "-1";
            }

            int iSeq = Convert.ToInt32(currentSequence);

            int iSeqInitial = 0;
            // A non-numeric initial value leaves iSeqInitial at 0, so the search goes down to
            // 0000.
            int.TryParse(strSeqInitial, out iSeqInitial);
            // An application that normally starts at 0001 but has a 0000 folder on disk is
            // searched down to 0000. For example, current "0005" with initial "0001" and no 0000
            // file checks 0004, 0003, 0002 and 0001.
            if (strSeqInitial.Equals("0001") && File.Exists(GetSpecifiedIndexFile("0000", orgIndexFile, appDirChild, seqNoOrg)))
            {
                iSeqInitial = 0;
            }
            for (int i = iSeq - 1; i >= iSeqInitial; i--)
            {

                // The "0000" format pads the number to four digits, so 7 becomes "0007", matching
                // the folder names.
                string indexFile = GetSpecifiedIndexFile(i.ToString("0000"), orgIndexFile, appDirChild, seqNoOrg);

                if (String.IsNullOrEmpty(indexFile) && xRepositorySequences != null)
                {
                    XmlNode n = xRepositorySequences.SelectSingleNode("//sequence[.='" + i.ToString("0000") + "']");
                    if (n != null)
                    {
                        // lookup in sequencelist
                        try
                        {
                            // A missing grouped_folder attribute makes .Value throw. The empty
                            // catch then skips this candidate, and the loop tries the next lower
                            // number.
                            string groupFolder = n.Attributes["grouped_folder"].Value;
                            if (!String.IsNullOrEmpty(groupFolder))
                            {
                                indexFile = Path.Combine(Extension.GetVariable<string>("r_app_path_parent"), groupFolder, "m1", "us", "us-regional.xml");
                            }
                        }
                        catch {}
                    }
                }
                // The first (highest) hit wins. The ref parameter moves to that sequence, so the
                // next call continues below it.
                if (!string.IsNullOrEmpty(indexFile))
                {
                    currentSequence = i.ToString("0000");
                    return indexFile;
                }
            }
            // Nothing found down to the initial sequence.
            return "-1";
        }

        /// <summary>
        /// Upward counterpart of GetPreviousIndexFile, with the same disk-then-sequence-list
        /// lookup. It returns the first existing file above currentSequence and moves
        /// currentSequence to it, or "-1".
        /// </summary>
        private string GetNextIndexFile(ref string currentSequence, string orgIndexFile, string appDirChild, string seqNoOrg, XmlDocument xRepositorySequences)
        {
            var strSeqInitial = Extension.GetVariable<string>("r_app_sequence_initial", "0000");

            if (!Misc.IsNumeric(currentSequence))
            {
                return "-1";
            }
            int iSeq = Convert.ToInt32(currentSequence);
            // Sequence folder names have four digits, so 9999 is the highest candidate.
            for (int i = iSeq + 1; i < 10000; i++)
            {
                string indexFile = GetSpecifiedIndexFile(i.ToString("0000"), orgIndexFile, appDirChild, seqNoOrg);
                if (String.IsNullOrEmpty(indexFile) && xRepositorySequences != null)
                {
                    XmlNode n = xRepositorySequences.SelectSingleNode("//sequence[.='" + i.ToString("0000") + "']");
                    if (n != null)
                    {
                        // lookup in sequencelist
                        try
                        {
                            string groupFolder = n.Attributes["grouped_folder"].Value;
                            if (!String.IsNullOrEmpty(groupFolder))
                            {
                                // Grouped sequences from the list resolve to the us-regional.xml
                                // of their group folder under r_app_path_parent.
                                indexFile = Path.Combine(Extension.GetVariable<string>("r_app_path_parent"), groupFolder, "m1", "us", "us-regional.xml");
                            }
                        }
                        catch {}
                    }
                }
                if (!string.IsNullOrEmpty(indexFile))
                {
                    // Later calls continue above the sequence returned here.
                    currentSequence = i.ToString("0000");
                    return indexFile;
                }
            }
            return "-1";
        }

        /// <summary>
        /// Maps an index file of one sequence to the same file in another sequence, trying the main
        /// application folder first and then each alternative root from r_alternative_root_paths.
        /// Returns the current file unchanged when it already belongs to the requested sequence.
        /// Returns "" when no candidate exists on disk or every candidate equals the current path.
        /// </summary>
        public string GetSpecifiedIndexFile(string sequence, string currentIndexFile, string childAppPath, string childSeq)
        {
            string newPath = "";
            string strSeqCurrent;
            string strAppPath;
            string[] strAltRootDirs = null;
            string strAltRootDirsPar;
            // If childAppPath is null, the method falls back to the r_app_path workflow variable.
            // Backslashes are used so that the string replacements below line up.
            strAppPath = ((childAppPath == null) ? Extension.GetVariable<string>("r_app_path") : childAppPath).Replace('/', '\\');
            strAltRootDirsPar = Extension.GetVariable<string>("r_alternative_root_paths", "");
            // The alternative roots are '|'-separated and lowercased here. Empty entries from
            // doubled or trailing separators are skipped further down.
            if (!String.IsNullOrEmpty(strAltRootDirsPar)) strAltRootDirs = strAltRootDirsPar.ToLower().Split('|');
            // The sequence folder name that the current path is expected to contain. It comes from
            // the caller when given, otherwise from r_app_sequence.
            strSeqCurrent = (childSeq == null) ? Extension.GetVariable<string>("r_app_sequence", "") : childSeq;
            // The sequence the current file actually lies in, as eCTD.GetSequenceFromFilePath
            // reports it for this app path and these alternative roots.
            string seq = eCTD.GetSequenceFromFilePath(currentIndexFile, strAppPath, strAltRootDirsPar);
            // The trailing backslash makes the replacement match a whole folder name:
            // "…\nda1\0003" is replaced, but not a folder such as "…\nda10003".
            if (!strAppPath.EndsWith("\\")) strAppPath += "\\";

            currentIndexFile = currentIndexFile.Replace('/', '\\');
            if (seq.Equals(sequence))
                return currentIndexFile;

            // Main-root case. For example, current "C:\apps\nda1\0003\index.xml" with app path
            // "C:\apps\nda1\", strSeqCurrent "0003" and sequence "0002" gives
            // "C:\apps\nda1\0002\index.xml".
            if (currentIndexFile.StartsWith(strAppPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // in main Root
                newPath = currentIndexFile.Replace(strAppPath + strSeqCurrent, strAppPath + sequence);
                // A candidate is accepted only if it exists and differs from the input; otherwise
                // the next location is tried.
                if (File.Exists(newPath) && (!newPath.Equals(currentIndexFile))) return newPath;

                // also check altrootdirs
                if ((null != strAltRootDirs) && (strAltRootDirs.Length > 0))
                {
                    foreach (string alternativeDir in strAltRootDirs)
                    {
                        if (string.IsNullOrEmpty(alternativeDir))
                        {
                            continue;
                        }

                        // The same swap into each alternative root, for when the requested
                        // sequence was delivered outside the main folder. A trailing backslash is
                        // added when missing.
                        newPath = currentIndexFile.Replace(strAppPath + strSeqCurrent, (!alternativeDir.EndsWith("\\") ? alternativeDir + "\\" : alternativeDir) + sequence);
                        if (File.Exists(newPath) && (!newPath.Equals(currentIndexFile))) return newPath;
                    }
                }
            }
            // The current file lies under an alternative root. Three swaps are tried in order: the
            // same alternative root, the main application folder, and every alternative root.
            if ((null != strAltRootDirs) && (strAltRootDirs.Length > 0))
            {
                foreach (string alternativeDir in strAltRootDirs)
                {
                    if (string.IsNullOrEmpty(alternativeDir))
                    {
                        continue;
                    }

                    // StartsWith compares case-insensitively, so the lowercased root list still
                    // matches paths in any case.
                    if (currentIndexFile.StartsWith(alternativeDir, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(alternativeDir))
                    {
                        // in alternative Rootdir
                        newPath = currentIndexFile.Replace(Path.Combine(alternativeDir, seq), Path.Combine(alternativeDir, sequence));
                        if (File.Exists(newPath) && (!newPath.Equals(currentIndexFile))) return newPath;

                        // Maps a sequence stored under an alternative root back into the main
                        // application folder.
                        newPath = currentIndexFile.Replace(Path.Combine(alternativeDir, seq), Path.Combine(strAppPath, sequence));

                        if (File.Exists(newPath) && (!newPath.Equals(currentIndexFile))) return newPath;
                        // This inner loop does not skip empty entries, so an empty alternative
                        // root yields a relative candidate path that File.Exists evaluates against
                        // the working directory.
                        foreach (string strAltDir in strAltRootDirs)
                        {
                            newPath = currentIndexFile.Replace(Path.Combine(strAppPath, seq), Path.Combine(strAltDir, sequence));
                            if (File.Exists(newPath) && (!newPath.Equals(currentIndexFile))) return newPath;
                        }
                    }
                }
            }
            // Callers treat the empty string as "no file for this sequence".
            return "";
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{643A2A98-7E36-4EED-9FDB-0B392F1E7840}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Build Current View",
             Parameters = "application_path," +
                          "xpath," +
                          "save_success_to," +
                          "save_error_to," +
                          "reset_current_view," +
                          "save_currentview_to_folder," +
                          "save_currentview_to_var," +
                          "report_error," +
                          "grouping_app,grouping_seq," +
                          "sequence,parse_dtd," +
                          "file_types," +
                          "application_provider_sequences",
            LicKey = LIC_KEY_US_ECTD)]
        public void BuildCurrentView(IWorkflowActivity act, Dictionary<string, ActionParam> modParams)
        {
            // Parameter names for this check. Each value below is resolved through the workflow,
            // so a parameter may contain variable references.
            const string P_APP_PATH = "application_path";
            const string P_X_PATH = "xpath";
            const string P_SAVE_SUCCESS_TO = "save_success_to";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_RESET_CURR_VIEW = "reset_current_view";
            const string P_SAVE_CURR_VIEW_TO = "save_currentview_to_folder";
            const string P_SAVE_CURR_VIEW_TO_V = "save_currentview_to_var";
            const string P_REPORT_ERROR = "report_error";
            const string P_GROUPING_APP = "grouping_app";
            const string P_GROUPING_SEQ = "grouping_seq";
            const string P_SEQUENCE = "sequence";
            const string P_FILE_TYPES = "file_types";
            const string P_SEQ_PROVIDER = "application_provider_sequences";

            // Selects the implementation whose parameters apply to this call, as in the other
            // checks.
            int actionIndex = Extension.GetActionParamsIndex(act, modParams);
            var parameters = act.Implementations[actionIndex].ActionParameters;

            // Parameter handling: application_path
            string strAppPath = Extension.GetParamResolved(P_APP_PATH, parameters, modParams);

            // Parameter handling: sequence
            string seqNo = Extension.GetParamResolved(P_SEQUENCE, parameters, modParams);

            // Parameter handling: save_success_to
            var strSaveSuccessToVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();

            // Parameter handling: save_error_to
            var strSaveErrorToVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();

            // Parameter handling: reset_current_view
            bool bResetCurrentView = Misc.BoolFromString(Extension.GetParamResolved(P_RESET_CURR_VIEW, parameters, modParams, false, "false"));

            // Parameter handling: save_currentview_to_folder
            string saveCurViewToFolder = Extension.GetParamResolved(P_SAVE_CURR_VIEW_TO, parameters, modParams).Trim();

            // Parameter handling: save_currentview_to_var
            string saveCurViewToVar = Extension.GetParamResolved(P_SAVE_CURR_VIEW_TO_V, parameters, modParams).Trim();

            // Parameter handling: report_error
            bool bReportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, parameters, modParams, "false"));

            // Parameter handling: xpath
            string strXPath = Extension.GetParamResolved(P_X_PATH, parameters, modParams).Trim();

            // Parameter handling: grouping via application number / sequence
            string groupingApp = Extension.GetParamResolved(P_GROUPING_APP, parameters, modParams).Trim();
            string groupingSeq = Extension.GetParamResolved(P_GROUPING_SEQ, parameters, modParams).Trim();

            // Unlike most checks in this class, DTD parsing defaults to false here.
            bool bParseDTD = Misc.BoolFromString(Extension.GetParam(P_PARSE_DTD, parameters, modParams, "false"));

            string fileTypes = Extension.GetParamResolved(P_FILE_TYPES, parameters, modParams).Trim();

            string appProviderSequences = Extension.GetParamResolved(P_SEQ_PROVIDER, parameters, modParams).Trim();

            // Without file_types, only .xpt and .xml leaves enter the current view. The list is
            // comma-separated and matched against file name endings, ignoring case.
            if (String.IsNullOrEmpty(fileTypes)) fileTypes = ".xpt,.xml";

            if (String.IsNullOrEmpty(strXPath))
            {
                // Default selection: leaves under the listed module 4 and module 5 study-report
                // sections. Leaves without an operation attribute are handled in
                // UpdateCurrentView.
                strXPath = "//leaf[ancestor::m4-2-3-1-single-dose-toxicity or " +
                           "ancestor::m4-2-3-2-repeat-dose-toxicity or " +
                           "ancestor::m4-2-3-4-carcinogenicity or " +
                           "ancestor::m5-3-1-1-bioavailability-study-reports or " +
                           "ancestor::m5-3-1-2-comparative-ba-and-bioequivalence-study-reports or " +
                           "ancestor::m5-3-3-1-healthy-subject-pk-and-initial-tolerability-study-reports or " +
                           "ancestor::m5-3-3-2-patient-pk-and-initial-tolerability-study-reports or " +
                           "ancestor::m5-3-3-3-intrinsic-factor-pk-study-reports or " +
                           "ancestor::m5-3-3-4-extrinsic-factor-pk-study-reports or " +
                           "ancestor::m5-3-4-reports-of-human-pharmacodynamics-pd-studies or " +
                           "ancestor::m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication or " +
                           "ancestor::m5-3-5-2-study-reports-of-uncontrolled-clinical-studies]";
            }

            // The last path segment is the application folder name, which becomes the current-view
            // file name prefix.
            string strAppName = Path.GetFileName(strAppPath);

            // Initialize a variable for current sequence in case it is missing
            if (String.IsNullOrEmpty(seqNo))
                seqNo = Extension.GetVariable<string>("r_app_sequence", "");

            // Initialize a variable for path to current view as needed
            if (String.IsNullOrEmpty(saveCurViewToFolder))
                saveCurViewToFolder = Extension.GetVariable<string>("p_path_current_view", "");
            // The folder may contain workflow variable references. They are expanded here, after
            // the p_path_current_view fallback.
            saveCurViewToFolder = _runtimeData.ResolveVariables(saveCurViewToFolder, false, 0);

            // For example, an application path ending in "nda123456" yields
            // "<folder>\nda123456_CurrentView.xml".
            string xCurrentViewFile = Path.Combine(saveCurViewToFolder, strAppName + "_CurrentView.xml");
            // Published before the build starts, so later checks can find the file path even
            // though the file itself is only written at the end.
            Extension.SetVariable<string>("r_currentview_file", xCurrentViewFile);

            // The sequence already stored in a loaded view. Sequences up to it are skipped, so
            // only newer ones are merged in.
            string prevSeq = ""; // just in addendum scenario, ends CurView-Build with previous seq
            XmlDocument xCurrentView = new XmlDocument();

            // A new, empty view is built when there is no folder to load from or a reset is
            // requested. The root's sequence attribute is filled in at the end.
            if ((String.IsNullOrEmpty(saveCurViewToFolder)) | (bResetCurrentView))
            {
                // Create new CurrentView
                xCurrentView.AppendChild(XmlHelper.Child(xCurrentView, "root", "",
                                                                XmlHelper.Attr(xCurrentView, "sequence", "")));
                Logger.Info("Building NEW CurrentView ...");
            }
            else
            {
                // Load CurrentView dynamically in directory specified
                try
                {
                    // A stored view is reused only when it exists. Otherwise an empty root is
                    // created.
                    if (File.Exists(xCurrentViewFile))
                    {
                        // CurrentView exists, get sequence
                        xCurrentView.Load(xCurrentViewFile);
                        prevSeq = XmlHelper.GetXmlValue(xCurrentView.DocumentElement, "@sequence");
                        // The comparison is on strings, which orders four-digit padded numbers the
                        // same way as numbers. For example, seqNo "0003" against a stored "0005"
                        // forces a reset, because the view already contains newer sequences.
                        bResetCurrentView = bResetCurrentView || seqNo.CompareTo(prevSeq) < 0;
                        if (bResetCurrentView)
                        {
                            Logger.Info("Resetting CurrentView ..." + seqNo + " " + prevSeq);
                            // Clearing prevSeq makes the loop below rebuild from the oldest
                            // sequence.
                            prevSeq = "";
                            xCurrentView = new XmlDocument();
                            xCurrentView.AppendChild(XmlHelper.Child(xCurrentView, "root", "",
                                                    XmlHelper.Attr(xCurrentView, "sequence", "")));
                        }
                    }
                    else
                    {
                        xCurrentView.AppendChild(XmlHelper.Child(xCurrentView, "root", "",
                                                 XmlHelper.Attr(xCurrentView, "sequence", "")));
                    }
                }
                catch (Exception e)
                {
                    // A load failure is logged at info level and the build continues with whatever
                    // xCurrentView holds.
                    Logger.Info("Could not load " + xCurrentViewFile, e);
                }
            }

            // declare output variable for CurView, as XML Document type
            if (!String.IsNullOrEmpty(saveCurViewToVar))
                Extension.SetVariable<string>(saveCurViewToVar, "");

            // declare output variable for CurView successfully
            if (!String.IsNullOrEmpty(strSaveSuccessToVar))
                Extension.SetVariable<string>(strSaveSuccessToVar, "true");

            // Go through all application directories
            SortedDictionary<string, string> dirAppChilds = new SortedDictionary<string, string>();

            // The keys are sequence folder names and the values are full paths. SortedDictionary
            // enumerates the keys in ascending order, which gives the oldest-to-newest processing
            // the merge depends on.
            if (String.IsNullOrEmpty(groupingApp))
            {
                dirAppChilds = Extension.GetListOfAllSequenceFolders(strAppPath);
            }
            else
            {
                // GetListOfAllSequenceFoldersEx adds sequence folders from alternative roots as
                // well.
                dirAppChilds = GetListOfAllSequenceFoldersEx(strAppPath, seqNo);
            }

            // Extra sequences supplied as XML: each /root/sequence element has the sequence as its
            // text and a path in its first attribute. A folder found on disk with the same key
            // takes precedence.
            if (!String.IsNullOrEmpty(appProviderSequences))
            {
                XmlDocument xProviderSeqDoc = new XmlDocument();
                xProviderSeqDoc.LoadXml(appProviderSequences);
                foreach (XmlNode nProviderSeq in xProviderSeqDoc.SelectNodes("/root/sequence"))
                {
                    if (!dirAppChilds.ContainsKey(nProviderSeq.InnerText))
                    {
                        dirAppChilds.Add(nProviderSeq.InnerText, nProviderSeq.Attributes[0].Value);
                    }
                }
            }

            // For example, with a stored view at "0003", seqNo "0006" and folders 0000 to 0008,
            // only 0004, 0005 and 0006 are processed.
            foreach (KeyValuePair<string, string> dAppChildDir in dirAppChilds)
            {
                if ((!String.IsNullOrEmpty(prevSeq) && (dAppChildDir.Key.CompareTo(prevSeq) <= 0)))
                {
                    // go to next (older) sequence as we are working in addendum scenario and old sequences will not be changed
                    continue;
                }
                // Keys are in ascending order, so the first key beyond the current sequence ends
                // the loop.
                if (dAppChildDir.Key.CompareTo(seqNo) > 0)
                {
                    // do not go to sequences newer than the current sequence
                    break;
                }
                // The parent of the sequence folder is the root that holds it. For example,
                // "D:\alt\nda1\0004" becomes "D:\alt\nda1", which ProcessSequence combines back
                // with the key.
                var strAppPathChild = Path.GetDirectoryName(dAppChildDir.Value);
                Logger.Info("Calculating current view, sequence " + dAppChildDir.Key);
                ProcessSequence(act, strAppPathChild, dAppChildDir.Key, strXPath, xCurrentView, bParseDTD, fileTypes);
            }

            // Special scenario grouped submissions
            if (!String.IsNullOrEmpty(groupingApp) && !String.IsNullOrEmpty(groupingSeq))
            {
                Logger.Info("Calculating current view, sequence " + seqNo);
                // The grouped sequence is merged last, from a sibling application folder named by
                // grouping_app, so its operations apply on top of all regular sequences.
                ProcessSequence(act, Path.Combine(Path.GetDirectoryName(strAppPath), groupingApp), groupingSeq, strXPath, xCurrentView, bParseDTD, fileTypes);
            }

            // update current sequence attribute
            xCurrentView.DocumentElement.Attributes["sequence"].Value = seqNo;

            // Without a folder, the view is not written to disk and is only stored in the variable
            // below.
            if (!String.IsNullOrEmpty(saveCurViewToFolder)) xCurrentView.Save(xCurrentViewFile);

            if (!String.IsNullOrEmpty(saveCurViewToVar))
            {
                Extension.SetVariable<string>(saveCurViewToVar + "_", xCurrentView.OuterXml);
                // Same pointer pattern as elsewhere: the bare variable holds the name of the one
                // that carries the XML text.
                Extension.SetVariable<string>(saveCurViewToVar, saveCurViewToVar + "_");
            }
        }

        /// <summary>
        /// Merges one sequence into the view in two passes. First it applies the leaf operations
        /// selected by xPath and collects the study tagging files among them; then, with an
        /// ID-to-href map of all leaves in the index, it processes each collected file.
        /// </summary>
        private void ProcessSequence(IWorkflowActivity act, string appPath, string seqNo, string xPath, XmlDocument xCurrentView, bool parseDTD, string fileTypes)
        {
            // Process index file
            string indexFileFullPath = Path.Combine(appPath, seqNo, "index.xml");
            XmlDocument xIndex = Extension.GetXmlDocument(indexFileFullPath, parseDTD, act);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFileFullPath, parseDTD);
            // An unloadable sequence is logged and skipped. The rest of the build goes on without
            // its changes.
            if (xIndex == null || nsmgr == null)
            {
                Logger.Error("Error processing sequence " + appPath + "\\" + seqNo);
                return;
            }
            // The key is the full path of a study tagging file. Only the first leaf pointing at a
            // given file is kept.
            Dictionary<string, XmlNode> stfRef2Node = new Dictionary<string, XmlNode>();
            // cache references
            foreach (XmlNode nLeaf in xIndex.SelectNodes(xPath, nsmgr))
            {
                // Returns the file path when the leaf's file is a study tagging file. It returns
                // "" or null when the leaf was filtered out or is not such a file.
                string thisSTF = UpdateCurrentView(act, xCurrentView, appPath, seqNo, nsmgr, nLeaf, fileTypes);
                if (!string.IsNullOrEmpty(thisSTF) && !stfRef2Node.ContainsKey(thisSTF))
                {
                    stfRef2Node.Add(thisSTF, nLeaf);
                }
            }

            // The map covers every leaf of the index, not only the selected ones, because study
            // tagging files may refer to leaves in any section.
            Dictionary<string, string> id2href = new Dictionary<string, string>();
            foreach (XmlNode nLeaf in xIndex.SelectNodes("//leaf", nsmgr))
            {
                try
                {
                    if (nLeaf.Attributes["xlink:href"] == null)
                    {
                        // this can be the case if the leaf is a "modified" leaf and the new file has not been included 
                        // in the sequence yet (eCTD v3.2.2)
                        continue;
                    }
                    // Dictionary.Add throws on a duplicate ID, and a missing ID attribute throws
                    // too. The catch swallows both, so the first href for an ID is the one kept.
                    id2href.Add(nLeaf.Attributes["ID"].Value, nLeaf.Attributes["xlink:href"].Value);
                }
                catch
                {
                    // ignore
                }
            }

            foreach (KeyValuePair<string, XmlNode> kNode in stfRef2Node)
            {
                try
                {
                    // The progress text uses the leaf title. A leaf without a title throws, and
                    // the catch only skips the progress update.
                    act.ReportProgress("Calculating current view, sequence " + seqNo + " / " +  kNode.Value.SelectSingleNode("title").InnerText, -1, -1);
                }
                catch
                {}
                // Study tagging files are processed after all leaf operations of the sequence, so
                // the documents they refer to already have their entries in the view.
                ProcessStf(act, xCurrentView, appPath, seqNo, id2href, xIndex, kNode.Value, nsmgr, kNode.Key, fileTypes);
            }
        }

        /// <summary>
        /// This function is used to build / update a current view (incorporate leaf replacements, new leaves and deletions)
        /// </summary>
        /// <param name="act"></param>
        /// <param name="xCurrentView"></param>
        /// <param name="appPath"></param>
        /// <param name="seqNo"></param>
        /// <param name="nLeaf"></param>
        /// <param name="fileTypes"></param>
        /// <returns>used to identify an STF submissio that might be preset in a specific sequence. This can be used in subsequent logic</returns>
        private string UpdateCurrentView(IWorkflowActivity act, XmlDocument xCurrentView, string appPath, string seqNo, XmlNamespaceManager nsmgr, XmlNode nLeaf, string fileTypes)
        {
            // be aware: leaves without a operation attribute should not be caputured by the xpath above (see function caller). 
            string operation = XmlHelper.GetXmlValue(nLeaf, "@operation", nsmgr);
            // The href is resolved relative to the sequence folder, giving the absolute file path
            // stored in the view.
            string fileFullPath = Extension.BuildFullPath(Path.Combine(appPath, seqNo), XmlHelper.GetXmlValue(nLeaf, "@xlink:href", nsmgr), false);
            bool dovalid = false;

            // A delete operation always passes, whatever the file ending. For example, with
            // ".xpt,.xml", "data.xpt" passes and "report.pdf" is dropped unless it is being
            // deleted.
            foreach (string type in fileTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (fileFullPath.EndsWith(type, StringComparison.CurrentCultureIgnoreCase) || operation.Equals("delete"))
                {
                    dovalid = true;
                }
            }
            // The empty string tells the caller this leaf is not tracked.
            if (!dovalid)
            {
                return "";
            }
            
            string strTitle = XmlHelper.GetXmlValue(nLeaf, "title", nsmgr);

            /* 
             * If the leaf has been replaced in the current sequence, the file and title and sequence number shall be 
             * updated in the current view DXD
             */
            if (operation.Equals("new"))
            {
                // A new entry records the full path, the lowercased file name, the title, the
                // sequence and the leaf ID. The sequence-plus-ID pair is how later operations find
                // the entry again.
                XmlNode nDoc = xCurrentView.DocumentElement.AppendChild(XmlHelper.Child(xCurrentView, "document", ""));
                nDoc.AppendChild(XmlHelper.Child(xCurrentView, "file_path", fileFullPath));
                nDoc.AppendChild(XmlHelper.Child(xCurrentView, "file", new FileInfo(fileFullPath).Name.ToLower()));
                nDoc.AppendChild(XmlHelper.Child(xCurrentView, "title", strTitle));
                nDoc.AppendChild(XmlHelper.Child(xCurrentView, "sequence", seqNo));
                nDoc.AppendChild(XmlHelper.Child(xCurrentView, "id", XmlHelper.GetXmlValue(nLeaf, "@ID")));
            }
            else if (operation.Equals("delete"))
            {
                // when loaded from build just remove doc
                string modifiedFileRef = XmlHelper.GetXmlValue(nLeaf, "@modified-file", nsmgr);
                // The modified-file reference is resolved against the index file returned for the
                // "ich_" key. The sequence of the resolved path identifies the entry the operation
                // targets.
                string resolvedModFileRef = Extension.ResolveIndexReference(act, modifiedFileRef, Extension.GetIndexFileFromBackboneKeyOrFile(act, -1, "ich_", false), false);
                string modSeqNo = "";
                try
                {
                    modSeqNo = Extension.GetSequenceFromFilePath(resolvedModFileRef);
                }
                catch {}
                // If the targeted sequence cannot be worked out, nothing is removed, and null is
                // returned as for a non-tracked leaf.
                if (string.IsNullOrEmpty(modSeqNo))
                {
                    return null;
                }
                // The part after '#' is the leaf ID. For example, "../0001/index.xml#ID42" gives
                // "ID42". Without '#', IndexOf returns -1 and the whole reference is used.
                string modLeaf = modifiedFileRef.Substring(modifiedFileRef.IndexOf("#") + 1);
                // Deletion removes the entry only when both the sequence and the ID match an
                // existing document.
                XmlNode nDocument = xCurrentView.SelectSingleNode("//document[sequence='" + modSeqNo + "'][id='" + modLeaf + "']");
                if (nDocument != null)
                    nDocument.ParentNode.RemoveChild(nDocument);
            }
            else if (operation.Equals("replace") || operation.Equals("append"))
            {
                //  add a new doc, if current sequence contains replace (append) operation we want to replace (append) the document
                string modifiedFileRef = XmlHelper.GetXmlValue(nLeaf, "@modified-file", nsmgr);
                // Replace and append locate the targeted entry the same way as delete does.
                string resolvedModFileRef = Extension.ResolveIndexReference(act, modifiedFileRef, Extension.GetIndexFileFromBackboneKeyOrFile(act, -1, "ich_", false), false);
                string modSeqNo = "";
                try
                {
                    modSeqNo = Extension.GetSequenceFromFilePath(resolvedModFileRef);
                }
                catch { }
                string modLeaf = modifiedFileRef.Substring(modifiedFileRef.IndexOf("#") + 1);
                XmlNode nDocument = null;
                // With no resolvable sequence, nDocument stays null and the leaf is added as a new
                // entry below.
                if (!string.IsNullOrEmpty(modSeqNo))
                {
                    nDocument = xCurrentView.SelectSingleNode("//document[sequence='" + modSeqNo + "'][id='" + modLeaf + "']");
                }
                // so we found a document but have to replace or append?
                if (nDocument != null)
                {
                    // could update only for replace but for append it should not be existing anyway
                    nDocument.SelectSingleNode("title").InnerText = strTitle;
                    // The entry is updated in place, taking the new sequence and ID, so later
                    // operations that point at this leaf find it under its new identity.
                    nDocument.SelectSingleNode("file_path").InnerText = fileFullPath;
                    nDocument.SelectSingleNode("file").InnerText = new FileInfo(fileFullPath).Name.ToLower();
                    nDocument.SelectSingleNode("sequence").InnerText = seqNo;
                    nDocument.SelectSingleNode("id").InnerText = XmlHelper.GetXmlValue(nLeaf, "@ID");
                }
                else
                {
                    // not fount (OR append...)
                    XmlNode nDoc = xCurrentView.DocumentElement.AppendChild(XmlHelper.Child(xCurrentView, "document", ""));
                    // The target was not in the view: the leaf is still added, marked with an
                    // error code, ERR001 for append and ERR002 for replace.
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "file_path", fileFullPath));
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "file", new FileInfo(fileFullPath).Name.ToLower()));
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "title", strTitle));
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "sequence", seqNo));
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "id", XmlHelper.GetXmlValue(nLeaf, "@ID")));
                    nDoc.AppendChild(XmlHelper.Child(xCurrentView, "error", operation.Equals("append") ? "ERR001" : "ERR002"));
                }
            }

            // Only study tagging files are returned to the caller. All other tracked leaves return
            // null.
            if (IsSTF(fileFullPath))
                return fileFullPath;
            else
                return null;
        }

        /// <summary>
        /// Maps sequence folder names to full paths, gathered from the application folder and then
        /// from each '|'-separated alternative root in r_alternative_root_paths. If sequenceCurrent
        /// is empty, r_app_sequence is used.
        /// </summary>
        private SortedDictionary<string, string> GetListOfAllSequenceFoldersEx(string appPath, string sequenceCurrent)
        {
            SortedDictionary<string, string> dirAppChilds = new SortedDictionary<string, string>();

            if (dirAppChilds != null && dirAppChilds.Count > 0) return dirAppChilds;
            string strAltPaths = Extension.GetVariable<string>("r_alternative_root_paths", "");

            string[] strAltRootDirs = null;
            if (!string.IsNullOrEmpty(strAltPaths))
            {
                strAltRootDirs = strAltPaths.Split('|');
            }

            if (String.IsNullOrEmpty(sequenceCurrent)) sequenceCurrent = Extension.GetVariable<string>("r_app_sequence", "");
            // Only direct subfolders are listed, and each folder name becomes a sequence key.
            DirectoryInfo[] dirs = new DirectoryInfo(appPath).GetDirectories("*.*", SearchOption.TopDirectoryOnly);
            foreach (DirectoryInfo dir in dirs)
            {
                // With r_enforce_altroot set, the main folder contributes only the current
                // sequence. All other sequences must come from the alternative roots.
                if (Extension.GetVariable<bool>("r_enforce_altroot", false))
                {
                    if (!dir.Name.Equals(sequenceCurrent))
                    {
                        continue;
                    }
                }
                // Folder names within one directory are unique, so Add here meets no duplicate
                // key.
                dirAppChilds.Add(dir.Name, dir.FullName);
            }
            if (strAltRootDirs != null)
            {
                for (int i = 0; i < strAltRootDirs.Length; i++)
                {
                    if (string.IsNullOrEmpty(strAltRootDirs[i]))
                    {
                        continue;
                    }
                    try
                    {
                        DirectoryInfo[] dirsA = new DirectoryInfo(strAltRootDirs[i]).GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                        foreach (DirectoryInfo dirA in dirsA)
                        {
                            // A sequence already found keeps its main-folder path unless the
                            // override below applies.
                            if (!dirAppChilds.ContainsKey(dirA.Name))
                            {
                                dirAppChilds.Add(dirA.Name, dirA.FullName);
                            }
                            else if (Extension.GetVariable<bool>("r_enforce_altroot", false))
                            {
                                if (!dirA.Name.Equals(sequenceCurrent))
                                {
                                    // With r_enforce_altroot set, a sequence other than the
                                    // current one is taken from the alternative root, even though
                                    // the main folder also has it.
                                    dirAppChilds[dirA.Name] = dirA.FullName;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A missing or unreadable alternative root is logged, and the remaining
                        // roots are still scanned.
                        Logger.Error("Error checking alternative seq folder", e);
                    }
                }
            }

            return dirAppChilds;
        }

        /// <summary>
        /// Returns true for an existing non-XML file whose path starts with "stf", or for an XML
        /// file whose root element name contains "ectd:study". A missing file returns false, and so
        /// does any load error.
        /// </summary>
        private bool IsSTF(string contentFile)
        {
            if (!File.Exists(contentFile))
                return false;
            try
            {
                // The test is on the whole path string, ignoring case, not only on the file name.
                if (!contentFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) && contentFile.StartsWith("stf", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                if (!contentFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                XmlDocument xSTF = new XmlDocument();
                // IO.RemoveLongPathPrefix is applied before loading, so a path carrying that
                // prefix is loaded without it.
                xSTF.Load(IO.RemoveLongPathPrefix(contentFile));
                return xSTF.DocumentElement.Name.Contains("ectd:study");
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Tags the view entries covered by one study tagging file. The study id comes from the
        /// file; the section is the nearest ancestor element of the leaf whose name starts with
        /// "m". Each referenced document gets a study element with the study id, section, file tag
        /// and source file. A file that fails to load is logged and skipped.
        /// </summary>
        private void ProcessStf(IWorkflowActivity act, XmlDocument xCurrentView, string appPath, string seqNo, Dictionary<string, string> id2href, XmlDocument xIndex, XmlNode nLeafStf, XmlNamespaceManager nsmgr, string stf, string fileTypes)
        {
            Logger.Info("Processing " + stf);
            // Load STF 
            XmlDocument xSTF;
            XmlNamespaceManager nsmgrStf;
            try
            {
                xSTF = new XmlDocument();
                xSTF.Load(IO.RemoveLongPathPrefix(stf));
                nsmgrStf = new XmlNamespaceManager(xSTF.NameTable);
                // XmlHelper.SetNamespaces is given the namespace manager and the loaded document
                // before any XPath on the study tagging file runs.
                XmlHelper.SetNamespaces(nsmgrStf, xSTF);
            }
            catch (Exception e)
            {
                Logger.Error("Could not load " + stf, e);
                return;
            }

            // lookup gdoid / study-id
            XmlNode nStudyton = nLeafStf.ParentNode;
            // Walks up from the leaf's parent to the first element whose name starts with "m", for
            // example a module section element. That element's name is recorded as the section.
            for (; (nStudyton != null) && (!nStudyton.Name.StartsWith("m")); nStudyton = nStudyton.ParentNode);

            // study-id is preferred. The document's doc-id is used only when study-id is empty.
            string gdoId = XmlHelper.GetXmlValue(xSTF.DocumentElement, "study-identifier/study-id", nsmgrStf);
            if (String.IsNullOrEmpty(gdoId)) gdoId = XmlHelper.GetXmlValue(xSTF.DocumentElement, "document-identifier/doc-id", nsmgrStf);

            // add attribute (stf file, module, gdoid) to current view
            XmlNode stfDoc = xCurrentView.SelectSingleNode("//document[id='" + XmlHelper.GetXmlValue(nLeafStf, "@ID") + "'][sequence='" + seqNo + "']");
            // Annotates the view entry of the study tagging file itself, if this sequence added or
            // changed it. Existing section and stf values are kept; only study-id is overwritten.
            if (stfDoc != null)
            {
                XmlNode nGdoGid = stfDoc.SelectSingleNode("study-id");
                if (nGdoGid == null) nGdoGid = stfDoc.AppendChild(XmlHelper.Child(xCurrentView, "study-id", gdoId));
                else nGdoGid.InnerText = gdoId;
                XmlNode nModule = stfDoc.SelectSingleNode("section");
                if (nModule == null) nModule = stfDoc.AppendChild(XmlHelper.Child(xCurrentView, "section", nStudyton.Name));
                XmlNode nStfUri = stfDoc.SelectSingleNode("stf");
                if (nStfUri == null) nStfUri = stfDoc.AppendChild(XmlHelper.Child(xCurrentView, "stf", stf));

            }
            // With this mode set, only the study tagging file's own entry is tagged, and the
            // documents it lists are left unchanged.
            if (Extension.GetVariable<bool>("r_us_ectd_current_view_mode_stf_only", false))
            {
                // stop here, do not add covered documents to the current view
                return;
            }
            // Iterate over all doc-content references
            int cnt = xSTF.SelectNodes("//doc-content").Count;
            // Progress is reported only for files with more than 100 doc-content entries. The
            // counter resets after each report, so for 250 entries progress is reported at 31, 62,
            // 93 and so on.
            int iCounter = 0;
            int cc = 0;
            XmlNodeList nl = xSTF.SelectNodes("//doc-content");
            foreach (XmlNode nDocContent in nl)
            {
                if (cnt > 100)
                {
                    iCounter++;
                    cc++;
                    if (iCounter > 30)
                    {
                        act.ReportProgress(gdoId + " " + cc + "/" + cnt, cc, cnt);
                        iCounter = 0;
                    }
                }
                string href = XmlHelper.GetXmlValue(nDocContent, "@xlink:href", nsmgrStf);
                // The href is resolved through the ID-to-href map of the current index. If that
                // returns null, the leaf-id property of the entry is tried instead.
                string resolvedRef = Extension.ResolveIndexReference(act, href, id2href, stf, false);
                if (resolvedRef == null)
                {
                    href = XmlHelper.GetXmlValue(nDocContent, "property[@name='leaf-id']", nsmgrStf);

                    resolvedRef = Extension.ResolveIndexReference(act, href, id2href, stf, false);
                }
                // An unresolvable reference is logged and skipped; the remaining entries are still
                // processed.
                if (String.IsNullOrEmpty(resolvedRef))
                {
                    Logger.Error("Could not resolve: " + href);
                    continue;
                }
                // only import eCTD files
                bool doIt = false;
                // The same file-type filter as for leaves, so only documents that can be in the
                // view are looked up.
                foreach (string type in fileTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (resolvedRef.EndsWith(type, StringComparison.CurrentCultureIgnoreCase))
                    {
                        doIt = true;
                        break;
                    }
                }
                if (!doIt)
                {
                    continue;
                }

                // lookup (current) sequence of that file (in which the file is last changed)
                string modSeqNo = "";
                try
                {
                    modSeqNo = Extension.GetSequenceFromFilePath(resolvedRef);
                }
                catch { }
                // A document whose sequence cannot be derived from its path is skipped without
                // logging.
                if (string.IsNullOrEmpty(modSeqNo))
                {
                    continue;
                }

                string modLeaf = href.Substring(href.IndexOf("#") + 1);

                // Only entries recorded under the sequence being processed are looked up here.
                XmlNode nDocument = xCurrentView.SelectSingleNode("//document[id='" + modLeaf + "'][sequence='" + seqNo + "']");
                if (nDocument == null)
                {
                    // not in addendum scenario
                    XmlNode modLeafNode = xIndex.SelectSingleNode("//leaf[@ID='" + modLeaf + "']", nsmgr);
                    // The referenced leaf lies outside the xPath selection. It is merged into the
                    // view now, so the study tag has an entry to attach to.
                    if (modLeafNode != null)
                    {
                        UpdateCurrentView(act, xCurrentView, appPath, seqNo, nsmgr, modLeafNode, fileTypes);
                        // The entry just added is looked up again only when
                        // r_us_ectd_allow_crossrefs_from_uncovered_sections is set. Otherwise
                        // nDocument stays null and this entry is skipped.
                        if (Extension.GetVariable<bool>("r_us_ectd_allow_crossrefs_from_uncovered_sections", false))
                        {
                            // try to lookup again, maybe we only lack the section ref that should not be required
                            nDocument = xCurrentView.SelectSingleNode("//document[id='" + modLeaf + "'][sequence='" + seqNo + "']");
                        }
                    }
                    else
                    {
                        // The reference resolved to a file, but the current index has no leaf with
                        // that ID.
                        Logger.Error("Could not find leaf referenced from STF: " + href);
                        continue;
                    }
                }
                if (nDocument == null)
                {
                    continue;
                }
                
                XmlNode nStudy = null;
                // A document can carry several study elements. The one matching both this section
                // and this study id (case-insensitive) is reused, so a repeated run does not add
                // duplicates.
                foreach (XmlNode nCurViewStudy in nDocument.SelectNodes("study[section='" + nStudyton.Name + "']"))
                {
                    if (nCurViewStudy.SelectSingleNode("study-id").InnerText.Equals(gdoId, StringComparison.CurrentCultureIgnoreCase))
                    {
                        nStudy = nCurViewStudy;
                        break;
                    }
                }
                if (nStudy == null)
                {
                    // New study element with the study id, section, file tag taken from the
                    // doc-content entry, and the source study tagging file.
                    nStudy = nDocument.AppendChild(XmlHelper.Child(xCurrentView, "study", ""));
                    XmlNode nGdoGid = nStudy.AppendChild(XmlHelper.Child(xCurrentView, "study-id", gdoId));
                    XmlNode nModule = nStudy.AppendChild(XmlHelper.Child(xCurrentView, "section", nStudyton.Name));
                    XmlNode nFileTag = nStudy.AppendChild(XmlHelper.Child(xCurrentView, "file-tag", XmlHelper.GetXmlValue(nDocContent, "file-tag/@name", nsmgrStf)));
                    XmlNode nStfUri = nStudy.AppendChild(XmlHelper.Child(xCurrentView, "stf", stf));
                }
                else
                {
                    // Each field is updated independently. A missing child element makes
                    // SelectSingleNode return null, and its catch skips only that field.
                    try
                    {
                        nStudy.SelectSingleNode("stf").InnerText = stf;
                    }
                    catch
                    {
                    }
                    try
                    {
                        nStudy.SelectSingleNode("file-tag").InnerText = XmlHelper.GetXmlValue(nDocContent, "file-tag/@name", nsmgrStf);
                    }
                    catch
                    {
                    }
                    try
                    {
                        nStudy.SelectSingleNode("study-id").InnerText = gdoId;
                    }
                    catch
                    {
                    }
                }
            }
        }


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT,
             Check = "",
             Parameters = "",
             LicKey = LIC_KEY_US_ECTD)]
        public void Initialize(string context = null)
        {
            // Must run before any check, because every export method uses Extension. The imported
            // _profileData and _runtimeData have to be set by the container at this point.
            Extension = new Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{45FC3B13-02C9-41C4-A5CD-C03BEBD9D150}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Application Forms (retrieve form field values), DTD 2.01",
             Parameters = P_XML_FILE,
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckApplicationForm_FDA(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Reads forms of the older US-regional format. The application number and submission
            // date come from form fields on the first page of each form PDF; the index is the
            // fallback for both.
            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // An empty result means no index file is available, and the check returns without
            // touching the variables.
            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            // "[??]" marks the values as not yet found. Later steps test for it to decide whether
            // to overwrite a value or to fall back to the index.
            Extension.SetVariable<string>(FDA_APPNO, "[??]");
            Extension.SetVariable<string>(FDA_SUBDATE, "[??]");

            XPathNavigator xnav = Extension.GetXPathNavigator(strXMLFile, false, rule);

            // read other stuff from XML
            XmlDocument xIndexXML = Extension.GetXmlDocument(strXMLFile, false, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, false);
            // Only the namespace manager is checked before the index is used. A failure raises a
            // Finding naming the index file.
            if (nsmgr == null)
            {
                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, strXMLFile);
                return;
            }

            string strAppType = "";
            // A missing attribute makes .Value throw. The catch leaves the type empty, and the
            // form filter below then lets every form through.
            try
            {
                strAppType = xIndexXML.SelectSingleNode("//application-information/@application-type").Value.ToString();
            }
            catch { }

            string strSubmType = "";
            try
            {
                strSubmType = xIndexXML.SelectSingleNode("//application-information/submission/@submission-type").Value.ToString();
            }
            catch { }

            // Go through forms
            string xPath = "//m1-1-forms/*";

            XPathNodeIterator nl;
            XPathNodeIterator nl2;

            nl = xnav.Select(xPath, nsmgr);

            // Annual reports read only form 2252; nda, anda and bla read only 356h; ind reads only
            // 1571. Any other type processes every element under m1-1-forms.
            while (nl.MoveNext())
            {
                // For which sub segment do we need this stuff?
                if (strSubmType.Equals("annual-report"))
                {
                    if (!nl.Current.Name.Equals("m1-1-4-fda-form-2252")) continue;
                }
                else if ((strAppType.Equals("nda")) ||
                            (strAppType.Equals("anda")) ||
                            (strAppType.Equals("bla")))
                {
                    if (!nl.Current.Name.Equals("m1-1-2-fda-form-356h")) continue;
                }
                else if (strAppType.Equals("ind"))
                {
                    if (!nl.Current.Name.Equals("m1-1-1-fda-form-1571")) continue;
                }

                // Iterate over leaf
                nl2 = nl.Current.Select("leaf/@xlink:href", nsmgr);
                // Each leaf href under the selected form element is loaded as a PDF, relative to
                // the index file's folder.
                while (nl2.MoveNext())
                {
                    string formFile = nl2.Current.ToString();

                    PDIDocument pdf = null;

                    try
                    {
                        // Forward slashes in the href are turned into backslashes before it is
                        // combined with the folder of the index file.
                        pdf = PDIDocument.Load(Path.Combine(Directory.GetParent(strXMLFile).FullName, formFile.Replace("/", "\\")), false, true);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(handler => handler("Cannot load document {0} - see exception details in next line(s).", formFile), e);
                        if ((e.InnerException != null) && (e.InnerException.Message != null))
                            Logger.Error(e.InnerException.Message);

                        // A load failure raises a Finding for the file. The PDF stays null, and
                        // its fields are not read.
                        if (!String.IsNullOrEmpty(formFile))
                            Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, formFile);
                    }
                    if (pdf != null)
                    {
                        // Only the first page's fields are read in this check.
                        PDIPage page = pdf.GetPage(0);
                        // A page without fields raises a Finding: the "form but no required
                        // fields" text when the catalog has an AcroForm, otherwise the "not a
                        // form" text.
                        if ((page.GetFieldInfo() == null) || (page.GetFieldInfo().Length == 0))
                        {
                            if (!pdf.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_form_but_no_required_fields"), true, formFile);
                            else
                                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_not_a_form"), true, formFile);
                        }
                        // A null field list is replaced by an empty sequence, so the loop just
                        // does nothing.
                        foreach (PDFieldInfo fieldInfo in page.GetFieldInfo() ?? Enumerable.Empty<PDFieldInfo>())
                        {
                            if (!String.IsNullOrEmpty(fieldInfo.Name))
                            {
                                //add <db_nda_bla_nmbr>000191</db_nda_bla_nmbr> to appl field "fda-application-umber"
                                string strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();
                                if (strValue == null) strValue = "";

                                // Each matching field overwrites FDA_APPNO, so the last matching
                                // field of the last form processed wins.
                                if (fieldInfo.Name.Equals("db_nda_bla_nmbr"))
                                {
                                    Extension.SetVariable<string>(FDA_APPNO, strValue);
                                }
                                else if ((fieldInfo.Name.Equals("db_aplcnt_nmbr")) && (strSubmType.Equals("annual-report")))
                                {
                                    Extension.SetVariable<string>(FDA_APPNO, strValue);
                                }
                                else if (fieldInfo.Name.Equals("db_ind_id"))
                                {
                                    Extension.SetVariable<string>(FDA_APPNO, strValue);
                                }
                                else if (fieldInfo.Name.Equals("db_sbmsn_date"))
                                {
                                    // set only once (when it has the default value)
                                    if (!Extension.GetVariable<string>(FDA_SUBDATE, "").Equals("[??]")) continue;
                                    // The submission date is taken only while FDA_SUBDATE still
                                    // holds "[??]", so the first non-default date wins.
                                    string strSubDate = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();
                                    if (!String.IsNullOrEmpty(strSubDate))
                                    {
                                        try
                                        {
                                            // A value like "MM/DD/YYYY" is reordered into
                                            // "YYYYMMDD" (parts 2, 0, 1). Fewer than three parts
                                            // throws, the catch keeps the raw text, and text
                                            // without '/' is stored unchanged.
                                            if (strSubDate.Contains("/"))
                                            {
                                                string[] _dateArr = strSubDate.Split('/');
                                                strSubDate = _dateArr[2] + _dateArr[0] + _dateArr[1];
                                            }
                                        }
                                        catch { }
                                    }
                                    Extension.SetVariable<string>(FDA_SUBDATE, strSubDate);
                                }
                            }
                        }
                    }
                    try
                    {
                        // Close is attempted for every leaf, and its exceptions are swallowed.
                        pdf.Close();
                    }
                    catch
                    {
                    }
                }
            }

            // No date found? Take stuff from index
            if (Extension.GetVariable<string>(FDA_SUBDATE).Equals("[??]"))
            {
                var strSubDate4XMLIndex = "";
                try
                {
                    // Falls back to the backbone date of submission. Any failure leaves an empty
                    // string, which replaces "[??]".
                    strSubDate4XMLIndex = xnav.SelectSingleNode("//date-of-submission/date").Value.ToString();
                }
                catch { }

                Extension.SetVariable<string>(FDA_SUBDATE, strSubDate4XMLIndex);
                Logger.Error("Could not read FDA submission date from form. Set to date from backbone instead to avoid false negatives");
            }

            // No app no found? Take from XML
            if (Extension.GetVariable<string>(FDA_APPNO).Equals("[??]"))
            {
                var strAppIDFormXMLIndex = "";
                try
                {
                    // Falls back to the application number in the index's product description. On
                    // failure the value becomes empty.
                    strAppIDFormXMLIndex = xnav.SelectSingleNode("//product-description/application-number").Value.ToString();
                }
                catch { }

                Extension.SetVariable<string>(FDA_APPNO, strAppIDFormXMLIndex);
                Logger.Error("Could not read FDA application number from form. Set to number from backbone instead to avoid false negatives");
            }
        }


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{32741D59-F390-41D9-9F59-45435DC9F59A}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Application Forms (retrieve form field values), DTD 3.x",
             Parameters = P_XML_FILE + ",app_number_or_name",
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckApplicationForm_FDA_DTD_3x(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Reads forms of the newer US-regional format, where each application element lists
            // its own form leaves. Every form read appends a record "indexNo##formNo##pdfFile" to
            // FDA_APPNO; CompareApplicationNumbers_FDA_DTD_32 later checks these records.
            const string P_APP_NUMBER_OR_NAME = "app_number_or_name";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_number
            var strAppNameOrNumb = Extension.GetParamResolved(P_APP_NUMBER_OR_NAME, parameters, modParams);

            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            // Seed record. Its index and form parts are equal ("[??]"), so the comparison check
            // never raises a Finding for it.
            Extension.SetVariable<string>(FDA_APPNO, "[??]##[??]##[??]");

            XPathNavigator xnav = Extension.GetXPathNavigator(strXMLFile, false, rule);

            // read other stuff from XML
            XmlDocument xIndexXML = Extension.GetXmlDocument(strXMLFile, false, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, false);
            if (nsmgr == null)
            {
                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, strXMLFile);
                return;
            }

            // Side result: an appForms root with one application element per number, each listing
            // the form files found for it. It is published as r_fda_appforms_xml.
            XmlDocument xFormsFound = new XmlDocument();

            string strAppFromEmbeddedPDF = "";
            xFormsFound.AppendChild(xFormsFound.CreateElement("appForms"));

            // in normal case (Original, Supplement, Amendment) this should find one application with a number 
            // Annual Report can have multiple "applications" (for each ind one) and they shall be contained in one package, so should not be a problem
            XmlNodeList applicationNodes = xIndexXML.SelectNodes("//application", nsmgr);

            // Narrowed with the same contains() test as elsewhere, so the parameter text must
            // contain the application number.
            if (!String.IsNullOrEmpty(strAppNameOrNumb))
                applicationNodes = xIndexXML.SelectNodes("//application[contains('" + strAppNameOrNumb + "',application-information/application-number)]", nsmgr);

            foreach (XmlNode nApplication in applicationNodes)
            {
                string strAppType = "";
                try
                {
                    // In this format the application type is an attribute of application-number,
                    // for example "fdaat1".
                    strAppType = nApplication.SelectSingleNode("application-information/application-number/@application-type", nsmgr).InnerText;
                }
                catch { }
                var strSubTypeFull = Extension.GetVariable<string>("r_submission_type", "");

                // The != comparison needs the operation attribute to exist, so form leaves without
                // one are skipped as well as deleted ones.
                XmlNodeList formFiles = nApplication.SelectNodes("submission-information/form/leaf[@operation!='delete']/@xlink:href", nsmgr);

                string strAppNo = "";
                try
                {
                    strAppNo = nApplication.SelectSingleNode("application-information/application-number", nsmgr).InnerText;
                }
                catch { }

                //<application application-containing-files="True" modified="New">
                // BB review packages have "False"
                try
                {
                    // The number is remembered for applications whose application-containing-files
                    // is "True" (case-insensitive). The combined-form pass at the end uses it.
                    if (nApplication.Attributes["application-containing-files"].Value.Equals("True", StringComparison.InvariantCultureIgnoreCase))
                        strAppFromEmbeddedPDF = strAppNo;
                }
                catch { }
                foreach (XmlNode nFormFile in formFiles)
                {
                    // Iterate over leaf
                    string formFile = nFormFile != null ? nFormFile.InnerText : "";

                    // Only 1571, 356h or 2252 PDFs pass. [^/]* keeps the number in the last path
                    // segment, so "forms/fda-1571.pdf" passes and "1571/cover.pdf" does not.
                    if (
                        // IND Info Sheet
                        (!System.Text.RegularExpressions.Regex.IsMatch(formFile, ".*1571[^/]*\\.pdf$")) &&
                        // NDA/BLA Info Sheet
                        (!System.Text.RegularExpressions.Regex.IsMatch(formFile, ".*356h[^/]*\\.pdf$")) &&
                        // Annual Report Info Sheet
                        (!System.Text.RegularExpressions.Regex.IsMatch(formFile, ".*2252[^/]*\\.pdf$"))
                        )
                    {
                        continue;
                    }
                    // Only application types fdaat1 to fdaat6 are examined; forms of other types
                    // are ignored.
                    if ((strAppType.Equals("fdaat1")) ||
                        (strAppType.Equals("fdaat2")) ||
                        (strAppType.Equals("fdaat3")) ||
                        (strAppType.Equals("fdaat4")) ||
                        (strAppType.Equals("fdaat5")) ||    // AG
                        (strAppType.Equals("fdaat6")))      // BB
                    {
                        XmlNode nAppNo = xFormsFound.SelectSingleNode("//application[@appNo='" + strAppNo + "']");
                        if (nAppNo == null)
                        {
                            nAppNo = xFormsFound.DocumentElement.AppendChild(XmlHelper.Child(xFormsFound, "application", "", XmlHelper.Attr(xFormsFound, "appNo", strAppNo)));
                        }

                        // The form is recorded before the PDF is opened, so unreadable forms still
                        // appear in r_fda_appforms_xml.
                        nAppNo.AppendChild(XmlHelper.Child(xFormsFound, "appForm", formFile));
                        PDIDocument pdf = null;

                        try
                        {
                            pdf = PDIDocument.Load(Path.Combine(Directory.GetParent(strXMLFile).FullName, formFile.Replace("/", "\\")), false, true);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(handler => handler("Cannot load document [{0}] - see exception details in next line(s).", formFile), e);
                            if ((e.InnerException != null) && (e.InnerException.Message != null))
                                Logger.Error(e.InnerException.Message);

                            Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, formFile);
                        }
                        if (pdf != null)
                        {
                            PDIPage page = pdf.GetPage(0);
                            if ((page.GetFieldInfo() == null) || (page.GetFieldInfo().Length == 0))
                            {
                                if (!pdf.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_form_but_no_required_fields"), true, formFile);
                                else
                                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_not_a_form"), true, formFile);
                            }
                            // Read for each form, so each record is appended to what earlier forms
                            // have already written.
                            string strAppIDFormPDF = Extension.GetVariable<string>(FDA_APPNO, "");
                            bool bFormFound = false;
                            foreach (PDFieldInfo fieldInfo in page.GetFieldInfo() ?? Enumerable.Empty<PDFieldInfo>())
                            {
                                if (!String.IsNullOrEmpty(fieldInfo.Name))
                                {
                                    // Types fdaat1, 2, 3 and 5 take db_nda_bla_nmbr. For example,
                                    // "[??]##[??]##[??]" with appNo "123456", field "123456" and
                                    // file "f.pdf" becomes
                                    // "[??]##[??]##[??]|123456##123456##f.pdf".
                                    if (
                                        ((strAppType.Equals("fdaat1")) ||
                                        (strAppType.Equals("fdaat2")) ||
                                        (strAppType.Equals("fdaat3")) ||
                                        (strAppType.Equals("fdaat5"))) && // AG
                                        (fieldInfo.Name.Equals("db_nda_bla_nmbr")))
                                    {
                                        string strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();
                                        if (strValue == null)
                                        {
                                            strValue = "";
                                        }

                                        strValue = strValue + "##" + pdf.Filename;
                                        // We know that there is an Element, because appNo attribute is 
                                        string strValue2 = strAppNo + "##" + strValue;
                                        Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strValue2);
                                        bFormFound = true;
                                        break;
                                    }
                                    else if (((strAppType.Equals("fdaat4")) ||
                                                (strAppType.Equals("fdaat5"))) && // AG
                                                (fieldInfo.Name.Equals("db_ind_id")))
                                    {
                                        string strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();

                                        if (strValue == null)
                                        {
                                            strValue = "";
                                        }

                                        strValue = strValue + "##" + pdf.Filename;
                                        // We know that there is an Element, because appNo attribute is 
                                        string strValue2 = strAppNo + "##" + strValue;
                                        Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strValue2);
                                        bFormFound = true;
                                        break;
                                    }
                                    else if (
                                        ((strSubTypeFull.Equals("fdast5"))) &&  // Annual Report
                                        (fieldInfo.Name.Equals("db_aplcnt_nmbr")) &&
                                        (System.Text.RegularExpressions.Regex.IsMatch(formFile, ".*2252[^/]*\\.pdf$"))
                                        )
                                    {
                                        string strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();

                                        if (strValue == null)
                                        {
                                            strValue = "";
                                        }

                                        strValue = strValue + "##" + pdf.Filename;
                                        // We know that there is an Element, because appNo attribute is 
                                        string strValue2 = strAppNo + "##" + strValue;
                                        Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strValue2);
                                        bFormFound = true;
                                        break;
                                    }
                                }
                            }
                            // No usable field: a Finding is raised, and a record with "[??]" as
                            // the form number is appended. The comparison check skips such
                            // records.
                            if (!bFormFound)
                            {
                                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_form_could_not_get_appno"), false, pdf.Filename);
                                Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strAppNo + "##[??]##" + pdf.Filename);
                            }
                        }
                        try
                        {
                            pdf.Close();
                        }
                        catch
                        {
                        }
                    }
                }

            }

            // The XML text is stored first, and the pointer variable names it.
            Extension.SetVariable<string>("r_fda_appforms_xml", xFormsFound.OuterXml); // declare as type XmlDocument 
            Extension.SetVariable<string>("r_fda_appforms_xml_pointer", "r_fda_appforms_xml"); // declare as type XmlDocument
            // Forms can also be contained in one single submission form...

            if (!String.IsNullOrEmpty(strAppFromEmbeddedPDF) && (xIndexXML.SelectNodes("//application", nsmgr).Count == 1))
            {
                // Single-application packages whose application contains files may carry the
                // annual report form among the general forms of type fdaft4. Those 2252 forms are
                // read here.
                foreach (XmlNode nForm in xIndexXML.SelectNodes("//m1-1-forms/form[@form-type='fdaft4']/leaf[@operation!='delete']/@xlink:href", nsmgr))
                {
                    string formFile = nForm != null ? nForm.InnerText : "";
                    if (System.Text.RegularExpressions.Regex.IsMatch(formFile, ".*2252[^/]*\\.pdf$"))
                    {
                        PDIDocument pdf = null;

                        try
                        {
                            pdf = PDIDocument.Load(Path.Combine(Directory.GetParent(strXMLFile).FullName, formFile.Replace("/", "\\")), false, true);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(handler => handler("Cannot load document [{0}] - see exception details in next line(s).", formFile), e);
                            if ((e.InnerException != null) && (e.InnerException.Message != null))
                                Logger.Error(e.InnerException.Message);

                            Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, formFile);
                        }
                        if (pdf != null)
                        {
                            PDIPage page = pdf.GetPage(0);
                            if ((page.GetFieldInfo() == null) || (page.GetFieldInfo().Length == 0))
                            {
                                if (!pdf.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_form_but_no_required_fields"), true, formFile);
                                else
                                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_fda_not_a_form"), true, formFile);
                            }
                            string strAppIDFormPDF = Extension.GetVariable<string>(FDA_APPNO, "");
                            bool bFormFound = false;
                            foreach (PDFieldInfo fieldInfo in page.GetFieldInfo() ?? Enumerable.Empty<PDFieldInfo>())
                            {
                                if (!String.IsNullOrEmpty(fieldInfo.Name))
                                {
                                    // Only db_aplcnt_nmbr is read from the combined form.
                                    if (fieldInfo.Name.Equals("db_aplcnt_nmbr"))
                                    {
                                        string strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();

                                        if (strValue == null)
                                        {
                                            strValue = "";
                                        }

                                        strValue = strValue + "##" + pdf.Filename;
                                        // We know that there is an Element, because appNo attribute is 
                                        string strValue2 = strAppFromEmbeddedPDF + "##" + strValue;
                                        Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strValue2);
                                        bFormFound = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFormFound)
                            {
                                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_form_could_not_get_appno"), false, pdf.Filename);
                                Extension.SetVariable<string>(FDA_APPNO, strAppIDFormPDF + "|" + strAppFromEmbeddedPDF + "##[??]##" + pdf.Filename);
                            }
                        }
                        try
                        {
                            pdf.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Logs the full record list, for example "[??]##[??]##[??]|123456##123456##f.pdf".
            Logger.Info(handler => handler("application numbers:{0}", Extension.GetVariable<string>(FDA_APPNO, "")));
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C40CD94C-8F42-4EF6-8FBF-CF13E1127B20}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Get form field value from Application form",
             Parameters = P_XML_FILE + ",app_number,form_name,field_name,save_result_to,save_form_type_to,save_form_file_to,save_error_to,save_success_to,report_error",
             LicKey = LIC_KEY_US_ECTD)]
        public void GetFormFieldValueFromAppForm(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Reads one named field from the first matching form PDF of an application. It handles
            // XFA forms through their datasets XML and AcroForm fields page by page. It can save
            // the value, the form kind ("not_fillable", "acroform", "xfa") and the ';'-joined list
            // of form paths it examined.
            const string P_APP_NUMBER = "app_number";
            const string P_FORM_NAME = "form_name";
            const string P_FIELD_NAME = "field_name";
            const string P_SAVE_RESULT = "save_result_to";
            const string P_SAVE_FORM_FILE_TO = "save_form_file_to";
            const string P_SAVE_FORM_TYPE_TO = "save_form_type_to";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_SAVE_SUCCESS_TO = "save_success_to";
            const string P_REPORT_ERROR = "report_error";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_number
            var strAppNumber = Extension.GetParamResolved(P_APP_NUMBER, parameters, modParams);

            // Parameter handling: form_name
            var strFormName = Extension.GetParamResolved(P_FORM_NAME, parameters, modParams);

            // Parameter handling: field_name
            var strFieldName = Extension.GetParamResolved(P_FIELD_NAME, parameters, modParams);

            // Parameter handling: save_result_to
            var strSaveResult = Extension.GetParamResolved(P_SAVE_RESULT, parameters, modParams);

            // Parameter handling: save_form_file_to
            var strSaveFormFile = Extension.GetParamResolved(P_SAVE_FORM_FILE_TO, parameters, modParams);

            // Parameter handling: save_form_type_to
            var strSaveFormType = Extension.GetParamResolved(P_SAVE_FORM_TYPE_TO, parameters, modParams);

            // Parameter handling: save_success_to
            var strSaveSuccessToVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();

            // Parameter handling: save_error_to
            var strSaveErrorToVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();

            // Parameter handling: report_error
            bool bReportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, parameters, modParams, false, "false"));

            // Success is preset to true before anything is checked. It is set back to "false" only
            // where this method writes it explicitly.
            if (!String.IsNullOrEmpty(strSaveSuccessToVar)) Extension.SetVariable<string>(strSaveSuccessToVar, Boolean.TrueString);

            // An empty index file ends the check without calling HandleError, so the success
            // variable keeps its preset value.
            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            XPathNavigator xnav = Extension.GetXPathNavigator(strXMLFile, false, rule);

            // read other stuff from XML
            XmlDocument xIndexXML = Extension.GetXmlDocument(strXMLFile, false, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, false);
            if (nsmgr == null)
            {
                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, strXMLFile);
                return;
            }

            // strForms stays "" when no form matches. It becomes "not_fillable" for a matching
            // file and is upgraded once fields or XFA data are found.
            string strForms = "";
            string strFormPaths = "";


            // in normal case (Original, Supplement, Amendment) this should find one application with a number 
            // Annual Report can have multiple "applications" (for each ind one) and they shall be containted in one package, so should not be a problem
            XmlNodeList applicationNodes = xIndexXML.SelectNodes("//application[contains('" + strAppNumber + "',application-information/application-number)]", nsmgr);
            // Set once the field is found. The nested breaks below use it to leave all loops at
            // once.
            bool bFormFound = false;
            foreach (XmlNode nApplication in applicationNodes)
            {
                string strAppType = "";
                try
                {
                    strAppType = nApplication.SelectSingleNode("application-information/application-number/@application-type", nsmgr).InnerText;
                }
                catch { }
                var strSubTypeFull = Extension.GetVariable<string>("r_submission_type", "");

                // The second half of the union starts with //, so for every application it also
                // selects form leaves anywhere under m1-1-forms. The node list holds each node
                // once, in document order.
                XmlNodeList formFiles = nApplication.SelectNodes("submission-information/form/descendant-or-self::leaf[@operation!='delete']/@xlink:href|//m1-1-forms/form/descendant-or-self::leaf[@operation!='delete']/@xlink:href", nsmgr);

                foreach (XmlNode nFormFile in formFiles)
                {
                    // Iterate over leaf
                    string formFile = nFormFile != null ? nFormFile.InnerText : "";
                    // form_name is a regular expression matched anywhere in the href. For example,
                    // "1571" matches ".../fda-1571.pdf".
                    if (!System.Text.RegularExpressions.Regex.IsMatch(formFile, strFormName))
                        continue;

                    strForms = "not_fillable";
                    // Every matching form path is collected, even when its field is never found,
                    // with a trailing ';' after each.
                    strFormPaths += formFile + ";";

                    PDIDocument pdf = null;

                    try
                    {
                        pdf = PDIDocument.Load(Path.Combine(Directory.GetParent(strXMLFile).FullName, formFile.Replace("/", "\\")), false, true);
                    }
                    catch (Exception e)
                    {
                        // An unloadable PDF is passed to HandleError, and the next form file is
                        // tried.
                        Extension.HandleError(rule, actionIndex, strSaveSuccessToVar, strSaveErrorToVar, bReportError,
                            $"Cannot load document [{formFile}] - see exception details in next line(s).", e);
                        continue;
                    }
                    if (pdf != null)
                    {
                        #region check xfa
                        // HasXfaData checks whether the AcroForm has an XFA array. Such forms are
                        // read from their datasets XML, not from the page fields.
                        if (this.HasXfaData(pdf))
                        {
                            // in XFA mode - this workflow (or these settings) cannot be used
                            strForms = "xfa";
                            try
                            {
                                string sDatasetXML = this.XfaDataSet(pdf);
                                XmlDocument xFDA_XFADataSet = new XmlDocument();
                                xFDA_XFADataSet.LoadXml(sDatasetXML);
                                
                                // The field name is used as an element name anywhere in the
                                // datasets XML, and the first match is taken.
                                XmlNode nFormFieldValue = xFDA_XFADataSet.SelectSingleNode("//" + strFieldName);

                                string sFormFieldValue = nFormFieldValue?.InnerText ?? "";

                                if (!String.IsNullOrEmpty(strSaveResult)) Extension.SetVariable<string>(strSaveResult, sFormFieldValue);
                                // For XFA the success variable reflects whether the element
                                // existed. A missing element sets "false" but leaves bFormFound
                                // unset, so later forms are still tried.
                                if (!String.IsNullOrEmpty(strSaveSuccessToVar)) Extension.SetVariable<string>(strSaveSuccessToVar, nFormFieldValue != null ? "true" : "false");
                                if (nFormFieldValue != null)
                                    bFormFound = true;
                            }
                            catch (Exception e)
                            {
                                Extension.HandleError(rule, actionIndex, strSaveSuccessToVar, strSaveErrorToVar, bReportError,
                                    $"Cannot retrieve XFA data from document [{formFile}] - see exception details in next line(s).", e);
                            }

                        }
                        else // not an XFA form
                        {
                            #region not an XFA form

                            // Unlike the other form checks, every page is searched, and the search
                            // stops at the first page holding the field.
                            for (int ipageNumber = 0; ipageNumber < pdf.PageCount; ipageNumber++)
                            {
                                PDIPage page = pdf.GetPage(ipageNumber);

                                if ((page.GetFieldInfo() != null) && (page.GetFieldInfo().Length > 0))
                                {
                                    strForms = "acroform";
                                    foreach (PDFieldInfo fieldInfo in page.GetFieldInfo())
                                    {
                                        if (!String.IsNullOrEmpty(fieldInfo.Name))
                                        {
                                            // The field name must match exactly, including case.
                                            if (fieldInfo.Name.Equals(strFieldName))
                                            {
                                                string strValue = "";
                                                try
                                                {
                                                    // A value that cannot be read as a string is stored
                                                    // as empty, but still counts as found.
                                                    strValue = fieldInfo.Value.IsNull() ? "" : fieldInfo.Value.GetUnicodeString();
                                                }
                                                catch
                                                {
                                                }
                                                if (strValue == null) strValue = "";
                                                if (!String.IsNullOrEmpty(strSaveResult)) Extension.SetVariable<string>(strSaveResult, strValue);
                                                if (!String.IsNullOrEmpty(strSaveSuccessToVar)) Extension.SetVariable<string>(strSaveSuccessToVar, "true");
                                                bFormFound = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (bFormFound)
                                {
                                    break;
                                }
                            }
                            #endregion
                        }
                        #endregion



                        try
                        {
                            pdf.Close();
                        }
                        catch
                        {
                        }
                        // The PDF is closed before the break, so the document that held the field
                        // is released too.
                        if (bFormFound)
                        {
                            break;
                        }
                    }
                    if (bFormFound)
                    {
                        break;
                    }
                }
                if (bFormFound)
                {
                    break;
                }

            }
            // No form in any application held the field. HandleError receives the translated
            // message without an exception.
            if (!bFormFound)
            {
                Extension.HandleError(rule, actionIndex, strSaveSuccessToVar, strSaveErrorToVar, bReportError,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_form_could_not_get_appno"), null);
            }
            // The form kind and path list are saved even after a failure, so a workflow can tell
            // "no form" from "form without the field".
            if (!String.IsNullOrEmpty(strSaveFormType)) Extension.SetVariable<string>(strSaveFormType, strForms);
            if (!String.IsNullOrEmpty(strSaveFormFile)) Extension.SetVariable<string>(strSaveFormFile, strFormPaths);
        }


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{659F9EE9-4EED-4799-9166-9102D330FCBA}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Compare Application Numbers, DTD 3.2",
             Parameters = P_XML_FILE + ",finding_text",
             LicKey = LIC_KEY_US_ECTD)]
        public void CompareApplicationNumbers_FDA_DTD_32(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // finding_text is a format string: {0} is the number from the index, {1} the number
            // read from the form, {2} the PDF file name.
            const string P_FINDING = "finding_text";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: finding_text
            var strFinding = Extension.GetParamResolved(P_FINDING, parameters, modParams);

            string strAppIDFormPDF = Extension.GetVariable<string>(FDA_APPNO, "");

            // Nothing to compare until CheckApplicationForm_FDA_DTD_3x has written the variable.
            if (String.IsNullOrEmpty(strAppIDFormPDF)) return;

            foreach (string strPart in strAppIDFormPDF.Split('|'))
            {
                // Each record has the shape "indexNo##formNo##pdfFile". For example,
                // "123456##654321##f.pdf" splits into those three parts.
                string[] strInfo = strPart.Split(new string[] { "##" }, StringSplitOptions.None);
                // A Finding is raised only when the form number differs and was actually read.
                // Records whose form part is "[??]" are skipped.
                if (!strInfo[0].Equals(strInfo[1]) && (!strInfo[1].Equals("[??]")))
                {
                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_form_appno_differs"), false, string.Format(strFinding, strInfo[0], strInfo[1], strInfo[2]));
                }
            }
        }


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6B93E8DB-0455-425F-9EC4-1E86EB09B813}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Check parent sequence",
             Parameters = P_XML_FILE + ",parent_types," + P_PARSE_DTD,
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckParentSequence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // parent_types is a regular expression that the submission type of every related
            // sequence must match.
            const string P_PARENT_TYPES = "parent_types";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: parse_dtd
            var strParseDTD = Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true");
            if (String.IsNullOrEmpty(strParseDTD)) strParseDTD = "true";
            // DTD parsing defaults to on, and an empty parameter is treated the same way.
            var bParseDTD = Misc.BoolFromString(strParseDTD);

            // Parameter handling: parent_types
            var strpatchAllowParentTypes = Extension.GetParamResolved(P_PARENT_TYPES, parameters, modParams);

            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            XmlDocument xIndex = Extension.GetXmlDocument(strXMLFile, bParseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, bParseDTD);
            if (nsmgr == null)
            {
            }
            else
            {

                // The related sequence numbers are read from the admin block of this index.
                XmlNodeList nl = xIndex.SelectNodes("//admin/application-information/submission/related-sequence-number", nsmgr);
                if (nl == null) return;
                foreach (XmlNode nSubjRelatedSubm in nl)
                {
                    // Empty related-sequence entries are ignored.
                    if (String.IsNullOrEmpty(nSubjRelatedSubm.InnerText)) continue;
                    string strSubjSeq = nSubjRelatedSubm.InnerText;
                    // Locates the related sequence's index file relative to this one. An empty
                    // result raises a Finding naming the missing sequence.
                    string indexFile = Extension.GetSpecifiedIndexFile(strSubjSeq, strXMLFile);

                    if (String.IsNullOrEmpty(indexFile))
                    {
                        Extension.Finding(rule, actionIndex, strXMLFile, false, I18N.AddWrapper("i18n_txt_rpt_cannot_load_index_file_for_related_sequence", new string[] { strSubjSeq }));
                        continue;
                    }
                    else
                    {
                        // The related index is loaded with the same DTD setting as the current
                        // one.
                        XmlDocument xChk = Extension.GetXmlDocument(indexFile, bParseDTD, rule);
                        XmlNamespaceManager chkNSmgr = Extension.GetXmlNameSpaceManager(indexFile, bParseDTD);

                        XmlNode nSubmissionType = xChk.SelectSingleNode("//admin/application-information/submission/@submission-type", nsmgr);
                        if (nSubmissionType == null)
                        {
                            // Related index without a readable submission type: a Finding is
                            // raised against that file.
                            Extension.Finding(rule, actionIndex, indexFile, false, I18N.AddWrapper("i18n_txt_rpt_fda_cannot_get_parent_type"));
                            continue;
                        }
                        else
                        {
                            // Regex.IsMatch is unanchored, so the pattern may match anywhere in
                            // the type unless it carries ^ and $. For example, "fdast1" also
                            // matches "fdast10".
                            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(strpatchAllowParentTypes);
                            if (!rgx.IsMatch(nSubmissionType.InnerText))
                            {
                                Extension.Finding(rule, actionIndex, indexFile, false, I18N.AddWrapper("i18n_txt_rpt_fda_parent_subm_type") + nSubmissionType.InnerText);
                            }
                        }
                    }
                }
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7C7F2B01-3697-424F-9658-CA6C2BCCA3FB}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Application Forms Location",
             Parameters = P_XML_FILE + ",app_forms," + P_PARSE_DTD,
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckApplicationForm_FDA_Location(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // app_forms is a comma-separated list of form numbers. Each one is checked separately
            // against the leaves that mention it.
            const string P_FORMS = "app_forms";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_forms
            var strAppFormsDir = Extension.GetParamResolved(P_FORMS, parameters, modParams).Split(',');

            // Parameter handling: parse_dtd
            var strParseDTD = Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true");
            // DTD parsing defaults to on, and an empty parameter is treated the same way.
            if (String.IsNullOrEmpty(strParseDTD)) strParseDTD = "true";
            var bParseDTD = Misc.BoolFromString(strParseDTD);

            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            XmlDocument xIndex = Extension.GetXmlDocument(strXMLFile, bParseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, bParseDTD);
            // An unloadable index is only logged; no Finding is raised.
            if ((nsmgr == null) || (xIndex == null))
            {
                Logger.Error(handler => handler("Could not load file {0}", strXMLFile));
                return;
            }

            foreach (string form in strAppFormsDir)
            {
                // Preselects leaves whose href contains the form number anywhere. The regex below
                // narrows them down to PDF file names.
                XmlNodeList nl = xIndex.SelectNodes("//leaf[contains(@xlink:href,'" + form + "')]", nsmgr);
                foreach (XmlNode n in nl)
                {
                    System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(form + "[^/]*\\.pdf$");
                    // A form PDF is misplaced when its parent element's local name lacks
                    // "fda-form-" plus the number. For example, "356h" in a file name under an
                    // element not containing "fda-form-356h" raises a Finding naming that element.
                    if (rgx.IsMatch(n.Attributes["xlink:href"].Value) && (!n.ParentNode.LocalName.Contains("fda-form-" + form)))
                    {
                        Extension.Finding(rule, actionIndex, strXMLFile, false, "[" + n.ParentNode.LocalName + "] " + n.Attributes["xlink:href"].Value);
                    }
                }
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C34EB6DC-4664-4F8D-9020-DD2898A41FC4}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Check modified files prefix for grouped submissions (Addendum)",
             Parameters = P_XML_FILE + ",current_app_number," + P_PARSE_DTD,
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckModifiedFilesReferencingGroupedSubmissions_eV5_476(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Checks modified-file links that point into another application's grouped submission.
            // The referenced application folder must end in the current application number, or
            // else be named by the type prefix and number of an application listed in the target
            // us-regional.xml.
            const string P_APP_NUMBER = "current_app_number";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_number
            var strAppNumCurrent = Extension.GetParamResolved(P_APP_NUMBER, parameters, modParams);

            // Parameter handling: parse_dtd
            var strParseDTD = Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true");
            if (String.IsNullOrEmpty(strParseDTD)) strParseDTD = "true";
            // DTD parsing defaults to on, and an empty parameter is treated the same way.
            var bParseDTD = Misc.BoolFromString(strParseDTD);

            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            XmlDocument xIndex = Extension.GetXmlDocument(strXMLFile, bParseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, bParseDTD);
            if ((nsmgr == null) || (xIndex == null))
            {
                Logger.Error(handler => handler("Could not load file {0}", strXMLFile));
                return;
            }

            // The != comparison needs the operation attribute, so only replace, append and delete
            // leaves, or other explicit operations, are examined.
            XmlNodeList nl = xIndex.SelectNodes("//leaf[@operation!='new']", nsmgr);

            foreach (XmlNode nLeaf in nl)
            {
                string modifiedFileRef = XmlHelper.ValueFromNode<string>(nLeaf.SelectSingleNode("@modified-file"));
                if (string.IsNullOrEmpty(modifiedFileRef))
                {
                    continue;
                }

                // Dekorate message
                string strDescribeLeafText = Extension.GetLeafDescription_ModifiedFile(nLeaf, nsmgr);

                string leafId = XmlHelper.ValueFromNode<string>(nLeaf.SelectSingleNode("@ID"));

                // check id is uique not needed as stfinheritance should have asserd this,

                int fragmentSeperatorIndex = modifiedFileRef.IndexOf("#");
                // A reference starting with '#' (index 0) or without '#' (-1) is not examined.
                if (fragmentSeperatorIndex > 0)
                {
                    // the modfied file has been specified with a fragment seperator (even for the same file)

                    string basePath = modifiedFileRef.Substring(0, fragmentSeperatorIndex);
                    string baseUrl = modifiedFileRef.Substring(0, fragmentSeperatorIndex); // baseUrl is base path as provided in the XML, basePath is the resolved path to the file system

                    string idFragment = modifiedFileRef.Substring(fragmentSeperatorIndex + 1);

                    // Either half of "path#id" being empty is left to other checks.
                    if (basePath.Length <= 0 || idFragment.Length <= 0 )
                    {
                        // empty file path, that should not happen, so skip it :) as other validation should take care
                        continue;
                    }
                    

                    //Resolve full path from backbone 
                    string backBoneFolder = strXMLFile.Substring(0, strXMLFile.LastIndexOf("\\") + 1);

                    // Both strings are resolved against the folder of the index file. basePath may
                    // be redirected below; baseUrl keeps pointing at the referenced file.
                    basePath = Extension.BuildFullPath(backBoneFolder, basePath, true);
                    baseUrl = Extension.BuildFullPath(backBoneFolder, baseUrl, true); // basepath is not needed but kept for compleness and debugging        
                    

                    // check if the triggering file is in context file and skip if so:
                    // might resolve to the xml file or to a file on equal level

                    if (Extension.IsFileInContextFolder(basePath, _runtimeData.Get<string>("r_app_path"), false))
                    {
                        // References that stay inside the current application folder (r_app_path)
                        // are not cross-application and are skipped.
                        continue;
                    }

                    

                    if (basePath != null && basePath.Contains("index.xml"))
                    {
                        // read us regional and check if application no. is contained
                        basePath= Path.GetDirectoryName(basePath);
                        basePath = Path.Combine(basePath, "m1\\us\\us-regional.xml");
                    }

                    // now open it and check id

                    if (Extension.FileExists(basePath))
                    {
                        XmlDocument xpatchFile=null;
                        XmlNamespaceManager xmlPatchFileManager=null;

                        try
                        {                            
                            // First attempt with DTD processing on. If it fails, the file is
                            // loaded again with DTD processing ignored.
                            xpatchFile = XmlHelper.LoadXmlFile(basePath, DtdProcessing.Parse);
                            xmlPatchFileManager = new XmlNamespaceManager(xpatchFile.NameTable);
                            XmlHelper.SetNamespaces(xmlPatchFileManager, xpatchFile);
                        }
                        catch (Exception e)
                        {
                            // There are HL7 reserved keywords that are not defined within the Regional v2.0 1DTD
                            // Just in case these tags are used / referenced inside regional documents. The parser will try
                            // to put this to a pseudo element and will complain about the "Missing element declaration in DTD"
                            // error. (Some early test documents tend to use this).
                            try
                            {
                                xpatchFile = XmlHelper.LoadXmlFile(basePath, DtdProcessing.Ignore);
                                xmlPatchFileManager = new XmlNamespaceManager(xpatchFile.NameTable);
                                XmlHelper.SetNamespaces(xmlPatchFileManager, xpatchFile);
                            }
                            catch
                            {
                                // If both loads fail, the reference is skipped without a Finding.
                                xpatchFile = null;
                            }
                        }

                        if (xpatchFile != null && xmlPatchFileManager!=null)
                        {
                            // Only grouped submissions are checked, meaning files that list more
                            // than one application.
                            if (xpatchFile.SelectNodes("//application", xmlPatchFileManager).Count > 1)
                            {
                                // For an index.xml reference such as
                                // "...\ind123456\0004\index.xml", the parent of its folder is
                                // "ind123456".
                                string grpFoldername = Directory.GetParent(Path.GetDirectoryName(baseUrl)).Name;
                                if (baseUrl.Contains("us-regional.xml")) grpFoldername = Directory.GetParent(Path.GetDirectoryName(baseUrl)).Parent.Parent.Name;
                                // A folder name shorter than six characters cannot carry a
                                // six-digit number, so a Finding about the folder name length is
                                // raised.
                                if (grpFoldername.Length < 6)
                                {
                                    Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax") + " - See external application folder name length", false, strDescribeLeafText);
                                }
                                else if (!grpFoldername.Substring(grpFoldername.Length - 6, 6).Equals(strAppNumCurrent))
                                {
                                    try
                                    {
                                        // The last six characters, for example "123456" from
                                        // "ind123456", are looked up as an application number in
                                        // the referenced file.
                                        XmlNode n = xpatchFile.SelectSingleNode("//application-number[.='" + grpFoldername.Substring(grpFoldername.Length - 6, 6) + "']");
                                        if (n != null)
                                        {
                                            // Maps type codes to folder prefixes: fdaat1 to nda,
                                            // fdaat2 to anda, fdaat3 to bla, fdaat4 to ind, fdaat5
                                            // to mf. Other codes are used as they are.
                                            string strAppType = n.Attributes["application-type"].Value;
                                            if (strAppType.Equals("fdaat1")) strAppType = "nda";
                                            if (strAppType.Equals("fdaat2")) strAppType = "anda";
                                            if (strAppType.Equals("fdaat3")) strAppType = "bla";
                                            if (strAppType.Equals("fdaat4")) strAppType = "ind";
                                            if (strAppType.Equals("fdaat5")) strAppType = "mf";
                                            // The folder must equal prefix plus number. For
                                            // example, fdaat4 with number 123456 expects
                                            // "ind123456". A number that is not listed raises no
                                            // Finding.
                                            if (!grpFoldername.Equals(strAppType + n.InnerText))
                                            {
                                                Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), false, "'" + strAppType + n.InnerText + "' was expected in the link to the previous file at: " + strDescribeLeafText);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A missing application-type attribute throws here. It is
                                        // logged, and a generic Finding is raised for the leaf.
                                        Logger.Error(baseUrl, e);
                                        Extension.Finding(rule, actionIndex, I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), false, strDescribeLeafText);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }


        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{ED92D5BE-B8CF-483F-8AD1-95AE0D67BD5A}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Check modified files in cross-reference scenario (Rule 1154)",
             Parameters = P_XML_FILE + ",current_app_number," + P_PARSE_DTD,
             LicKey = LIC_KEY_US_ECTD)]
        public void CheckModifiedFilesReferencingGroupedSubmissions_eV5_487(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Checks modified-file links that leave the current application folder. The referenced
            // sequence must be a grouped submission that lists the current application number,
            // otherwise a Finding is raised.
            const string P_APP_NUMBER = "current_app_number";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: xml_file
            var strXMLFile = Extension.GetParamResolved(P_XML_FILE, parameters, modParams);

            // Parameter handling: app_number
            var strAppNumCurrent = Extension.GetParamResolved(P_APP_NUMBER, parameters, modParams);

            // Parameter handling: parse_dtd
            var strParseDTD = Extension.GetParamResolved(P_PARSE_DTD, parameters, modParams, false, "true");
            if (String.IsNullOrEmpty(strParseDTD)) strParseDTD = "true";
            // DTD parsing defaults to on, and an empty parameter is treated the same way.
            var bParseDTD = Misc.BoolFromString(strParseDTD);

            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, actionIndex, strXMLFile, true);

            // If there is no file content then exit, probably there was a check earlier and it did not produce an indexFile
            if (string.IsNullOrEmpty(strXMLFile)) return;

            XmlDocument xIndex = Extension.GetXmlDocument(strXMLFile, bParseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(strXMLFile, bParseDTD);
            if ((nsmgr == null) || (xIndex == null))
            {
                Logger.Error(handler => handler("Could not load file {0}", strXMLFile));
                return;
            }

            // As in the addendum check, only leaves with an explicit operation other than new are
            // examined.
            XmlNodeList nl = xIndex.SelectNodes("//leaf[@operation!='new']", nsmgr);

            foreach (XmlNode nLeaf in nl)
            {
                string modifiedFileRef = XmlHelper.ValueFromNode<string>(nLeaf.SelectSingleNode("@modified-file"));
                if (string.IsNullOrEmpty(modifiedFileRef))
                {
                    continue;
                }

                // Dekorate message
                string strDescribeLeafText = Extension.GetLeafDescription_ModifiedFile(nLeaf, nsmgr);

                string leafId = XmlHelper.ValueFromNode<string>(nLeaf.SelectSingleNode("@ID"));

                // check id is uique not needed as stfinheritance should have asserd this,

                int fragmentSeperatorIndex = modifiedFileRef.IndexOf("#");
                // Only references in "path#id" form, with a non-empty path part, are followed.
                if (fragmentSeperatorIndex > 0)
                {
                    // the modfied file has been specified with a fragment seperator (even for the same file)

                    string basePath = modifiedFileRef.Substring(0, fragmentSeperatorIndex);
                    string baseUrl = modifiedFileRef.Substring(0, fragmentSeperatorIndex); // baseUrl is base path as provided in the XML, basePath is the resolved path to the file system

                    string idFragment = modifiedFileRef.Substring(fragmentSeperatorIndex + 1);

                    if (basePath.Length <= 0 || idFragment.Length <= 0)
                    {
                        // empty file path, that should not happen, so skip it :) as other validation should take care
                        continue;
                    }


                    //Resolve full path from backbone 
                    string backBoneFolder = strXMLFile.Substring(0, strXMLFile.LastIndexOf("\\") + 1);

                    basePath = Extension.BuildFullPath(backBoneFolder, basePath, true);
                    baseUrl = Extension.BuildFullPath(backBoneFolder, baseUrl, true);      // basepath is not needed but kept for compleness and debugging


                    // check if the triggering file is in context file and skip if so:
                    // might resolve to the xml file or to a file on equal level

                    if (Extension.IsFileInContextFolder(basePath, _runtimeData.Get<string>("r_app_path"), false))
                    {
                        // Links that stay inside the current application folder (r_app_path) are
                        // not examined.
                        continue;
                    }



                    if (basePath != null && basePath.Contains("index.xml"))
                    {
                        // read us regional and check if application no. is contained
                        basePath = Path.GetDirectoryName(basePath);
                        // Index references are redirected to the sequence's us-regional.xml, which
                        // lists the applications.
                        basePath = Path.Combine(basePath, "m1\\us\\us-regional.xml");
                    }

                    // now open it and check id

                    if (Extension.FileExists(basePath))
                    {
                        XmlDocument xpatchFile = null;
                        XmlNamespaceManager xmlPatchFileManager = null;

                        try
                        {
                            // Loaded with DTD processing first. On failure the load is retried
                            // with it ignored, and if that fails too the reference is skipped.
                            xpatchFile = XmlHelper.LoadXmlFile(basePath, DtdProcessing.Parse);
                            xmlPatchFileManager = new XmlNamespaceManager(xpatchFile.NameTable);
                            XmlHelper.SetNamespaces(xmlPatchFileManager, xpatchFile);
                        }
                        catch (Exception e)
                        {
                            // There are HL7 reserved keywords that are not defined within the Regional v2.0 1DTD
                            // Just in case these tags are used / referenced inside regional documents. The parser will try
                            // to put this to a pseudo element and will complain about the "Missing element declaration in DTD"
                            // error. (Some early test documents tend to use this).
                            try
                            {
                                xpatchFile = XmlHelper.LoadXmlFile(basePath, DtdProcessing.Ignore);
                                xmlPatchFileManager = new XmlNamespaceManager(xpatchFile.NameTable);
                                XmlHelper.SetNamespaces(xmlPatchFileManager, xpatchFile);
                            }
                            catch
                            {
                                xpatchFile = null;
                            }
                        }

                        if (xpatchFile != null && xmlPatchFileManager != null)
                        {
                            XmlNodeList appNodeList = xpatchFile.SelectNodes("//application", xmlPatchFileManager);                            

                            // More than one application means a grouped submission. A single
                            // application raises the "not a grouped submission" Finding.
                            if (appNodeList.Count >1) // multiple individual submissions
                            {                               

                                bool hasValidTargetApp = false;

                                // Every listed application is compared exactly with
                                // current_app_number. An application without application-number
                                // throws here, and nothing in this method catches it.
                                foreach (XmlNode appNode in appNodeList)
                                {
                                    // iterate over the patchIds and check if one matches
                                    if (appNode.SelectSingleNode("application-information/application-number").InnerText.Equals(strAppNumCurrent))
                                        hasValidTargetApp = true;
                                }

                                if (!hasValidTargetApp) // none of the patches matched
                                {                                 
                                    // The grouped submission exists but does not include the
                                    // current application.
                                    Extension.Finding(rule, actionIndex, "Modified file specified was not submitted to this application", false, strDescribeLeafText);
                                }


                            }
                            else
                                Extension.Finding(rule, actionIndex, "The referenced submission was not a grouped submission", false, strDescribeLeafText);
                        }
                    }
                }
            }
        }



        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A8AD12F9-F6A5-4B9C-8B41-4C95C8ECC3B5}", Category = CATEGORY, Subject = SUBJECT,
             Check = "Process Grouped Submission",
             Parameters = "application_sequence_folder,save_success_to,save_error_to,save_results_to,report_error,report_results,ignore_dtd",
             LicKey = LIC_KEY_US_ECTD)]
        public void ProcessGroupedSubmission(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Lists, for one sequence folder, the applications of a grouped submission that carry
            // no files of their own. The output is an XML root with one app element per
            // application.
            const string P_APP_SEQ_FOLDER = "application_sequence_folder";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_SAVE_SUCCESS_TO = "save_success_to";
            const string P_SAVE_RESULTS_TO = "save_results_to";
            const string P_REPORT_ERROR = "report_error";
            const string P_REPORT_RESULTS = "report_results";
            const string P_IGNORE_DTD = "ignore_dtd";

            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            var parameters = rule.Implementations[actionIndex].ActionParameters;

            // Parameter handling: application_sequence_folder
            var appSeqFolder = Extension.GetParamResolved(P_APP_SEQ_FOLDER, parameters, modParams);

            // Parameter handling: save_success_to
            var strSaveSuccessToVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, parameters, modParams).Trim();

            // Parameter handling: save_error_to
            var strSaveErrorToVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, parameters, modParams).Trim();

            // Parameter handling: save_results_to
            var strSaveResultsToVar = Extension.GetParamResolved(P_SAVE_RESULTS_TO, parameters, modParams).Trim();

            // Parameter handling: report_error
            bool bReportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, parameters, modParams, "false"));

            // Parameter handling: report_results
            bool bReportResults = Misc.BoolFromString(Extension.GetParam(P_REPORT_RESULTS, parameters, modParams, "false"));

            // Parameter handling: ignore_dtd
            bool bIgnoreDtd = Misc.BoolFromString(Extension.GetParamResolved(P_IGNORE_DTD, parameters, modParams, false, "false"));

            // Build output structure for results
            XmlDocument xDocOut = new XmlDocument();
            // The output is built in memory and is stored in the variable even when an error is
            // reported below.
            xDocOut.AppendChild(XmlHelper.Child(xDocOut, "root", ""));

            // The results variable is cleared first, so a failed run does not leave stale content
            // behind.
            if (!String.IsNullOrEmpty(strSaveResultsToVar)) Extension.SetVariable<string>(strSaveResultsToVar, "");

            // Declare output variable for Current View successfully
            if (!String.IsNullOrEmpty(strSaveSuccessToVar)) Extension.SetVariable<string>(strSaveSuccessToVar, "true");

            string strUSRegional = Path.Combine(appSeqFolder, @"m1", @"us", "us-regional.xml");
            if (!File.Exists(strUSRegional))
            {
                Extension.HandleError(rule, actionIndex, strSaveSuccessToVar, strSaveErrorToVar, bReportError,
                    "us-regional.xml not found", null);
                return;
            }
            // Load us-regional.xml
            try
            {
                // ignore_dtd chooses DtdProcessing.Ignore; otherwise the DTD is parsed.
                XmlDocument xDoc = XmlHelper.LoadXmlFile(strUSRegional, bIgnoreDtd ? DtdProcessing.Ignore : DtdProcessing.Parse);

                // iterate over actan=0 submissions containing multiple applications
                foreach (XmlNode nApp in xDoc.SelectNodes(@"//application[@application-containing-files='false']"))
                {
                    // app tag
                    XmlNode myApp = xDocOut.DocumentElement.AppendChild(XmlHelper.Child(xDocOut, "app", ""));

                    // Each child element (a from application-number, s from sequence-number, i
                    // from submission-id) is added in its own try, so a missing source element
                    // leaves out only that child.
                    try
                    {
                        myApp.AppendChild(XmlHelper.Child(xDocOut, "a", nApp.SelectSingleNode(@"application-information/application-number").InnerText));
                    }
                    catch { }
                    try
                    {
                        myApp.AppendChild(XmlHelper.Child(xDocOut, "s", nApp.SelectSingleNode(@"submission-information/sequence-number").InnerText));
                    }
                    catch { }
                    try
                    {
                        myApp.AppendChild(XmlHelper.Child(xDocOut, "i", nApp.SelectSingleNode(@"submission-information/submission-id").InnerText));
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                // A load or XPath failure goes to HandleError. The app elements collected so far
                // are still saved below.
                Extension.HandleError(rule, actionIndex, strSaveSuccessToVar, strSaveErrorToVar, bReportError,
                    "Error examining us-regional.xml", e);
            }

            if (!string.IsNullOrEmpty(strSaveResultsToVar))
            {
                // Same pointer pattern as elsewhere: the bare variable holds name + "_", which
                // holds the XML text.
                Extension.SetVariable<string>(strSaveResultsToVar, strSaveResultsToVar + "_"); // declare as type XmlDocument 
                Extension.SetVariable<string>(strSaveResultsToVar + "_", xDocOut.OuterXml);
            }
        }











        /******************************/

        #region Internal Methods

        /// <summary>
        /// Checks if a PDF file has XFA parts in it
        /// </summary>
        /// <param name="pdf">the PDF file as PDIDocument</param>
        /// <returns>True/False depending on if the PDF has XFA markup</returns>
        internal bool HasXfaData(PDIDocument pdf)
        {
            // The AcroForm entry is looked up from the document catalog. A missing or
            // non-dictionary entry means the document has no XFA.
            PDObject oAcroForm = pdf.Navigator.GetObject("/Catalog/AcroForm");
            if (!oAcroForm.IsDict()) return false;

            // Only an XFA array counts here. A single XFA stream is not treated as XFA by this
            // method.
            PDObject oXFA = oAcroForm.GetDict().Lookup("XFA");

            // XFA is normally in the form of an array: (important: case sensitive, all lower case)
            // 1. config [stream]
            // 2. datasets [stream]
            // 3. template [stream]
            // 4. other datasets?
            if (oXFA.IsArray())
                return true;


            // No XFA array: callers fall back to reading AcroForm fields.
            return false;
        }

        /// <summary>
        /// Returns the text of the stream that follows the "datasets" name in the XFA array. It
        /// returns null when there is no AcroForm dictionary, no XFA array, no such name, or the
        /// entry after the name is not a stream.
        /// </summary>
        internal string XfaDataSet(PDIDocument pdf)
        {
            PDObject oAcroForm = pdf.Navigator.GetObject("/Catalog/AcroForm");
            if (!oAcroForm.IsDict()) return null;

            PDObject oXFA = oAcroForm.GetDict().Lookup("XFA");

            // XFA is normally in the form of an array: (important: case sensitive, all lower case)
            // 1. config [stream]
            // 2. datasets [stream]
            // 3. template [stream]
            // 4. other datasets?
            if (oXFA.IsArray())
            {
                // The array alternates names and streams, so the loop stops one entry early to
                // leave room for the stream after the last name.
                for (int i = 0; i < oXFA.GetArray().Length - 1; i++)
                {
                    PDObject oArrayEntry1 = oXFA.GetArray().Get(i);
                    // The name comparison is exact and case-sensitive.
                    if (!oArrayEntry1.IsString() || oArrayEntry1.GetString() != "datasets")
                    {
                        continue;
                    }

                    PDObject oArrayEntry2 = oXFA.GetArray().Get(i + 1);
                    // check if oArrayEntry2 is a string or not

                    if (!oArrayEntry2.IsStream())
                        return null;

                    // Starts empty. GetData fills it through the ref parameter.
                    byte[] arr = new byte[] { };

                    oArrayEntry2.GetStream().GetData(ref arr, 0);

                    // The stream bytes are decoded as ASCII, so any non-ASCII byte in the dataset
                    // becomes '?'. The caller then parses the result as XML.
                    return Encoding.ASCII.GetString(arr, 0, arr.Length);
                }
            }

            // no XML Dataset data found
            return null;
        }

        #endregion
    }
}
