/*
 * Implements the workflow actions for files and folders: checking whether a file can be written
 * to, counting folders or folder entries that match regular expressions, comparing file checksums,
 * checking file attributes, and deleting files or folders with retries. Every action first finds
 * the active implementation's parameter set, resolves its parameters, and then inspects or changes
 * the file system. Results go back to the workflow in two ways: findings through Extension.Finding
 * or Extension.HandleError, and values written to workflow variables through
 * Extension.SetVariable. Paths in reports have the "r_app_path" variable cut out of them. Several
 * actions do nothing in test mode.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_General
    {
        /// <summary>
        /// CheckFilewritable
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{F6CDE35A-72C9-47C8-AFF8-0F94E660C160}", Category = "General", Subject = "Files and folders", Check = "Check if a given file is writable", Parameters = "path,save_success_to,save_error_to,report_finding,finding_text,report_error")]
        public void CheckFileWritable(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index chooses which implementation's ActionParameters are read, and the same
            // index is passed to every Finding and HandleError call below, so reports are tied to
            // that implementation.
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false, string.Empty);
            string successVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, string.Empty);
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, string.Empty);
            // A missing file is reported through the report_error flag, while a file that exists
            // but cannot be opened is reported through report_finding and finding_text.
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            bool reportFinding = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDING, actionParams, modParams, false, "false"));
            string findingText = Extension.GetParamResolved(P_FINDING_TEXT, actionParams, modParams, false, string.Empty);

            // A path that does not exist is reported as an error and never reaches the open
            // attempt, so success is only written for an existing file.
            if(!File.Exists(path))
            {
                Extension.HandleError(activity, actionParamsIndex, successVar, errorVar, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_general_file_does_not_exist", "The file {0} does not exist.", path), null);
            }
            else
            {
                try
                {
                    // File.OpenWrite opens an existing file without truncating it, and the stream
                    // is disposed at once, so the file's content is left unchanged. Only whether
                    // the open throws matters, for example because the file is read-only, locked
                    // or access is denied.
                    using (File.OpenWrite(path))
                        ;
                }
                catch(Exception ex)
                {
                    // The return keeps the success variable from being set to true after a failed
                    // open.
                    Extension.HandleError(activity, actionParamsIndex, successVar, errorVar, reportFinding, findingText, ex);
                    return;
                }

                // A boolean true is stored here, not the string "true" that the other actions
                // write.
                if (!string.IsNullOrWhiteSpace(successVar))
                    Extension.SetVariable(successVar, true);
            }
        }

        /// <summary>
        /// CheckFolderExistence
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{6B147705-79F9-419A-B66C-8076D4A7AC1E}", Category = "General", Subject = "Files and folders", Check = "Folder existence", Parameters = "path,filter,check_mode,check_type,save_result_to,save_count_to", LicKey = "General")]
        public void CheckFolderExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            string path;

            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            // In test mode the action only logs a message, so no parameters are resolved and no
            // variables are written.
            if (activity.IsTest)
            {
                WorkflowExtension_General.Logger.Info("This is CheckFolderExistence testing mode.");
            }
            else
            {
                path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
                string filterRule = Extension.GetParamResolved(P_FILTER, actionParams, modParams, true);
                // The filter is compiled before the check mode is parsed, so an invalid pattern
                // throws ArgumentException even when the mode turns out to be invalid.
                Regex regex = new Regex(filterRule);
                string typevalue = Extension.GetParamResolved(P_CHECK_TYPE, actionParams, modParams, false);
                string resultvar = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
                string varCount = Extension.GetParamResolved("save_count_to", actionParams, modParams, false, "").Trim();
                string modevalue = Extension.GetParamResolved(P_CHECK_MODE, actionParams, modParams, false);
                WorkflowExtension_General.FileCheckMode filemode = WorkflowExtension_General.FileCheckMode.notset;
                // If check_mode does not name a FileCheckMode member, the method ends here without
                // writing variables or reporting anything.
                if (!Enum.TryParse<WorkflowExtension_General.FileCheckMode>(modevalue, out filemode))
                {
                    filemode = WorkflowExtension_General.FileCheckMode.notset;
                }
                else
                {
                    DirectoryInfo directoryInfo;
                    try
                    {
                        // The DirectoryInfo constructor does not touch the disk, but it throws on
                        // a malformed path, for example one with illegal characters. That case is
                        // reported the same way as a missing folder.
                        directoryInfo = new DirectoryInfo(path);
                    }
                    catch(Exception ex)
                    {
                        WorkflowExtension_General.Logger.Error((FormatMessageHandler handler) => handler("Error in CheckFolderExistence: {0}", path), ex);
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), false, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found") + ":" + path);
                        return;
                    }
                    if (!directoryInfo.Exists)
                    {
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), false, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found") + ":" + path);
                        return;
                    }
                    int num = 0;
                    string text = "";
                    // Only folders_recursively searches the whole subtree. Every other parsed mode
                    // lists the immediate subfolders only.
                    DirectoryInfo[] directories = directoryInfo.GetDirectories("*.*", (filemode == WorkflowExtension_General.FileCheckMode.folders_recursively) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < directories.Length; i++)
                    {
                        DirectoryInfo directoryInfo2 = directories[i];
                        // By default the regex is tested against the full path. In single_folder
                        // mode it is tested against the folder name only, so anchored patterns
                        // such as "^bin$" work there.
                        bool flag = regex.IsMatch(directoryInfo2.FullName);
                        if (filemode == WorkflowExtension_General.FileCheckMode.single_folder)
                        {
                            flag = regex.IsMatch(directoryInfo2.Name);
                        }
                        if (flag)
                        {
                            num++;
                            if (string.IsNullOrEmpty(text))
                            {
                                text = directoryInfo2.FullName;
                            }
                            else
                            {
                                // Matched full paths are joined with '|' and no leading separator.
                                // For example, two matches give "C:\a\x|C:\a\y".
                                text = text + "|" + directoryInfo2.FullName;
                            }
                        }
                    }
                    // Both variables are written before any finding is raised, so they hold the
                    // match list and count even when the check later fails.
                    if (!string.IsNullOrEmpty(resultvar))
                    {
                        Extension.SetVariable(resultvar, text);
                    }
                    if (!string.IsNullOrEmpty(varCount))
                        Extension.SetVariable<string>(varCount, num.ToString());
                    // A check_type of "?" means at least one match is expected: zero matches
                    // produces a single finding that quotes the raw filter, and any other count
                    // passes.
                    if (typevalue.Equals("?"))
                    {
                        if (num == 0)
                        {
                            Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), false, filterRule);
                            return;
                        }
                        return;
                    }
                    else
                    {
                        // Any other check_type must be an integer string. Convert.ToInt32 throws
                        // FormatException otherwise.
                        int num2 = Convert.ToInt32(typevalue);
                        if (num != num2)
                        {
                            // An expected count of zero turns every matched folder into its own
                            // "invalid folder" finding. For example, 3 matches give 3 findings.
                            if (num2 == 0)
                            {
                                string[] array = text.Split(new char[]
                                {
                                '|'
                                });
                                for (int j = 0; j < array.Length; j++)
                                {
                                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_folders"), false, array[j]);
                                }
                                return;
                            }
                            // When folders were expected but none matched, only one finding is
                            // raised, and it describes the filter instead of listing paths.
                            if (num == 0)
                            {
                                Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), false, Misc.GetReportStringFromRegex(filterRule));
                                return;
                            }
                            // Otherwise each matched folder gets a finding that carries both
                            // counts. For example, expected 2 and found 3 gives three findings,
                            // each reading expected 2 / found 3. An equal count raises nothing.
                            if (!string.IsNullOrEmpty(text))
                            {
                                string[] array = text.Split(new char[]
                                {
                                '|'
                                });
                                for (int j = 0; j < array.Length; j++)
                                {
                                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_number_of_files_found") + " - " + I18N.AddWrapper("i18n_txt_rpt_general_expected") + num2.ToString() + " / " + I18N.AddWrapper("i18n_txt_rpt_general_found") + num.ToString(), false, array[j]);
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CheckFolderContent
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{009BEAE8-2A7D-4DCA-9153-22B6490FBF10}", Category = "General", Subject = "Files and folders", Check = "Folder content", Parameters = "path,file_list,check_type,check_folders_or_files,save_success_to,hide_errors,save_result_to", LicKey = "General")]
        public void CheckFolderContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            string folderToCheck;

            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            // Test mode only logs. The success variable is not touched.
            if (activity.IsTest)
            {
                WorkflowExtension_General.Logger.Info("This is CheckFolderContent testing mode.");
            }
            else
            {
                bool hideErrors = Misc.BoolFromString(Extension.GetParamResolved("hide_errors", actionParams, modParams, false, "false"));
                string successvar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "");
                // The success variable starts as "true", and every failing check below changes it
                // to "false". It is never set back to true.
                if (!string.IsNullOrEmpty(successvar))
                    Extension.SetVariable(successvar, "true");

                string resultvar = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
                folderToCheck = Extension.GetParamResolved(P_PATH, actionParams, modParams, false, "");
                // An empty or missing path is reported and marks failure. The DirectoryInfo checks
                // below only run for a path that Directory.Exists confirmed.
                if (string.IsNullOrEmpty(folderToCheck) || !Directory.Exists(folderToCheck))
                {
                    if (!hideErrors)
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_folder_not_found"), true, "[" + folderToCheck + "]");
                    if (!string.IsNullOrEmpty(successvar))
                        Extension.SetVariable(successvar, "false");
                }
                else
                {
                    DirectoryInfo directoryInfo;
                    try
                    {
                        directoryInfo = new DirectoryInfo(folderToCheck);
                    }
                    catch(Exception ex)
                    {
                        WorkflowExtension_General.Logger.Error(new Action<Common.Logging.FormatMessageHandler>(handler => handler.Invoke("Error in CheckFolderContent: {0}", new object[] { folderToCheck })), ex);
                        if (!hideErrors)
                            Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, folderToCheck);
                        if (!string.IsNullOrEmpty(successvar))
                            Extension.SetVariable(successvar, "false");
                        return;
                    }
                    if (!directoryInfo.Exists)
                    {
                        if (!hideErrors)
                            Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, folderToCheck);
                        if (!string.IsNullOrEmpty(successvar))
                            Extension.SetVariable(successvar, "false");
                        return;
                    }
                    // file_list is a comma-separated list of regular expressions, each tested
                    // against entry names, not full paths. Entries are not trimmed, so a space
                    // after a comma becomes part of the next pattern.
                    string fileSigns = Extension.GetParamResolved("file_list", actionParams, modParams, true);
                    string[] fileList = fileSigns.Split(new char[]
                    {
                    ','
                    });
                    string checkType = Extension.GetParamResolved(P_CHECK_TYPE, actionParams, modParams, false, "files");

                    // "files" skips directories and "folders" skips non-directories. Any other
                    // value lets both through.
                    string checkFolderOrFiles = Extension.GetParamResolved("check_folders_or_files", actionParams, modParams, false, "files");
                    if (string.IsNullOrEmpty(checkFolderOrFiles))
                        checkFolderOrFiles = "files";
                    int num = 0;
                    string text = "";
                    string stVresult = "";
                    // Only the immediate children of the folder are examined. Subfolders are never
                    // searched.
                    FileSystemInfo[] fileSystemInfos = directoryInfo.GetFileSystemInfos();
                    for (int i = 0; i < fileSystemInfos.Length; i++)
                    {
                        FileSystemInfo fileSystemInfo = fileSystemInfos[i];
                        // The Directory attribute flag decides whether an entry is a folder.
                        if ((checkFolderOrFiles.Equals("files") && (fileSystemInfo.Attributes & FileAttributes.Directory).Equals(FileAttributes.Directory)) || (checkFolderOrFiles.Equals("folders") && !(fileSystemInfo.Attributes & FileAttributes.Directory).Equals(FileAttributes.Directory)))
                        {
                            continue;
                        }
                        else
                        {
                            bool flag = false;
                            string[] array = fileList;
                            for (int j = 0; j < array.Length; j++)
                            {
                                string pattern = array[j];
                                // Every pattern is tested against every entry, and num grows once
                                // per matching pattern, not once per entry. For example, with
                                // patterns "\.txt$,^a" the entry "a.txt" adds 2 to num and is
                                // recorded twice.
                                Regex regex = new Regex(pattern);
                                if (regex.IsMatch(fileSystemInfo.Name))
                                {
                                    num++;
                                    flag = true;
                                    // Each recorded name is prefixed with '|', so text always
                                    // starts with a separator when it is not empty.
                                    text = text + "|" + fileSystemInfo.Name;
                                    if (!string.IsNullOrEmpty(resultvar))
                                    {
                                        try
                                        {
                                            // The result variable is appended to rather than
                                            // overwritten, so names from earlier runs or earlier
                                            // matches stay. If reading the variable throws, the
                                            // list restarts with this name.
                                            stVresult = Extension.GetVariable<string>(resultvar);
                                            stVresult = stVresult + "|" + fileSystemInfo.Name;
                                        }
                                        catch
                                        {
                                            stVresult = fileSystemInfo.Name;
                                        }
                                        Extension.SetVariable(resultvar, stVresult);
                                    }
                                }
                            }
                            // Check types "0" and "2" reject any entry that matches none of the
                            // patterns. Each such entry is reported with its full path and marks
                            // failure.
                            if ((checkType.Equals("0") || checkType.Equals("2")) && !flag)
                            {
                                if (!string.IsNullOrEmpty(successvar))
                                    Extension.SetVariable(successvar, "false");
                                if (checkFolderOrFiles.Equals("files"))
                                {
                                    if (!hideErrors)
                                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_files_found"), false, fileSystemInfo.FullName);
                                }
                                else
                                {
                                    if (!hideErrors)
                                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_folders"), false, fileSystemInfo.FullName);
                                }
                            }
                        }
                    }
                    // Check types "3" and "2" require at least one match overall. When nothing
                    // matched, every pattern is reported as missing.
                    if ((checkType.Equals("3") || checkType.Equals("2")) && num == 0)
                    {
                        if (!string.IsNullOrEmpty(successvar))
                            Extension.SetVariable(successvar, "false");
                        string[] array = fileList;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string checkPattern = array[i];
                            if (!hideErrors)
                                Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(checkPattern));
                        }
                    }
                    else
                        if (((checkType.Equals("1") || (checkType.Equals("0") && !fileSigns.Equals("^$")))) && num != fileList.Length)
                    {
                        // Because text starts with '|', the split yields an empty first element. A
                        // pattern that matches an empty string, such as "^$" or ".*", therefore
                        // always counts as found in this loop. Check types "1" and "0" only reach
                        // this branch when the match count differs from the number of patterns,
                        // and type "0" skips it entirely for the file list "^$".
                        string[] fileListFound = text.Split('|');
                        string[] array = fileList;
                        for (int i = 0; i < array.Length; i++)
                        {
                            string checkPattern = array[i];
                            bool fileExists = false;
                            string[] array2 = fileListFound;
                            for (int j = 0; j < array2.Length; j++)
                            {
                                string filename = array2[j];
                                string pattern = checkPattern;
                                Regex regex = new Regex(pattern);
                                if (!regex.IsMatch(filename))
                                {
                                    continue;
                                }
                                fileExists = true;
                            }
                            // A pattern is missing when no recorded name matches it. For example,
                            // with patterns "a\.txt,b\.txt" and only "a.txt" present, num is 1
                            // instead of 2, so "b\.txt" is reported.
                            if (!fileExists)
                            {
                                if (!string.IsNullOrEmpty(successvar))
                                    Extension.SetVariable(successvar, "false");
                                if (!hideErrors)
                                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(checkPattern));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CheckFileChecksum
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{91E7173A-0DD7-4E95-AF7B-550B017F0329}", Category = "General", Subject = "Files and folders", Check = "Compare Checksum", Parameters = "file,expected_checksums,report_missing_file,algorithm,finding_text,save_checksum_to,report_finding,save_result_to,save_error_to", LicKey = "General")]
        public void CheckFileChecksum(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            HashAlgorithm algorithm;
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, actionParams, modParams, false);
            // The default "[?]" acts as a marker for "no expected checksums given". Several
            // checksums are separated by commas and are not trimmed.
            string[] checksums = Extension.GetParamResolved("expected_checksums", actionParams, modParams, false, "[?]").Split(',');
            string checkMissingFile = Extension.GetParamResolved("report_missing_file", actionParams, modParams, false, "true");
            // An explicitly empty value is treated like the default, so missing files are reported
            // unless the parameter is set otherwise.
            if (string.IsNullOrEmpty(checkMissingFile))
                checkMissingFile = "true";
            bool reportMissing = Misc.BoolFromString(checkMissingFile);
            string findingText = Extension.GetParamResolved(P_FINDING_TEXT, actionParams, modParams, false, "");
            string algName = Extension.GetParamResolved("algorithm", actionParams, modParams, false, "md5");
            if (string.IsNullOrEmpty(algName))
                algName = "md5";
            string saveChecksumTo = Extension.GetParamResolved("save_checksum_to", actionParams, modParams, false, "").Trim();
            string reportMissing2 = Extension.GetParamResolved(P_REPORT_FINDING, actionParams, modParams, false, "true");
            if (string.IsNullOrEmpty(reportMissing2))
                reportMissing2 = "true";
            bool reportFinding = Misc.BoolFromString(reportMissing2);

            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();

            // Only "sha-256" or "sha256", in any letter case, select SHA-256. Every other name,
            // including misspellings, falls back to MD5.
            if (algName.Equals("sha-256", StringComparison.InvariantCultureIgnoreCase) ||
                algName.Equals("sha256", StringComparison.InvariantCultureIgnoreCase))
                algorithm = new System.Security.Cryptography.SHA256CryptoServiceProvider();
            else
                algorithm = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // "?" replaces an empty application path because string.Replace throws
            // ArgumentException when the string to replace is empty. The application path is
            // removed from file paths in findings.
            string appPath = Extension.GetVariable<string>("r_app_path", "?");

            if (string.IsNullOrEmpty(appPath))
                appPath = "?";

            // A missing file only raises a finding when report_missing_file allows it, but the
            // error variable is always written when it is named.
            if (!File.Exists(file))
            {
                if (reportMissing)
                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, file.Replace(appPath,""));
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "File not found: " + file);
            }
            else
            {
                // With only the marker present there is nothing to compare: the hash is computed
                // only if a variable will receive it, and the action stops without touching the
                // result or error variables.
                if (checksums.Length == 1 && checksums[0].Equals("[?]"))
                {
                    // only "save_checksum_to" is checked in the activity, so don't need to compare with the expected checksums
                    if (!string.IsNullOrEmpty(saveChecksumTo))
                        Extension.SetVariable(saveChecksumTo, Misc.GetHashFromFile(file, algorithm));
                    return;
                }
            
                DirectoryInfo info = new DirectoryInfo(file);

                bool fileMatch = false;
                // The comparison is an exact, case-sensitive string match, so expected values must
                // be written in the same form as the string GetHashFromFile returns. One matching
                // entry is enough.
                string checkSum = Misc.GetHashFromFile(file, algorithm);
                foreach (string item in checksums)
                {
                    if (checkSum.Equals(item))
                    {
                        fileMatch = true;
                        break;
                    }
                }

                // bool.ToString stores "True" or "False" here, with a capital first letter.
                if (!string.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable(saveResultTo, fileMatch.ToString());

                if (!string.IsNullOrEmpty(saveChecksumTo))
                    Extension.SetVariable(saveChecksumTo, checkSum);
                if (!fileMatch)
                {
                    if (!string.IsNullOrEmpty(saveErrorTo))
                        Extension.SetVariable(saveErrorTo, "Checksums do not match");
                    if (reportFinding)
                    {
                        // Variables in the expected list are resolved for the report only, and the
                        // commas are replaced by the localized "or" text. For example, two values
                        // read "a or b".
                        string providedHash = _profileData.ResolveVariables(string.Join(",", checksums), false);
                        providedHash = providedHash.Replace(",", I18N.L10N("i18n_txt_rpt_or"));
                        if (string.IsNullOrEmpty(findingText))
                            Extension.Finding(activity, actionParamsIndex, file.Replace(appPath,""), false, I18N.AddWrapper("i18n_txt_rpt_general_expected_checksum") + checkSum + " / " + I18N.AddWrapper("i18n_txt_rpt_general_provided_checksum") + providedHash);
                        else
                        {
                            // A custom finding text is used as a format string, with {0} replaced
                            // by the computed checksum and {1} by the expected list. If it is not
                            // a valid format string, String.Format throws and the default wording
                            // is used instead.
                            try
                            {
                                Extension.Finding(activity, actionParamsIndex, file.Replace(appPath, ""), false, String.Format(findingText, checkSum, providedHash));
                            } catch
                            {
                                Extension.Finding(activity, actionParamsIndex, file.Replace(appPath, ""), false, I18N.AddWrapper("i18n_txt_rpt_general_expected_checksum") + checkSum + " / " + I18N.AddWrapper("i18n_txt_rpt_general_provided_checksum") + providedHash);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CheckFilesProperty
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{A92D6C6D-CDA9-4DF5-BD01-7F44CFE8F6A6}", Category = "General", Subject = "Files and folders", Check = "File property", Parameters = "path,filter,check_mode,property,match_mode,save_success_to,hide_errors,save_error_to,save_result_to_var,save_result_to_file,hide_results", LicKey = "General")]
        public void CheckFilesProperty(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            string filter = Extension.GetParamResolved(P_FILTER, actionParams, modParams, true);
            string check_mode = Extension.GetParamResolved(P_CHECK_MODE, actionParams, modParams, false);
            string attrProperty = Extension.GetParamResolved("property", actionParams, modParams, false);
            string matchMode = Extension.GetParamResolved("match_mode", actionParams, modParams, false, "negative");
            // successVar is filled from save_error_to and receives the collected error text at the
            // end. resultSaveTo is filled from save_success_to and holds the "true"/"false"
            // status.
            string successVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, false, "").Trim();
            string saveResultFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "").Trim();
            string resultSaveTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "");
            bool hideErrors = Misc.BoolFromString(Extension.GetParamResolved("hide_errors", actionParams, modParams, false, "false"));
            bool hideResults = Misc.BoolFromString(Extension.GetParamResolved("hide_results", actionParams, modParams, false, "false"));

            FileCheckMode filemode = FileCheckMode.notset;
            // The status starts as "false", so an unparsable check_mode or test mode leaves it
            // false.
            if (!string.IsNullOrEmpty(resultSaveTo))
                Extension.SetVariable(resultSaveTo, "false");
            // An unrecognised check_mode ends the action silently, with no finding and no error
            // text.
            if (!(Enum.TryParse<FileCheckMode>(check_mode, out filemode)))
            {
                filemode = FileCheckMode.notset;
                return;
            }
            if (activity.IsTest)
            {
                return;
            }
            // From here the status stays "true" unless the folder is missing, a file raises an
            // exception, or writing the result file fails.
            if (!string.IsNullOrEmpty(resultSaveTo))
                Extension.SetVariable(resultSaveTo, "true");

            // An empty filter becomes ".*" so that every enumerated file is considered.
            if (filter.Length == 0)
                filter = ".*";

            if (!Directory.Exists(path))
            {
                if (!string.IsNullOrEmpty(resultSaveTo))
                    Extension.SetVariable(resultSaveTo, "false");
                Logger.Error((handler) => handler("Error in CheckFilesProperty (path not found): {0}", path));
                if (!hideErrors)
                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, path);
                if (!string.IsNullOrEmpty(successVar))
                    Extension.SetVariable(successVar, I18N.L10N("i18n_rpt_cannot_find_folder") + ": " + path);
            }
            else
            {
                // As in the checksum action, "?" stands in for an empty application path so that
                // string.Replace never receives an empty string.
                string appPath = Extension.GetVariable<string>("r_app_path", "?");

                if (string.IsNullOrEmpty(appPath))
                    appPath = "?";

                string errorsText = "";
                string filesText = "";
                // Only files_recursively descends into subfolders. The filter is passed as the
                // final argument of IO.EnumerateFiles alongside the "*.*" pattern.
                foreach (string file in IO.EnumerateFiles(path, "*.*", filemode.Equals(FileCheckMode.files_recursively) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, filter))
                {
                    try
                    {
                        // Any match_mode other than "positive", in any letter case, is the
                        // negative mode: it reports files that lack the attribute. Positive mode
                        // reports files that have it.
                        if (!matchMode.ToLower().Equals("positive"))
                        {
                            // property must name FileAttributes members, for example "ReadOnly" or
                            // "ReadOnly, Hidden". A file passes only if all named flags are set.
                            // An unknown name makes Enum.Parse throw inside the try, so every file
                            // is then reported as an error.
                            if (!(new FileInfo(file).Attributes & (FileAttributes)Enum.Parse(typeof(FileAttributes), attrProperty)).Equals(Enum.Parse(typeof(FileAttributes), attrProperty)))
                            {
                                if (!hideResults)
                                    Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_file_attribute"), false, file.Replace(appPath, ""));
                                filesText += file + "|";
                            }
                        }
                        else
                        {
                            if ((new FileInfo(file).Attributes & (FileAttributes)Enum.Parse(typeof(FileAttributes), attrProperty)).Equals(Enum.Parse(typeof(FileAttributes), attrProperty)))
                            {
                                if (!hideResults)
                                    Extension.Finding(activity, actionParamsIndex, "", false, file.Replace(appPath, ""));
                                filesText += file + "|";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one file marks the status false, is recorded with the file
                        // path and message, and lets the loop continue with the next file.
                        if (!string.IsNullOrEmpty(resultSaveTo))
                            Extension.SetVariable(resultSaveTo, "false");
                        if (!hideErrors)
                            Extension.Finding(activity, actionParamsIndex, ex.Message, false, file.Replace(appPath, ""));
                        errorsText += file + ": " + ex.Message + "|";
                    }
                }
                // The trailing '|' added after each entry is removed, so "a|b|" becomes "a|b" and
                // an empty list stays empty.
                if (errorsText.EndsWith("|"))
                    errorsText = errorsText.Substring(0, errorsText.Length - 1);
                if (filesText.EndsWith("|"))
                    filesText = filesText.Substring(0, filesText.Length - 1);

                if (!string.IsNullOrEmpty(saveResultFile))
                {
                    try
                    {
                        // The result file receives the same '|' separated list of reported files
                        // and is overwritten if it exists.
                        File.WriteAllText(saveResultFile, filesText);
                    }
                    catch (Exception ex)
                    {
                        Extension.HandleError(activity, actionParamsIndex, resultSaveTo, "", !hideErrors, "", ex);
                        errorsText += (!string.IsNullOrEmpty(errorsText) ? "|" : "") + ex.Message;
                    }
                }

                if (!string.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable(saveResultTo, filesText);
                // The error variable gets an empty string when nothing failed, so callers can test
                // it for emptiness.
                if (!string.IsNullOrEmpty(successVar))
                    Extension.SetVariable(successVar, errorsText);
            }
        }

        /// <summary>
        /// DeleteFileOrFolder
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{15BE0DA3-91FA-4021-809B-299A873F4DC9}", Category = "General", Subject = "Files and folders", Check = "Delete file or folder", Parameters = "path,file_pattern,file_regex,delete_recursively,report_findings,report_error,save_success_to,save_error_to,retries_max,retries_wait", LicKey = "General")]
        public void DeleteFileOrFolder(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string path = Extension.GetParamResolved(P_PATH, actionParams, modParams, false);
            string filter = Extension.GetParamResolved("file_pattern", actionParams, modParams, false, "");
            string regex = Extension.GetParamResolved("file_regex", actionParams, modParams, false, "");
            bool recursive = Misc.BoolFromString(Extension.GetParamResolved("delete_recursively", actionParams, modParams, false, "false"));
            bool reportFindings = Misc.BoolFromString(Extension.GetParamResolved("report_findings", actionParams, modParams, false, "false"));
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            string retries = Extension.GetParamResolved("retries_max", actionParams, modParams, false, "0").Trim();
            string retries_wait = Extension.GetParamResolved("retries_wait", actionParams, modParams, false, "1000").Trim();

            // Setting report_error also turns on reporting, because both flags feed the single
            // value passed to HandleError.
            reportFindings |= reportErrors;

            if (activity.IsTest)
            {
                // nothing to test
            }
            else
            {
                // Unparsable retry settings fall back to 0 retries and 1000 ms between attempts.
                int retries_max = 0;
                if (!int.TryParse(retries, out retries_max))
                    retries_max = 0;

                int nSleep = 1000;
                if (!int.TryParse(retries_wait, out nSleep))
                    nSleep = 1000;

                // The success variable starts as "false" and only becomes "true" after a delete
                // succeeds, or before the pattern-based deletions start.
                if (!string.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable(saveResultTo, "false");

                // Without a wildcard pattern or regex, path itself is the target: a single file,
                // or a whole folder with all its contents.
                if (string.IsNullOrEmpty(filter) && string.IsNullOrEmpty(regex))
                {
                    // this is the direct way to delete one file
                    if (File.Exists(path))
                    {
                        // The post-decrement gives retries_max + 1 attempts. For example, 2 allows
                        // tries while the counter reads 2, 1 and 0, and after the third failed try
                        // it is -1.
                        while (retries_max-- >= 0)
                        {
                            try
                            {
                                File.Delete(path);
                                if (!string.IsNullOrEmpty(saveResultTo))
                                    Extension.SetVariable(saveResultTo, "true");
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error((handler) => handler("Error deleting file {0}", path), ex);
                                // A negative counter means the attempt that just failed was the
                                // last, so the error is reported instead of sleeping. Earlier
                                // failures only log and wait nSleep milliseconds.
                                if (retries_max < 0)
                                {
                                    Extension.HandleError(activity, actionParamsIndex, saveResultTo, saveErrorTo, reportFindings, path, ex);
                                }
                                else
                                {
                                    Thread.Sleep(nSleep);
                                }
                            }
                        }
                    }
                    // and this is the quick way to delete a complete folder
                    else if (Directory.Exists(path))
                    {
                        while (retries_max-- >= 0)
                        {
                            try
                            {
                                // The recursive flag removes the folder together with everything
                                // inside it, whatever delete_recursively says. That parameter only
                                // affects the pattern-based branch.
                                Directory.Delete(path, true);
                                if (!string.IsNullOrEmpty(saveResultTo))
                                    Extension.SetVariable(saveResultTo, "true");
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error((handler) => handler("Error deleting folder {0}", path), ex);
                                if (retries_max < 0)
                                {
                                    Extension.HandleError(activity, actionParamsIndex, saveResultTo, saveErrorTo, reportFindings, path, ex);
                                }
                                else
                                {
                                    Thread.Sleep(nSleep);
                                }
                            }
                        }
                    }
                    else
                        // neither file or directory given
                        Extension.HandleError(activity, actionParamsIndex, saveResultTo, saveErrorTo, reportFindings, "File system object does not exist:" + path, null);
                }
                else
                {
                    // delete all files in a folder
                    if (Directory.Exists(path))
                    {
                        // In pattern mode the status is set to "true" before any file is deleted.
                        // Failures are then passed to HandleError along with this variable name.
                        if (!string.IsNullOrEmpty(saveResultTo))
                            Extension.SetVariable(saveResultTo, "true");
                        // file_pattern is the wildcard search pattern and file_regex is passed as
                        // the final argument. delete_recursively decides whether subfolders are
                        // searched. Only files are deleted, and folders are left in place.
                        foreach (string file in IO.EnumerateFiles(path, filter, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, regex))
                        {
                            // Each file gets its own copy of the retry budget, so one stubborn
                            // file does not use up the attempts for the rest.
                            int tries = retries_max;
                            while (tries-- >= 0)
                            {
                                try
                                {
                                    if (File.Exists(file))
                                        File.Delete(file);

                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error((handler) => handler("Cannot delete file {0}", file), ex);
                                    if (tries < 0)
                                    {
                                        // The reported subject is the folder path, not the file
                                        // that failed. The file name only appears in the log entry
                                        // above.
                                        Extension.HandleError(activity, actionParamsIndex, saveResultTo, saveErrorTo, reportFindings, path, ex);
                                    }
                                    else
                                    {
                                        Thread.Sleep(nSleep);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A pattern-based delete on a folder that does not exist deletes nothing
                        // and is reported as an error.
                        Extension.HandleError(activity, actionParamsIndex, saveResultTo, saveErrorTo, reportFindings, "Directory does not exist:" + path, null);
                    }
                }
            }
        }
    }
}
