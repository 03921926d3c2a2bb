/*
 * Path and directory helpers built on System.IO and the Win32 GetLongPathName call. BuildFullPath1
 * joins a base folder with a relative path that may climb up through leading "..\" segments.
 * EnumerateFiles and EnumerateDirectories recurse lazily and can filter full paths by an optional
 * regex, and CopyAll mirrors a folder tree. Three sanitizers replace characters in names, and two
 * methods check or recover the on-disk casing of a file path. The prefix pair adds or strips the
 * "\\?\" long-path form, and both depend on the "disable_long_path_support" app setting; the only
 * state is the lazily created logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using Common.Logging;
using System.Security.Principal;


namespace ZALVAVIA.Automator.Globals
{
    public static class IO
    {
        /// <summary>
        /// Two P/Invoke declarations bind the same kernel32 entry point; the calls in this class
        /// pass int lengths, which cannot convert to uint, so they resolve to this int overload.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int GetLongPathName(
            [MarshalAs(UnmanagedType.LPTStr)]
            string lpszShortPath,
            [MarshalAs(UnmanagedType.LPTStr)]
            StringBuilder lpszLongPath,
            [MarshalAs(UnmanagedType.U4)]
            int cchBuffer);

        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetLongPathName(string lpszShortPath,
            [Out] StringBuilder lpszLongPath, uint cchBuffer);

        /// <summary>
        /// The logger is created on first use, so loading the class does not touch Common.Logging
        /// configuration.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(IO)));
        private static object _myLock = new object();

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Forward slashes become backslashes in both inputs, and each leading "..\" of strPath2
        /// removes the last segment of strPath1. Example: "C:/a/b/" and "../c" become "C:\a\b" and
        /// "..\c"; one climb cuts strPath1 to "C:\a", giving "C:\a\c". strPath1 must be non-empty
        /// because its last character is read.
        /// </summary>
        public static string BuildFullPath1(string strPath1, string strPath2)
        {
            strPath1 = strPath1.Replace("/", "\\");
            if (strPath1.Substring(strPath1.Length - 1, 1).Equals("\\", StringComparison.Ordinal))
                strPath1 = strPath1.Substring(0, strPath1.Length - 1);
            strPath2 = strPath2.Replace("/", "\\");

            // A "..\" with no backslash left in strPath1 is dropped and strPath1 stays as it is; a
            // backslash at index 0 empties strPath1, so the result then starts with "\". Only
            // leading climbs are handled, and a ".." later in strPath2 is kept as text.
            while (strPath2.Length >= 3 && strPath2.Substring(0, 3).Equals("..\\", StringComparison.Ordinal))
            {
                var lastIndex = strPath1.LastIndexOf("\\", StringComparison.Ordinal);
                if (lastIndex >= 0)
                {
                    if (lastIndex == 0)
                        strPath1 = "";
                    if (lastIndex > 0)
                        strPath1 = strPath1.Substring(0, lastIndex);
                }
                strPath2 = strPath2.Substring(3);
            }
            return strPath1 + "\\" + strPath2;
        }

        /// <summary>
        /// Returns a deferred sequence with subdirectory results first, then files in path matching
        /// searchPattern. The recursion runs through SelectMany only when the caller iterates, with
        /// one nested call per subdirectory. When searchRegEx is given, each full path is also
        /// tested with Regex.IsMatch, so an unanchored pattern can match anywhere in the path.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOpt, string searchRegEx = null)
        {
            // The regex is built outside the try, so a malformed searchRegEx throws to the caller
            // instead of being logged.
            var rexSearchPattern = new Regex(string.IsNullOrEmpty(searchRegEx) ? ".*" : searchRegEx);
            try
            {
                var subdirectories = Enumerable.Empty<String>();
                if (searchOpt == SearchOption.AllDirectories)
                {
                    if (string.IsNullOrEmpty(searchRegEx))
                        subdirectories = (Directory.EnumerateDirectories(path).
                            SelectMany(x => EnumerateFiles(x, searchPattern, searchOpt, searchRegEx)));
                    else
                        subdirectories = (Directory.EnumerateDirectories(path).
                            SelectMany(x => EnumerateFiles(x, searchPattern, searchOpt, searchRegEx)).
                            Where(file => rexSearchPattern.IsMatch(file)));
                }
                // Without a regex the filter is skipped entirely rather than matching ".*".
                if (string.IsNullOrEmpty(searchRegEx))
                    return subdirectories.Concat(Directory.EnumerateFiles(path, searchPattern));
                return subdirectories.Concat(Directory.EnumerateFiles(path, searchPattern).Where(file => rexSearchPattern.IsMatch(file)));
            }
            catch (Exception e)
            {
                // Exceptions thrown inside this try, such as for a missing path, are logged and
                // give an empty result. Each nested call has its own handler, so a subdirectory
                // that fails there contributes nothing and its siblings are still listed.
                Logger.Error(handler => handler("Error enumerating files:{0} / Search Pattern:{1}", path, searchPattern), e);
                return Enumerable.Empty<String>();
            }

        }

        /// <summary>
        /// Same shape as EnumerateFiles but yields directories: with AllDirectories the names at
        /// every level are tested against searchPattern and searchRegEx, while the descent still
        /// visits every subdirectory whether or not it matches.
        /// </summary>
        public static IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOpt, string searchRegEx = null)
        {
            var rexSearchPattern = new Regex(string.IsNullOrEmpty(searchRegEx) ? ".*" : searchRegEx);
            try
            {
                var subdirectories = Enumerable.Empty<String>();
                if (searchOpt == SearchOption.AllDirectories)
                {
                    if (string.IsNullOrEmpty(searchRegEx))
                        subdirectories = (Directory.EnumerateDirectories(path).
                            SelectMany(x => EnumerateDirectories(x, searchPattern, searchOpt, searchRegEx)));
                    else
                        subdirectories = (Directory.EnumerateDirectories(path).
                            SelectMany(x => EnumerateDirectories(x, searchPattern, searchOpt, searchRegEx)).
                            Where(dir => rexSearchPattern.IsMatch(dir)));
                }
                if (string.IsNullOrEmpty(searchRegEx))
                    return subdirectories.Concat(Directory.EnumerateDirectories(path, searchPattern));
                return subdirectories.Concat(Directory.EnumerateDirectories(path, searchPattern).Where(dir => rexSearchPattern.IsMatch(dir)));
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Error enumerating directories:{0} / Search Pattern:{1}", path, searchPattern), e);
                return Enumerable.Empty<String>();
            }

        }

        /// <summary>
        /// Creates the target if needed and copies the files with overwrite before recursing into
        /// each subdirectory. Existing target files with the same name are replaced, and extra
        /// files already in the target are left alone.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);

            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Each of / \ : ? " &gt; &lt; | * is replaced by replaceChar, one character at a time, and
        /// all other characters pass through unchanged. Example: "a/b:c?" becomes "a_b_c_".
        /// </summary>
        public static string MakeValidFileOrFolderName(string fileOrFolder, string replaceChar = "_")
        {
            fileOrFolder =fileOrFolder.Replace("/", replaceChar);
            fileOrFolder =fileOrFolder.Replace("\\", replaceChar);
            fileOrFolder =fileOrFolder.Replace(":", replaceChar);
            fileOrFolder =fileOrFolder.Replace("?", replaceChar);
            fileOrFolder =fileOrFolder.Replace("\"", replaceChar);
            fileOrFolder =fileOrFolder.Replace(">", replaceChar);
            fileOrFolder =fileOrFolder.Replace("<", replaceChar);
            fileOrFolder =fileOrFolder.Replace("|", replaceChar);
            fileOrFolder =fileOrFolder.Replace("*", replaceChar);

            return fileOrFolder;
        }
        /// <summary>
        /// Makes the same replacements as MakeValidFileOrFolderName and also replaces # % &amp; +,
        /// which have special meaning inside URLs.
        /// </summary>
        public static string MakeValidFileOrFolderNameForURL(string fileOrFolder, string replaceChar = "_")
        {
            fileOrFolder = fileOrFolder.Replace("/", replaceChar);
            fileOrFolder = fileOrFolder.Replace("\\", replaceChar);
            fileOrFolder = fileOrFolder.Replace(":", replaceChar);
            fileOrFolder = fileOrFolder.Replace("?", replaceChar);
            fileOrFolder = fileOrFolder.Replace("\"", replaceChar);
            fileOrFolder = fileOrFolder.Replace(">", replaceChar);
            fileOrFolder = fileOrFolder.Replace("<", replaceChar);
            fileOrFolder = fileOrFolder.Replace("|", replaceChar);
            fileOrFolder = fileOrFolder.Replace("*", replaceChar);
            fileOrFolder = fileOrFolder.Replace("#", replaceChar);
            fileOrFolder = fileOrFolder.Replace("%", replaceChar);
            fileOrFolder = fileOrFolder.Replace("&", replaceChar);
            fileOrFolder = fileOrFolder.Replace("+", replaceChar);
            return fileOrFolder;
        }

        /// <summary>
        /// Keeps backslash and colon, so drive letters and separators survive: "C:\x/y?.txt"
        /// becomes "C:\x_y_.txt". Forward slashes are replaced, not converted.
        /// </summary>
        public static string MakeValidRelativePath(string fileOrFolder, string replaceChar = "_")
        {
            fileOrFolder = fileOrFolder.Replace("/", replaceChar);
            fileOrFolder = fileOrFolder.Replace("?", replaceChar);
            fileOrFolder = fileOrFolder.Replace("\"", replaceChar);
            fileOrFolder = fileOrFolder.Replace(">", replaceChar);
            fileOrFolder = fileOrFolder.Replace("<", replaceChar);
            fileOrFolder = fileOrFolder.Replace("|", replaceChar);
            fileOrFolder = fileOrFolder.Replace("*", replaceChar);
            return fileOrFolder;
        }

        /// <summary>
        /// byFilesystemFile compares the full path with the name Directory.GetFiles finds for that
        /// file name in its folder. byProcess compares file with what GetLongPathName writes back.
        /// A caseSensitivePart of "file" picks the first check, "dir" or "directory" in any case
        /// picks the second, and anything else requires both. Any exception, including a missing
        /// file where Single finds nothing, yields true.
        /// </summary>
        public static bool ComparePathCaseSensitive(string file, string caseSensitivePart)
        {
            try
            {
                var byFilesystemFile =
                    Path.GetFullPath(file) ==
                    Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFileName(Path.GetFullPath(file))).Single();

                // The buffer holds file.Length + 10 characters, and the same number is passed as
                // its size.
                StringBuilder longPath = new StringBuilder(file.Length + 10);
                GetLongPathName(file, longPath, file.Length + 10);
                // String.Equals here is ordinal and case-sensitive, comparing against the input
                // exactly as given.
                var byProcess = longPath.ToString().Equals(file);

                if (!string.IsNullOrEmpty(caseSensitivePart) && caseSensitivePart.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                    return byFilesystemFile;
                else if (!string.IsNullOrEmpty(caseSensitivePart) && (caseSensitivePart.Equals("dir", StringComparison.InvariantCultureIgnoreCase) || caseSensitivePart.Equals("directory", StringComparison.InvariantCultureIgnoreCase)))
                    return byProcess;
                else
                    return byProcess && byFilesystemFile;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds file from the directory part returned by GetLongPathName and the file name as
        /// Directory.GetFiles returns it from disk. So "c:\data\REPORT.TXT", stored as
        /// "Report.txt", ends with "Report.txt". On any exception the input is returned unchanged.
        /// </summary>
        public static string GetActualPath(string file)
        {
            try
            {
                var actualFile = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFileName(Path.GetFullPath(file))).Single();

                StringBuilder longPath = new StringBuilder(file.Length + 10);
                GetLongPathName(file, longPath, file.Length + 10);

                return Path.Combine(Path.GetDirectoryName(longPath.ToString()), Path.GetFileName(actualFile));
            }
            catch
            {
                return file;
            }
        }


        /// <summary>
        /// Adds long path prefix \\?\ if needed (used for long path support)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string AddLongPathPrefix(this string path)
        {
            // The setting defaults to true, so unless "disable_long_path_support" is set to false,
            // this method and RemoveLongPathPrefix both return the path untouched.
            var disableLongPathSupport = Config.GetAppSetting("disable_long_path_support", true);
            // When enabled, an empty path stays empty and anything starting with "\\?" is left
            // alone. "\\server\share\f.txt" becomes "\\?\UNC\server\share\f.txt", and any other
            // string, relative ones included, gets "\\?\" in front, e.g. "C:\f.txt" becomes
            // "\\?\C:\f.txt".
            if (disableLongPathSupport) return path;

            // Do nothing if empty string
            if (String.IsNullOrEmpty(path))
                return path;

            // Do nothing if already long path
            if (path.StartsWith(@"\\?"))
                return path;

            // Add UNC prefix if needed
            if (path.StartsWith(@"\\"))
                return @"\\?\UNC\" + path.Substring(2);

            // Add normal prefix
            return @"\\?\" + path;
        }


        /// <summary>
        /// Removes long path prefix \\?\ if needed (used for long path support)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RemoveLongPathPrefix(string path)
        {
            var disableLongPathSupport = Config.GetAppSetting("disable_long_path_support", true);
            // Undoes AddLongPathPrefix: "\\?\UNC\server\share" loses its 8-character prefix and
            // gets "\\" back, and "\\?\C:\f" becomes "C:\f". The UNC test ignores case, while the
            // plain prefix test does not.
            if (disableLongPathSupport) return path;

            // Do nothing if empty string
            if (String.IsNullOrEmpty(path))
                return path;

            // Remove UNC prefix if needed
            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
                return @"\\" + path.Substring(8);

            // Remove normal prefix if needed
            if (path.StartsWith(@"\\?\"))
                return path.Substring(4);

            // Unknown prefix; return the string unchanged
            return path;
        }

       
    }
}
