/*
 * Exposes five file and folder checks as exported workflow actions. Each one resolves its
 * parameters from the activity's action parameters together with modParams, then reads the file
 * system and reports through Extension.Finding or through workflow variables named by parameters.
 * The methods mostly share one order: find the parameter index, resolve parameters, return early
 * in test mode, parse the FileCheckMode text and return if it fails, then examine the path. Name
 * filters are regular expressions, and an empty filter becomes ".*". Failures caught inside each
 * method's try blocks are logged, turned into error findings or passed to HandleError instead of
 * being rethrown.
 */
using System;
using System.IO;
using ZALVAVIA.Automator.Globals;
using Common.Logging;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Concurrent;

namespace ZALVAVIA.Automator
{
	public partial class WorkflowExtension_General 
	{
		#region file section
		[Export("MethodExport"), WorkflowExtensionExport(
			Id = "{F2421D09-CB90-4908-96FE-4E0ABFA44B60}",
			Category = "General", Subject = "Files and folders", Check = "Check file size in interval", 
			Parameters = P_PATH+","+ "file_sizes_from" + "," + "file_sizes_to" + "," + P_FILTER + "," + P_CHECK_MODE, LicKey = "General"
		)]
		public void CheckFileSizeInterval(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			// The index selects which implementation of the activity supplies the parameters, and
			// the same index is passed to every Finding call below.
			int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
			Regex isLegoValue = new Regex("(^.+=\\d+)(^,.+=\\d+)*,\\d+$");
			string outerLoopPath = Extension.GetParamResolved(P_PATH, aps, modParams, false);
			string paramMode = Extension.GetParamResolved(P_CHECK_MODE, aps, modParams, false);
			string fileCheckFilter = Extension.GetParamResolved(P_FILTER, aps, modParams, true);
			string fileSizesFrom = Extension.GetParamResolved("file_sizes_from", aps, modParams, true); // must be lego value e.g. "*.txt=0,*.zip=0" but can be empty)
			string fileSizesTo = Extension.GetParamResolved("file_sizes_to", aps, modParams, true); // must be lego value e.g. "*.txt=0,*.zip=0" but can be empty)

            // Test runs stop once parameters are resolved, so the file system is never touched.
            if (activity.IsTest) {
				return;
			}
			// An empty filter becomes ".*", which matches any name.
			if (string.IsNullOrEmpty(fileCheckFilter)) fileCheckFilter = ".*";
			// check checkmode
			FileCheckMode mode = FileCheckMode.notset;
			// The mode text must name a FileCheckMode member with matching case, or be numeric
			// text such as "2", which Enum.TryParse maps to the member with that value. An invalid
			// value is only logged and produces no finding.
			if (! Enum.TryParse(paramMode, out mode))
			{
				Logger.Error(handler => handler("CheckFileSize invoked with invalid mode: {0}", paramMode));
				mode = FileCheckMode.notset;
				return;
			}
            // test directory
            DirectoryInfo di;
            try { 
				// In single_file mode the path names a file, so its parent directory is what must
				// exist. A malformed or empty path makes these constructors throw, and the catch
				// turns that into a "cannot find file or folder" finding.
				if (mode == FileCheckMode.single_file) di = new DirectoryInfo(Path.GetDirectoryName(outerLoopPath));
				else di = new DirectoryInfo(outerLoopPath);
            } catch (Exception ex) {
                Logger.Error(handler => handler("Error in CheckFileSize: {0}", outerLoopPath), ex);
                Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file_or_folder"), true, outerLoopPath);
                return;
            }
            if (! di.Exists) {
                Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, outerLoopPath);
                return;
            }
            // sizeFrom and sizeTo map lowercase keys ("*.*", "*.ext", ".ext" or "ext") to byte
            // counts.
            var sizeFrom = new Dictionary<string, long>();
			// An empty file_sizes_from yields no entries, so no lower bound is stored; this loop is
			// outside the try below.
			string[] foo = string.IsNullOrEmpty(fileSizesFrom) ? new string[0] : fileSizesFrom.Split(',');
			string[] parts;
			for (int i = 0; i <= foo.GetUpperBound(0); i++)
			{
				// Each comma-separated entry is either key=size or a bare size. A bare "500" is
				// rewritten to "*.*,500" and split on the comma, so it becomes the general bound
				// for every extension. "*.TXT=1024" gives key "*.txt" with value 1024.
				if (foo[i].Contains("=")) { parts = foo[i].Split(new string[] { "=" }, StringSplitOptions.None); }
				else { parts = ("*.*" + "," + foo[i]).Split(new string[] { "," }, StringSplitOptions.None); }
				// Add throws on a duplicate key, such as two *.txt entries, and Convert.ToInt64
				// throws on non-numeric sizes. Both parsing loops run before the try, so these
				// exceptions leave the method.
				sizeFrom.Add(parts[0].ToLower(), Convert.ToInt64(parts[1]));
			}
            var sizeTo = new Dictionary<string, long>();
            // The upper-bound list is parsed the same way, and an empty list leaves sizeTo empty.
            if (! string.IsNullOrEmpty(fileSizesTo))
            {
                foo = fileSizesTo.Split(',');
                for (int i = 0; i <= foo.GetUpperBound(0); i++)
                {
                    if (foo[i].Contains("=")) { parts = foo[i].Split(new string[] { "=" }, StringSplitOptions.None); }
                    else { parts = ("*.*" + "," + foo[i]).Split(new string[] { "," }, StringSplitOptions.None); }
                    sizeTo.Add(parts[0].ToLower(), Convert.ToInt64(parts[1]));
                }
            }
			try {
				string localAppPath = Extension.GetVariable<string>("r_app_path", "?");
				// The application path is removed from reported names. An empty value is replaced
				// by "?" because string.Replace throws on an empty search string.
				if (string.IsNullOrEmpty(localAppPath)) localAppPath = "?";
				Regex srchFileNames = new Regex(fileCheckFilter);
				// Only files_recursively descends into subdirectories, and every other mode lists
				// the top directory alone.
				foreach (string fileName in IO.EnumerateFiles(di.FullName, "*", mode == FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, fileCheckFilter)) {
                    if (mode == FileCheckMode.single_file) {
						// In single_file mode the whole parent directory is listed, and every
						// entry except the target path, compared case-insensitively, is skipped.
						if (! fileName.Equals(outerLoopPath, StringComparison.InvariantCultureIgnoreCase)) continue;
                    }
                    // Both bounds start at long.MaxValue. A "*.*" entry sets the general bound,
                    // and an extension entry found below overrides it. For "a.TXT", ext is ".txt"
                    // and wildExt is "*.txt". A file without an extension gets ext "" and wildExt
                    // "*", so it normally only receives the "*.*" bounds.
                    long fromSize = long.MaxValue;
					long toSize = long.MaxValue;
					string ext = Path.GetExtension(fileName).ToLower();
					string wildExt = "*" + ext;
					if (sizeFrom.ContainsKey("*.*")) fromSize = sizeFrom["*.*"];
					if (sizeTo.ContainsKey("*.*")) toSize = sizeTo["*.*"];
					// Extensions are looked up first in wildcard form ("*.txt"), then with the dot
					// (".txt") and then without it ("txt"), so any of these key forms works.
					if (sizeFrom.ContainsKey(wildExt)) {
						fromSize = sizeFrom[wildExt];
					} else if (sizeFrom.ContainsKey(ext)) {
						fromSize = sizeFrom[ext];
					} else if (ext.StartsWith(".")) {
						ext = ext.Substring(1);
						if (sizeFrom.ContainsKey(ext)) fromSize = sizeFrom[ext];
					}
                    // ext may already have lost its dot in the from-lookup above; in that case
                    // only the wildcard and dotless keys are tried for the upper bound.
                    if (sizeTo.ContainsKey(wildExt)) {
						toSize = sizeTo[wildExt];
					} else if (sizeTo.ContainsKey(ext)) {
						toSize = sizeTo[ext];
					} else if (ext.StartsWith(".")) {
						ext = ext.Substring(1);
						if (sizeTo.ContainsKey(ext)) toSize = sizeTo[ext];
					}
					// The file is measured under the name FileExists returns, while the finding
					// shows the enumerated name.
					string localFileName = FileExists(fileName);
                    FileInfo file = new FileInfo(localFileName);
                    // Both bounds are inclusive. With the ".00" format, a 2048-byte file shows as
                    // "2.00 KB" and a 512-byte file as ".50 KB".
                    if ((file.Length >= fromSize) && (file.Length <= toSize)) {
                        Extension.Finding(activity, parentActionIndex, "Files with sizes in specified range", false, fileName.Replace(localAppPath, "") + ": " + ((float)file.Length / 1024d).ToString(".00") + " KB");
                    }
				}
			} catch (Exception ex) {
				// Errors while listing or measuring, including an invalid filter pattern, become
				// one general error finding carrying the exception message.
				Logger.Error(activity.GUID, ex);
				Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_error"), true, ex.Message);
				return;
			}
			return;
        }

