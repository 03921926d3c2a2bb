/*
 * Helpers for a workflow extension: a time zone lookup, a listing of variables, a permission check
 * over files and folders, and native symbolic links. FilterVariables is the single source for both
 * variable outputs. CreateFindingsForVariables turns each listed pair into a finding, while
 * SaveVariables joins the runtime and then the profile variables into "name=value" text.
 * CheckFileFolderPermission expands a path into the entries that the FileCheckMode selects, then
 * tries to read each one. SymbolicLink picks kernel32 or libc on every call, based on the current
 * platform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Common.Logging;
using Microsoft.Win32.SafeHandles;
using ZALVAVIA.Automator.Globals;
using TZConvert = TimeZoneConverter.TZConvert;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_General
    {
        #region Utils

        /// <summary>
        /// Lazy delays the LogManager lookup until Value is first read; with the default Lazy mode,
        /// concurrent first reads still create only one logger.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_General>);

        /// <summary>
        /// What the path parameter of the file and folder checks names, and how far they look.
        /// </summary>
        [Flags]
        private enum FileCheckMode : int
        {
            /// <summary>
            /// The checks compare the mode with == and never test single bits, so a combined value
            /// such as 3 (single_folder|single_file) matches none of the named cases and is treated
            /// as a folder listing both files and folders at the top level only.
            /// </summary>
            notset = 0,
            single_folder = 1,
            single_file = 2,
            /// <summary>
            /// The path may be either kind: it counts as a file when a file exists there, otherwise
            /// as a folder.
            /// </summary>
            single_path = 4,
            files_in_folder = 8,
            /// <summary>
            /// The *_recursively values make the listing search all subfolders; the *_in_folder
            /// values list only the top level.
            /// </summary>
            files_recursively = 16,
            folders_recursively = 32,
            paths_in_folder = 64,
            paths_recursively = 128,
        }

        /// <summary>
        /// Takes a Windows id ("W. Europe Standard Time") or an IANA id ("Europe/Berlin").
        /// </summary>
        private static TimeZoneInfo GetTimeZoneInfo(string timeZone)
        {
            // The id is trimmed first so padding around a setting value does not break the lookup;
            // a null id throws NullReferenceException at Trim.
            return TZConvert.GetTimeZoneInfo(timeZone.Trim());
        }

        /// <summary>
        /// The variables whose name matches the filter (a regular expression; empty lists all),
        /// without those on the persistence exclude list; secrets are shown as hidden unless
        /// includeSecret.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> FilterVariables(Dictionary<string, object> variables, string filter, bool includeSecret, string[] secretVariablePrefixes, string[] persistenceExc)
        {
            // This is an iterator, so nothing here runs until the caller enumerates; an invalid
            // pattern only throws at that point. With no filter, every name passes.
            Regex rxFilter = string.IsNullOrEmpty(filter) ? null : new Regex(filter, RegexOptions.IgnoreCase);
            KeyValuePair<string, object>[] items;
            // The list is sorted into a snapshot while the runtime lock is held, so the filtering
            // and yielding below run without the lock and ignore later changes. The runtime lock
            // is taken even for the profile dictionary. Ordering ignores case, so "a" comes before
            // "B".
            lock (_runtimeData.ThisLock) items = variables.OrderBy(v => v.Key, StringComparer.OrdinalIgnoreCase).ToArray();
            foreach (var kvp in items)
            {
                if (rxFilter != null && !rxFilter.IsMatch(kvp.Key)) continue;
                // Exclude entries are trimmed prefixes compared without case, so " tmp_" also
                // drops "TMP_x".
                if (persistenceExc.Any(e => kvp.Key.StartsWith(e.Trim(), StringComparison.OrdinalIgnoreCase))) continue;

                // A null value becomes an empty string, which the masking below then leaves as it
                // is.
                string value = kvp.Value?.ToString() ?? string.Empty;
                // Only non-empty values are masked. This prefix test uses the default StartsWith,
                // which is case-sensitive, unlike the exclude check above.
                if (!includeSecret && !string.IsNullOrEmpty(value) && secretVariablePrefixes.Any(kvp.Key.StartsWith))
                    value = "HIDDEN SECRET";
                yield return new KeyValuePair<string, string>(kvp.Key, value);
            }
        }

        /// <summary>
        /// One finding per listed variable: its name and its value.
        /// </summary>
        private void CreateFindingsForVariables(IWorkflowActivity activity, int implementationIndex, Dictionary<string, object> variables, string filter, bool includeSecret, string[] secretVariablePrefixes, string[] persistenceExc)
        {
            // Each pair yields one finding, with the name and the value as its data items in that
            // order.
            foreach (var kvp in FilterVariables(variables, filter, includeSecret, secretVariablePrefixes, persistenceExc))
            {
                Extension.Finding(activity, implementationIndex, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_INFO_OUTPUT), false, kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Writes the listed runtime and profile variables as "name=value" lines to the file and/or
        /// the variable.
        /// </summary>
        private void SaveVariables(string saveToFile, string saveToVar, string filter, bool includeSecret, string[] secretVariablePrefixes, string[] persistenceExc)
        {
            var text = new StringBuilder();
            // Runtime variables come first, then profile variables, each block sorted on its own.
            // A name present in both appears twice, and the whole output is not sorted again.
            foreach (var kvp in FilterVariables(_runtimeData.GetVariables(), filter, includeSecret, secretVariablePrefixes, persistenceExc)
                .Concat(FilterVariables(_profileData.GetVariables(), filter, includeSecret, secretVariablePrefixes, persistenceExc)))
            {
                // AppendLine adds Environment.NewLine after every pair, so the two variables
                // r_hours=30 and r_plain=hello give "r_hours=30\nr_plain=hello\n", with the
                // platform newline in place of \n.
                text.Append(kvp.Key).Append('=').Append(kvp.Value).AppendLine();
            }

            // Both outputs are optional. File.WriteAllText replaces any existing file; with both
            // targets empty, the text is built and then dropped.
            if (!string.IsNullOrEmpty(saveToFile))
                File.WriteAllText(saveToFile, text.ToString());
            if (!string.IsNullOrEmpty(saveToVar))
                Extension.SetVariable(saveToVar, text.ToString());
        }

        /// <summary>
        /// Reports each file or folder of the path (as the mode says) that the filter matches and
        /// that the current user may not read.
        /// </summary>
        private void CheckFileFolderPermission(IWorkflowActivity activity, int implementationIndex, string path, FileCheckMode mode, Regex rxFilter)
        {
            try
            {
                // single_file always counts as a file. single_path counts as a file only if one
                // exists, otherwise as a folder. Every other mode treats the path as a folder.
                bool isFile = mode == FileCheckMode.single_file || (mode == FileCheckMode.single_path && File.Exists(path));
                // A missing target gives one finding with the true flag and ends the check. For
                // single_path with nothing there, this means a folder check that also fails.
                if (isFile ? !File.Exists(path) : !Directory.Exists(path))
                {
                    Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file_or_folder"), true, path);
                    return;
                }

                var paths = new List<string>();
                // The single modes probe only the path itself, but it still has to match rxFilter
                // below to be checked.
                if (isFile || mode == FileCheckMode.single_folder || mode == FileCheckMode.single_path)
                {
                    paths.Add(path);
                }
                else
                {
                    SearchOption searchOpt = mode == FileCheckMode.files_recursively || mode == FileCheckMode.folders_recursively || mode == FileCheckMode.paths_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    // folders_recursively lists only folders, the files_* modes only files, and
                    // the paths_* modes both, with files added first.
                    if (mode != FileCheckMode.folders_recursively)
                        paths.AddRange(IO.EnumerateFiles(LongPath(path), "*", searchOpt));
                    if (mode != FileCheckMode.files_in_folder && mode != FileCheckMode.files_recursively)
                        paths.AddRange(IO.EnumerateDirectories(LongPath(path), "*", searchOpt));
                }

                // The filter runs on the whole path string as returned by the enumeration, not on
                // the bare name; for example, "\.txt$" keeps any entry ending in .txt.
                foreach (string item in paths.Where(p => rxFilter.IsMatch(p)))
                {
                    try
                    {
                        if (File.Exists(item))
                        {
                            // Opening for read, shared for read and write, probes access even
                            // while another process has the file open for writing; the stream is
                            // closed at once.
                            using (new FileStream(item, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                        }
                        else
                        {
                            // Taking the first entry forces the folder to be listed, which throws
                            // UnauthorizedAccessException when listing is denied; the entry itself
                            // is discarded.
                            Directory.EnumerateFileSystemEntries(item).FirstOrDefault();
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Extension.Finding(activity, implementationIndex, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_GENERAL_ACCESS_DENIED), false, item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every other failure is logged against the activity GUID and reported as a single
                // finding with the true flag, carrying the exception message.
                Logger.Error(activity.GUID, ex);
                Extension.Finding(activity, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_general_error"), true, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Symbolic links through the operating system: kernel32 on Windows, libc elsewhere.
        /// </summary>
        private static class SymbolicLink
        {
            /// <summary>
            /// Passed to CreateSymbolicLinkW when the target is an existing folder, so Windows
            /// creates a directory link.
            /// </summary>
            private const int SYMBOLIC_LINK_FLAG_DIRECTORY = 1;
            /// <summary>
            /// Without this flag, CreateFile cannot open a handle to a directory, so GetRealPath
            /// would fail for folders.
            /// </summary>
            private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
            private const uint OPEN_EXISTING = 3;
            /// <summary>
            /// Opens with the read, write and delete share modes combined, so other open handles on
            /// the file do not block this one.
            /// </summary>
            private const uint FILE_SHARE_ALL = 7;

            /// <summary>
            /// SetLastError lets the parameterless Win32Exception pick up the error code of the
            /// failed call.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern bool CreateSymbolicLinkWindows(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

            [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

            [DllImport("kernel32.dll", EntryPoint = "GetFinalPathNameByHandleW", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern int GetFinalPathNameByHandle(SafeFileHandle hFile, StringBuilder lpszFilePath, int cchFilePath, int dwFlags);

            /// <summary>
            /// POSIX symlink returns 0 on success and -1 on failure, with errno set.
            /// </summary>
            [DllImport("libc", EntryPoint = "symlink", SetLastError = true)]
            private static extern int symlink(string target, string linkPath);

            /// <summary>
            /// When resolvedPath is null, realpath allocates the result with malloc, which is why
            /// the result must be released with free below.
            /// </summary>
            [DllImport("libc", EntryPoint = "realpath", SetLastError = true)]
            private static extern IntPtr realpath(string path, IntPtr resolvedPath);

            [DllImport("libc", EntryPoint = "free")]
            private static extern void free(IntPtr ptr);

            /// <summary>
            /// Every platform other than Windows NT is treated as POSIX and goes through libc.
            /// </summary>
            private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

            /// <summary>
            /// On POSIX, backslashes become slashes, so "dir\new\link.txt" becomes
            /// "dir/new/link.txt".
            /// </summary>
            private static string Native(string path) => IsWindows ? path : path.Replace('\\', '/');

            /// <summary>
            /// Creates the link at path pointing to target; an existing file, link or empty folder
            /// at path is removed first when replaceExisting. Returns false when the system refuses.
            /// </summary>
            public static bool CreateSymbolicLink(string target, string path, bool replaceExisting)
            {
                // Directory.Delete without the recursive flag removes only an empty folder; a
                // non-empty one throws IOException before any link is made.
                if (replaceExisting)
                {
                    if (File.Exists(path)) File.Delete(path);
                    else if (Directory.Exists(path)) Directory.Delete(path);
                }

                // The Windows call takes the link first and the target second, the reverse of this
                // method's parameters. The directory flag depends on whether the target is a
                // folder at the time of the call.
                if (IsWindows)
                    return CreateSymbolicLinkWindows(path, target, Directory.Exists(target) ? SYMBOLIC_LINK_FLAG_DIRECTORY : 0);
                // POSIX symlink takes the target first and the link second; any result other than
                // 0 is reported as false.
                return symlink(Native(target), Native(path)) == 0;
            }

            /// <summary>
            /// The final path the system resolves path to (path itself when it is no link).
            /// </summary>
            public static string GetRealPath(string path)
            {
                if (IsWindows)
                {
                    // Access 0 opens for attributes only. Without FILE_FLAG_OPEN_REPARSE_POINT the
                    // open follows links, so the handle points at the final target and not at the
                    // link.
                    using (SafeFileHandle handle = CreateFile(path, 0, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
                    {
                        if (handle.IsInvalid) throw new Win32Exception();
                        var sb = new StringBuilder(1024);
                        // When the buffer is too small, the call returns the size it needs,
                        // including the terminator; otherwise it returns the length without it. A
                        // 1500-character path therefore returns 1501, and the buffer is rebuilt
                        // with that capacity.
                        int length = GetFinalPathNameByHandle(handle, sb, sb.Capacity, 0);
                        if (length == 0) throw new Win32Exception();
                        if (length > sb.Capacity)
                        {
                            sb = new StringBuilder(length);
                            GetFinalPathNameByHandle(handle, sb, sb.Capacity, 0);
                        }
                        string result = sb.ToString();
                        // The UNC form is tested first because it also starts with \\?\; for
                        // example, \\?\UNC\srv\share\a becomes \\srv\share\a, and \\?\C:\x becomes
                        // C:\x.
                        if (result.StartsWith(@"\\?\UNC\")) return @"\\" + result.Substring(8);
                        if (result.StartsWith(@"\\?\")) return result.Substring(4);
                        return result;
                    }
                }

                // realpath resolves every link and every "." and ".." and fails for a missing
                // path, so on both platforms a path that does not exist throws instead of being
                // returned unchanged.
                IntPtr resolved = realpath(Native(path), IntPtr.Zero);
                if (resolved == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error(), "Cannot resolve " + path);
                try
                {
                    // The finally block frees the malloc'd buffer even if the conversion throws;
                    // the string has already been copied into managed memory.
                    return Marshal.PtrToStringAnsi(resolved);
                }
                finally
                {
                    free(resolved);
                }
            }
        }
    }
}
