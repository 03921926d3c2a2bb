/*
 * Finds the executable of the user's default web browser by looking it up in a different way for
 * each platform, then checks it against an allow-list of names. The Windows branch reads the http
 * association from the registry. The other branch asks xdg-settings for a .desktop file and finds
 * that file in the XDG data folders. Both branches hand a command line to
 * ExecutableFromCommandLine, which cuts out the program part.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ZALVAVIA.eValidator.eVSharedLib.Utilities
{
    public static class PathUtility
    {
        /// <summary>
        /// Path of the user's default web browser, or empty when it cannot be found or is not in
        /// allowedBrowsers (executable names such as "chrome.exe" or "firefox", case ignored; an
        /// empty list allows any). Windows: the http URL association; elsewhere: xdg-settings.
        /// </summary>
        public static string GetDefaultBrowserPath(IEnumerable<string> allowedBrowsers)
        {
            string browserPath;
            try
            {
                browserPath = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetWindowsDefaultBrowser() : GetXdgDefaultBrowser();
            }
            catch
            {
                // A failure in either lookup counts as finding no browser and is not passed on,
                // for example a missing registry key, a missing xdg-settings program or an
                // unreadable file.
                browserPath = null;
            }
            if (string.IsNullOrEmpty(browserPath))
            {
                return string.Empty;
            }

            // A null list counts as empty. Blank names are dropped and the rest are trimmed, so a
            // list that holds only blanks also allows any browser.
            var allowed = (allowedBrowsers ?? Enumerable.Empty<string>()).Where(b => !string.IsNullOrWhiteSpace(b)).Select(b => b.Trim()).ToList();
            // Comparing against both name forms lets "chrome" and "chrome.exe" both match
            // "C:/B/chrome.exe", and "firefox" match "/usr/bin/firefox".
            if (allowed.Count == 0 ||
                allowed.Any(b => b.Equals(Path.GetFileName(browserPath), StringComparison.OrdinalIgnoreCase) ||
                                 b.Equals(Path.GetFileNameWithoutExtension(browserPath), StringComparison.OrdinalIgnoreCase)))
            {
                return browserPath;
            }
            return string.Empty;
        }

        private static string GetWindowsDefaultBrowser()
        {
            string progId;
            using (var userChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                progId = userChoice?.GetValue("ProgId") as string;
            }
            if (string.IsNullOrEmpty(progId))
            {
                // With no per-user choice, the generic "http" class under the classes root
                // supplies the command.
                progId = "http";
            }
            // The key's unnamed default value holds the launch command line, such as
            // "\"C:\\B\\b.exe\" \"%1\"". A missing key yields null, and so no browser.
            using (var command = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
            {
                return ExecutableFromCommandLine(command?.GetValue(null) as string);
            }
        }

        /// <summary>
        /// xdg-settings names the browser's .desktop file; its Exec line names the program, which
        /// is looked up on PATH when it is not a full path.
        /// </summary>
        private static string GetXdgDefaultBrowser()
        {
            string desktopFile;
            using (var process = Process.Start(new ProcessStartInfo("xdg-settings", "get default-web-browser")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            }))
            {
                // Standard output is read to its end before the wait, so the call does not wait on
                // a child whose output is never read.
                desktopFile = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
            }
            if (string.IsNullOrEmpty(desktopFile))
            {
                return null;
            }

            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
            {
                // These are the XDG Base Directory defaults: the data home is $HOME/.local/share,
                // and the data dirs are /usr/local/share and /usr/share.
                dataHome = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".local/share");
            }
            string dataDirs = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
            if (string.IsNullOrEmpty(dataDirs))
            {
                dataDirs = "/usr/local/share:/usr/share";
            }
            // The data home is searched first, then each data dir in order. The first existing
            // applications/<desktop file> wins.
            string file = new[] { dataHome }.Concat(dataDirs.Split(':'))
                .Select(dir => Path.Combine(dir, "applications", desktopFile))
                .FirstOrDefault(File.Exists);
            // Only the first line that starts with "Exec=" is used, and the prefix is stripped
            // before the program is cut out of it.
            string exec = file == null ? null : File.ReadLines(file).FirstOrDefault(l => l.StartsWith("Exec="));
            string program = ExecutableFromCommandLine(exec?.Substring("Exec=".Length));
            if (string.IsNullOrEmpty(program) || Path.IsPathRooted(program))
            {
                return program;
            }
            // A bare name is looked up in each PATH folder. When no folder has it, the bare name
            // is returned as it is, for example "firefox".
            return (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .Select(dir => Path.Combine(dir, program))
                .FirstOrDefault(File.Exists) ?? program;
        }

        /// <summary>
        /// The program of a command line: the quoted part, else the text up to ".exe" or the first
        /// space.
        /// </summary>
        private static string ExecutableFromCommandLine(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return null;
            }
            commandLine = commandLine.Trim();
            if (commandLine.StartsWith("\""))
            {
                int end = commandLine.IndexOf('"', 1);
                // The text between the quotes is returned. When there is no closing quote,
                // everything after the opening quote is returned.
                return end > 0 ? commandLine.Substring(1, end - 1) : commandLine.Substring(1);
            }
            int exe = commandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            // Cutting at ".exe" keeps spaces in an unquoted path: "C:\Program Files\b.exe -x"
            // gives "C:\Program Files\b.exe".
            if (exe > 0)
            {
                return commandLine.Substring(0, exe + 4);
            }
            int space = commandLine.IndexOf(' ');
            // Otherwise the program ends at the first space: "firefox %u" gives "firefox".
            return space > 0 ? commandLine.Substring(0, space) : commandLine;
        }
    }
}
