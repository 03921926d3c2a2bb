/*
 * Provides eCTD validation checks that a workflow host discovers through MEF exports and calls
 * with a rule and its module parameters. Initialize must run first: it builds the
 * Globals.Extension helper from the imported profile and runtime data, and every check method
 * reads parameters, workflow variables and report output through that helper. The checks classify
 * sibling sequence folders as earlier or later than the current one, test whether the application
 * folder sits deep enough in the directory tree, resolve file references against a base path, and
 * find leaf IDs in a backbone XML file whose href matches given paths. Results go back as workflow
 * variables, findings or info entries, and optionally files.
 */
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Globals = ZALVAVIA.Automator.Globals;

/// <summary>
/// eCTD specific methods to validate eCTD applications
/// </summary>
namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Holds one Extension helper per instance, replaced on each Initialize call.
    /// </summary>
    public class eVExtension_eCTD
    {
        #region local class variables
        /// <summary>
        /// These fields are filled by MEF composition before any exported method is called;
        /// _profileData and _runtimeData are the inputs Initialize hands to the Extension helper.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;

        // create an instance of our extension scripts, used to provide helper methods
        private Globals.Extension Extension;
        /// <summary>
        /// Shared by every export attribute below so the checks are grouped under one category.
        /// </summary>
        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "General";

        // some const parameter names not part of the Globals.Extension <keyValues>
        private const string P_XML_FILE = "xml_file";
        private const string P_BACKBONE_KEY = "backbone_key";

        #endregion

        #region local helper properties
        // logging using lazy loading to reduce initial initialisation overhead
        static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<Globals.Extension>);
        /// <summary>
        /// Resolved on first use; entries are logged under the Globals.Extension logger name.
        /// </summary>
        private static ILog Logger { get { return LoggerLazy.Value; } }

        #endregion

        #region Initialize() method

        /// <summary>
        /// Clears the static combined sequence folder map on Globals.Extension, which is shared by
        /// all instances, so folders from an earlier application do not carry into this run, then
        /// creates the helper the check methods depend on.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = ""
        , Category = CATEGORY
        , Subject = SUBJECT
        , Check = ""
        , Parameters = ""
        , LicKey = "eCTD")]
        public void Initialize(string context = null)
        {
            // reset the Globals.Extension base object to avoid context related issues
            if (Globals.Extension.ApplicationSequenceFoldersCombined != null)
            {
                Globals.Extension.ApplicationSequenceFoldersCombined.Clear();
            }
            Extension = new Globals.Extension(_profileData, _runtimeData);
        }

        #endregion

        #region Check Sequence Number

        // method to check sequence numbers
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5AA429E2-9AC2-4A6F-ADB8-6D7415F94763}"
        , Category = CATEGORY
        , Subject = "Sequence Folder"
        , Check = "Check sequence number properties"
        , Parameters = "save_previous_sequences,save_next_sequences,initial_sequence_number,check_seq_folder_syntax_only,exclude_non_numeric_sequences_in_history,save_result_to_file,is_ectd4"
        , LicKey = "eCTD")]
        public void CheckSequenceNumber(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Selects which of the rule's implementations holds the parameters for this call;
            // every later parameter lookup uses it.
            int index = Extension.GetActionParamsIndex(rule, modParams);

            // get all parameters
            var parameters = rule.Implementations[index].ActionParameters;

            // Without a current sequence variable the check treats the folder as "0000".
            string currentSequence = Extension.GetVariable<string>("r_app_sequence", "0000");
            string prevSequences = Extension.GetParamResolved("save_previous_sequences", parameters, modParams, required: true);
            string nextSequences = Extension.GetParamResolved("save_next_sequences", parameters, modParams, required: true);
            // When the parameter is unset, the profile's initial sequence number is the fallback.
            string intialNumber = Extension.GetParamResolved("initial_sequence_number", parameters, modParams, required: true, fallbackValue: Extension.GetVariable<string>("r_app_sequence_initial", ""));
            bool excludeNonNumericSequences = Misc.BoolFromString(Extension.GetParamResolved("exclude_non_numeric_sequences_in_history", parameters, modParams, required: true, fallbackValue: "false"));
            bool seqFolderSyntaxOnly = Misc.BoolFromString(Extension.GetParamResolved("check_seq_folder_syntax_only", parameters, modParams, required: false, fallbackValue: "false"));
            string resultFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams);
            bool isEctd4 = Misc.BoolFromString(Extension.GetParamResolved("is_ectd4", parameters, modParams, required: false, fallbackValue: "false"));

            // correct initial seq number as varlist from profile if set and greater than seq number
            // this is needed to make sure this check works also for subsequent applications
            string initial_seq_profile = Extension.GetVariable<string>("r_app_sequence_initial", "");
            // Both values are compared as strings, which matches numeric order for equal-length
            // four-digit names: with profile "0003" and parameter "0001", "0003" wins, so a later
            // application whose history starts higher is not flagged.
            if (string.IsNullOrEmpty(intialNumber) || initial_seq_profile.CompareTo(intialNumber) > 0)
            {
                intialNumber = Extension.GetVariable<string>("r_app_sequence_initial", "");
            }

            string prevSequencesList = "";
            string nextSequencesList = "";

            // if initial sequence folder number detected is less than the profile or passed in configuration paramter
            // log a message to inform of the change
            if (currentSequence.CompareTo(intialNumber) < 0 && currentSequence.Length == 4)
            {
                Extension.Info(rule, index, null
                    , Extension.GetVariable<string>("r_sequence_path", "?")
                    , false
                    , I18N.AddWrapper(LocalDef.I18N_TXT_RPT_INITIAL_SEQ_NUMBER_CORRECTED, intialNumber, currentSequence));
                Extension.SetVariable<string>("r_app_sequence_initial", currentSequence);
                intialNumber = currentSequence;
            }

            // if we are not validating an eCTD4 application, we can stop if we are not any 4-digit sequence folder
            if ((currentSequence.Length != 4 && !isEctd4) || !Misc.IsNumeric(currentSequence))
            {
                Extension.Finding(rule, index, Extension.GetVariable<string>("r_sequence_path", "?")
                    , false
                    , I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_SEQUENCE_FOLDER_NOT_NUMERIC));
                return;
            }

            bool anySequencesBefore = false;

            // Stays -1 if parsing fails; only the eCTD4 branch uses the number.
            int currentSequenceNo = -1;
            int.TryParse(currentSequence, out currentSequenceNo);
            // for eCTD4 compare the sequence folders numerically
            if (isEctd4)
            {
                // Replaces the shared static map with one ordered by NaturalSortComparer before
                // the folder list is read.
                Globals.Extension.ApplicationSequenceFoldersCombined = new SortedDictionary<string, string>(new NaturalSortComparer<string>(true));
                foreach (var seq in Extension.GetListOfAllSequenceFolders(Extension.GetVariable<string>("r_app_path", "")))
                {
                    int testNumber = -1;

                    // Numeric comparison matters here: "9" is earlier than "10", while a string
                    // comparison would put it later. Names that do not parse as int go into
                    // neither list, whatever excludeNonNumericSequences says.
                    if (int.TryParse(seq.Key, out testNumber))
                    {
                        if (testNumber < currentSequenceNo)
                        {
                            anySequencesBefore = true;
                            if (!string.IsNullOrEmpty(prevSequencesList))
                            {
                                prevSequencesList += "|";
                            }
                            prevSequencesList += seq.Key;
                        }
                        else if (testNumber > currentSequenceNo)
                        {
                            if (!string.IsNullOrEmpty(nextSequencesList))
                            {
                                nextSequencesList += "|";
                            }
                            nextSequencesList += seq.Key;
                        }
                    }
                }
            }
            else
            {
                // find all subfolders and check if they are before or after current application sequence number
                foreach (var seq in Extension.GetListOfAllSequenceFolders(Extension.GetVariable<string>("r_app_path", "")))
                {
                    // Only when this option is set are non-numeric folder names skipped; otherwise
                    // they are placed by string comparison.
                    if (excludeNonNumericSequences)
                    {
                        int checkNumber = -1;
                        if (!int.TryParse(seq.Key, out checkNumber))
                        {
                            continue;
                        }
                    }

                    // A folder equal to the current name lands in neither list, so the current
                    // sequence never appears in its own history. Entries are joined with '|' in
                    // enumeration order.
                    if (seq.Key.CompareTo(currentSequence) < 0)
                    {
                        anySequencesBefore = true;
                        if (!string.IsNullOrEmpty(prevSequencesList))
                        {
                            prevSequencesList += "|";
                        }
                        prevSequencesList += seq.Key;
                    }
                    else if (seq.Key.CompareTo(currentSequence) > 0)
                    {
                        if (!string.IsNullOrEmpty(nextSequencesList))
                        {
                            nextSequencesList += "|";
                        }
                        nextSequencesList += seq.Key;
                    }
                }
            }

            // A non-initial sequence with no earlier folder means its history is missing;
            // syntax-only mode skips this finding.
            if (!intialNumber.Equals(currentSequence) && !anySequencesBefore && !seqFolderSyntaxOnly)
            {
                Extension.Finding(rule, index, Extension.GetVariable<string>("r_sequence_path", "?")
                    , false
                    , I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_SEQUENCE_NOT_INITIAL));
            }

            // The parameter values are the names of the workflow variables that receive the '|'
            // lists; an empty list is stored as an empty string.
            if (!string.IsNullOrEmpty(nextSequences))
            {
                Extension.SetVariable<string>(nextSequences, nextSequencesList);
            }

            if (!string.IsNullOrEmpty(prevSequences))
            {
                Extension.SetVariable<string>(prevSequences, prevSequencesList);
            }

            // Earlier folders are written first, then later ones, all as "sequence" elements under
            // one "sequences" root.
            if (!string.IsNullOrEmpty(resultFile))
            {
                // write the information to xml to make sure we can read it back again
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateElement("sequences"));

                    // Splitting an empty list yields one empty entry, which is skipped, so a file
                    // with an empty root is still saved. Each entry has its own try so one bad
                    // name does not stop the rest.
                    foreach(var seq in prevSequencesList.Split('|'))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(seq))
                            {
                                // The number attribute is the last 4 characters of the folder
                                // name; a name shorter than 4 characters is padded with leading
                                // zeros first.
                                doc.DocumentElement.AppendChild(XmlHelper.Child(doc, "sequence", seq, XmlHelper.Attr(doc, "number", seq.PadLeft(4, '0').Substring(Math.Max(0, seq.Length - 4)))));
                            }
                        }
                        catch(Exception ex)
                        {
                            Logger.Error("Error in sequence folder name:" + XmlHelper.Attr(doc, "number", seq), ex);
                        }
                    }

                    foreach (var seq in nextSequencesList.Split('|'))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(seq))
                            {
                                // Example: "12" pads to "0012" and Substring(0) keeps "0012";
                                // "12345" stays unpadded and Substring(1) gives "2345".
                                doc.DocumentElement.AppendChild(XmlHelper.Child(doc, "sequence", seq, XmlHelper.Attr(doc, "number", seq.PadLeft(4, '0').Substring(Math.Max(0, seq.Length - 4)))));
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error in sequence folder name:" + XmlHelper.Attr(doc, "number", seq), ex);
                        }
                    }

                    // Overwrites any existing file at this path.
                    doc.Save(resultFile);
                }
                catch(Exception ex)
                {
                    // Save and document errors are logged only; the check itself does not report
                    // them.
                    Logger.Error("Error saving file " + resultFile, ex);
                }
            }
        }

        #endregion

        #region Check Application Folder

        // method to check application folder
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{55DFCEFD-8584-43CF-87F5-498AA969A3A9}"
        , Category = CATEGORY
        , Subject = "Application Folder"
        , Check = "Check application folder location"
        , Parameters = ""
        , LicKey = "eCTD")]
        public void CheckAppFolder(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(rule, modParams);

            // get all parameters
            var parameters = rule.Implementations[index].ActionParameters;

            Uri path;
            // default to true unless unc path with machine name only
            bool result = true;

            // The check starts by assuming the folder is valid and only clears result on the
            // failures below.
            string folder = Extension.GetVariable<string>("r_sequence_path_backslash");
            try
            {
                // A path that is not a valid absolute URI throws here; the empty catch ignores it
                // and the finally block still runs the depth test.
                path = new Uri(folder);
                // For a UNC path the folder is invalid when it has no parent or its parent's name
                // equals the host name.
                if (path.IsUnc)
                {
                    // if we have no root or it equals the machine name (server name) the folder is not valid
                    if (Directory.GetParent(folder) == null || path.Host.Equals(Directory.GetParent(folder).Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = false;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // The folder needs a grandparent directory: "C:\app\0000" passes, while
                    // "C:\0000" has a parent of "C:\" whose Parent is null, so it fails.
                    if (new DirectoryInfo(folder).Parent.Parent == null)
                    {
                        result = false;
                    }
                }
                catch
                {
                    // Any exception here also marks the folder invalid, including a null Parent, a
                    // null folder, or a path DirectoryInfo rejects.
                    result = false;
                }
            }


            // One finding with the folder text is reported, whichever test cleared result.
            if (!result)
            {
                Extension.Finding(rule, index
                                  , I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false, folder);
            }
        }

        #endregion

        #region File Reference

        // method to check/resolve file references
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{610FEEDD-DD14-46F9-A091-8E88ED8A2EEC}"
        , Category = CATEGORY
        , Subject = "File Reference"
        , Check = "Resolve"
        , Parameters = "file_path,base_path,check_existence,report_result,save_result_to,use_alternate_sequence_folder"
        , LicKey = "eCTD")]
        public void ResolveFileReference(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(rule, modParams);

            // get all parameters
            var parameters = rule.Implementations[index].ActionParameters;

            // The three path parameters have no fallback value; the Boolean options below default
            // to false.
            string path = Extension.GetParamResolved("file_path", parameters, modParams);
            string base_path = Extension.GetParamResolved("base_path", parameters, modParams);
            string save_result_to = Extension.GetParamResolved("save_result_to", parameters, modParams);
            bool report_result = Misc.BoolFromString(Extension.GetParamResolved("report_result", parameters, modParams, required: true, fallbackValue: "false"));
            bool check_existance = Misc.BoolFromString(Extension.GetParamResolved("check_existence", parameters, modParams, required: true, fallbackValue: "false"));
            bool useAlternateSequenceFolder = Misc.BoolFromString(Extension.GetParamResolved("use_alternate_sequence_folder", parameters, modParams, required: true, fallbackValue: "false"));

            // References are normalized to backslash separators before any path is built.
            path = path.Replace("/", @"\");

            if (useAlternateSequenceFolder)
            {
                // In this mode BuildFullPath is called with its extra flag set, and an empty
                // result counts as not found.
                string resolvedPath = Extension.BuildFullPath(base_path, path, true);

                // The not-found branch runs only when existence checking is on; without it an
                // empty resolved path is still reported and stored as the result.
                if (check_existance && string.IsNullOrEmpty(resolvedPath))
                {
                    if (!string.IsNullOrEmpty(save_result_to))
                    {
                        Extension.SetVariable<string>(save_result_to, "false");
                    }
                    if (report_result)
                    {
                        Extension.Finding(rule, index, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST), false, path);
                    }

                }
                else
                {
                    if (report_result)
                    {
                        Extension.Info(rule, index, null, path, false, resolvedPath);
                    }

                    // The result variable holds either a resolved path or the text "false", so
                    // later rules must test for "false" rather than for an empty value.
                    if (!string.IsNullOrEmpty(save_result_to))
                    {
                        Extension.SetVariable<string>(save_result_to, resolvedPath);
                    }
                }
                // The alternate-folder mode returns here, so the standard resolution below never
                // runs for it.
                return;
            }

            string fullpath = Extension.BuildFullPath(base_path, path);

            // LocateFile returning null is the only not-found signal here; with check_existence
            // off, the built path is stored without being checked.
            if (check_existance && Extension.LocateFile(fullpath) == null)
            {
                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable<string>(save_result_to, "false");
                }
                if (report_result)
                {
                    Extension.Finding(rule, index, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST), false, fullpath);
                }

            }
            else
            {
                // On success the info entry pairs the reference as given with the path it resolved
                // to.
                if (report_result)
                {
                    Extension.Info(rule, index, null, path, false, fullpath);
                }

                if (!string.IsNullOrEmpty(save_result_to))
                {
                    Extension.SetVariable<string>(save_result_to, fullpath);
                }
            }

        }

        #endregion

        #region Get Leaf ID By relative file path

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{277C1337-FCD1-4031-9B4C-C5B114B0A280}"
        , Category = CATEGORY
        , Subject = "File Reference"
        , Check = "Get Leaf ID from file path"
        , Parameters = "file_path,base_path,backbone_id,save_result_to_var,save_result_to_file,report_error,save_success_to,save_error_to,ignore_dtd"
        , LicKey = "eCTD")]
        public void GetLeafIDByHREF(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(rule, modParams);

            // get all parameters
            var parameters = rule.Implementations[index].ActionParameters;

            string file_path = Extension.GetParamResolved("file_path", parameters, modParams);
            string base_path = Extension.GetParamResolved("base_path", parameters, modParams);
            string backboneKey = Extension.GetParamResolved("backbone_id", parameters, modParams);

            // Trim is called directly on these results, so the helper must return non-null strings
            // for them.
            string saveResultToVariable = Extension.GetParamResolved("save_result_to_var", parameters, modParams).Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", parameters, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams));
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams).Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams).Trim();

            bool ignoreDtd = Misc.BoolFromString(Extension.GetParamResolved("ignore_dtd", parameters, modParams, required: false, fallbackValue: "false"));

            try
            {
                // Success is set to "true" and the error cleared before any work; HandleError is
                // given both variable names on each failure path below.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    Extension.SetVariable<string>(saveSuccessTo, true.ToString().ToLower());
                }
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable<string>(saveErrorTo, "");
                }

                // The backbone file comes from either a backbone key or a file, as the helper
                // decides; an empty result ends the method.
                var backboneFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, index, backboneKey, reportError);
                if (string.IsNullOrEmpty(backboneFile))
                {
                    Extension.HandleError(rule, index, saveSuccessTo, saveErrorTo
                        , false
                        , I18N.AddWrapper("i18n_rpt_cannot_load_file") + " " + backboneKey
                        , null);
                    return;
                }

                // DTD processing is turned off when ignore_dtd is set; the namespace manager is
                // built with the same setting.
                XmlDocument xmldoc = Extension.GetXmlDocument(backboneFile, !ignoreDtd, rule);
                var nsmgr = Extension.GetXmlNameSpaceManager(backboneFile, !ignoreDtd);

                // The namespace manager supplies the "xxx" prefix used in the XPath below, so
                // without it no query is run.
                if (nsmgr == null)
                {
                    Extension.HandleError(rule, index, saveSuccessTo, saveErrorTo
                       , reportError
                       , I18N.AddWrapper("i18n_rpt_cannot_load_file") + " " + backboneFile
                       , null);
                    return;
                }
                List<string> fileNames = new List<string>();

                List<string> leafIds = new List<string>();

                // Targets are matched in lower case with '\' separators, pipe-separated, and must
                // equal the full path built from base_path and each href.
                fileNames.AddRange((file_path.ToLower().Replace('/', '\\').Split('|')));

                // Every leaf element in the document is scanned, whatever its depth.
                foreach (XmlNode leaf in xmldoc.SelectNodes(@"//xxx:leaf", nsmgr))
                {
                    if (leaf.Attributes["xlink:href"] != null)
                    {
                        string href = leaf.Attributes["xlink:href"].Value;
                        // Each href is built into a full path from base_path and lower-cased, so
                        // the comparison ignores case but not the form of the path.
                        string path = Extension.BuildFullPath(base_path, href);
                        path = path.ToLower();
                        if (fileNames.Contains(path))
                        {
                            // Each matching leaf adds its ID, so two leaves with the same href
                            // give two entries. A match without an ID attribute throws and ends in
                            // the catch below.
                            leafIds.Add(leaf.Attributes["ID"].Value);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // IDs are joined with ':' in document order; with no match the variable is set
                    // to an empty string.
                    Extension.SetVariable<string>(saveResultToVariable, string.Join(":", leafIds));
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // Appends one ID per line and creates the file if it is missing, so repeated
                    // runs build up a combined list.
                    File.AppendAllLines(saveResultToFile, leafIds);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including XML load errors, is routed through HandleError with the
                // success and error variable names.
                Extension.HandleError(rule, index, saveSuccessTo, saveErrorTo
                        , reportError
                        , "Error getting leaf ID(s)", ex);

                return;
            }
        }

        #endregion
    }
}