        [Export("MethodExport"), WorkflowExtensionExport(
			Id = "{DD658E37-CC7F-4A45-A6FD-C584B318E692}",
			Category = "General", Subject = "Files and folders", Check = "Empty folders",
			Parameters = P_PATH + "," + P_FILTER + "," + P_CHECK_MODE + "," + P_SAVE_RESULT_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_SUCCESS_TO + "," + P_HIDE_FINDINGS, LicKey = "General"
		)]
		public void CheckForEmptyFolders(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
            int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
            string checkPath = Extension.GetParamResolved(P_PATH, aps, modParams, false);
			string paramMode = Extension.GetParamResolved(P_CHECK_MODE, aps, modParams, false);
			string fileCheckFilter = Extension.GetParamResolved(P_FILTER, aps, modParams, true);
            // hide_findings suppresses Finding calls only, and the result variables are still
            // written.
            bool hideFinding = Misc.BoolFromString(Extension.GetParamResolved(P_HIDE_FINDINGS, aps, modParams, false, "false"));
			string codeForSuccess = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, aps, modParams, false, "").Trim();
			string codeForErrorMsg = Extension.GetParamResolved(P_SAVE_ERROR_TO, aps, modParams, false, "").Trim();
            string codeForEmptyArray = Extension.GetParamResolved(P_SAVE_RESULT_TO, aps, modParams, false, "").Trim();

