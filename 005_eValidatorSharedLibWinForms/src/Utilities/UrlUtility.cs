/*
 * Opens a URL in the default browser, provided PathUtility finds one among the allowed browsers.
 * An empty path or a missing executable ends with an error message through the supplied dialog
 * manager, and the missing file is also logged. Otherwise the browser executable is started with
 * the quoted URL as its only argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Common.Logging;

using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib.Utilities;

namespace eValidator.SharedLib.WinForms.Utilities
{
    public static class UrlUtility
    {
        private static readonly Lazy<ILog> LoggerLazy
            = new Lazy<ILog>(() => LogManager.GetLogger(typeof(UrlUtility).FullName));
        private static ILog Logger => LoggerLazy.Value;

        public static void OpenInDefaultBrowser(string url, IEnumerable<string> allowedBrowsers, IDialogManager dialogManager)
        {
            var browserPath = PathUtility.GetDefaultBrowserPath(allowedBrowsers);

            // A null or empty path means no usable browser was returned, so nothing is started.
            if (String.IsNullOrEmpty(browserPath))
            {
                dialogManager.ShowMessage(I18N.L10N(LocalizationKeys.DEFAULT_BROWSER_NOT_ALLOWED), MessageBoxIcon.Error);
                return;
            }

            if (!File.Exists(browserPath))
            {
                Logger.Error($"Unable to open URL \"{url}\" in the default browser. Unable to find the default browser at \"{browserPath}\".");
                // The localized text is used as a format string with the browser path as its
                // argument.
                dialogManager.ShowMessage(String.Format(I18N.L10N(LocalizationKeys.DEFAULT_BROWSER_NOT_FOUND), browserPath), MessageBoxIcon.Error);
                return;
            }

            System.Diagnostics.Process process = new System.Diagnostics.Process {
                StartInfo = {
                    FileName = browserPath,
                    Arguments = $"\"{url?.Replace("\"", "%22")}\"",
                }
            };
            process.Start();
        }
    }
}
