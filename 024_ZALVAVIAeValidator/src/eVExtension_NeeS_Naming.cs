/*
 * Implements two workflow checks on a submission folder tree and exports them for MEF composition.
 * One check reports files whose paths end in none of a comma-separated list of extensions. The
 * other compares folder paths and file names against item patterns read from an XML naming file.
 * Initialize must run first, because both checks resolve parameters and record findings through
 * the Extension helper it builds. For the naming check, the entry method resolves parameters and
 * parses the mode, then CheckNamingConventionsByFolders walks the tree and filters it by module.
 * It asks CheckFolderCompliance and CheckFileNameCompliance whether each path fits some item, and
 * reports each miss as a finding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Xml;
using ZALVAVIA.Automator;
using g = ZALVAVIA.Automator.Globals;
using Globals = ZALVAVIA.Automator.Globals;
using System.IO;
using Common.Logging;
using System.Text.RegularExpressions;
			
namespace ZALVAVIA.eValidator
{
    public class eVExtension_NeeS_Naming
    {
        [Import]
        private CompositionContainer _myCC;
        /// <summary>
        /// Profile and runtime data are handed to the Extension helper in Initialize.
        /// </summary>
        [Import]
        private IProfileData _profileData = null;
        [Import]
        private IWorkflowRuntimeData _runtimeData = null;
        [Import]
        private ILicenseData _licenseData = null;


        #region Internal objects

        /// <summary>
        /// The logger is created on first use, which here is only when a naming file fails to load.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_NeeS_Naming>);

        private static ILog Logger => LoggerLazy.Value;


        /// <summary>
        /// Set by Initialize. Both checks read parameters and record findings through it, so
        /// calling a check before Initialize throws a NullReferenceException.
        /// </summary>
        Globals.Extension Extension;

        // Extension constants
        private const string CATEGORY = "NeeS";
        private const string SUBJECT = "Naming";

        /// <summary>
        /// Parameter keys looked up in the rule's action parameters; the other parameter names are
        /// written inline where they are read.
        /// </summary>
        private const string P_FOLDER = "folder";
        private const string P_BACKBONE_KEY = "backbone_key";
        private const string P_CHECK_MODE = "check_mode";

        /// <summary>
        /// Parsed from check_mode by name or number. Only folders_recursively, files_recursively
        /// and paths_recursively lead to findings; any other value, notset included, walks the
        /// files without reporting. A combined value such as "files_recursively, paths_recursively"
        /// parses to 144, equals none of them, and also reports nothing.
        /// </summary>
        [Flags]
        private enum FileCheckMode : int
        {
            notset = 0,
            single_folder = 1,
            single_file = 2,
            single_path = 4,
            files_in_folder = 8,
            files_recursively = 16,
            folders_recursively = 32,
            paths_in_folder = 64,
            paths_recursively = 128,
        }

        #endregion


        // Save mandatory extension parameters
        [Export("MethodExport"), WorkflowExtensionExport(Id = "", Category = "NeeS", Subject = "Naming", Check = "", Parameters = "", LicKey = "NeeS")]
        public void Initialize(string context = null)
        {
            // Each call replaces the helper with one built from the current profile and runtime
            // data.
            Extension = new Globals.Extension(_profileData, _runtimeData);
        }


        [Export("MethodExport"), WorkflowExtensionExport(Id = "{BD31DCF2-93D0-4E62-BF62-181DC89DDCB3}", Category = "NeeS", Subject = "Naming", Check = "Files and Folders", Parameters = "folder,naming_file,modules,check_mode,is_strict_naming,escape_folder_regex,ignore_case", LicKey = "NeeS")]
        public void Check_NeeS_Naming(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Selects which of the rule's implementations supplies the action parameters; the same
            // index is passed on to every finding.
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> modActionParams = rule.Implementations[implementationIndex].ActionParameters;

            string folder = Extension.GetParamResolved(P_FOLDER, modActionParams, modParams);
            string moduleList = Extension.GetParamResolved("modules", modActionParams, modParams);
            string checkModeAsString = Extension.GetParamResolved(P_CHECK_MODE, modActionParams, modParams);
            string namingFile = Extension.GetParamResolved("naming_file", modActionParams, modParams);
            bool isStrictNaming = g.Misc.BoolFromString(Extension.GetParamResolved("is_strict_naming", modActionParams, modParams));
            // The two optional flags fall back to "false" when unset; is_strict_naming gets no
            // default here.
            bool escapeFolderRegex = g.Misc.BoolFromString(Extension.GetParamResolved("escape_folder_regex", modActionParams, modParams, checkIfDefaultValue: false, defaultValue: "false"));
            bool ignoreCase = g.Misc.BoolFromString(Extension.GetParamResolved("ignore_case", modActionParams, modParams, checkIfDefaultValue: false, defaultValue: "false"));

            // An empty folder parameter falls back to the current sequence root.
            if (string.IsNullOrEmpty(folder))
            {
                folder = Extension.GetVariable<string>("r_sequence_path_backslash");
            }

            FileCheckMode checkMode = FileCheckMode.notset;
            // An unparsable mode ends the check silently, with no finding. TryParse also accepts
            // numbers and matches names case-sensitively, so "8" gives files_in_folder and
            // "Files_Recursively" is rejected.
            if (!Enum.TryParse<FileCheckMode>(checkModeAsString, out checkMode))
            {
                checkMode = FileCheckMode.notset;
                return;
            }

            CheckNamingConventionsByFolders(rule, implementationIndex, folder, moduleList, namingFile, isStrictNaming, checkMode, escapeFolderRegex, ignoreCase);
        }


        [Export("MethodExport"), WorkflowExtensionExport(Id = "{B1E6344D-33D2-4759-ADDF-6CC9F281CFF5}", Category = "NeeS", Subject = "Naming", Check = "File Extensions", Parameters = "folder,extensions", LicKey = "NeeS")]
        public void Check_NeeS_FileExtensions(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> modActionParams = rule.Implementations[implementationIndex].ActionParameters;

            string folder = Extension.GetParamResolved(P_FOLDER, modActionParams, modParams);
            string extensions = Extension.GetParamResolved("extensions", modActionParams, modParams);

            if (string.IsNullOrEmpty(folder))
            {
                folder = Extension.GetVariable<string>("r_sequence_path_backslash");
            }

            // Entries are not trimmed: with "pdf, xml" the second entry is " xml", including the
            // space.
            string[] validExtensions = extensions.Split(',');

            bool isValid = false;
            // Every file at any depth is tested. It passes if its full path ends with any entry,
            // compared case-sensitively, so "a.PDF" fails against "pdf".
            foreach (string fileName in g.IO.EnumerateFiles(folder, "*", System.IO.SearchOption.AllDirectories))
            {
                isValid = false;
                foreach (string validExtension in validExtensions)
                {
                    if (fileName.EndsWith(validExtension))
                    {
                        isValid = true;
                        break;
                    }
                }
                if (!isValid)
                {
                    // One finding per failing file, carrying its full path.
                    Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_NAMING_INCORRECT_EXTENSION), false, fileName);
                }
            }

        }

        /// <summary>
        /// This function checks a folder structure against a naming convention
        /// </summary>
        /// <param name="folder">folder to check</param>
        /// <param name="moduleList">subfolders of folder must be in here</param>
        /// <param name="namingFile">naming file containing naming conventions</param>
        /// <param name="isStrictNaming">true folder and all sub folders mus be in naming convention (including final /), false folders are just checked prefix matching</param>
        /// <param name="ignoreCase">true if case is ignored</param>
        private void CheckNamingConventionsByFolders(IWorkflowActivity rule, int implementationIndex, string folder, string moduleList, string namingFile, bool isStrictNaming, FileCheckMode checkMode, bool escapeFolderRegex, bool ignoreCase)
        {
            // Split always yields at least one entry, so the module filter below always runs. An
            // empty module list gives one empty name, which selects any path containing the
            // sequence path.
            List<string> myModules = new List<string>();
            myModules.AddRange(moduleList.Split(','));

            Extension.GetVariable<string>("r_app_path");
            // Both sequence paths use backslashes to match the normalised paths below. The paths
            // they are tested against are lowercased, so the module filter matches only if these
            // variables are lowercase too.
            string mySequencePathBackslash = Extension.GetVariable<string>("r_sequence_path_backslash").Replace('/', '\\');
            string mySequencePath = Extension.GetVariable<string>("r_sequence_path").Replace('/', '\\');

            XmlDocument Doc;
            try
            {
                // A load failure and a null document both end the check with a single finding that
                // names the file; the exception is also logged.
                Doc = Extension.LoadValidatorNamingFile(namingFile);
            }
            catch (Exception exc)
            {
                Logger.Error(m => m("Could not load naming file {0}", namingFile), exc);
                Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_NAMING_COULD_NOT_LOAD_NAMING_FILE), false, namingFile);
                return;
            }

            if (Doc == null)
            {
                Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_NAMING_COULD_NOT_LOAD_NAMING_FILE), false, namingFile);
                return;
            }

            string Home = Doc.DocumentElement.SelectSingleNode("@home").Value;
            // "//item" selects item elements at any depth, tried in document order; the first that
            // fits wins.
            XmlNodeList nItems = Doc.DocumentElement.SelectNodes("//item");

            System.IO.DirectoryInfo DirInfo = new System.IO.DirectoryInfo(folder);

            string subPath;
            string checkPath;


            if (checkMode.Equals(FileCheckMode.folders_recursively))
            {
                // Full paths with backslashes, so removing the sequence-root prefix below lines
                // up.
                foreach (string directory in System.Linq.Enumerable.Select(g.IO.EnumerateDirectories(folder, "*.*", System.IO.SearchOption.AllDirectories), d => Path.GetFullPath(d).Replace('/', '\\')))
                {
                    System.IO.DirectoryInfo subDirInfo = new System.IO.DirectoryInfo(directory);
                    try
                    {
                        // Only leaf directories, those without subfolders, are checked; a
                        // directory that cannot be listed is skipped.
                        if (subDirInfo.GetDirectories().Length != 0)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    if (myModules.Count > 0)
                    {
                        // Despite its name, the flag marks the directory as selected: it is
                        // checked only if some module entry sets the flag, otherwise the loop
                        // moves on.
                        bool ignore = false;
                        foreach (string moduleName in myModules)
                        {
                            // A trailing backslash lets the root compare equal to the sequence
                            // root, which the code treats as ending in one separator.
                            string directoryString = (directory.EndsWith("\\") ? directory : directory + "\\");
                            directoryString = directoryString.ToLower();

                            // "[root]" selects the sequence root itself and any directory outside
                            // the m1 to m5 module folders.
                            if ((moduleName.Equals("[root]")) && (directoryString.Equals(mySequencePathBackslash)))
                            {
                                ignore = true;
                                break;
                            }

                            if ((moduleName.Equals("[root]")) && (!directoryString.Contains(mySequencePath + "\\m1\\")) && (!directoryString.Contains(mySequencePath + "\\m2\\")) && (!directoryString.Contains(mySequencePath + "\\m3\\")) && (!directoryString.Contains(mySequencePath + "\\m4\\")) && (!directoryString.Contains(mySequencePath + "\\m5\\")))
                            {
                                ignore = true;
                                break;
                            }

                            // Other entries are appended straight to the sequence path, so they
                            // need their own leading separator: with sequence path "c:\seq\0000",
                            // the entry "\m2" selects "c:\seq\0000\m2\23-qos".
                            if (directory.ToLower().Contains(mySequencePath + moduleName))
                            {
                                ignore = true;
                                break;
                            }
                        }

                        if (!ignore) { continue; }
                    }

                    // subPath, the path relative to the sequence root, is what each finding
                    // reports.
                    subPath = directory.Replace(mySequencePathBackslash, "");
                    // The root becomes "\": for root "c:\seq\0000\" and directory "c:\seq\0000",
                    // removing the root without its last character leaves "", then a backslash is
                    // appended. Other directories only lose the root prefix, so
                    // "c:\seq\0000\m1\eu" gives "m1\eu".
                    if ((directory + "\\").Equals(mySequencePathBackslash))
                    {
                        checkPath = directory.Replace(mySequencePathBackslash.Substring(0, (mySequencePathBackslash.Length - 1)), "") + "\\";
                    }
                    else
                    {
                        checkPath = directory.Replace(mySequencePathBackslash, "");
                    }

                    bool validPatimPath = false;


                    foreach (XmlNode nItem in nItems)
                    {
                        // Separators become "/" because the patterns are written with them; the
                        // directory passes if any item's folder pattern matches.
                        if (CheckFolderCompliance(checkPath.Replace('\\', '/'), nItem, Home, isStrictNaming, escapeFolderRegex, ignoreCase))
                        {
                            validPatimPath = true;
                            break;
                        }
                    }

                    // A leaf folder matching no item gives one finding.
                    if (!validPatimPath)
                    {
                        Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false, subPath);

                    }
                }
            }
            else
            {
                foreach (string fileName in System.Linq.Enumerable.Select(g.IO.EnumerateFiles(folder, "*", System.IO.SearchOption.AllDirectories), f => Path.GetFullPath(f).Replace('/', '\\')))
                {
                    // Same module filter as in folder mode, applied to the file's lowercased
                    // directory with a trailing backslash; named modules test the full file name
                    // instead.
                    if (myModules.Count > 0)
                    {
                        bool ignore = false;
                        foreach (string moduleName in myModules)
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                            string directory = (fileInfo.DirectoryName.EndsWith("\\") ? fileInfo.DirectoryName : fileInfo.DirectoryName + "\\").Replace('/', '\\');
                            directory = directory.ToLower();

                            if ((moduleName.Equals("[root]")) && (directory.Equals(mySequencePathBackslash)))
                            {
                                ignore = true;
                                break;
                            }

                            if ((moduleName.Equals("[root]")) && ((!directory.Contains(mySequencePath + "\\m1\\")) && (!directory.Contains(mySequencePath + "\\m2\\")) && (!directory.Contains(mySequencePath + "\\m3\\")) && (!directory.Contains(mySequencePath + "\\m4\\")) && (!directory.Contains(mySequencePath + "\\m5\\"))))
                            {
                                ignore = true;
                                break;
                            }

                            if (fileName.ToLower().Contains(mySequencePath + moduleName))
                            {
                                ignore = true;
                                break;
                            }
                        }

                        if (!ignore) { continue; }

                    }

                    // foundMatch records that some item's folder pattern fits; validPatimPath
                    // records that one item fits both folder and file name.
                    bool foundMatch = false; bool validPatimPath = false;

                    subPath = fileName.Replace(mySequencePathBackslash, "");

                    System.IO.FileInfo FileInfo = new System.IO.FileInfo(fileName);
                    string directoryName = FileInfo.DirectoryName.Replace('/', '\\');

                    // checkPath is built from the file's directory exactly as in folder mode, so a
                    // file in the root gets "\".
                    if ((directoryName + "\\").Equals(mySequencePathBackslash))
                    {
                        checkPath = directoryName.Replace(mySequencePathBackslash.Substring(0, (mySequencePathBackslash.Length - 1)), "") + "\\";
                    }
                    else
                    {
                        checkPath = directoryName.Replace(mySequencePathBackslash, "");
                    }

                    foreach (XmlNode nItem in nItems)
                    {
                        // The flag is reset for each item and the loop breaks on success, so after
                        // the loop it is true only if one item matched both.
                        validPatimPath = false;
                        if (CheckFolderCompliance(checkPath.Replace('\\', '/'), nItem, Home, isStrictNaming, escapeFolderRegex, ignoreCase))
                        {
                            foundMatch = true;
                            validPatimPath = CheckFileNameCompliance(subPath.Replace('\\', '/'), nItem);

                            if (validPatimPath)
                            {
                                break;
                            }
                        }
                    }

                    // In files_recursively mode each file without a full match is reported once,
                    // either here, when its folder fits but no fitting item accepts the name, or
                    // in the last test, when no folder fits. paths_recursively mode reports only
                    // files whose folder fits no item and ignores names.
                    if ((checkMode.Equals(FileCheckMode.files_recursively)) && (foundMatch) && (!validPatimPath))
                    {
                        Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false, subPath);
                    }

                    if ((!foundMatch) && (checkMode.Equals(FileCheckMode.paths_recursively)))
                    {
                        Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false, subPath);
                    }

                    if ((!foundMatch) && (!validPatimPath) && (checkMode.Equals(FileCheckMode.files_recursively)))
                    {
                        Extension.Finding(rule, implementationIndex, g.I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND), false, subPath);
                    }
                }
            }
        }


        private bool CheckFileNameCompliance(string fileName, XmlNode nItem)
        {
            // Only the name part of the path is tested. "-" means the folder takes no files, so
            // any file fails, and an empty value accepts any name. Any other value is a
            // case-sensitive regular expression that is not anchored, so "m1-.*" also passes
            // "xm1-a.pdf" unless written with ^ and $.
            string path = nItem.Attributes["file"].Value;

            if (path.Equals("-"))
            {
                return false;
            }

            if (nItem.Attributes["file"].Value.Length > 0)
            {
                Regex rx = new Regex(path);
                return (rx.Match(Path.GetFileName(fileName)).Success ? true : false);
            }

            return true;
        }

        private bool CheckFolderCompliance(string folderName, XmlNode nItem, string HomePath, bool isStrictNamingMode, bool escapeFolderRegex, bool ignoreCase)
        {
            // The item's path attribute is turned into a regular expression, using "/" like the
            // folder argument.
            string namingFolders = nItem.Attributes["path"].Value;
            namingFolders = namingFolders.Replace('\\', '/');

            Regex folderRx;

            // Without the inline (?i) flag, the lowercase character classes and literals reject
            // uppercase folders such as "M1/EU/".
            string ignoreCaseOption = (ignoreCase ? "(?i)" : "");

            // One segment of lowercase letters, digits and hyphens with at least one letter or
            // digit, so "eu" and "-x" fit but "-" alone does not.
            string underscoreFolderPattern = "(([a-z0-9]{1,}[a-z0-9-]{0,})|(-{1,}[a-z0-9]{1,}[a-z0-9-]{0,}))";

            // Escaping runs before the wildcard rewrite, so the groups inserted below stay live.
            // ".", "*", "?" and "|" are left alone, so "." still matches any character.
            if (escapeFolderRegex)
            {
                string regexChars = @"+^$()[]{}";
                for (int j = 0; j < regexChars.Length; j++)
                {
                    namingFolders = namingFolders.Replace(regexChars[j].ToString(), @"\" + regexChars[j].ToString());
                }
            }

            // Strict mode, also forced for any path ending in "/-", anchors both ends, so the
            // whole folder must fit.
            if ((isStrictNamingMode) || (namingFolders.EndsWith("/-")))
            {
                if (namingFolders.EndsWith("/**"))
                {
                    namingFolders = namingFolders.Substring(0, namingFolders.Length - 2) + "(([a-z0-9-]{1,}/)+|)";
                }

                if (namingFolders.EndsWith("/*"))
                {
                    namingFolders = namingFolders.Substring(0, namingFolders.Length - 1) + "([a-z0-9-]{1,}/|)";
                }
                // Order matters: "*-*" and "-*" are rewritten before the bare "*", and "**" before
                // "*", or the shorter rules would consume their stars. The inserted patterns
                // contain no "*", so later rules leave them alone.
                namingFolders = namingFolders.Replace("*-*", underscoreFolderPattern + "-" + underscoreFolderPattern);
                namingFolders = namingFolders.Replace("-*", "-" + underscoreFolderPattern);
                namingFolders = namingFolders.Replace("/*/", "/" + underscoreFolderPattern + "/");
                // In strict mode a single "*" stays within one level, while "**" may span several.
                namingFolders = namingFolders.Replace("**", "[a-z0-9-/]{0,}").Replace("*", "[a-z0-9-]{0,}");
                namingFolders = namingFolders.Replace("???", ".*");
                namingFolders = namingFolders.Replace("/?a/", "(/.*/|/)");
                namingFolders = namingFolders.Replace("/?b/", "([a-z0-9-/]{1,}|/)");
                folderRx = new Regex(@ignoreCaseOption + "^" + namingFolders + "$");
            }
            else
            {
                // Same rewrite, but here a single "*" may also cross levels, and trailing
                // wildcards get no special handling.
                namingFolders = namingFolders.Replace("*-*", underscoreFolderPattern + "-" + underscoreFolderPattern);
                namingFolders = namingFolders.Replace("-*", "-" + underscoreFolderPattern);
                namingFolders = namingFolders.Replace("/*/", "/" + underscoreFolderPattern + "/");
                namingFolders = namingFolders.Replace("**", "[a-z0-9-/]{0,}");
                namingFolders = namingFolders.Replace("*", "[a-z0-9-/]{0,}");
                namingFolders = namingFolders.Replace("???", ".*");
                namingFolders = namingFolders.Replace("/?a/", "(/.*/|/)");
                namingFolders = namingFolders.Replace("/?b/", "([a-z0-9-/]{1,}|/)");

                // An item whose pattern, written with backslashes, is the start of no longer path
                // attribute is matched as a prefix only, so deeper folders under it also pass. For
                // example, "m1/eu/" then accepts "m1/eu/extra/".
                if (IsLowestLevelInStructure(nItem, namingFolders))
                {
                    folderRx = new Regex(@ignoreCaseOption + "^" + namingFolders);
                }
                else
                {
                    folderRx = new Regex(@ignoreCaseOption + "^" + namingFolders + "$");
                }
            }
            // A trailing "/" is added, so "m1/eu" is tested as "m1/eu/" and the root "/" stays
            // "/".
            folderName = folderName.EndsWith("/") ? folderName : folderName + "/";

            return folderRx.Match(folderName).Success;
        }

        private bool IsLowestLevelInStructure(XmlNode nItem, string path)
        {
            // A bare separator counts as not lowest, so the root pattern is always anchored at
            // both ends.
            if (path.Equals("/") || path.Equals("\\")) { return false; }

            path = path.Replace("/", "\\");

            // "//@path" searches the whole document, even though the search starts from
            // ParentNode. An attribute equal to path is not longer, so an item never blocks
            // itself. For example, "m1/eu/" becomes "m1\eu\"; the attribute "m1\eu\10-cover\"
            // starts with it and is longer, so the result is false.
            foreach (XmlNode nNode in nItem.ParentNode.SelectNodes("//@path"))
            {
                if ((nNode.InnerText.StartsWith(path)) && (nNode.InnerText.Length > path.Length))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