            // Test mode returns before any variable is reset.
            if (activity.IsTest) {
                Console.WriteLine("This is CheckForEmtpyFolders testing mode.");
                return;
            }

			if (string.IsNullOrEmpty(fileCheckFilter)) fileCheckFilter = ".*";
			// The outputs are reset before the mode is parsed. Even a run that stops on an invalid
			// mode therefore leaves success "true" and both the error text and the folder list
			// empty.
			if (! string.IsNullOrEmpty(codeForSuccess)) Extension.SetVariable(codeForSuccess, "true");
			if (! string.IsNullOrEmpty(codeForErrorMsg)) Extension.SetVariable(codeForErrorMsg, "");
			if (! string.IsNullOrEmpty(codeForEmptyArray)) Extension.SetVariable(codeForEmptyArray, "");
			FileCheckMode mode = FileCheckMode.notset;
			// An unparsable mode returns silently, with no log and no finding.
			if (! Enum.TryParse(paramMode, out mode)) { mode = FileCheckMode.notset; return; }
            try {
                DirectoryInfo di;
                try { 
					di = new DirectoryInfo(checkPath);
				} catch (Exception ex) {
                    // This catch passes false as HandleError's finding flag and then adds its own
                    // "cannot find folder" finding unless findings are hidden.
                    Extension.HandleError(activity, parentActionIndex, codeForSuccess, codeForErrorMsg, false, "Error checking path '" + checkPath + "' for empty folders: " + checkPath, ex);
                    if (! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, checkPath);
                    return;
                }
                // A missing root sets success to "false" and stores the localized message followed
                // directly by the path as error text. The folder list stays empty.
                if (! di.Exists) {
					if (! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, checkPath);
					if (! string.IsNullOrEmpty(codeForSuccess)) Extension.SetVariable(codeForSuccess, "false");
					if (! string.IsNullOrEmpty(codeForErrorMsg)) Extension.SetVariable(codeForErrorMsg, I18N.L10N("i18n_rpt_cannot_find_folder") + checkPath);
					return;
				}
				// The filter is matched against full directory paths, not bare folder names.
				Regex rxPath = new Regex(fileCheckFilter);
				string sb = "";
				// A folder counts as empty only when it has neither files nor subdirectories. The
				// root is tested in every valid mode, and when empty it is the first entry in the
				// list.
				if (di.GetFiles().Length == 0 && di.GetDirectories().Length == 0 && rxPath.IsMatch(di.FullName)) {
					if (! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_empty_folder"), true, di.FullName);
					sb = di.FullName + "|";
				}
                // Only folders_recursively also walks all descendants. A folder holding just an
                // empty subfolder is not itself empty, but the subfolder is reported.
                if (mode == FileCheckMode.folders_recursively) {
                    foreach (string actDir in IO.EnumerateDirectories(di.FullName, "*.*", SearchOption.AllDirectories)) {
                        DirectoryInfo actDi = new DirectoryInfo(actDir);
                        if (actDi.GetFiles().Length == 0 && actDi.GetDirectories().Length == 0 && rxPath.IsMatch(actDir)) {
							if (! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_empty_folder"), true, actDir);
                            sb += actDir + "|";
                        }
					}
                }
				// The trailing separator is dropped, so "C:\a|C:\b|" becomes "C:\a|C:\b". With no
				// empty folders the list stays "".
				if (sb.EndsWith('|'.ToString())) sb = sb.Substring(0, sb.Length - 1);
				if (! string.IsNullOrEmpty(codeForEmptyArray)) Extension.SetVariable(codeForEmptyArray, sb);
            } catch (Exception err) {
                // Errors during the scan, including an invalid filter pattern, go to HandleError,
                // with the finding flag following hide_findings.
                Extension.HandleError(activity, parentActionIndex, codeForSuccess, codeForErrorMsg, ! hideFinding, "Error checking path '" + checkPath + "' for empty folders: " + checkPath, err);
                return;
            }
        }

		[Export("MethodExport"), WorkflowExtensionExport(
			Id = "{33C3C45C-AC25-4812-8A38-1C9646B16639}",
			Category = "General", Subject = "Files and folders", Check = "Permission",
			Parameters = P_PATH + "," + P_FILTER + "," + P_CHECK_MODE, LicKey = "General"
		)]
		public void CheckFileAndFolderPermissions(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
			string outerLoopPath = Extension.GetParamResolved(P_PATH, aps, modParams, false);
			string paramMode = Extension.GetParamResolved(P_CHECK_MODE, aps, modParams, false);
			string fileCheckFilter = Extension.GetParamResolved(P_FILTER, aps, modParams, true);
            if (activity.IsTest)
            {
                return;
            }

			if (string.IsNullOrEmpty(fileCheckFilter)) fileCheckFilter = ".*";
			FileCheckMode mode = FileCheckMode.notset;
			// As in the other checks, an invalid mode is logged and the method returns without a
			// finding.
			if (! Enum.TryParse(paramMode, out mode))
			{
				Logger.Error(handler => handler("CheckFileAndFolderPermissions invoked with invalid mode: {0}", paramMode));
				mode = FileCheckMode.notset;
				return;
			}
			// The filter is compiled outside any try, so an invalid pattern throws from this
			// method before CheckFileFolderPermission runs. The walk for every mode is left to
			// that helper.
			Regex rxFilter = new Regex(fileCheckFilter);
			CheckFileFolderPermission(activity, parentActionIndex, outerLoopPath, mode, rxFilter);
		}

		[Export("MethodExport"), WorkflowExtensionExport(
			Id = "{F5AB3EC1-0589-4642-B9F8-7FFE378FE37F}",
			Category = "General", Subject = "Files and folders", Check = "Syntax",
			Parameters = P_PATH + "," + P_FILTER + "," + P_CHECK_MODE + "," + P_SYNTAX + ",cut_off_finding", LicKey = "General"
		)]
		public void CheckFileAndFolderSyntax(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
			string outerLoopPath = Extension.GetParamResolved(P_PATH, aps, modParams, false);
			string paramMode = Extension.GetParamResolved(P_CHECK_MODE, aps, modParams, false);
			string fileCheckFilter = Extension.GetParamResolved(P_FILTER, aps, modParams, true);
			string syntaxCheckFilter = Extension.GetParamResolved(P_SYNTAX, aps, modParams, true);
			// The cut_off_finding text is removed from every reported path. When it is empty the
			// token "[[NO CUT OFF]]" is used instead, because string.Replace throws on an empty
			// search string.
			string cutOffFinding = Extension.GetParamResolved("cut_off_finding", aps, modParams, false, "[[NO CUT OFF]]");
			if (string.IsNullOrEmpty(cutOffFinding)) cutOffFinding = "[[NO CUT OFF]]";

			if (activity.IsTest)
			{
				return;
			}
			FileCheckMode mode = FileCheckMode.notset;
			if (! Enum.TryParse(paramMode, out mode))
			{
				Logger.Error(handler => handler("CheckFileAndFolderSyntax invoked with invalid mode: {0}", paramMode));
				mode = FileCheckMode.notset;
				return;
			}
			if (string.IsNullOrEmpty(fileCheckFilter)) fileCheckFilter = ".*";
			// A path that is neither an existing file nor a directory ends the check with no
			// finding and no log.
			if (! File.Exists(outerLoopPath) && ! Directory.Exists(outerLoopPath)) {
				return;
			}
			try {
				DirectoryInfo di;
				try { 
					if (mode == FileCheckMode.single_file) di = new DirectoryInfo(Path.GetDirectoryName(outerLoopPath));
					else di = new DirectoryInfo(outerLoopPath);
				} catch (Exception ex) {
					Logger.Error(handler => handler("Error in CheckFileAndFolderSyntax: {0}", outerLoopPath), ex);
					Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file_or_folder"), true, outerLoopPath);
					return;
				}
				// The filter selects which paths are checked, and the syntax pattern must match
				// for a selected path to pass. A selected path that fails the syntax pattern gets
				// an "invalid syntax" finding.
				Regex srchFileNames = new Regex(fileCheckFilter);
				Regex srchFileSyntax = new Regex(syntaxCheckFilter);
				// single_file tests only the file name, for example "Report.txt" from
				// "C:\data\Report.txt", while single_path below tests the whole path string with
				// both patterns.
				if (mode == FileCheckMode.single_file) {
					if (srchFileNames.IsMatch(Path.GetFileName(outerLoopPath))) {
						if (! srchFileSyntax.IsMatch(Path.GetFileName(outerLoopPath))) {
							Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, Path.GetFileName(outerLoopPath).Replace(cutOffFinding, ""));
						}
					}
				}
				if (mode == FileCheckMode.single_path) {
					if (srchFileNames.IsMatch(outerLoopPath)) {
						if (! srchFileSyntax.IsMatch(outerLoopPath)) {
							Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, outerLoopPath.Replace(cutOffFinding, ""));
						}
					}
				}
				// In the folder modes the filter sees the start folder's full path, but the syntax
				// pattern sees only its name.
				if (mode == FileCheckMode.folders_recursively || mode == FileCheckMode.single_folder) {
					if (srchFileNames.IsMatch(di.FullName)) {
						if (! srchFileSyntax.IsMatch(di.Name)) {
							Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, di.FullName.Replace(cutOffFinding, ""));
						}
					}
				}
				// This loop covers files directly inside the start folder. The paths_* modes test
				// the full path against the syntax pattern, and the files_* modes test only the
				// part after the last backslash. With syntax "^[a-z]+\.txt$", "C:\d\Report.txt"
				// fails in either mode because of the capital R.
				if (mode == FileCheckMode.files_in_folder || mode == FileCheckMode.files_recursively || mode == FileCheckMode.paths_in_folder || mode == FileCheckMode.paths_recursively) {
					foreach (string foundPath in IO.EnumerateFiles(LongPath(di.FullName), "*.*", SearchOption.TopDirectoryOnly)) {
						if (srchFileNames.IsMatch(foundPath)) {
							if (! srchFileSyntax.IsMatch(foundPath) && (mode == FileCheckMode.paths_in_folder || mode == FileCheckMode.paths_recursively)) {
								Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, foundPath.Replace(cutOffFinding, ""));
							}
							if (mode == FileCheckMode.files_in_folder || mode == FileCheckMode.files_recursively) {
								string fileName = foundPath.Substring(foundPath.LastIndexOf("\\") + 1);
								if (! srchFileSyntax.IsMatch(fileName)) {
									Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, foundPath.Replace(cutOffFinding, ""));
								}
							}
						}
					}
				}
				// Subdirectories are listed recursively only in the three *_recursively modes. In
				// the other modes this loop lists the top level, but no branch inside it acts.
				bool breaker = mode == FileCheckMode.files_recursively || mode == FileCheckMode.folders_recursively || mode == FileCheckMode.paths_recursively;
				foreach (string foundPath in IO.EnumerateDirectories(LongPath(di.FullName), "*.*", breaker ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)) {
					// folders_recursively checks the name of each descendant folder, since the
					// start folder itself was checked above.
					if (mode == FileCheckMode.folders_recursively) {
						if (srchFileNames.IsMatch(foundPath)) {
							string fileName = foundPath.Substring(foundPath.LastIndexOf("\\") + 1);
							if (! srchFileSyntax.IsMatch(fileName)) {
								Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, foundPath.Replace(cutOffFinding, ""));
							}
						}
					}
					// For recursive file and path modes, the files inside each descendant folder
					// are listed. Together with the top-level loop above, each file in the tree is
					// checked once.
					if (mode == FileCheckMode.files_recursively || mode == FileCheckMode.paths_recursively) {
						foreach (string foundPath2 in IO.EnumerateFiles(LongPath(foundPath), "*.*", SearchOption.TopDirectoryOnly)) {
							if (srchFileNames.IsMatch(foundPath2)) {
								if (! srchFileSyntax.IsMatch(foundPath2) && mode == FileCheckMode.paths_recursively) {
									Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, foundPath2.Replace(cutOffFinding, ""));
								}
								string fileName = foundPath2.Substring(foundPath2.LastIndexOf("\\") + 1);
								if (! srchFileSyntax.IsMatch(fileName) && mode == FileCheckMode.files_recursively) {
									Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_syntax"), false, foundPath2.Replace(cutOffFinding, ""));
								}
							}
						}
					}
				}
			} catch (Exception ex) {
			    // Any error in the walk, including an invalid filter or syntax pattern, becomes
			    // one general error finding with the exception message.
			    Logger.Error(activity.GUID, ex);
	            Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_error"), true, ex.Message);
   				return;
			}
        }

        [Export("MethodExport"), WorkflowExtensionExport(
			Id = "{196CFC86-D816-4B0E-8D72-A143CF753423}",
			Category = "General", Subject = "Files and folders", Check = "File existence",
			Parameters = P_PATH + "," + P_FILTER + "," + P_CHECK_MODE + "," + P_CHECK_TYPE + "," + P_SAVE_RESULT_TO + ",save_count_to" + ","+P_HIDE_FINDINGS, LicKey = "General"
		)]
		public void CheckFileExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
			string outerLoopPath;
			// Test mode returns before any parameter is resolved.
			if (activity.IsTest) {
				Console.WriteLine("This is CheckFileExistence testing mode.");
				return;
			}
			outerLoopPath = Extension.GetParamResolved(P_PATH, aps, modParams, false);
			// This default is only used when the parameter is absent; the filter is a regex, so
			// the default ".*" matches every name.
			string fileCheckFilter = Extension.GetParamResolved(P_FILTER, aps, modParams, true, ".*");
			Regex srchFileName = new Regex(fileCheckFilter);
			string checkType = Extension.GetParamResolved(P_CHECK_TYPE, aps, modParams, false, "1");
			string codeForFileNameFound = Extension.GetParamResolved(P_SAVE_RESULT_TO, aps, modParams, false, "").Trim();
			string codeForNumberOfResults = Extension.GetParamResolved("save_count_to", aps, modParams, false, "").Trim();
			string paramMode = Extension.GetParamResolved(P_CHECK_MODE, aps, modParams, false);
			// The "hide_finding" parameter is read first. P_HIDE_FINDINGS is consulted only when
			// that resolves empty, and it defaults to "false".
			var prmHandleFinding = Extension.GetParamResolved("hide_finding", aps, modParams, false, string.Empty);
			if (string.IsNullOrEmpty(prmHandleFinding)) {
				prmHandleFinding = Extension.GetParamResolved(P_HIDE_FINDINGS, aps, modParams, false, "false");
			}
			bool hideFinding = Misc.BoolFromString(prmHandleFinding);
			FileCheckMode mode = FileCheckMode.notset;
			// An unparsable mode returns silently, with no log and no finding.
			if (! Enum.TryParse(paramMode, out mode)) { mode = FileCheckMode.notset; return; }
			DirectoryInfo di;
			try { di = new DirectoryInfo(outerLoopPath); }
			catch (Exception ex) {
				Logger.Error(handler => handler("Error in CheckFileExistence: {0}", outerLoopPath), ex);
				Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, outerLoopPath);
				return;
			}
			if (! di.Exists) {
				Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_find_folder"), true, outerLoopPath); return;
			}
            int foundFiles = 0;
            string fileNamesFound = "";
            if (di.Exists) {
                // Only files_recursively searches subdirectories. The filter is matched against
                // each full path, and matches are joined with "|" without a trailing separator,
                // e.g. "C:\a.txt|C:\b.txt".
                foreach (FileInfo file in di.GetFiles("*.*", mode == FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)) {
					if (srchFileName.IsMatch(file.FullName)) {
						foundFiles++;
						if (string.IsNullOrEmpty(fileNamesFound)) fileNamesFound = file.FullName; else fileNamesFound += "|" + file.FullName;
					}
				}
			}
			// The name list and the count are stored before the count check and regardless of
			// hide_findings, so later steps can read them even when findings are hidden.
			if (! string.IsNullOrEmpty(codeForFileNameFound)) {
				Extension.SetVariable(codeForFileNameFound, fileNamesFound);
			}
            if (! string.IsNullOrEmpty(codeForNumberOfResults)) Extension.SetVariable(codeForNumberOfResults, foundFiles.ToString());
			// ok. Check for atLeast bzw. atMost
			if (checkType.Equals("*")) return;
			if (checkType.Equals("?")) {
				if (foundFiles == 0 && ! hideFinding) {
					Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(fileCheckFilter));
				}
			} else {
				int atType = Convert.ToInt32(checkType);
				if (foundFiles != atType && ! hideFinding) {
					// An expected count of 0 reports every found file as invalid, one finding per
					// path.
					if (atType == 0) {
						foreach (string fileName in fileNamesFound.Split('|')) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_files_found"), false, fileName);
					} else {
						// For a positive expected count, finding nothing gives one "missing files"
						// finding built from the filter. A wrong nonzero count reports each found
						// file with the expected and found numbers, so check type "2" with 3
						// matches yields three findings that each show 2 and 3.
						if (foundFiles == 0) {
							Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_missing_files"), false, Misc.GetReportStringFromRegex(fileCheckFilter));
						} else {
							if (! string.IsNullOrEmpty(fileNamesFound)) {
								foreach (string fileName in fileNamesFound.Split('|')) {
									Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_number_of_files_found") + " - " + I18N.AddWrapper("i18n_txt_rpt_general_expected") + atType.ToString() + " / " + I18N.AddWrapper("i18n_txt_rpt_general_found") + foundFiles.ToString(), false, fileName);
								}
							}
						}
					}
				}
			}
        }

		[Export("MethodExport"), WorkflowExtensionExport(
			Id = "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}",
			Category = "General", Subject = "Files and folders", Check = "File content",
			Parameters = P_FILE + "," + "regex_for_content" + "," + P_SAVE_RESULT_TO + "," + "report_missing_file" + ",max_read" + "," + P_SAVE_SUCCESS_TO + "," + P_HIDE_FINDINGS, LicKey = "General"
		)]
		public void CheckFileContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int parentActionIndex = Extension.GetActionParamsIndex(activity, modParams);
			var aps = activity.Implementations[parentActionIndex].ActionParameters;
			if (activity.IsTest) {
				Console.WriteLine("This is testing mode.");
				return;
			}
			// Steps:
			//   - collect parameters
			//   - read content
			//   - checks
			//   - set back
			string file = Extension.GetParamResolved(P_FILE, aps, modParams, false);
			string fileContentRegularExpression = Extension.GetParamResolved("regex_for_content", aps, modParams, true);
			string codeForSuccess = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, aps, modParams, true, "");
			bool hideFinding = Misc.BoolFromString(Extension.GetParamResolved(P_HIDE_FINDINGS, aps, modParams, true, "false")); 
			string maxReadString = Extension.GetParamResolved("max_read", aps, modParams, true, "");
			int maxRead = -1;
			// A max_read that is empty or not an integer becomes -1, which means the whole file is
			// read.
			if (! int.TryParse(maxReadString, out maxRead)) maxRead = -1;
            string paramRepMissingFile = Extension.GetParamResolved("report_missing_file", aps, modParams, false, "true");
			// An empty report_missing_file counts as true. Both it and hide_findings must allow a
			// missing-file finding.
			if (string.IsNullOrEmpty(paramRepMissingFile)) paramRepMissingFile = "true";
            bool reportMissingFile = Misc.BoolFromString(paramRepMissingFile);
			Regex srchFileContent = new Regex(fileContentRegularExpression);
			string codeForResult = Extension.GetParamResolved(P_SAVE_RESULT_TO, aps, modParams, false);
			// check if file missing. If yes, report it and write back "false" to savesuccess and "[?]" to save to
			if (! File.Exists(file)) {
				// record indication of missing file
				if (reportMissingFile && ! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, file);
				// A missing file still updates the variables: the result becomes "[?]" and success
				// becomes "false".
				if (! string.IsNullOrEmpty(codeForResult)) Extension.SetVariable(codeForResult, "[?]");
				if (! string.IsNullOrEmpty(codeForSuccess)) Extension.SetVariable(codeForSuccess, "false");
				return;
			} else {
				string content = "";
				// FileShare.ReadWrite lets the read go ahead while another process has the file
				// open for writing.
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					using (StreamReader sr = new StreamReader(fs)) {
                        // A maxRead of 0 allocates an empty buffer, so content is "" and only a
                        // pattern that matches empty text succeeds.
                        if (maxRead == -1) {
                            content = sr.ReadToEnd();
                        } else {
                            // Only the slots that ReadBlock filled become content, so a file
                            // shorter than maxRead leaves no '\0' characters in it; a maxRead of
                            // 100 gives at most 100 chars of content.
                            char[] buf = new char[maxRead];
                            int read = sr.ReadBlock(buf, 0, maxRead);
                            content = new string(buf, 0, read);
                        }
					}
				}
				// check success
				if (! string.IsNullOrEmpty(codeForSuccess)) Extension.SetVariable(codeForSuccess, "false");
				// The pattern is searched anywhere in the content unless it carries its own
				// anchors.
				if (! srchFileContent.IsMatch(content)) {
					if (! hideFinding) Extension.Finding(activity, parentActionIndex, I18N.AddWrapper("i18n_txt_rpt_general_invalid_file_content"), false, file);
				} else {
					if (! string.IsNullOrEmpty(codeForSuccess)) Extension.SetVariable(codeForSuccess, "true");
				}
				if (! string.IsNullOrEmpty(codeForResult)) {
					// for index-md5.txt the anchors are removed from the expression before extracting the match
					if (file.EndsWith("index-md5.txt", StringComparison.InvariantCultureIgnoreCase)) {
						// Only one anchor is removed at each end, so "^abc$" becomes "abc" and can
						// match inside a longer line.
						if (fileContentRegularExpression.EndsWith("$")) fileContentRegularExpression = fileContentRegularExpression.Substring(0, fileContentRegularExpression.Length - 1);
						if (fileContentRegularExpression.StartsWith("^")) fileContentRegularExpression = fileContentRegularExpression.Substring(1);
						srchFileContent = new Regex(fileContentRegularExpression);
					}
					// The stored result is the text of the first match, or "" when the pattern
					// finds nothing.
					Extension.SetVariable(codeForResult, srchFileContent.Match(content).Value);
				}
			}
        }
        #endregion

    }
}
