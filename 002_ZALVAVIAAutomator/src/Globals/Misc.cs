/*
 * Assorted helpers: parsing strings to numbers and booleans, hex digests of files and strings, and
 * checking whether a report folder may sit where it is relative to an application folder. Others
 * turn a report-name regex into display text, estimate sizes from processor count and physical
 * memory, check for a marker file, and quote process arguments. The methods are independent of
 * each other. The only shared state is the lazily created logger and a replaceable Localization
 * used by GetReportStringFromRegex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Common.Logging;
using ZALVAVIA.Automator.LocalizationContract;

namespace ZALVAVIA.Automator.Globals
{
    public static class Misc
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(Misc)));
        private static ILocalization _localization;
        private const char Quote = '"';
        private const char Backslash = '\\';
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Falls back to a StaticClassBasedLocalization created on first read; assigning null makes
        /// the next read create a new one.
        /// </summary>
        public static ILocalization Localization { 
            get { return _localization ?? (_localization = new StaticClassBasedLocalization()); }
            set { _localization = value; }
        }

        /// <summary>
        /// Uses int.Parse with the current culture: "12" gives true, while "1.5", null or a value
        /// outside the int range gives false.
        /// </summary>
        public static bool IsNumeric(this string s)
        {
            try
            {
                int.Parse(s);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Only digits and a decimal point under the invariant culture are accepted: "1.5" gives
        /// true, while "-1.5", "1,5", " 2" and "1e3" give false.
        /// </summary>
        public static bool IsDouble(string s)
        {
            try
            {
                double.Parse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// A string is lowercased, and by plain substring replacement "yes" and "1" become "True"
        /// while "no" and "0" become "False"; anything then not equal to "true" is false. So "YES"
        /// and "1" give true, but "10" turns into "TrueFalse" and gives false. Null and empty give
        /// false, and a bool is returned as is.
        /// </summary>
        public static bool BoolFromString(this object o)
        {
            if (o == null)
                return false;

            if (o is bool)
                return (bool)o;

            var value = (String)o;
            if (!String.IsNullOrEmpty(value))
            {
                value = value.ToLowerInvariant().Replace("yes", Boolean.TrueString).Replace("1", Boolean.TrueString).Replace("no", Boolean.FalseString).Replace("0", Boolean.FalseString);
            }
            if (!value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                value = Boolean.FalseString;
            return !String.IsNullOrEmpty(value) && (bool)Convert.ChangeType(value, typeof(bool));
        }

        /// <summary>
        /// Hashes the raw bytes through the reader's BaseStream, so no text decoding takes place; a
        /// missing file yields an empty string instead of a digest.
        /// </summary>
        public static string GetMD5FromFile(this string strFile)
        {
            if (!File.Exists(strFile))
                return "";

            var l_csp = new MD5CryptoServiceProvider();
            var srTest = new System.IO.StreamReader(strFile);

            var hash = l_csp.ComputeHash(srTest.BaseStream);
            var stbMD5Result = new StringBuilder();

            // Each byte becomes two uppercase hex digits, and the result is lowercased at the end,
            // so MD5 gives 32 lowercase characters.
            for (var i = 0; i < hash.Length; i++)
                stbMD5Result.AppendFormat("{0:X2}", hash[i]);

            srTest.Close();

            return stbMD5Result.ToString().ToLower();
        }

        /// <summary>
        /// Uses the same hex formatting as GetMD5FromFile for any HashAlgorithm the caller
        /// supplies. Unlike GetMD5FromFile, it does not test for the file first, so errors opening
        /// it reach the caller.
        /// </summary>
        public static string GetHashFromFile(string strFile, HashAlgorithm alg)
        {
            var srTest = new System.IO.StreamReader(strFile);

            var hash = alg.ComputeHash(srTest.BaseStream);
            var stbMD5Result = new StringBuilder();

            for (var i = 0; i < hash.Length; i++)
                stbMD5Result.AppendFormat("{0:X2}", hash[i]);

            srTest.Close();

            return stbMD5Result.ToString().ToLower();
        }

        public static string GetHashFromString(string text, HashAlgorithm alg)
        {

            // The text is hashed as UTF-8 bytes, so the digest matches any other UTF-8 hash of the
            // same string.
            var hash = alg.ComputeHash(Encoding.UTF8.GetBytes(text));
            var stbMD5Result = new StringBuilder();

            for (var i = 0; i < hash.Length; i++)
                stbMD5Result.AppendFormat("{0:X2}", hash[i]);

            return stbMD5Result.ToString().ToLower();


        }

        /// <summary>
        /// Returns true for a collision and false when the layout is allowed. Trailing backslashes
        /// are trimmed first. reportPath must exist, because its immediate subdirectories are
        /// listed in lowercase for the membership tests below.
        /// </summary>
        public static bool IsReportFolderCollision(string appPath, string reportPath, string format)
        {
            if (appPath.EndsWith(@"\"))
                appPath = appPath.Substring(0, appPath.Length - 1);
            if (reportPath.EndsWith(@"\"))
                reportPath = reportPath.Substring(0, reportPath.Length - 1);
            var lstDirectories = new LowerCaseList();
            lstDirectories.AddRangeLowerCase(Directory.GetDirectories(reportPath));
            // The format string is compared exactly and case-sensitively; any other value follows
            // the standard rules below.
            if (format.Equals("AppBased"))
            {
                //case appbased: app and reportfolder, allow if app is in subdirectory of or equals to reportfolder
                //if else, check: reportfolder and app, allow if reportfolder is in subdirectory of or equals to app
                if (reportPath.ToLower().StartsWith(appPath.ToLower() + @"\") || reportPath.ToLower().Equals(appPath.ToLower()))
                    return false;
                // AppBased also allows appPath strictly inside reportPath, e.g. report "C:\r" with
                // app "C:\r\x\app".
                if (Directory.GetParent(appPath) != null && appPath.StartsWith(reportPath + @"\", StringComparison.OrdinalIgnoreCase))
                    return false;
                return true;
            }
            //case standard:
            if (Directory.GetParent(appPath) != null && (reportPath + @"\").StartsWith(Directory.GetParent(appPath).FullName.ToLower() + @"\", StringComparison.OrdinalIgnoreCase))
                return false;
            // The test above already allowed report folders at or under the application's parent,
            // e.g. app "C:\r\app" with report "C:\r", since "C:\r\" starts with "c:\r\". This test
            // and the next allow appPath or its parent to be an immediate subfolder of reportPath.
            // lstDirectories holds lowercase paths, so the lookup is lowercased too.
            if (appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && lstDirectories.Contains(appPath.ToLower()))
                return false;
            if (Directory.GetParent(appPath) != null && appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && lstDirectories.Contains(Directory.GetParent(appPath).FullName.ToLower()))
                return false;
            // Paths that are equal ignoring case are allowed.
            if (appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && appPath.ToLower().Equals(reportPath, StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        /// <summary>
        /// Turns a file-matching regex into readable text and localizes it. If the pattern contains
        /// "(?x)#", the text after that marker is used, trimmed and with doubled backslashes
        /// collapsed. Otherwise every "^" is removed, one trailing "$" is dropped and "\." becomes
        /// ".", so "^report\.pdf$" becomes "report.pdf".
        /// </summary>
        public static string GetReportStringFromRegex(string regexString)
        {
            var str = regexString;
            if (str.Contains("(?x)#"))
            {
                str = str.Substring(str.IndexOf("(?x)#") + 5).Trim();
                str = str.Replace(@"\\", @"\");
            }
            else
            {
                str = str.Replace("^", "");
                if (str.EndsWith("$"))
                    str = str.Substring(0, str.Length - 1);
                str = str.Replace(@"\.", ".");
            }
            return Misc.Localization.L10N(str);
        }

        /// <summary>
        /// Returns the processor count, except that a single processor or a failure to read the
        /// count gives 0.
        /// </summary>
        public static int GetOptimalNumberOfThreads()
        {
            var processorCount = 0;
            try
            {
                processorCount = Environment.ProcessorCount;
            }
            catch (Exception exception)
            {
                Logger.Error("Error getting machine processor configuration.", exception);
            }
            if (processorCount == 1) processorCount = 0;
            return Math.Max(0, processorCount);
        }

        /// <summary>
        /// Converts total physical memory to whole gigabytes by truncating division, then returns
        /// gigabytes minus maxThreads plus 3, never below 3. Example: 16 GB with 8 threads gives
        /// 11. If the WMI query fails, memory stays 1, which gives 3 for any positive thread count;
        /// if the query returns several results, the last one wins.
        /// </summary>
        public static int GetOptimalPDFCacheSize(int maxThreads)
        {
            long mem = 1;
            try
            {
                const string Query = "Select * from Win32_ComputerSystem";

                foreach (var item in new ManagementObjectSearcher(Query).Get())
                {
                    var mem1 = item["TotalPhysicalMemory"].ToString();
                    Logger.Info(handler => handler("Memory size: {0}", mem1));
                    mem = Convert.ToInt64(mem1) / 1024 / 1024 / 1024; //Memory in GB
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error getting machine memory configuration.", exception);
            }
            return Math.Max(3, Convert.ToInt32(mem) - maxThreads + 3);
        }

        /// <summary>
        /// Returns true unless a marker text file sits beside the executing assembly; an empty
        /// assembly location also returns true.
        /// </summary>
        public static bool IsAutomatorContext()
        {
            var executingDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(executingDir))
            {
                Logger.Warn("Unable to get directory of executing assembly. Assuming Automator context.");
                return true;
            }
            return !File.Exists(Path.Combine(executingDir, "eValidator.txt"));
        }

        /// <summary>
        /// Appends one argument in a form that the Windows command-line parser splits back into the
        /// same string, separated from earlier text by a space. Arguments with no whitespace or
        /// double quotes go in verbatim, and all others are wrapped in quotes. For example, a b\ is
        /// written as "a b\\", say "hi" as "say \"hi\"", and an empty argument as "".
        /// </summary>
        public static void AppendArgument(StringBuilder stringBuilder, string argument)
        {
            if (stringBuilder.Length != 0)
            {
                stringBuilder.Append(' ');
            }

            // Parsing rules for non-argv[0] arguments:
            //   - Backslash is a normal character except followed by a quote.
            //   - 2N backslashes + quote ==> N literal backslashes + beginning of quoted string
            //   - 2N + 1 backslashes + quote ==> N literal backslashes + literal quote
            //   - N backslashes ==> N backslashes
            if (argument.Length != 0 && ContainsNoWhitespaceOrQuotes(argument))
            {
                // Simple case - no quoting or changes needed.
                stringBuilder.Append(argument);
            }
            else
            {
                stringBuilder.Append(Quote);
                int idx = 0;
                while (idx < argument.Length)
                {
                    char c = argument[idx++];
                    if (c == Backslash)
                    {
                        // The whole run of backslashes is counted, because how it must be written
                        // depends on what follows it.
                        int numBackSlash = 1;
                        while (idx < argument.Length && argument[idx] == Backslash)
                        {
                            idx++;
                            numBackSlash++;
                        }

                        if (idx == argument.Length)
                        {
                            // We'll emit an end quote after this so must double the number of backslashes.
                            stringBuilder.Append(Backslash, numBackSlash * 2);
                        }
                        else if (argument[idx] == Quote)
                        {
                            // Backslashes will be followed by a quote. Must double the number of backslashes and escape the quote.
                            stringBuilder.Append(Backslash, numBackSlash * 2 + 1);
                            stringBuilder.Append(Quote);
                            // Steps past the quote just written so the main loop does not escape
                            // it a second time.
                            idx++;
                        }
                        else
                        {
                            // Backslash will not be followed by a quote, so emit as normal characters.
                            stringBuilder.Append(Backslash, numBackSlash);
                        }

                        // Skips the plain append below, since the backslash run has already been
                        // written.
                        continue;
                    }

                    if (c == Quote)
                    {
                        // Escape the quote so it appears as a literal.
                        stringBuilder.Append(Backslash);
                        stringBuilder.Append(Quote);
                        continue;
                    }

                    stringBuilder.Append(c);
                }

                stringBuilder.Append(Quote);
            }
        }

        /// <summary>
        /// Only char.IsWhiteSpace characters and the double quote force quoting; characters such as
        /// &amp; or | do not.
        /// </summary>
        private static bool ContainsNoWhitespaceOrQuotes(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c) || c == Quote)
                {
                    return false;
                }
            }

            return true;
        }
    }


    /// <summary>
    /// A list whose AddRangeLowerCase lowercases each item; the plain Add and Contains stay
    /// case-sensitive, so callers must lowercase their lookups.
    /// </summary>
    class LowerCaseList : List<string>
    {
        public void AddRangeLowerCase(IEnumerable<string> items)
        {
            foreach (var item in items)
                Add(item.ToLower());
        }
    }
}
