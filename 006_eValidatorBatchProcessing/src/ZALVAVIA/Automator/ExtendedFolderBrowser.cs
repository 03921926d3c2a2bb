/*
 * Static helpers that show a modal dialog and return the chosen file or folder path as a string,
 * or an empty string when the user cancels. Folder picking uses the Windows API Code Pack common
 * dialog in folder-picker mode when the platform supports it, and otherwise falls back to the
 * WinForms FolderBrowserDialog.
 */
using Microsoft.WindowsAPICodePack.Dialogs;

namespace ZALVAVIA.Automator
{
    using System;

    /// <summary>
    ///     Class ExtendedFolderBrowser.
    /// </summary>
    public class ExtendedFolderBrowser
    {
        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <param name="title">The title.</param>
        /// <returns>System.String.</returns>
        public static string GetFile(string initialDirectory, string title)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.InitialDirectory = initialDirectory;
            dialog.Title = title;
            // Makes the dialog put the process's current directory back once it closes, so
            // browsing does not change relative path resolution elsewhere.
            dialog.RestoreDirectory = true;

            var response = dialog.ShowDialog();
            if (response == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.FileName;
            }

            // Cancel or any other non-OK result gives an empty string, never null, so callers can
            // test with string.IsNullOrEmpty.
            return "";
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="initialDirectory">The initial directory.</param>
        /// <param name="title">The title.</param>
        /// <returns>System.String.</returns>
        public static string GetFolder(string initialDirectory, string title, bool isRestore = true)
        {
            // IsPlatformSupported decides which dialog is used, and each branch applies the title
            // and initial directory to its own dialog type.
            if (CommonFileDialog.IsPlatformSupported)
            {
                // Windows Vista and later
                var dialog = new CommonOpenFileDialog();
                // A null or empty initial directory is not assigned, so the dialog opens at its
                // own default location.
                if(!string.IsNullOrEmpty(initialDirectory)) dialog.InitialDirectory = initialDirectory;
                dialog.EnsureReadOnly = true;
                dialog.Title = title;
                dialog.IsFolderPicker = true;
                dialog.RestoreDirectory = isRestore;
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    try
                    {
                        // ParsingName is the shell's path for the picked item. If reading it
                        // throws, the method returns an empty string, the same as a cancel.
                        return dialog.FileAsShellObject.ParsingName;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                var response = new System.Windows.Forms.FolderBrowserDialog();
                // The legacy dialog has no initial-directory property, so SelectedPath both
                // preselects and returns the folder.
                if (!string.IsNullOrEmpty(initialDirectory)) response.SelectedPath = initialDirectory;
                response.Description = title;
                if (response.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return response.SelectedPath;
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
